/*
 * Lets a member pick a trainer from a three-level hierarchy of Trainer rows (manufacturer, model,
 * optional resistance level), linked by ParentId. Choosing a manufacturer reloads the model list,
 * and choosing a model reloads the resistance-level list. Initialize rebuilds the selection from
 * the member's stored TrainerId by walking up the parent chain. Save writes the deepest selected
 * node's Id back to the editable model, and Cancel resets it. The view saves itself when it
 * becomes inactive, if the selection passes CanSave.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using ElneTia.Client.Domain;
using ElneTia.Client.Desktop.Repositories;
using ElneTia.Client.Desktop.Services;
using ReactiveUI;
using ElneTia.Interfaces;
using System.Threading.Tasks;

namespace ElneTia.Client.Desktop.ViewModels
{
    public class VirtualPowerDeviceViewModel : ViewModel<MemberModelCache>
    {
        /// <summary>
        /// Stays false until the constructor finishes, so OnIsActiveChanged cannot auto-save while
        /// Save is still unassigned.
        /// </summary>
        private readonly bool _isInitialized;
        private bool _isEnabled;
        private IMemberModelService _modelService;
        private readonly ObservableAsPropertyHelper<bool> _showResistanceLevels;
        private Trainer _trainerManufacturer;
        private Trainer _trainerModel;
        private Trainer _trainerResistanceLevel;
        private Trainer[] _trainerManufacturers = new Trainer[] { };
        private Trainer[] _trainerModels = new Trainer[] { };
        private Trainer[] _trainerResistanceLevels = new Trainer[] { };

        public VirtualPowerDeviceViewModel(IAccessor accessor) : base(accessor)
        {
            // Recomputes CanSave whenever any of these five properties changes; the result is the
            // condition that enables Save.
            var isComplete = this.WhenAny(
                vm => vm.IsEnabled,
                vm => vm.TrainerManufacturer,
                vm => vm.TrainerModel,
                vm => vm.TrainerResistanceLevel,
                vm => vm.TrainerResistanceLevels,
                (isEnabled, manf, model, level, levels) => CanSave(isEnabled.Value, manf.Value, model.Value, level.Value, levels.Value)
            );

            Cancel = ReactiveCommand.CreateFromTask(_ => HandleEdit(false));
            Save = ReactiveCommand.CreateFromTask(_ => HandleEdit(true), isComplete);
            // True only while the feature is enabled and the current model has at least one
            // resistance level.
            _showResistanceLevels = this.WhenAny(vm => vm.IsEnabled, vm => vm.TrainerResistanceLevels, (isEnabled, levels) => isEnabled.Value && levels.Value.Any()).ToProperty(this, vm => vm.ShowResistanceLevels);

            // Trainers with no parent are the manufacturers, and they must be loaded before
            // Initialize searches this array.
            TrainerManufacturers = GetTrainers(null);
            Initialize();
            _isInitialized = true;
        }

        /// <summary>
        /// When disabled, saving is allowed because it clears TrainerId. When enabled, both
        /// manufacturer and model are required. If the model has levels, one must be chosen unless
        /// the model has a positive coefficient. For example, a model with two levels, no level
        /// chosen and all coefficients 0.0 blocks Save.
        /// </summary>
        private bool CanSave(bool isEnabled, Trainer manufacture, Trainer model, Trainer resistanceLevel, Trainer[] resistanceLevels)
        {
            if (!isEnabled) { return true; }
            if (manufacture == null || model == null) { return false; }
            if (!resistanceLevels.Any()) { return true; }
            if (resistanceLevel != null) { return true; }
            return model.CoefficentA > 0.0 || model.CoefficentB > 0.0 || model.CoefficentC > 0.0 || model.CoefficentD > 0.0;
        }

        public ReactiveCommand<Unit, bool> Cancel { get; }

        public bool IsEnabled
        {
            get => _isEnabled;
            set => this.RaiseAndSetIfChanged(ref _isEnabled, value);
        }

        /// <summary>
        /// Resolved on first access and cached in the field.
        /// </summary>
        public IMemberModelService ModelService => _modelService ?? (_modelService = this.GetDependency<IMemberModelService>());

        public ReactiveCommand<Unit, bool> Save { get; }

        public bool ShowResistanceLevels => _showResistanceLevels.Value;

        public Trainer TrainerManufacturer
        {
            get => _trainerManufacturer;
            set
            {
                // The model list is replaced before the change notification is raised, so bindings
                // see the new list together with the new manufacturer.
                if (_trainerManufacturer != value)
                {
                    TrainerModels = value == null ? new Trainer[] { } : GetTrainers(value.Id);
                }
                this.RaiseAndSetIfChanged(ref _trainerManufacturer, value);
            }
        }

        public Trainer[] TrainerManufacturers
        {
            get => _trainerManufacturers;
            set => this.RaiseAndSetIfChanged(ref _trainerManufacturers, value);
        }

        public Trainer TrainerModel
        {
            get => _trainerModel;
            set
            {
                if (_trainerModel != value)
                {
                    // A level from the previous model cannot stay selected once the level list is
                    // swapped.
                    TrainerResistanceLevel = null;
                    TrainerResistanceLevels = value == null ? new Trainer[] { } : GetResistanceLevels(value.Id);
                }
                this.RaiseAndSetIfChanged(ref _trainerModel, value);
            }
        }

        public Trainer[] TrainerModels
        {
            get => _trainerModels;
            set => this.RaiseAndSetIfChanged(ref _trainerModels, value);
        }

        public Trainer TrainerResistanceLevel
        {
            get => _trainerResistanceLevel;
            set => this.RaiseAndSetIfChanged(ref _trainerResistanceLevel, value);
        }

        public Trainer[] TrainerResistanceLevels
        {
            get => _trainerResistanceLevels;
            set => this.RaiseAndSetIfChanged(ref _trainerResistanceLevels, value);
        }

        private static Trainer FindTrainer(Trainer[] trainers, int id)
        {
            // Returns null when no Id matches; SingleOrDefault throws if two entries share the Id.
            return trainers.SingleOrDefault(x => x.Id == id);
        }

        /// <summary>
        /// Pushes the member's trainer first and then each ancestor, so popping yields the root
        /// first. For example, level 30 under model 20 under manufacturer 10 gives pops of 10, 20,
        /// 30.
        /// </summary>
        private Stack<int> GetMemberTrainerIds()
        {
            var ids = new Stack<int>();
            if (Member == null)
            {
                return ids;
            }

            var trainerId = Member.TrainerId;
            while (trainerId != null)
            {
                ids.Push(trainerId.Value);
                trainerId = UnitOfWork.Query<Trainer>().SingleOrDefault(x => x.Id == trainerId.Value)?.ParentId;
            }

            return ids;
        }

        private Trainer[] GetTrainers(int? parentId)
        {
            // Returns the children of parentId ordered by Name, skipping unnamed rows; passing
            // null returns the manufacturers.
            return UnitOfWork.Query<Trainer>().Where(x => x.ParentId == parentId && x.Name != null).OrderBy(x => x.Name).ToArray();
        }

        private Trainer[] GetResistanceLevels(int? parentId)
        {
            // Same filter as GetTrainers, but ordered by SortOrder so the levels keep their
            // defined sequence.
            return UnitOfWork.Query<Trainer>().Where(x => x.ParentId == parentId && x.Name != null).OrderBy(x => x.SortOrder).ToArray();
        }

        /// <summary>
        /// Cancel discards edits and re-reads the selection, while save copies the selection into
        /// the model before saving. The returned task is already complete and carries the save flag
        /// as the command's result.
        /// </summary>
        private Task<bool> HandleEdit(bool save)
        {
            if (!save)
            {
                ModelService.Reset(Model.Editable);
                Initialize();
            }
            else
            {
                UpdateModelToBeSaved();
                ModelService.Save(Model.Editable);
            }
            
            return Task.FromResult(save);
        }

        public void Initialize()
        {
            // Clearing everything first leaves the selection blank when the member has no usable
            // chain.
            IsEnabled = false;
            TrainerManufacturer = null;
            TrainerModel = null;
            TrainerResistanceLevel = null;

            var ids = GetMemberTrainerIds();
            // A chain needs at least a manufacturer and a model; a single stored Id leaves the
            // feature disabled.
            if (ids.Count() > 1)
            {
                // Each assignment fills the next level's list through its setter, so the following
                // FindTrainer searches the right array.
                TrainerManufacturer = FindTrainer(TrainerManufacturers, ids.Pop());
                if (TrainerManufacturer != null && ids.Any())
                {
                    IsEnabled = true;
                    TrainerModel = FindTrainer(TrainerModels, ids.Pop());
                    if (TrainerModel != null && ids.Any())
                    {
                        TrainerResistanceLevel = FindTrainer(TrainerResistanceLevels, ids.Pop());
                    }
                }
            }
        }

        private void UpdateModelToBeSaved()
        {
            // A disabled or incomplete selection stores no trainer at all.
            if (!IsEnabled || TrainerManufacturer == null || TrainerModel == null)
            {
                Model.Editable.TrainerId = null;
                return;
            }
            Model.Editable.TrainerId = TrainerResistanceLevel?.Id ?? TrainerModel.Id;
            if (TrainerResistanceLevel != null)
            {
                Model.Editable.TrainerId = TrainerResistanceLevel.Id;
            } else
            {
                Model.Editable.TrainerId = TrainerModel.Id;
            }
        }

        protected override void OnIsActiveChanged()
        {
            base.OnIsActiveChanged();

            // Reads the current save condition synchronously and saves only when the command could
            // run.
            if (_isInitialized && !IsActive && Save.CanExecute.ToEnumerable().First())
            {
                HandleEdit(true);
            }
        }
    }
}
