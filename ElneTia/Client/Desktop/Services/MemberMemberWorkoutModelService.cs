/*
 * Saves a member workout model synchronously: the model is flushed, its MemberWorkout entity is
 * saved under an int key and committed, and an already completed task is returned.
 */
using System;
using System.Threading.Tasks;
using ElneTia.Client.Desktop.Models;
using ElneTia.Client.Domain;
using ElneTia.Interfaces;

namespace ElneTia.Client.Desktop.Services
{
    public class MemberMemberWorkoutModelService : IMemberWorkoutModelService
    {
        private readonly IUnitOfWork _unitOfWork;

        public MemberMemberWorkoutModelService(IUnitOfWork unitOfWork) =>
            _unitOfWork = unitOfWork ?? throw new ArgumentNullException(nameof(unitOfWork));

        public Task Save(MemberWorkoutModel model)
        {
            if (model == null)
            {
                throw new ArgumentNullException(nameof(model));
            }

            model.Flush();
            _unitOfWork.Save<MemberWorkout, int>(model.MemberWorkout);
            _unitOfWork.Commit();

            // All work is done before returning, so awaiting this task only observes completion.
            return Task.FromResult(true);
        }
    }
}
