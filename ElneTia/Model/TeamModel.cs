namespace ElneTia.Model
{
    using System.Collections.Generic;

    /// <summary>
    /// the model for a team
    /// </summary>
    public class TeamModel
    {
        /// <summary>
        /// team id
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// team name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// team description
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// whether or not it's a private team
        /// </summary>
        public bool IsPrivate { get; set; }

        /// <summary>
        /// workouts
        /// </summary>
        public IEnumerable<UpdateModel> Workouts { get; set; }
    }
}
