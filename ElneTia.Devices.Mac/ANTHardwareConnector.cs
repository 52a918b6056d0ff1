/*
 * Keeps a USB ANT dongle open through the ANT managed library and reports it as observables for
 * availability, legacy-dongle detection and received messages. A timer on the device scheduler's
 * event loop calls CheckStatus, and Initialize starts that timer. While no device is open, each
 * poll tries CreateAntDevice. That method turns away dongles with four or fewer channels as
 * legacy; for any other dongle it resets it, sends device and channel responses to DeviceResponse,
 * and publishes availability true. A lost serial connection or a failure during setup calls Close,
 * which clears the device so the next poll tries again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ANT_Managed_Library;
using System.Reactive.Subjects;
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Devices.HAL.ANT;
using ElneTia.Devices.HAL.ANT.Interfaces;
using ElneTia.Devices.Platform.ANT;
using ElneTia.Devices.Platform.ANT.Handlers;
using ElneTia.Devices.Studio.Ant;
using ElneTia.Extensions;

namespace ElneTia.Devices.Mac
{
    public class ANTHardwareConnector : IANTHardwareConnector
    {
        /// <summary>
        /// Records the last kind of failure, so that a poll every half second logs "no dongle" or
        /// "failed to load" only when the state changes, not on every poll.
        /// </summary>
        private enum AntDongleStatus
        {
            Unspecified,
            NoDongle,
            DongleFailedToLoad
        }

        /// <summary>
        /// Channels of the current device. CreateAntDevice fills this list and Close disposes and
        /// clears it, both under _syncLock, and ChannelCount reads it under the same lock.
        /// </summary>
        private readonly IList<ANT_Channel> _channels = new List<ANT_Channel>();
        private readonly ISubject<ANTMessage> _receivedMessage = new Subject<ANTMessage>();
        /// <summary>
        /// A BehaviorSubject, so a new subscriber at once receives the latest availability, which
        /// is false until a device has been set up.
        /// </summary>
        private readonly ISubject<bool> _isAvailable = new BehaviorSubject<bool>(false);
        /// <summary>
        /// A plain Subject, so only current subscribers see the result. It emits true for a legacy
        /// dongle and false for a usable one each time a device is constructed.
        /// </summary>
        private readonly ISubject<bool> _legacyAntDeviceConnected = new Subject<bool>();

        /// <summary>
        /// Null means no device is open: CheckStatus takes that as the cue to retry, and the send
        /// methods return false.
        /// </summary>
        private ANT_Device _antDevice;
        private readonly Timer _statusTimer;
        private readonly IRecorder _recorder;
        private AntDongleStatus _dongleStatus;

        private readonly object _syncLock = new object();

        public ANTHardwareConnector(IDeviceScheduler deviceScheduler, IRecorder recorder)
        {
            // Falling back to a NullRecorder means the Tx and Rx calls below never need a null
            // check.
            _recorder = recorder ?? new NullRecorder();

            // The managed library for ANT on OSX does not monitor for device state changes so we have to poll
            _statusTimer = new Timer(deviceScheduler.GetEventLoopScheduler(), 
                _ => CheckStatus(), 
                TimeSpan.FromMilliseconds(0), 
                TimeSpan.FromSeconds(0.5));
        }

        /// <summary>
        /// The timer is disposed before Close so that polling is stopped before the device is
        /// released.
        /// </summary>
        public void Dispose()
        {
            _statusTimer?.Dispose();
            Close();
        }

        public void Initialize()
        {
            _statusTimer.Start();
        }

        /// <summary>
        /// Records the message and then writes it raw. The result is the library's write result, or
        /// false when no device is open.
        /// </summary>
        public bool SendMessage(ANTMessage message)
        {
            if (_antDevice == null)
            {
                return false;
            }

            _recorder.Tx(message.Id, message.Data);
            return _antDevice.writeRawMessageToDevice(message.Id, message.Data);
        }

        /// <summary>
        /// The recorder gets the channel number put in front of the data; for example, channel 2
        /// with data {0x0A, 0x0B} is recorded as {2, 0x0A, 0x0B}. The device still receives the
        /// data without that byte. The method reports true only for a Pass return code.
        /// </summary>
        public bool SendBurstMessage(ANTBurstMessage message)
        {
            if (_antDevice == null)
            {
                return false;
            }
            
            // Data is prepended with the channel of the message
            _recorder.TxBurst(message.Id, message.Data.Prepend((byte)message.Channel).ToArray());

            return _antDevice.getChannel(message.Channel)
                       .sendBurstTransfer(message.Data, 0) == ANT_ReferenceLibrary.MessagingReturnCode.Pass;
        }

        /// <summary>
        /// Sends extended broadcast data on the given channel, addressed by the device number,
        /// device type and transmission type from channelId, after recording it.
        /// </summary>
        public bool SendBroadcastMessage(byte[] message, byte channel, AntChannelId channelId)
        {
            if (_antDevice == null)
            {
                return false;
            }

            _recorder.TxBroadcast(channel, message);
            return _antDevice.getChannel(channel)
                .sendExtBroadcastData(
                    channelId.DeviceNumber,
                    channelId.DeviceTypeId,
                    channelId.TransmissionTypeId,
                    message);
        }

        public ushort ChannelCount
        {
            // Read under the lock because Close and CreateAntDevice change the list on other
            // calls. It is zero while no device is open.
            get { lock(_syncLock) { return (ushort) _channels.Count; } }
        }

        public IObservable<bool> IsAvailable => _isAvailable;

        public IObservable<ANTMessage> ReceivedMessage => _receivedMessage;

        public IObservable<bool> LegacyAntDeviceConnected => _legacyAntDeviceConnected;

        public IList<IAntHandler> GetSupportedAntHandlers()
        {
            // Builds a new list of nine handler instances on every call, so callers do not share
            // handler objects.
            return new List<IAntHandler>
            {
                new PowerBeamHandler(),
                new HeartRateHandler(),
                new FecHandler(),
                new CadenceHandler(),
                new SpeedHandler(),
                new SpeedCadenceHandler(),
                new BikePowerHandler(),
                new CapabilitiesHandler(),
                new ChannelStatusHandler()
            };
        }

        private void Close()
        {
            try
            {
                // False is published only if a device was open, so calling Close again does not
                // emit extra false values.
                if (_antDevice != null)
                {
                    ElneTia.TrackingLastFileLogger.Log("Closing ANT connection", "ANT");
                    _isAvailable.OnNext(false);
                }

                lock (_syncLock)
                {
                    // Channels are disposed before the device they came from.
                    _channels.ForEach(channel => channel.Dispose());
                    _channels.Clear();
                }
                _antDevice?.Dispose();
            }
            finally
            {
                // Clearing the device in finally makes sure that, even if Dispose throws, the next
                // poll sees null and tries to open a new device.
                _antDevice = null;
            }
        }

        /// <summary>
        /// Runs on each poll. It does nothing while a device is open; a lost connection is found
        /// through SerialError, which calls Close.
        /// </summary>
        private void CheckStatus()
        {
            if (_antDevice == null)
            {
                CreateAntDevice();
            }
        }

        private void CreateAntDevice()
        {
            // Create a new ANT device
            try
            {
                // With no USB devices the method returns quietly. It logs only the first time it
                // moves into the NoDongle state.
                if (ANT_Common.getNumDetectedUSBDevices() == 0)
                {
                    if (_dongleStatus != AntDongleStatus.NoDongle)
                    { 
                        ElneTia.TrackingLastFileLogger.Log("ANT+ considered unavailable since no USB devices were present.", "ANT", false); // This is expected when not plugged in
                        _dongleStatus = AntDongleStatus.NoDongle;
                    }
                    return;
                }

                try
                {
                    _antDevice = new ANT_Device();
                }
                catch(ANT_Exception anEx)
                {
                    // A dongle that is present but fails to construct is logged once for each
                    // change into this state, and the device stays null so the next poll retries.
                    if (_dongleStatus != AntDongleStatus.DongleFailedToLoad)
                    { 
                        ElneTia.TrackingLastFileLogger.Log("Exception constructing ANT_Device: " + anEx, "ANT", false);
                        _dongleStatus = AntDongleStatus.DongleFailedToLoad;
                    }
                    return;
                }

                // Resetting the status lets either failure be logged again if it happens after
                // this success.
                _dongleStatus = AntDongleStatus.Unspecified;

                // Check if we have a legacy ANT device
                if (_antDevice.getNumChannels() <= 4)
                {
                    // The legacy device is reported and then released without publishing
                    // availability. Because _antDevice becomes null again, each later poll
                    // constructs it once more and emits true again.
                    ElneTia.TrackingLastFileLogger.Log("Legacy ANT connection available", "ANT");
                    _legacyAntDeviceConnected.OnNext(true);
                    _antDevice.Dispose();
                    _antDevice = null;
                    return;
                }

                // Resetting the USB is required on Mac if we just want to check status - even on none-legacy devices
                _antDevice.ResetUSB();
                _antDevice.ResetSystem();

                _legacyAntDeviceConnected.OnNext(false);

                // The handlers pass this to static methods, which return at once if the connector
                // is null.
                _antDevice.deviceResponse +=
                    response =>  DeviceResponse(this, response);
                _antDevice.serialError +=
                    (sender, error, isCritical) => SerialError(this, sender, error, isCritical);

                lock (_syncLock)
                {
                    // Each channel's responses go through the same DeviceResponse path as device
                    // responses, so subscribers get both through ReceivedMessage.
                    for (int i = 0; i < _antDevice.getNumChannels(); ++i)
                    {
                        ANT_Channel channel = _antDevice.getChannel(i);
                        _channels.Add(channel);
                        channel.channelResponse +=
                            response => DeviceResponse(this, response);
                    }
                }

                ElneTia.TrackingLastFileLogger.Log("New ANT connection available", "ANT");
                _isAvailable.OnNext(true);
            }
            catch(Exception ex)
            {
                // Any other error tears down a partly built device through Close, so the next poll
                // starts from the beginning.
                ElneTia.TrackingLastFileLogger.Log("CreateAntDevice threw unexpected error: " + ex, "ANT");
                Close();
            }
        }

        /// <summary>
        /// Logs every serial event but closes only on DeviceConnectionLost; other errors, critical
        /// or not, are only logged. No exception leaves this callback, and even the logging in the
        /// catch is wrapped.
        /// </summary>
        private static void SerialError(ANTHardwareConnector connector, ANT_Device antDevice, ANT_Device.serialErrorCode error, bool isCritical)
        {
            TrackingLastFileLogger.Log($"Observed serial port event {error}, isCritical:{isCritical}.", "ANTHardwareConnector");
            try
            {
                if (connector == null)
                    return; // Weird, but it happened from ANT DLL

                // ANT - Not sure about io error lost
                if (error != ANT_Device.serialErrorCode.DeviceConnectionLost)
                    return;

                connector.Close();
            }
            catch(Exception ex)
            {
                try // Best effort in exception handler
                {
                    ElneTia.TrackingLastFileLogger.Log($"Exception thrown from ANT SerialError callback: {ex}", "ANT");
                }
                catch {}
            }
        }

        /// <summary>
        /// Records each response and forwards it as an ANTMessage. Size is the content length cast
        /// to byte, so a length of 256 becomes 0. Exceptions are swallowed so they do not reach the
        /// library's callback thread.
        /// </summary>
        private static void DeviceResponse(ANTHardwareConnector connector, ANT_Response response)
        {
            try
            {
                if (connector == null)
                    return; // Weird, but it happened from ANT DLL
                connector._recorder.Rx(response.responseID, response.messageContents);
                connector._receivedMessage.OnNext(new ANTMessage { Id = response.responseID, Size = (byte)response.messageContents.Length, Data = response.messageContents });
            }
            catch(Exception ex)
            {
                try // Best effort in exception handler
                {
                    ElneTia.TrackingLastFileLogger.Log($"Exception thrown from ANT DeviceResponse callback: {ex}", "ANT");
                }
                catch {}
            }
        }
    }
}
