namespace ElneTia.Model
{
    using System;

    /// <summary>
    /// sent up by privileged users so they can update content
    /// </summary>
    public class UpdateModel
    {
        /// <summary>
        /// workout file id
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// guid of the workout file
        /// </summary>
        public Guid Guid { get; set; }

        /// <summary>
        /// when the update happened
        /// </summary>
        public DateTime Updated { get; set; }
    }
}
