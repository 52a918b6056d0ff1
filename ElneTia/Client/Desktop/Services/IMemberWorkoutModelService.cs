/*
 * Asynchronously saves a member workout model; callers await the returned Task.
 */
using System.Threading.Tasks;
using ElneTia.Client.Desktop.Models;

namespace ElneTia.Client.Desktop.Services {
    public interface IMemberWorkoutModelService {
        Task Save(MemberWorkoutModel model);
    }
}
