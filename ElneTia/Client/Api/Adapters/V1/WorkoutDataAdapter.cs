/*
 * Converts single WorkoutData samples to WorkoutDataModel and back, with every field pairing
 * declared once in the static constructor. Most fields copy directly under different model names,
 * while torque and target power need conversions.
 */
using System;
using ElneTia.Adapter;
using ElneTia.Lookup;
using ElneTia.Model;
using ElneTia.Shared.Services.Domain;

namespace ElneTia.Client.Api.Adapters.V1
{
    public class WorkoutDataAdapter : BasicLookupAdapter<WorkoutDataAdapter, WorkoutData, WorkoutDataModel>
    {
        public WorkoutDataAdapter(BasicLookup<WorkoutDataModel, WorkoutData> lookupLeft, BasicLookup<WorkoutData, WorkoutDataModel> lookupRight) : base(lookupLeft, lookupRight)
        {
        }

        static WorkoutDataAdapter()
        {
            Map(workoutData => workoutData.Cadence, model => model.Cadence);
            Map(workoutData => workoutData.Distance, model => model.Distance);
            Map(workoutData => workoutData.HeartRate, model => model.HRate);
            // The whole sample is the source, but the converter ignores it, so Torq is always
            // written as null, and only in the sample-to-model direction.
            Map(workoutData => workoutData, model => model.Torq).ConvertLeftToRight(q => (double?) null).LeftToRightOnly();
            Map(workoutData => workoutData.Speed, model => model.Kmh);
            Map(workoutData => workoutData.Ticks, model => model._ticks);
            Map(workoutData => workoutData.Power, model => model.Watts);
            // Target power widens to double going to the model and narrows back to int on return.
            // Convert.ToInt32 rounds to the nearest even integer, so 250.5 becomes 250 and 251.5
            // becomes 252. Null stays null both ways.
            Map(workoutData => workoutData.TargetPower, model => model.TargetData).ConvertLeftToRight(x => x == null ? null : (double?) Convert.ToDouble(x)).ConvertRightToLeft(x => x == null ? null : (int?) Convert.ToInt32(x));
        }
    }
}
