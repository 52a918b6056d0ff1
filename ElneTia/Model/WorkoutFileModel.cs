namespace ElneTia.Model
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// The workout file model.
    /// </summary>
    [Obsolete("Use V2.WorkoutModel instead.")]
    public class WorkoutFileModel
    {
        /// <summary>
        /// Workout file id
        /// </summary>
        public int WorkoutFileId { get; set; }

        /// <summary>
        /// Previous workout file id
        /// </summary>
        public double? PreviousWorkoutFileId { get; set; }

        /// <summary>
        /// Member id
        /// </summary>
        public int MemberId { get; set; }

        /// <summary>
        /// Workout name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// File URL for the XML
        /// </summary>
        public string FileURL { get; set; }

        /// <summary>
        /// FileContents, the XML workout file.
        /// </summary>
        public string FileContents { get; set; }

        /// <summary>
        /// Large image URL location.
        /// </summary>
        public string LargeImageURL { get; set; }

        /// <summary>
        /// Large image content.
        /// </summary>
        public string LargeImageContents { get; set; }

        /// <summary>
        /// Thumbnail image URL
        /// </summary>
        public string ThumbnailURL { get; set; }

        /// <summary>
        /// The thumbnail image contents.
        /// </summary>
        public string ThumbnailContents { get; set; }

        /// <summary>
        /// Workout description.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Workout duration.
        /// </summary>
        public double Duration { get; set; }

        /// <summary>
        /// The TSS for the workout.
        /// </summary>
        public double TSS { get; set; }

        /// <summary>
        /// The intensity factor for the workout.
        /// </summary>
        public double IntensityFactor { get; set; }

        /// <summary>
        /// The zones for this workout.
        /// </summary>
        public IList<string> Zones { get; set; }

        /// <summary>
        /// The created date for the workout.
        /// </summary>
        public DateTime CreatedDate { get; set; }

        /// <summary>
        /// The last updated timestamp for the workout.
        /// </summary>
        public DateTime LastUpdate { get; set; }

        /// <summary>
        /// The workout favorite state.
        /// </summary>
        public bool IsFavorite { get; set; }

        /// <summary>
        /// The workout sort order.
        /// </summary>
        public int SortOrder { get; set; }

        /// <summary>
        /// The workout goal string
        /// </summary>
        public string Goals { get; set; }

        /// <summary>
        /// The workout is active state.
        /// </summary>
        public bool IsActive { get; set; }

        /// <summary>
        /// True if the workout has text instructions
        /// </summary>
        public bool HasText { get; set; }

        /// <summary>
        /// True if the workout has a video associated with it
        /// </summary>
        public bool HasVideo { get; set; }

        /// <summary>
        /// Video instruction URL
        /// </summary>
        public string VideoInstructionLink { get; set; }

        /// <summary>
        /// Video preview URL
        /// </summary>
        public string VideoPreviewLink { get; set; }

        /// <summary>
        /// Video publisher id
        /// </summary>
        public int VideoPublisherId { get; set; }

        /// <summary>
        /// Value for the different types of workouts - no zones result?
        /// </summary>
        public int WorkoutType { get; set; }

        /// <summary>
        /// Group id for the plan
        /// </summary>
        public int GroupId { get; set; }

        /// <summary>
        /// Workout details for the data of the workout
        /// </summary>
        public object WorkoutDetails { get; set; }

        /// <summary>
        /// FTP multiplier for ERG
        /// </summary>
        public double? FTPMultiplier { get; set; }

        /// <summary>
        /// FTP high threshold for VariableTargetPower
        /// </summary>
        public double? FTPHighThreshold { get; set; }

        /// <summary>
        /// FTP low threshold for VariableTargetPower
        /// </summary>
        public double? FTPLowThreshold { get; set; }

        /// <summary>
        /// average ftp load for the workout based on percentage
        /// </summary>
        public float AverageFtpPercent { get; set; }
    }
}
