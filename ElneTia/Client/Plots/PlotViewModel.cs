using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Axes;
using OxyPlot.Series;
using ReactiveUI;
using ElneTia.Interfaces;
using ElneTia.Shared.Services.Domain;
using ElneTia.Shared.Services.Extensions;
using ElneTia.Shared.Services.Services;

namespace ElneTia.Client.Plots
{
    /// <summary>
    /// Plot ViewModel that aggregates <see cref="PlotModel"/>
    /// </summary>
    public class PlotViewModel : ReactiveObject, IPlotViewModel, IPlotTouch, IPlotViewModelSlim
    {
        private TimeSpanAxis _timeAxis;
        private LineAnnotation _currentLineAnnotation;
        private RectangleAnnotation _currentTintAnnotation;
        private RectangleAnnotation _intervalTintAnnotation;
        private AreaSeries _areaSeries;
        private LineSeries _heartRateSeries;
        private LineSeries _powerSeries;
        private LineSeries _cadenceSeries;
        private LineSeries _courseSeries;
        private int _intensity;

        private readonly object _syncRoot = new object();

        public PlotViewModel()
        {
            Intensity = 100;
            FontSize = 9;
            IsPanEnabled = true;
            IsZoomEnabled = true;
            BackgroundColor = OxyColor.FromRgb(21, 21, 21);
            MinimumRange = 120;
            CurrentPositionAnnotation = true;
            ShowPowerGridLines = true;
            ShowFtpLabel = true;
            ShowAxisLabelText = true;
            ShowPlotMargins = true;

            // The area series is rebuilt on the main scheduler whenever Intensity changes. That
            // rebuild uses _areaSeries, so it fails if Initialize has not run yet.
            this.ObservableForProperty(viewModel => viewModel.Intensity)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe((_) => OnIntensityChanged());
        }

        /// <summary>
        /// The main model that contains the plot info.
        /// </summary>
        public PlotModel PlotModel { get; set; }
        /// <summary>
        /// Gets or sets the time min.
        /// </summary>
        /// <value>The time min.</value>
        public double TimeMinimum { get; set; }
        /// <summary>
        /// Gets or sets the time max.
        /// </summary>
        /// <value>The time max.</value>
        public double TimeMaximum { get; set; }
        /// <summary>
        /// Gets or sets the time abs min.
        /// </summary>
        /// <value>The time abs min.</value>
        public double TimeAbsoluteMinimum { get; set; }
        /// <summary>
        /// Gets or sets the time abs max.
        /// </summary>
        /// <value>The time abs max.</value>
        public double TimeAbsoluteMaximum { get; set; }
        /// <summary>
        /// Gets or sets the power min.
        /// </summary>
        /// <value>The power min.</value>
        public double PowerMinimum { get; set; }
        /// <summary>
        /// Gets or sets the power max.
        /// </summary>
        /// <value>The power max.</value>
        public double PowerMaximum { get; set; }
        /// <summary>
        /// Gets or sets the minimum range.
        /// </summary>
        /// <value>The minimum range.</value>
        public double MinimumRange { get; set; }
        /// <summary>
        /// Gets or sets the area fill color.
        /// </summary>
        /// <value>The area fill color.</value>
        public OxyColor AreaFillColor { get; set; } = OxyColor.FromRgb(39, 169, 224);
        /// <summary>
        /// Gets or sets the progess bar thickness.
        /// </summary>
        /// <value>The progess bar thickness.</value>
        public double ProgessBarThickness { get; set; } = 2;
        /// <summary>
        /// Gets or sets the ftp line thickness.
        /// </summary>
        /// <value>The ftp line thickness.</value>
        public double FtpLineThickness { get; set; } = 1;
        /// <summary>
        /// Gets or sets the type of the rider
        /// </summary>
        /// <value>The type of the rider.</value>
        public FtpPolicy FtpFor { get; set; }
        /// <summary>
        /// Gets or sets the size of the font.
        /// </summary>
        /// <value>The size of the font.</value>
        public int FontSize { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="PlotViewModel"/> is panning.
        /// </summary>
        /// <value><c>true</c> if panning; otherwise, <c>false</c>.</value>
        public bool FollowCurrentTicks { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether [highlight completed].
        /// </summary>
        /// <value><c>true</c> if [highlight completed]; otherwise, <c>false</c>.</value>
        public bool HighlightCompleted { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether [current position annotation].
        /// </summary>
        /// <value><c>true</c> if [current position annotation]; otherwise, <c>false</c>.</value>
        public bool CurrentPositionAnnotation { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether this instance is pan enabled.
        /// </summary>
        /// <value><c>true</c> if this instance is pan enabled; otherwise, <c>false</c>.</value>
        public bool IsPanEnabled { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether this instance is zoom enabled.
        /// </summary>
        /// <value><c>true</c> if this instance is zoom enabled; otherwise, <c>false</c>.</value>
        public bool IsZoomEnabled { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether [show cadence].
        /// </summary>
        /// <value><c>true</c> if [show cadence]; otherwise, <c>false</c>.</value>
        public bool ShowCadence { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether [show power grid lines].
        /// </summary>
        /// <value><c>true</c> if [show power grid lines]; otherwise, <c>false</c>.</value>
        public bool ShowPowerGridLines { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether [show FTP label].
        /// </summary>
        /// <value><c>true</c> if [show FTP label]; otherwise, <c>false</c>.</value>
        public bool ShowFtpLabel { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether [show x axis line text].
        /// </summary>
        /// <value><c>true</c> if [show x axis line text]; otherwise, <c>false</c>.</value>
        public bool ShowAxisLabelText { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether [show plot margins].
        /// </summary>
        /// <value><c>true</c> if [show plot margins]; otherwise, <c>false</c>.</value>
        public bool ShowPlotMargins { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether this instance is a picture.
        /// </summary>
        /// <value><c>true</c> if this instance is a picture; otherwise, <c>false</c>.</value>
        public bool IsPicture { get; set; }
        public bool DisableInternalIntensityListener { get; set; }
        /// <summary>
        /// Gets or sets the color of the background.
        /// </summary>
        /// <value>The color of the background.</value>
        public OxyColor BackgroundColor { get; set; }
        /// <summary>
        /// Gets or sets the course data.
        /// </summary>
        /// <value>The course data.</value>
        public ICollection<PlotCourseData> CourseData { get; set; }
        /// <summary>
        /// Gets or sets the data.
        /// </summary>
        /// <value>The data.</value>
        public IList<IWorkoutData> Data { get; set; }

        public int Intensity
        {
            get => _intensity;
            set => this.RaiseAndSetIfChanged(ref _intensity, value);
        }

        /// <inheritdoc />
        public void Initialize(bool isForServer = false)
        {
            var plotModel = new PlotModel
            {
                Padding = new OxyThickness(0),
                PlotMargins = ShowPlotMargins ? new OxyThickness(0, 0, 0, 25) : new OxyThickness(0, 0, 0, 0),
                LegendMargin = 0,
                LegendSymbolMargin = 0,
                PlotAreaBorderThickness = new OxyThickness(0)
            };

            // Setup X axis
            plotModel.Axes.Add(_timeAxis = new TimeSpanAxis
            {
                Minimum = TimeMinimum,
                Maximum = TimeMaximum,
                AbsoluteMinimum = TimeAbsoluteMinimum,
                AbsoluteMaximum = TimeAbsoluteMaximum,
                Position = AxisPosition.Bottom,
                TextColor = ShowAxisLabelText ? OxyColor.FromRgb(102, 102, 102) : OxyColors.Transparent,
                FontSize = FontSize,
                AxislineColor = OxyColor.FromAColor((byte)(0), OxyColors.Black),
                TicklineColor = OxyColor.FromRgb(102, 102, 102),
                TitleColor = OxyColor.FromRgb(21, 21, 21),
                TickStyle = ShowPlotMargins ? TickStyle.Outside : TickStyle.None,
                MinorTickSize = 0,
                AxisTickToLabelDistance = 2,
                LabelFormatter = d => TimeSpan.FromSeconds(d).ToString("g"),
                MinimumRange = Math.Min(MinimumRange, TimeAbsoluteMaximum - TimeAbsoluteMinimum),
                IsPanEnabled = IsPanEnabled,
                IsZoomEnabled = IsZoomEnabled
            });

            // Setup Y Axis
            plotModel.Axes.Add(new LinearAxis
            {
                Minimum = PowerMinimum,
                Maximum = PowerMaximum,
                Position = AxisPosition.Left,
                TextColor = ShowAxisLabelText ? OxyColor.FromRgb(102, 102, 102) : OxyColors.Transparent,
                FontSize = FontSize,
                TicklineColor = OxyColor.FromAColor(50, OxyColor.FromRgb(255, 255, 255)),
                TitleColor = OxyColor.FromRgb(21, 21, 21),
                TickStyle = TickStyle.None,
                MinorTickSize = 0,
                AxisTickToLabelDistance = -18,
                AxisDistance = 0,
                MajorGridlineThickness = 0.25,
                MajorGridlineStyle = ShowPowerGridLines ? LineStyle.Solid : LineStyle.None,
                MajorGridlineColor = OxyColor.FromAColor(50, OxyColor.FromRgb(255, 255, 255)),
                MinorGridlineThickness = 0.25,
                MinorGridlineStyle = ShowPowerGridLines ? LineStyle.Solid : LineStyle.None,
                MinorGridlineColor = OxyColor.FromAColor(50, OxyColor.FromRgb(255, 255, 255)),
                MajorStep = 100,
                MinorStep = 50,
                IsZoomEnabled = false,
                IsPanEnabled = false
            });

            plotModel.Annotations.Add(new LineAnnotation
            {
                Text = ShowFtpLabel ? "FTP" : null,
                TextColor = OxyColors.White,
                TextVerticalAlignment = VerticalAlignment.Bottom,
                TextHorizontalAlignment = HorizontalAlignment.Right,
                TextMargin = 2,
                TextPadding = 0,
                FontSize = FontSize,
                ToolTip = "Functional Threshold Power",
                StrokeThickness = FtpLineThickness,
                Color = OxyColors.White,
                Y = FtpFor.FtpAxisAnnotationHeight(),
                LineStyle = LineStyle.Solid,
                Layer = AnnotationLayer.AboveSeries,
                Type = LineAnnotationType.Horizontal
            });

            if (CurrentPositionAnnotation)
            {
                plotModel.Annotations.Add(_currentLineAnnotation = new LineAnnotation
                {
                    Color = OxyColor.FromRgb(255, 186, 0),
                    StrokeThickness = ProgessBarThickness,
                    X = 0,
                    LineStyle = LineStyle.Solid,
                    Type = LineAnnotationType.Vertical
                });
            }

            if (HighlightCompleted)
            {
                plotModel.Annotations.Add(_currentTintAnnotation = new RectangleAnnotation
                {
                    Fill = OxyColor.FromArgb(40, 255, 186, 0),
                    MinimumX = TimeAbsoluteMinimum,
                    MaximumX = TimeAbsoluteMinimum,
                    MinimumY = PowerMinimum,
                    MaximumY = PowerMaximum
                });
            }

            _areaSeries = new AreaSeries
            {
                Color2 = AreaFillColor,
                Color = AreaFillColor,
                StrokeThickness = 0.25,
                Fill = AreaFillColor
            };
            // The target profile is plotted with the current Intensity applied. OnIntensityChanged
            // and DisplayInterval later rebuild these same points.
            _areaSeries.Points.AddRange(CourseData.Select(cd => cd.GetCurrentDataPoint(FtpFor.CourseData(), Intensity)));
            // Points2 is the lower boundary of the area. It is a flat line at PowerMinimum across
            // the whole absolute time range.
            _areaSeries.Points2.Add(new DataPoint(TimeAbsoluteMinimum, PowerMinimum));
            _areaSeries.Points2.Add(new DataPoint(TimeAbsoluteMaximum, PowerMinimum));

            plotModel.Series.Add(_areaSeries);
            plotModel.Series.Add(_courseSeries = new LineSeries { Color = OxyColors.LightGreen, StrokeThickness = 1, Decimator = Decimator.Decimate });
            plotModel.Series.Add(_heartRateSeries = new LineSeries { Color = OxyColors.Red, StrokeThickness = 1, Decimator = FastDecimator.Decimate });
            plotModel.Series.Add(_powerSeries = new LineSeries { Color = OxyColors.Yellow, StrokeThickness = 1, Decimator = FastDecimator.Decimate });

            if (ShowCadence)
            {
                plotModel.Series.Add(_cadenceSeries = new LineSeries { Color = OxyColors.White, StrokeThickness = 1, Decimator = FastDecimator.Decimate });
            }

            plotModel.Background = BackgroundColor;
            plotModel.PlotAreaBackground = BackgroundColor;
            if (Data != null)
            {
                // Initial data is drawn only if at least one entry is not null. Draw reads Ticks
                // from the last entry, and AddData reads every entry.
                if (Data.Any(data => data != null))
                {
                    AddInitialDataAndDraw(Data);
                }
            }

            // PlotModel is assigned only after the model is fully built. The methods that check
            // PlotModel for null therefore never see a half-built model.
            PlotModel = plotModel;
        }

        /// <inheritdoc />
        public void AddNextData(IWorkoutData workoutData)
        {
            // The whole add-and-draw step runs under _syncRoot, so it stays serialized with
            // AddInitialDataAndDraw. Data must not be null here.
            lock (_syncRoot)
            {
                Data.Add(workoutData);
                AddData(workoutData);
                Draw(workoutData);
            }
        }

        /// <inheritdoc />
        public void ZoomInterval(IIntervalData intervalData, bool animate)
        {
            if (_intervalTintAnnotation == null)
            {
                _intervalTintAnnotation = new RectangleAnnotation
                {
                    MinimumY = PowerMinimum,
                    MaximumY = PowerMaximum
                };
                // Adding the annotation to a disposed model is logged and ignored. The annotation
                // is still set up and the zoom still goes ahead.
                try
                {
                    PlotModel.Annotations.Add(_intervalTintAnnotation);
                }
                catch (ObjectDisposedException e)
                {
                    LogSuppressedException(e);
                }
            }
            // Workout intervals get a fully transparent tint. All other intervals get a faint
            // amber tint.
            _intervalTintAnnotation.Fill = OxyColor.FromArgb(intervalData.IsWorkoutInterval() ? (byte)0 : (byte)32, 255, 186, 0);
            _intervalTintAnnotation.MinimumX = intervalData.Start;
            _intervalTintAnnotation.MaximumX = intervalData.End;
            // Pad the zoom window by a tenth of the interval length on each side, and by at least
            // one second. Example: an interval from 600 to 900 gives a buffer of 30, so the
            // request is 570 to 930, clamped to the axis absolute limits.
            var buffer = (int)Math.Max(1, Math.Round((intervalData.End - intervalData.Start) / 10.0));
            Zoom((int)Math.Max(_timeAxis.AbsoluteMinimum, intervalData.Start - buffer),
                (int)Math.Min(_timeAxis.AbsoluteMaximum, intervalData.End + buffer), animate);
        }

        /// <inheritdoc />
        public void Zoom(int start, int end, bool animate)
        {
            // The current visible range and the distance to the target range are captured before
            // scheduling. Every animation frame then eases from this fixed starting point.
            var currentMinimum = _timeAxis.ActualMinimum;
            var currentMaximum = _timeAxis.ActualMaximum;
            var minimumDifference = start - currentMinimum;
            var maximumDifference = end - currentMaximum;
            Observable.Start(async () =>
            {
                // Pan and zoom are forced on while the animation runs. They are restored to the
                // configured values after the final Zoom call.
                _timeAxis.IsPanEnabled = true;
                _timeAxis.IsZoomEnabled = true;

                if (animate)
                {
                    // Frames 1 to 24 run at t = frame / 25, so t never reaches 1. The exact target
                    // is applied by the Zoom call after the loop. Each frame waits about 16 ms, so
                    // the animation takes roughly 0.4 s.
                    for (int frame = 1; frame <= 24; frame++)
                    {
                        // With control values 0, 0, 1, 1 the curve eases in and out. Example: t =
                        // 0.5 gives 0.5, and t = 0.2 gives 0.104.
                        _timeAxis.Zoom((currentMinimum + CubicBezier(frame / 25.0, 0, 0, 1, 1) * minimumDifference),
                                       (currentMaximum + CubicBezier(frame / 25.0, 0, 0, 1, 1) * maximumDifference));
                        InvalidatePlot(false);
                        await Task.Delay(16);
                    }

                }
                _timeAxis.Zoom(start, end);
                InvalidatePlot(false);
                _timeAxis.IsPanEnabled = IsPanEnabled;
                _timeAxis.IsZoomEnabled = IsZoomEnabled;
            }, RxApp.MainThreadScheduler);
        }

        /// <inheritdoc />
        public NearestTickResult GetTickNearestTo(ScreenPoint point)
        {
            return PlotHelpers.GetTickNearestToHelper(point, _areaSeries, TimeMaximum);
        }

        public ScreenPoint? GetScreenPointForTick(int tick)
        {
            try
            {
                // The tick is converted to a screen point by the series' axes. Any failure is
                // logged and returned as null.
                return _areaSeries.Transform(tick, 0);
            }
            catch (Exception e)
            {
                TrackingLastFileLogger.Log($"Exception in GetScreenXForTick. tick: {tick} Exception: {e}", GetType().Name, true);
                return null;
            }
        }

        private void AddInitialDataAndDraw(IEnumerable<IWorkoutData> workoutData)
        {
            lock (_syncRoot)
            {
                IWorkoutData lastDataPoint = null;
                foreach (IWorkoutData data in workoutData)
                {
                    AddData(data);
                    lastDataPoint = data;
                }
                Draw(lastDataPoint);
            }
        }

        private void AddData(IWorkoutData workoutData)
        {
            lock (_heartRateSeries)
            {
                // A missing reading is added as Undefined rather than skipped, which leaves a gap
                // in the line instead of joining the points on either side.
                _heartRateSeries.Points.Add(workoutData.HeartRate.HasValue ? new DataPoint(workoutData.Ticks, workoutData.HeartRate.Value) : DataPoint.Undefined);
            }

            lock (_powerSeries)
            {
                _powerSeries.Points.Add(workoutData.Power.HasValue ? new DataPoint(workoutData.Ticks, workoutData.Power.Value) : DataPoint.Undefined);
            }

            lock (_courseSeries)
            {
                // When a start target is present, two points are added at the same tick. This
                // draws a vertical step from the start target to the target.
                if (workoutData.StartTargetPower.HasValue)
                {
                    _courseSeries.Points.Add(new DataPoint(workoutData.Ticks, workoutData.StartTargetPower.Value));
                }
                _courseSeries.Points.Add(workoutData.TargetPower.HasValue ? new DataPoint(workoutData.Ticks, workoutData.TargetPower.Value) : DataPoint.Undefined);
            }

            // _cadenceSeries exists only when ShowCadence was true at Initialize. This check must
            // match that setting.
            if (!ShowCadence) return;
            lock (_cadenceSeries)
                _cadenceSeries.Points.Add(workoutData.Cadence.HasValue ? new DataPoint(workoutData.Ticks, workoutData.Cadence.Value) : DataPoint.Undefined);
        }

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

            // Pictures update only the annotations and skip both invalidation and the follow pan.
            if (IsPicture)
            {
                return;
            }

            Observable.Start(() =>
            {
                InvalidatePlot(true);

                if (!FollowCurrentTicks) return;
                // Pan so the current tick sits one third of the way into the visible width.
                // Example: a 300 second view at tick 1000 places 900 at the left edge.
                var current = _timeAxis.ActualMaximum - _timeAxis.ActualMinimum;
                var width = current / 3;
                var difference = -(workoutData.Ticks - width - _timeAxis.ActualMinimum);
                var start2 = _timeAxis.Transform(difference + _timeAxis.Offset);


                _timeAxis.Pan(start2);
            }, RxApp.MainThreadScheduler);
        }

        /// <summary>
        /// Takes a a point between 0 and 1 and returns the output for a cubic bezier curve, using the given parameters for control points
        /// </summary>
        /// <param name="t">the point in the curve to return</param>
        /// <param name="p0">the value of the start point of the curve; typically 0</param>
        /// <param name="p1">the first hermite control point</param>
        /// <param name="p2">the second hermite control point</param>
        /// <param name="p3">the value of the end point of the curve; typically 1</param>
        /// <returns></returns>
        private static double CubicBezier(double t, double p0, double p1, double p2, double p3)
        {
            return Math.Pow(1 - t, 3) * p0
                    + 3 * Math.Pow(1 - t, 2) * t * p1
                    + 3 * Math.Pow(t, 2) * (1 - t) * p2
                    + Math.Pow(t, 3) * p3;
        }

        private void OnIntensityChanged()
        {
            // When this is set, Intensity still changes, but the area is left as it is for the
            // caller to rebuild.
            if (DisableInternalIntensityListener)
                return;
            _areaSeries.Points.Clear();
            var newPoints = CourseData.Select(cd => cd.GetCurrentDataPoint(FtpFor.CourseData(), Intensity));
            _areaSeries.Points.AddRange(newPoints);

            InvalidatePlot(false);
        }

        /// <inheritdoc />
        public void DisplayInterval(ICourseData[] courseData, IIntervalData currentInterval)
        {
            var plotPoints = TrimCourseDataForInterval(courseData, currentInterval);
            if (plotPoints.Count == 0)
            {
                return;
            }
            var intervalPlotStartTicks = plotPoints.First().Ticks;
            var intervalPlotEndTicks = plotPoints.Last().Ticks;
            // The axis limits are narrowed to the trimmed points, so the view cannot pan outside
            // the interval.
            _timeAxis.AbsoluteMinimum = _timeAxis.Minimum = intervalPlotStartTicks;
            _timeAxis.AbsoluteMaximum = _timeAxis.Maximum = intervalPlotEndTicks;
            _areaSeries.Points.Clear();
            _areaSeries.Points.AddRange(plotPoints.Select(cd => cd.GetCurrentDataPoint(FtpFor.CourseData(), Intensity)));
            // The lower boundary is rebuilt to span only the interval and its buffers, so it
            // matches the new upper points.
            _areaSeries.Points2.Clear();
            _areaSeries.Points2.Add(new DataPoint(intervalPlotStartTicks, PowerMinimum));
            _areaSeries.Points2.Add(new DataPoint(intervalPlotEndTicks, PowerMinimum));
            InvalidatePlot(false);
        }

        /// <summary>
        /// Gets the plot points.
        /// </summary>
        /// <param name="courseData">The course data.</param>
        /// <param name="interval">The interval.</param>
        /// <returns>List[CourseData].</returns>
        public static List<PlotCourseData> TrimCourseDataForInterval(ICourseData[] courseData, IIntervalData interval)
        {
            // Each side gets a buffer of a twentieth of the interval length, and at least one
            // second. Example: an interval from 100 to 300 gives a buffer of 10, so the window is
            // 90 to 310. The start is clamped at 0, but the end has no upper clamp.
            var bufferSeconds = (int)Math.Max(1, Math.Round((interval.End - interval.Start) / 20.0));
            var plotStart = Math.Max(0, interval.Start - bufferSeconds);
            var plotEnd = interval.End + bufferSeconds;

            var plotPoints = new List<ICourseData>();
            plotPoints.AddRange(courseData.Where(x => x.Seconds >= plotStart && x.Seconds <= plotEnd));
            if (plotPoints.Count == 0)
            {
                // double check for cases where the interval is shorter than the current course data tick resolution (so the buffer doesn't pick up any course data updates)
                for (var i = 0; i < courseData.Length - 1; i++)
                {
                    ICourseData currentCourseData = courseData[i];
                    ICourseData nextCourseData = courseData[i + 1];
                    // Only the first segment that spans the window is used. If none spans it,
                    // plotPoints stays empty and the empty result below is returned.
                    if (currentCourseData.Seconds <= plotStart && nextCourseData.Seconds >= plotEnd)
                    {
                        // get the ramp's slope and generate plot points based on that
                        // see https://codereview.stackexchange.com/questions/43003/tangent-between-two-points-and-generate-points-points-in-the-tangent-line#43034
                        var dFtpPercent = nextCourseData.FtpPercent - currentCourseData.FtpPercent;
                        var dSeconds = nextCourseData.Seconds - currentCourseData.Seconds;
                        // The slope is FTP percent per second. The cast to float stops integer
                        // division from truncating it. Example: going from 50 percent to 100
                        // percent over 200 seconds gives 0.25 per second.
                        var pointRatio = dFtpPercent / (float)dSeconds;
                        var pointA = plotStart - currentCourseData.Seconds;
                        var pointB = plotEnd - currentCourseData.Seconds;
                        var originFtpPercent = currentCourseData.FtpPercent;

                        // The interpolated percent is rounded to an int. Example: at 0.25 per
                        // second, 30 seconds past an origin of 50 percent gives 57.5, which rounds
                        // to 58 under banker's rounding.
                        plotPoints.Add(new CourseData() { Seconds = plotStart, FtpPercent = (int)Math.Round(pointRatio * pointA + originFtpPercent) });
                        plotPoints.Add(new CourseData() { Seconds = plotEnd, FtpPercent = (int)Math.Round(pointRatio * pointB + originFtpPercent) });
                        break;
                    }
                }
            }
            // log failure
            if (plotPoints.Count == 0)
            {
                TrackingLastFileLogger.Log($"No points to draw. Interval [{interval.Start},{interval.End}]. CourseData at ticks [{String.Join(",", courseData.Select(s => s.Seconds))}].", "GetPlotPoints", false);
                return new List<PlotCourseData>();
            }

            // apply buffer, don't let buffer overlap next interval
            PlotCourseData? bufferStart = null;
            PlotCourseData? bufferEnd = null;
            // When the first kept point is after plotStart, the buffered edge falls between that
            // point and the one before it. A point is interpolated at plotStart so the area starts
            // exactly at the window edge.
            if (plotPoints.First().Seconds != plotStart)
            {
                // IndexOf depends on the element in plotPoints being the same element as in
                // courseData. That holds because it came from the Where filter. Points built in
                // the ramp branch always sit exactly on plotStart and plotEnd, so they never reach
                // this lookup.
                var bufferPreviousPointIndex = Array.IndexOf(courseData, plotPoints.First());
                if (bufferPreviousPointIndex >= 1) // this should always be true since the interval start should be > 0, but check to avoid out-of-range errors
                {
                    var dFtpPercent = courseData[bufferPreviousPointIndex].FtpPercent - courseData[bufferPreviousPointIndex - 1].FtpPercent;
                    var dSeconds = courseData[bufferPreviousPointIndex].Seconds - courseData[bufferPreviousPointIndex - 1].Seconds;
                    var pointRatio = dFtpPercent / (float)dSeconds;
                    var pointA = plotStart - courseData[bufferPreviousPointIndex - 1].Seconds;
                    var originFtpPercent = courseData[bufferPreviousPointIndex - 1].FtpPercent;

                    bufferStart = new PlotCourseData(plotStart, (int)Math.Round(pointRatio * pointA + originFtpPercent));
                }
            }
            // This mirrors the start case. The segment after the last kept point is used to
            // interpolate a point at plotEnd.
            if (plotPoints.Last().Seconds != plotEnd)
            {
                var bufferLastPointIndex = Array.IndexOf(courseData, plotPoints.Last());
                if (bufferLastPointIndex + 1 < courseData.Length) // this should always be true since the interval end should be < intervals.Last().ticks, but check to avoid out-of-range errors
                {
                    var dFtpPercent = courseData[bufferLastPointIndex + 1].FtpPercent - courseData[bufferLastPointIndex].FtpPercent;
                    var dSeconds = courseData[bufferLastPointIndex + 1].Seconds - courseData[bufferLastPointIndex].Seconds;
                    var pointRatio = dFtpPercent / (float)dSeconds;
                    var pointB = plotEnd - courseData[bufferLastPointIndex].Seconds;
                    var originFtpPercent = courseData[bufferLastPointIndex].FtpPercent;

                    bufferEnd = new PlotCourseData(plotEnd, (int)Math.Round(pointRatio * pointB + originFtpPercent));
                }
            }
            // The buffer points are inserted around the trimmed points. That keeps the output in
            // ascending seconds, provided courseData itself is in ascending order.
            var output = plotPoints.Select(x => new PlotCourseData(x.Seconds, x.FtpPercent)).ToList();
            if (bufferStart.HasValue)
                output.Insert(0, bufferStart.Value);
            if (bufferEnd.HasValue)
                output.Add(bufferEnd.Value);
            return output;
        }

        /// <inheritdoc />
        public void MoveCurrentPositionLineToTick(int ticks)
        {
            if (PlotModel == null)
            {
                return;
            }

            if (_currentLineAnnotation != null)
            {
                _currentLineAnnotation.X = ticks;
            }

            InvalidatePlot(false);
        }

        /// <inheritdoc />
        public void ForgetDataAfterTick(int tick)
        {
            if (PlotModel == null)
            {
                return;
            }

            // Cadence points are trimmed only when the cadence series exists.
            if (_cadenceSeries != null)
            {
                lock (_cadenceSeries)
                {
                    _cadenceSeries.Points.RemoveAll(dp => dp.X > tick);
                }
            }
            lock (_heartRateSeries)
            {
                _heartRateSeries.Points.RemoveAll(dp => dp.X > tick);
            }
            lock (_powerSeries)
            {
                _powerSeries.Points.RemoveAll(dp => dp.X > tick);
            }
            lock (_courseSeries)
            {
                _courseSeries.Points.RemoveAll(dp => dp.X > tick);
            }

            if (_currentTintAnnotation != null)
            {
                _currentTintAnnotation.MaximumX = tick;
            }

            InvalidatePlot(false);
        }

        /// <inheritdoc />
        public event EventHandler<OxyTouchEventArgs> PlotModelTouchStarted
        {
            // Touch handlers attach to the current PlotModel, so they must be added after
            // Initialize. A later Initialize replaces the model and leaves these handlers behind.
            add => PlotModel.TouchStarted += value;
            remove => PlotModel.TouchStarted -= value;
        }

        /// <inheritdoc />
        public event EventHandler<OxyTouchEventArgs> PlotModelTouchCompleted
        {
            add => PlotModel.TouchCompleted += value;
            remove => PlotModel.TouchCompleted -= value;
        }

        /// <inheritdoc />
        public event EventHandler<OxyTouchEventArgs> PlotModelTouchDelta
        {
            add => PlotModel.TouchDelta += value;
            remove => PlotModel.TouchDelta -= value;
        }
        /// <inheritdoc />
        public event EventHandler<OxyMouseEventArgs> PlotModelMouseEnter;
        /// <inheritdoc />
        public event EventHandler<OxyMouseEventArgs> PlotModelMouseMove;
        /// <inheritdoc />
        public event EventHandler<OxyMouseEventArgs> PlotModelMouseLeave;

        /// <inheritdoc />
        public void InvalidatePlot(bool updateData)
        {
            try
            {
                // The plot may already be disposed by the view. That case is logged and ignored
                // instead of being thrown.
                PlotModel.InvalidatePlot(updateData);
            }
            catch (ObjectDisposedException e)
            {
                LogSuppressedException(e);
            }
        }

        private void LogSuppressedException(ObjectDisposedException e)
        {
            TrackingLastFileLogger.Log($"Suppressing exception: {e}", GetType().Name, false);
        }
    }
}
