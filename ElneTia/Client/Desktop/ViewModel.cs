/*
 * The untyped base only passes the accessor on. The generic base holds a typed model, which the
 * presentation engine reaches through the untyped SetModel and GetModel.
 */
using System.Collections.Generic;
using ElneTia.Interfaces;
using ReactiveUI;

namespace ElneTia.Client.Desktop
{
    /// <summary>
    /// A view model that reaches shared services through its accessor (the members of Component).
    /// </summary>
    public abstract class ViewModel : BaseViewModel
    {
        protected ViewModel(IAccessor accessor) : base(accessor)
        {
        }
    }

    public abstract class ViewModel<TModel> : ViewModel
    {
        private TModel _model;

        protected ViewModel(IAccessor accessor) : base(accessor)
        {
        }

        public TModel Model
        {
            get => _model;
            set
            {
                // Returning early on an equal value keeps the ModelExists notice and
                // OnModelChanged from firing when nothing changed.
                if (EqualityComparer<TModel>.Default.Equals(_model, value))
                    return;
                this.RaiseAndSetIfChanged(ref _model, value);
                this.RaisePropertyChanged(nameof(ModelExists));
                OnModelChanged();
            }
        }

        public bool ModelExists => Model != null;

        protected virtual void OnModelChanged()
        {
        }

        public override object GetModel() => Model;

        public override void SetModel(object obj)
        {
            // A value of another type, or null, sets the default, which for a reference TModel
            // makes ModelExists false.
            Model = obj is TModel model ? model : default;
        }
    }
}
