/*
 * Adds nothing to the base view model; its model type is a tuple of three bytes.
 */
using System;
using ElneTia.Interfaces;

namespace ElneTia.Client.Desktop.ViewModels
{
    public class MockViewModel : ViewModel<Tuple<byte, byte, byte>>
    {
        public MockViewModel(IAccessor accessor)
            : base(accessor)
        {
        }
    }
}
