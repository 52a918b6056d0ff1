/*
 * Converts course data points to and from a single tab-separated line: the interface's
 * assembly-qualified type name, seconds and FTP percent, ending with a newline. Read skips the
 * leading type name and parses the two integers with invariant culture.
 */
using System;
using System.Globalization;
using ElneTia.Interfaces;
using ElneTia.Interfaces.Attributes;
using ElneTia.Shared.Services.Domain;

namespace ElneTia.Client.Services.Persistors
{
    // ReSharper disable once UnusedMember.Global (instantiated via reflection)
    [Preserve(AllMembers = true)]
    public class CourseDataPersistor : IFilePersistor<ICourseData>
    {
        readonly string typeName = typeof (ICourseData).AssemblyQualifiedName;

        object IFilePersistor.Read(string data)
        {
            return Read(data);
        }

        public string Write(ICourseData entity)
        {
            //"{Type}\t{Seconds}\t{FtpPercent}"
            return String.Format(
                                 CultureInfo.InvariantCulture,
                                 "{0}\t{1}\t{2}{3}",
                                 typeName,
                                 entity.Seconds,
                                 entity.FtpPercent,
                                 Environment.NewLine
                                );
        }

        /// <summary>
        /// A trailing newline on the last field is tolerated because int.Parse accepts trailing
        /// white space; a line with fewer than three fields throws IndexOutOfRangeException.
        /// </summary>
        public ICourseData Read(string data)
        {
            //"{Type}\t{Seconds}\t{FtpPercent}"
            var dataElements = data.Split('\t');
            return new CourseData
                   {
                       Seconds = int.Parse(dataElements[1], CultureInfo.InvariantCulture),
                       FtpPercent = int.Parse(dataElements[2], CultureInfo.InvariantCulture)
                   };
        }
    }
}
