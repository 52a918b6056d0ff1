namespace ElneTia.Client.Desktop.Start
{
    /// <summary>
    /// Stands in for the WPF region behaviour that closed a modal or notification window: closing
    /// removes every view model from the region.
    /// </summary>
    public class CloseableBehavior : ICloseableBehavior
    {
        private readonly IPresentationEngine _presentationEngine;
        private readonly string _regionName;

        public CloseableBehavior(IPresentationEngine presentationEngine, string regionName)
        {
            _presentationEngine = presentationEngine;
            _regionName = regionName;
        }

        public void Close() => _presentationEngine.RemoveAll(_regionName);
    }
}
