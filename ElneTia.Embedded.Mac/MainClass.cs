/*
 * Starts the macOS device service. It checks the arguments, roots file storage at the data
 * directory, builds the kernel and starts the websocket device service with a cancellation token,
 * then waits on the console and cancels that token to shut down.
 */
using System;
using System.Threading;
using Ninject;
using ElneTia.Client.Interfaces;
using ElneTia.Devices.Client;
using ElneTia.Embedded.WebSocketDevice;
using ElneTia.Embedded.WebSocketDevice.Commands;
using ElneTia.NonPortable.Extensions;

namespace ElneTia.Embedded.Mac
{
    /// <summary>
    /// Start of the macOS device service: the same options, run and stop as the Windows service.
    /// Returns 1 when required arguments are missing or kernel setup fails, 0 after a normal shutdown.
    /// </summary>
    public static class MainClass
    {
        public static CommandLineArgs CommandLineArguments;

        public static int Main(string[] args)
        {
            AbstractDevice.RunningInEmbeddedService = true;
            CommandLineArguments = new CommandLineArgs(args);
            // Missing required arguments end the process with 1 before anything else is set up.
            if (!CommandLineArguments.VerifyRequiredArguments())
            {
                return 1;
            }

            FileHelpers.SetRoot(CommandLineArguments.DataDirectory);
            var cts = new CancellationTokenSource();
            var kernel = WebSocketKernel.GetKernelWithReporting(CommandLineArguments);
            // The reporting service is taken before the rest of the kernel is set up, so a failure
            // there can still be logged and reported.
            var reportingService = kernel.Get<IReportingService>();
            try
            {
                WebSocketKernel.SetupRestOfKernel(kernel, CommandLineArguments);
            }
            catch (Exception exception)
            {
                reportingService.LogAndReport("WebSocketKernel.SetupRestOfKernel", exception, ReportSeverity.Critical);
                Console.WriteLine(exception);
                return 1;
            }
            SocketCommandTypesUtil.VerifyAllTypesAreDeserializable(kernel);
            kernel.Get<IWebsocketDeviceService>().Start(cts.Token);

            Console.WriteLine("Press any key to shutdown...");
            Console.Read();

            Console.WriteLine("Server Stopping");
            // Cancels the token that was handed to Start, then returns 0.
            cts.Cancel();
            return 0;
        }
    }
}
