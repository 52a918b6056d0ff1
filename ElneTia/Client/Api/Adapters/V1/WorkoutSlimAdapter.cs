/*
 * Declares, once for the whole type, which Workout property matches which WorkoutFileModel
 * property, so the base lookup adapter can convert between the two using the lookups passed to its
 * constructor. Most pairs copy one member to another of the same value type. The seven zone flags
 * on Workout all read the model's single Zones list through a string check. TotalTicks is computed
 * from Duration rather than copied.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using ElneTia.Adapter;
using ElneTia.Lookup;
using ElneTia.Model;
using ElneTia.Shared.Services.Domain;

namespace ElneTia.Client.Api.Adapters.V1
{
    /// <summary>
    /// Passing this class as the first type argument gives it its own closed base type, and static
    /// fields of a generic type are separate for each closed type, so mappings registered here stay
    /// apart from those of other adapters.
    /// </summary>
    public class WorkoutSlimAdapter: BasicLookupAdapter<WorkoutSlimAdapter, Workout, WorkoutFileModel>
    {
        /// <summary>
        /// The runtime runs a static constructor once, before the first instance is created or a
        /// static member is used, so every mapping is in place before any adapter of this class
        /// converts data.
        /// </summary>
        static WorkoutSlimAdapter()
        {
            // The casts fix each lambda as an expression tree with a known value type; in every
            // call the first argument is the Workout side and the second is the WorkoutFileModel
            // side.
            Map((Expression<Func<Workout, int>>)(domain => domain.Id), (Expression<Func<WorkoutFileModel, int>>)(model => model.WorkoutFileId));
            Map((Expression<Func<Workout, DateTime>>)(domain => domain.Created), (Expression<Func<WorkoutFileModel, DateTime>>)(model => model.CreatedDate));
            Map((Expression<Func<Workout, string>>)(domain => domain.Description), (Expression<Func<WorkoutFileModel, string>>)(model => model.Description));
            Map((Expression<Func<Workout, double?>>)(domain => domain.FtpMultiplier), (Expression<Func<WorkoutFileModel, double?>>)(model => model.FTPMultiplier));
            Map((Expression<Func<Workout, string>>)(domain => domain.Goals), (Expression<Func<WorkoutFileModel, string>>)(model => model.Goals));
            Map((Expression<Func<Workout, bool>>)(domain => domain.HasText), (Expression<Func<WorkoutFileModel, bool>>)(model => model.HasText));
            Map((Expression<Func<Workout, bool>>)(domain => domain.HasVideo), (Expression<Func<WorkoutFileModel, bool>>)(model => model.HasVideo));
            Map((Expression<Func<Workout, double>>)(domain => domain.IntensityFactor), (Expression<Func<WorkoutFileModel, double>>)(model => model.IntensityFactor));
            Map((Expression<Func<Workout, bool>>)(domain => domain.IsActive), (Expression<Func<WorkoutFileModel, bool>>)(model => model.IsActive));

            // Only a model-to-domain conversion is given: the flag is true when Zones holds the
            // exact entry "Anaerobic". For example, Zones of ["Tempo", "Threshold"] sets IsTempo
            // and IsThreshold and leaves the other five flags false.
            Map(
                (Expression<Func<Workout, bool>>)(domain => domain.IsAnaerobic),
                (Expression<Func<WorkoutFileModel, IList<string>>>)(model => model.Zones)
            )
                .ConvertRightToLeft(r => r.Contains("Anaerobic"));
            // Each zone flag checks the same list on its own, so several of them can be true for
            // one workout.
            Map(
                (Expression<Func<Workout, bool>>)(domain => domain.IsEndurance),
                (Expression<Func<WorkoutFileModel, IList<string>>>)(model => model.Zones)
            )
                .ConvertRightToLeft(r => r.Contains("Endurance"));
            Map(
                (Expression<Func<Workout, bool>>)(domain => domain.IsSprint),
                (Expression<Func<WorkoutFileModel, IList<string>>>)(model => model.Zones)
            )
                .ConvertRightToLeft(r => r.Contains("Sprint"));
            Map(
                (Expression<Func<Workout, bool>>)(domain => domain.IsSweetSpot),
                (Expression<Func<WorkoutFileModel, IList<string>>>)(model => model.Zones)
            )
                .ConvertRightToLeft(r => r.Contains("SweetSpot"));
            Map(
                (Expression<Func<Workout, bool>>)(domain => domain.IsTempo),
                (Expression<Func<WorkoutFileModel, IList<string>>>)(model => model.Zones)
            )
                .ConvertRightToLeft(r => r.Contains("Tempo"));
            Map(
                (Expression<Func<Workout, bool>>)(domain => domain.IsThreshold),
                (Expression<Func<WorkoutFileModel, IList<string>>>)(model => model.Zones)
            )
                .ConvertRightToLeft(r => r.Contains("Threshold"));
            Map(
                    (Expression<Func<Workout, bool>>)(domain => domain.IsVO2Max),
                    (Expression<Func<WorkoutFileModel, IList<string>>>)(model => model.Zones)
            )
                .ConvertRightToLeft(r => r.Contains("VO2Max"));
            Map((Expression<Func<Workout, int>>)(domain => domain.MemberId), (Expression<Func<WorkoutFileModel, int>>)(model => model.MemberId));
            Map((Expression<Func<Workout, string>>)(domain => domain.Name), (Expression<Func<WorkoutFileModel, string>>)(model => model.Name));
            // TotalTicks is Duration times 60, converted to int, which drops any fraction toward
            // zero; a Duration of 45.5 yields 2730.
            Map((Expression<Func<Workout, int>>)(domain => domain.TotalTicks), (Expression<Func<WorkoutFileModel, int>>)(model => (int)(model.Duration * 60)));
            Map((Expression<Func<Workout, double>>)(domain => domain.Tss), (Expression<Func<WorkoutFileModel, double>>)(model => model.TSS));
            Map((Expression<Func<Workout, DateTime>>)(domain => domain.Updated), (Expression<Func<WorkoutFileModel, DateTime>>)(model => model.LastUpdate));
            Map((Expression<Func<Workout, string>>)(domain => domain.VideoInstructionLink), (Expression<Func<WorkoutFileModel, string>>)(model => model.VideoInstructionLink));
            Map((Expression<Func<Workout, string>>)(domain => domain.VideoPreviewLink), (Expression<Func<WorkoutFileModel, string>>)(model => model.VideoPreviewLink));
            Map((Expression<Func<Workout, int>>)(domain => domain.VideoPublisherId), (Expression<Func<WorkoutFileModel, int>>)(model => model.VideoPublisherId));
            Map((Expression<Func<Workout, int>>)(domain => domain.Type), (Expression<Func<WorkoutFileModel, int>>)(model => model.WorkoutType));

        }

        /// <summary>
        /// Does nothing beyond passing both lookups to the base constructor: one is typed from
        /// WorkoutFileModel to Workout and the other the opposite way.
        /// </summary>
        public WorkoutSlimAdapter(BasicLookup<WorkoutFileModel, Workout> lookupLeft, BasicLookup<Workout, WorkoutFileModel> lookupRight) : base(lookupLeft, lookupRight)
        {
        }
    }
}
