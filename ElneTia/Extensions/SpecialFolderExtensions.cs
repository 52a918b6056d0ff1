/*
 * Maps each SpecialFolder value to the lower-case container name it is stored under.
 */
using ElneTia.Interfaces.Enum;

namespace ElneTia.Extensions {
    public static class SpecialFolderExtensions {

        public static string ToContainer( this SpecialFolder specialFolder ) {
            switch ( specialFolder ) {
                // The default label shares this branch, so any value not listed below also maps to
                // "mydocuments".
                case SpecialFolder.MyDocuments:
                default:
                    return "mydocuments";
                case SpecialFolder.Database:
                    return "database";
                case SpecialFolder.WorkoutImage:
                    return "workoutimage";
                case SpecialFolder.Workouts:
                    return "workouts";
                case SpecialFolder.WorkoutRecords:
                    return "workoutrecords";
            }
        }

    }
}
