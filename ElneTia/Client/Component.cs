/*
 * Abstract base for reactive objects that need shared services: each service property resolves its
 * type through the accessor on first read and caches it in a backing field. Disposables handed to
 * Register go to a private lifetime manager, which is disposed only through the public Dispose.
 * Property change notifications are routed through ReactiveUI's RaisePropertyChanged.
 */
using System;
using System.ComponentModel;
using ReactiveUI;
using ElneTia.Client.Domain;
using ElneTia.Client.Interfaces;
using ElneTia.Interfaces;
using IMessageBus = ElneTia.Client.Interfaces.IMessageBus;

namespace ElneTia.Client
{
    public abstract class Component : ReactiveObject, IDisposable, ILifetimeManager
    {
        /// <summary>
        /// Disposed only when disposing is true; the finalizer path passes false and leaves it
        /// untouched.
        /// </summary>
        private readonly LifetimeManager _lifetimeManager = new LifetimeManager();

        #region Ctor and Destructor

        /// <summary>
        /// For view models that use no services; their accessor stays null.
        /// </summary>
        protected Component()
        {
        }

        /// <summary>
        /// Rejects a null accessor up front, because every lazy service property below calls
        /// Accessor.Get through GetDependency.
        /// </summary>
        protected Component(IAccessor accessor)
        {
            if (accessor == null)
            {
                throw new ArgumentNullException(nameof(accessor));
            }

            Accessor = accessor;
        }

        /// <summary>
        /// Runs only if Dispose was never called; passing false skips the lifetime manager, since
        /// other managed objects may already have been finalized by then.
        /// </summary>
        ~Component()
        {
            Dispose(false);
        }
        #endregion

        public IAccessor Accessor { get; }

        #region Properties

        private IMasterAdapter _adapter;

        /// <summary>
        /// Resolved on first read and reused; if Get returns null, the next read asks the accessor
        /// again. The other service properties follow the same pattern.
        /// </summary>
        public IMasterAdapter Adapter => _adapter ?? (_adapter = GetDependency<IMasterAdapter>());

        private IMessageBus _bus;

        public IMessageBus Bus => _bus ?? (_bus = GetDependency<IMessageBus>());


        private IHttpClient _httpClient;

        public IHttpClient HttpClient => _httpClient ?? (_httpClient = GetDependency<IHttpClient>());

        private IReportingService _reportingService;

        public IReportingService ReportingService => _reportingService ?? (_reportingService = GetDependency<IReportingService>());

        private IFileLogger _logger;

        public IFileLogger Logger => _logger ?? (_logger = GetDependency<IFileLogger>());

        private FileLogWriter _logWriter;

        /// <summary>
        /// Built on Logger, so reading it also resolves the logger. Entries are tagged with the
        /// runtime type name, so a derived class logs under its own name.
        /// </summary>
        public FileLogWriter LogWriter => _logWriter ?? (_logWriter = new FileLogWriter(Logger, GetType().Name));

        private IMemberService _memberService;

        public IMemberService MemberService => _memberService ?? (_memberService = GetDependency<IMemberService>());

        private INetworkConnectivityService _networkConnectivityService;

        public INetworkConnectivityService NetworkConnectivityService => _networkConnectivityService ?? (_networkConnectivityService = GetDependency<INetworkConnectivityService>());

        /// <summary>
        /// Not cached: each read goes back to MemberService, so it reflects the current member at
        /// that moment.
        /// </summary>
        public Member Member => MemberService.CurrentMember;

        private IUnitOfWork _unitOfWork;

        public IUnitOfWork UnitOfWork => _unitOfWork ?? (_unitOfWork = GetDependency<IUnitOfWork>());
        #endregion

        public void Log(Exception exception)
        {
            // Writes the exception's full ToString, which includes its type, message, inner
            // exceptions and stack trace.
            LogWriter.WriteLine(exception.ToString(), true);
        }

        public void Deregister(IDisposable item, bool dispose = false)
        {
            _lifetimeManager.Deregister(item, dispose);
        }

        #region IDisposable

        public virtual void Dispose()
        {
            Dispose(true);
            // Cleanup is already done, so the finalizer is not run for this object.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Overrides should call the base so the lifetime manager is still disposed.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                _lifetimeManager.Dispose();
            }
        }

        #endregion

        protected T GetDependency<T>() where T : class
        {
            return Accessor.Get<T>();
        }

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            this.RaisePropertyChanged(e.PropertyName);
        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            this.RaisePropertyChanged(propertyName);
        }

        public void Register(params IDisposable[] items)
        {
            _lifetimeManager.Register(items);
        }
    }
}
