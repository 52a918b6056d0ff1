/*
 * Stores interval extensions as one tab-separated line of type name, start, duration, applied flag
 * and undo flag. Read skips the type name, requires the first three values, and treats a missing
 * or blank fifth field as Undo false.
 */
using System;
using System.Globalization;
using System.Linq;
using ElneTia.Client.Domain;
using ElneTia.Interfaces;
using ElneTia.Interfaces.Attributes;

namespace ElneTia.Client.Services.Persistors
{
    // ReSharper disable once UnusedMember.Global (instantiated via reflection)
    [Preserve(AllMembers = true)]
    public class ExtendIntervalPersistor : IFilePersistor<IExtendInterval>
    {
        readonly string typeName = typeof(IExtendInterval).AssemblyQualifiedName;

        object IFilePersistor.Read(string data)
        {
            return Read(data);
        }

        /// <summary>
        /// Booleans are written as True or False, which bool.Parse in Read accepts regardless of
        /// case.
        /// </summary>
        public string Write(IExtendInterval entity)
        {
            //"{Type}\t{Start}\t{Duration}\t{Applied}\t{Undo}"
            return String.Format(
                                 CultureInfo.InvariantCulture,
                                 "{0}\t{1}\t{2}\t{3}\t{4}{5}",
                                 typeName,
                                 entity.Start,
                                 entity.Duration,
                                 entity.Applied,
                                 entity.Undo,
                                 Environment.NewLine
                                );
        }

        /// <summary>
        /// Applied must parse as a boolean; Undo is parsed only when present and not blank, so a
        /// line that ends after Applied reads back with Undo false.
        /// </summary>
        public IExtendInterval Read(string data)
        {
            //"{Type}\t{Start}\t{Duration}\t{Applied}\t{Undo}"
            var dataElements = data.Split('\t').ToList();
            return new ExtendInterval
                   {
                       Start = int.Parse(dataElements[1], CultureInfo.InvariantCulture),
                       Duration = int.Parse(dataElements[2], CultureInfo.InvariantCulture),
                       Applied = bool.Parse(dataElements[3]),
                       Undo = (dataElements.Count >= 5 && !string.IsNullOrWhiteSpace(dataElements[4]) && bool.Parse(dataElements[4]))
                   };
        }
    }
}
