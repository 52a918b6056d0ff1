namespace ElneTia.Client.Services
{
    /// <summary>
    /// Interface containing methods to say if a feature is on or not.
    /// </summary>
    public interface IFeatureToggleService
    {
        /// <summary>
        /// True when the current member is a special user.
        /// </summary>
        bool IsCurrentMemberSpecialUser();
        /// <summary>
        /// Switches for mobile plan and mobile video ride features.
        /// </summary>
        bool IsMobilePlanEnabled { get; }
        bool IsMobileVideoRideEnabled { get; }
    }
}
