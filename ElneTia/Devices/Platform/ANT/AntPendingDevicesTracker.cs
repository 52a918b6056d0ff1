/*
 * Decides whether a device found during a scan is built now, held back, or built as a Kickr
 * virtual power device. It records every (device type, page) pair it sees for each device number.
 * Anything other than the PowerProfile type with the Kickr transmission type is built at once.
 * Those Kickr power devices wait, returning null, until a torque or pedal-smoothness page has been
 * recorded for the same device number. Clear discards everything recorded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElneTia.Devices.Platform.ANT.Handlers;
using ElneTia.Devices.Platform.ANT.Interfaces;

namespace ElneTia.Devices.Platform.ANT
{
    public class AntPendingDevicesTracker : IAntPendingDevicesTracker
    {
        private const byte PowerProfile = 0x0B;
        private const byte WheelTorque = 0x11;
        private const byte CrankTorque = 0x12;
        private const byte PedalSmoothness = 0x13;
        private const byte KickrSpinDownTransmissionType = 0xA5;

        /// <summary>
        /// Keyed by the device number from the channel id. Each call appends one entry, repeats
        /// included, and entries are only dropped by Clear.
        /// </summary>
        Dictionary<int, List<(byte profile, byte page)>> _pendingDevices = new Dictionary<int, List<(byte, byte)>>();

        public AbstractAntNonAndroidDevice CreateDevice(
            AntChannelId channelId,
            byte pageNumber,
            Func<AbstractAntNonAndroidDevice.SharedCreationParameters, AbstractAntNonAndroidDevice> deviceFactory,
            Func<AbstractAntNonAndroidDevice.SharedCreationParameters> creationParamsFactory)
        {
            var deviceNum = channelId.DeviceNumber;

            TrackingLastFileLogger.Log(
                $"Found device profile for device {deviceNum}: " +
                $"0x{channelId.DeviceTypeId:X2}, with page number: 0x{pageNumber:X2}, " +
                $"transmission type: {channelId.TransmissionTypeId:X2}",
                nameof(AntPendingDevicesTracker)
            );

            //Add the profile and page to pending
            if (!_pendingDevices.ContainsKey(deviceNum))
                _pendingDevices[deviceNum] = new List<(byte, byte)>();

            // The pair is recorded before any decision is made, so the current page counts in the
            // checks below.
            _pendingDevices[deviceNum].Add((channelId.DeviceTypeId, pageNumber));

            //If its anything else create it
            if (channelId.DeviceTypeId != PowerProfile ||
                channelId.TransmissionTypeId != KickrSpinDownTransmissionType)
            {
                return deviceFactory(creationParamsFactory());
            }

            // Example: a first call with page 0x10 records only that page, matches nothing here
            // and returns null. A later call with CrankTorque matches and builds the device
            // through the factory. Once WheelTorque has been recorded, the KickrHandler path is
            // taken instead.
            if (_pendingDevices[deviceNum].Any(
                    p => (p.profile == PowerProfile && p.page == WheelTorque) ||
                    (p.profile == PowerProfile && p.page == CrankTorque) ||
                    (p.profile == PowerProfile && p.page == PedalSmoothness)))
            {
                if (channelId.DeviceTypeId != PowerProfile
                    || !_pendingDevices[deviceNum].Any(p => p.profile == PowerProfile && p.page == WheelTorque))
                {
                    return deviceFactory(creationParamsFactory());
                }

                //Create virtual power for normal power
                return new KickrHandler().CreateDevice(creationParamsFactory(), channelId.ToStringId());
            }

            // Null means no device was built for this call. Only other power pages have been seen
            // so far for this device number.
            return null;
        }

        public void Clear()
        {
            // A new dictionary replaces the old one, so every device number starts again with no
            // recorded pages.
            _pendingDevices = new Dictionary<int, List<(byte, byte)>>();
        }
    }
}
