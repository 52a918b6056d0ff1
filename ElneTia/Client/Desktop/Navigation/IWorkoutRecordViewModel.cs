/*
 * Read-only contract for showing one workout record, where raw nullable measurements sit beside
 * preformatted string versions, and flags such as HasNotes, HasPrescribedValues and
 * HasInstructions tell a view which parts have content.
 */
using System;
using System.Collections.Generic;

namespace ElneTia.Client.Desktop.Navigation
{
    public partial interface IWorkoutRecordViewModel
    {
        DateTime DateTime { get; }
        string Name { get; }
        bool HasNotes { get; }
        bool HasPrescribedValues { get; }
        string Notes { get; }
        bool HasInstructions { get; }
        bool IsOutside { get; }
        TimeSpan? Duration { get; }
        double? Distance { get; }
        string DistanceFormatted { get; }
        int? NormalizedPower { get; }
        List<string> Teams { get; }
        double? AverageSpeed { get; }
        string AverageSpeedFormatted { get; }
        /// <summary>
        /// Tss, IntensityFactor and Kj each pair with a Prescribed counterpart of the same type, so
        /// actual and planned figures can sit side by side.
        /// </summary>
        double? Tss { get; }
        double? PrescribedTss { get; }

        string VideoPublisherName { get; }

        double? IntensityFactor { get; }
        double? PrescribedIntensityFactor { get; }

        string IntensityFactorFormatted { get; }
        string PrescribedIntensityFactorFormatted { get; }
        double? Kj { get; }
        double? PrescribedKj { get; }
        int Ftp { get; }
    }
}
