using System;
using System.ComponentModel;
using System.Diagnostics;
using ElneTia.Client.Interfaces;
using ElneTia.Client.Services;
using ElneTia.Interfaces;

namespace ElneTia.Client.Desktop.Start
{
    /// <summary>
    /// Stands in for the WPF shell's browser launch: a page opens with the OS's URL opener
    /// (xdg-open, open or the Windows shell, through Process.Start with UseShellExecute). Where the
    /// OS has none, the page it would open is written to the log and the client goes on.
    /// </summary>
    public class DesktopUrlService : UrlService
    {
        private readonly FileLogWriter _logWriter;

        public DesktopUrlService(IMemberService memberService, IFileLogger fileLogger) : base(memberService)
        {
            _logWriter = new FileLogWriter(fileLogger, GetType());
        }

        public override void Open(string url)
        {
            try
            {
                Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
            }
            catch (Win32Exception ex)
            {
                _logWriter.WriteLine($"No URL opener ({ex.GetType().Name}); the page to open: {url}");
            }
        }

        /// <summary>
        /// The desktop's OS family, e.g. "Windows".
        /// </summary>
        protected override string UtmMedium =>
            OperatingSystem.IsWindows() ? "Windows" : OperatingSystem.IsMacOS() ? "Mac" : "Linux";
    }
}
