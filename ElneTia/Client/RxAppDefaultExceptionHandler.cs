/*
 * Observer of exceptions. Each exception that reaches OnNext or OnError breaks into an attached
 * debugger, is reported with high severity, and is then rethrown on the main thread scheduler so
 * it surfaces there. OnCompleted only breaks into the debugger.
 */
using System;
using System.Diagnostics;
using System.Reactive.Concurrency;
using ReactiveUI;
using ElneTia.Client.Interfaces;

namespace ElneTia.Client
{
    public class RxAppDefaultExceptionHandler : IObserver<Exception>
    {
        private readonly IReportingService _reportingService;

        public RxAppDefaultExceptionHandler(IReportingService reportingService)
        {
            _reportingService = reportingService;
        }

        public void OnNext(Exception value)
        {
            if (Debugger.IsAttached)
            {
                Debugger.Break();
            }
            
            // Reporting comes before the rethrow because throwing the same exception object again
            // replaces its stack trace.
            _reportingService.LogAndReport("RxApp.DefaultExceptionHandler", value, ReportSeverity.High);

            RxApp.MainThreadScheduler.Schedule(() => { throw value; });
        }

        public void OnError(Exception error)
        {
            if (Debugger.IsAttached)
            {
                Debugger.Break();
            }
            
            _reportingService.LogAndReport("RxApp.DefaultExceptionHandler OnError", error, ReportSeverity.High);

            RxApp.MainThreadScheduler.Schedule(() => { throw error; });
        }

        public void OnCompleted()
        {
            if (Debugger.IsAttached)
            {
                Debugger.Break();
            }
        }
    }
}
