/*
 * Drives one Bluegiga connection from attribute discovery to a ready link. Find-information events
 * fill a handle-to-UUID table. ProcedureCompleted events then step through enabling notifications
 * or indications, one characteristic at a time, and AttributeValue events for the awaited
 * characteristic step through the required reads. Once those reads finish, control-point writes
 * and RSSI polling are subscribed, the connection-complete callback fires and optional reads
 * follow. The phase flags, the queues and _currentCharacteristic are shared state advanced only
 * inside this class, and StopListeningToChannel disposes every subscription and reports the close.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using Bluegiga.BLE.Events.ATTClient;
using Bluegiga.BLE.Events.Connection;
using ElneTia.Devices.Platform.Blue;
using ElneTia.Devices.Platform.Bluegiga.BluegigaCommands;
using ElneTia.Devices.Platform.Bluetooth.Interfaces;
using ElneTia.Extensions;

namespace ElneTia.Devices.Platform.Bluegiga
{
   internal class BluegigaChannel
   {
      /// <summary>
      /// Snapshot of every characteristic. Several may share a UUID, and all of them receive a
      /// value read for that UUID.
      /// </summary>
      private readonly IEnumerable<ICharacteristic> _allCharacteristics;
      private readonly Action<IBluegigaCommand> _onCommandSend;
      private readonly IObservable<System.Reactive.Unit> _writeTimeoutObservable;
      private readonly IObservable<System.Reactive.Unit> _queryRssiIntervalObserver;
      private readonly Action _onConnectionComplete;
      private readonly Action<ChannelClosedEventErgs> _onChannelClose;

      /// <summary>
      /// Attribute table filled during discovery, mapping each handle to its UUID bytes as
      /// reported. Lookups use handle 0 to mean "not found".
      /// </summary>
      private readonly IDictionary<ushort, byte[]> _attHandles = new Dictionary<ushort, byte[]>();
      /// <summary>
      /// Holds every live subscription (control-point writes, RSSI polling and polling reads) so
      /// they can be disposed together on close.
      /// </summary>
      private readonly IList<IDisposable> _subscriptions = new List<IDisposable>();
      /// <summary>
      /// Characteristics still waiting to have notifications or indications enabled.
      /// </summary>
      private readonly Queue<ICharacteristic> _characteristicQueue = new Queue<ICharacteristic>();
      private readonly Queue<IReadCharacteristic> _readCharacteristicQueue = new Queue<IReadCharacteristic>();

      /// <summary>
      /// Optional reads are queued only when their UUID is present in the attribute table, and they
      /// run after the connection is reported complete.
      /// </summary>
      private readonly Queue<IReadCharacteristic> _optionalReadCharacteristicQueue = new Queue<IReadCharacteristic>();

      /// <summary>
      /// Phase flags that tell the event handlers which step an incoming completion or value event
      /// belongs to.
      /// </summary>
      private bool _isDiscoveringAttHandles;
      private bool _isEnablingNotificationsAndIndications;
      private bool _isReadingCharacteristics;
      private bool _isReadingOptionalCharacteristics;
      public readonly AbstractBluegigaDevice Device;

      /// <summary>
      /// The characteristic whose write or read response is awaited. Value events for other
      /// characteristics do not advance the sequence.
      /// </summary>
      private ICharacteristic? _currentCharacteristic;

      public BluegigaChannel(AbstractBluegigaDevice device, byte channelNumber,
         IEnumerable<ICharacteristic> allCharacteristics, Action<IBluegigaCommand> onCommandSend,
         IObservable<System.Reactive.Unit> writeTimeoutObservable,
         IObservable<System.Reactive.Unit> queryRssiIntervalObserver, Action onConnectionComplete,
         Action<ChannelClosedEventErgs> onChannelClose)
      {
         // ToArray takes a one-time snapshot, so every later enumeration sees the same set.
         _allCharacteristics = allCharacteristics.ToArray();
         _onCommandSend = onCommandSend;
         _writeTimeoutObservable = writeTimeoutObservable;
         _queryRssiIntervalObserver = queryRssiIntervalObserver;
         _onConnectionComplete = onConnectionComplete;
         _onChannelClose = onChannelClose;
         ChannelNumber = channelNumber;
         Device = device;
      }

      public void InitiateCharacteristicDiscovery()
      {
         // The flag is set before the command is sent so that the completion event ending
         // discovery is recognized. Clearing the table drops handles from any earlier connection.
         _isDiscoveringAttHandles = true;
         _attHandles.Clear();
         // Requests every attribute in handles 1 to 65535, the full non-zero ushort range. Results
         // arrive as FindInformationFound events, and the end arrives as a ProcedureCompleted
         // event.
         _onCommandSend(new BLECommandATTClientFindInformation(ChannelNumber, 1, 65535));
      }

      /// <summary>
      /// Unknown handles give an empty array rather than null, so callers can compare with
      /// SequenceEqual directly.
      /// </summary>
      private byte[] UuidForAttHandle(ushort attHandle)
      {
         if (_attHandles.ContainsKey(attHandle))
         {
            return _attHandles[attHandle];
         }

         return new byte[0];
      }

      /// <summary>
      /// Linear search by value. FirstOrDefault yields 0 when no entry matches, and callers treat 0
      /// as absent. If a UUID sits at several handles, whichever match the enumeration reaches
      /// first is returned.
      /// </summary>
      private ushort AttHandleForUuid(byte[] uuid)
      {
         return _attHandles.Where(kvp => kvp.Value.SequenceEqual(uuid))
            .Select(kvp => kvp.Key)
            .FirstOrDefault();
      }

      /// <summary>
      /// Looks for the descriptor entry with UUID bytes {0x02, 0x29} in the one or two handles
      /// after the characteristic's handle. For a characteristic at handle 12, handle 13 is
      /// checked, then 14, and 0 is returned if neither holds that descriptor.
      /// </summary>
      private ushort NotifyAttHandleForUuid(byte[] uuid)
      {
         var attHandle = AttHandleForUuid(uuid);
         if (attHandle == 0)
         {
            return 0;
         }

         var notifyAttHandle = (ushort) (attHandle + 1);
         if (_attHandles.ContainsKey(notifyAttHandle)
             && _attHandles[notifyAttHandle].SequenceEqual(new byte[] {0x02, 0x29}))
         {
            return notifyAttHandle;
         }

         notifyAttHandle = (ushort) (attHandle + 2);
         if (_attHandles.ContainsKey(notifyAttHandle)
             && _attHandles[notifyAttHandle].SequenceEqual(new byte[] {0x02, 0x29}))
         {
            return notifyAttHandle;
         }

         return 0;
      }

      public byte ChannelNumber { get; }

      /// <summary>
      /// Resolves the handle by UUID. An unknown UUID becomes handle 0 and is still sent.
      /// </summary>
      public void InvokeWriteAttributeCommand(byte[] uuid, byte[] data, ushort timeoutExtension)
      {
         InvokeWriteAttributeCommand(AttHandleForUuid(uuid), data, timeoutExtension);
      }

      public void InvokeWriteAttributeCommand(ushort atthandle, byte[] data, ushort timeoutExtension)
      {
         // The timeout observable is handed to the command rather than subscribed here. If it
         // emits, the emission comes timeoutExtension milliseconds late (500 adds half a second),
         // and the channel then disconnects with both the retry and timeout flags set.
         var timeout = _writeTimeoutObservable.Delay(TimeSpan.FromMilliseconds(timeoutExtension))
            .Select(_ =>
            {
               Log("Closing connection due to write timeout", false);
               DisconnectChannel(true, true);
               return System.Reactive.Unit.Default;
            });

         _onCommandSend(new BLECommandATTClientAttributeWrite(ChannelNumber, atthandle, data, timeout));
      }

      public void BLEEventATTClientAttributeValue(AttributeValueEventArgs e)
      {
         // Every characteristic whose UUID matches this handle gets the value, not only the
         // awaited one.
         var characteristicsWithUuid = _allCharacteristics
            .Where(characteristic => characteristic.Uuid.SequenceEqual(UuidForAttHandle(e.atthandle)))
            .ToArray();

         foreach (var characteristic in characteristicsWithUuid)
         {
            // Exceptions are caught per characteristic, so one bad value does not stop delivery to
            // the rest or the read sequence below.
            try
            {
               characteristic.HandleAttributeReceived(new Bluetooth.Interfaces.Attribute(e.value));
            }
            catch (Exception x)
            {
               TrackingLastFileLogger.LastInstance?.WriteLine(
                  $"Invalid attribute received: {e.value}, {x}", GetType().Name);
            }
         }

         // Notifications for other characteristics end here. Only the awaited characteristic's
         // value moves on to the next read.
         if (!characteristicsWithUuid.Contains(_currentCharacteristic))
         {
            return;
         }

         if (_isReadingCharacteristics)
         {
            if (_readCharacteristicQueue.Any())
            {
               _currentCharacteristic = _readCharacteristicQueue.Dequeue();
               ReadCharacteristic(_currentCharacteristic);
            }
            else
            {
               // Required reads are done. Writes and RSSI polling start before the completion
               // callback, and the optional flag set here makes the block below begin optional
               // reads in this same call.
               _isReadingCharacteristics = false;
               EnableControlPointWriting();
               EnableRssiQuerying();

               _onConnectionComplete();
               _isReadingOptionalCharacteristics = true;
            }
         }

         // Each optional value dequeues the next optional read until the queue is empty.
         if (_isReadingOptionalCharacteristics)
         {
            if (_optionalReadCharacteristicQueue.Any())
            {
               _currentCharacteristic = _optionalReadCharacteristicQueue.Dequeue();
               ReadCharacteristic(_currentCharacteristic);
            }
            else
            {
               _isReadingOptionalCharacteristics = false;
            }
         }
      }

      public void BLEEventConnectionDisconnected(DisconnectedEventArgs e)
      {
         // Only reasons 0x0000, 0x0208 and 0x023E allow a retry, and only 0x0208 is reported as a
         // timeout.
         var canRetryConnection = e.reason == 0x0000 || e.reason == 0x0208 || e.reason == 0x023E;
         StopListeningToChannel(canRetryConnection, e.reason == 0x0208);
      }

      /// <summary>
      /// Sends the disconnect command and tears down at once, without waiting for the disconnected
      /// event.
      /// </summary>
      public void DisconnectChannel(bool canRetryConnection, bool wasTimeout)
      {
         _onCommandSend(new BLECommandConnectionDisconnect(ChannelNumber));
         StopListeningToChannel(canRetryConnection, wasTimeout);
      }

      /// <summary>
      /// Shared teardown: disposes subscriptions and empties the queues, then reports the close.
      /// Phase flags and the attribute table are left as they are; the table is cleared when
      /// discovery next starts.
      /// </summary>
      private void StopListeningToChannel(bool canRetryConnection, bool wasTimeout)
      {
         _subscriptions.ForEach(disposable => disposable.Dispose());
         _subscriptions.Clear();
         _characteristicQueue.Clear();
         _readCharacteristicQueue.Clear();
         _optionalReadCharacteristicQueue.Clear();

         _onChannelClose(new ChannelClosedEventErgs(canRetryConnection, wasTimeout));
      }

      public void BLEEventATTClientFindInformationFound(FindInformationFoundEventArgs e)
      {
         // The first UUID reported for a handle is kept, and repeats are ignored.
         if (!_attHandles.ContainsKey(e.chrhandle))
         {
            _attHandles.Add(e.chrhandle, e.uuid);
         }
      }

      /// <summary>
      /// A null argument is used internally to advance to the next step as if a procedure had
      /// succeeded. Completions that arrive during the read phase match no branch and are ignored,
      /// because reads advance on value events instead.
      /// </summary>
      public void BLEEventATTClientProcedureCompleted(ProcedureCompletedEventArgs? e)
      {
         if (e != null && e.result != 0x0000)
         {
            // Any non-zero result ends the channel. Only result 0x0185 marks the close as
            // retryable and as a timeout.
            DisconnectChannel(e.result == 0x0185, e.result == 0x0185);
            return;
         }

         if (_isDiscoveringAttHandles)
         {
            _isDiscoveringAttHandles = false;
            Log($"Attribute discovery completed with ${_attHandles.Count} attributes found");
            EnableNotificationsAndIndications();
            return;
         }

         if (_isEnablingNotificationsAndIndications)
         {
            // Each completed write enables the next queued characteristic. An empty queue ends
            // this phase and starts the reads.
            if (_characteristicQueue.Any())
            {
               _currentCharacteristic = _characteristicQueue.Dequeue();
               EnableNotificationOrIndication(_currentCharacteristic);
            }
            else
            {
               _currentCharacteristic = null;
               _isEnablingNotificationsAndIndications = false;
               ReadCharacteristics();
            }
         }
      }

      private void EnableControlPointWriting()
      {
         // Each control point's write requests are written by UUID. The subscriptions go into
         // _subscriptions so teardown stops them.
         _allCharacteristics.OfType<IControlPoint>()
            .ToList()
            .ForEach(controlPoint => { _subscriptions.Add(controlPoint.WriteToCharacteristic.Subscribe(x =>
                  InvokeWriteAttributeCommand(controlPoint.Uuid, x.Data, x.TimeoutExtension))); });
      }

      private void EnableRssiQuerying()
      {
         // Each tick of the interval observable sends one RSSI query for this channel.
         _subscriptions.Add(_queryRssiIntervalObserver.Subscribe(_ =>
            _onCommandSend(new BLECommandConnectionGetRssi(ChannelNumber))
         ));
      }

      private void EnableNotificationsAndIndications()
      {
         _isEnablingNotificationsAndIndications = true;

         // A characteristic that implements either interface is queued once.
         _allCharacteristics.ForEach(chara =>
         {
            if (chara is INeedsIndications || chara is INeedsNotifications)
            {
               _characteristicQueue.Enqueue(chara);
            }
         });

         if (_characteristicQueue.Any())
         {
            // Only the first characteristic is started here. The rest are dequeued by
            // BLEEventATTClientProcedureCompleted as each write completes.
            _currentCharacteristic = _characteristicQueue.Dequeue();
            EnableNotificationOrIndication(_currentCharacteristic);
         }
         else
         {
            // With nothing to enable, no completion event will arrive, so the required reads start
            // directly from this path.
            _isEnablingNotificationsAndIndications = false;
            ReadCharacteristics();
         }
      }

      private void EnableNotificationOrIndication(ICharacteristic characteristic)
      {
         var notifyAttHandle = NotifyAttHandleForUuid(characteristic.Uuid);
         // With no descriptor, the step is skipped by calling the completion handler directly.
         // That call starts the next characteristic, or the reads, before SetUnavailable runs. A
         // required characteristic is only logged here, with indexing, and the connection
         // continues.
         if (notifyAttHandle == 0)
         {
            Log(
               $"Unable to enable notifications/indications for characteristic {characteristic.GetType().Name} due to missing attribute table entry",
               !characteristic.IsOptional);
            BLEEventATTClientProcedureCompleted(null);

            if (characteristic.IsOptional)
            {
               characteristic.SetUnavailable();
            }

            return;
         }

         // A characteristic that implements both interfaces gets indications, because that test
         // comes first. No extra timeout is added.
         InvokeWriteAttributeCommand(notifyAttHandle,
            characteristic is INeedsIndications
               ? BluegigaData.EnableIndicationBytes
               : BluegigaData.EnableNotificationBytes, 0);
      }

      private void ReadCharacteristics()
      {
         // Both flags are cleared first, and below only the flag for the queue that actually
         // starts is set again.
         _isReadingCharacteristics = false;
         _isReadingOptionalCharacteristics = false;

         _allCharacteristics.OfType<IReadCharacteristic>().ToList().ForEach(chara =>
         {
            // Optional reads whose UUID is absent from the table are dropped here. Required reads
            // are always queued, so ReadCharacteristic can fail on them.
            if (chara.IsOptional)
            {
               if (AttHandleForUuid(chara.Uuid) != 0)
               {
                  _optionalReadCharacteristicQueue.Enqueue(chara);
               }
            }
            else
            {
               _readCharacteristicQueue.Enqueue(chara);
            }
         });

         if (_readCharacteristicQueue.Any())
         {
            _isReadingCharacteristics = true;
            _currentCharacteristic = _readCharacteristicQueue.Dequeue();
            ReadCharacteristic(_currentCharacteristic);
         }
         else
         {
            // With no required reads, the connection is reported complete at once, and then any
            // optional reads start.
            EnableControlPointWriting();
            EnableRssiQuerying();

            _onConnectionComplete();

            if (_optionalReadCharacteristicQueue.Any())
            {
               _isReadingOptionalCharacteristics = true;
               _currentCharacteristic = _optionalReadCharacteristicQueue.Dequeue();
               ReadCharacteristic(_currentCharacteristic);
            }
         }
      }

      private void ReadCharacteristic(ICharacteristic characteristic)
      {
         var attHandle = AttHandleForUuid(characteristic.Uuid);
         // Handle 0 means the UUID was not discovered. A required characteristic tears the channel
         // down with no retry and no timeout, while an optional one simply returns.
         if (attHandle == 0)
         {
            if (!characteristic.IsOptional)
            {
               Log(
                  "Disconnecting device because ReadCharacteristic did not find an AttHandle for a non-optional readcharacteristic, UUID: " +
                  characteristic.Uuid.AsDebugString(), false);
               StopListeningToChannel(false, false);
            }

            return;
         }

         // The value arrives later through BLEEventATTClientAttributeValue.
         _onCommandSend(new BLECommandATTClientReadByHandle(ChannelNumber, attHandle));

         // Each polling read request triggers another read of the same handle. This subscription
         // is added to _subscriptions.
         if (characteristic is IPollingReadCharacteristic)
         {
            _subscriptions.Add((characteristic as IPollingReadCharacteristic)!.ReadRequested.Subscribe(_ => _onCommandSend(new BLECommandATTClientReadByHandle(ChannelNumber, attHandle))));
         }
      }

      /// <summary>
      /// Appends the connection number and device id to every message. indexWithLogEntries defaults
      /// to false.
      /// </summary>
      private void Log(string message, bool? indexWithLogEntries = false)
      {
         TrackingLastFileLogger.Log($"{message} for connection:{ChannelNumber}, device:{Device.Id}.", GetType().Name, indexWithLogEntries);
      }
   }
}
