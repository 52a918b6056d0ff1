using ElneTia.Devices.HAL.AndroidAnt.Pcc.Types;

namespace ElneTia.Devices.HAL.AndroidAnt.Pcc
{
    /*
        Interface for a client to receive the access result from the plugin.
    */
    public interface AntPluginPcc_IPluginAccessResultReceiver
    {
        /// <summary>
        /// The device handle, the access result and the current device state arrive together in one
        /// callback.
        /// </summary>
        void PccCallback_OnResultReceived(AntPluginPcc_JavaLangObject pccDevice, AntPluginPcc_RequestAccessResult result, AntPluginPcc_DeviceState pccDeviceState);
    }
}
