/*
 * Estimates rider power from wheel speed for a given trainer. GetVirtualPower evaluates the
 * trainer's cubic in miles per hour. GetVirtualPowerWithDrag adds a correction term driven by a
 * spindown value, with one set of constants when the spindown is within 5000..7000 or a pro
 * flywheel is flagged, and another set otherwise. Both results are rounded and clamped to 0..1500
 * watts.
 */
using System;
using ElneTia.Shared.Services.Domain;
using ElneTia.Shared.Services.Services;

namespace ElneTia.Shared.Services.Extensions
{
    public static class TrainerExtensions
    {
        public static int GetVirtualPower(this Trainer trainer, double speedKph)
        {
            var speedMph = Conversions.KmPerHourToMilesPerHour(speedKph);

            // Below 3 mph the cubic is not evaluated and power is 0.
            if (speedMph < 3) return 0;
            var a = (trainer.CoefficentA
                    + trainer.CoefficentB * speedMph
                    + trainer.CoefficentC * speedMph * speedMph
                    + trainer.CoefficentD * speedMph * speedMph * speedMph);

            // Rounded, then clamped: a raw 1523.6 returns 1500, and any value at or below 0
            // returns 0.
            var power = (int)Math.Round(a);

            if (power > 1500) return 1500;
            if (power <= 0) return 0;
            return power;
        }

        public static int GetVirtualPowerWithDrag(
            this Trainer trainer,
            double speedKph,
            ulong spindown = default(ulong),
            bool hasProFlywheel = default(bool))
        {
            // A zero spindown counts as unset and is replaced by 6000 with a pro flywheel or 2000
            // without.
            if (spindown == default(ulong))
            {
                spindown = (ulong)(hasProFlywheel ? 6000 : 2000);
            }

            double power;
            var intercept = -0.1398;
            var slope = 236.2;
            var curvature = 8.43;
            var calculatedPower = trainer.GetVirtualPower(speedKph);

            // The pro-flywheel branch is taken for a spindown of 5000..7000 or whenever
            // hasProFlywheel is set. For example, hasProFlywheel with a spindown of 9000 is
            // clamped to 7000.
            if (((spindown >= 5000UL) && (spindown <= 7000UL)) || hasProFlywheel)
            {
                intercept = -0.0201;
                slope = 104.97;
                curvature = 2.44;

                if (spindown == default(ulong))
                {
                    spindown = 6000;
                }
                else if (spindown < 5000)
                {
                    spindown = 5000;
                }
                else if (spindown > 7000)
                {
                    spindown = 7000;
                }

                // Correction = curvature·spindown·base/100000 + intercept·spindown + slope. For
                // example, spindown 6000 and base 200 give 29.28 − 120.6 + 104.97 ≈ 13.65, so the
                // total is 213.65 and rounds to 214.
                power = (curvature * spindown * calculatedPower) / 100000 + (intercept * spindown) + slope;
            }
            else
            {
                // The standard branch clamps the spindown into 1600..2200 before applying the
                // default constants, so a spindown of 3000 behaves like 2200.
                if (spindown == default(ulong))
                {
                    spindown = 2000;
                }
                else if (spindown < 1600)
                {
                    spindown = 1600;
                }
                else if (spindown > 2200)
                {
                    spindown = 2200;
                }

                power = (curvature * spindown * calculatedPower) / 100000 + (intercept * spindown) + slope;
            }

            // The base power and the correction are summed and rounded, then clamped to 0..1500 as
            // in GetVirtualPower.
            var totalPower = (int) Math.Round(calculatedPower + power);

            if (totalPower > 1500)
            {
                return 1500;
            }
            return totalPower <= 0 ? 0 : totalPower;
        }

    }
}
