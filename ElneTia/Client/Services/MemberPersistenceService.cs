/*
 * Saves a member locally with its synchronization state set to Create, commits the unit of work,
 * and returns the task that pushes the member through the synchronization service.
 */
using System.Threading.Tasks;
using ElneTia.Client.Interfaces;
using ElneTia.Client.Domain;
using ElneTia.Interfaces;
using ElneTia.Interfaces.Enum;

namespace ElneTia.Client.Services
{
    public class MemberPersistenceService : IMemberPersistenceService
    {
        private readonly IUnitOfWork _unitOfWork;
        private readonly ISynchronizationService _syncService;

        public MemberPersistenceService(IUnitOfWork unitOfWork, ISynchronizationService syncService)
        {
            _unitOfWork = unitOfWork;
            _syncService = syncService;
        }

        public Task SaveAsync(Member member)
        {
            // The state is set before Save, so the stored record is marked for creation.
            member.SynchronizationState = SynchronizationState.Create;
            _unitOfWork.Save(member);
            // Commit runs before the push begins, so the local record is written however the
            // returned push task ends.
            _unitOfWork.Commit();
            return _syncService.PushMember(member);
        }
    }
}
