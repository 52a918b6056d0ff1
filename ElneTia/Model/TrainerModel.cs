namespace ElneTia.Model
{
    using System;

    /// <summary>
    /// the model that comes down from the server
    /// </summary>
    /// <remarks>
    /// the keeps the value0-3 attributes updated if you want to use them, (another option)
    /// </remarks>
    public class TrainerModel
    {
        /// <summary>
        /// the server's id
        /// </summary>
        public int TrainerId { get; set; }

        /// <summary>
        /// a description string
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// first slope
        /// </summary>
        public double Value0 { get; set; }

        /// <summary>
        /// second slope
        /// </summary>
        public double Value1 { get; set; }

        /// <summary>
        /// third slope
        /// </summary>
        public double Value2 { get; set; }

        /// <summary>
        /// final slope
        /// </summary>
        public double Value3 { get; set; }

        /// <summary>
        /// the type of the trainer - e.g. mag or elec, etc
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// last update timestamp
        /// </summary>
        public DateTime LastUpdate { get; set; }
        
        /// <summary>
        /// the sort order
        /// </summary>
        public int SortOrder { get; set; }
        
        /// <summary>
        /// if it's no longer produced or not, doesn't really mean it can't be bought, or available second hand, just means it's no longer produced
        /// </summary>
        public bool IsObsolete { get; set; }

        /// <summary>
        /// the name of the trainer
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Should this trainer be film on the marketing site?
        /// </summary>
        public bool IsObsoleteWebsite { get; set; }
        
        /// <summary>
        /// what type of trailer this is - numerical
        /// </summary>
        public int TrainerType { get; set; }

        /// <summary>
        /// another sort order since they don't agree and one
        /// doesn't really exist but is sent down anyway
        /// </summary>
        public float SortOrder2 { get; set; }

        /// <summary>
        /// a parent if there is one
        /// </summary>
        public int? ParentId { get; set; }
    }
}
