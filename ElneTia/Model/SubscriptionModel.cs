using System;

namespace ElneTia.Model
{
    /// <summary>
    /// the model for the subscription itself
    /// </summary>
    public class SubscriptionModel
    {
        /// <summary>
        /// Description of the subscription
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Monthly or yearly; time base subscriptions only
        /// </summary>
        public BillingPeriodicity BillingPeriodicity { get; set; }

        /// <summary>
        /// is the thing being canceled
        /// </summary>
        public bool IsCanceling { get; set; }

        /// <summary>
        /// is free? sure... that should be null in this case
        /// </summary>
        public bool IsFree { get; set; }

        /// <summary>
        /// is in refund period? mostly just in android
        /// </summary>
        public bool IsInRefundPeriod { get; set; }

        /// <summary>
        /// is payment pending
        /// </summary>
        public bool IsPending { get; set; }
        
        /// <summary>
        /// the next billing date, at whatever is passed in comes in, time zone segments are not a thing here and it's on the client to resolve
        /// </summary>
        public DateTime? NextBillingDate { get; set; }

        /// <summary>
        /// the available payment type data
        /// </summary>
        public PaymentMethodModel PaymentMethod { get; set; }

        /// <summary>
        /// sub cost
        /// </summary>
        public decimal? Price { get; set; }

        /// <summary>
        /// in cases where they could either pay for monthly or yearly would be the other one
        /// </summary>
        public decimal? AlternatePrice { get; set; }
    }
}
