/*
 * Produces random test values: strings, numbers, dates, enum members, and formatted contact data.
 * Every method draws from one shared Random instance. That instance is seeded from the current
 * tick count, so each run gives a different sequence. The range helpers build on Long, so DateTime
 * and the sized String overload inherit its lower-inclusive, upper-exclusive bounds.
 */
using System;
using System.Linq;
using System.Text;

namespace ElneTia.Utilities
{
    public static class RandomGenerator
    {
        /// <summary>
        /// The 64-bit tick count is cast to int, so only its low 32 bits become the seed.
        /// </summary>
        private static readonly System.Random Random = new System.Random((int)System.DateTime.Now.Ticks);

        public static string AlphaNumeric(int length)
        {
            if (length <= 0)
            {
                throw new ArgumentOutOfRangeException("length", length, "Must be a positive integer.");
            }

            // There are 36 symbols, so each position is one of the lowercase letters a to z or one
            // of the digits 0 to 9.
            var chars = "abcdefghijklmnopqrstuvwxyz0123456789";

            var builder = new StringBuilder();

            while (builder.Length < length)
            {
                builder.Append(chars[Random.Next(chars.Length)]);
            }

            return builder.ToString();
        }

        public static bool Bool()
        {
            // Int is never negative, so this returns true for even draws and false for odd ones.
            return ((Int() % 2) == 0);
        }

        public static DateTime DateTime()
        {
            return DateTime(System.DateTime.MinValue, System.DateTime.MaxValue);
        }

        public static DateTime DateTime(DateTime min, DateTime max)
        {
            // The ticks come from Long, so max itself is never returned.
            return new DateTime(Long(min.Ticks, max.Ticks));
        }

        public static double Double()
        {
            return Random.NextDouble();
        }

        public static double Double(double max)
        {
            return Random.NextDouble() * max;
        }

        public static string EmailAddress()
        {
            return string.Format("{0:N}@test.com", Guid.NewGuid());
        }

        public static object Enum(Type type)
        {
            var values = System.Enum.GetValues(type).Cast<object>().ToArray();

            // The remainder maps a non-negative Int onto an index. With three enum values, a draw
            // of 7 gives 7 % 3 = 1, the second value.
            return values[Int() % values.Length];
        }

        public static int Int()
        {
            return Random.Next();
        }

        public static int Int(int max)
        {
            return Random.Next(max);
        }

        public static int Int(int min, int max)
        {
            return Random.Next(min, max);
        }

        public static long Long()
        {
            return Long(0, long.MaxValue);
        }

        public static long Long(long max)
        {
            return Long(0, max);
        }

        public static long Long(long min, long max)
        {
            var buf = new byte[8];
            Random.NextBytes(buf);
            long longRand = BitConverter.ToInt64(buf, 0);
            // The remainder takes the sign of longRand, and Abs folds it into 0 to range−1, so the
            // result lies in [min, max). For example, with min 10 and max 20, longRand −37 gives
            // −7, then 7, then 17.
            return (Math.Abs(longRand % (max - min)) + min);
        }

        public static string PhoneExt()
        {
            // Next has an exclusive upper bound, so extensions run from 1 to 99999.
            return Random.Next(1, 100000).ToString();
        }

        public static string PostalCode()
        {
            // The modulo keeps the number below 100000, and the format pads it to five digits. For
            // example, 95000 + 10000 = 105000 gives "05000".
            return string.Format("{0:00000}", (Math.Abs(Int()) + 10000) % 100000);
        }

        public static string PhoneNumber()
        {
            // The modulo keeps at most ten digits for the mask. For example, 1234567890 formats as
            // "(123)456-7890".
            return string.Format("{0:(000)000-0000}", (Math.Abs(Long()) + 1000000000) % 10000000000);
        }

        public static string String(long size = 256)
        {
            var builder = new StringBuilder();

            for (long index = 0; index < size; index++)
            {
                // Floor of 26 × [0,1) + 65 falls in 65 to 90, which are the uppercase letters A to
                // Z.
                builder.Append(Convert.ToChar(Convert.ToInt32(Math.Floor(26 * Random.NextDouble() + 65))));
            }

            return builder.ToString();
        }

        public static string String(long min, long max)
        {
            // The length is drawn from [min, max), so it never equals max.
            return String(Long(min, max));
        }
    }
}
