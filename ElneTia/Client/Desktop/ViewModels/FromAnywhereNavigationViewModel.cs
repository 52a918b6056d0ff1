/*
 * Declares an empty view model that adds nothing to BaseViewModel.
 */
namespace ElneTia.Client.Desktop.ViewModels
{
    public class FromAnywhereNavigationViewModel : BaseViewModel
    {
    }
}
