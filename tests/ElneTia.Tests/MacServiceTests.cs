/*
 * Runs the Mac host's Main in-process with the console redirected: output goes to a StringWriter,
 * and input comes from a reader that returns a key only once the start line appears. The test then
 * checks the exit code, the start and stop lines, and the version string built from the --version
 * and --channel arguments.
 */
using System;
using System.IO;
using System.Threading;
using ElneTia.Embedded.Mac;
using Xunit;

namespace ElneTia.Tests
{
    /// <summary>
    /// The test replaces the process-wide Console.Out and Console.In, so it shares the "Console"
    /// collection to keep other tests in that collection from running at the same time.
    /// </summary>
    [Collection("Console")]
    public class MacServiceTests
    {
        /// <summary>Answers the "press any key" read once the server has said where it listens.</summary>
        private class KeyAfterStart : TextReader
        {
            private readonly StringWriter _output;

            public KeyAfterStart(StringWriter output) => _output = output;

            public override int Read()
            {
                // Waits at most 30 seconds. If the start line never appears, the read still
                // returns 'x', and the output assertion fails instead of the test hanging.
                SpinWait.SpinUntil(() => _output.ToString().Contains("Server started at"), TimeSpan.FromSeconds(30));
                return 'x';
            }
        }

        [Fact]
        public void StartsServerAndStopsOnKey()
        {
            var output = new StringWriter();
            // The originals are saved so the finally block restores them even if Main throws.
            var (oldOut, oldIn) = (Console.Out, Console.In);
            Console.SetOut(output);
            Console.SetIn(new KeyAfterStart(output));
            try
            {
                var dataDirectory = Directory.CreateTempSubdirectory().FullName;
                Assert.Equal(0, MainClass.Main(new[] { "--version=1.0", "--channel=Development", "--dataDirectory=" + dataDirectory }));
            }
            finally
            {
                Console.SetOut(oldOut);
                Console.SetIn(oldIn);
            }
            Assert.Contains("Server started at 127.0.0.1:", output.ToString());
            Assert.Contains("Server Stopping", output.ToString());
            // The provider is created after Main has returned and still reports the arguments
            // joined as 1.0-Development.
            Assert.Equal("1.0-Development", new SystemInfoProvider().DisplayableVersion);
        }
    }
}
