/*
 * Runs typed device commands against the device service's kernel. Main parses the options, roots
 * file storage at the data directory, builds and completes the kernel, and adds the console writer
 * and the commands module. It then passes standard input to Run, which matches each line's first
 * word to a command's name and, once input ends, terminates every command definition the kernel
 * created.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ninject;
using ElneTia.Device.Commands.Interfaces;
using ElneTia.Devices.Commands.Interfaces;
using ElneTia.Embedded;
using ElneTia.Embedded.Windows;
using ElneTia.NonPortable.Extensions;

namespace ElneTia.Devices.Commands
{
    /// <summary>
    /// Console of the typed device commands, over the device kernel that the device service builds
    /// (same options: --dataDirectory, --disableBluetooth, --disableAntDongleDetection, …).
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            // The chained assignment also stores the options on the Windows service's static
            // property, so code reading them there sees these same arguments.
            var options = Embedded.Windows.Program.CommandLineArgs = new CommandLineArgs(args);
            FileHelpers.SetRoot(options.DataDirectory);
            var kernel = WebSocketKernel.GetKernelWithReporting(options);
            WebSocketKernel.SetupRestOfKernel(kernel, options);
            kernel.Bind<IConsoleViewUpdater>().To<ConsoleViewUpdater>().InSingletonScope();
            kernel.Load<CommandsModule>();
            Run(kernel, Console.In);
            return 0;
        }

        /// <summary>
        /// Reads a line at a time and runs the command named by its first word with the rest; at the
        /// end of input every command started terminates.
        /// </summary>
        public static void Run(IKernel kernel, TextReader input)
        {
            var started = new List<ICommandDefinition>();
            foreach (var type in typeof(CommandsModule).Assembly.GetTypes().Where(t => typeof(ICommandDefinition).IsAssignableFrom(t)))
            {
                foreach (var binding in kernel.GetBindings(type))
                {
                    // Each instance the kernel activates for a command definition type is recorded
                    // here, so Run can terminate it at the end even though it was created on
                    // demand.
                    binding.ActivationActions.Add((context, instance) => started.Add((ICommandDefinition)instance));
                }
            }
            var view = kernel.Get<IConsoleViewUpdater>();
            var commands = kernel.Get<Func<IEnumerable<IDeviceCommand>>>();
            string line;
            while ((line = input.ReadLine()) != null)
            {
                // Splits on spaces only: 'connect ant 12' runs the command named connect with the
                // arguments ant and 12, and a blank line yields no words and is skipped.
                var words = line.Split(new[] {' '}, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0)
                {
                    continue;
                }
                var command = commands().FirstOrDefault(x => x.Name == words[0]);
                if (command == null)
                {
                    view.UpdateView($"Unknown command '{words[0]}'", ConsoleLogLevel.Error);
                    continue;
                }
                try
                {
                    command.Execute(words.Skip(1).ToArray());
                }
                catch (Exception e)
                {
                    // A failing command is reported with its name, and reading goes on with the
                    // next line.
                    view.UpdateView($"{words[0]}: {e.Message}", ConsoleLogLevel.Error);
                }
            }
            // Distinct keeps an instance recorded by more than one activation from being
            // terminated twice.
            foreach (var command in started.Distinct())
            {
                command.Terminate();
            }
        }
    }
}
