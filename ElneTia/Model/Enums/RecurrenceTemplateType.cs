/*
 * Distinguishes two recurrence template kinds: planned activity (0) and annotation (1).
 */
namespace ElneTia.Model.Enums
{
    public enum RecurrenceTemplateType
    {
        PlannedActivity = 0,
        Annotation = 1
    }
}
