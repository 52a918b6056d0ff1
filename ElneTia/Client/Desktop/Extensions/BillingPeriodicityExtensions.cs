/*
 * Maps a BillingPeriodicity value to display words and to the other period. Each conversion is a
 * switch over Annually and Monthly. Any other value falls through to default(string), which is
 * null, so callers must be ready for null with periodicities beyond those two.
 */
namespace ElneTia.Client.Desktop.Extensions
{
    using ElneTia.Model;

    public static class BillingPeriodicityExtensions
    {
        /// <summary>
        /// Annually gives Monthly, and every other value gives Annually, Monthly included, so
        /// calling this twice on Annually or Monthly returns the starting value.
        /// </summary>
        public static BillingPeriodicity Alternate(this BillingPeriodicity periodicity)
        {
            return periodicity == BillingPeriodicity.Annually
                ? BillingPeriodicity.Monthly
                : BillingPeriodicity.Annually;
        }

        public static string ToAbbreviation(this BillingPeriodicity periodicity)
        {
            switch (periodicity)
            {
                case BillingPeriodicity.Annually:
                    return "yr";

                case BillingPeriodicity.Monthly:
                    return "mo";
            }

            // Reached only for values other than the two cases, and returns null.
            return default(string);
        }

        public static string ToAdjective(this BillingPeriodicity periodicity)
        {
            switch (periodicity)
            {
                case BillingPeriodicity.Annually:
                    return "Annual";

                case BillingPeriodicity.Monthly:
                    return "Monthly";
            }

            return default(string);
        }

        public static string ToAdverb(this BillingPeriodicity periodicity)
        {
            switch (periodicity)
            {
                case BillingPeriodicity.Annually:
                    return "Annually";

                case BillingPeriodicity.Monthly:
                    return "Monthly";
            }

            return default(string);
        }

        public static string ToNoun(this BillingPeriodicity periodicity)
        {
            switch (periodicity)
            {
                case BillingPeriodicity.Annually:
                    return "Year";

                case BillingPeriodicity.Monthly:
                    return "Month";
            }

            return default(string);
        }

        /// <summary>
        /// Differs from ToAdjective only for Annually, where it gives "Yearly" instead of "Annual".
        /// </summary>
        public static string ToPlanAdjective(this BillingPeriodicity periodicity)
        {
            switch (periodicity)
            {
                case BillingPeriodicity.Annually:
                    return "Yearly";

                case BillingPeriodicity.Monthly:
                    return "Monthly";
            }

            return default(string);
        }
    }
}
