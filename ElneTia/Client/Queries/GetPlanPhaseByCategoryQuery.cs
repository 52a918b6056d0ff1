/*
 * Builds a tree of plan-category projections for one category, with per-plan weekly statistics and
 * volume-based progression groups. Execute first runs Prefetch, which loads all categories and
 * then the plans, plan workouts and workouts it needs in a few batched repository calls into
 * dictionaries held in instance fields. All later projection methods read only those dictionaries,
 * so they must not run before Prefetch. GetSubcategoryProjections then walks the category tree
 * recursively, and Execute sorts the top level into progressions and non-progression plans; each
 * Execute call reloads every dictionary.
 */
using System.Collections.Generic;
using System.Linq;
using ElneTia.Client.Domain;
using ElneTia.Client.Interfaces;
using ElneTia.Interfaces;
using ElneTia.Interfaces.Enum;

namespace ElneTia.Client.Queries
{
    public class GetPlanPhaseByCategoryQuery
    {
        private readonly IUnitOfWork _unitOfWork;
        private Dictionary<int, PlanCategory[]> _allCategories;
        private PlanCategory[] _allDescendants;
        private Dictionary<int, Plan[]> _allPlans;
        private Dictionary<int, PlanWorkout[]> _allPlanWorkouts;
        private Dictionary<int, Workout> _allWorkouts;

        public GetPlanPhaseByCategoryQuery(IUnitOfWork unitOfWork)
        {
            _unitOfWork = unitOfWork;
        }

        private void Prefetch(PlanCategory category)
        {
            // Sorting before grouping keeps every child array in SortOrder, since GroupBy keeps
            // source order inside each group; categories with a null ParentId are keyed -1 because
            // the key is an int.
            _allCategories = _unitOfWork.Query<PlanCategory>().OrderBy(c => c.SortOrder).ToArray().GroupBy(c => c.ParentId)
                .ToDictionary(g =>
                {
                    if (!g.Key.HasValue)
                    {
                        return -1;
                    }

                    return g.Key.GetValueOrDefault();
                }, g => g.ToArray());

            // Two levels only, each child followed by its own children: children A and B, with A
            // having A1, give A, A1, B.
            _allDescendants = GetChildren(category).SelectMany(c => new[] {c}.Concat(GetChildren(c))).ToArray();

            _allPlans = _unitOfWork.GetRepository<IPlanRepository, Plan>().FindAll(_allDescendants).GroupBy(x => x.CategoryId)
                .ToDictionary(g => g.Key, g => g.OrderBy(x => x.SortOrder).ToArray());

            // Plan workouts are ordered by Week then DayOfWeek, so the later grouping by Week
            // meets weeks in ascending order.
            _allPlanWorkouts = _unitOfWork.GetRepository<IPlanWorkoutRepository, PlanWorkout>()
                .FindAll(_allPlans.Values.SelectMany(x => x).ToArray())
                .GroupBy(x => x.PlanId)
                .ToDictionary(g => g.Key, g => g.OrderBy(x => x.Week).ThenBy(x => x.DayOfWeek).ToArray());

            // Workout Ids are de-duplicated before the fetch, so a workout shared by several plans
            // is requested once.
            _allWorkouts = _unitOfWork.GetRepository<IWorkoutRepository, Workout>().FindAll(_allPlanWorkouts.Values
                .SelectMany(x => x.Select(w => w.WorkoutId)).Distinct().ToArray()).ToDictionary(x => x.Id);
        }

        private PlanCategory[] GetChildren(PlanCategory category)
        {
            int key = category.Id;
            // A category with no children has no dictionary entry, so an empty array is returned
            // instead of throwing.
            if (!_allCategories.ContainsKey(key))
            {
                return new PlanCategory[0];
            }

            return _allCategories[key];
        }

        /// <summary>
        /// Projects each plan filed directly under the category, turning its plan workouts into one
        /// WeekSummary per distinct Week.
        /// </summary>
        private PlanProjection[] GetDirectDescendantPlanProjections(PlanCategory category)
        {
            Plan[] plans;
            if (!_allPlans.TryGetValue(category.Id, out plans))
            {
                return new PlanProjection[0];
            }

            return plans.Select(plan =>
            {
                PlanWorkout[] planWorkoutsByWeek = _allPlanWorkouts.ContainsKey(plan.Id) ? _allPlanWorkouts[plan.Id] : new PlanWorkout[0];

                WeekSummary[] weekSummaries = planWorkoutsByWeek.GroupBy(planWorkout => planWorkout.Week,
                    planWorkout =>
                    {
                        // A missing workout is logged here and then dropped by the null filter
                        // below; the week still produces a WeekSummary even if all its workouts
                        // were missing, so HasWeeks can be true for empty weeks.
                        if (!_allWorkouts.ContainsKey(planWorkout.WorkoutId))
                        {
                            TrackingLastFileLogger.Log(string.Format("Plan {0}-{1} includes a workout {2} that does not exist.", plan.Id, plan.ShortName, planWorkout.WorkoutId), GetType().Name, true);
                        }
                        
                        if (!_allWorkouts.TryGetValue(planWorkout.WorkoutId, out Workout workout))
                        {
                            return null;
                        }

                        return workout;
                    }).Select(x => new WeekSummary(x.Where(w => w != null).ToArray())).ToArray();
                return new PlanProjection(plan, weekSummaries);
            }).ToArray();
        }

        /// <summary>
        /// Recursively projects every child of the category with its direct plans and its own
        /// children; recursion stops at categories with no entry in _allCategories.
        /// </summary>
        private PlanCategoryProjection[] GetSubcategoryProjections(PlanCategory category)
        {
            PlanCategory[] subcategories;
            if (!_allCategories.TryGetValue(category.Id, out subcategories))
            {
                return new PlanCategoryProjection[0];
            }

            return subcategories
                .Select(x => new PlanCategoryProjection(x, GetDirectDescendantPlanProjections(x), GetSubcategoryProjections(x))).ToArray();
        }

        public GetPlanPhaseByCategoryQueryResult Execute(PlanCategory category)
        {
            // Must run first, because every projection method below reads the fields Prefetch
            // fills.
            Prefetch(category);

            PlanCategoryProjection[] projections = GetSubcategoryProjections(category);
            foreach (PlanCategoryProjection projection in projections)
            {
                PlanProjection[] plansWithWeeks = projection._plans.Where(plan => plan.HasWeeks).ToArray();

                // When no direct plan has weeks and the category has a positive Duration, each
                // grandchild category becomes one progression holding all its direct plans, with
                // or without weeks.
                if (!plansWithWeeks.Any() && projection.Category.Duration > 0)
                {
                    PlanProgressionProjection[] progressions =
                        projection._subcategories.Select(x => new PlanProgressionProjection
                        {
                            Plans = x._plans
                        }).ToArray();

                    foreach (PlanProgressionProjection progression in progressions.Where(g => g.Plans.Length > 1))
                    {
                        VolumeIconVolume[] volumes =
                            progression.Plans.Select(p => p.VolumeIconVolume).Distinct().ToArray();
                        if (volumes.Length == 1)
                        {
                            progression.ProgressionVolume = volumes[0];
                        }
                    }

                    projection.Progressions = progressions;
                }

                // Progressions stays null when the branch above is skipped, so it is replaced with
                // an empty array; NonProgressionPlans always receives the plans that have weeks.
                projection.Progressions = projection.Progressions ?? new PlanProgressionProjection[0];
                projection.NonProgressionPlans = plansWithWeeks;
            }

            return new GetPlanPhaseByCategoryQueryResult(category, projections);
        }
    }

    public class GetPlanPhaseByCategoryQueryResult
    {
        public GetPlanPhaseByCategoryQueryResult(PlanCategory entity, PlanCategoryProjection[] categories)
        {
            Entity = entity;
            Categories = categories;
        }

        public PlanCategory Entity { get; }
        public PlanCategoryProjection[] Categories { get; }
    }

    public class PlanCategoryProjection
    {
        internal PlanCategoryProjection(PlanCategory category, PlanProjection[] plans, PlanCategoryProjection[] subcategories)
        {
            Category = category;
            _plans = plans;
            _subcategories = subcategories;

            Specialty = DomainHelpers.GetSpecialtyByCategoryId(Category.Id);
        }

        public PlanCategory Category { get; }
        internal PlanCategoryProjection[] _subcategories { get; }
        internal PlanProjection[] _plans { get; }

        public PlanCategorySpecialty Specialty { get; }

        /// <summary>
        /// Filled by Execute, and only for the direct subcategories of the queried category; nested
        /// projections keep null here and in NonProgressionPlans.
        /// </summary>
        public PlanProgressionProjection[] Progressions { get; internal set; }
        public PlanProjection[] NonProgressionPlans { get; internal set; }
    }

    public class PlanProgressionProjection
    {
        public PlanProjection[] Plans { get; internal set; }
        public VolumeIconVolume ProgressionVolume { get; internal set; }
    }

    public class PlanProjection
    {
        public PlanProjection(Plan plan, WeekSummary[] weekSummaries)
        {
            Plan = plan;
            // A plan with no weeks keeps the default zero values for all the per-week statistics
            // below.
            HasWeeks = weekSummaries.Any();
            ShortName = plan.ShortName;

            if (HasWeeks)
            {
                // LINQ has no Average for TimeSpan, so the mean is taken in milliseconds and
                // converted back; weeks of 3 h and 5 h give 4 h.
                AverageTimePerWeek = System.TimeSpan.FromMilliseconds(weekSummaries.Average(x => x.Time.TotalMilliseconds));
                MinTimePerWeek = weekSummaries.Min(x => x.Time);
                MaxTimePerWeek = weekSummaries.Max(x => x.Time);
                // Mean TSS per week: weeks with 200 and 300 give 250.
                TssPerWeek = weekSummaries.Sum(x => x.Tss) / weekSummaries.Length;
                AverageWorkoutsPerWeek = weekSummaries.Average(x => x.WorkoutsCount);
                MinWorkoutsPerWeek = weekSummaries.Min(x => x.WorkoutsCount);
                MaxWorkoutsPerWeek = weekSummaries.Max(x => x.WorkoutsCount);
            }

            // Volume comes from a case-sensitive substring of ShortName, checked Low, then Mid,
            // then High; a name matching none keeps the enum's default value.
            if (plan.ShortName.Contains("Low Volume"))
            {
                VolumeIconVolume = VolumeIconVolume.Low;
            }
            else if (plan.ShortName.Contains("Mid Volume"))
            {
                VolumeIconVolume = VolumeIconVolume.Mid;
            }
            else if (plan.ShortName.Contains("High Volume"))
            {
                VolumeIconVolume = VolumeIconVolume.High;
            }
        }
        
        public Plan Plan { get; }

        public string ShortName { get; }
        public bool HasWeeks { get; }
        
        public System.TimeSpan MinTimePerWeek { get; }
        public System.TimeSpan MaxTimePerWeek { get; }
        public System.TimeSpan AverageTimePerWeek { get; }
        public double TssPerWeek { get; }
        public int MinWorkoutsPerWeek { get; }
        public int MaxWorkoutsPerWeek { get; }
        public double AverageWorkoutsPerWeek { get; }

        public VolumeIconVolume VolumeIconVolume { get;}
    }

    public class PlanWeekProjection
    {
        public string Name { get; set; }

        public System.TimeSpan TotalTime { get; set; }

        public double TotalTss { get; set; }

        public PlanWorkoutProjection[] PlanWorkouts { get; set; }

        public PlanWeek Entity { get; set; }

        public double SortOrder { get; set; }
    }

    public class PlanWorkoutProjection
    {
        public int DayOfWeek { get; set; }

        public System.DayOfWeek DayOfWeekEnumEquivalent { get; set; }

        public System.TimeSpan Duration { get; set; }

        public PlanWorkout Entity { get; set; }

        public bool HasPrescribedValues { get; set; }

        public double IntensityFactor { get; set; }

        public string Name { get; set; }

        public double Tss { get; set; }

        public Workout Workout { get; set; }
    }
}
