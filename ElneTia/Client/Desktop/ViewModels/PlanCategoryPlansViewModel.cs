/*
 * Shows the plans of one plan phase. When the model changes, a query on the model's entity fills
 * the phase name, specialty, description and one PlanCategoryViewModel per category.
 * NavigateToPlanView turns a plan id into a plan model and hands it to the category navigation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using ReactiveUI;
using ElneTia.Client.Desktop.Models;
using ElneTia.Client.Desktop.Navigation;
using ElneTia.Client.Desktop.Services;
using ElneTia.Client.Queries;
using ElneTia.Interfaces;

namespace ElneTia.Client.Desktop.ViewModels
{
    public class PlanCategoryPlansViewModel : ViewModel<PlanCategoryPlansModel>
    {
        public PlanCategoryPlansViewModel(IAccessor accessor, IPlanCategoryPlansNavigation categoryNavigation) : base(accessor)
        {
            CategoryNavigation = categoryNavigation ?? throw new ArgumentNullException(nameof(categoryNavigation));

            // The command parameter must be a boxed int plan id; any other type fails the cast
            // when the command runs.
            NavigateToPlanView = DisablingCommand.CreateFromTask(id => CategoryNavigation.SelectAsync(this, PlanService.GetPlanModel((int)id)));
        }

        public IEnumerable<PlanCategoryViewModel> Categories { get; private set; }
        public string Name { get; private set; }
        public ElneTia.Interfaces.Enum.PlanCategorySpecialty Specialty { get; private set; }
        public string Description { get; private set; }
        public IPlanCategoryPlansNavigation CategoryNavigation { get; }
        public ReactiveCommand<object, Unit> NavigateToPlanView { get; }

        private IPlanService PlanService => GetDependency<IPlanService>();

        /// <summary>
        /// Does nothing when there is no model, so earlier values stay. These setters raise no
        /// change notification.
        /// </summary>
        protected override void OnModelChanged()
        {
            if (!ModelExists)
            {
                return;
            }

            GetPlanPhaseByCategoryQueryResult result = new GetPlanPhaseByCategoryQuery(UnitOfWork).Execute(Model.Entity);

            // The phase name always gets the suffix, so an entity named "Base" shows as "Base
            // Phase".
            Name = $"{result.Entity.Name} Phase";
            Specialty = result.Entity.UnreliableSpecialty;
            Description = result.Entity.Description;

            // ToArray builds the category view models once, not on every enumeration.
            Categories = result.Categories
                .Select(category => new PlanCategoryViewModel(Accessor) { Model = category })
                .ToArray();
        }
    }
}
