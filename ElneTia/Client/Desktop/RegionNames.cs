/*
 * Each constant equals its own name through nameof, so the string key matches the constant; for
 * example RegionNames.RideModal is "RideModal", and renaming a constant renames the key.
 */
namespace ElneTia.Client.Desktop
{
    /// <summary>
    /// Names of the regions view models are shown in.
    /// </summary>
    public static class RegionNames
    {
        public const string Main = nameof(Main);
        public const string Modal = nameof(Modal);
        public const string Notification = nameof(Notification);
        public const string Plans = nameof(Plans);
        public const string Ride = nameof(Ride);
        public const string RideModal = nameof(RideModal);
        public const string RideNotification = nameof(RideNotification);
        public const string RideNotificationWindow = nameof(RideNotificationWindow);
        public const string ShellContent = nameof(ShellContent);
    }
}
