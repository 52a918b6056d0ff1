using System;
using Mono.Options;

namespace ElneTia.Client.Desktop.Start
{
    /// <summary>
    /// Parsed startup options of the desktop client; VerifyRequiredArguments must be called after
    /// construction to enforce the required ones.
    /// </summary>
    public class DesktopCommandLineArgs
    {
        /// <summary>
        /// The server the client talks to; the tree names none, so it is required.
        /// </summary>
        public string ApiBaseUrl;
        public string DataDirectory = ".";
        /// <summary>
        /// Folder of the update feed; without it no update check is made.
        /// </summary>
        public string UpdateFolderUrl;

        public DesktopCommandLineArgs(string[] args)
        {
            var optionSet = new OptionSet
            {
                {"apiBaseUrl=", value => { ApiBaseUrl = value; }},
                {"dataDirectory=", value => { DataDirectory = value; }},
                {"updateFolderUrl=", value => { UpdateFolderUrl = value; }},
            };
            optionSet.Parse(args);
        }

        public bool VerifyRequiredArguments()
        {
            if (string.IsNullOrEmpty(ApiBaseUrl))
            {
                Console.WriteLine("Missing command-line parameter --apiBaseUrl.");
                return false;
            }
            return true;
        }
    }
}
