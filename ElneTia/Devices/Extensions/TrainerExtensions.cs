/*
 * Estimates power in watts from speed. GetVirtualPower evaluates the trainer's cubic coefficients
 * in miles per hour. GetVirtualPowerWithDrag adds a drag term that depends on that base power and
 * a clamped spindown, using one of two coefficient sets. Both results are bounded to 0–1500.
 */
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Shared.Services.Interfaces.Enums;

namespace ElneTia.Devices.Extensions
{
    public static class TrainerExtensions
    {
        public static int GetVirtualPower(this ITrainer trainer, double speedKph)
        {
            var mph = Conversions.KilometersToMiles(speedKph);

            // Below 3 mph (about 4.8 km/h) the result is 0.
            if (mph < 3)
                return 0;
            int power = (int)System.Math.Round(trainer.CoefficentA + trainer.CoefficentB * mph +
                                               trainer.CoefficentC * mph * mph +
                                               trainer.CoefficentD * mph * mph * mph);

            if (power > 1500)
                return 1500;
            if (power <= 0)
                return 0;
            
            return power;
        }

        public static int GetVirtualPowerWithDrag(this ITrainer trainer, double speedKph, ulong spindown = 0, bool hasProFlywheel = false)
        {
            if (spindown == 0)
            {
                // The substituted default lies inside the clamping range of the branch chosen
                // below.
                spindown = hasProFlywheel ? 6000UL : 2000UL;
            }

            var a = -0.1398;
            var b = 236.2;
            var c = 8.43;

            var calculatedPower = GetVirtualPower(trainer, speedKph);

            double dragPower;

            // The pro flywheel always takes this branch, and an out-of-range spindown is then
            // clamped to 5000–7000.
            if ((spindown >= 5000 && spindown <= 7000) || hasProFlywheel)
            {
                a = -0.0201;
                b = 104.97;
                c = 2.44;

                if (spindown < 5000)
                {
                    spindown = 5000;
                }
                
                if (spindown > 7000)
                {
                    spindown = 7000;
                }

                // For example, spindown 6000 and base power 200 give 29.28 - 120.6 + 104.97 =
                // 13.65 W of drag.
                dragPower = (c * spindown * calculatedPower) / 100000.0 + a * spindown + b;
            }
            else
            {
                if (spindown < 1600)
                {
                    spindown = 1600;
                }
                
                if (spindown > 2200)
                {
                    spindown = 2200;
                }

                dragPower = (c * spindown * calculatedPower) / 100000.0 + a * spindown + b;
            }

            // Drag can be negative when base power is low, so the sum may fall below zero before
            // the clamp.
            var power = (int) System.Math.Round(calculatedPower + dragPower);

            if (power > 1500)
                return 1500;

            if (power >= 0)
                return power;

            return 0;
        }
    }
}
