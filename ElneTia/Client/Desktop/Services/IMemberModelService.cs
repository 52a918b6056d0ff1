/*
 * Asynchronously saves or resets a member model, each call returning a Task.
 */
using System.Threading.Tasks;
using ElneTia.Client.Desktop.Models;

namespace ElneTia.Client.Desktop.Services {
    public interface IMemberModelService {
        Task Reset(MemberModel model);
        Task Save(MemberModel model);
    }
}
