/*
 * Builds an in-memory, day-indexed view of one member's planner calendar: rides from workout
 * records, annotations, one-off planned activities, expanded recurring activities and the workouts
 * they reference. Initialize loads everything up front, grouping each kind of item into
 * dictionaries keyed by the member's local date with DateTimeKind.Unspecified. GetDay then answers
 * from those dictionaries without further queries. Persisted-entity messages on the bus only raise
 * DataIsDirty; nothing here reloads on its own, so Initialize must be called again to refresh.
 * Load order in Initialize matters because recurrence expansion and workout loading read results
 * of earlier steps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using ElneTia.Client.Domain;
using ElneTia.Client.Interfaces;
using ElneTia.Client.Messages;
using ElneTia.Interfaces;
using ElneTia.Model.Enums;

namespace ElneTia.Client.Calendar
{
    /// <inheritdoc />
    public class EagerCalendarDataSource : ICalendarDataSource
    {
        private readonly IUnitOfWork _uow;
        private readonly IPlannedActivityRepository _plannedActivityRepository;
        private readonly ICalendarRecurrenceRepository _recurrenceRepository;
        private readonly IMessageBus _bus;

        // Stores the contents of the planner calendar. We store these by date rather than fetching it from _plannedActivityRepository to keep it in memory and improve performance.
        private Dictionary<DateTime, List<Annotation>> _annotationsByDay;
        /// <summary>
        /// Rides grouped by the member-local date of their workout record, with keys of
        /// DateTimeKind.Unspecified.
        /// </summary>
        private Dictionary<DateTime, List<Ride>> _ridesByDay;
        /// <summary>
        /// Holds only workouts referenced by loaded rides, one-off activities or recurrence
        /// instances, so GetDay can resolve workout ids without querying.
        /// </summary>
        private Dictionary<int, Workout> _workoutsById;
        private Dictionary<DateTime, List<PlannedActivity>> _activitiesByDay;
        /// <summary>
        /// Expanded occurrences of recurring planned activities, keyed by occurrence date; these
        /// have no PlannedActivity entity of their own.
        /// </summary>
        private Dictionary<DateTime, List<CalendarPlannedActivityData>> _recurringWorkoutInstancesByDay;
        /// <summary>
        /// Member timezone used to turn stored UTC record times into calendar days; falls back to
        /// the machine's local zone when Initialize receives no member.
        /// </summary>
        private TimeZoneInfo _timezone;
        /// <summary>
        /// Signalled for every persisted Workout, WorkoutRecord, PlannedActivity,
        /// CalendarRecurrence or Annotation, whichever member it belongs to.
        /// </summary>
        private readonly Subject<Unit> _dataIsDirty = new Subject<Unit>();

        public EagerCalendarDataSource(
            IUnitOfWork uow,
            IPlannedActivityRepository plannedActivityRepository,
            ICalendarRecurrenceRepository recurrenceRepository,
            IMessageBus bus)
        {
            _uow = uow ?? throw new ArgumentNullException(nameof(uow));
            _plannedActivityRepository = plannedActivityRepository ?? throw new ArgumentNullException(nameof(plannedActivityRepository));
            _bus = bus ?? throw new ArgumentNullException(nameof(bus));
            _recurrenceRepository = recurrenceRepository ?? throw new ArgumentNullException(nameof(recurrenceRepository));

            // Every matching message is reduced to Unit, so subscribers learn only that something
            // changed, not which entity or member.
            Observable.Merge(
                _bus.OfType<EntityPersistedMessage<Workout>>().Select(_ => Unit.Default),
                _bus.OfType<EntityPersistedMessage<WorkoutRecord>>().Select(_ => Unit.Default),
                _bus.OfType<EntityPersistedMessage<PlannedActivity>>().Select(_ => Unit.Default),
                _bus.OfType<EntityPersistedMessage<CalendarRecurrence>>().Select(_ => Unit.Default),
                _bus.OfType<EntityPersistedMessage<Annotation>>().Select(_ => Unit.Default)
                )
                .Subscribe(_dataIsDirty);
        }

        /// <inheritdoc />
        public IObservable<Unit> DataIsDirty => _dataIsDirty;

        /// <inheritdoc />
        public DateTime LeftBound { get; private set; }

        /// <inheritdoc />
        public void Initialize(Member member, int monthsOfHistory = 6)
        {
            // All collections and boundary days are reset first, so a null member leaves an empty
            // calendar rather than stale data from an earlier call; Today and LeftBound keep their
            // previous values in that case.
            _timezone = TimeZoneInfo.Local;
            _annotationsByDay = new Dictionary<DateTime, List<Annotation>>();
            _ridesByDay = new Dictionary<DateTime, List<Ride>>();
            _workoutsById = new Dictionary<int, Workout>();
            _activitiesByDay = new Dictionary<DateTime, List<PlannedActivity>>();
            _recurringWorkoutInstancesByDay = new Dictionary<DateTime, List<CalendarPlannedActivityData>>();
            DayOfFirstRide = null;
            DayOfLastPlannedActivity = null;
            DayOfLastPlanItem = null;

            if (member == null)
                return;

            // Today is the member's local date, and LeftBound is derived from it, so both must be
            // set before any query that filters on LeftBound.
            _timezone = member.TimeZone;
            Today = Time.ToMemberTime(member, DateTime.Now).Date;

            SetupLeftBound(monthsOfHistory);

            using (Profiler.Watch())
            {
                // Order is required: SetupRecurrences reads DayOfLastPlannedActivity from
                // SetupBoundaryDays, SetupWorkouts collects ids from rides, activities and
                // recurrences, and AssociateRidesWithWorkouts needs the loaded workouts.
                SetupRides(member);
                SetupAnnotations(member);
                SetupPlannedActivities(member);
                SetupBoundaryDays();
                SetupRecurrences(member);
                SetupWorkouts();

                AssociateRidesWithWorkouts();
            }
        }

        /// <summary>
        /// Rounds the history window down to the first day of a month, at midnight.
        /// </summary>
        private void SetupLeftBound(int monthsOfHistory)
        {
            // For example, with the default of 6 and Today in month 8, this lands in month 2 and
            // LeftBound becomes the 1st of month 2.
            var historyStartDate = Today.AddMonths(-monthsOfHistory);
            LeftBound = new DateTime(historyStartDate.Year, historyStartDate.Month, 1);
        }

        /// <summary>
        /// Attaches the loaded Workout to each ride whose record names one; an id absent from
        /// _workoutsById leaves the ride's Workout null.
        /// </summary>
        private void AssociateRidesWithWorkouts()
        {
            using (Profiler.Watch())
            {
                foreach (var ride in _ridesByDay.Values.SelectMany(x => x))
                {
                    if (ride.WorkoutRecord.WorkoutId != null)
                    {
                        ride.Workout = _workoutsById.TryGetValue(ride.WorkoutRecord.WorkoutId.Value, out var workout) ? workout : null;
                    }
                }
            }
        }

        /// <summary>
        /// Gathers every distinct workout id referenced by rides, planned activities and recurrence
        /// instances, then loads those workouts in a single query.
        /// </summary>
        private void SetupWorkouts()
        {
            using (Profiler.Watch())
            {
                int[] ids;
                using (var _ = Profiler.Watch("ids"))
                {
                    var idsFromWorkouts = _ridesByDay.Values.SelectMany(x => x).Select(x => x.WorkoutRecord.WorkoutId).Where(x => x != null).Select(x => x.Value);
                    var idsFromPlannedActivities = _activitiesByDay.Values.SelectMany(x => x).Select(x => x.WorkoutId).Where(x => x != null).Select(x => x.Value);
                    var idsFromRecurringWorkouts = _recurringWorkoutInstancesByDay.Values.SelectMany(x => x).Select(x => x.WorkoutId).Where(x => x != null).Select(x => x.Value);
                    // The HashSet removes ids shared between sources, so each workout is requested
                    // once.
                    ids = new HashSet<int>(idsFromWorkouts.Concat(idsFromPlannedActivities).Concat(idsFromRecurringWorkouts)).ToArray();
                }

                using (Profiler.Watch("_workoutsById = "))
                {
                    _workoutsById = _uow.Query<Workout>().Where(x => ids.Contains(x.Id)).ToDictionary(x => x.Id);
                }
            }
        }

        /// <summary>
        /// Computes the first ride day and the last planned days; each property stays null when
        /// there is nothing to measure.
        /// </summary>
        private void SetupBoundaryDays()
        {
            using (Profiler.Watch())
            {
                // DefaultIfEmpty yields DateTime.MinValue for an empty key set, which the check
                // below treats as "no rides".
                var dayOfFirstRide = _ridesByDay.Keys.DefaultIfEmpty().Min();
                if (dayOfFirstRide != DateTime.MinValue)
                {
                    DayOfFirstRide = dayOfFirstRide;
                }

                // Only days holding at least one activity with a PlannedActivityGroupId count
                // toward DayOfLastPlanItem, whereas DayOfLastPlannedActivity below counts every
                // activity day.
                var dayOfLastPlanActivity = _activitiesByDay
                    .Where(p => p.Value.Any(x => x.PlannedActivityGroupId != null))
                    .Select(p => p.Key)
                    .DefaultIfEmpty()
                    .Max();
                if (dayOfLastPlanActivity != DateTime.MinValue)
                {
                    DayOfLastPlanItem = dayOfLastPlanActivity;
                }

                var dayOfLastPlannedActivity = _activitiesByDay.Keys.DefaultIfEmpty().Max();
                if (dayOfLastPlannedActivity != DateTime.MinValue)
                {
                    DayOfLastPlannedActivity = dayOfLastPlannedActivity;
                }
            }
        }

        /// <summary>
        /// Loads the member's workout records since LeftBound and wraps each in a Ride; Workout is
        /// filled in later by AssociateRidesWithWorkouts.
        /// </summary>
        private void SetupRides(Member member)
        {
            using (Profiler.Watch())
            {
                Ride[] rides;
                using (Profiler.Watch("rides = "))
                {
                    // SpecifyKind only relabels LeftBound as UTC without shifting its value, so
                    // the filter compares the member-local month start against stored record times
                    // as if both were UTC.
                    var leftBoundUtc = DateTime.SpecifyKind(LeftBound, DateTimeKind.Utc);
                    rides = _uow.Query<WorkoutRecord>()
                        .Where(x => x.MemberId == member.Id && x.DateTime >= leftBoundUtc)
                        .ToArray()
                        .Select(x => new Ride
                    {
                        WorkoutRecord = x,
                    }).ToArray();
                }

                using (Profiler.Watch("_ridesByDay = "))
                {
                    // Each record time is treated as UTC, converted into the member's zone,
                    // truncated to a date and relabeled Unspecified, so a late-evening UTC ride
                    // can fall on the next or previous local day.
                    _ridesByDay = rides
                        .GroupBy(ride => DateTime.SpecifyKind(ConvertWorkoutRecordTimeToMemberTimezone(ride.WorkoutRecord.DateTime).Date, DateTimeKind.Unspecified))
                        .ToDictionary(day => day.Key, day => day.ToList());
                }
            }
        }

        /// <summary>
        /// Expands every recurrence of the member into dated instances and groups them by instance
        /// date.
        /// </summary>
        private void SetupRecurrences(Member member)
        {
            using (Profiler.Watch())
            {
                _recurringWorkoutInstancesByDay = _recurrenceRepository
                    .GetRecurrencesForMember(member)
                    .SelectMany(ToActivityModels)
                    .GroupBy(x => x.Date)
                    .ToDictionary(x => x.Key, x => x.ToList());
            }
        }

        /// <inheritdoc />
        public DateTime? DayOfFirstRide { get; private set; }

        /// <inheritdoc />
        public DateTime? DayOfLastPlanItem { get; private set; }

        /// <inheritdoc />
        public DateTime? DayOfLastPlannedActivity { get; private set; }

        /// <inheritdoc />
        public DateTime Today { get; private set; }

        /// <summary>
        /// Marks the stored time as UTC before converting it into the member's timezone.
        /// </summary>
        private DateTime ConvertWorkoutRecordTimeToMemberTimezone(DateTime date)
        {
            return Time.SafeConvertTime(DateTime.SpecifyKind(date, DateTimeKind.Utc), _timezone);
        }

        /// <summary>
        /// One-off planned activities from LeftBound on, grouped by their date with the time part
        /// dropped and Kind set to Unspecified so keys match GetDay lookups.
        /// </summary>
        private void SetupPlannedActivities(Member member)
        {
            using (Profiler.Watch())
            {
                var activities = _plannedActivityRepository.Get(member, x => x.Date >= LeftBound);
                _activitiesByDay = activities
                    .GroupBy(x => DateTime.SpecifyKind(x.Date.Date, DateTimeKind.Unspecified))
                    .ToDictionary(day => day.Key, day => day.ToList());
            }
        }

        /// <summary>
        /// Indexes each annotation under every day of its DayRange, so a multi-day annotation
        /// appears in each of those days; only rows whose Date is on or after LeftBound are loaded.
        /// </summary>
        private void SetupAnnotations(Member member)
        {
            using (Profiler.Watch())
            {
                var annotationRows = _uow.Query<Annotation>().Where(x => x.MemberId == member.Id && x.Date >= LeftBound).ToList();
                foreach (var row in annotationRows)
                {
                    foreach (var day in row.DayRange)
                    {
                        if (!_annotationsByDay.TryGetValue(day, out var annotations))
                        {
                            _annotationsByDay[day] = annotations = new List<Annotation>();
                        }

                        annotations.Add(row);
                    }
                }
            }
        }

        /// <inheritdoc />
        public CalendarDayData GetDay(DateTime day)
        {
            // All dictionary keys carry Kind Unspecified, so a UTC or Local input is rejected
            // rather than looked up under a date that may belong to a different day.
            if (day.Kind != DateTimeKind.Unspecified)
            {
                throw new ArgumentException("Input dates must have Kind DateTimeKind.Unspecified.");
            }

            // Drops any time of day; missing entries in each dictionary become empty results
            // instead of nulls. Initialize must have run first, since the dictionaries are created
            // there.
            day = day.Date;
            if (!_activitiesByDay.TryGetValue(day, out var activities))
            {
                activities = new List<PlannedActivity>();
            }

            // Recurring workout data
            if (!_recurringWorkoutInstancesByDay.TryGetValue(day, out var recurringWorkoutInstances))
            {
                recurringWorkoutInstances = new List<CalendarPlannedActivityData>();
            }

            // Resolves workout ids from one-off activities followed by recurring instances; null
            // ids and ids not loaded are dropped, and a workout used by two activities appears
            // twice.
            var plannedWorkouts = activities.Select(x => x.WorkoutId)
                                            .Concat(recurringWorkoutInstances.Select(x => x.WorkoutId))
                                            .Select(x => x != null && _workoutsById.TryGetValue(x.Value, out Workout w) ? w : null)
                                            .Where(x => x != null)
                                            .ToArray();

            // Activities list one-off entries first, then recurring instances; the returned arrays
            // are new, but their elements are the cached objects.
            return new CalendarDayData
            {
                Activities = activities.Select(ActivityEntityToModel).Concat(recurringWorkoutInstances).ToArray(),
                Annotations = _annotationsByDay.TryGetValue(day, out var annotations) ? annotations.ToArray() : new Annotation[0],
                PlannedWorkouts = plannedWorkouts,
                Rides = _ridesByDay.TryGetValue(day, out var rides) ? rides.ToArray() : new Ride[0],
                Date = day.Date
            };
        }

        /// <summary>
        /// Copies a PlannedActivity into the calendar model field by field; RecurrenceIndex is left
        /// at its default, which marks it apart from recurrence instances.
        /// </summary>
        private CalendarPlannedActivityData ActivityEntityToModel(PlannedActivity entity)
        {
            return new CalendarPlannedActivityData
            {
                Id = entity.Id,
                Date = entity.Date,
                TimeOfDay = entity.TimeOfDay,
                Distance = entity.Distance,
                Duration = entity.Duration,
                MemberId = entity.MemberId,
                PlanIndex = entity.PlanIndex,
                PlannedActivityGroupId = entity.PlannedActivityGroupId,
                IsManualComplete = entity.IsManualComplete,
                Name = entity.Name,
                Notes = entity.Notes,
                RacePriority = entity.RacePriority,
                StressEstimateType = entity.StressEstimateType,
                StressEstimateValue = entity.StressEstimateValue,
                Type = entity.Type,
                WorkoutId = entity.WorkoutId,
                WorkoutRecordId = entity.WorkoutRecordId,
                ActualDate = entity.ActualDate,
                ActualDistance = entity.ActualDistance,
                ActualDuration = entity.ActualDuration,
                ActualStressEstimateType = entity.ActualStressEstimateType,
                ActualStressEstimateValue = entity.ActualStressEstimateValue
            };
        }

        /// <summary>
        /// Turns one recurrence into dated activity models; only PlannedActivity templates are
        /// expanded, and any other template type yields an empty array.
        /// </summary>
        private CalendarPlannedActivityData[] ToActivityModels(CalendarRecurrence entity)
        {
            if (entity.TemplateType == RecurrenceTemplateType.PlannedActivity)
            {
                try
                {
                    var helper = CalendarRecurrenceHelper.For(entity);
                    // Occurrences run up to one year after the last planned activity day, or after
                    // Today when there is none. Instances share the recurrence's Id and differ by
                    // RecurrenceIndex. Missing template values fall back to zero, None or Unknown,
                    // and TimeOfDay is stored in seconds, so 07:30 becomes 27000.
                    return
                        helper
                        ?.Occurrences((DayOfLastPlannedActivity ?? Today).AddYears(1))
                        .Select(x => new CalendarPlannedActivityData
                        {
                            Id = x.Entity.Id,
                            RecurrenceIndex = x.Index,
                            Date = x.Date,
                            Distance = x.DataTemplate.Distance,
                            Duration = x.DataTemplate.Duration ?? 0,
                            MemberId = x.Entity.MemberId,
                            Name = x.DataTemplate.Name,
                            Notes = x.DataTemplate.Notes,
                            PlannedActivityGroupId = x.DataTemplate.PlannedActivityGroupId,
                            RacePriority = RacePriority.None,
                            StressEstimateType = x.DataTemplate.StressEstimateType ?? StressEstimateType.None,
                            StressEstimateValue = x.DataTemplate.StressEstimateValue ?? 0m,
                            TimeOfDay = (int)((TimeSpan?)x.DataTemplate.TimeOfDay ?? TimeSpan.Zero).TotalSeconds,
                            Type = x.DataTemplate.Type ?? ActivityType.Unknown,
                            WorkoutId = x.DataTemplate.WorkoutId,
                        })
                        ?.ToArray()
                        ?? new CalendarPlannedActivityData[0];
                }
                catch (Exception e)
                {
                    // A failing recurrence is logged and skipped, so one bad recurrence does not
                    // stop Initialize from loading the rest of the calendar.
                    TrackingLastFileLogger.Log($"Error creating instances of PlannedActivity recurrence. Exception:{e}", GetType().Name, true);
                }
            }

            return new CalendarPlannedActivityData[0];
        }
    }
}
