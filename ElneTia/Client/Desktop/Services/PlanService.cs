/*
 * Builds plan and plan category models from rows read through the unit of work. Phase and
 * specialty lookups walk up the category tree: starting at a category, each step checks whether
 * its Id is itself a phase or specialty value and otherwise moves to ParentId, stopping with a
 * fallback when the parent is null or missing. GetPlanModel combines the plan, its category and
 * that category's specialty into one model.
 */
using System;
using ElneTia.Client.Desktop.Models;
using ElneTia.Client.Domain;
using ElneTia.Interfaces;
using ElneTia.Interfaces.Enum;

namespace ElneTia.Client.Desktop.Services
{
    public class PlanService : IPlanService
    {
        private readonly IUnitOfWork _unitOfWork;

        public PlanService(IUnitOfWork unitOfWork)
        {
            _unitOfWork = unitOfWork ?? throw new ArgumentNullException(nameof(unitOfWork));
        }

        private PlanCategoryPlansModel GetCategoryModel(int id)
        {
            // The lookup result goes to the model without a null check, so an unknown id reaches
            // the constructor as null.
            return new PlanCategoryPlansModel(GetPlanCategoryById(id));
        }

        private PlanCategory? GetPlanCategoryById(int id)
        {
            return _unitOfWork.GetById<PlanCategory, int>(id);
        }

        public PlanCategoryPlansModel GetBasePhaseModel()
        {
            // Phase enum values double as category ids, so the Base category is fetched by the
            // enum's numeric value.
            return GetCategoryModel((int)PlanCategoryPhase.Base);
        }

        public PlanCategoryPlansModel GetBuildPhaseModel()
        {
            return GetCategoryModel((int)PlanCategoryPhase.Build);
        }

        public PlanSpecialtiesModel GetSpecialtiesModel()
        {
            // Built directly, without reading anything from the unit of work.
            return new PlanSpecialtiesModel();
        }

        public PlanCategoryPlansModel?GetPlanCategoryModel(int categoryId)
        {
            return GetCategoryModel(categoryId);
        }

        public PlanModel?GetPlanModel(int planId)
        {
            // Three lookups run in order: plan, then its category, then the specialty found from
            // that category upward.
            using (Profiler.Watch("GetPlanModel recursive queries"))
            {
                var plan = GetPlanById(planId);
                // The null-forgiving operators mean a missing plan or category throws a
                // NullReferenceException here instead of returning null.
                var category = GetPlanCategoryById(plan!.CategoryId);
                var specialty = GetSpecialtyByCategoryId(category!.Id);

                return new PlanModel(category, plan, specialty);
            }
        }

        private Plan? GetPlanById(int planId)
        {
            return _unitOfWork.GetById<Plan, int>(planId);
        }

        public PlanCategoryPhase GetPhaseByPlanId(int planId)
        {
            var plan = GetPlanById(planId);
            if (plan is null)
            {
                // -1 cast to the enum is the result when the plan does not exist.
                return (PlanCategoryPhase) (-1);
            }
            return GetPhaseByCategoryId(plan.CategoryId);
        }

        private PlanCategoryPhase GetPhaseByCategoryId(int?categoryId)
        {
            if (categoryId.HasValue == false)
            {
                return (PlanCategoryPhase) (-1);
            }
            // The category must exist before its Id is compared, so an id matching a phase value
            // but with no row still gives -1.
            var category = GetPlanCategoryById(categoryId.Value);
            if (category is null)
            {
                return (PlanCategoryPhase) (-1);
            }
            if (category.Id == (int) PlanCategoryPhase.Recovery)
                return PlanCategoryPhase.Recovery;
            if (category.Id == (int) PlanCategoryPhase.Base)
                return PlanCategoryPhase.Base;
            if (category.Id == (int) PlanCategoryPhase.Build)
                return PlanCategoryPhase.Build;
            if (category.Id == (int) PlanCategoryPhase.Peak)
                return PlanCategoryPhase.Peak;
            // Example: a category whose Id is no phase value and whose parent's Id equals Build
            // returns Build on the second call; a chain that reaches a null ParentId returns -1.
            return GetPhaseByCategoryId(category.ParentId);
        }

        private PlanCategorySpecialty GetSpecialtyByCategoryId(int?categoryId)
        {
            if (categoryId.HasValue == false)
            {
                return PlanCategorySpecialty.None;
            }
            var category = GetPlanCategoryById(categoryId.Value);
            if (category is null)
            {
                return PlanCategorySpecialty.None;
            }
            // Any category Id that is a defined specialty value ends the walk; otherwise the
            // parent is tried, ending in None at the root.
            if (Enum.IsDefined(typeof(PlanCategorySpecialty), categoryId.Value))
            {
                return (PlanCategorySpecialty) categoryId.Value;
            }
            return GetSpecialtyByCategoryId(category.ParentId);
        }
    }
}
