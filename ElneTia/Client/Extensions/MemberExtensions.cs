/*
 * Converts speeds and distances from metric to imperial for non-metric members, and leaves values
 * unchanged for metric or null members. It also tests a member's roles.
 */
using System;
using ElneTia.Client.Domain;
using ElneTia.Shared.Services.Services;

namespace ElneTia.Client.Extensions
{
    public static class MemberExtensions
    {
        public static double ConvertSpeed(this Member member, double kmh)
        {
            if (member == null) return kmh;
            if (!member.IsMetric) return Conversions.KmPerHourToMilesPerHour(kmh);

            return kmh;
        }

        public static double? ConvertNullableSpeed(this Member member, double? kmh)
        {
            if (member == null || kmh == null) return kmh;

            return !member.IsMetric ? Conversions.KmPerHourToMilesPerHour(kmh.Value) : kmh;
        }

        /// <summary>
        /// The value is converted as kilometres to miles.
        /// </summary>
        public static double? ConvertNullableDistance(this Member member, double? kmh)
        {
            if (member == null || kmh == null) return kmh;

            return !member.IsMetric ? Conversions.KilometersToMiles(kmh.Value) : kmh;
        }

        public static bool HasRole(this Member member, string role)
        {
            // An empty role is rejected the same way as null.
            if (string.IsNullOrEmpty(role)) throw new ArgumentNullException(nameof(role));
            if (string.IsNullOrEmpty(member?.Roles)) return false;

            // Roles is a single string, so this is a case-sensitive substring test: "ab" is found
            // in "xaby".
            return member.Roles.Contains(role);
        }
    }
}
