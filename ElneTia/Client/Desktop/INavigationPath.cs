namespace ElneTia.Client.Desktop
{
    /// <summary>
    /// Marks a route declared by a navigation module for view models of type TViewModel.
    /// </summary>
    public interface INavigationPath<in TViewModel>
    {
    }

    /// <summary>
    /// A region container as registered with IRegionContainerManager.Register.
    /// </summary>
    public class RegionContainerInfo
    {
    }
}
