/*
 * Console entry point that parses and checks the command line, wires the dependency kernel, hooks
 * process-wide exception reporting and runs the WebSocket device service until a key is read. The
 * reporting service is resolved before the rest of the kernel is set up, so a setup failure can
 * still be reported. The global handlers are attached only after setup succeeds. Cancelling the
 * shared token at shutdown stops the service. The exit code is 1 for bad arguments or failed setup
 * and 0 after a normal shutdown.
 */
using System;
using System.Threading;
using Ninject;
using Ninject.Parameters;
using ElneTia.Client.Interfaces;
using ElneTia.Devices.Client;
using ElneTia.Embedded.WebSocketDevice;
using ElneTia.Embedded.WebSocketDevice.Commands;
using ElneTia.NonPortable.Extensions;

namespace ElneTia.Embedded.Windows
{
    public static class Program
    {
        /// <summary>
        /// Assigned once in Main and read by other classes, such as the Windows reporting service
        /// and SystemInfoProvider, so those must not be used before it is set.
        /// </summary>
        public static CommandLineArgs CommandLineArgs;

        public static int Main(string[] args)
        {
            AbstractDevice.RunningInEmbeddedService = true;
            try
            {
                CommandLineArgs = new CommandLineArgs(args);
                if (!CommandLineArgs.VerifyRequiredArguments())
                {
                    return 1;
                }

                FileHelpers.SetRoot(CommandLineArgs.DataDirectory);
                var cts = new CancellationTokenSource();
                var kernel = WebSocketKernel.GetKernelWithReporting(CommandLineArgs);
                var reportingService = kernel.Get<IReportingService>();
                try
                {
                    WebSocketKernel.SetupRestOfKernel(kernel, CommandLineArgs);
                }
                catch (Exception exception)
                {
                    reportingService.LogAndReport("WebSocketKernel.SetupRestOfKernel", exception, ReportSeverity.Critical);
                    Console.WriteLine(exception);
                    return 1;
                }
                AppDomain.CurrentDomain.UnhandledException += (sender, exceptionArgs) =>
                    LogAndReportException(reportingService, "CurrentDomain.UnhandledException", exceptionArgs?.ExceptionObject as Exception);
                System.Threading.Tasks.TaskScheduler.UnobservedTaskException += (s, taskEx) =>
                    LogAndReportException(reportingService, "TaskScheduler.UnobservedTaskException", taskEx.Exception);
                SocketCommandTypesUtil.VerifyAllTypesAreDeserializable(kernel);
                kernel.Get<IWebsocketDeviceService>().Start(cts.Token);

                Console.WriteLine("Press any key to shutdown...");
                // ReSharper disable once UnusedVariable
                var keyRead = Console.Read();

                Console.WriteLine("Server Stopping");
                cts.Cancel();
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                // The exception is printed, then rethrown, so the process still fails with the
                // original exception.
                throw;
            }
            return 0;
        }

        /// <summary>
        /// A null exception is ignored. If reporting itself throws, the failure is printed and
        /// rethrown from inside the event handler.
        /// </summary>
        private static void LogAndReportException(IReportingService reportingService, string source, Exception exception)
        {
            if (exception != null)
            {
                try
                {
                    reportingService?.LogAndReport(source, exception);
                }
                catch (Exception exceptionWhileReporting)
                {
                    Console.WriteLine("Failure reporting previous exception: " + exceptionWhileReporting);
                    throw;
                }
            }
        }

    }
}
