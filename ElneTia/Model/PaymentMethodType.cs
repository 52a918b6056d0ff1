namespace ElneTia.Model
{
    /// <summary>
    /// Used to represent a payment method available to the user.
    /// </summary>
    public enum PaymentMethodType
    {
        /// <summary>
        /// <para>Corresponds to a credit card payment.</para>
        /// </summary>
        CreditCard = 0,
        
        /// <summary>
        /// <para>Corresponds to a PayPal payment.</para>
        /// </summary>
        PayPal = 1
    }
}
