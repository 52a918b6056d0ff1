/*
 * Ranks sensor types for precedence and maps each type to a display heading and an icon resource
 * path. Precedence runs Trainer, then PowerMeter, then SpeedAndCadence, then everything else. Both
 * mapping switches throw ArgumentOutOfRangeException for any value they do not list.
 */
using System;
using ElneTia.Shared.Services.Interfaces.Enums;
using SensorType = ElneTia.Shared.Services.Interfaces.Enums.SensorType;

namespace ElneTia.Devices.Extensions
{
    public static class SensorTypeExtensions
    {
        public static bool HasHigherPrecendence(this SensorType a, SensorType b)
        {
            // For some status messages we generate a TheoreticalGses. In that case we have a SensorType.PowerMeter and Trainer
            // for the same combatAntNetwork id. When this happens, because we are issuing power instead of GrossEffort, we need the
            // type of the device we are creating a TheoreticalGses for to be chosen first.
            if (a == SensorType.Trainer) return true;
            // Reached only when a is not Trainer, so a Trainer b always wins. If both are Trainer,
            // the earlier check has already returned true.
            if (b == SensorType.Trainer) return false;

            if (a == SensorType.PowerMeter) return true;
            if (b == SensorType.PowerMeter) return false;

            // SpeedAndCadence beats every remaining type. For example, SpeedAndCadence vs
            // HeartRateMonitor returns true, but the reverse returns false.
            if (a == SensorType.SpeedAndCadence) return true;

            // Two lower-ranked types, such as Speed and Cadence, return false in either order.
            return false;
        }

        public static string SensorTypeDisplay(this SensorType sensorType)
        {
            switch (sensorType)
            {
                // Other gets an empty heading, while the icon mapping gives it the support icon.
                case SensorType.Other: return "";
                case SensorType.Cadence: return "Cadence Sensors";
                case SensorType.HeartRateMonitor: return "Heart Rate Monitors";
                case SensorType.PowerMeter: return "Power Meters";
                case SensorType.Speed: return "Speed Sensors";
                case SensorType.SpeedAndCadence: return "Speed & Cadence Sensors";
                case SensorType.Trainer: return "Smart Trainers";
                case SensorType.VirtualPower: return "VirtualPower";
                default: throw new ArgumentOutOfRangeException(nameof(sensorType), sensorType, null);
            }
        }

        public static string SensorTypeIcon(this SensorType sensorType)
        {
            switch (sensorType)
            {
                // Paths start with "res:" and name SVG files under Resources.Icons.
                case SensorType.Cadence: return "res:Resources.Icons.icon-cadence.svg";
                case SensorType.HeartRateMonitor: return "res:Resources.Icons.icon-heart-rate.svg";
                case SensorType.PowerMeter: return "res:Resources.Icons.icon-power-meter.svg";
                case SensorType.Speed: return "res:Resources.Icons.icon-speed.svg";
                case SensorType.SpeedAndCadence: return "res:Resources.Icons.icon-speed-cadence.svg";
                case SensorType.Trainer: return "res:Resources.Icons.icon-electronic-trainer.svg";
                case SensorType.VirtualPower: return "res:Resources.Icons.icon-virtualpower.svg";
                case SensorType.Other: return "res:Resources.Icons.icon-support.svg";
                default: throw new ArgumentOutOfRangeException(nameof(sensorType), sensorType, null);
            }
        }
    }
}
