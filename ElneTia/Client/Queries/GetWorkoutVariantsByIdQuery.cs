using System;
using System.Linq;
using System.Text.RegularExpressions;
using ElneTia.Client.Domain;
using ElneTia.Client.Interfaces;
using ElneTia.Interfaces;

namespace ElneTia.Client.Queries
{
    /// <summary>
    /// Variants of a workout are the active workouts named after the same root workout, each with a
    /// signed step after the name ("Name -1", "Name +2"); the root workout is step 0.
    /// </summary>
    public class GetWorkoutVariantsByIdQuery : IGetWorkoutVariantsByIdQuery
    {
        private static readonly Regex VariantName = new Regex(@"^(.*?)(?:\s+([+-]\d+))?\s*$");
        private readonly IUnitOfWork _unitOfWork;

        public GetWorkoutVariantsByIdQuery(IUnitOfWork unitOfWork)
        {
            _unitOfWork = unitOfWork ?? throw new ArgumentNullException(nameof(unitOfWork));
        }

        public WorkoutVariant[] Execute(int workoutId)
        {
            var workout = _unitOfWork.Query<Workout>().FirstOrDefault(x => x.Id == workoutId);
            if (workout == null)
            {
                return new WorkoutVariant[0];
            }
            var root = Parse(workout.Name).Root;
            return _unitOfWork.Query<Workout>().Where(x => x.IsActive).ToArray()
                .Select(x => (Workout: x, Name: Parse(x.Name)))
                .Where(x => x.Name.Root == root)
                .Select(x => new WorkoutVariant(x.Workout, x.Name.Modifier, root))
                .ToArray();
        }

        /// <summary>
        /// From the easiest to the hardest; a workout that is its only variant has none to show.
        /// </summary>
        public Workout[] GetVariantsInPresentationOrder(int workoutId)
        {
            var variants = Execute(workoutId);
            return variants.Length > 1 ? variants.OrderBy(x => x.Modifier).Select(x => x.Entity).ToArray() : new Workout[0];
        }

        private static (string Root, int Modifier) Parse(string name)
        {
            var match = VariantName.Match(name ?? string.Empty);
            return (match.Groups[1].Value, match.Groups[2].Success ? int.Parse(match.Groups[2].Value) : 0);
        }
    }
}
