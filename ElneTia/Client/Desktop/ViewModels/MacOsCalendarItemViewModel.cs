/*
 * MacOsCalendarItemModel pairs a calendar day with a position in that day's entries, some
 * displayed content and optional planned-activity data. It works out past and today by comparing
 * the day's date with the calendar's Today each time they are read. MacOsCalendarItemViewModel
 * copies these values into change-notifying properties in SetModel and passes Content to the
 * content view model it wraps, so one instance can be reused for different items.
 */
using System;
using ReactiveUI;
using ElneTia.Client.Calendar;
using ElneTia.Client.Domain;
using ElneTia.Model.Enums;

namespace ElneTia.Client.Desktop.ViewModels
{
    public class MacOsCalendarItemModel
    {
        private readonly Calendar _calendar;

        /// <summary>
        /// The calendar is required, but content and data may be null. Index is the entry's
        /// position among the entries built for the same day.
        /// </summary>
        public MacOsCalendarItemModel(Calendar calendar, DayCalendarItem item, int index,
            object content = null, CalendarPlannedActivityData data = null)
        {
            _calendar = calendar ?? throw new ArgumentNullException(nameof(calendar));
            Content = content;
            Data = data;
            Index = index;
            Item = item;
        }

        public object Content { get; set; }
        public CalendarPlannedActivityData Data { get; }
        public int Index { get; }
        public DayCalendarItem Item { get; }

        /// <summary>
        /// These are evaluated on every read against the calendar's current Today, while the view
        /// model stores only the values seen when SetModel ran.
        /// </summary>
        public bool IsPast => Item.Date < _calendar.Today;
        public bool IsToday => Item.Date == _calendar.Today;
    }

    public class MacOsCalendarItemViewModel<TContentViewModel> : ItemViewModel<MacOsCalendarItemModel>
        where TContentViewModel : BaseViewModel
    {
        private DateTime _date;
        private int _index;
        private bool _isPast;
        private bool _isToday;
        private RacePriority _racePriority;

        public MacOsCalendarItemViewModel(TContentViewModel contentViewModel)
        {
            ContentViewModel = contentViewModel ?? throw new ArgumentNullException(nameof(contentViewModel));
        }

        public TContentViewModel ContentViewModel { get; }
        public DateTime Date { get => _date; private set => this.RaiseAndSetIfChanged(ref _date, value); }
        public int Index { get => _index; private set => this.RaiseAndSetIfChanged(ref _index, value); }
        public bool IsPast { get => _isPast; private set => this.RaiseAndSetIfChanged(ref _isPast, value); }
        public bool IsToday { get => _isToday; private set => this.RaiseAndSetIfChanged(ref _isToday, value); }
        public RacePriority RacePriority { get => _racePriority; private set => this.RaiseAndSetIfChanged(ref _racePriority, value); }

        public override void SetModel(object obj)
        {
            // A direct cast: an argument of any other type throws InvalidCastException, and null
            // fails at item.Item.
            var item = (MacOsCalendarItemModel) obj;
            Model = item;
            Date = item.Item.Date;
            Index = item.Index;
            IsPast = item.IsPast;
            IsToday = item.IsToday;
            // Entries without planned activity data, such as annotations and unplanned rides, show
            // as None priority.
            RacePriority = item.Data?.RacePriority ?? RacePriority.None;
            // Content is passed on exactly as stored, which can be null or whatever object the
            // calendar view model put there.
            ContentViewModel.SetModel(item.Content);
        }
    }
}
