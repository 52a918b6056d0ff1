/*
 * Pairs a sensor id with its power sensor type as a plain mutable record.
 */
using AntReferenceLibrary;

namespace ElneTia.Devices.Platform.ANT.Handlers
{
    public class BikePowerSensor
    {
        public string Id;
        public BikePowerSensorType SensorType;
    }
}
