/*
 * Shows a touch tracker on a workout plot: a vertical line annotation marks the touched tick, and
 * string, offset and visibility properties drive a label that the view binds to. Initialize must
 * be called first, because Show, Hide and UpdatePositionForTouchedTick all read the plot view
 * model's PlotModel. Show and Hide add or remove the line and flip IsHidden, while
 * UpdatePositionForTouchedTick moves the line and places the label beside the touch point.
 */
using OxyPlot;
using OxyPlot.Annotations;
using ReactiveUI;
using ElneTia.Client.Plots;

namespace ElneTia.Client.Desktop.ViewModels
{
    public class TrackerViewModel : ReactiveObject, IWorkoutDetailsPlotTouchTracker
    {
        #region Variables

        /// <summary>
        /// Created once and reused; it is added to and removed from the plot's annotation
        /// collection rather than recreated.
        /// </summary>
        private readonly LineAnnotation _trackerVerticalLine;
        private IPlotViewModelSlim      _plotViewModel;
        private string                  _time;
        private string                  _intervalDuration;
        private string                  _targetFtpPercent;
        private string                  _targetWatts;
        private bool                    _isHidden;
        private double                  _xOffset;
        private double                  _trackerWidth;

        #endregion

        #region Constructors

        public TrackerViewModel()
        {
            // Starts hidden so that the first Show call adds the line.
            IsHidden = true;

            _trackerVerticalLine = new LineAnnotation
            {
                X               = 0,
                Color           = OxyColors.White,
                LineStyle       = OxyPlot.LineStyle.Solid,
                StrokeThickness = 2,
                Type            = LineAnnotationType.Vertical
            };
        }

        #endregion

        #region Properties

        public string Time
        {
            get => _time;
            set => this.RaiseAndSetIfChanged(ref _time, value);
        }

        public string IntervalDuration
        {
            get => _intervalDuration;
            set => this.RaiseAndSetIfChanged(ref _intervalDuration, value);
        }
        
        public string TargetFtpPercent
        {
            get => _targetFtpPercent;
            set => this.RaiseAndSetIfChanged(ref _targetFtpPercent, value);
        }

        public string TargetWatts
        {
            get => _targetWatts;
            set => this.RaiseAndSetIfChanged(ref _targetWatts, value);
        }

        public bool IsHidden
        {
            get => _isHidden;
            set => this.RaiseAndSetIfChanged(ref _isHidden, value);
        }

        public double XOffset
        {
            get => _xOffset;
            set => this.RaiseAndSetIfChanged(ref _xOffset, value);
        }

        public double TrackerWidth
        {
            get => _trackerWidth;
            set => this.RaiseAndSetIfChanged(ref _trackerWidth, value);
        }

        #endregion

        #region Functions

        public void UpdatePositionForTouchedTick(NearestTickResult touchedTick)
        {
            // A null PlotModel means the line is not in the plot, for example after Hide or before
            // any Show, so it is attached here.
            if (_trackerVerticalLine.PlotModel == null)
            {
                var plotModel = _plotViewModel.PlotModel;
                plotModel.Annotations.Add(_trackerVerticalLine);
            }

            // Ticks below zero are clamped to the start of the axis.
            _trackerVerticalLine.X = System.Math.Max(touchedTick.Tick, 0);

            // The label goes left of the touch point with a 15-unit gap. For example,
            // ScreenPositionX 300 and TrackerWidth 120 give 165. If that falls off the left edge,
            // as with ScreenPositionX 100 giving -35, the label flips to the right at 115.
            var trackerXPosition = touchedTick.ScreenPositionX - TrackerWidth - 15;
            if (trackerXPosition < 0)
            {
                trackerXPosition = touchedTick.ScreenPositionX + 15;
            }

            XOffset = trackerXPosition;

            // Passing false redraws the plot without refreshing its data.
            _plotViewModel.InvalidatePlot(false);
        }

        public void Hide()
        {
            if (IsHidden)
                return;

            var model = _plotViewModel.PlotModel;
            model.Annotations.Remove(_trackerVerticalLine);
            model.InvalidatePlot(false);

            IsHidden = true;
        }

        /// <summary>
        /// No redraw is requested here, so the added line appears on the next invalidation, such as
        /// the one in UpdatePositionForTouchedTick.
        /// </summary>
        public void Show()
        {
            if (!IsHidden)
                return;

            var model = _plotViewModel.PlotModel;
            model.Annotations.Add(_trackerVerticalLine);
            IsHidden = false;
        }

        public void Initialize(IPlotViewModelSlim plotViewModel)
        {
            _plotViewModel = plotViewModel;
        }
        #endregion
    }
}
