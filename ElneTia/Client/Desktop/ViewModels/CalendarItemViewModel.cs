/*
 * Holds one calendar item in a bindable property that raises change notifications when the item is
 * replaced.
 */
using ReactiveUI;

namespace ElneTia.Client.Desktop.ViewModels
{
    public class CalendarItemViewModel : BaseViewModel
    {
        private ICalendarItem _item;

        public ICalendarItem Item
        {
            get => _item;
            set => this.RaiseAndSetIfChanged(ref _item, value);
        }
    }
}
