/*
 * Saves a member asynchronously; callers await the returned task.
 */
using System.Threading.Tasks;
using ElneTia.Client.Domain;

namespace ElneTia.Client.Interfaces
{
    public interface IMemberPersistenceService
    {
        Task SaveAsync(Member member);
    }
}
