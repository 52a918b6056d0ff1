/*
 * Wraps a device connection state as an enum plus an optional original object. When the original
 * object is present, its string form wins in ToString.
 */
namespace ElneTia.Devices.HAL.AndroidAnt.Pcc.Types
{
    public class AntPluginPcc_DeviceState
    {
        /**
         * Indicates the connection state of the Pcc.
         */
        public readonly AntPluginPcc_DeviceState_Enum State;

        /// <summary>
        /// Read only by ToString, and may be null.
        /// </summary>
        private readonly object _original;

        public AntPluginPcc_DeviceState(AntPluginPcc_DeviceState_Enum state, object original = null)
        {
            State     = state;
            _original = original;
        }

        public override string ToString()
        {
            // Falls back to the enum name when no original object was supplied.
            return (_original ?? State).ToString();
        }

        public enum AntPluginPcc_DeviceState_Enum
        {
            Closed           = 0,
            Dead             = 1,
            ProcessingRequest = 2,
            Searching         = 3,
            Tracking          = 4,
            Unrecognized      = 5,
        }
    }
}
