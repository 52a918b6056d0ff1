namespace ElneTia.Model
{
    /// <summary>
    /// The model representing the available payment types for a subscription
    /// </summary>
    public class PaymentMethodModel
    {
        /// <summary>
        /// this is apple or google info
        /// </summary>
        public string AdditionalInfo { get; set; }

        /// <summary>
        /// the credit card last 4 digits, paypal email
        /// </summary>
        public string Identifier { get; set; }

        /// <summary>
        /// the enumerated type of the payment method
        /// </summary>
        public PaymentMethodType Type { get; set; }
    }
}
