/*
 * Turns a week item into two display strings, Duration and Tss, by summing seven days fetched from
 * the injected calendar. Setting Item to an unequal value raises its change notification and then
 * recomputes both strings. Setting an equal value does nothing.
 */
using System;
using System.Linq;
using ReactiveUI;

namespace ElneTia.Client.Desktop.ViewModels
{
    public class WeekCalendarItemViewModel : BaseViewModel
    {
        private readonly Calendar _calendar;
        private WeekCalendarItem _item;
        private string _duration;
        private string _tss;

        public WeekCalendarItemViewModel(Calendar calendar)
        {
            _calendar = calendar ?? throw new ArgumentNullException(nameof(calendar));
        }

        public WeekCalendarItem Item
        {
            get => _item;
            set
            {
                if (_item == value)
                    return;

                _item = value;
                this.RaisePropertyChanged();

                // Runs after the Item notification, so Item listeners see the old Duration and Tss
                // until their own notifications follow.
                OnItemChanged();
            }
        }

        public string Duration
        {
            get => _duration;
            private set => this.RaiseAndSetIfChanged(ref _duration, value);
        }

        public string Tss
        {
            get => _tss;
            private set => this.RaiseAndSetIfChanged(ref _tss, value);
        }

        private static string FormatHours(TimeSpan span)
        {
            // Hours come from TotalHours cast to int, and minutes are padded to two digits.
            // Seconds are dropped, so 1 h 5 min 40 s shows as 1:05.
            return $"{(int)span.TotalHours}:{span.Minutes:00}";
        }

        /// <summary>
        /// Totals the seven days starting at Item.Date; Item must not be null.
        /// </summary>
        private void OnItemChanged()
        {
            // The days are materialized once, so every Sum below reuses the same lookups instead
            // of calling GetDay again.
            var days = Enumerable.Range(0, 7)
                .Select(x => _calendar.GetDay(Item.Date.AddDays(x)))
                .ToArray();

            // LINQ has no TimeSpan Sum, so the ticks are summed and converted back. An empty week
            // gives 0:00.
            var prescribedDuration = TimeSpan.FromTicks(days.Sum(x => x.PrescribedDuration.Ticks));

            // Weeks starting after today show only prescribed values; other weeks show actual /
            // prescribed, e.g. "1:30 / 2:00" and "85 / 120".
            if (_calendar.Today < Item.Date)
            {
                // Hours are shown as a total including whole days, so a 25-hour week shows as 25:00.
                Duration = FormatHours(prescribedDuration);
                Tss = $@" {days.Sum(x => x.PrescribedTss):N0}";
            }
            else
            {
                var actualDuration = TimeSpan.FromTicks(days.Sum(x => x.ActualDuration.Ticks));
                Duration = $"{FormatHours(actualDuration)} / {FormatHours(prescribedDuration)}";
                // N0 prints each total with no decimals and uses the current culture's group
                // separators.
                Tss = $@"{days.Sum(x => x.ActualTss):N0} / {days.Sum(x => x.PrescribedTss):N0}";
            }
        }
    }
}
