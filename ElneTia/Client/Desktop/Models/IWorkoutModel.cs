/*
 * Read-only view of a workout: its name, domain workout, member-specific data, and video details
 * such as publisher and instruction link.
 */
using ElneTia.Client.Domain;
using ElneTia.Client.Interfaces;

namespace ElneTia.Client.Desktop.Models {
    public interface IWorkoutModel {
        string Name { get; }

        VideoPublisher VideoPublisher { get; }

        MemberWorkoutModel MemberWorkoutModel { get; }

        string VideoInstructionLink { get; }

        Workout Workout { get; }

        bool IsVideo { get; }
    }
}
