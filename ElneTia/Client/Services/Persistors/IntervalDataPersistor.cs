/*
 * Stores interval summary statistics as one tab-separated line of fourteen fields: the interface's
 * type name, then start, end, name, test flag, energy, averages, normalized power, stress score,
 * intensity factor and distance. Write formats every value with invariant culture and ends the
 * line with a newline. Read parses the fields by fixed position and skips the type name. There are
 * no optional trailing fields, so all fourteen must be present and valid.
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
    public class IntervalDataPersistor : IFilePersistor<IIntervalData>
    {
        readonly string typeName = typeof(IIntervalData).AssemblyQualifiedName;

        object IFilePersistor.Read(string data)
        {
            return Read(data);
        }

        /// <summary>
        /// Field order must match the indices in Read, so a new field has to be appended. Invariant
        /// culture keeps a period as the decimal separator, so Read sees 0.85 rather than 0,85 on
        /// other locales. Name must contain no tab.
        /// </summary>
        public string Write(IIntervalData entity)
        {
            // "{Type}\t{Start}\t{End}\t{Name}\t{TestInterval}\t{Kilojoules}\t{AverageCadence}\t{AverageHeartRate}\t{AveragePower}\t{AverageTargetPower}\t{NormalizedPower}\t{TrainingStressScore}\t{IntensityFactor}\t{Distance}"
            return String.Format(
                                 CultureInfo.InvariantCulture,
                                 "{0}\t{1}\t{2}\t{3}\t{4}\t{5}\t{6}\t{7}\t{8}\t{9}\t{10}\t{11}\t{12}\t{13}{14}",
                                 typeName,
                                 entity.Start,
                                 entity.End,
                                 entity.Name,
                                 entity.TestInterval,
                                 entity.Kilojoules,
                                 entity.AverageCadence,
                                 entity.AverageHeartRate,
                                 entity.AveragePower,
                                 entity.AverageTargetPower,
                                 entity.NormalizedPower,
                                 entity.TrainingStressScore,
                                 entity.IntensityFactor,
                                 entity.Distance,
                                 Environment.NewLine
                                );
        }

        /// <summary>
        /// A missing field throws IndexOutOfRangeException and a malformed number throws
        /// FormatException, with no defaults. Distance comes last, so the newline written by Write
        /// ends up in its field, which double.Parse accepts as trailing white space.
        /// </summary>
        public IIntervalData Read(string data)
        {
            // "{Type}\t{Start}\t{End}\t{Name}\t{TestInterval}\t{Kilojoules}\t{AverageCadence}\t{AverageHeartRate}\t{AveragePower}\t{AverageTargetPower}\t{NormalizedPower}\t{TrainingStressScore}\t{IntensityFactor}\t{Distance}"
            var dataElements = data.Split('\t');
            return new IntervalData
                   {
                       Start = int.Parse(dataElements[1], CultureInfo.InvariantCulture),
                       End = int.Parse(dataElements[2], CultureInfo.InvariantCulture),
                       Name = dataElements[3],
                       TestInterval = bool.Parse(dataElements[4]),
                       Kilojoules = double.Parse(dataElements[5], CultureInfo.InvariantCulture),
                       AverageCadence = int.Parse(dataElements[6], CultureInfo.InvariantCulture),
                       AverageHeartRate = int.Parse(dataElements[7], CultureInfo.InvariantCulture),
                       AveragePower = int.Parse(dataElements[8], CultureInfo.InvariantCulture),
                       AverageTargetPower = int.Parse(dataElements[9], CultureInfo.InvariantCulture),
                       NormalizedPower = int.Parse(dataElements[10], CultureInfo.InvariantCulture),
                       TrainingStressScore = double.Parse(dataElements[11], CultureInfo.InvariantCulture),
                       IntensityFactor = double.Parse(dataElements[12], CultureInfo.InvariantCulture),
                       Distance = double.Parse(dataElements[13], CultureInfo.InvariantCulture)
                   };
        }
    }
}
