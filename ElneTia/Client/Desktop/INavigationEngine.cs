/*
 * Declares the navigation and presentation contracts: an engine that registers view models,
 * per-view-model modules that prompt and register, path objects that check and run a transition
 * for a result, a presentation engine that adds, removes and queries view models in named regions,
 * and a manager for a tree of named region containers.
 */
using System;
using System.Reactive;
using ElneTia.Client.Desktop.Models;

namespace ElneTia.Client.Desktop {
    public interface INavigationEngine {
        void Register<TViewModel>(TViewModel viewModel)
            where TViewModel : BaseViewModel;

        void Deregister<TViewModel>(TViewModel viewModel)
            where TViewModel : BaseViewModel;
    }

    /// <summary>
    /// The in modifier makes this contravariant, so a module for a base view model type can stand
    /// in for a module for a derived one.
    /// </summary>
    public interface INavigationModule<in TViewModel> 
        where TViewModel : BaseViewModel {
        System.Threading.Tasks.Task<PromptResult> PromptAsync(TViewModel viewModel, PromptModel model);
        
        void Register(TViewModel viewModel);

        void Deregister(TViewModel viewModel);
    }

    public interface IPathInvokable<in TViewModel, in TResult>
        where TViewModel : BaseViewModel {
        bool CanInvoke(TViewModel viewModel, TResult result);

        System.Threading.Tasks.Task Invoke(TViewModel viewModel, TResult result);
    }

    public interface IPathInvokable<in TViewModel, TTargetViewModel, in TResult> 
        : IPathInvokable<TViewModel, TResult>
        where TViewModel : BaseViewModel {
        /// <summary>
        /// This hides the base Invoke, and because the two differ only in return type, an
        /// implementing class must implement at least one of them explicitly.
        /// </summary>
        new System.Threading.Tasks.Task<TTargetViewModel> Invoke(TViewModel viewModel, TResult result);
    }

    public interface IPresentationEngine {
        /// <summary>
        /// Unit carries no data, so subscribers learn only that the regions changed.
        /// </summary>
        IObservable<Unit> RegionsChanged { get; }
        
        IObservable<Unit> Navigated { get; }

        void ActivateRegionContainers(string regionName);

        /// <summary>
        /// The optional arguments default to default reuse info, a null model factory and
        /// removeSiblings false.
        /// </summary>
        TViewModel Add<TViewModel>(
            string regionName,
            ReuseInfo reuseInfo = default,
            Func<object> getModel = null,
            bool removeSiblings = false)
            where TViewModel : BaseViewModel;

        void AutoPrepare(string regionName);

        TBehavior GetBehavior<TBehavior>(string regionName)
            where TBehavior : class;

        object[] ItemsInRegion(string regionName);

        bool RegionExists(string regionName);

        void Register<TViewModel>(string regionName, Func<TViewModel> getViewModel)
            where TViewModel : BaseViewModel;

        void Remove(string regionName, object item);

        void RemoveAll(string regionName, Func<object, bool> predicate = null);
    }

    public interface IRegionContainerManager {
        /// <summary>
        /// Each container is registered under a parent name; allowSiblings defaults to false.
        /// </summary>
        void Register<T>(string name, string parentName, bool allowSiblings = false);

        RegionContainerInfo GetInfo(string name);

        RegionContainerInfo[] GetChildrenInfos(string name);

        /// <summary>
        /// By default createIfNotExists is true.
        /// </summary>
        object Get(RegionContainerInfo info, bool createIfNotExists = true);

        void Set(RegionContainerInfo info, object container);
    }

    public interface ISubscriptionNavigationPath<in TViewModel> : INavigationPath<TViewModel>
        where TViewModel : BaseViewModel {
        /// <summary>
        /// The caller receives and owns the returned IDisposable.
        /// </summary>
        IDisposable Subscribe(TViewModel viewModel);
    }
}
