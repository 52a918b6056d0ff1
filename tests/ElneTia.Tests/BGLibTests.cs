/*
 * Feeds a BGLib one byte at a time through Parse and checks the results: the fields of the events
 * it raises, and the raw packet and completion of an attribute write command. Each test makes its
 * own BGLib, so no parser state is shared between them.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using Bluegiga;
using Bluegiga.BLE.Events.ATTClient;
using Bluegiga.BLE.Events.GAP;
using ElneTia.Devices.Platform.Bluegiga.BluegigaCommands;
using Xunit;

namespace ElneTia.Tests
{
    public class BGLibTests
    {
        [Fact]
        public void ParseRaisesScanResponseAndAttributeValueWithTheirFields()
        {
            var bglib = new BGLib();
            ScanResponseEventArgs scan = null;
            AttributeValueEventArgs value = null;
            bglib.BLEEventGAPScanResponse += (s, e) => scan = e;
            bglib.BLEEventATTClientAttributeValue += (s, e) => value = e;

            // First packet: 0x80 marks an event with 14 payload bytes, class 6 message 0. Its
            // payload is rssi 0xC4 (-60 as a signed byte), packet type, six sender bytes, address
            // type 1, bond, data length 3 and the data. Second packet: class 4 message 5 with 7
            // bytes: connection 2, handle 0x2A, 0x00 read low byte first, type, length 2 and the
            // value.
            var received = new byte[]
            {
                0x42, // cannot start a BLE packet: skipped
                0x80, 0x0E, 0x06, 0x00, 0xC4, 0x00, 1, 2, 3, 4, 5, 6, 0x01, 0xFF, 0x03, 0x02, 0x01, 0x06,
                0x80, 0x07, 0x04, 0x05, 0x02, 0x2A, 0x00, 0x01, 0x02, 0x10, 0x27,
            };
            foreach (var b in received)
                bglib.Parse(b);

            Assert.Equal(-60, scan.rssi);
            Assert.Equal(new byte[] { 1, 2, 3, 4, 5, 6 }, scan.sender);
            Assert.Equal(1, scan.address_type);
            Assert.Equal(new byte[] { 0x02, 0x01, 0x06 }, scan.data);
            Assert.Equal(2, value.connection);
            Assert.Equal(0x2A, value.atthandle);
            Assert.Equal(new byte[] { 0x10, 0x27 }, value.value);
        }

        [Fact]
        public void AttributeWriteBuildsItsPacketAndFinishesOnProcedureCompleted()
        {
            var bglib = new BGLib();
            var command = new BLECommandATTClientAttributeWrite(3, 0x0020, new byte[] { 0x42, 0x01 }, Observable.Never<Unit>());
            // Header 0x00, payload length 6, class 4, message 5. Then connection 3, handle 0x0020
            // low byte first, data length 2 and the two data bytes.
            Assert.Equal(new byte[] { 0x00, 0x06, 0x04, 0x05, 0x03, 0x20, 0x00, 0x02, 0x42, 0x01 }, command.GetRaw(bglib));

            ushort? result = null;
            command.IsFinished(bglib).Subscribe(r => result = r);
            // A class 4 message 1 event for connection 3. Its result bytes 0x85, 0x01, read
            // little-endian, give 0x0185, which IsFinished emits.
            foreach (var b in new byte[] { 0x80, 0x05, 0x04, 0x01, 0x03, 0x85, 0x01, 0x20, 0x00 })
                bglib.Parse(b);
            Assert.Equal((ushort)0x0185, result);
        }
    }
}
