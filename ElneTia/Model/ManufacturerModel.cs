namespace ElneTia.Model
{
    using System;

    /// <summary>
    /// a manufacturer
    /// </summary>
    public class ManufacturerModel
    {
        /// <summary>
        /// The manufacturer id
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// The name of the Manufacturer
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// When the manufacturer was updated on the server
        /// </summary>
        public DateTime Updated { get; set; }
    }
}
