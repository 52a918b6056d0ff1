/*
 * Flags naming the areas and progress steps of a sync; values combine bitwise, so one state can
 * report several areas at once.
 */
using System;

namespace ElneTia.Client.Interfaces
{
    /// <summary>
    /// The parts of the data being synchronized.
    /// </summary>
    [Flags]
    public enum SynchronizingState
    {
        None = 0,
        Logs = 1,
        Workout = 2,
        PlanCategory = 4,
        Plan = 8,
        Team = 16,
        Trainer = 32,
        FixUpWorkoutRecord = 64,
        WorkoutRecord = 128,
        Annotation = 256,
        PlannedActivity = 512,
        DeviceData = 1024,
        DeviceDetails = 2048,
        AntManufacturers = 4096,
        DynamicContent = 8192,
        WorkoutTag = 16384,
        CalendarRecurrence = 32768,

        // Progress steps the desktop screens show.
        DownloadingWorkouts = 1 << 16,
        /// <summary>
        /// Progress steps start at bit 16, above CalendarRecurrence at bit 15, so they never
        /// overlap the area flags.
        /// </summary>
        DecompressingWorkouts = 1 << 17,
        DeserializingWorkouts = 1 << 18,
        DownloadingWorkoutFiles = 1 << 19,
        DownloadingWorkoutImages = 1 << 20,
        DownloadingWorkoutVideos = 1 << 21,
        DownloadingDetails = 1 << 22,
        DetectingPowers = 1 << 23,
        DownloadingCalendar = 1 << 24,
        DownloadingAnnotations = 1 << 25,
        UpdatingCalendar = 1 << 26,
        UpdatingWorkouts = 1 << 27,
        /// <summary>
        /// 1 &lt;&lt; 28 is 268435456, which keeps every step below the sign bit of the int backing
        /// this enum.
        /// </summary>
        UpdatingDatabase = 1 << 28,

        /// <summary>
        /// Workout-related areas combined: 2 + 8 + 16 + 256 + 512 + 16384 + 32768 = 49946.
        /// </summary>
        WorkoutSync = Workout | Plan | Team | Annotation | PlannedActivity | WorkoutTag | CalendarRecurrence,

        WorkoutRecordSync = Workout | FixUpWorkoutRecord | WorkoutRecord | Annotation | PlannedActivity | CalendarRecurrence,

        /// <summary>
        /// Leaves out DeviceData, WorkoutTag and every progress step, so a HasFlag check for any of
        /// those returns false on FullSync.
        /// </summary>
        FullSync = Logs | Workout | PlanCategory | Plan | Team | Trainer | FixUpWorkoutRecord | WorkoutRecord |
                   Annotation | PlannedActivity | DeviceDetails | AntManufacturers | DynamicContent | CalendarRecurrence
    }
}
