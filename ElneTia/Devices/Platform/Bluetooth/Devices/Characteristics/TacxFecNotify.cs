/*
 * Receives notifications from the Tacx FE-C notify characteristic, each carrying an ANT message,
 * and rebuilds them as ANTMessage objects. Each message is passed to the Tacx ANT hardware
 * connector if one is set. When the message parses as a data response, its payload goes to
 * FecDevice.HandlePage, so FecDevice has to be assigned before such notifications arrive.
 */
using System;
using System.Linq;
using System.Reactive.Subjects;
using ElneTia.Devices.HAL.ANT;
using Newtonsoft.Json;
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Devices.Client.Interfaces.Enum;
using ElneTia.Devices.Platform.ANT;
using ElneTia.Devices.Platform.ANT.Handlers;
using ElneTia.Devices.Platform.Bluetooth.Interfaces;
using ElneTia.Shared.Services.Interfaces.Enums;

namespace ElneTia.Devices.Platform.Bluetooth.Devices.Characteristics
{
    public class TacxFecNotify : INeedsNotifications, ICharacteristic
    {
        private readonly ISubject<double?> _speedUpdatedSubject = new Subject<double?>();

        private readonly ISubject<int?> _cadenceUpdatedSubject = new Subject<int?>();

        private readonly ISubject<int?> _powerUpdatedSubject = new Subject<int?>();
        public byte[] Uuid { get; } =
            new byte[] { 0x6e, 0x40, 0xfe, 0xc2, 0xb5, 0xa3, 0xf3, 0x93, 0xe0, 0xa9, 0xe5, 0x0e, 0x24, 0xdc, 0xca, 0x9e }
                .Reverse().ToArray();

        public byte[] ServiceUuid => ServiceUuids.TacxBle;

        public IObservable<double?> SpeedUpdated => _speedUpdatedSubject;
        public IObservable<int?> CadenceUpdated => _cadenceUpdatedSubject;
        public IObservable<int?> PowerUpdated => _powerUpdatedSubject;

        internal FecDevice FecDevice { get; set; }
        internal TacxAntHardwareConnector TacxAntHardwareConnector { get; set; }

        public void HandleAttributeReceived(IAttribute attribute)
        {
            var value = attribute?.Value;
            // Assumed layout: value[1] is the payload length, value[2] the message id, and the
            // payload starts at value[3]. The check requires at least four bytes and the whole
            // payload, so value[1] = 9 needs 12 bytes.
            if (value == null || value.Length < 4 || value.Length < 3 + value[1])
            {
                return;
            }

            // Five fixed bytes are appended to the payload, which is why Size is the payload
            // length plus 5. With value[1] = 9, Data has 14 bytes and Size is 14.
            var antMessage = new ANTMessage
            {
                Id = attribute.Value[2],
                Size = (byte)(attribute.Value[1] + 5),
                Data = attribute.Value.Skip(3).Take(attribute.Value[1]).Append<byte>(0x80).Append<byte>(0x00).Append<byte>(0x00).Append<byte>(0x11).Append<byte>(0x05).ToArray()
            };

            // value[3], the first payload byte, is also handed to AntResponse.Create, stamped with
            // the local time.
            var antResponse = AntResponse.Create(attribute.Value[3], DateTime.Now, antMessage);
            var dataPayload = (antResponse as IDataAntResponse)?.DataPayload;

            TacxAntHardwareConnector?.DoMessageReceived(antMessage);
            // Only data responses are pages; a channel event (0x40) is for the connector's commands alone.
            if (dataPayload != null)
            {
                FecDevice.HandlePage(antResponse, dataPayload);
            }
        }
        public virtual bool IsOptional => false;

        public virtual void SetUnavailable()
        {
        }
    }
}
