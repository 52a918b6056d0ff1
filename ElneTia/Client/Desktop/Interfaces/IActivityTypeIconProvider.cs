/*
 * Maps an activity type to an icon, returned untyped as object.
 */
using ElneTia.Model.Enums;

namespace ElneTia.Client.Desktop.Interfaces {
    public interface IActivityTypeIconProvider {
        object GetFor(ActivityType type);
    }
}
