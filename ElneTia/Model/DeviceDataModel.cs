namespace ElneTia.Model
{
    /// <summary>
    /// The payload sent up to the server
    /// </summary>
    public class DeviceDataModel
    {
        /// <summary>
        /// The gzipped payload of all data
        /// </summary>
        public byte[] Content { get; set; }

        /// <summary>
        /// The name of this package of data
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The member id who owns this data 
        /// </summary>
        public string MemberId { get; set; }

        /// <summary>
        /// The workout id that this data is associated with
        /// </summary>
        public string WorkoutRecordGuid { get; set; }
    }
}
