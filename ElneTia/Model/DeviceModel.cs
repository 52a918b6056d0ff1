namespace ElneTia.Model
{
    /// <summary>
    /// a model for the device summary - stats gathered about a device while riding
    /// 
    /// different attributes of this model are filled in depending on the device type
    /// </summary>
    public class DeviceModel
    {
        /// <summary>
        /// the type of the device - came from the device page in ant
        /// </summary>
        public int DeviceType { get; set; }

        /// <summary>
        /// id of the device of the device
        /// </summary>
        public int DeviceId { get; set; }

        /// <summary>
        /// the manufacturer of the device
        /// </summary>
        public int ManufacturerId { get; set; }

        /// <summary>
        /// the device serial number
        /// </summary>
        public double Serial { get; set; }

        /// <summary>
        /// the battery life message or whatever
        /// </summary>
        public string Battery { get; set; }

        /// <summary>
        /// the model number - refers to specific model of the device
        /// </summary>
        public int ModelNumber { get; set; }

        /// <summary>
        /// the hardware version of the device
        /// </summary>
        public int HardwareVersion { get; set; }

        /// <summary>
        /// the software version of the device
        /// </summary>
        public int SoftwareVersion { get; set; }

        /// <summary>
        /// the page type of the ant device
        /// </summary>
        public int PageType { get; set; }

        /// <summary>
        /// the workout summary id - local only
        /// </summary>
        public int WorkoutSummaryId { get; set; }
    }
}
