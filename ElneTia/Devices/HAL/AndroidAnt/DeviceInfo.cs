/*
 * Plain settable record of a device's id, device type and device number.
 */
namespace ElneTia.Devices.HAL.AndroidAnt
{
    public class DeviceInfo
    {
        public int Id { get; set; }
        public int DeviceType { get; set; }
        public int DeviceNumber { get; set; }
    }
}
