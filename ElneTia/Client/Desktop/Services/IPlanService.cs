/*
 * Looks up plan models synchronously: a category by id, the base and build phase categories,
 * specialties, a single plan, and the phase a plan id belongs to.
 */
using ElneTia.Client.Desktop.Models;
using ElneTia.Interfaces.Enum;

namespace ElneTia.Client.Desktop.Services {
    public interface IPlanService {
        PlanCategoryPlansModel GetPlanCategoryModel(int categoryId);

        PlanCategoryPlansModel GetBasePhaseModel();

        PlanCategoryPlansModel GetBuildPhaseModel();

        PlanSpecialtiesModel GetSpecialtiesModel();

        PlanModel GetPlanModel(int planId);

        PlanCategoryPhase GetPhaseByPlanId(int planId);
    }
}
