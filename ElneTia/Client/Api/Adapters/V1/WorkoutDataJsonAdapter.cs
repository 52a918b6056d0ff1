/*
 * Maps each telemetry sample between WorkoutData and WorkoutPointModel. The static constructor
 * registers the field pairs once for the type, so every instance built from the two lookups shares
 * them; six pairs copy straight across and two need converters.
 */
using System;
using ElneTia.Adapter;
using ElneTia.Interfaces;
using ElneTia.Lookup;
using ElneTia.Model;
using ElneTia.Shared.Services.Domain;

namespace ElneTia.Client.Api.Adapters.V1
{
    public class WorkoutDataJsonAdapter : BasicLookupAdapter<WorkoutDataJsonAdapter, WorkoutData, WorkoutPointModel>
    {
        public WorkoutDataJsonAdapter(
            BasicLookup<WorkoutPointModel, WorkoutData> lookupLeft,
            BasicLookup<WorkoutData, WorkoutPointModel> lookupRight) : base(
            lookupLeft, lookupRight)
        {
        }

        static WorkoutDataJsonAdapter()
        {
            Map(workoutData => workoutData.Cadence, model => model.Cadence);
            Map(workoutData => workoutData.Distance, model => model.Distance);
            Map(workoutData => workoutData.HeartRate, model => model.HeartRate);

            // The whole WorkoutData is the source here, but the converter ignores it, so Torq is
            // set to null and nothing flows back.
            Map(workoutData => workoutData, model => model.Torq)
                .ConvertLeftToRight(q => null)
                .LeftToRightOnly();

            Map(workoutData => workoutData.Speed, model => model.Speed);
            Map(workoutData => workoutData.Ticks, model => model.Tick);
            Map(workoutData => workoutData.Power, model => model.Watts);
            // Integer power widens to double; going back, Convert.ToInt32 rounds to the nearest
            // even integer, so 250.5 becomes 250 and 251.5 becomes 252, while null stays null.
            Map(workoutData => workoutData.TargetPower, model => model.TargetPower)
                .ConvertLeftToRight(x => x.HasValue ? (double?) Convert.ToDouble(x) : null)
                .ConvertRightToLeft(x => x.HasValue ? (int?) Convert.ToInt32(x) : null);
        }
    }
}
