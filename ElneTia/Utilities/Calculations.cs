using System;
using System.Collections.Generic;
using System.Linq;
using ElneTia.Interfaces;

namespace ElneTia.Utilities
{
    public static class Calculations
    {
        public static int ExpectedKj(float averageFtpPercent, int ftp)
        {
            // For example, 75% of a 200 W FTP gives 150.
            return (int)Math.Round(averageFtpPercent * ftp / 100);
        }

        public static int CalculateFtpFromRampTest(int currentFtp, IWorkoutData[] workoutData)
        {
            if (workoutData == null)
                throw new ArgumentNullException("workoutData");

            int interval = -1;
            double ftp;
            double powerFor5Minutes;
            int finalInterval;
            // Samples are sorted by time, and each one is treated as one second, so 60 samples
            // make a minute and 300 make five.
            IWorkoutData[] sortedSamplesArray = workoutData.OrderBy(wd => wd.Ticks).ToArray();
            if (sortedSamplesArray.Length < 60)
                return 0;
            double avgPower;
            double maxAvgPower = -1;

            // Iterate down through an array of workout data starting from the beginning index (0)
            // until we can no longer take a full minute of power averages, index 0 - workoutData.Length - 60.
            for (int i = 0; i <= (sortedSamplesArray.Length - 60); i++)
            {
                // Create a subset containing 60 samples starting at the current index, i.
                IWorkoutData[] minuteOfData = sortedSamplesArray.Skip(i).Take(60).ToArray();

                // average them to get a minute of power average
                avgPower = minuteOfData
                    .Average(wd => wd.Power ?? 0);

                // if we get an avg that is at least as high as the best so far, we keep track of the index of the last sample
                // of that minute and keep going until we have iterated through all possible minute averages.
                if (avgPower >= maxAvgPower)
                {
                    maxAvgPower = avgPower;
                    interval = i + (59);
                }
            }

            // calculate an average power for the 5 minutes leading up to the end of the peak minute.
            powerFor5Minutes = sortedSamplesArray
                .Skip(interval - 300)
                .Take(300)
                .Average(wd => wd.Power ?? 0);

            // These terms scale currentFtp by how late the peak minute ends. For example, an
            // interval of 600 gives currentFtp × 0.76.
            ftp = currentFtp * (((interval - 300) * 0.001) + 0.46);
            finalInterval = interval - 540;
            double x = currentFtp * ((finalInterval * 0.001) + 0.58);
            double totalvariance = maxAvgPower - (powerFor5Minutes - x + ftp);

            // A negative variance is clamped to 0, so the result is never above 75% of the best
            // minute.
            totalvariance = (totalvariance < 0 ? 0 : totalvariance);

            // For example, a best minute of 300 W with no variance gives 225.
            return (int)Math.Round(((maxAvgPower) * (75f / 100)) - (totalvariance / 2));
        }

        public static bool IsFtpValid(int ftp) => ftp >= 1 && ftp <= 1000;

        public static bool IsUnitlessWeightValid(double unitLessWeight) => unitLessWeight >= 1 && unitLessWeight <= 1000;

        /// <summary>
        /// An FTP of 0 or below gives 0 instead of dividing by zero.
        /// </summary>
        public static double IntensityFactor(int ftp, double normalizedPower) => ftp > 0 ? normalizedPower / ftp : 0;

        /// <summary>
        /// Maps each rating from 1 to 10 to an intensity factor, from 0.55 up to 1.00 in steps of
        /// 0.05.
        /// </summary>
        private static Lazy<Dictionary<byte, double>> _userIntensityRatings = new Lazy<Dictionary<byte, double>>(InitUserIntensityRatings);

        private static Dictionary<byte, double> InitUserIntensityRatings()
        {
            Dictionary<byte, double> rv = new Dictionary<byte, double>
            {
                {1, .55},
                {2, .60},
                {3, .65},
                {4, .70},
                {5, .75},
                {6, .80},
                {7, .85},
                {8, .90},
                {9, .95},
                {10, 1.00}
            };

            return rv;
        }

        public static byte UserIntensityRatingFromTrainingStressScore(int activeDuration, double tss)
        {
            // TSS	= (sec x NP x IF) / (FTP x 3600) x 100
            // TSS = (sec x IF^2) / 36
            // TSS * 36 / sec = IF^2
            // sqrt(TSS * 36 / sec) = IF

            double intensityFactor = Math.Sqrt(tss * 36d / activeDuration);
            // The rating defaults to 1. An activeDuration of 0 makes the factor infinite or NaN.
            byte intensityRating = 1;
            double largestDelta = 0;

            for (byte i = 1; i <= 10; i++)
            {
                double diff = Math.Abs(_userIntensityRatings.Value[i] - intensityFactor);

                // Compares against the previous rating's difference rather than the smallest so
                // far, so this picks the last rating where the difference was still shrinking.
                if (diff < largestDelta)
                    intensityRating = i;

                largestDelta = diff;
            }

            return intensityRating;
        }

        public static int EstimateTss(byte intensityValue, TimeSpan duration)
        {
            // Out-of-range ratings give 0 instead of a dictionary lookup failure.
            if (intensityValue < 1 || intensityValue > 10)
                return 0;

            double intensityRating = _userIntensityRatings.Value[intensityValue];
            double tss = (intensityRating * intensityRating * duration.TotalSeconds) / 36;
            int workoutBufferSeconds = 0;

            double slope;
            double startFactor = 0.95;
            // Up to one hour, the plain TSS is returned. Longer workouts are scaled down from 0.95
            // as time passes.
            if (duration.TotalHours <= 1) { return (int)Math.Round(tss); }
            else if (duration.TotalHours > 1 && duration.TotalHours < 1.50) { workoutBufferSeconds = 3600; slope = 2.777777777777778e-05; }
            else { workoutBufferSeconds = 5400; slope = 8.333333333333334e-06; startFactor = 0.95 - (1800 * 2.777777777777778e-05); }

            // For example, at 1.25 h the factor is 0.95 − 900 × 2.78e-5 = 0.925.
            return (int)Math.Round(tss * (startFactor - ((duration.TotalSeconds - workoutBufferSeconds) * slope)));
        }
    }
}
