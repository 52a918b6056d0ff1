/*
 * Holds one decoded FE-C general data page (page 16) as FecPageHandler builds it; the handler
 * replaces it with a new instance on every such page. Values are stored exactly as passed, with no
 * scaling: speed stays in the raw 16-bit unit, which the handler separately turns into km/h.
 * FeState can only be set by the constructor, while the other properties have public setters.
 * ToString reports only equipment type, elapsed time, distance, speed and state.
 */
namespace ElneTia.Devices.Platform.ANT.Pages
{
    internal class FecGeneralData
    {

        private readonly bool _traveledEnabled;

        public byte EquipmentType { get; set; }
        /// <summary>
        /// Raw payload byte, range 0 to 255, unscaled.
        /// </summary>
        public byte ElapsedTime { get; set; }
        public byte DistanceTraveled { get; set; }
        /// <summary>
        /// Raw little-endian value from two payload bytes; the handler treats it as thousandths of
        /// a meter per second.
        /// </summary>
        public short InstantaneousSpeed { get; set; }
        public bool LapToggle { get; set; }
        public byte HeartRate { get; set; }
        public FecPageHandler.HeartRateDataSource HeartRateDataSource { get; set; }
        public bool DistanceTraveledEnabled { get; set; }
        public FecPageHandler.FeState FeState { get; private set; }

        public FecGeneralData(
            byte equipmentType,
            byte elapsedTime,
            byte distanceTraveled,
            short instantaneousSpeed,
            FecPageHandler.FeState feState,
            bool lapToggle,
            byte heartRate,
            FecPageHandler.HeartRateDataSource heartRateDataSource,
            bool traveledEnabled,
            bool distanceTraveledEnabled)
        {
            _traveledEnabled = traveledEnabled;
            EquipmentType = equipmentType;
            ElapsedTime = elapsedTime;
            DistanceTraveled = distanceTraveled;
            InstantaneousSpeed = instantaneousSpeed;
            LapToggle = lapToggle;
            HeartRate = heartRate;
            HeartRateDataSource = heartRateDataSource;
            DistanceTraveledEnabled = distanceTraveledEnabled;
            FeState = feState;
        }

        public override string ToString()
        {
            return
                $"EquipmentType: {EquipmentType}, ElapsedTime: {ElapsedTime}, DistanceTraveled: {DistanceTraveled}, InstantaneousSpeed: {InstantaneousSpeed}, FeState: {FeState}";
        }
    }
}
