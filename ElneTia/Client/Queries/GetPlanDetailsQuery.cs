/*
 * Builds a summary of one training plan. It loads the plan, its weeks and its plan workouts
 * through the unit of work, fetches each referenced workout once, and checks that none of these is
 * missing. If anything is missing, it returns a result that carries only an error message.
 * Otherwise it turns each plan workout into a projection, groups the projections by week number,
 * and attaches each group to the week whose SortOrder matches. The per-week totals of time and TSS
 * are then folded into plan-wide minimums, averages, maximums and totals.
 */
using System;
using System.Globalization;
using System.Linq;
using ElneTia.Client.Domain;
using ElneTia.Client.Extensions;
using ElneTia.Interfaces;

namespace ElneTia.Client.Queries
{
    public class GetPlanDetailsQuery
    {
        private readonly IUnitOfWork _unitOfWork;

        public GetPlanDetailsQuery(IUnitOfWork unitOfWork)
        {
            _unitOfWork = unitOfWork ?? throw new ArgumentNullException(nameof(unitOfWork));
        }

        public GetPlanDetailsQueryResult Execute(int planId)
        {
            // GetById may yield null here; the check below turns that into an error result instead
            // of a failure further down.
            var plan = _unitOfWork.GetById<Plan, int>(planId);

            // The rows are materialized into arrays, so the error message counts and the later
            // passes all read the same rows.
            var planWeeks = _unitOfWork
                .Query<PlanWeek>()
                .Where(pw => pw.PlanId == planId)
                .AsEnumerable()
                .ToArray();

            var planWorkouts = _unitOfWork
                .Query<PlanWorkout>()
                .Where(pw => pw.PlanId == planId)
                .AsEnumerable()
                .ToArray();

            // Distinct stops ToDictionary from throwing on repeated ids and loads each workout
            // only once: ids 5, 5, 7 cause two GetById calls and give a two-entry dictionary.
            var workoutsById = planWorkouts
                .Select(pw => pw.WorkoutId)
                .Distinct()
                .ToDictionary(id => id, id => _unitOfWork.GetById<Workout, int>(id));

            // Every later step needs at least one week and one resolved workout; in particular,
            // the Average, Min and Max calls below would throw on an empty week array.
            if (plan == null || !planWeeks.Any() || !planWorkouts.Any() || !workoutsById.Any() ||
                workoutsById.Values.Any(x => x == null))
            {
                return new GetPlanDetailsQueryResult
                {
                    ErrorMessage = string.Format(
                        "OnInitializing - Invalid plan data detected. Plan:{0} PlanWeekCount:{1}, PlanWorkoutsCount:{2}, WorkoutsCount:{3}",
                        plan?.Id.ToString(CultureInfo.InvariantCulture) ?? "null", planWeeks.Length,
                        planWorkouts.Length, workoutsById.Count)
                };
            }

            // The lookup is keyed by the plan workout's Week number, so all workouts of one week
            // end up together.
            var planWorkoutProjectionsByWeek = planWorkouts
                .Select(pw =>
                {
                    var workout = workoutsById[pw.WorkoutId];

                    return new PlanWorkoutProjection
                    {
                        DayOfWeek = pw.DayOfWeek,
                        DayOfWeekEnumEquivalent = pw.DayOfWeekEnumEquivalent,
                        Name = workout.Name,
                        Duration = TimeSpan.FromSeconds(workout.TotalTicks),
                        Tss = workout.Tss,
                        IntensityFactor = workout.IntensityFactor,
                        Workout = workout,
                        Entity = pw,
                        HasPrescribedValues = workout.HasPrescribedValues
                    };
                })
                .ToLookup(pw => pw.Entity.Week);

            var planWeekProjections = planWeeks
                .OrderBy(week => week.SortOrder)
                .Select(week =>
                {
                    // A lookup indexed with an absent key gives an empty sequence, so a week with
                    // no matching workouts gets zero TSS and zero time instead of an error.
                    // Workouts whose Week matches no week's SortOrder are left out of every figure
                    // below.
                    var planWorkoutProjections = planWorkoutProjectionsByWeek[(int)week.SortOrder].OrderBy(pw => pw.DayOfWeek).ToArray();

                    var weeklyTss = planWorkoutProjections.Select(pw => pw.Tss).DefaultIfEmpty(0.0).Sum(tss => tss);

                    // Durations are added as tick counts and turned back into a TimeSpan; for
                    // example, 45 and 90 minutes give 2 h 15 min.
                    var summedTime = planWorkoutProjections.Select(pw => pw.Duration).DefaultIfEmpty(TimeSpan.Zero)
                        .Sum(t => t.Ticks);

                    return new PlanWeekProjection
                    {
                        Name = week.Name,
                        TotalTime = TimeSpan.FromTicks(summedTime),
                        TotalTss = weeklyTss,
                        PlanWorkouts = planWorkoutProjections,
                        Entity = week,
                        SortOrder = week.SortOrder
                    };
                })
                .ToArray();

            var averageTimePerWeek = TimeSpan.FromMilliseconds(planWeekProjections.Average(x => x.TotalTime.TotalMilliseconds));

            var totalTime =
                    TimeSpan.FromMilliseconds(planWeekProjections.Sum(week => week.TotalTime.TotalMilliseconds));

            var totalTss = planWeekProjections.Sum(week => week.TotalTss);

            // This is a plain mean over every workout that was placed in a week, not weighted by
            // week or duration; it is 0 if no workout was placed.
            var averageIntensityFactor = planWeekProjections.SelectMany(week => week.PlanWorkouts)
                .Select(workout => workout.IntensityFactor).DefaultIfEmpty(0.0).Average();

            // Workout counts come from the per-week arrays built above, so TotalWorkouts can be
            // lower than the number of plan workouts loaded.
            return new GetPlanDetailsQueryResult
            {
                ErrorMessage = null,
                PlanWeeks = planWeekProjections,
                AverageTssPerWeek = planWeekProjections.Average(x => x.TotalTss),
                MinTimePerWeek = planWeekProjections.Min(x => x.TotalTime),
                AverageTimePerWeek = averageTimePerWeek,
                MaxTimePerWeek = planWeekProjections.Max(x => x.TotalTime),
                MinWorkoutsPerWeek = planWeekProjections.Min(x => x.PlanWorkouts.Count()),
                AverageWorkoutsPerWeek = planWeekProjections.Average(x => x.PlanWorkouts.Count()),
                MaxWorkoutsPerWeek = planWeekProjections.Max(x => x.PlanWorkouts.Count()),
                TotalWorkouts = planWeekProjections.Sum(week => week.PlanWorkouts.Count()),
                AverageIntensityFactor = averageIntensityFactor,
                TotalTime = totalTime,
                AbbreviatedName = plan.GetAbbreviatedName(),
                Name = plan.Name,
                ShortName = plan.ShortName,
                TotalTss = totalTss,
                Description = plan.Description,
                PlanId = plan.Id
            };
        }
    }
}
