/*
 * Socket command that sets the trainer mode of the ITrainerDevice with DeviceId. The mode arrives
 * typed as the shared ITrainerMode and must also implement the device-side ITrainerMode.
 */
using System;
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Devices.Client.Interfaces.Devices;

namespace ElneTia.Embedded.WebSocketDevice.Commands.DeviceService
{
    public class SetDeviceTrainerMode : ISocketCommand
    {
        private readonly IUserFacingDeviceDiscovery _deviceDiscoveryTracking;

        public SetDeviceTrainerMode(IUserFacingDeviceDiscovery deviceDiscoveryTracking)
        {
            _deviceDiscoveryTracking = deviceDiscoveryTracking;
        }

        public string DeviceId { get; set; }

        public ElneTia.Shared.Services.Interfaces.ITrainerMode TrainerMode { get; set; }

        public void Execute(WebSocketSession session)
        {
            ITrainerDevice device = _deviceDiscoveryTracking.GetDeviceOfType<ITrainerDevice>(DeviceId, GetType().Name);
            // When no trainer device matches, the command returns before the mode is checked, so a
            // mode of the wrong type goes unnoticed.
            if (device != null)
            {
                // The pattern match both checks and casts. A mode object that does not implement
                // the device-side interface throws here, and SetTrainerMode is never called.
                if(!(TrainerMode is Devices.Client.Interfaces.Devices.ITrainerMode trainerMode))
                {
                    throw new Exception("This shouldn't happen.  For our typescript generation we used a ITrainerMode that is implemented by the more widely used ITrainerMode.");
                }
                device.SetTrainerMode(trainerMode);
            }
        }
    }
}
