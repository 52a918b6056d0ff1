/*
 * Runs code against an exception while the current thread's UI culture is temporarily swapped.
 * Culture-dependent text, such as ToString output, is then produced in the requested culture.
 */
using System;
using System.Globalization;
using System.Threading;

namespace ElneTia.Client.Services.Extensions
{
    public static class ExceptionExtensions
    {
        /// <summary>
        /// Produce a string with respect to the given UI CultureInfo.
        /// </summary>
        public static string ToString(this Exception exception, CultureInfo cultureInfo) =>
            exception.DoWith(self => self.ToString(), cultureInfo);

        /// <summary>
        /// Both DoWith overloads save the thread's UI culture, set the requested one, run the
        /// delegate and restore the saved one. The ToString overload above goes through the generic
        /// overload, and its CultureInfo parameter keeps it from clashing with the instance
        /// ToString().
        /// </summary>
        public static void DoWith(this Exception exception, Action<Exception> action, CultureInfo cultureInfo)
        {
            CultureInfo cultureBeingRestored = Thread.CurrentThread.CurrentUICulture;
            try
            {
                Thread.CurrentThread.CurrentUICulture = cultureInfo;
                action(exception);
            }
            finally
            {
                // Restored in finally, so the caller's UI culture comes back even when the
                // delegate throws.
                Thread.CurrentThread.CurrentUICulture = cultureBeingRestored;
            }
        }

        public static TResult DoWith<TResult>(this Exception exception, Func<Exception, TResult> func, CultureInfo cultureInfo)
        {
            CultureInfo cultureBeingRestored = Thread.CurrentThread.CurrentUICulture;
            try
            {
                Thread.CurrentThread.CurrentUICulture = cultureInfo;
                return func(exception);
            }
            finally
            {
                Thread.CurrentThread.CurrentUICulture = cultureBeingRestored;
            }
        }
    }
}
