/*
 * Lists the specialty categories, ordered by SortOrder, as simple records. A command turns a
 * category id into a category model and navigates to it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using ReactiveUI;
using ElneTia.Client.Desktop.Models;
using ElneTia.Client.Desktop.Navigation;
using ElneTia.Client.Desktop.Services;
using ElneTia.Interfaces;

namespace ElneTia.Client.Desktop.ViewModels
{
    public class PlanSpecialtiesViewModel : ViewModel<PlanSpecialtiesModel>
    {
        private IEnumerable<PlanSpecialtyViewModel> _specialties;

        public string Name { get; } = "Specialty Phase";

        public PlanSpecialtiesViewModel(IAccessor accessor) : base(accessor)
        {
            // The parameter must be a boxed int category id, or the cast fails when the command
            // runs.
            NavigateToSpecialty = DisablingCommand.CreateFromTask(id => Navigation.SelectAsync(this, PlanService.GetPlanCategoryModel((int)id)));
        }

        /// <summary>
        /// The list is rebuilt from the query on every model change and is skipped when there is no
        /// model. A null name or description in any row makes PlanSpecialtyViewModel throw.
        /// </summary>
        protected override void OnModelChanged()
        {
            if (!ModelExists)
            {
                return;
            }

            // Assigned through the property, so a change notification is raised for Specialties
            // here.
            Specialties = new GetSpecialtiesQuery(UnitOfWork)
                .Execute()
                .OrderBy(x => x.SortOrder)
                .Select(x => new PlanSpecialtyViewModel(x.Name, x.Description, x.UnreliableSpecialty, x.Id))
                .ToArray();
        }

        /// <summary>
        /// Resolved again on every access rather than cached.
        /// </summary>
        public IPlanSpecialtiesNavigation Navigation => GetDependency<IPlanSpecialtiesNavigation>();

        private IPlanService PlanService => GetDependency<IPlanService>();
        public ReactiveCommand<object, Unit> NavigateToSpecialty { get; }

        public IEnumerable<PlanSpecialtyViewModel> Specialties
        {
            get => _specialties;
            set => this.RaiseAndSetIfChanged(ref _specialties, value);
        }
    }

    /// <summary>
    /// An immutable display record, except that CategoryId can still be reassigned after
    /// construction.
    /// </summary>
    public class PlanSpecialtyViewModel
    {
        public PlanSpecialtyViewModel(string name, string description, ElneTia.Interfaces.Enum.PlanCategorySpecialty specialty, int categoryId)
        {
            Name = name ?? throw new ArgumentNullException(nameof(name));
            Description = description ?? throw new ArgumentNullException(nameof(description));
            Specialty = specialty;
            CategoryId = categoryId;
        }

        public string Name { get; }
        public string Description { get; }
        public ElneTia.Interfaces.Enum.PlanCategorySpecialty Specialty { get; }
        public int CategoryId { get; set; }
    }
}
