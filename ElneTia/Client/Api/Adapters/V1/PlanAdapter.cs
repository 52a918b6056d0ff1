/*
 * Imports plans: scalar fields are copied between Plan and PlanModel, and after that mapping the
 * plan's child workouts and weeks are rebuilt through a unit of work. Existing PlanWorkout and
 * PlanWeek rows for the plan are deleted first. Then one new row is created and saved for each
 * entry in the model's Workouts and Weeks lists, each linked to the plan by its Id.
 */
using System;
using System.Linq.Expressions;
using ElneTia.Adapter;
using ElneTia.Client.Domain;
using ElneTia.Interfaces;
using ElneTia.Lookup;
using ElneTia.Model;

namespace ElneTia.Client.Api.Adapters.V1
{
  /// <summary>
  /// Adapter for importing Plans
  /// </summary>
  public class PlanAdapter : EntityModelAdapter<PlanAdapter, Plan, int, PlanLookup, PlanModel>
  {
    static PlanAdapter()
    {
      Map(domain => domain.Id, model => model.Id);
      Map(domain => domain.Name, model => model.Name);
      Map(domain => domain.Description, model => model.Description);
      Map(domain => domain.CategoryId, model => model.PlanCategoryId);
      Map(domain => domain.ShortName, model => model.ShortName);
      Map(domain => domain.Color, model => model.Color);
      Map(domain => domain.SortOrder, model => model.SortOrder);
      Map(domain => domain.Updated, model => model.LastUpdate);

      // Registered after the field mappings, and the child rows are tied to the plan through
      // plan.Id.
      After((adapter, model, plan) => adapter.NormalizePlanWorkouts(plan, model));
    }

    /// <summary>
    /// Primary constructor
    /// </summary>
    public PlanAdapter(PlanLookup lookupLeft, BasicLookup<Plan, PlanModel> lookupRight, IUnitOfWork unitOfWork)
      : base(lookupLeft, lookupRight)
    {
      // A unit of work is required; null is rejected at construction rather than failing later
      // during the after-mapping step.
      this.UnitOfWork = unitOfWork ?? throw new ArgumentNullException(nameof(unitOfWork));
    }

    public IUnitOfWork UnitOfWork { get; }

    /// <summary>
    /// Replace the plan's workouts and weeks
    /// </summary>
    /// <param name="plan"></param>
    /// <param name="model"></param>
    private void NormalizePlanWorkouts(Plan plan, PlanModel model)
    {
      // Deleting before inserting makes each import a full replacement, so repeating it does not
      // duplicate rows. A null Workouts or Weeks list leaves the plan with none of that kind.
      UnitOfWork.DeleteAll<PlanWorkout>(x => x.PlanId == plan.Id);
      UnitOfWork.DeleteAll<PlanWeek>(x => x.PlanId == plan.Id);
      if (model.Workouts != null)
      {
        foreach (var workout in model.Workouts)
        {
          SaveWorkout(plan, workout);
        }
      }

      if (model.Weeks != null)
      {
        foreach (var week in model.Weeks)
        {
          SaveWeek(plan, week);
        }  
      }
    }

    private void SaveWorkout(Plan plan, PlanWorkoutModel model)
    {
      UnitOfWork.Save<PlanWorkout, int>(UnitOfWork.Create<PlanWorkout>(workout =>
      {
        workout.ClientSupportLevel = model.ClientSupportLevel;
        workout.DayOfWeek = model.DayOfWeek;
        workout.PlanId = plan.Id;
        workout.Updated = model.Updated;
        workout.Week = model.Week;
        // The model's Id is stored as WorkoutId, while the new row's own Id is left to Create and
        // Save.
        workout.WorkoutId = model.Id;
      }));
    }

    private void SaveWeek(Plan plan, PlanWeekModel model)
    {
      UnitOfWork.Save<PlanWeek, int>(UnitOfWork.Create<PlanWeek>(planWeek =>
      {
        planWeek.PlanId = plan.Id;
        planWeek.Name = model.Name;
        planWeek.Description = model.Description;
        planWeek.Tips = model.Tips;
        planWeek.SortOrder = model.SortOrder;
      }));
    }
  }
}
