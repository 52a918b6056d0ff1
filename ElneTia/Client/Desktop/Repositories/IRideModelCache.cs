/*
 * Exposes the current ride model and creates a ride model for a given workout player.
 */
using ElneTia.Client.Desktop.Models;
using ElneTia.Client.Interfaces;

namespace ElneTia.Client.Desktop.Repositories {
    public interface IRideModelCache {
        RideModel Current { get; }

        RideModel CreateFor(IWorkoutPlayer player);
    }
}
