/*
 * Maps a single course data point to and from a simple time/value model. The point's FTP
 * percentage becomes an absolute value using the member's FTP carried in the bundle. The same
 * rounding formula is inverted in the other direction.
 */
namespace ElneTia.Client.Api.Adapters.V1
{
    using System;
    using ElneTia.Client.Domain;
    using ElneTia.Lookup;
    using ElneTia.Model;
    using ElneTia.Shared.Services.Domain;
    using ElneTia.Adapter;

    public class CourseDataAdapter : BasicLookupAdapter<CourseDataAdapter, CourseDataBundle, SimpleFilePointModel>
    {
        public CourseDataAdapter(
            BasicLookup<SimpleFilePointModel, CourseDataBundle> lookupLeft,
            BasicLookup<CourseDataBundle, SimpleFilePointModel> lookupRight)
            : base(lookupLeft, lookupRight)
        {
        }

        static CourseDataAdapter()
        {
            // Creates a fresh CourseData before the maps run, so the Seconds and FtpPercent maps
            // have an object to write into.
            Before((model, domain) => domain.CourseData = new CourseData());
            Map(courseData => courseData.CourseData.Seconds, model => model.T);
            // With Ftp 240, FtpPercent 75 maps to V = round(0.75 × 240) = 180, and V 180 maps back
            // to round(180 × 100 / 240) = 75. Because both directions round, a value may not come
            // back exactly. Ftp must be nonzero.
            Map<int, int>(courseData => courseData.CourseData.FtpPercent, model => model.V)
                .ConvertLeftToRight((ftpPercent, data, model) => (int)Math.Round(ftpPercent / 100d * data.Ftp))
                .ConvertRightToLeft((v, model, data) => (int)Math.Round(v * 100d / data.Ftp));
        }
    }

    /// <summary>
    /// Pairs a course data point with the FTP needed to convert between percent and absolute
    /// values.
    /// </summary>
    public class CourseDataBundle
    {
        public CourseData CourseData { get; set; }
        public int Ftp { get; set; }
    }
}
