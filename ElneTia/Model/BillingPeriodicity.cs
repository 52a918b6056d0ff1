namespace ElneTia.Model
{
    /// <summary>
    /// Defines a set of billing cadences supported by ElneTia.
    /// </summary>
    public enum BillingPeriodicity
    {
        /// <summary>
        /// <para>No billing cadence set. This is a default value used when billing data is not
        /// present.</para>
        /// </summary>
        None = 0,

        /// <summary>
        /// <para>Customer pays on an annual basis.</para>
        /// </summary>
        Annually = 1,

        /// <summary>
        /// <para>Customer pays on a monthly basis.</para>
        /// </summary>
        Monthly = 2
    }
}
