/*
 * Reads the embedded service's startup switches with Mono.Options into public fields and
 * properties, and VerifyRequiredArguments then checks them. The constructor must run first,
 * because it does all the parsing and VerifyRequiredArguments only reads what parsing stored.
 * ForJest is derived from Version alone and turns on a stricter set of checks.
 */
using System;
using System.Linq;
using Mono.Options;
using ElneTia.Devices.Studio;
using ElneTia.Extensions;

namespace ElneTia.Embedded
{
    public class CommandLineArgs : IStartupOptions
    {
        public string Version;
        public string Channel;
        public bool EnableRaygun;
        /// <summary>
        /// True only on an exact, case-sensitive match of --version; VerifyRequiredArguments then
        /// forces the jest constraints.
        /// </summary>
        public bool ForJest => Version == "jest-devices-test";
        public string DataDirectory = ".";
        public string GitCommit = "embedded-command-line-arg-not-set";
        /// <summary>
        /// Stays empty unless --pipe appears; the trailing colon in "pipe:" makes its value
        /// optional.
        /// </summary>
        public NetworkType[] Pipe { get; private set; } = new NetworkType[0];

        public CommandLineArgs(string[] args)
        {
            // In Mono.Options, "=" requires a value, ":" allows none, and a bare name is a flag
            // whose value is non-null when present and null when written as "--name-".
            var optionSet = new OptionSet
            {
                {"verbose", value => { IsVerbose = value != null; }},
                {"dataDirectory=", value => { DataDirectory = value; }},
                {"version=", value => { Version = value; }},
                {"channel=", value => { Channel = value; }},
                {"gitCommit=", value => { GitCommit = value; }},
                {"enableRaygun", value => { EnableRaygun = value != null; }},
                {"disableBluetooth", value => { DisableBluetooth = value != null; }},
                {"disableAntDongleDetection", value => { DisableAntDongleDetection = value != null; }},
                {"pipe:", value => { Pipe = ParsePipe(value); }},
            };
            // Parse returns the arguments it did not recognise, and that list is discarded here.
            optionSet.Parse(args);
        }

        public bool DisableBluetooth { get; private set; }
        public bool DisableAntDongleDetection { get; private set; }

        public bool IsVerbose { get; private set; }

        public bool VerifyRequiredArguments()
        {
            // Version is checked before Channel, so only the first missing parameter is reported.
            if (string.IsNullOrEmpty(Version))
            {
                Console.WriteLine("Missing command-line parameter --version.");
                return false;
            }
            if (string.IsNullOrEmpty(Channel))
            {
                Console.WriteLine("Missing command-line parameter --channel.");
                return false;
            }
            if (ForJest)
            {
                // A jest run that breaks these constraints throws rather than returning false like
                // the checks above.
                if (Channel != "Development" || EnableRaygun || DisableBluetooth || DisableAntDongleDetection)
                {
                    throw new ArgumentException("Constraints not met: --channel must be Development, --enableRaygun must be absent, --disableBluetooth must be absent, --disableAntDongleDetection must be absent");
                }
                
                Console.WriteLine("Running for jest tests");
            }
            return true;
        }

        private static NetworkType[] ParsePipe(string value)
        {
            // A bare "--pipe" passes null, which becomes empty; empty entries such as those in
            // "a,,b" are dropped.
            var items = (value ?? string.Empty).Split(new[] {','}, StringSplitOptions.RemoveEmptyEntries);
            if (!items.Any())
            {
                // No names given selects every NetworkType value.
                return (NetworkType[])Enum.GetValues(typeof(NetworkType));
            }
            // A name that fails Enum.TryParse becomes a null NetworkType?, which goes through
            // Exclude(null) before the cast; TryParse also accepts numeric strings.
            return items.Select(x => Enum.TryParse<NetworkType>(x, out var type) ? type : new NetworkType?()).Exclude(null).Cast<NetworkType>().ToArray();
        }
    }
}
