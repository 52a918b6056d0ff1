/*
 * Builds declarative navigation routes between view models, in which a module subclass declares
 * paths through As, On or OnPropertyChanged and picks each path's target view model with Show.
 * Every declared path is recorded in a list. Register subscribes each subscription path to a view
 * model and keeps the returned disposables per view model until Deregister or Dispose releases
 * them. When a target path is invoked, it runs the parent path's navigating handlers one by one on
 * the main-thread scheduler, adds the target view model through the presentation engine, and then
 * runs its navigated handlers. PromptAsync reuses a prompt path built in the constructor and waits
 * for the prompt model's first settled result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using ReactiveUI;
using ElneTia.Client.Desktop.Models;
using ElneTia.Client.Desktop.Repositories;
using ElneTia.Client.Desktop.ViewModels.Notifications;
using ElneTia.Client.Interfaces;
using ElneTia.Extensions;
using ElneTia.Interfaces;
using IMessageBus = ElneTia.Client.Interfaces.IMessageBus;

namespace ElneTia.Client.Desktop
{
  /// <summary>
  /// Base for navigation modules: it holds the declared paths and the live subscriptions of
  /// registered view models, and resolves shared services from the accessor on demand.
  /// </summary>
  public abstract class NavigationModule<TViewModel> :
    INavigationModule<TViewModel>
    where TViewModel : BaseViewModel
  {
    #region Constants

    /// <summary>
    /// Throttle only passes a value after ResultChanged has been quiet for this long, so a prompt
    /// result arrives at least 0.3 seconds after its last change.
    /// </summary>
    private static readonly TimeSpan PromptAnimationDuration = TimeSpan.FromSeconds(0.3);

    #endregion

    #region Fields

    private readonly IAccessor _accessor;
    /// <summary>
    /// Created through As, so it is also recorded in _navigationPaths, but it is not a subscription
    /// path and Register never subscribes it.
    /// </summary>
    private readonly IPathInvokable<TViewModel, PromptModel> _promptPath;
    private readonly IList<INavigationPath<TViewModel>> _navigationPaths = new List<INavigationPath<TViewModel>>();
    /// <summary>
    /// One entry per registered view model, holding the subscriptions Deregister or Dispose must
    /// release.
    /// </summary>
    private readonly IDictionary<TViewModel, IList<IDisposable>> _registeredViewModels = new
      Dictionary<TViewModel, IList<IDisposable>>();

    /// <summary>
    /// The service fields below start null and are filled from the accessor on first use of the
    /// matching property.
    /// </summary>
    private IMessageBus _bus;
    private IFileStore _fileStore;
    private IFileLogger _logger;
    private FileLogWriter _logWriter;
    private IMemberService _memberService;
    private INavigationEngine _navigationEngine;
    private INetworkConnectivityService _networkConnectivityService;
    private IPresentationEngine _presentationEngine;
    private IRideModelCache _rideModelCache;
    private IUnitOfWork _unitOfWork;

    #endregion

    #region Constructors

    protected NavigationModule(IAccessor accessor)
    {
      _accessor = accessor ?? throw new ArgumentNullException(nameof(accessor));
      // Calling As here resolves NavigationEngine and PresentationEngine during construction, so
      // the accessor must already supply them; a null from it makes the NavigationPath constructor
      // throw. GetPromptRegionName is virtual, so an override in a subclass chooses the prompt
      // region.
      _promptPath = As<PromptModel>().Show<PromptViewModel>()
                                     .In(GetPromptRegionName)
                                     .WithModel(m => m);
    }

    #endregion

    #region Properties

    /// <summary>
    /// Because the cache test uses ??, a null returned by the accessor is not stored and is asked
    /// for again on the next access.
    /// </summary>
    public IMessageBus Bus => _bus ?? (_bus = GetDependency<IMessageBus>());

    public IFileStore FileStore => _fileStore ?? (_fileStore = GetDependency<IFileStore>());

    public IFileLogger Logger => _logger ?? (_logger = GetDependency<IFileLogger>());

    /// <summary>
    /// Uses the runtime type name, so log lines name the concrete module rather than this base
    /// class.
    /// </summary>
    public FileLogWriter LogWriter => _logWriter ?? (_logWriter = new FileLogWriter(Logger, GetType().Name));

    public IMemberService MemberService => _memberService ?? (_memberService = GetDependency<IMemberService>());

    public INavigationEngine NavigationEngine => _navigationEngine ?? (_navigationEngine = GetDependency<INavigationEngine>());

    public INetworkConnectivityService NetworkConnectivityService => _networkConnectivityService ??
                                                                     (_networkConnectivityService =
                                                                       GetDependency<INetworkConnectivityService>());

    public IPresentationEngine PresentationEngine => _presentationEngine ?? (_presentationEngine = GetDependency<IPresentationEngine>());

    public IRideModelCache RideModelCache => _rideModelCache ?? (_rideModelCache = GetDependency<IRideModelCache>());

    public IUnitOfWork UnitOfWork => _unitOfWork ?? (_unitOfWork = GetDependency<IUnitOfWork>());

    #endregion

    #region Methods

    /// <summary>
    /// A view model that is already registered is ignored. Only paths declared before this call are
    /// subscribed; a path added later is not attached to view models that are already registered.
    /// </summary>
    public virtual void Register(TViewModel viewModel)
    {
      if (viewModel == null)
      {
        throw new ArgumentNullException(nameof(viewModel));
      }

      if (_registeredViewModels.ContainsKey(viewModel))
      {
        return;
      }

      _registeredViewModels.Add(viewModel, new List<IDisposable>());

      // The matching paths are copied with ToList before they are subscribed.
      _navigationPaths.OfType<ISubscriptionNavigationPath<TViewModel>>().ToList().ForEach(
        path =>
        {
          RegisterDisposable(viewModel, path.Subscribe(viewModel));
        });
    }

    /// <summary>
    /// An unregistered view model is ignored. Otherwise each of its subscriptions is disposed, so
    /// its observables stop triggering navigation.
    /// </summary>
    public virtual void Deregister(TViewModel viewModel)
    {
      if (!_registeredViewModels.ContainsKey(viewModel))
      {
        return;
      }

      _registeredViewModels[viewModel].ForEach(disposable =>
      {
        disposable.Dispose();
      });

      _registeredViewModels[viewModel].Clear();
      _registeredViewModels.Remove(viewModel);
    }

    /// <summary>
    /// Configures the navigation path to only represent the navigation path.
    /// </summary>
    protected NavigationPath<TViewModel, Unit> As() => As<Unit>();

    /// <summary>
    /// Each call creates a new path and records it; the caller configures it through the returned
    /// object.
    /// </summary>
    protected NavigationPath<TViewModel, TResult> As<TResult>()
    {
      var path = new NavigationPath<TViewModel, TResult>(NavigationEngine, PresentationEngine, _accessor);
      _navigationPaths.Add(path);
      return path;
    }

    /// <summary>
    /// observableFunc is not called here; SubscriptionNavigationPath.Subscribe calls it once for
    /// each registered view model.
    /// </summary>
    protected SubscriptionNavigationPath<TViewModel, TResult> On<TResult>(Func<TViewModel, IObservable<TResult>> observableFunc)
    {
      var path = new SubscriptionNavigationPath<TViewModel, TResult>(observableFunc, NavigationEngine, PresentationEngine, _accessor);
      _navigationPaths.Add(path);
      return path;
    }

    /// <summary>
    /// Default region for prompts; subclasses may override it per view model or model.
    /// </summary>
    protected virtual string GetPromptRegionName(TViewModel viewModel, PromptModel model)
    {
      return RegionNames.Notification;
    }

    /// <summary>
    /// Shows the prompt view model first, then waits for the first throttled value of
    /// model.ResultChanged, delivered on the main-thread scheduler.
    /// </summary>
    public virtual async Task<PromptResult> PromptAsync(TViewModel viewModel, PromptModel model)
    {
      if (viewModel == null)
      {
        throw new ArgumentNullException(nameof(viewModel));
      }

      if (model == null)
      {
        throw new ArgumentNullException(nameof(model));
      }

      // Invoke the prompt path
      await _promptPath.Invoke(viewModel, model);

      return
        await model.ResultChanged.Throttle(PromptAnimationDuration).ObserveOn(RxApp.MainThreadScheduler).FirstAsync();
    }

    /// <summary>
    /// Each new value of the property becomes the path's result. ReactiveUI's ObservableForProperty
    /// does not emit the current value on subscription by default, so only later changes navigate.
    /// </summary>
    protected NavigationPath<TViewModel, TResult> OnPropertyChanged<TResult>(Expression<Func<TViewModel, TResult>> property)
    {
      return On(vm => vm.ObservableForProperty(property).Select(c => c.Value));
    }

    /// <summary>
    /// Adds nothing when the view model is not registered.
    /// </summary>
    private void RegisterDisposable(TViewModel viewModel, IDisposable disposable)
    {
      if (_registeredViewModels.ContainsKey(viewModel))
      {
        _registeredViewModels[viewModel].Add(disposable);
      }
    }

    /// <summary>
    /// Every lazy service property resolves through this single accessor call.
    /// </summary>
    protected T GetDependency<T>() where T : class => _accessor.Get<T>();

    #endregion

    #region Implementation of IDisposable

    /// <summary>
    /// Disposes every subscription of every registered view model, stopping all subscription-driven
    /// navigation from this module.
    /// </summary>
    public void Dispose()
    {
      _registeredViewModels.ForEach(
        kvp =>
        {
          kvp.Value.ForEach(disposable =>
          {
            disposable.Dispose();
          });
        });
    }

    #endregion
  }

  /// <summary>
  /// Source half of a route: it holds the conditions and the before-navigation handlers, and
  /// forwards Invoke to the target path chosen with Show.
  /// </summary>
  public class NavigationPath<TViewModel, TResult> :
    INavigationPath<TViewModel>,
    IPathInvokable<TViewModel, TResult>
    where TViewModel : BaseViewModel
  {
    #region Fields

    private IReportingService _reportingService;

    #endregion

    #region Constructors

    public NavigationPath(INavigationEngine navigationEngine,
                          IPresentationEngine presentationEngine,
                          IAccessor accessor)
    {
      if (accessor == null)
      {
        throw new ArgumentNullException(nameof(accessor));
      }

      if (navigationEngine == null)
      {
        throw new ArgumentNullException(nameof(navigationEngine));
      }

      if (presentationEngine == null)
      {
        throw new ArgumentNullException(nameof(presentationEngine));
      }

      Accessor = accessor;
      NavigationEngine = navigationEngine;
      PresentationEngine = presentationEngine;

      // The lists start empty. All on an empty Predicates list is true, so a path without
      // predicates can always be invoked.
      PrepareRegionFuncs = new List<PrepareRegion>();
      Predicates = new List<Func<TViewModel, TResult, bool>>();
      OnNavigatingFuncs = new List<Func<TViewModel, TResult, Task>>();
    }

    #endregion

    #region Properties

    public IAccessor Accessor { get; }

    public INavigationEngine NavigationEngine { get; }

    public List<Func<TViewModel, TResult, Task>> OnNavigatingFuncs { get; private set; }

    public IList<PrepareRegion> PrepareRegionFuncs { get; }

    public IPresentationEngine PresentationEngine { get; }

    /// <summary>
    /// Set by Show. Invoke forwards to it, so Show must be called before the path is invoked.
    /// </summary>
    private IPathInvokable<TViewModel, TResult> TargetInvokable { get; set; }

    public IList<Func<TViewModel, TResult, bool>> Predicates { get; }

    public IReportingService ReportingService => _reportingService ?? (_reportingService = Accessor.Get<IReportingService>());

    #endregion

    #region Methods

    /// <summary>
    /// Each call replaces the previous target, so the last Show decides where Invoke navigates.
    /// </summary>
    public NavigationPath<TViewModel, TTargetViewModel, TResult> Show<TTargetViewModel>()
      where TTargetViewModel : BaseViewModel
    {
      var path = new NavigationPath<TViewModel, TTargetViewModel, TResult>(this);
      TargetInvokable = path;
      return path;
    }

    /// <summary>
    /// Every predicate must pass, and checking stops at the first false.
    /// </summary>
    public bool CanInvoke(TViewModel viewModel, TResult result)
    {
      if (viewModel == null)
      {
        throw new ArgumentNullException(nameof(viewModel));
      }

      return Predicates.All(predicate => predicate(viewModel, result));
    }

    public Task Invoke(TViewModel viewModel, TResult result)
    {
      if (viewModel == null)
      {
        throw new ArgumentNullException(nameof(viewModel));
      }

      return TargetInvokable.Invoke(viewModel, result);
    }

    #endregion

    #region Nested type: PrepareRegion

    /// <summary>
    /// Pairs a parent region name with a function that yields a region container from the view
    /// model and the result.
    /// </summary>
    public class PrepareRegion
    {
      #region Properties

      public string ParentRegionName { get; set; }

      public Func<TViewModel, TResult, object> RegionContainerFunc { get; set; }

      #endregion
    }

    #endregion
  }

  /// <summary>
  /// Path triggered by an observable of each registered view model rather than by a direct call.
  /// </summary>
  public class SubscriptionNavigationPath<TViewModel, TResult> :
    NavigationPath<TViewModel, TResult>,
    ISubscriptionNavigationPath<TViewModel>
    where TViewModel : BaseViewModel
  {
    private readonly Func<TViewModel, IObservable<TResult>> _observableFunc;

    public SubscriptionNavigationPath(Func<TViewModel, IObservable<TResult>> observableFunc,
      INavigationEngine navigationEngine,
      IPresentationEngine presentationEngine,
      IAccessor accessor) : base(navigationEngine, presentationEngine, accessor)
    {
      if (observableFunc == null)
      {
        throw new ArgumentNullException(nameof(observableFunc));
      }

      _observableFunc = observableFunc;
    }

    #region Implementation of ISubscriptionNavigationPath<TViewModel>

    public IDisposable Subscribe(TViewModel viewModel)
    {
      // Values that fail CanInvoke are dropped. The async handler is not awaited by Rx, so a value
      // arriving while an earlier navigation is still running starts another Invoke. Failures are
      // reported here because they cannot reach the observable.
      return _observableFunc(viewModel).Where(result => CanInvoke(viewModel, result))
                                       .Subscribe(async result =>
                                       {
                                         try
                                         {
                                           await Invoke(viewModel, result);
                                         }
                                         catch (Exception exception)
                                         {
                                           ReportingService.LogAndReport("SubscriptionNavigationPath.Subscribe", exception);
                                         }
                                       });
    }

    #endregion
  }

  /// <summary>
  /// Target half of a route: it knows the region, the model and the reuse rules, and creates the
  /// target view model.
  /// </summary>
  public class NavigationPath<TViewModel, TTargetViewModel, TResult> :
    INavigationPath<TViewModel>,
    IPathInvokable<TViewModel,
    TTargetViewModel, TResult>
    where TViewModel : BaseViewModel
    where TTargetViewModel : BaseViewModel
  {
    #region Fields

    private readonly FileLogWriter _logWriter;

    #endregion

    #region Constructors

    /// <summary>
    /// Built by Show, which passes in the path whose handlers and services it shares.
    /// </summary>
    internal NavigationPath(NavigationPath<TViewModel, TResult> parent)
    {
      if (parent == null)
      {
        throw new ArgumentNullException(nameof(parent));
      }

      Parent = parent;

      OnNavigatedFuncs = new List<Func<TViewModel, TTargetViewModel, TResult, Task>>();
      _logWriter = new FileLogWriter(Parent.Accessor.Get<IFileLogger>(), GetType());
    }

    #endregion

    #region Properties

    /// <summary>
    /// Not called directly; it is handed to the presentation engine as a factory.
    /// </summary>
    public Func<TViewModel, TResult, object> ModelFunc { get; set; }

    public List<Func<TViewModel, TTargetViewModel, TResult, Task>> OnNavigatedFuncs { get; set; }

    public NavigationPath<TViewModel, TResult> Parent { get; }

    public Func<TViewModel, TResult, string> RegionNameFunc { get; set; }

    public bool RemoveSiblings { get; set; }

    public ReuseInfo ReuseInfo { get; set; }

    #endregion

    #region Implementation of IPathInvokable<in TViewModel,TResult>

    /// <summary>
    /// Predicates live on the parent, so both halves of a route give the same answer.
    /// </summary>
    public bool CanInvoke(TViewModel viewModel, TResult result) => Parent.CanInvoke(viewModel, result);

    /// <summary>
    /// Lets the parent forward its non-generic Invoke here while callers of the typed overload get
    /// the target view model.
    /// </summary>
    Task IPathInvokable<TViewModel, TResult>.Invoke(TViewModel viewModel, TResult result) => Invoke(viewModel, result);

    public async Task<TTargetViewModel> Invoke(TViewModel viewModel, TResult result)
    {
      if (viewModel == null)
      {
        throw new ArgumentNullException(nameof(viewModel));
      }

      // Starts empty so the wrapping exception below still has a region value when failure comes
      // before RegionNameFunc runs.
      var regionName = string.Empty;
      try
      {
        // Invoke the parent on navigation invocations first so that they execute prior to the new view model showing up.
        foreach (var navigatingHandler in Parent.OnNavigatingFuncs.Where(f => f != null))
        {
          // The subscriber is async void, so this completion source is what lets the loop wait.
          // Each handler therefore finishes on the main-thread scheduler before the next one
          // starts. A failing handler is reported and still completes the source, so navigation
          // goes on.
          var tcs = new TaskCompletionSource<bool>();

          Observable.Return(navigatingHandler)
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Subscribe(
                      async f =>
                      {
                        try
                        {
                          await f(viewModel, result);
                        }
                        catch (Exception exception)
                        {
                          Parent.ReportingService.LogAndReport("NavigationPath.Invoke", exception);
                        }

                        tcs.SetResult(true);
                      });

          await tcs.Task;
        }

        // RegionNameFunc must be set. Its value is used in the log line, where "ViewModel" is
        // removed from the type names (HomeViewModel to RideViewModel logs as Home -> Ride), and
        // in the presentation engine call.
        regionName = RegionNameFunc(viewModel, result);

        // A null result is logged as "null" instead of its type name.
        _logWriter.WriteLine($"Invoke [AppFlow] - Navigating: {typeof(TViewModel).Name.Replace("ViewModel", "")} -> {typeof(TTargetViewModel).Name.Replace("ViewModel", "")} ({regionName} region with {result?.GetType().Name ?? "null"}).");

        // If ReuseInfo was never set, it is the struct default with both flags false, not the
        // constructor default of reuseModel true.
        var targetViewModel =
          Parent.PresentationEngine.Add<TTargetViewModel>(regionName, ReuseInfo, () => ModelFunc(viewModel, result), RemoveSiblings);

        // Runs after the target exists, so each handler receives it. It follows the same
        // one-at-a-time main-thread pattern as the navigating handlers.
        foreach (var onNavigated in OnNavigatedFuncs.Where(f => f != null))
        {
          var tcs = new TaskCompletionSource<bool>();
          Observable.Return(onNavigated)
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Subscribe(
                      async f =>
                      {
                        try
                        {
                          await f(viewModel, targetViewModel, result);
                        }
                        catch (Exception exception)
                        {
                          Parent.ReportingService.LogAndReport("NavigationPath.Invoke", exception);
                        }

                        tcs.SetResult(true);
                      });
          await tcs.Task;
        }

        // Return the newly created navigation target to the caller.
        return targetViewModel;
      }
      catch (Exception exception)
      {
        // Failures not handled inside the loops are rethrown wrapped, with both view model types,
        // the result and the region name. Handler errors never reach this point because they are
        // caught and reported above.
        throw new
          Exception($"NavigationPath.Invoke Exception - ViewModelType: {typeof(TViewModel).FullName}, TargetViewModelType: {typeof(TTargetViewModel).FullName}, Result: {result}, RegionName: {regionName}",
            exception);
      }
    }

    #endregion
  }

  /// <summary>
  /// Reuse options that the target path passes unchanged to the presentation engine.
  /// </summary>
  public struct ReuseInfo
  {
    /// <summary>
    /// Only reuseIfExists is required; reuseModel is true unless given.
    /// </summary>
    public ReuseInfo(bool reuseIfExists, bool reuseModel = true)
    {
      ReuseIfExists = reuseIfExists;
      ReuseModel = reuseModel;
    }

    public bool ReuseIfExists { get; }

    public bool ReuseModel { get; }
  }
}
