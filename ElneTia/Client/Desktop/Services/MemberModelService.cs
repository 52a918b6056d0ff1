/*
 * Resets or saves a member model: Reset calls the model's Refresh and returns a completed task,
 * while Save flushes the model and hands its Member to the persistence service.
 */
using System;
using System.Threading.Tasks;
using ElneTia.Client.Desktop.Models;
using ElneTia.Client.Interfaces;

namespace ElneTia.Client.Desktop.Services
{
    public class MemberModelService : IMemberModelService
    {
        private readonly IMemberPersistenceService _memberPersistence;

        public MemberModelService(IMemberPersistenceService memberPersistence) =>
            _memberPersistence = memberPersistence ?? throw new ArgumentNullException(nameof(memberPersistence));

        public Task Reset(MemberModel model)
        {
            if (model == null)
            {
                throw new ArgumentNullException(nameof(model));
            }

            model.Refresh();

            return Task.FromResult(true);
        }

        public Task Save(MemberModel model)
        {
            if (model == null)
            {
                throw new ArgumentNullException(nameof(model));
            }

            model.Flush();

            // The persistence task is returned without being awaited, so the caller's await is
            // what observes the save completing or failing.
            return _memberPersistence.SaveAsync(model.Member);
        }
    }
}
