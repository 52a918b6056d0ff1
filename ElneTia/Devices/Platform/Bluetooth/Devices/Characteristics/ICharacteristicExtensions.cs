/*
 * Shared decoders used by the characteristic classes. Each reads one integer from a byte array at
 * a given offset and pushes it to an observer. Each first checks that the whole value fits from
 * that offset and throws ArgumentException if it does not, so nothing is published for an
 * out-of-range read. Multi-byte values go through BitConverter and so follow the host's byte
 * order.
 */
using System;
using System.Reactive.Subjects;
using ElneTia.Devices.Platform.Bluetooth.Interfaces;

namespace ElneTia.Devices.Platform.Bluetooth.Devices.Characteristics
{
    public static class ICharacteristicExtensions
    {
        public static void HandleByteAttributeValue(this ICharacteristic characteristic, byte[] attribute, int offset, IObserver<byte?> subject)
        {
            if (attribute.Length < 1 + offset) throw new ArgumentException(nameof(attribute));

            var value = attribute[offset];
            subject.OnNext(value);
        }

        /// <summary>
        /// Reads the same two bytes as HandleUshortAttributeValue but signs them. For example, 0xFF
        /// 0xFF gives -1 here and 65535 there.
        /// </summary>
        public static void HandleShortAttributeValue(this ICharacteristic characteristic, byte[] attribute, int offset, IObserver<short?> subject)
        {
            if (attribute.Length < 2 + offset) throw new ArgumentException(nameof(attribute));

            var value = BitConverter.ToInt16(attribute, offset);
            subject.OnNext(value);
        }

        public static void HandleUshortAttributeValue(this ICharacteristic characteristic, byte[] attribute, int offset, IObserver<ushort?> subject)
        {
            if (attribute.Length < 2 + offset) throw new ArgumentException(nameof(attribute));

            var value = BitConverter.ToUInt16(attribute, offset);
            subject.OnNext(value);
        }

        /// <summary>
        /// The check asks for at least offset + 3 bytes, exactly the 3 bytes read. These are copied
        /// into the low bytes of a zeroed 4-byte buffer and read as uint. For example, 0x10 0x27
        /// 0x00 gives 10000 on a little-endian host.
        /// </summary>
        public static void HandleUint24AttributeValue(this ICharacteristic characteristic, byte[] attribute, int offset, IObserver<uint?> subject)
        {
            if (attribute.Length < 4 + offset - 1) throw new ArgumentException(nameof(attribute));

            var myInt24 = new byte[4];
            Buffer.BlockCopy(attribute, offset, myInt24, 0, 3);
            var value = BitConverter.ToUInt32(myInt24, 0);
            subject.OnNext(value);
        }
    }
}
