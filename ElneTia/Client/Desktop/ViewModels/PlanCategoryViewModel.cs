/*
 * Flattens a plan category projection into display properties when its model is set. It builds
 * progression view models and summary view models for plans outside any progression. Three phase
 * names get a " Phase" suffix.
 */
using System.Collections.Generic;
using System.Linq;
using ElneTia.Client.Queries;
using ElneTia.Interfaces;

namespace ElneTia.Client.Desktop.ViewModels
{
    public class PlanCategoryViewModel : ViewModel<PlanCategoryProjection>
    {
        public PlanCategoryViewModel(IAccessor accessor) : base(accessor) {}

        public int Id { get; private set; }
        public string Name { get; private set; }
        public string ShortName { get; private set; }
        public string Description { get; private set; }
        public string ForRidersWho { get; private set; }
        /// <summary>
        /// False for null, empty or whitespace text.
        /// </summary>
        public bool HasForRidersWho => !string.IsNullOrWhiteSpace(ForRidersWho);
        public int Duration { get; private set; }
        public int EnduranceZone { get; private set; }
        public int SustainedPowerZone { get; private set; }
        public int ThresholdZone { get; private set; }
        public int V02MaxZone { get; private set; }
        public int HighPowerZone { get; private set; }
        public int BurstPowerZone { get; private set; }
        public IEnumerable<PlanProgressionViewModel> Progressions { get; private set; }
        public IEnumerable<PlanSummaryViewModel> NonProgressionPlans { get; private set; }

        /// <summary>
        /// Matching is exact and case sensitive: "Base" becomes "Base Phase", while "base" or any
        /// other name is returned unchanged.
        /// </summary>
        private static string AppendNameSuffix(string name)
        {
            if (name == "Build" || name == "Base" || name == "Specialty")
            {
                return $"{name} Phase";
            }

            return name;
        }

        /// <summary>
        /// With no model, nothing is reset and earlier values remain. Otherwise every property is
        /// copied from the projection's Category.
        /// </summary>
        protected override void OnModelChanged()
        {
            if (!ModelExists)
            {
                return;
            }

            PlanCategoryProjection category = Model;

            Id = category.Category.Id;
            Name = AppendNameSuffix(category.Category.Name);
            ShortName = category.Category.ShortName;
            Description = category.Category.Description;
            ForRidersWho = category.Category.ForRidersWho;
            Duration = category.Category.Duration;
            EnduranceZone = category.Category.EnduranceZone;
            SustainedPowerZone = category.Category.SustainedPowerZone;
            ThresholdZone = category.Category.ThresholdZone;
            V02MaxZone = category.Category.V02MaxZone;
            HighPowerZone = category.Category.HighPowerZone;
            BurstPowerZone = category.Category.BurstPowerZone;

            // Each progression is wrapped eagerly. A null element makes PlanProgressionViewModel
            // throw ArgumentNullException.
            Progressions = category.Progressions
                .Select(x => new PlanProgressionViewModel(x))
                .ToArray();

            // Summary view models are created with an object initializer and get no accessor.
            NonProgressionPlans = category.NonProgressionPlans
                .Select(plan => new PlanSummaryViewModel {Model = plan})
                .ToArray();
        }
    }
}
