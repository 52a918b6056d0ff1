/*
 * Each method adds an amount, given in the unit its name states, to a TimeSpan and returns the new
 * value. The argument is converted by the matching TimeSpan.From factory. TimeSpan is a value
 * type, so the input is unchanged. Negative values subtract, and a total beyond TimeSpan's range
 * makes Add throw OverflowException.
 */
using System;

namespace ElneTia.Extensions {
    public static class TimeSpanExtensions {

        public static TimeSpan AddDays( this TimeSpan timeSpan, double value ) {
            return timeSpan.Add( TimeSpan.FromDays( value ) );
        }

        public static TimeSpan AddHours( this TimeSpan timeSpan, double value ) {
            return timeSpan.Add( TimeSpan.FromHours( value ) );
        }

        public static TimeSpan AddMilliseconds( this TimeSpan timeSpan, double value ) {
            return timeSpan.Add( TimeSpan.FromMilliseconds( value ) );
        }

        public static TimeSpan AddMinutes( this TimeSpan timeSpan, double value ) {
            return timeSpan.Add( TimeSpan.FromMinutes( value ) );
        }

        public static TimeSpan AddSeconds( this TimeSpan timeSpan, double value ) {
            return timeSpan.Add( TimeSpan.FromSeconds( value ) );
        }

        /// <summary>
        /// Takes a long rather than a double, so the amount is added exactly without unit
        /// conversion.
        /// </summary>
        public static TimeSpan AddTicks( this TimeSpan timeSpan, long value ) {
            return timeSpan.Add( TimeSpan.FromTicks( value ) );
        }

    }
}
