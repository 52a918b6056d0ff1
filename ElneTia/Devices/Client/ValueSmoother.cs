namespace ElneTia.Devices.Client
{
    using System;
    using System.Reactive;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reactive.Linq;

    /// <summary>
    /// A class to smooth values.
    /// </summary>
    public static class ValueSmoother
    {
        /// <summary>
        /// Emits, per input, the rounded average of non-null values within the smoothing period.
        /// The period and clock are read for each value, so a new period applies from the next
        /// input.
        /// </summary>
        public static IObservable<int?> SmoothValues(this IObservable<int?> powerSource, Func<DateTimeOffset> timeSource, Func<TimeSpan> smoothingPeriodSource, Func<bool> shouldReset = null)
        {
            return powerSource
                .RollingWindow(timeSource, smoothingPeriodSource, shouldReset)
                .Select(CalculateSmoothedPower);
        }

        /// <summary>
        /// Converts a stream of events into a stream of arrays, where each event/entry in the outputted array
        /// is emitted. For example. If the stream was 1, 2, 3, 4, 5, this function would return 
        /// [1], [1, 2], [1, 2, 3], [1, 2, 3, 4], [1, 2, 3, 4, 5]
        /// </summary>
        /// <typeparam name="T">The type to convert.</typeparam>
        /// <param name="this">The <see cref="IObservable{T}"/> stream to convert</param>
        /// <param name="timeSource">A function to get the CurrentTime.</param>
        /// <param name="timeSpanSource">A function to get the time span to limit the array to.</param>
        /// <returns>An <see cref="IObservable{T[]}"/>, where each event of the stream contains the array
        /// that should be output.</returns>
        public static IObservable<T[]> RollingWindow<T>(this IObservable<T> @this, Func<DateTimeOffset> timeSource, Func<TimeSpan> timeSpanSource, Func<bool> shouldReset = null)
        {
            // A null reset check means the window is never cleared early.
            if (shouldReset == null)
                shouldReset = () => false;
            // Each step copies the list to a new array, so arrays already emitted don't change
            // when the list is trimmed later.
            return Observable.Defer(() => @this
                .Scan(new LinkedList<Timestamped<T>>(), (accumulated, v) =>
                {
                    var timeSpan = timeSpanSource();
                    var currentTime = timeSource();
                    var newItem = new Timestamped<T>(v, currentTime);

                    // A zero period or a reset request keeps only the newest value, so the output
                    // is that value.
                    if (timeSpan.Ticks == 0 || shouldReset())
                    {
                        accumulated.Clear();
                        accumulated.AddLast(newItem);
                        return accumulated;
                    }

                    // Value of the last item we want to keep.
                    var retentionPeriodBegin = currentTime.Subtract(timeSpan);
                    // Added before trimming, so with a non-negative period the newest item always
                    // survives the loop.
                    accumulated.AddLast(newItem);

                    // Items exactly on the boundary are kept. With a 3 s period at 10 s, items
                    // stamped 7 s or later remain.
                    while (accumulated.First.Value.Timestamp < retentionPeriodBegin)
                        accumulated.RemoveFirst();

                    return accumulated;
                })
                .Select(list => list.Select(timestamped => timestamped.Value).ToArray()));
        }

        /// <summary>
        /// The window is never empty. Example: [100, null, 110] averages to 105. Math.Round rounds
        /// halves to even, so 102.5 gives 102.
        /// </summary>
        private static int? CalculateSmoothedPower(int?[] window)
        {
            int? mostRecentValue = window.Last();
            if (mostRecentValue == null)
            {
                return null;
            }

            // A power value of zero means that the trainer is paused.
            if (mostRecentValue == 0)
            {
                return 0;
            }

            // Let's maintain a running average.
            // We'll want to filter out any null values 
            // and use our default value of 0 as a fallback for any other logic screw ups because reasons
            return (int)Math.Round(window.Where(i => i != null).Average(i => i ?? 0));
        }
    }
}
