using System;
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
                Console.WriteLine("Press Enter to shutdown...");
                Console.ReadLine();
            }
            return 0;
        }
    }
}
