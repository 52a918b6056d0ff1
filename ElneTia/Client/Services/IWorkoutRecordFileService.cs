/*
 * Joins workout record file reading and recorder creation with interval processing and per-ride
 * image retrieval and download.
 */
using System;
using System.Threading.Tasks;
using ElneTia.Client.Domain;
using ElneTia.Client.Interfaces;
using ElneTia.Shared.Services.Services;

namespace ElneTia.Client.Services
{
    public interface IWorkoutRecordFileService : IWorkoutRecordFileReader, IWorkoutRecorderFactory
    {
        IWorkoutRecordData ProcessIntervals(WorkoutRecord workoutRecord);

        /// <summary>
        /// Image paths come back through an observable rather than a single awaited result.
        /// </summary>
        IObservable<WorkoutRecordFileService.ImagePath> GetImageForRideAsync(WorkoutRecord workoutRecord, ImageSize size);

        Task<bool> DownloadOutsideRideImageAsync(WorkoutRecord workoutRecord, ImageSize size);
    }
}
