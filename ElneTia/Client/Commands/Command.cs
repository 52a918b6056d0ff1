/*
 * Base for client commands. ExecuteAsync logs around the subclass's ExecuteInternalAsync, and
 * Cancel raises a flag that RequireValid turns into OperationCanceledException. Dependencies,
 * including the unit of work, are resolved through Accessor, so it must be assigned before any of
 * them is used.
 */
namespace ElneTia.Client.Commands
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using ElneTia.Interfaces;

    public abstract class Command
    {
        private IUnitOfWork _unitOfWork;

        protected abstract Task ExecuteInternalAsync();

        protected bool IsCancellationRequested { get; private set; }

        /// <summary>
        /// The flag is set before CancelInternal runs, so subclass work that resumes after its job
        /// is cancelled already sees it.
        /// </summary>
        public void Cancel()
        {
            Log("Cancel was called.");
            IsCancellationRequested = true;
            CancelInternal();
        }

        protected virtual void CancelInternal()
        {
        }

        /// <summary>
        /// Checks the flag before starting func and again after it finishes, so a Cancel that
        /// arrives mid-call still surfaces as OperationCanceledException and the call's result is
        /// discarded.
        /// </summary>
        protected async Task RequireValid(Func<Task> func)
        {
            if (IsCancellationRequested)
                throw new OperationCanceledException("Command was canceled.");
            await func();
            if (IsCancellationRequested)
                throw new OperationCanceledException("Command was canceled.");
        }

        protected async Task<T> RequireValid<T>(Func<Task<T>> func)
        {
            if (IsCancellationRequested)
                throw new OperationCanceledException("Command was canceled.");
            var retval = await func();
            if (IsCancellationRequested)
                throw new OperationCanceledException("Command was canceled.");
            return retval;
        }

        public IAccessor Accessor { get; set; }
        /// <summary>
        /// Resolved on first access and then cached for the life of the command.
        /// </summary>
        public IUnitOfWork UnitOfWork => _unitOfWork ?? (_unitOfWork = GetDependency<IUnitOfWork>());

        public async Task ExecuteAsync()
        {
            Log("Execute start.");
            // If this throws, the exception propagates and the end message is not logged.
            await ExecuteInternalAsync();
            Log("Execute end.");
        }

        private void Log(string message)
            => TrackingLastFileLogger.Log(message, tag: "Command " + GetType().Name);

        protected virtual IEnumerable<T> GetAllDependencies<T>() where T : class
            => Accessor.GetAll<T>();

        public T GetDependency<T>() where T : class
            => Accessor.Get<T>();
    }
}
