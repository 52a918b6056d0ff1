/*
 * Converts course interval records to and from one tab-separated line of type name, start, end,
 * name, test-interval flag and fake flag. Read ignores the type name and accepts lines that have
 * no sixth field.
 */
using System;
using System.Globalization;
using System.Linq;
using ElneTia.Interfaces;
using ElneTia.Interfaces.Attributes;
using ElneTia.Shared.Services.Domain;

namespace ElneTia.Client.Services.Persistors
{
    // ReSharper disable once UnusedMember.Global (instantiated via reflection)
    [Preserve(AllMembers = true)]
    public class CourseIntervalDataPersistor : IFilePersistor<ICourseIntervalData>
    {
        readonly string typeName = typeof(ICourseIntervalData).AssemblyQualifiedName;

        object IFilePersistor.Read(string data)
        {
            return Read(data);
        }

        /// <summary>
        /// Name must contain no tab, since Read splits on tabs and takes fields by position; the
        /// flags are written as True or False, which bool.Parse reads back.
        /// </summary>
        public string Write(ICourseIntervalData entity)
        {
            //"{Type}\t{Start}\t{End}\t{Name}\t{TestInterval}\t{IsFake}"
            return String.Format(
                                 CultureInfo.InvariantCulture,
                                 "{0}\t{1}\t{2}\t{3}\t{4}\t{5}{6}",
                                 typeName,
                                 entity.Start,
                                 entity.End,
                                 entity.Name,
                                 entity.TestInterval,
                                 entity.IsFake,
                                 Environment.NewLine
                                );
        }

        /// <summary>
        /// IsFake is false when only five fields exist; bool.Parse ignores surrounding white space,
        /// so the newline left after the last field does no harm.
        /// </summary>
        public ICourseIntervalData Read(string data)
        {
            //"{Type}\t{Start}\t{End}\t{Name}\t{TestInterval}\t{IsFake}"
            var dataElements = data.Split('\t').ToList();
            return new CourseIntervalData
                   {
                       Start = int.Parse(dataElements[1], CultureInfo.InvariantCulture),
                       End = int.Parse(dataElements[2], CultureInfo.InvariantCulture),
                       Name = dataElements[3],
                       TestInterval = bool.Parse(dataElements[4]),
                       IsFake = (dataElements.Count > 5) && bool.Parse(dataElements[5])
                   };
        }
    }
}
