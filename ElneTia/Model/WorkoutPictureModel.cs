namespace ElneTia.Model
{
    using System;

    /// <summary>
    /// a model for workout pictures
    /// </summary>
    public class WorkoutPictureModel
    {
        /// <summary>
        /// guid of the workout
        /// </summary>
        public string WorkoutGuid { get; set; }

        /// <summary>
        /// last update timestamp
        /// </summary>
        public DateTime LastUpdate { get; set; }

        /// <summary>
        /// location of the thumbnail
        /// </summary>
        public string ThumbnailLocation { get; set; }

        /// <summary>
        /// location of the picture
        /// </summary>
        public string PictureLocation { get; set; }

        /// <summary>
        /// large image content?
        /// </summary>
        public string LargeImage { get; set; }

        /// <summary>
        /// thumb image content?
        /// </summary>
        public string ThumbImage { get; set; }
    }
}
