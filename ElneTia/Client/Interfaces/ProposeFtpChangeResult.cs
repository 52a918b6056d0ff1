namespace ElneTia.Client.Interfaces
{
    /// <summary>
    /// The rider's answer to a proposed FTP change.
    /// </summary>
    public enum ProposeFtpChangeResult
    {
        /// <summary>
        /// Keep the current FTP.
        /// </summary>
        IgnoreFtp = 0,
        /// <summary>
        /// Use the proposed FTP.
        /// </summary>
        AcceptFtp = 1,
        /// <summary>
        /// Throw away the ride.
        /// </summary>
        DiscardWorkout = 2
    }
}
