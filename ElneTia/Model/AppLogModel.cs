namespace ElneTia.Model
{
    /// <summary>
    /// the content that gets sent to the services upon an upload of app logs
    /// 
    /// matches the api ApplicationLogDetailModel
    /// </summary>
    public class AppLogModel
    {
        /// <summary>
        /// the file contents
        /// </summary>
        public byte[] Content { get; set; }

        /// <summary>
        /// The name of the app log
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// An owner identifier - for namespacing purposes
        /// </summary>
        public string Partition { get; set; }

        /// <summary>
        /// The type of the content this is - e.g. what type of device is this content being sent up from
        /// </summary>
        public string Type { get; set; }
    }
}
