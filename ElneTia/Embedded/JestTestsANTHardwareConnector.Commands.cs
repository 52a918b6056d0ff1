/*
 * Handles the test runner's disconnect, trainer-mode and wheel-circumference commands for fake ANT
 * devices. Each handler looks the device up in _devices by the payload's id, checks that it has
 * the needed interface, applies the change and then answers the rpc with true. A missing device or
 * interface is reported through ThrowException and gets no response.
 */
using System;
using ElneTia.Devices.Client.Interfaces.Devices;
using ElneTia.Devices.Client.TrainerModes;
using ElneTia.Shared.Services.Interfaces.Enums;

namespace ElneTia.Embedded
{
    /// <summary>
    /// The test-runner commands that act on a paired fake ANT device, as their Bluetooth namesakes do.
    /// </summary>
    public partial class JestTestsANTHardwareConnector
    {
        private void OnDisconnectDeviceCommand(DisconnectFakeDeviceCommandPayload payload)
        {
            // As for Bluetooth, an unknown device gets no rpc-response, only a log line.
            if (_devices.TryGetValue(payload.device.advertisingData.id, out var antDevice))
            {
                // Disconnect runs before the response, so the runner is answered only after that
                // call returns.
                antDevice.Disconnect();
                RespondToRpc(payload.messageId, true);
            }
            else
            {
                Console.WriteLine("not found");
            }
        }

        private void OnSetTrainerModeCommand(SetTrainerModeCommandPayload payload)
        {
            if (!_devices.TryGetValue(payload.deviceId, out var antDevice))
            {
                ThrowException(new Exception("Couldn't set trainer mode. Device with ID not found: " + payload.deviceId));
                return;
            }
            // Only ITrainerDevice exposes the three mode setters used below.
            if (!(antDevice is ITrainerDevice trainerDevice))
            {
                ThrowException(new Exception($"Couldn't set trainer mode. Device with ID is not a trainer: {payload.deviceId} {antDevice.GetType()}"));
                return;
            }

            // The mode strings are matched exactly and case-sensitively, and each case builds its
            // mode object and hands it to the trainer.
            switch (payload.mode)
            {
                case "erg":
                    // The bounds are those of the (ushort) cast below, where 70000 would wrap to
                    // 4464.
                    if (payload.watts < 0 || payload.watts > ushort.MaxValue)
                    {
                        ThrowException(new ArgumentException("watts is outside the range of ushort: " + payload.watts));
                    }
                    trainerDevice.SetErgMode(new ErgMode((ushort)payload.watts));
                    break;
                case "resistance":
                    if (payload.scale < 0 || payload.scale > 1)
                    {
                        ThrowException(new ArgumentException("scale is outside the range [0, 1]: " + payload.scale));
                    }
                    trainerDevice.SetResistanceMode(new ResistanceMode(payload.scale));
                    break;
                case "standard":
                    if ((int)payload.standardLevel < 0 || (int)payload.standardLevel > 9)
                    {
                        ThrowException(new ArgumentException("standardLevel is outside the range of the StandardLevel enum: " + payload.standardLevel));
                    }
                    trainerDevice.SetStandardMode(new StandardMode((StandardLevel)payload.standardLevel));
                    break;
                // An unknown mode returns here, so the rpc gets no response.
                default:
                    ThrowException(new NotImplementedException("Set mode is not implemented: " + payload.mode));
                    return;
            }
            // Reached after one of the three known modes has been applied.
            RespondToRpc(payload.messageId, true);
        }

        private void OnSetWheelCircumferenceCommand(SetWheelCircumferenceCommandPayload payload)
        {
            // This is the same lookup as in OnSetTrainerModeCommand, keyed by deviceId rather than
            // the advertising id used for disconnect.
            if (!_devices.TryGetValue(payload.deviceId, out var antDevice))
            {
                ThrowException(new Exception("Couldn't set wheel circumference. Device with ID not found: " + payload.deviceId));
                return;
            }
            // Any device implementing IHasWheelCircumference qualifies, and the new value is set
            // directly with no range check.
            if (!(antDevice is IHasWheelCircumference hasWheelCircumference))
            {
                ThrowException(new Exception($"Couldn't set wheel circumference. Device with ID has no wheel circumference: {payload.deviceId} {antDevice.GetType()}"));
                return;
            }

            hasWheelCircumference.WheelCircumference = payload.wheelCircumference;
            RespondToRpc(payload.messageId, true);
        }
    }
}
