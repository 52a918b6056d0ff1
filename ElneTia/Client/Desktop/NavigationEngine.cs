using System;
using ElneTia.Interfaces;

namespace ElneTia.Client.Desktop
{
    /// <summary>
    /// Hands each view model to the navigation module of its own type, so that the module's
    /// subscription routes start and stop with it. A view model without a module has no routes.
    /// </summary>
    public class NavigationEngine : INavigationEngine
    {
        private readonly IAccessor _accessor;

        public NavigationEngine(IAccessor accessor)
        {
            _accessor = accessor ?? throw new ArgumentNullException(nameof(accessor));
        }

        public void Register<TViewModel>(TViewModel viewModel)
            where TViewModel : BaseViewModel
        {
            Call(viewModel, nameof(INavigationModule<TViewModel>.Register));
        }

        public void Deregister<TViewModel>(TViewModel viewModel)
            where TViewModel : BaseViewModel
        {
            Call(viewModel, nameof(INavigationModule<TViewModel>.Deregister));
        }

        private void Call(BaseViewModel viewModel, string method)
        {
            var moduleType = typeof(INavigationModule<>).MakeGenericType(viewModel.GetType());
            if (_accessor.CanGet(moduleType))
            {
                moduleType.GetMethod(method).Invoke(_accessor.Get(moduleType), new object[] {viewModel});
            }
        }
    }
}
