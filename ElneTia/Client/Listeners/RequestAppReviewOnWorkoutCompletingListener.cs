/*
 * Counts the current member's indoor, non-deleted workout records dated within the last 30 days.
 * At 10 or more, it tells the app review requester to flag that member for a review prompt. The
 * count is logged every time, and the method returns an already completed task.
 */
namespace ElneTia.Client.Listeners
{
    using System;
    using System.Linq;
    using System.Threading.Tasks;
    using Domain;
    using Interfaces;
    using ElneTia.Extensions;
    using ElneTia.Interfaces;

    /// <summary>
    /// Requests an app review on workout completing, if we've identified the correct criteria for the Member.
    /// </summary>
    public class RequestAppReviewOnWorkoutCompletingListener : IWorkoutCompletingListener
    {
        private readonly IUnitOfWork _unitOfWork;
        private readonly IMemberService _memberService;
        private readonly IAppReviewRequester _appReviewRequester;

        public int Priority { get; }

        public RequestAppReviewOnWorkoutCompletingListener(IUnitOfWork unitOfWork, IMemberService memberService, IAppReviewRequester appReviewRequester)
        {
            _unitOfWork = unitOfWork;
            _memberService = memberService;
            _appReviewRequester = appReviewRequester;
        }

        public Task OnWorkoutCompleting(WorkoutRecord workoutRecord, IIntervalData[] intervals)
        {
            var date30DaysAgo = DateTime.UtcNow.AddDays(-30);
            // The workoutRecord and intervals arguments are not read; the count comes only from
            // stored records, so the ride just finishing is included only if it is already saved.
            var ridesCompletedInLast30Days = _unitOfWork.Query<WorkoutRecord>().Count(wr => wr.MemberId == _memberService.CurrentMember.Id && wr.DateTime >= date30DaysAgo && !wr.IsOutside && !wr.IsDeleted);
            TrackingLastFileLogger.Log($"User has completed {ridesCompletedInLast30Days} rides in the last 30 days", nameof(RequestAppReviewOnWorkoutCompletingListener), false);

            // Example: 9 qualifying rides does nothing, while 10 or more sets the flag.
            if (ridesCompletedInLast30Days >= 10)
            {
                _appReviewRequester.SetShouldRequestReview(_memberService.CurrentMember.Id);
            }

            return Task.FromResult(0);
        }
    }
}
