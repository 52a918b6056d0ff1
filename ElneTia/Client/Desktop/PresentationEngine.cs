using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using ReactiveUI;
using ElneTia.Client.Desktop.ViewModels;
using ElneTia.Interfaces;

namespace ElneTia.Client.Desktop
{
    /// <summary>
    /// Keeps the view models of each region. A view model added is created through the accessor,
    /// given its model, registered with its navigation module and made active; one removed is
    /// deactivated, deregistered and disposed. The views that drew the regions are not part of it.
    /// </summary>
    public class PresentationEngine : IPresentationEngine
    {
        /// <summary>
        /// Regions that live inside a view model: such a region exists while its container is shown
        /// in the parent region; the other regions always exist.
        /// </summary>
        private static readonly IDictionary<string, Tuple<string, Type>> Containers = new Dictionary<string, Tuple<string, Type>>
        {
            [RegionNames.Main] = Tuple.Create(RegionNames.ShellContent, typeof(NavigationViewModel)),
            [RegionNames.Plans] = Tuple.Create(RegionNames.Main, typeof(PlansRegionViewModel)),
        };

        private readonly IAccessor _accessor;
        private readonly INavigationEngine _navigationEngine;
        private readonly IDictionary<string, List<BaseViewModel>> _regions = new Dictionary<string, List<BaseViewModel>>();
        private readonly IDictionary<string, Func<BaseViewModel>> _defaults = new Dictionary<string, Func<BaseViewModel>>();
        private readonly BehaviorSubject<Unit> _regionsChanged = new BehaviorSubject<Unit>(Unit.Default);
        private readonly Subject<Unit> _navigated = new Subject<Unit>();

        public PresentationEngine(IAccessor accessor, INavigationEngine navigationEngine)
        {
            _accessor = accessor ?? throw new ArgumentNullException(nameof(accessor));
            _navigationEngine = navigationEngine ?? throw new ArgumentNullException(nameof(navigationEngine));
        }

        /// <summary>
        /// Emits once on subscription, then on every change of any region.
        /// </summary>
        public IObservable<Unit> RegionsChanged => _regionsChanged;

        public IObservable<Unit> Navigated => _navigated;

        /// <summary>
        /// Shows the containers that hold the region, outermost first.
        /// </summary>
        public void ActivateRegionContainers(string regionName)
        {
            if (!Containers.TryGetValue(regionName, out var container) || RegionExists(regionName))
            {
                return;
            }
            ActivateRegionContainers(container.Item1);
            Add(container.Item2, container.Item1, new ReuseInfo(true), null, true);
        }

        public TViewModel Add<TViewModel>(string regionName, ReuseInfo reuseInfo = default, Func<object> getModel = null, bool removeSiblings = false)
            where TViewModel : BaseViewModel
        {
            var viewModel = (TViewModel)Add(typeof(TViewModel), regionName, reuseInfo, getModel, removeSiblings);
            _navigated.OnNext(Unit.Default);
            return viewModel;
        }

        private BaseViewModel Add(Type type, string regionName, ReuseInfo reuseInfo, Func<object> getModel, bool removeSiblings)
        {
            ActivateRegionContainers(regionName);
            var viewModel = reuseInfo.ReuseIfExists ? ItemsInRegion(regionName).FirstOrDefault(type.IsInstanceOfType) as BaseViewModel : null;
            if (viewModel == null)
            {
                // Created outside the lock: a constructor may wait on other threads that read the regions.
                viewModel = (BaseViewModel)_accessor.Get(type);
                // Without a model function the view model keeps the model it made itself.
                if (getModel != null)
                {
                    viewModel.SetModel(getModel());
                }
                _navigationEngine.Register(viewModel);
                // A Close command run closes the view model, as its view did.
                var closed = (type.GetProperty("Close")?.GetValue(viewModel) as IReactiveCommand)?.IsExecuting.SkipWhile(executing => !executing).Where(executing => !executing);
                closed?.Subscribe(_ => Remove(regionName, viewModel));
            }
            else if (!reuseInfo.ReuseModel && getModel != null)
            {
                viewModel.SetModel(getModel());
            }

            lock (_regions)
            {
                Items(regionName).Remove(viewModel);
                if (removeSiblings)
                {
                    RemoveAll(regionName);
                }
                Items(regionName).Add(viewModel);
                viewModel.IsActive = true;
            }
            _regionsChanged.OnNext(Unit.Default);

            // A container shown prepares the regions it holds.
            foreach (var child in Containers.Where(c => c.Value.Item2 == viewModel.GetType()))
            {
                AutoPrepare(child.Key);
            }
            return viewModel;
        }

        /// <summary>
        /// Fills an empty region with the view model registered for it, if any.
        /// </summary>
        public void AutoPrepare(string regionName)
        {
            Func<BaseViewModel> getViewModel;
            lock (_regions)
            {
                if (Items(regionName).Any() || !_defaults.TryGetValue(regionName, out getViewModel))
                {
                    return;
                }
            }
            var viewModel = getViewModel();
            _navigationEngine.Register(viewModel);
            lock (_regions)
            {
                Items(regionName).Add(viewModel);
                viewModel.IsActive = true;
            }
            _regionsChanged.OnNext(Unit.Default);
        }

        /// <summary>
        /// Only ICloseableBehavior is known: closing a region removes its items unless one of them
        /// intercepts the close.
        /// </summary>
        public TBehavior GetBehavior<TBehavior>(string regionName)
            where TBehavior : class
        {
            return new CloseBehavior(this, regionName) as TBehavior;
        }

        public object[] ItemsInRegion(string regionName)
        {
            lock (_regions)
            {
                return Items(regionName).Cast<object>().ToArray();
            }
        }

        public bool RegionExists(string regionName)
        {
            lock (_regions)
            {
                return !Containers.TryGetValue(regionName, out var container)
                       || RegionExists(container.Item1) && Items(container.Item1).Any(container.Item2.IsInstanceOfType);
            }
        }

        public void Register<TViewModel>(string regionName, Func<TViewModel> getViewModel)
            where TViewModel : BaseViewModel
        {
            lock (_regions)
            {
                _defaults[regionName] = getViewModel;
            }
        }

        public void Remove(string regionName, object item)
        {
            var viewModel = item as BaseViewModel;
            lock (_regions)
            {
                if (viewModel == null || !Items(regionName).Remove(viewModel))
                {
                    return;
                }
            }

            // The regions a container holds go with it.
            foreach (var child in Containers.Where(c => c.Value.Item2 == viewModel.GetType()))
            {
                RemoveAll(child.Key);
            }
            viewModel.IsActive = false;
            _navigationEngine.Deregister(viewModel);
            viewModel.Dispose();
            _regionsChanged.OnNext(Unit.Default);
        }

        public void RemoveAll(string regionName, Func<object, bool> predicate = null)
        {
            foreach (var item in ItemsInRegion(regionName).Where(predicate ?? (_ => true)))
            {
                Remove(regionName, item);
            }
        }

        private List<BaseViewModel> Items(string regionName)
        {
            if (!_regions.TryGetValue(regionName, out var items))
            {
                _regions[regionName] = items = new List<BaseViewModel>();
            }
            return items;
        }

        private class CloseBehavior : ICloseableBehavior
        {
            private readonly PresentationEngine _engine;
            private readonly string _regionName;

            public CloseBehavior(PresentationEngine engine, string regionName)
            {
                _engine = engine;
                _regionName = regionName;
            }

            public void Close()
            {
                if (_engine.ItemsInRegion(_regionName).OfType<ICloseInterceptor>().Any(i => i.Intercept()))
                {
                    return;
                }
                _engine.RemoveAll(_regionName);
            }
        }
    }
}
