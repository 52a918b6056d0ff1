/*
 * Draws a workout chart with OxyPlot and keeps it current. A filled area shows course power from
 * CourseData, scaled by Intensity. Line series for heart rate, power, target power and,
 * optionally, cadence are built from IWorkoutData samples. Callers set the configuration
 * properties, then call Initialize, which builds the axes, annotations and series and plots any
 * existing Data; AddNextData then appends live samples, and Draw moves the position marker and can
 * pan the view. Plot clicks, HandleGraphClick and Rewind only publish a target tick on the two
 * subjects, while ChangeTime adds or trims series points to match a tick. _lastTick,
 * _lastChangedTick and _rewindTick hold, in turn, the newest sample, the tick the series currently
 * show, and the tick Rewind returns to.
 */
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Linq;
using OxyPlot;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using OxyPlot.Annotations;
using OxyPlot.Axes;
using OxyPlot.Series;
using ElneTia.Client.Plots;
using ElneTia.Devices;
using ElneTia.Interfaces;
using ElneTia.Shared.Services;
using ElneTia.Shared.Services.Extensions;
using ElneTia.Shared.Services.Services;

namespace ElneTia.Client.Desktop.ViewModels
{
    public class PlotViewModel : ReactiveObject, IPlotTouch, IPlotViewModelSlim
    {
        /// <summary>
        /// A time change counts as destructive only when more than this many samples with input
        /// values lie after the target tick; three such samples exceed it, two do not.
        /// </summary>
        private const int DataLossThreshold = 2;

        public PlotModel PlotModel { get; set; }
        /// <summary>
        /// Created by Initialize; MouseUp, ChangeTime, ZoomInterval, Zoom and Draw all read or move
        /// it.
        /// </summary>
        private TimeSpanAxis _timeAxis;
        private LineAnnotation _currentLineAnnotation;
        private RectangleAnnotation _currentTintAnnotation;
        private RectangleAnnotation _intervalTintAnnotation;
        private AreaSeries _areaSeries;
        private LineSeries _heartRateSeries;
        private LineSeries _powerSeries;
        private LineSeries _cadenceSeries;
        private LineSeries _courseSeries;
        /// <summary>
        /// Ticks of the newest sample, set by AddNextData and by the initial load in Initialize.
        /// </summary>
        private int _lastTick;
        /// <summary>
        /// Tick up to which the line series currently mirror Data; ChangeTime decides whether to
        /// add or remove points by comparing against it.
        /// </summary>
        private int _lastChangedTick;
        /// <summary>
        /// Tick that Rewind publishes; HandleGraphClick sets it to _lastTick before a click-driven
        /// move, so Rewind goes back to where the user was.
        /// </summary>
        private int _rewindTick;
        /// <summary>
        /// Subscription of the running zoom animation, disposed before a new one starts so two
        /// animations never drive the axis at once.
        /// </summary>
        private IDisposable _existingZoom;
        /// <summary>
        /// Serializes AddNextData and AddInitialDataAndDraw; each line series is additionally
        /// locked on its own object while its points change.
        /// </summary>
        private readonly Object _syncRoot = new Object();

        private bool _allowChangingTime;
        private readonly ISubject<int> _timeChangedRequested = new Subject<int>();
        private readonly ISubject<int> _destructiveTimeChangeRequested = new Subject<int>();
        /// <summary>
        /// These four bounds are copied into the time axis only when Initialize runs, and they also
        /// place the area baseline and the tint rectangle; TimeMaximum is also passed to the
        /// nearest-tick helper.
        /// </summary>
        public double TimeMinimum { get; set; }
        public double TimeMaximum { get; set; }
        public double TimeAbsoluteMinimum { get; set; }
        public double TimeAbsoluteMaximum { get; set; }

        /// <summary>
        /// These two fix the power axis and the vertical extent of the area baseline and both tint
        /// rectangles.
        /// </summary>
        public double PowerMinimum { get; set; }
        public double PowerMaximum { get; set; }

        /// <summary>
        /// Smallest visible time span in seconds; Initialize caps it at the axis's full absolute
        /// span.
        /// </summary>
        public double MinimumRange { get; set; }

        /// <summary>
        /// Supplies the FTP line height and the scaling passed to each CourseData point in
        /// Initialize and OnIntensityChanged.
        /// </summary>
        public FtpPolicy FtpFor { get; set; }
        public int FontSize { get; set; }

        /// <summary>
        /// Initialize reads these flags to build the plot; CurrentPositionAnnotation,
        /// HighlightCompleted and ShowCadence are checked again by ChangeTime and AddData to decide
        /// which annotations and series are updated.
        /// </summary>
        public bool FollowCurrentTicks { get; set; }
        public bool HighlightCompleted { get; set; }
        public bool CurrentPositionAnnotation { get; set; }
        public bool TimeZoomAndPan { get; set; }
        public bool ShowCadence { get; set; }
        public bool ShowPowerGridLines { get; set; }
        public bool ShowFtpLabel { get; set; }
        public bool ShowAxisLabelText { get; set; }
        public bool ShowPlotMargins { get; set; }
        /// <summary>
        /// When set, Draw moves the annotations but neither invalidates nor pans the plot.
        /// </summary>
        public bool IsPicture { get; set; }

        public OxyColor BackgroundColor { get; set; }
        /// <summary>
        /// Each entry yields one point of the area series for the current Intensity; the list is
        /// read again every time Intensity changes.
        /// </summary>
        public ICollection<PlotCourseData> CourseData { get; set; }

        /// <summary>
        /// Complete sample history: AddNextData appends, ChangeTime reads ranges from it to rebuild
        /// series, and turning AllowChangingTime off can truncate it.
        /// </summary>
        public List<IWorkoutData> Data { get; set; }

        public IObservable<int> TimeChangedRequested => _timeChangedRequested;
        public IObservable<int> DestructiveTimeChangeRequested => _destructiveTimeChangeRequested;

        public bool AllowChangingTime {
            get => _allowChangingTime;
            set
            {
                // When time was moved back before turning changes off, samples after the shown
                // tick are dropped so Data matches the plot; with _lastTick 600 and
                // _lastChangedTick 300, every sample after tick 300 is removed.
                if (!value && _lastChangedTick < _lastTick)
                {
                    Data.RemoveAll(wd => wd.Ticks > _lastChangedTick);
                }
                // On both enable and disable, all three trackers collapse onto _lastTick, so
                // rewind state from earlier moves is discarded.
                _rewindTick = _lastChangedTick = _lastTick;

                _allowChangingTime = value;
            }
        }

        private int _intensity;
        /// <summary>
        /// Passed to GetCurrentDataPoint for each course point; the constructor's subscription
        /// rebuilds the area series whenever it changes.
        /// </summary>
        public int Intensity
        {
            get => _intensity;
            set => this.RaiseAndSetIfChanged(ref _intensity, value);
        }

        private bool _mouseOver;
        /// <summary>
        /// Set true and false by the MouseEnter and MouseLeave handlers that Initialize registers.
        /// </summary>
        public bool MouseOver
        {
            get => _mouseOver;
            set => this.RaiseAndSetIfChanged(ref _mouseOver, value);
        }

        
        private double _timeAxisPosition;
        /// <summary>
        /// Screen X of the current-position marker, updated by ChangeTime only when
        /// CurrentPositionAnnotation is on.
        /// </summary>
        public double TimeAxisPosition { 
            get => _timeAxisPosition;
            set => this.RaiseAndSetIfChanged(ref _timeAxisPosition, value);
        }

        private int _timeAxisTick = 0;
        public int TimeAxisTick { 
            get => _timeAxisTick; 
            set => this.RaiseAndSetIfChanged(ref _timeAxisTick, value);
        }

        private bool _canRewind = false;
        /// <summary>
        /// True when the position marker lies after _rewindTick, recomputed by ChangeTime and
        /// AddNextData.
        /// </summary>
        public bool CanRewind {
            get => _canRewind; 
            set => this.RaiseAndSetIfChanged(ref _canRewind, value);
        }

        /// <summary>
        /// Handlers are attached straight to PlotModel, which is null until Initialize creates it,
        /// so subscribing requires Initialize to have run.
        /// </summary>
        public event EventHandler<OxyTouchEventArgs> PlotModelTouchStarted {
            add => PlotModel.TouchStarted += value;
            remove => PlotModel.TouchStarted -= value;
        }
        public event EventHandler<OxyTouchEventArgs> PlotModelTouchCompleted {
            add => PlotModel.TouchCompleted += value;
            remove => PlotModel.TouchCompleted -= value;
        }
        public event EventHandler<OxyTouchEventArgs> PlotModelTouchDelta {
            add => PlotModel.TouchDelta += value;
            remove => PlotModel.TouchDelta -= value;
        }
        public event EventHandler<OxyMouseEventArgs> PlotModelMouseEnter
        {
            add => PlotModel.MouseEnter += value;
            remove => PlotModel.MouseEnter -= value;
        }
        public event EventHandler<OxyMouseEventArgs> PlotModelMouseMove
        {
            add => PlotModel.MouseMove += value;
            remove => PlotModel.MouseMove -= value;
        }
        public event EventHandler<OxyMouseEventArgs> PlotModelMouseLeave
        {
            add => PlotModel.MouseLeave += value;
            remove => PlotModel.MouseLeave -= value;
        }
        /// <summary>
        /// Only defaults are set here; no plot objects exist until Initialize.
        /// </summary>
        public PlotViewModel()
        {
            Intensity = 100;
            FontSize = 9;
            TimeZoomAndPan = true;
            BackgroundColor = OxyColor.FromRgb(28, 25, 26);
            MinimumRange = 120;
            CurrentPositionAnnotation = true;
            ShowPowerGridLines = true;
            ShowFtpLabel = true;
            ShowAxisLabelText = true;
            ShowPlotMargins = true;

            // Intensity is assigned above, before this subscription exists, so that assignment
            // does not run OnIntensityChanged, which needs the _areaSeries created by Initialize.
            this.ObservableForProperty(viewModel => viewModel.Intensity).ObserveOn(RxApp.MainThreadScheduler).Subscribe(_ => OnIntensityChanged());
        }

        /// <summary>
        /// Builds a new PlotModel from the current configuration properties; all series, axes and
        /// annotation fields are replaced with new ones on each call.
        /// </summary>
        public void Initialize(bool isForServer = false) {
            PlotModel = new PlotModel {
                        Padding = new OxyThickness(0),
                        PlotMargins = ShowPlotMargins ? new OxyThickness(0, 0, 0, 25) : new OxyThickness(0, 0, 0, 0),
                        LegendMargin = 0,
                        LegendSymbolMargin = 0,
                        PlotAreaBorderThickness = new OxyThickness(0)
            };

            // Labels render seconds as a general short TimeSpan, so 75 becomes "0:01:15";
            // MinimumRange is capped, so with bounds 0..60 and MinimumRange 120 the axis gets 60.
            PlotModel.Axes.Add(
                _timeAxis = new TimeSpanAxis
                {
                    Minimum = TimeMinimum,
                    Maximum = TimeMaximum,
                    AbsoluteMinimum = TimeAbsoluteMinimum,
                    AbsoluteMaximum = TimeAbsoluteMaximum,
                    Position = AxisPosition.Bottom,
                    TextColor = ShowAxisLabelText ? OxyColor.FromAColor(96, OxyColor.FromRgb(240, 240, 240)) : OxyColors.Transparent,
                    FontSize = FontSize,
                    Font = "HelveticaNeue-Light",
                    AxislineColor = OxyColor.FromAColor(0, OxyColors.Black),
                    TicklineColor = OxyColor.FromAColor(96, OxyColor.FromRgb(240, 240, 240)),
                    TitleColor = OxyColor.FromRgb(38, 38, 38),
                    TickStyle = ShowPlotMargins ? TickStyle.Outside : TickStyle.Inside,
                    MinorTickSize = 0,
                    AxisTickToLabelDistance = 2,
                    LabelFormatter = d => TimeSpan.FromSeconds(d).ToString("g"),
                    MinimumRange = Math.Min(MinimumRange, TimeAbsoluteMaximum - TimeAbsoluteMinimum),
                    IsPanEnabled = TimeZoomAndPan,
                    IsZoomEnabled = TimeZoomAndPan
                }
            );

            // The power axis is fixed, with no zoom or pan, and its grid lines fall every 100
            // (major) and 50 (minor) units.
            PlotModel.Axes.Add(
                new LinearAxis
                {
                    Minimum = PowerMinimum,
                    Maximum = PowerMaximum,
                    Position = AxisPosition.Left,
                    TextColor = ShowAxisLabelText ? OxyColor.FromRgb(102, 102, 102) : OxyColors.Transparent,
                    FontSize = FontSize,
                    Font = "HelveticaNeue-Light",
                    TicklineColor = OxyColor.FromRgb(102, 102, 102),
                    TitleColor = OxyColor.FromRgb(38, 38, 38),
                    TickStyle = TickStyle.Inside,
                    MinorTickSize = 0,
                    AxisTickToLabelDistance = -18,
                    AxisDistance = 0,
                    MajorGridlineThickness = 1,
                    MajorGridlineStyle = ShowPowerGridLines ? LineStyle.Solid : LineStyle.None,
                    MajorGridlineColor = OxyColor.FromRgb(102, 102, 102),
                    MinorGridlineThickness = 1,
                    MinorGridlineStyle = ShowPowerGridLines ? LineStyle.Solid : LineStyle.None,
                    MinorGridlineColor = OxyColor.FromRgb(102, 102, 102),
                    MajorStep = 100,
                    MinorStep = 50,
                    IsZoomEnabled = false,
                    IsPanEnabled = false
                }
            );

            // A horizontal line at the FTP height drawn below the series, labeled only when
            // ShowFtpLabel is set.
            PlotModel.Annotations.Add(
                new LineAnnotation
                {
                    Text = ShowFtpLabel ? "FTP" : null,
                    Font = "HelveticaNeue-Light",
                    TextColor = OxyColors.White,
                    TextVerticalAlignment = VerticalAlignment.Bottom,
                    TextHorizontalAlignment = HorizontalAlignment.Left,
                    TextMargin = 2,
                    TextPadding = 0,
                    FontSize = FontSize,
                    ToolTip = "Functional Threshold Power",
                    StrokeThickness = 1,
                    Color = OxyColors.White,
                    Y = FtpFor.FtpAxisAnnotationHeight(),
                    LineStyle = LineStyle.Solid,
                    Layer = AnnotationLayer.BelowSeries,
                    Type = LineAnnotationType.Horizontal
                }
            );

            // The vertical marker starts at tick 0; when the flag is off the field stays null,
            // which Draw and AddNextData check for.
            if (CurrentPositionAnnotation)
            {
                PlotModel.Annotations.Add(
                _currentLineAnnotation = new LineAnnotation
                {
                    Color = OxyColor.FromRgb(255, 186, 0),
                    StrokeThickness = 1,
                    X = 0,
                    LineStyle = LineStyle.Solid,
                    Type = LineAnnotationType.Vertical
                });
            }

            // Starts as a zero-width rectangle at TimeAbsoluteMinimum and widens as ChangeTime and
            // Draw move its MaximumX.
            if (HighlightCompleted)
            {
                PlotModel.Annotations.Add(
                _currentTintAnnotation = new RectangleAnnotation
                {
                    Fill = OxyColor.FromArgb(32, 255, 186, 0),
                    MinimumX = TimeAbsoluteMinimum,
                    MaximumX = TimeAbsoluteMinimum,
                    MinimumY = PowerMinimum,
                    MaximumY = PowerMaximum
                });
            }

            // Points form the upper curve from CourseData, and Points2 is a two-point baseline at
            // PowerMinimum across the absolute time range; the fill lies between them.
            _areaSeries = new AreaSeries
            {
                Color2 = OxyColor.FromRgb(39, 169, 224),
                Color = OxyColor.FromRgb(39, 169, 224),
                StrokeThickness = 1,
                Fill = OxyColor.FromRgb(39, 169, 224)
            };
            _areaSeries.Points.AddRange(CourseData.Select(cd => cd.GetCurrentDataPoint(FtpFor.CourseData(), Intensity)));
            _areaSeries.Points2.Add(new DataPoint(TimeAbsoluteMinimum, PowerMinimum));
            _areaSeries.Points2.Add(new DataPoint(TimeAbsoluteMaximum, PowerMinimum));
            PlotModel.Series.Add(_areaSeries);

            PlotModel.Series.Add(
                _courseSeries = new LineSeries
                {
                    Color = OxyColors.LightGreen,
                    StrokeThickness = 1,
                    Decimator = Decimator.Decimate
                }
            );

            PlotModel.Series.Add(
                _heartRateSeries = new LineSeries
                {
                    Color = OxyColors.Red,
                    StrokeThickness = 1,
                    Decimator = FastDecimator.Decimate
                }
            );

            PlotModel.Series.Add(
                _powerSeries = new LineSeries
                {
                    Color = OxyColors.Yellow,
                    StrokeThickness = 1,
                    Decimator = FastDecimator.Decimate
                }
            );

            // When ShowCadence is off, _cadenceSeries stays null and every later cadence step is
            // skipped by the same flag.
            if (ShowCadence)
            {
                PlotModel.Series.Add(
                    _cadenceSeries = new LineSeries
                    {
                        Color = OxyColors.White,
                        StrokeThickness = 1,
                        Decimator = FastDecimator.Decimate
                    }
                );
            }

            PlotModel.Background = BackgroundColor;
            PlotModel.PlotAreaBackground = BackgroundColor;

            // The initial load runs only when Data is non-null and contains at least one non-null
            // sample.
            if (Data?.Any(data => data != null) ?? false)
            {
                AddInitialDataAndDraw(Data);
            }

            PlotModel.MouseUp += PlotModel_MouseUp;
            PlotModel.MouseEnter += (sender, e) => MouseOver = true;
            PlotModel.MouseLeave += (sender, e) => MouseOver = false;
        }

        /// <summary>
        /// Delegates to the shared helper, measuring against the course area series and
        /// TimeMaximum.
        /// </summary>
        public NearestTickResult GetTickNearestTo(ScreenPoint point)
        {
            return PlotHelpers.GetTickNearestToHelper(point, _areaSeries, TimeMaximum);
        }

        /// <summary>
        /// Clicks do nothing unless time changes are allowed, and they never change time directly;
        /// they only publish a tick.
        /// </summary>
        private void PlotModel_MouseUp(object sender, OxyMouseEventArgs e)
        {
            if (!AllowChangingTime)
            {
                return;
            }

            // Converts the click's screen X to a data tick; the cast truncates toward zero, so
            // 123.9 becomes 123.
            var targetTick = (int)_timeAxis.InverseTransform(e.Position.X);

            // Moves that would discard enough input go to DestructiveTimeChangeRequested instead,
            // leaving the decision to its subscribers.
            if (TimeChangeWillCauseDataLoss(targetTick))
            {
                _destructiveTimeChangeRequested.OnNext(targetTick);
            }
            else
            {
                HandleGraphClick(targetTick);
            }
        }

        private bool TimeChangeWillCauseDataLoss(int targetTick)
        {
            // Counts only samples with input values strictly after the target tick.
            return Data.Where(x => x.HasInputValues && x.Ticks > targetTick).Count() > DataLossThreshold;
        }

        /// <summary>
        /// Clamps the tick to 0 through TimeAbsoluteMaximum - 1; with a maximum of 3600, a request
        /// for 3700 becomes 3599 and one for -5 becomes 0.
        /// </summary>
        public void HandleGraphClick(int targetTick)
        {
            if (!AllowChangingTime)
            {
                return;
            }
            
            if (targetTick < 0)
            {
                targetTick = 0;
            }
            else if(targetTick >= TimeAbsoluteMaximum)
            {
                targetTick = (int)TimeAbsoluteMaximum - 1;
            }

            // Remembers the current live tick before publishing, so Rewind can return to it.
            _rewindTick = _lastTick;
            _timeChangedRequested.OnNext(targetTick);
        }

        /// <summary>
        /// Only publishes _rewindTick; the move itself happens in whatever handles
        /// TimeChangedRequested.
        /// </summary>
        public void Rewind()
        {
            _timeChangedRequested.OnNext(_rewindTick);
        }

        /// <summary>
        /// Moves the marker and tint, then makes the line series show exactly the samples up to
        /// targetTick, using Data as the source.
        /// </summary>
        public void ChangeTime(int targetTick)
        {
            if (CurrentPositionAnnotation)
            {
                _currentLineAnnotation.X = targetTick;

                TimeAxisTick = targetTick;
                TimeAxisPosition = _timeAxis.Transform(targetTick);
                // Compared against the marker's new position, so moving before _rewindTick enables
                // rewinding.
                CanRewind = _rewindTick < _currentLineAnnotation.X;
            }
            
            if (HighlightCompleted)
            {
                _currentTintAnnotation.MaximumX = targetTick;
            }

            // Moving forward replays samples strictly between the old and new ticks; with
            // _lastChangedTick 100 and a target of 160, ticks 101 through 159 are added. An equal
            // or earlier target takes the removal branch.
            if (targetTick > _lastChangedTick)
            {
                // The matching samples are copied into a list before the loop adds points from
                // them.
                foreach (var workoutData in Data.Where(wd => wd.Ticks > _lastChangedTick && wd.Ticks < targetTick).ToList())
                {
                    lock (_heartRateSeries)
                    {
                        _heartRateSeries.Points.Add(workoutData.HeartRate != null ? new DataPoint(workoutData.Ticks, workoutData.HeartRate.Value) : DataPoint.Undefined);
                    }
                    lock (_powerSeries)
                    {
                        _powerSeries.Points.Add(workoutData.Power != null ? new DataPoint(workoutData.Ticks, workoutData.Power.Value) : DataPoint.Undefined);
                    }
                    lock (_courseSeries)
                    {
                        // A StartTargetPower adds an extra point at the same tick, so the course
                        // line steps vertically before reaching TargetPower.
                        if (workoutData.StartTargetPower != null)
                            _courseSeries.Points.Add(new DataPoint(workoutData.Ticks, workoutData.StartTargetPower.Value));
                        // A missing value adds DataPoint.Undefined, which breaks the line instead
                        // of joining across the gap.
                        _courseSeries.Points.Add(workoutData.TargetPower != null ? new DataPoint(workoutData.Ticks, workoutData.TargetPower.Value) : DataPoint.Undefined);
                    }
                    if (ShowCadence)
                    {
                        lock (_cadenceSeries)
                        {
                            _cadenceSeries.Points.Add(workoutData.Cadence != null ? new DataPoint(workoutData.Ticks, workoutData.Cadence.Value) : DataPoint.Undefined);
                        }
                    }
                }
            }
            else
            {
                // Moving back trims points after the target from each series but leaves Data
                // untouched, so a later forward move can replay them.
                lock (_heartRateSeries)
                {
                    _heartRateSeries.Points.RemoveAll(dp => dp.X > targetTick);                    
                }
                lock (_powerSeries)
                {
                    _powerSeries.Points.RemoveAll(dp => dp.X > targetTick);
                }
                lock (_courseSeries)
                {
                    _courseSeries.Points.RemoveAll(dp => dp.X > targetTick);
                }
                if (ShowCadence)
                {
                    lock (_cadenceSeries)
                    {
                        _cadenceSeries.Points.RemoveAll(dp => dp.X > targetTick);
                    }
                }
            }
            _lastChangedTick = targetTick;

            // InvalidatePlot(true) is queued on RxApp.MainThreadScheduler instead of running on
            // the calling thread.
            Observable.Start(() => PlotModel.InvalidatePlot(true), RxApp.MainThreadScheduler);
        }

        /// <summary>
        /// Appends a live sample to Data and the series, then moves all three trackers to its tick,
        /// which drops any pending rewind point.
        /// </summary>
        public void AddNextData(IWorkoutData workoutData, bool shouldRedraw = true)
        {
            lock (_syncRoot)
            {
                Data.Add(workoutData);

                AddData(workoutData);

                _lastChangedTick = _lastTick = _rewindTick = workoutData.Ticks;

                if (shouldRedraw)
                {
                    Draw(workoutData);
                }

                // With no position marker CanRewind is always false; because _rewindTick now
                // equals the newest tick, it is true only while the marker lies beyond it.
                CanRewind = _currentLineAnnotation != null && _rewindTick < _currentLineAnnotation.X;
            }
        }

        /// <summary>
        /// The interval tint is created on first use and reused after that; workout intervals get a
        /// fully transparent fill, and other intervals get alpha 32.
        /// </summary>
        public void ZoomInterval(IIntervalData intervalData, Action onFinish)
        {
            if (_intervalTintAnnotation == null)
            {
                PlotModel.Annotations.Add(
                    _intervalTintAnnotation = new RectangleAnnotation
                    {
                        MinimumY = PowerMinimum,
                        MaximumY = PowerMaximum
                    }
                );
            }
            _intervalTintAnnotation.Fill = OxyColor.FromArgb(intervalData.IsWorkoutInterval() ? (byte)0 : (byte)32, 255, 186, 0);
            _intervalTintAnnotation.MinimumX = intervalData.Start;
            _intervalTintAnnotation.MaximumX = intervalData.End;
            // The padding is a tenth of the interval's length, at least 1; an interval from 100 to
            // 400 gets 30, so the view animates to 70..430, clamped to the axis's absolute bounds.
            var buffer = (int)Math.Max(1, Math.Round((intervalData.End - intervalData.Start) / 10d));
            Zoom((int)Math.Max(_timeAxis.AbsoluteMinimum, intervalData.Start - buffer), (int)Math.Min(_timeAxis.AbsoluteMaximum, intervalData.End + buffer), onFinish);
        }

        /// <summary>
        /// Animates from the current visible range to start..end in 25 frames about 16 ms apart,
        /// easing each edge by the same fraction.
        /// </summary>
        public void Zoom(int start, int end, Action onFinish)
        {
            var min = _timeAxis.ActualMinimum;
            var max = _timeAxis.ActualMaximum;

            var startDifference = start - min;
            var endDifference = end - max;
            // Cancelling the previous animation skips its completion, so its onFinish never runs.
            _existingZoom?.Dispose();
            _existingZoom = null;

            // Indexes run from 1 to 25, so the first frame already moves; frame 25 is pinned to
            // exactly 1 so the range lands precisely on start..end, and at t = 0.5 the curve gives
            // 0.5.
            var zoom = Observable.Interval(TimeSpan.FromMilliseconds(16)).Select(i => i + 1).Take(25).Select(index => 
                index == 25 
                ? 1 
                : CubicBezier(index / 25.0, 0, 0, 1, 1)
            ).Select(position => new Tuple<double, double>(min + position * startDifference, max + position * endDifference));

            _existingZoom = zoom.ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(tuple =>
                {
                    // Pan and zoom are enabled for each frame so the axis accepts the programmatic
                    // range even when TimeZoomAndPan is false.
                    _timeAxis.IsPanEnabled = true;
                    _timeAxis.IsZoomEnabled = true;
                    _timeAxis.Zoom(tuple.Item1, tuple.Item2);
                    PlotModel.InvalidatePlot(false);
                }, ex =>
                {
                    _existingZoom = null;
                    if (!(ex is ObjectDisposedException))
                        TrackingLastFileLogger.Log("Exception during zoom animation: " + ex, GetType().Name, null);
                }, () =>
                {
                    // Completion restores the user's pan and zoom setting before calling onFinish.
                    _timeAxis.IsPanEnabled = TimeZoomAndPan;
                    _timeAxis.IsZoomEnabled = TimeZoomAndPan;
                    onFinish.Invoke();
                    _existingZoom = null;
                });
        }

        /// <summary>
        /// Feeds samples already in Data into the series without appending them again, then draws
        /// once using the last sample; _rewindTick is not changed.
        /// </summary>
        private void AddInitialDataAndDraw(IEnumerable<IWorkoutData> workoutData)
        {
            lock (_syncRoot)
            {
                IWorkoutData lastWorkoutData = null;
                foreach (var workoutData1 in workoutData)
                {
                    AddData(workoutData1);

                    _lastChangedTick = _lastTick = workoutData1.Ticks;

                    lastWorkoutData = workoutData1;
                }
                Draw(lastWorkoutData);
            }
        }

        /// <summary>
        /// Adds one sample to each line series, each under its own lock; Data is not modified here.
        /// </summary>
        private void AddData(IWorkoutData workoutData)
        {
            lock (_heartRateSeries)
            {
                _heartRateSeries.Points.Add(workoutData.HeartRate != null ? new DataPoint(workoutData.Ticks, workoutData.HeartRate.Value) : DataPoint.Undefined);
            }
            lock (_powerSeries)
            {
                _powerSeries.Points.Add(workoutData.Power != null ? new DataPoint(workoutData.Ticks, workoutData.Power.Value) : DataPoint.Undefined);
            }
            lock (_courseSeries)
            {
                if (workoutData.StartTargetPower != null) 
                    _courseSeries.Points.Add(new DataPoint(workoutData.Ticks, workoutData.StartTargetPower.Value));
                _courseSeries.Points.Add(workoutData.TargetPower != null ? new DataPoint(workoutData.Ticks, workoutData.TargetPower.Value) : DataPoint.Undefined);
            }
            if(ShowCadence)
            {
                lock (_cadenceSeries)
                {
                    _cadenceSeries.Points.Add(workoutData.Cadence != null ? new DataPoint(workoutData.Ticks, workoutData.Cadence.Value) : DataPoint.Undefined);
                }
            }
        }

        /// <summary>
        /// Moves the marker and tint to the sample's tick, then on the main thread invalidates the
        /// plot and, when following, pans so that tick sits one third of the way across the view.
        /// </summary>
        private void Draw(IWorkoutData workoutData)
        {
            if (_currentLineAnnotation != null)
            {
                _currentLineAnnotation.X = workoutData.Ticks;
            }

            if (_currentTintAnnotation != null)
            {
                _currentTintAnnotation.MaximumX = workoutData.Ticks;
            }
            if (IsPicture)
            {
                return;
            }
            Observable.Start(() =>
            {
                PlotModel.InvalidatePlot(true);
                if (!FollowCurrentTicks)
                {
                    return;
                }
                // Worked through: a view of 0..300 and tick 250 gives delta = -(250 - 100 - 0) =
                // -150.
                var delta = -(workoutData.Ticks - (_timeAxis.ActualMaximum - _timeAxis.ActualMinimum) / 3f - _timeAxis.ActualMinimum);
                // Transform(delta + Offset) converts the data delta into the screen distance Pan
                // expects; Pan then shifts the minimum by -delta, so the view becomes 150..450
                // with tick 250 at one third.
                var newMinimum = _timeAxis.Transform(delta + _timeAxis.Offset);
                _timeAxis.Pan(newMinimum);
            }, RxApp.MainThreadScheduler);
        }

        /// <summary>
        /// Bernstein form of a one-dimensional cubic Bézier; with p0 = 0 and p3 = 1 it runs from 0
        /// to 1 as t goes from 0 to 1.
        /// </summary>
        private static double CubicBezier(double t, double p0, double p1, double p2, double p3)
        {
            return Math.Pow(1 - t, 3) * p0 + 3 * Math.Pow(1 - t, 2) * t * p1 + 3 * Math.Pow(t, 2) * (1 - t) * p2 + Math.Pow(t, 3) * p3;
        }

        /// <summary>
        /// Rebuilds the whole area curve for the new Intensity; the baseline in Points2 stays as it
        /// is.
        /// </summary>
        private void OnIntensityChanged()
        {
            _areaSeries.Points.Clear();
            _areaSeries.Points.AddRange(CourseData.Select(cd => cd.GetCurrentDataPoint(FtpFor.CourseData(), Intensity)));
            PlotModel.InvalidatePlot(false);
        }

        /// <summary>
        /// Exceptions from invalidation are logged and swallowed, so callers never see them.
        /// </summary>
        public void InvalidatePlot(bool updateData)
        {
            try
            {
                PlotModel.InvalidatePlot(updateData);
            }
            catch (Exception ex)
            {
                TrackingLastFileLogger.Log(ex.ToString(), GetType().Name, false);
            }
        }
    }
}
