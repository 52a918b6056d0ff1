using System;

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
        public RegionContainerInfo(string name, string parentName, Type type, bool allowSiblings)
        {
            Name = name;
            ParentName = parentName;
            Type = type;
            AllowSiblings = allowSiblings;
        }

        public string Name { get; }

        public string ParentName { get; }

        public Type Type { get; }

        public bool AllowSiblings { get; }
    }
}
