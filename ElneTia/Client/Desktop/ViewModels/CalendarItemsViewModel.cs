/*
 * Keeps a growing list of calendar items. The list starts from the calendar's default range, with
 * today's day item selected. OnNavigatedToExtent adds about one month of items at either end when
 * the view reaches an edge.
 */
using System.Linq;
using ReactiveUI;
using ElneTia.Interfaces;

namespace ElneTia.Client.Desktop.ViewModels
{
    public class CalendarItemsViewModel : ViewModel<object>
    {
        private readonly Calendar _calendar;
        private ICalendarItem _currentItem;

        public CalendarItemsViewModel(IAccessor accessor, Calendar calendar) : base(accessor)
        {
            _calendar = calendar ?? throw new System.ArgumentNullException(nameof(calendar));

            _calendar.Initialize();
            var items = new ObservableCollection<ICalendarItem>(_calendar.GetDefaultItems());

            // SingleOrDefault gives null when no day item matches today. It throws if more than
            // one does.
            CurrentItem = items.OfType<DayCalendarItem>().SingleOrDefault(x => x.Date == _calendar.Today);
            Items = items;
        }

        public ICalendarItem CurrentItem
        {
            get => _currentItem;
            private set => this.RaiseAndSetIfChanged(ref _currentItem, value);
        }

        public ObservableCollection<ICalendarItem> Items { get; }

        /// <summary>
        /// Items must be non-empty, because First and Last throw on an empty collection.
        /// </summary>
        public void OnNavigatedToExtent(bool toFuture)
        {
            if (toFuture)
            {
                // Future items start the day after the last item's date and run one month on from
                // there.
                var first = Items.Last().Date;
                var start = first.AddDays(1);
                foreach (var item in _calendar.GetItems(start, start.AddMonths(1)))
                {
                    Items.Add(item);
                }
            }
            else
            {
                var first = Items.First().Date;
                var last = first.AddDays(-1);
                // The past range ends the day before the first item. It is reversed and each item
                // is inserted at index 0, so the list stays in date order.
                foreach (var item in _calendar.GetItems(last.AddMonths(-1), last).Reverse())
                {
                    Items.Insert(0, item);
                }
            }
        }
    }
}
