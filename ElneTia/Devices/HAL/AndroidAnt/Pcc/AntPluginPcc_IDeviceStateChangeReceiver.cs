using ElneTia.Devices.HAL.AndroidAnt.Pcc.Types;

namespace ElneTia.Devices.HAL.AndroidAnt.Pcc
{
    /*
        Interface that will be called when the device changes state. 
        The implementing class can use a switch statement of the provided DeviceState to determine the new state.
    */
    public interface AntPluginPcc_IDeviceStateChangeReceiver
    {
        /// <summary>
        /// Receives only the new state, so compare it against a stored value if the previous state
        /// matters.
        /// </summary>
        void PccCallback_OnDeviceStateChange(AntPluginPcc_DeviceState newDeviceState);
    }
}
