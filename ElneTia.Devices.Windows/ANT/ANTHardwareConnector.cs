/*
 * Connects the rest of the device stack to a USB ANT radio. A half-second timer keeps trying to
 * open a device until it finds one with more than four channels. It then routes the responses from
 * the device and from every channel into the ReceivedMessage stream and publishes true on
 * IsAvailable. Raw, burst and broadcast sends are recorded and then written to the device, and
 * each returns false while no device is open. A lost serial connection unhooks the handlers,
 * clears the channel list and publishes false, so a later timer tick can create the device again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Subjects;
using ANT_Managed_Library;
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Devices.HAL.ANT;
using ElneTia.Devices.HAL.ANT.Interfaces;
using ElneTia.Devices.Platform.ANT;
using ElneTia.Devices.Platform.ANT.Handlers;
using ElneTia.Devices.Studio.Ant;
using ElneTia.Extensions;

namespace ElneTia.Devices.Windows.ANT
{
  public class ANTHardwareConnector : IANTHardwareConnector
  {
    private readonly IDeviceScheduler _deviceScheduler;
    private ANT_Device _antDevice;
    private readonly IList<ANT_Channel> _channels = new List<ANT_Channel>();
    private readonly Timer _statusTimer;
    private readonly IRecorder _recorder;
    /// <summary>
    /// Each response from the device or from any of its channels is recorded and then republished
    /// here.
    /// </summary>
    private readonly ISubject<ANTMessage> _receivedMessage = new Subject<ANTMessage>();
    /// <summary>
    /// Starts at false, and as a BehaviorSubject it gives late subscribers the latest availability
    /// at once.
    /// </summary>
    private readonly ISubject<bool> _isAvailable = new BehaviorSubject<bool>(false);
    /// <summary>
    /// This is a plain subject, so only subscribers already attached learn whether the last device
    /// opened was a legacy unit with four channels or fewer.
    /// </summary>
    private readonly ISubject<bool> _legacyAntDeviceConnected = new Subject<bool>();
    public ANTHardwareConnector(IDeviceScheduler deviceScheduler, IRecorder recorder)
    {
      _deviceScheduler = deviceScheduler;
      _recorder = recorder;

      // The timer has zero due time and a 0.5 second period. Initialize calls Start on it, and
      // each tick runs CheckStatus on the event-loop scheduler.
      _statusTimer = new Timer(
        deviceScheduler.GetEventLoopScheduler(), state => { CheckStatus(); }, TimeSpan.FromMilliseconds(0),
        TimeSpan.FromSeconds(0.5));
    }

    public void Dispose()
    {
      _statusTimer?.Dispose();
      _antDevice?.Dispose();
    }

    public void Initialize()
    {
      _statusTimer.Start(null);
    }

    public bool SendMessage(ANTMessage message)
    {
      // With no open device, the message is neither recorded nor sent.
      if (_antDevice == null) return false;

      _recorder.Tx(message.Id, message.Data);
      return _antDevice.writeRawMessageToDevice(message.Id, message.Data);
    }

    public bool SendBurstMessage(ANTBurstMessage message)
    {
      if (_antDevice == null) return false;

      // The recording puts the channel number in front of the payload, so channel 2 with data {10,
      // 20} is logged as {2, 10, 20}. Only the payload itself goes to the channel.
      _recorder.TxBurst(message.Id, message.Data.Prepend((byte)message.Channel).ToArray());
      // Only a Pass return code counts as success; any other messaging code comes back as false.
      return ANT_ReferenceLibrary.MessagingReturnCode.Pass == _antDevice.getChannel(message.Channel).sendBurstTransfer(message.Data, 0);
    }

    public bool SendBroadcastMessage(byte[] message, byte channel, AntChannelId channelId)
    {
      if (_antDevice == null) return false;

      _recorder.TxBroadcast(channel, message);
      // Sent as extended broadcast data, addressed by the channel ID's device number, device type
      // and transmission type.
      return _antDevice.getChannel(channel).sendExtBroadcastData(channelId.DeviceNumber, channelId.DeviceTypeId, channelId.TransmissionTypeId, message);
    }

    /// <summary>
    /// Zero until a device is opened, and back to zero after a lost connection or a failed setup
    /// clears the list.
    /// </summary>
    public ushort ChannelCount => (ushort)_channels.Count;

    public IObservable<bool> IsAvailable => _isAvailable;

    public IObservable<ANTMessage> ReceivedMessage => _receivedMessage;

    public IObservable<bool> LegacyAntDeviceConnected => _legacyAntDeviceConnected;

    /// <summary>
    /// Each call builds new handler instances, so separate callers never share handler state.
    /// </summary>
    public IList<IAntHandler> GetSupportedAntHandlers()
    {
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

    private void CheckStatus()
    {
      // Only retries while no device is open; an existing device stays in place until SerialError
      // clears the field.
      if (_antDevice == null)
      {
        CreateAntDevice();
      }
    }

    private void CreateAntDevice()
    {
      try
      {
        if (ANT_Common.getNumDetectedUSBDevices() == 0)
        {
          // Device does not yet exist/connected
          return;
        }

        _antDevice = new ANT_Device();
        // Devices with four channels or fewer are reported as legacy and released at once, so each
        // later tick opens, flags and releases them again.
        if (_antDevice.getNumChannels() <= 4)
        {
          // This is a legacy ANT device not a newer ANT utility belt
          _legacyAntDeviceConnected.OnNext(true);
          _antDevice.Dispose();
          _antDevice = null;
          return;
        }
        // Publishing false tells listeners that the attached device is not a legacy unit.
        _legacyAntDeviceConnected.OnNext(false);

        _antDevice.configureAdvancedBurstSplitting(true);
        _antDevice.deviceResponse += DeviceResponse;
        _antDevice.serialError += SerialError;
        // Every channel's responses go through the same DeviceResponse handler as the device's
        // own, so consumers see one merged stream.
        for (int i = 0; i < _antDevice.getNumChannels(); i++)
        {
          var channel = _antDevice.getChannel(i);
          _channels.Add(channel);
          channel.channelResponse += DeviceResponse;
        }

        // Published only after all handlers are attached, so a listener that reacts to true
        // already receives responses.
        _isAvailable.OnNext(true);
      }
      catch (Exception ex)
      {
        TrackingLastFileLogger.Log(
          $"Failed to create ANT device: {ex.Message}", nameof(ANTHardwareConnector));

        // Any failure unwinds the handlers and channels attached so far and leaves _antDevice
        // null, so the next tick starts from scratch.
        var failedDevice = _antDevice;
        _antDevice = null;
        _channels.ForEach(channel =>
        {
          channel.channelResponse -= DeviceResponse;
        });
        _channels.Clear();
        if (failedDevice != null)
        {
          failedDevice.deviceResponse -= DeviceResponse;
          failedDevice.serialError -= SerialError;
          failedDevice.Dispose();
        }
      }
    }

    private void SerialError(ANT_Device antDevice, ANT_Device.serialErrorCode error, bool isCritical)
    {
      TrackingLastFileLogger.Log(
        $"Observed serial port event {error}, isCritical:{isCritical}.", nameof(ANTHardwareConnector));

      // Only a lost connection tears the device down; all other serial errors are just logged.
      if (error != ANT_Device.serialErrorCode.DeviceConnectionLost)
      {
        return;
      }

      // The field is cleared first, so from here on SendMessage refuses to send and CheckStatus
      // tries to create a new device.
      var antdeviceToDispose = _antDevice;
      _antDevice = null;

      if (antdeviceToDispose != null)
      {
        antdeviceToDispose.deviceResponse -= DeviceResponse;
        antdeviceToDispose.serialError -= SerialError;
      }
      _isAvailable.OnNext(false);
      
      _channels.ForEach(channel =>
      {
        channel.channelResponse -= DeviceResponse;
      });
      _channels.Clear();

      if (antdeviceToDispose != null)
      {
        // The old device is disposed on the task pool instead of inside this serial error
        // callback.
        _deviceScheduler.GetTaskPoolScheduler().Schedule(string.Empty, (_, _) =>
        {
          antdeviceToDispose.Dispose();
          return Disposable.Empty;
        });
      }
    }

    private void DeviceResponse(ANT_Response response)
    {
      // Every response is recorded before it is published. Size is the content length cast to a
      // byte.
      _recorder.Rx(response.responseID, response.messageContents);
      _receivedMessage.OnNext(new ANTMessage
      {
        Id = response.responseID,
        Size = (byte)response.messageContents.Length,
        Data = response.messageContents
      });
    }
  }
}
