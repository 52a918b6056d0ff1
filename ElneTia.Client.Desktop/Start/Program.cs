using System;
using System.Linq;
using System.Reactive.Linq;
using Ninject;
using ElneTia.NonPortable.Extensions;

namespace ElneTia.Client.Desktop.Start
{
    /// <summary>
    /// Start of the desktop client: builds its kernel, shows the shell and runs until a line is read.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Returns 1 when a required argument is missing, 0 after a normal shutdown.
        /// </summary>
        public static int Main(string[] args)
        {
            var options = new DesktopCommandLineArgs(args);
            if (!options.VerifyRequiredArguments())
            {
                return 1;
            }

            FileHelpers.SetRoot(options.DataDirectory);
            using (var kernel = DesktopKernel.Create(options))
            {
                DesktopKernel.Start(kernel);
                // Stands in for the window: each change of what the regions show is printed.
                var presentation = kernel.Get<IPresentationEngine>();
                presentation.RegionsChanged
                    .Select(_ => string.Join("; ", typeof(RegionNames).GetFields().Select(f => (string)f.GetValue(null))
                        .Where(region => presentation.ItemsInRegion(region).Any())
                        .Select(region => region + ": " + string.Join(", ", presentation.ItemsInRegion(region).Select(item => item.GetType().Name)))))
                    .DistinctUntilChanged()
                    .Subscribe(Console.WriteLine);
                Console.WriteLine("Press Enter to shutdown...");
                Console.ReadLine();
            }
            return 0;
        }
    }
}
