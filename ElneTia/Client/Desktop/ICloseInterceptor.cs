namespace ElneTia.Client.Desktop {
    /// <summary>
    /// Asked before a close goes ahead; returning true cancels the close.
    /// </summary>
    public interface ICloseInterceptor {
        /// <summary>
        /// Intercept attempt to close
        /// </summary>
        /// <returns>True to prevent closing</returns>
        bool Intercept();
    }
}
