/*
 * Turns nullable device readings into display text, printing "--" when the update or its value is
 * null and whole numbers by default.
 */
using ElneTia.Client.Domain;
using ElneTia.Devices.Client.Interfaces;

namespace ElneTia.Client.Extensions
{
    public static class DeviceUpdateExtensions
    {
        public const string DefaultNullFormat = "--";
        public const string DefaultFormat = "###0";

        public static string FormatDeviceUpdate(this IDeviceUpdate<IDevice, int?> update, string format = DefaultFormat,
            string nullFormat = DefaultNullFormat)
        {
            return update?.Value != null ? update.Value.Value.ToString(format) : nullFormat;
        }

        public static string FormatDeviceUpdateForSpeed(this IDeviceUpdate<IDevice, double?> update, Member member,
            string format = DefaultFormat, string nullFormat = DefaultNullFormat)
        {
            if (update?.Value == null) return nullFormat;

            // ConvertSpeed gives mph for non-metric members, and the "###0" default shows 32.4 as
            // "32". A unit suffix is then appended without a space.
            var newValue = member.ConvertSpeed(update.Value.Value).ToString(format);
            return !member.IsMetric ? $"{newValue}mph" : $"{newValue}kph";
        }
    }
}
