/*
 * Expands a calendar recurrence record into dated occurrences. The factory For picks a daily,
 * weekly or monthly subclass from the RecurType flags. The base constructor checks the period and
 * data template and records the result in IsValid instead of throwing. Dates yields the start date
 * and then keeps asking the subclass for the date after the previous one, so each subclass
 * supplies only that step. Occurrences parses the JSON template once, bounds Dates by end date,
 * cutoff and count, and drops excluded positions while keeping the original numbering.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ElneTia.Client.Domain;
using ElneTia.Extensions;
using ElneTia.Model.Enums;

namespace ElneTia.Client.Calendar
{
    public abstract class CalendarRecurrenceHelper
    {
        protected CalendarRecurrenceHelper(CalendarRecurrence entity)
        {
            Entity = entity ?? throw new ArgumentNullException(nameof(entity));
            Period = entity.RecurEvery;
            // The kind is reset to Unspecified, as the end date is in Occurrences; the ticks stay
            // the same.
            StartDateInclusive = DateTime.SpecifyKind(entity.StartDate, DateTimeKind.Unspecified);

            // With a period of 0 the daily step would return the same date again forever, so an
            // invalid helper yields nothing instead.
            if (Period < 1)
            {
                TrackingLastFileLogger.Log($"period should not be < 1. Will try to not crash. period:{Period}", GetType().Name, true);
                IsValid = false;
            }

            // Occurrences has no template to deserialize when it is empty, so the whole helper is
            // marked invalid.
            if (string.IsNullOrWhiteSpace(Entity.DataTemplate))
            {
                TrackingLastFileLogger.Log($"Empty DataTemplate.", GetType().Name, true);
                IsValid = false;
            }
        }

        protected CalendarRecurrence Entity { get; }
        public bool IsValid { get; protected set; } = true;

        protected int Period { get; }
        protected DateTime StartDateInclusive { get; }


        /// <summary>
        /// Lazy and unbounded: it ends only when the subclass returns null, so callers must limit
        /// it, as Occurrences does. IsValid is read when enumeration starts, not when this is
        /// called.
        /// </summary>
        public IEnumerable<DateTime> Dates()
        {
            if (IsValid)
            {
                yield return StartDateInclusive;

                var previous = StartDateInclusive;
                while (true)
                {
                    // Each step gets the previous result, so the weekly helper can move week by
                    // week from the last date it produced.
                    var next = NextOccurenceInternal(previous);
                    if (next == null) break;

                    yield return next.Value;
                    previous = next.Value;
                }
            }

        }

        /// <summary>
        /// Subclasses return a date later than afterDate, or null to end the sequence.
        /// </summary>
        protected abstract DateTime? NextOccurenceInternal(DateTime afterDate);


        public IEnumerable<CalendarOccurrence> Occurrences(DateTime cutoffDate)
        {
            if (!IsValid) return Enumerable.Empty<CalendarOccurrence>();
            // The same JObject is handed to every occurrence rather than one copy each.
            var dataTemplate = JsonConvert.DeserializeObject<JObject>(Entity.DataTemplate);
            if (dataTemplate == null) return Enumerable.Empty<CalendarOccurrence>();

            // Dates must fall strictly before this bound because of TakeWhile; with no EndDate the
            // cutoff alone is used.
            var endDate = DateTime.SpecifyKind(Entity.EndDate ?? cutoffDate, DateTimeKind.Unspecified).ReturnEarlierDate(cutoffDate);
            var excludedIndices = ParseExcludedIndices(Entity.ExcludedIndices);
            // A missing, zero or negative Occurrences value means no count limit.
            var count = Entity.Occurrences ?? 0;
            if (count <= 0) count = int.MaxValue;

            // Take counts excluded dates too, because exclusion happens afterwards, and i is the
            // position in the full sequence. Example: count 3 with excluded "1" gives only indices
            // 0 and 2.
            return Dates()
                .TakeWhile(date => date < endDate)
                .Take(count)
                .Select((x, i) =>
                {
                    if (excludedIndices.Contains(i)) return null;
                    return new CalendarOccurrence(Entity, dataTemplate, x, i);
                })
                .Where(x => x != null);
        }

        /// <summary>
        /// Expects comma-separated integers; a single piece that int.Parse rejects, such as an
        /// empty one in "1,,2", discards the whole list after logging.
        /// </summary>
        private int[] ParseExcludedIndices(string s)
        {
            if (string.IsNullOrWhiteSpace(s)) return new int[0];
            try
            {
                return s.Split(',').Select(int.Parse).ToArray();
            }
            catch
            {
                TrackingLastFileLogger.Log("Couldn't parse excluded recurrence indices. String:" + s, GetType().Name, true);
                return new int[0];
            }
        }


        /// <summary>
        /// Returns null for an unrecognized RecurType, so callers must check the result; a null
        /// entity throws.
        /// </summary>
        public static CalendarRecurrenceHelper For(CalendarRecurrence entity)
        {
            if (entity == null) throw new ArgumentNullException(nameof(entity));
            CalendarRecurrenceHelper result;
            // Flags are checked in the order Daily, then Weekly, then Monthly, so a value with several
            // flags uses the first match.
            if ((entity.RecurType & RecurType.Daily) > 0)
            {
                result = new DailyRecurrenceHelper(entity);
            }
            else if ((entity.RecurType & RecurType.Weekly) > 0)
            {
                result = new WeeklyRecurrenceHelper(entity);
            }
            else if ((entity.RecurType & RecurType.Monthly) > 0)
            {
                result = new MonthlyRecurrenceHelper(entity);
            }
            else
            {
                result = null;
            }

            if (result == null)
            {
                TrackingLastFileLogger.Log($"Can't create recurrence helper for recurrence because RecurType is not recognized. CalendarRecurrence:{entity.Id}, RecurType:{entity.RecurType}", nameof(CalendarRecurrenceHelper), true);
            }

            return result;
        }

        #region RecurrenceHelpers
        /// <summary>
        /// Steps forward by Period days and never returns null.
        /// </summary>
        public class DailyRecurrenceHelper : CalendarRecurrenceHelper
        {
            public DailyRecurrenceHelper(CalendarRecurrence entity) : base(entity)
            {
            }

            protected override DateTime? NextOccurenceInternal(DateTime afterDate)
            {
                return afterDate.AddDays(Period);
            }
        }

        public class WeeklyRecurrenceHelper : CalendarRecurrenceHelper
        {
            /// <summary>
            /// Set of weekday flags on which occurrences fall.
            /// </summary>
            private readonly WeekDays _includedWeekDays;
            
            public WeeklyRecurrenceHelper(CalendarRecurrence entity) : base(entity)
            {
                // With no weekdays given, only the weekday of the start date is used.
                var includedWeekDays = entity.WeekDays == WeekDays.None
                    ? StartDateInclusive.ToWeekDay()
                    : entity.WeekDays;

                // Covers ToWeekDay itself giving None; the fallback is the same value, and only
                // the log entry differs.
                if (includedWeekDays == WeekDays.None)
                {
                    TrackingLastFileLogger.Log("includedWeekDays is empty. Assuming the weekday of the start date is included.", GetType().Name, false);
                    _includedWeekDays = StartDateInclusive.ToWeekDay();
                    return;
                }

                _includedWeekDays = includedWeekDays;
            }

            /// <summary>
            /// The less-than checks rely on the WeekDays flag values rising from Monday to Sunday.
            /// Monday is not tried in this first pass, since it can only start a new week.
            /// </summary>
            protected override DateTime? NextOccurenceInternal(DateTime afterDate)
            {
                // Go in order from Monday to Sunday to not get in an infinite loop.
                var reference = afterDate;
                var currentDate = afterDate.ToWeekDay();
                if (_includedWeekDays.HasFlag(WeekDays.Tuesday) && currentDate < WeekDays.Tuesday)
                    return reference.NextInstanceOfSpecificWeekday(WeekDays.Tuesday);
                if (_includedWeekDays.HasFlag(WeekDays.Wednesday) && currentDate < WeekDays.Wednesday)
                    return reference.NextInstanceOfSpecificWeekday(WeekDays.Wednesday);
                if (_includedWeekDays.HasFlag(WeekDays.Thursday) && currentDate < WeekDays.Thursday)
                    return reference.NextInstanceOfSpecificWeekday(WeekDays.Thursday);
                if (_includedWeekDays.HasFlag(WeekDays.Friday) && currentDate < WeekDays.Friday)
                    return reference.NextInstanceOfSpecificWeekday(WeekDays.Friday);
                if (_includedWeekDays.HasFlag(WeekDays.Saturday) && currentDate < WeekDays.Saturday)
                    return reference.NextInstanceOfSpecificWeekday(WeekDays.Saturday);
                if (_includedWeekDays.HasFlag(WeekDays.Sunday) && currentDate < WeekDays.Sunday)
                    return reference.NextInstanceOfSpecificWeekday(WeekDays.Sunday);

                // Done with this week. Set the reference date to one week before the next Monday so that the **next** call
                // to this method in the result set calculation starts counting the new week at Monday.
                var withoutOffset = reference.NextInstanceOfSpecificWeekday(WeekDays.Monday);
                // Skips Period minus 1 whole weeks; with Period 2 the Monday found is moved 7 days
                // on, leaving one week without occurrences.
                withoutOffset = withoutOffset.AddDays(7*(Period - 1));
                // The day before that Monday is the reference, so the Monday-first search below
                // can land on that Monday itself.
                reference = withoutOffset.AddDays(-1);
                if (_includedWeekDays.HasFlag(WeekDays.Monday)) return reference.NextInstanceOfSpecificWeekday(WeekDays.Monday);
                if (_includedWeekDays.HasFlag(WeekDays.Tuesday)) return reference.NextInstanceOfSpecificWeekday(WeekDays.Tuesday);
                if (_includedWeekDays.HasFlag(WeekDays.Wednesday)) return reference.NextInstanceOfSpecificWeekday(WeekDays.Wednesday);
                if (_includedWeekDays.HasFlag(WeekDays.Thursday)) return reference.NextInstanceOfSpecificWeekday(WeekDays.Thursday);
                if (_includedWeekDays.HasFlag(WeekDays.Friday)) return reference.NextInstanceOfSpecificWeekday(WeekDays.Friday);
                if (_includedWeekDays.HasFlag(WeekDays.Saturday)) return reference.NextInstanceOfSpecificWeekday(WeekDays.Saturday);
                if (_includedWeekDays.HasFlag(WeekDays.Sunday)) return reference.NextInstanceOfSpecificWeekday(WeekDays.Sunday);


                // Reached only when no weekday flag is set in _includedWeekDays.
                TrackingLastFileLogger.Log("Couldn't calculate weekly NextOccurrence. Returning null. This is a bug and should be reported to developers.", GetType().Name, true);
                return null;

            }
        }

        public class MonthlyRecurrenceHelper : CalendarRecurrenceHelper
        {
            public MonthlyRecurrenceHelper(CalendarRecurrence entity) : base(entity)
            {
            }

            protected override DateTime? NextOccurenceInternal(DateTime afterDate)
            {
                // AddMonths clamps to the last day of the month, but each step is counted from the
                // start date, so the day is kept. Example: Jan 31 becomes Feb 28, then Mar 31.
                var monthsFromStart = (afterDate.Year - StartDateInclusive.Year) * 12 + afterDate.Month - StartDateInclusive.Month;
                // Example with Period 2 and start Jan 31: from Jan 31 the offset is 0, giving Mar
                // 31; from Mar 31 it is 2, giving May 31. Never returns null.
                return StartDateInclusive.AddMonths(monthsFromStart + Period);
            }
        }
        #endregion

        /// <summary>
        /// One expanded occurrence: the source record, the shared parsed template exposed as
        /// dynamic, its date, and its zero-based position in the full sequence, excluded dates
        /// included.
        /// </summary>
        public class CalendarOccurrence
        {
            public dynamic DataTemplate { get; }
            public DateTime Date { get; }
            public CalendarRecurrence Entity { get; }
            public int Index { get; }


            public CalendarOccurrence(CalendarRecurrence entity, object dataTemplate, DateTime date, int index)
            {
                Entity = entity ?? throw new ArgumentNullException(nameof(entity));
                DataTemplate = dataTemplate ?? throw new ArgumentNullException(nameof(dataTemplate));
                Date = date;
                Index = index;
            }
        }
    }
}
