/*
 * Converts a WorkoutRecordBundle into a CareerWorkoutModel summary. The static constructor pairs
 * record fields with model fields and casts the three power and energy values on the way back to
 * the record. It then registers ConvertWorkoutData as a hook. That hook uses this instance's
 * master adapter to build the nested package and interval models. When a whole-workout interval
 * exists, the hook also overwrites the duration and power totals, taking them from that interval
 * and from the sample count.
 */
using System;
using System.Linq;
using System.Reactive;
using ReactiveUI;
using ElneTia.Adapter;
using ElneTia.Interfaces;
using ElneTia.Lookup;
using ElneTia.Model;
using ElneTia.Shared.Services.Domain;
using ElneTia.Shared.Services.Extensions;

namespace ElneTia.Client.Api.Adapters.V1
{
    public class WorkoutRecordBundleAdapter : BasicLookupAdapter<WorkoutRecordBundleAdapter, WorkoutRecordBundle,
        CareerWorkoutModel>
    {
        /// <summary>
        /// Master adapter supplied at construction; the static hook uses it for nested conversions.
        /// </summary>
        private readonly IMasterAdapter _adapter;

        static WorkoutRecordBundleAdapter()
        {
            Map(bundle => bundle.WorkoutRecord.Id, model => model.WorkoutGuid);
            Map(bundle => bundle.WorkoutRecord.DateTime, model => model.WorkoutDate);
            Map(bundle => bundle.WorkoutRecord.Ftp, model => model.FTP);
            Map(bundle => bundle.WorkoutRecord.IsFavorite, model => model.IsFavorite);
            Map(bundle => bundle.WorkoutRecord.MemberId, model => model.MemberId);
            Map(bundle => bundle.WorkoutRecord.Notes, model => model.WorkoutNotes);
            Map(bundle => bundle.WorkoutRecord.Updated, model => model.LastUpdate);
            Map(bundle => bundle.WorkoutRecord.VersionApp, model => model.AppVersion);
            Map(bundle => bundle.WorkoutRecord.VersionOs, model => model.OS);
            Map(bundle => bundle.WorkoutRecord.WorkoutId, model => model.WorkoutFileId);
            Map(bundle => bundle.WorkoutRecord.Tss, model => model.TSS);
            Map(bundle => bundle.WorkoutRecord.IntensityFactor, model => model.IntensityFactor);
            Map(bundle => bundle.WorkoutRecord.TotalTicks, model => model.TotalTicks);
            Map(bundle => bundle.WorkoutRecord.PowerSource, model => model.PowerSourceString);

            // The cast truncates toward zero, so a model value of 412.9 is stored as 412.
            Map(bundle => bundle.WorkoutRecord.Kj, model => model.Kj)
                .ConvertRightToLeft(d => (int) d);

            Map(bundle => bundle.WorkoutRecord.NormalizedPower, model => model.NormalizedPower)
                .ConvertRightToLeft(d => (int) d);

            Map(bundle => bundle.WorkoutRecord.AveragePower, model => model.AvgWatts)
                .ConvertRightToLeft(d => (int) d);

            Map(bundle => bundle.WorkoutRecord.IsOutside, model => model.IsOutside);

            // CUSTOM CONVERSIONS
            After(ConvertWorkoutData);
        }

        public WorkoutRecordBundleAdapter(BasicLookup<CareerWorkoutModel, WorkoutRecordBundle> lookupLeft,
            BasicLookup<WorkoutRecordBundle, CareerWorkoutModel> lookupRight, IMasterAdapter adapter) : base(
            lookupLeft, lookupRight)
        {
            // Rejected up front because ConvertWorkoutData dereferences it without a check.
            _adapter = adapter ?? throw new ArgumentNullException(nameof(adapter));
        }

        /// <summary>
        /// Static so it can be passed to After; the adapter argument gives access to the instance's
        /// master adapter.
        /// </summary>
        static void ConvertWorkoutData(WorkoutRecordBundleAdapter adapter, WorkoutRecordBundle bundle, CareerWorkoutModel model)
        {
            model.Package = adapter._adapter.Get<WorkoutRecordBundle, JsonPackageModel>(bundle);
            
            // Generate IntervalList
            model.IntervalList = bundle.IntervalData
                .Select(@id => adapter._adapter.Get<IntervalData, IntervalModel>(@id)).ToArray();

            // Calculate the rest from the IntervalData Model ...
            var workoutInterval = bundle.IntervalData.FirstOrDefault(id => id.IsWorkoutInterval());

            // With no whole-workout interval, the model keeps the totals the field mappings
            // produced, while Package and IntervalList are already set.
            if (workoutInterval == null) return;

            // Calculate TotalMinutes
            model.TotalMinutes = (bundle.WorkoutData.Length - 1)/60.0d;
            // Ticks count the gaps between samples, the same count used for the minutes above:
            // 3601 samples give 3600 ticks and 60.0 minutes.
            model.TotalTicks = bundle.WorkoutData.Length - 1;

            // Interval aggregates replace the record-level values mapped in the static
            // constructor.
            model.AvgWatts = workoutInterval.AveragePower;
            model.TotalKM = workoutInterval.Distance;
            model.Kj = workoutInterval.Kilojoules;
            model.TSS = workoutInterval.TrainingStressScore;
            model.IntensityFactor = workoutInterval.IntensityFactor;
            model.NormalizedPower = workoutInterval.NormalizedPower;
        }
    }
}
