using System;
using ElneTia.Model.Enums;

namespace ElneTia.Client.Interfaces
{
    /// <summary>
    /// An activity planned on the calendar, with its planned and actual values.
    /// </summary>
    public interface IPlannedActivity
    {
        /// <summary>
        /// Planned values sit beside nullable actual values; a null actual means nothing has been
        /// recorded for it yet.
        /// </summary>
        int Duration { get; }
        DateTime Date { get; }
        bool IsManualComplete { get; }
        ActivityType Type { get; }
        double? Distance { get; }
        string Notes { get; }
        StressEstimateType StressEstimateType { get; }
        decimal StressEstimateValue { get; }
        /// <summary>
        /// Actual values are nullable, unlike their planned counterparts, so readers must handle a
        /// missing actual.
        /// </summary>
        double? ActualDistance { get; }
        int? ActualDuration { get; }
        string ActualNotes { get; }
        StressEstimateType? ActualStressEstimateType { get; }
        decimal? ActualStressEstimateValue { get; }
    }
}
