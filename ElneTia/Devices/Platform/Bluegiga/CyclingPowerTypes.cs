/*
 * Groups three enums of numeric codes for trainer calibration status, trainer mode and trainer
 * status, with no behavior of their own.
 */
namespace ElneTia.Devices.Platform.Bluegiga
{
    public class CyclingPowerTypes
    {
        /// <summary>
        /// Each error value is a distinct power of two from 1 to 64, and Success is 0.
        /// </summary>
        public enum CalStatus
        {
            Success = 0,
            AdcReadError = 1,
            TempReadError = 2,
            DpotReadError = 4,
            DpotSetError = 8,
            WriteError = 16,
            PositionError = 32,
            AccelReadError = 64,
        }

        public enum TrainerMode
        {
            None = 0,
            Standard = 1,
            Erg = 2,
            Sim = 3,
            Resistance = 4,
        }
        /// <summary>
        /// Values run from 0 to 7, with 3 not used.
        /// </summary>
        public enum TrainerStatus
        {
            Success = 0,
            UnspecifiedError = 1,
            WrongMode = 2,
            RangeError = 4,
            WrongState = 5,
            InvalidParam = 6,
            AntConfigError = 7,
        }
   }
}
