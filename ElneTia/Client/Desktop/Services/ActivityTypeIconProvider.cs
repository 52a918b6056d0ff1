using ElneTia.Client.Desktop.Interfaces;
using ElneTia.Model.Enums;

namespace ElneTia.Client.Desktop.Services
{
    /// <summary>
    /// Names the icon of an activity type, as the views' image resources are keyed ("RunIcon"); an
    /// unknown type shows the icon of other activities.
    /// </summary>
    public class ActivityTypeIconProvider : IActivityTypeIconProvider
    {
        public object GetFor(ActivityType type) => $"{(type == ActivityType.Unknown ? ActivityType.Other : type)}Icon";
    }
}
