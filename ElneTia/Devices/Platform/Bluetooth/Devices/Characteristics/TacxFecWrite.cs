/*
 * Sends ANT messages to a Tacx trainer by framing each one and writing it to the FE-C write
 * characteristic. Incoming values on this characteristic are ignored.
 */
using System.Linq;
using ElneTia.Devices.HAL.ANT;
using ElneTia.Devices.Client.Interfaces.Enum;
using ElneTia.Devices.Platform.ANT.Handlers;
using ElneTia.Devices.Platform.Bluetooth.Interfaces;

namespace ElneTia.Devices.Platform.Bluetooth.Devices.Characteristics
{
    public class TacxFecWrite : ControlPointDecoder
    {
        public override byte[] Uuid { get; } =
            new byte[] { 0x6e, 0x40, 0xfe, 0xc3, 0xb5, 0xa3, 0xf3, 0x93, 0xe0, 0xa9, 0xe5, 0x0e, 0x24, 0xdc, 0xca, 0x9e }
                .Reverse().ToArray();

        internal FecDevice FecDevice { get; set; }

        public override byte[] ServiceUuid => ServiceUuids.TacxBle;

        public override void HandleAttributeReceived(IAttribute attribute)
        {
        }

        public void WriteAntMessageToControlPoint(ANTMessage antMessage)
        {
            // The frame is 0xa4, Size, Id, the data, then an XOR of every preceding byte including
            // 0xa4. Size is taken from the message, not recounted. For data {0x01}, Size 1 and Id
            // 0x4e, the bytes a4 01 4e 01 give checksum 0xea.
            var bytes = antMessage.Data.ToList();
            bytes.Insert(0, 0xa4);
            bytes.Insert(1, antMessage.Size);
            bytes.Insert(2, antMessage.Id);

            byte checksum = 0;
            bytes.ForEach(b => { checksum = (byte)(checksum ^ b); });

            bytes.Add(checksum);

            WriteToControlPoint(bytes.ToArray(), 0,
                                antMessage.BleOverAntMaxSendAttempts);
        }
    }
}
