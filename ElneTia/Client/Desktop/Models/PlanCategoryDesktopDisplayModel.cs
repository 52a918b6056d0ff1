/*
 * Wraps a PlanCategoryDisplayModel as a ReactiveObject so views can bind to its flags, phase,
 * specialty and display names with change notification. Values are copied from the wrapped model
 * into private fields, first in the constructor and again each time Refresh is called. Changes
 * made to the wrapped model are not seen until then. Upper-case forms of the two display names are
 * computed on read and announced together with their source.
 */
using System;
using ReactiveUI;
using ElneTia.Interfaces.Enum;
using ElneTia.Model;

namespace ElneTia.Client.Desktop.Models
{
    public class PlanCategoryDesktopDisplayModel : ReactiveObject
    {
        /// <summary>
        /// A null model throws before anything is stored. Refresh runs last so every property holds
        /// the wrapped model's values from the start.
        /// </summary>
        public PlanCategoryDesktopDisplayModel(PlanCategoryDisplayModel model)
        {
            if (model == null)
            {
                throw new ArgumentNullException(nameof(model));
            }

            _model = model;

            Refresh();
        }

        public bool IsArchive
        {
            get { return _isArchive; }
            private set { this.RaiseAndSetIfChanged(ref _isArchive, value); }
        }

        public bool IsBase
        {
            get { return _isBase; }
            private set { this.RaiseAndSetIfChanged(ref _isBase, value); }
        }

        public bool IsBuild
        {
            get { return _isBuild; }
            private set { this.RaiseAndSetIfChanged(ref _isBuild, value); }
        }

        public bool IsSpecialty
        {
            get { return _isSpecialty; }
            private set { this.RaiseAndSetIfChanged(ref _isSpecialty, value); }
        }

        public PlanCategoryPhase Phase
        {
            get { return _phase; }
            private set { this.RaiseAndSetIfChanged(ref _phase, value); }
        }

        public PlanCategorySpecialty Specialty
        {
            get { return _specialty; }
            private set { this.RaiseAndSetIfChanged(ref _specialty, value); }
        }

        public string PhaseDisplayName
        {
            get { return _phaseDisplayName; }
            // Raises the notice for PhaseDisplayNameUpper on every set, even when the value is
            // unchanged, because that property has no backing field and would otherwise never tell
            // bindings it changed.
            private set
            {
                this.RaiseAndSetIfChanged(ref _phaseDisplayName, value);
                this.RaisePropertyChanged(nameof(PhaseDisplayNameUpper));
            }
        }

        /// <summary>
        /// Uses the invariant culture so the result does not depend on the user's locale; a null
        /// name stays null.
        /// </summary>
        public string PhaseDisplayNameUpper => PhaseDisplayName?.ToUpperInvariant();

        public string RiderTypeDisplayName
        {
            get { return _riderTypeDisplayName; }
            // Same pairing as PhaseDisplayName: the upper-case property is announced on every set.
            private set
            {
                this.RaiseAndSetIfChanged(ref _riderTypeDisplayName, value);
                this.RaisePropertyChanged(nameof(RiderTypeDisplayNameUpper));
            }
        }

        public string RiderTypeDisplayNameUpper => RiderTypeDisplayName?.ToUpperInvariant();

        /// <summary>
        /// Copies each value again from the wrapped model. RaiseAndSetIfChanged raises notices only
        /// for values that differ, apart from the two upper-case notices that are always raised.
        /// </summary>
        public void Refresh()
        {
            IsArchive = _model.IsArchive;
            IsBase = _model.IsBase;
            IsBuild = _model.IsBuild;
            IsSpecialty = _model.IsSpecialty;
            Phase = _model.Phase;
            PhaseDisplayName = _model.PhaseDisplayName;
            RiderTypeDisplayName = _model.RiderTypeDisplayName;
            Specialty = _model.Specialty;
        }

        private readonly PlanCategoryDisplayModel _model;
        private bool _isArchive;
        private bool _isBase;
        private bool _isBuild;
        private bool _isSpecialty;
        private PlanCategoryPhase _phase;
        private PlanCategorySpecialty _specialty;
        private string _phaseDisplayName;
        private string _riderTypeDisplayName;
    }
}
