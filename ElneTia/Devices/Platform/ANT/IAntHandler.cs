namespace ElneTia.Devices.Platform.ANT
{
    /// <summary>
    /// Defines a class that can handle an incoming ant response. 
    /// </summary>
    public interface IAntHandler
    {
        bool CanHandle(Platform.ANT.AntResponse response);

        /// <summary>
        /// Call this only after CanHandle has returned true for the same response.
        /// </summary>
        void Handle(Platform.ANT.AntResponse response, MasterAntHandler masterAntHandler);
    }
}
