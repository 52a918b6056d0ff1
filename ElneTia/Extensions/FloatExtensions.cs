/*
 * Small float helpers: pairing a value with an invariant-culture display string, and comparing
 * within a tolerance.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace ElneTia.Extensions
{
    public static class FloatExtensions
    {
        /// <summary>
        /// The key keeps the raw value, and only the string is scaled: 0.25f with multiplier 100
        /// gives the key 0.25 and the text "25".
        /// </summary>
        public static KeyValuePair<float, string> ToKeyValuePair(this float floatValue, int floatValueDisplayMultiplier = 1)
        {
            return new KeyValuePair<float, string>(floatValue, (floatValue * floatValueDisplayMultiplier).ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// The bound is inclusive: 1.0005f and 1f are Almost equal under the default precision.
        /// </summary>
        public static bool Almost(this float x, float y, float precision = 0.001f)
        {
            return Math.Abs(x - y) <= precision;
        }        
    }
}
