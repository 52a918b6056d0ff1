/*
 * Converts IntervalData summaries into IntervalModel objects by renaming fields and coercing a few
 * values, then sets the duration in an after-mapping step. Both sides use plain BasicLookup
 * instances rather than entity lookups.
 */
using System;
using ElneTia.Adapter;
using ElneTia.Client.Domain;
using ElneTia.Lookup;
using ElneTia.Model;
using ElneTia.Shared.Services.Domain;

namespace ElneTia.Client.Api.Adapters.V1
{
  public class IntervalDataAdapter : BasicLookupAdapter<IntervalDataAdapter, IntervalData, IntervalModel>
  {
    static IntervalDataAdapter()
    {
      Map(interval => interval.AverageCadence, model => model.CadenceAvg);
      Map(interval => interval.AverageHeartRate, model => model.HRAvg);
      Map(interval => interval.AverageTargetPower, model => model.TargetAvg);
      Map(interval => interval.AveragePower, model => model.WattsAvg);
      Map(interval => interval.Name, model => model.Description);
      Map(interval => interval.Start, model => model.Duration);
      Map(interval => interval.End, model => model.EndTick);
      // The interval name also decides the type: "Workout" in any letter case gives
      // IntervalTypes.Workout, and every other name gives Normal. This conversion runs only from
      // domain to model.
      Map(interval => interval.Name, model => model.IntervalTypeId)
        .ConvertLeftToRight(name => name.ToLowerInvariant() == "workout" ? (int)IntervalTypes.Workout : (int)IntervalTypes.Normal)
        .LeftToRightOnly();
      // Math.Round rounds halves to even, so 12.5 kJ becomes 12 and 13.5 becomes 14.
      Map(interval => interval.Kilojoules, model => model.Kj).ConvertLeftToRight(kJ => (int)Math.Round(kJ));
      Map(interval => interval.NormalizedPower, model => model.NormalizedPower);
      Map(interval => interval.Start, model => model.StartTick);
      Map(interval => interval.TrainingStressScore, model => model.TSS).DefaultRight(0);
      Map(interval => interval.IsCustom, model => model.IsCustom);

      // Registered after the field mappings, so the Start value copied into Duration above is
      // replaced by End minus Start; for example, Start 30 and End 90 give 60.
      After(SetDuration);
    }
    public IntervalDataAdapter(BasicLookup<IntervalModel, IntervalData> lookupLeft, BasicLookup<IntervalData, IntervalModel> lookupRight)
      : base(lookupLeft, lookupRight)
    {
    }

    private static void SetDuration(IntervalData data, IntervalModel model)
    {
      model.Duration = data.End - data.Start;
    }
  }
}
