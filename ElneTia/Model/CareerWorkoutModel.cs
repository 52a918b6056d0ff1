namespace ElneTia.Model
{
    using System;
    using System.Collections.Generic;

    using Newtonsoft.Json;

    using ElneTia.Interfaces.Enum;
    using ElneTia.Model.JsonConverters;

    /// <summary>
    /// model of an individual workout
    /// </summary>
    [Obsolete("Use V3.WorkoutRecordModel instead; still used server-side")]
    public class CareerWorkoutModel
    {
        /// <summary>
        /// default constructor
        /// </summary>
        public CareerWorkoutModel()
        {
        }

        /// <summary>
        /// WorkoutRecordId
        /// </summary>
        public int WorkoutRecordId { get; set; }

        /// <summary>
        /// MemberId
        /// </summary>
        public int MemberId { get; set; }

        /// <summary>
        /// WorkoutSummaryId
        /// </summary>
        public int WorkoutSummaryId { get; set; }

        /// <summary>
        /// WorkoutGuid
        /// </summary>
        public string WorkoutGuid { get; set; }

        /// <summary>
        /// WorkoutFileId
        /// </summary>
        public int WorkoutFileId { get; set; }

        /// <summary>
        /// TotalMinutes
        /// </summary>
        public double TotalMinutes { get; set; }

        /// <summary>
        /// TotalKM
        /// </summary>
        public double TotalKM { get; set; }

        /// <summary>
        /// AvgWatts
        /// </summary>
        public double AvgWatts { get; set; }

        /// <summary>
        /// KJ
        /// </summary>
        public double Kj { get; set; }

        /// <summary>
        /// NormalizedPower
        /// </summary>
        public double NormalizedPower { get; set; }

        /// <summary>
        /// TSS
        /// </summary>
        public double TSS { get; set; }

        /// <summary>
        /// IntensityFactor
        /// </summary>
        public double IntensityFactor { get; set; }

        /// <summary>
        /// WorkoutNotes
        /// </summary>
        public string WorkoutNotes { get; set; }

        /// <summary>
        /// WorkoutDate
        /// </summary>
        public DateTime WorkoutDate { get; set; }

        /// <summary>
        /// MaxWatts
        /// </summary>
        public int MaxWatts { get; set; }

        /// <summary>
        /// IsFavorite
        /// </summary>
        public bool IsFavorite { get; set; }

        /// <summary>
        /// Version of the FTP that was used for this workout
        /// </summary>
        [JsonConverter(typeof(IntToShortConverter))]
        public short FTP { get; set; }

        /// <summary>
        /// FTP value stored in the workout
        /// </summary>
        public short? OriginalFtp { get; set; }

        /// <summary>
        /// WorkoutType
        /// </summary>
        public int WorkoutType { get; set; }

        /// <summary>
        /// TotalTicks
        /// </summary>
        public int TotalTicks { get; set; }

        /// <summary>
        /// UploadDate
        /// </summary>
        public DateTime UploadDate { get; set; }

        /// <summary>
        /// WorkoutName
        /// </summary>
        public string WorkoutName { get; set; }

        /// <summary>
        /// PictureModel
        /// </summary>
        public WorkoutPictureModel PictureModel { get; set; }

        /// <summary>
        /// JsonWorkoutData
        /// </summary>
        public string JsonWorkoutData { get; set; }

        /// <summary>
        /// WorkoutURL
        /// </summary>
        public string WorkoutURL { get; set; }

        /// <summary>
        /// LastUpdate
        /// </summary>
        public DateTime LastUpdate { get; set; }

        /// <summary>
        /// IntervalList
        /// </summary>
        public IList<IntervalModel> IntervalList { get; set; }

        /// <summary>
        /// Package
        /// </summary>
        public JsonPackageModel Package { get; set; }

        /// <summary>
        /// StoragePackage
        /// </summary>
        public JsonStoragePackageModel StoragePackage { get; set; }

        /// <summary>
        /// The power source of this workout stored as a serialized JSON object.
        /// </summary>
        public string PowerSourceString { get; set; }

        /// <summary>
        /// The list of all devices connected during this workout
        /// </summary>
        public IList<DeviceModel> DeviceList { get; set; }

        /// <summary>
        /// version for ant console
        /// </summary>
        public string ANTConsoleXVersion { get; set; }

        /// <summary>
        /// the usb product id used
        /// </summary>
        public string ANTUSBPID { get; set; }

        /// <summary>
        /// the usb vendor id used
        /// </summary>
        public string ANTUSBVID { get; set; }

        /// <summary>
        /// the number of channels open
        /// </summary>
        public int ANTNumChannels { get; set; }

        /// <summary>
        /// the version of the app used
        /// </summary>
        public string AppVersion { get; set; }

        /// <summary>
        /// the os of the user
        /// </summary>
        public string OS { get; set; }

        /// <summary>
        /// whether or not this ride was an outside ride
        /// </summary>
        public bool IsOutside { get; set; }

        /// <summary>
        /// Indicates the lowest client version which supports this workout.
        /// </summary>
        public ClientSupportLevel ClientSupportLevel { get; set; }

    }
}
