using System;
using System.Diagnostics;
using ElneTia.Client.Interfaces;
using ElneTia.Client.Services;

namespace ElneTia.Client.Desktop.Start
{
    /// <summary>
    /// Stands in for the WPF shell's browser launch: a page opens with the OS's URL opener
    /// (xdg-open, open or the Windows shell, through Process.Start with UseShellExecute).
    /// </summary>
    public class DesktopUrlService : UrlService
    {
        public DesktopUrlService(IMemberService memberService) : base(memberService)
        {
        }

        public override void Open(string url)
        {
            Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
        }

        /// <summary>
        /// The desktop's OS family, e.g. "Windows".
        /// </summary>
        protected override string UtmMedium =>
            OperatingSystem.IsWindows() ? "Windows" : OperatingSystem.IsMacOS() ? "Mac" : "Linux";
    }
}
