namespace ElneTia.Client.Interfaces
{
    /// <summary>
    /// Implementations receive the ride service once, during initialization.
    /// </summary>
    public interface IRideServiceListener
    {
        /// <summary>
        /// Initializes the specified ride service.
        /// </summary>
        /// <param name="rideService">The ride service.</param>
        void Initialize(IRideService rideService);
    }
}
