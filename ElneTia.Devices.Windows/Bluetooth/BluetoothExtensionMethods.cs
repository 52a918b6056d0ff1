/*
 * Static helpers for the Windows Bluetooth LE layer that convert between WinRT buffers and byte
 * arrays, split advertisement data sections into UUID byte arrays, format values as text and write
 * log lines. GetServices runs each section's bytes through ReadBytesFromBuffer and then
 * ParseDataSection, and none of the helpers keeps state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using JetBrains.Annotations;
using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.Advertisement;
using Windows.Storage.Streams;

namespace ElneTia.Devices.Windows.Bluetooth
{
    [PublicAPI]
    public static class BluetoothExtensionMethods
    {
        /// <summary>
        /// Reverses the input and prints it as hex, so the last input byte leads the string. Two
        /// bytes go into the Bluetooth base UUID: {0x0D, 0x18} gives
        /// 0000180D-0000-1000-8000-00805F9B34FB. Sixteen bytes give 32 hex digits that Guid parses
        /// in text order. Any other length gives a string that Guid rejects with FormatException.
        /// </summary>
        public static Guid ConvertElneTiaCharacteristicBytesToGuid(this byte[] uuidBytes)
        {
            uuidBytes = uuidBytes.Reverse().ToArray();
            if (uuidBytes.Length == 2)
            {
                return new Guid($"0000{BitConverter.ToString(uuidBytes).Replace("-", string.Empty)}-0000-1000-8000-00805F9B34FB");
            }

            return new Guid(BitConverter.ToString(uuidBytes).Replace("-", string.Empty));
        }

        #region IBuffer Extensions
        /// <summary>
        /// Copies the whole buffer into a new array sized to buffer.Length, so an empty buffer
        /// yields an empty array, not null.
        /// </summary>
        public static byte[] ReadBytesFromBuffer(this IBuffer buffer)
        {
            var data = new byte[buffer.Length];

            DataReader.FromBuffer(buffer).ReadBytes(data);

            return data;
        }
        #endregion

        /// <summary>
        /// Concatenates the UUIDs of every section in section order, keeping duplicates; sections
        /// of other types add nothing.
        /// </summary>
        public static List<byte[]> GetServices(this IList<BluetoothLEAdvertisementDataSection> sections)
        {
            var retVal = new List<byte[]>();
            foreach (var section in sections)
            {
                retVal.AddRange(ParseDataSection(section.DataType, section.Data.ReadBytesFromBuffer()));
            }

            return retVal;
        }

        /// <summary>
        /// Returns an empty list for a data type outside 0x02 to 0x07. Each slice is reversed
        /// because advertisements carry UUIDs least significant byte first. A trailing partial
        /// slice is dropped, so five bytes of 16-bit UUIDs yield two.
        /// </summary>
        private static IEnumerable<byte[]> ParseDataSection(byte dataType, byte[] data)
        {
            IEnumerable<byte[]> guids = new List<byte[]>();
            switch (dataType)
            {
                case 0x02: // more GuId-16b available
                case 0x03: // all GuId-16b available
                    for (var i = 0; i < (data.Length / 2); i++)
                    {
                        ((List<byte[]>)guids).Add(data.Skip(i * 2).Take(2).Reverse().ToArray()); // 16-bit ble UUID need to reversed....
                    }
                    break;

                case 0x04: // more GuId-32b
                case 0x05: // all GuId-32b
                    for (var i = 0; i < (data.Length / 4); i++)
                    {
                        ((List<byte[]>)guids).Add(data.Skip(i * 4).Take(4).Reverse().ToArray());  // 32-bit ble UUID need to reversed.
                    }
                    break;

                case 0x06: // more GuId-128b
                case 0x07: // Complete of GuId-128
                    for (var i = 0; i < (data.Length / 16); i++)
                    {
                        ((List<byte[]>)guids).Add(data.Skip(i * 16).Take(16).Reverse().ToArray()); // 128-bit ble UUID need to reversed...
                    }
                    break;
            }

            return guids;
        }

        /// <summary>
        /// Gives no leading zeros or prefix, e.g. 255 becomes "ff" and 0x00A1B2 becomes "a1b2".
        /// </summary>
        public static string ToHexStringLower(this ulong number) => $"{number:x}";

        public static string ToLogString(this BluetoothLEDevice nativeDevice)
        {
            return $"Name:{nativeDevice.Name}, Address:{nativeDevice.BluetoothAddress}";
        }

        #region IDataWriter Extensions
        public static IBuffer WriteBytesToBuffer(this byte[] bytes)
        {
            using (var dataWriter = new DataWriter())
            {
                dataWriter.WriteBytes(bytes);
                // DetachBuffer hands out a buffer the writer no longer owns, so it stays usable
                // after the using block disposes the writer.
                return dataWriter.DetachBuffer();
            }
        }

        /// <summary>
        /// Builds "method(threadId): message", inserts the device name and address when
        /// nativeDevice is not null, and puts the exception's ToString on a new line when ex is
        /// given.
        /// </summary>
        public static void WriteLog(this FileLogWriter logger, string methodName, string message,
            BluetoothLEDevice nativeDevice, Exception ex = null)
        {
            var messageBuilder = new System.Text.StringBuilder($"{methodName}({Thread.CurrentThread.ManagedThreadId}):");
            if (nativeDevice == null)
            {
                messageBuilder.Append(" " + message);
            }
            else
            {
                messageBuilder.Append(" " + nativeDevice.ToLogString() + " - " + message);
            }

            if (ex == null)
            {
                logger.WriteLine(messageBuilder.ToString());
            }
            else
            {
                logger.WriteLine($"{messageBuilder}{Environment.NewLine}{ex}");
            }
        }

        /// <summary>
        /// Same format without a device; methodName defaults to the calling member's name through
        /// CallerMemberName.
        /// </summary>
        public static void WriteLog(this FileLogWriter logger, string message, Exception ex = null,
            [System.Runtime.CompilerServices.CallerMemberName] string methodName = "")
        {
            var messageBuilder = new System.Text.StringBuilder($"{methodName}({Thread.CurrentThread.ManagedThreadId}):");
            messageBuilder.Append(" " + message);

            if (ex == null)
            {
                logger.WriteLine(messageBuilder.ToString());
            }
            else
            {
                logger.WriteLine($"{messageBuilder}{Environment.NewLine}{ex}");
            }
        }
        #endregion
    }
}
