using ElneTia.Interfaces;
using ReactiveUI;

namespace ElneTia.Client.Desktop
{
    /// <summary>
    /// Base of every screen and item view model. It is a Component, so disposables registered with it
    /// end with it; one built without an accessor has no services.
    /// </summary>
    public abstract class BaseViewModel : Component
    {
        private bool _isActive;
        private bool _isValid = true;

        protected BaseViewModel()
        {
        }

        protected BaseViewModel(IAccessor accessor) : base(accessor)
        {
        }

        public bool IsActive
        {
            get => _isActive;
            set
            {
                if (_isActive == value)
                    return;
                this.RaiseAndSetIfChanged(ref _isActive, value);
                OnIsActiveChanged();
            }
        }

        /// <summary>
        /// Set to false when the model behind the view model no longer passes its filter.
        /// </summary>
        public bool IsValid
        {
            get => _isValid;
            set => this.RaiseAndSetIfChanged(ref _isValid, value);
        }

        protected virtual void OnIsActiveChanged()
        {
        }

        public virtual object GetModel() => null;

        public virtual void SetModel(object obj)
        {
        }
    }
}
