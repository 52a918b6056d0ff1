namespace ElneTia.Devices.Client.Interfaces.Devices
{
    /// <summary>
    /// A fitness machine (FTMS) trainer calibrated by a spindown.
    /// </summary>
    public interface IFtmsCalibratable : ISpindownCalibratable
    {
    }
}
