namespace ElneTia.Model
{
    using System;

    /// <summary>
    /// The workout favorite model.
    /// </summary>
    public class WorkoutFavoriteModel
    {
        /// <summary>
        /// Workout favorite id
        /// </summary>
        public int WorkoutFavoriteId { get; set; }

        /// <summary>
        /// Current favorite state
        /// </summary>
        public bool IsFavorite { get; set; }

        /// <summary>
        /// Last updated datetime
        /// </summary>
        public DateTime LastUpdate { get; set; }

        /// <summary>
        /// Member id
        /// </summary>
        public int MemberId { get; set; }

        /// <summary>
        /// Workout file (aka workout) id
        /// </summary>
        public int WorkoutId { get; set; }
    }
}
