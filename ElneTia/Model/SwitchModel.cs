namespace ElneTia.Model
{
    /// <summary>
    /// Model for an existing user currently on a subscription when they are switching to another time baed subscription.
    /// </summary>
    public class SwitchModel
    {
        /// <summary>
        /// BillingPeriodicity- monthly or yearly
        /// </summary>
        public BillingPeriodicity BillingPeriodicity { get; set; }
        
        /// <summary>
        /// The price for the switch
        /// </summary>
        public decimal Price { get; set; }
    }
}
