/*
 * Carries one decoded trainer data page (page 25). FecPageHandler creates a fresh instance per
 * page from the bit fields it extracts and keeps only the latest one. Every value is stored as
 * passed, with public setters. ToString lists all eleven properties for logging.
 */
namespace ElneTia.Devices.Platform.ANT.Pages
{
    public class FecTrainerData
    {

        public FecTrainerData(
            int eventCount,
            int cadence,
            int accumulatedPower,
            int instantaneousPower,
            bool bikePowerCalibrationRequired,
            bool resistanceCalibrationRequired,
            bool userConfigurationRequired,
            bool speedIsTooLow,
            bool speedIsTooHigh,
            FecPageHandler.FeState feState,
            bool lapToggle)
        {
            EventCount = eventCount;
            Cadence = cadence;
            AccumulatedPower = accumulatedPower;
            InstantaneousPower = instantaneousPower;
            BikePowerCalibrationRequired = bikePowerCalibrationRequired;
            ResistanceCalibrationRequired = resistanceCalibrationRequired;
            UserConfigurationRequired = userConfigurationRequired;
            SpeedIsTooLow = speedIsTooLow;
            SpeedIsTooHigh = speedIsTooHigh;
            FeState = feState;
            LapToggle = lapToggle;
        }

        /// <summary>
        /// Single payload byte, 0 to 255.
        /// </summary>
        public int EventCount { get; set; }
        /// <summary>
        /// Raw cadence byte; 255 is kept here, while the value sent to the device turns it into
        /// null.
        /// </summary>
        public int Cadence { get; set; }
        /// <summary>
        /// Built from two little-endian payload bytes, so 0 to 65535.
        /// </summary>
        public int AccumulatedPower { get; set; }
        /// <summary>
        /// 12-bit field, 0 to 4095, and the same value the handler passes to the device as power.
        /// </summary>
        public int InstantaneousPower { get; set; }
        public bool BikePowerCalibrationRequired { get; set; }
        public bool ResistanceCalibrationRequired { get; set; }
        /// <summary>
        /// When true, the handler also calls UpdateUserConfiguration on the device for that page.
        /// </summary>
        public bool UserConfigurationRequired { get; set; }
        public bool SpeedIsTooLow { get; set; }
        public bool SpeedIsTooHigh { get; set; }
        public FecPageHandler.FeState FeState { get; set; }
        public bool LapToggle { get; set; }

        public override string ToString()
        {
            return
                $"EventCount: {EventCount}, Cadence: {Cadence}, AccumulatedPower: {AccumulatedPower}, InstantaneousPower: {InstantaneousPower}, BikePowerCalibrationRequired: {BikePowerCalibrationRequired}, ResistanceCalibrationRequired: {ResistanceCalibrationRequired}, UserConfigurationRequired: {UserConfigurationRequired}, SpeedIsTooLow: {SpeedIsTooLow}, SpeedIsTooHigh: {SpeedIsTooHigh}, FeState: {FeState}, LapToggle: {LapToggle}";
        }
    }
}
