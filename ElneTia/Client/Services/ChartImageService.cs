/*
 * Turns course and ride data into chart images by building one picture-mode plot per call and
 * drawing it once for each requested size. CreatePlot sets up the view model with interaction,
 * labels and margins turned off and an FTP policy that scales power, then hands back its OxyPlot
 * model. The SVG path exports that model to a string. The PNG path renders it through a small
 * adapter that maps OxyPlot's drawing calls onto a SkiaSharp canvas.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using OxyPlot;
using SkiaSharp;
using ElneTia.Client.Plots;
using ElneTia.Interfaces;
using ElneTia.Shared.Services.Interfaces;
using ElneTia.Shared.Services.Services;

namespace ElneTia.Client.Services
{
    /// <summary>
    /// Draws a workout's course, or a ride over its course, as the client's plot in picture form:
    /// SVG through OxyPlot's exporter, PNG through SkiaSharp. Each image is drawn at the logical size;
    /// a PNG has Scale pixels per point.
    /// </summary>
    public class ChartImageService : IChartImageService
    {
        /// <summary>
        /// A workout alone is drawn in percent of FTP, that is against an FTP of 100.
        /// </summary>
        private const int PercentFtp = 100;

        /// <summary>
        /// Without a ride, both FTPs are the 100 of percent units, and no ride data is drawn over
        /// the course.
        /// </summary>
        public IDictionary<ImageSize, byte[]> GenerateSvgs(int totalTicks, ImageSize[] sizes, ICourseData[] courseData)
            => GenerateSvgs(totalTicks, sizes, courseData, PercentFtp, PercentFtp, null);

        public IDictionary<ImageSize, byte[]> GeneratePngs(int totalTicks, ImageSize[] sizes, ICourseData[] courseData)
            => GeneratePngs(totalTicks, sizes, courseData, PercentFtp, PercentFtp, null);

        public IDictionary<ImageSize, byte[]> GenerateSvgs(int totalTicks, ImageSize[] sizes, ICourseData[] courseData, int originalRideFtp, int currentRideFtp, IWorkoutData[] workoutData)
        {
            var plot = CreatePlot(totalTicks, courseData, originalRideFtp, currentRideFtp, workoutData);
            // Duplicate sizes are dropped first, since ToDictionary throws on a repeated key; the
            // same plot model is exported for each size.
            return sizes.Distinct().ToDictionary(size => size, size => Encoding.UTF8.GetBytes(SvgExporter.ExportToString(plot, size.Width, size.Height, true)));
        }

        public IDictionary<ImageSize, byte[]> GeneratePngs(int totalTicks, ImageSize[] sizes, ICourseData[] courseData, int originalRideFtp, int currentRideFtp, IWorkoutData[] workoutData)
        {
            var plot = CreatePlot(totalTicks, courseData, originalRideFtp, currentRideFtp, workoutData);
            return sizes.Distinct().ToDictionary(size => size, size => RenderPng(plot, size));
        }

        private static PlotModel CreatePlot(int totalTicks, ICourseData[] courseData, int originalRideFtp, int currentRideFtp, IWorkoutData[] workoutData)
        {
            // The policy gets both the FTP the ride was recorded at and the current one, and its
            // axis maximum sets the power scale.
            var policy = new FtpPolicy(originalRideFtp, currentRideFtp);
            // Both time limits are the total ticks, so the picture shows the whole course with
            // nothing to pan to.
            var plot = new PlotViewModel
            {
                IsPicture = true,
                IsPanEnabled = false,
                IsZoomEnabled = false,
                ShowPlotMargins = false,
                ShowAxisLabelText = false,
                ShowFtpLabel = false,
                CurrentPositionAnnotation = false,
                TimeMaximum = totalTicks,
                TimeAbsoluteMaximum = totalTicks,
                PowerMaximum = policy.FtpAxisMaximum(),
                FtpFor = policy,
                CourseData = courseData.Select(cd => new PlotCourseData(cd.Seconds, cd.FtpPercent)).ToArray(),
                Data = workoutData?.ToList()
            };
            plot.Initialize(true);
            return plot.PlotModel;
        }

        private static byte[] RenderPng(IPlotModel plot, ImageSize size)
        {
            // The surface has the size in pixels, while the plot is laid out in points.
            using (var surface = SKSurface.Create(new SKImageInfo(size.ActualWidth, size.ActualHeight)))
            {
                // Scaling the canvas lets the plot draw at Width by Height points and still fill
                // the pixel surface; for instance, a Scale of 2 turns a 300-point width into 600
                // pixels.
                surface.Canvas.Scale(size.Scale);
                // Update(true) refreshes the model's data before it is drawn at this size.
                plot.Update(true);
                plot.Render(new SkiaRenderContext(surface.Canvas), size.Width, size.Height);
                using (var image = surface.Snapshot())
                using (var data = image.Encode(SKEncodedImageFormat.Png, 100))
                {
                    // The snapshot is encoded as PNG and copied out before the Skia objects are
                    // released.
                    return data.ToArray();
                }
            }
        }

        /// <summary>
        /// OxyPlot's drawing calls on a SkiaSharp canvas; rectangles and ellipses come as polygons.
        /// </summary>
        private class SkiaRenderContext : RenderContextBase
        {
            private readonly SKCanvas _canvas;

            public SkiaRenderContext(SKCanvas canvas)
            {
                _canvas = canvas;
                // This context draws into an image, not onto a screen.
                RendersToScreen = false;
            }

            public override void DrawLine(IList<ScreenPoint> points, OxyColor stroke, double thickness, double[] dashArray, LineJoin lineJoin, bool aliased)
                => Draw(points, false, OxyColors.Undefined, stroke, thickness, dashArray, aliased);

            public override void DrawPolygon(IList<ScreenPoint> points, OxyColor fill, OxyColor stroke, double thickness, double[] dashArray, LineJoin lineJoin, bool aliased)
                => Draw(points, true, fill, stroke, thickness, dashArray, aliased);

            public override void DrawText(ScreenPoint p, string text, OxyColor fill, string fontFamily, double fontSize, double fontWeight, double rotate, HorizontalAlignment halign, VerticalAlignment valign, OxySize? maxSize)
            {
                // Empty text or an invisible color draws nothing.
                if (string.IsNullOrEmpty(text) || !fill.IsVisible())
                {
                    return;
                }
                using (var font = new SKFont(SKTypeface.Default, (float)fontSize))
                using (var paint = new SKPaint { Color = ToColor(fill), IsAntialias = true })
                {
                    var width = font.MeasureText(text, paint);
                    var metrics = font.Metrics;
                    // Save and Restore keep the move and the rotation from reaching later drawing
                    // calls.
                    _canvas.Save();
                    _canvas.Translate((float)p.X, (float)p.Y);
                    _canvas.RotateDegrees((float)rotate);
                    // Skia draws text from its baseline, with the ascent negative and the descent
                    // positive, so the y offset lines the text box up with the point: with an
                    // ascent of -10 and a descent of 3, Top gives 10, Middle gives 3.5 and Bottom
                    // gives -3. The x offset is 0, half the width or the full width for left,
                    // center and right.
                    _canvas.DrawText(text,
                        halign == HorizontalAlignment.Left ? 0 : halign == HorizontalAlignment.Center ? -width / 2 : -width,
                        valign == VerticalAlignment.Top ? -metrics.Ascent : valign == VerticalAlignment.Middle ? -(metrics.Ascent + metrics.Descent) / 2 : -metrics.Descent,
                        font, paint);
                    _canvas.Restore();
                }
            }

            public override OxySize MeasureText(string text, string fontFamily, double fontSize, double fontWeight)
            {
                if (string.IsNullOrEmpty(text))
                {
                    return OxySize.Empty;
                }
                using (var font = new SKFont(SKTypeface.Default, (float)fontSize))
                {
                    // The height is the font's line spacing, not the height of these particular
                    // glyphs.
                    return new OxySize(font.MeasureText(text), font.Spacing);
                }
            }

            private void Draw(IList<ScreenPoint> points, bool close, OxyColor fill, OxyColor stroke, double thickness, double[] dashArray, bool aliased)
            {
                // Fewer than two points make no line or shape, so nothing is drawn.
                if (points.Count < 2)
                {
                    return;
                }
                using (var path = new SKPath())
                {
                    path.AddPoly(points.Select(p => new SKPoint((float)p.X, (float)p.Y)).ToArray(), close);
                    // The fill goes first so that the outline is drawn over it.
                    if (fill.IsVisible())
                    {
                        using (var paint = new SKPaint { Color = ToColor(fill), IsAntialias = !aliased })
                        {
                            _canvas.DrawPath(path, paint);
                        }
                    }
                    if (stroke.IsVisible() && thickness > 0)
                    {
                        // OxyPlot's dash lengths are multiples of the line thickness: dashes of 4
                        // and 2 at a thickness of 1.5 become 6 and 3 canvas units.
                        using (var dash = dashArray == null ? null : SKPathEffect.CreateDash(dashArray.Select(d => (float)(d * thickness)).ToArray(), 0))
                        using (var paint = new SKPaint { Color = ToColor(stroke), IsAntialias = !aliased, IsStroke = true, StrokeWidth = (float)thickness, PathEffect = dash })
                        {
                            _canvas.DrawPath(path, paint);
                        }
                    }
                }
            }

            /// <summary>
            /// The channels are copied one for one, alpha included.
            /// </summary>
            private static SKColor ToColor(OxyColor color) => new SKColor(color.R, color.G, color.B, color.A);
        }
    }
}
