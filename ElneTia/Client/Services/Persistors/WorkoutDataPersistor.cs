/*
 * Stores per-sample workout data as one tab-separated line of ten fields: type name, ticks,
 * cadence, heart rate, power, speed, target heart rate, target power, distance and start target
 * power. Optional readings go out through Coalesce, which writes the literal text null for missing
 * values. They come back through Parse, which turns that text into an empty nullable. The last
 * field is optional on read, so lines with nine fields still load.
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
    public class WorkoutDataPersistor : IFilePersistor<IWorkoutData>
    {
        readonly string typeName = typeof (IWorkoutData).AssemblyQualifiedName;

        object IFilePersistor.Read(string data)
        {
            return Read(data);
        }

        /// <summary>
        /// Target heart rate, distance and start target power skip Coalesce; a null start target
        /// power formats as an empty field, which Read turns back into null.
        /// </summary>
        public string Write(IWorkoutData entity)
        {
            //"{Type}\t{Ticks}\t{Cadence}\t{HeartRate}\t{Power}\t{Speed}\t{TargetHeartRate}\t{TargetPower}\t{Distance}\t{StartTargetPower}"
            return String.Format(
                                 CultureInfo.InvariantCulture,
                                 "{0}\t{1}\t{2}\t{3}\t{4}\t{5}\t{6}\t{7}\t{8}\t{9}{10}",
                                 typeName,
                                 entity.Ticks,
                                 Coalesce(entity.Cadence),
                                 Coalesce(entity.HeartRate),
                                 Coalesce(entity.Power),
                                 Coalesce(entity.Speed),
                                 entity.TargetHeartRate,
                                 Coalesce(entity.TargetPower),
                                 entity.Distance,
                                 entity.StartTargetPower,
                                 Environment.NewLine
                                );
        }

        /// <summary>
        /// Ticks, TargetHeartRate and Distance are required and parsed directly; a cadence field
        /// holding null becomes a null Cadence, while 95 becomes 95.
        /// </summary>
        public IWorkoutData Read(string data)
        {
            //"{Type}\t{Ticks}\t{Cadence}\t{HeartRate}\t{Power}\t{Speed}\t{TargetHeartRate}\t{TargetPower}\t{Distance}\t{StartTargetPower}"
            var dataElements = data.Split('\t');
            return new WorkoutData
                   {
                       Ticks = int.Parse(dataElements[1], CultureInfo.InvariantCulture),
                       Cadence = Parse(dataElements[2], int.Parse),
                       HeartRate = Parse(dataElements[3], int.Parse),
                       Power = Parse(dataElements[4], int.Parse),
                       Speed = Parse(dataElements[5], double.Parse),
                       TargetHeartRate = int.Parse(dataElements[6], CultureInfo.InvariantCulture),
                       TargetPower = Parse(dataElements[7], int.Parse),
                       Distance = double.Parse(dataElements[8], CultureInfo.InvariantCulture),
                       // StartTargetPower optional for backwards compatibility
                       StartTargetPower = dataElements.Length >= 10 && !string.IsNullOrWhiteSpace(dataElements[9])
                                              ? int.Parse(dataElements[9], CultureInfo.InvariantCulture)
                                              : default(int?)
                   };
        }

        /// <summary>
        /// Formats the value with invariant culture or returns the null marker, so a speed of 7.5
        /// is written as 7.5 and never as 7,5.
        /// </summary>
        static string Coalesce(object value)
        {
            return (null != value) ? String.Format(CultureInfo.InvariantCulture, "{0}", value) : "null";
        }

        /// <summary>
        /// Compares against the exact text null; the delegate receives invariant culture, so
        /// int.Parse and double.Parse bind to their string and IFormatProvider overloads.
        /// </summary>
        static TSource? Parse<TSource>(string value, Func<string, IFormatProvider, TSource> parse) where TSource : struct
        {
            return "null" != value ? parse(value, CultureInfo.InvariantCulture) : default(TSource?);
        }
    }
}
