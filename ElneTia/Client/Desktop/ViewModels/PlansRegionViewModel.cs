/*
 * Gives the training plans region its fixed title and adds no other members.
 */
using ElneTia.Client.Interfaces;
using ElneTia.Interfaces;

namespace ElneTia.Client.Desktop.ViewModels
{
    public class PlansRegionViewModel : ViewModel<object>, ITitled
    {
        public PlansRegionViewModel(IAccessor accessor) : base(accessor)
        {
        }

        public string Title => "Training Plans";
    }
}
