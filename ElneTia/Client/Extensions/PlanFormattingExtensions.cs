/*
 * Shortens a plan's name by removing every " - " + ShortName, e.g. "Base - B" with ShortName "B"
 * becomes "Base".
 */
using System;
using ElneTia.Client.Domain;

namespace ElneTia.Client.Extensions
{
    public static class PlanFormattingExtensions
    {
        public static string GetAbbreviatedName(this Plan plan)
        {
            if (plan == null) throw new ArgumentNullException(nameof(plan));

            return plan.Name?.Replace(" - " + plan.ShortName, string.Empty).Trim();
        }
    }
}
