namespace ElneTia.Model
{
    using System;

    /// <summary>
    /// The model for query to get dynamic content from the server.
    /// </summary>
    public class DynamicContentModel
    {
        /// <summary>
        /// The content Id
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// The content payload
        /// </summary>
        public string Content { get; set; }

        /// <summary>
        /// The last updated timestamp of this content
        /// </summary>
        public DateTime Updated { get; set; }
    }
}
