namespace ElneTia.Client.Interfaces
{
    /// <summary>
    /// The source the device is powered from.
    /// </summary>
    public enum PowerSource
    {
        /// <summary>
        /// Values are numbered explicitly so stored or sent numbers keep their meaning.
        /// </summary>
        Battery = 0,
        Ac = 1,
        Usb = 2,
        Wireless = 3,
        Other = 4,
        NotPresent = 5
    }
}
