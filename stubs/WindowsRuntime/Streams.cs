// Stand-in for Windows.Storage.Streams (WinRT buffers, not served for this target). Only the types
// and members ElneTia.Devices.Windows calls; every call throws PlatformNotSupportedException.
using System;
using Windows.Foundation;

namespace Windows.Storage.Streams
{
    public interface IBuffer
    {
        uint Length { get; }
    }

    public sealed class DataReader
    {
        private DataReader() { }

        public static DataReader FromBuffer(IBuffer buffer) => throw WinRT.NotSupported();
        public void ReadBytes(byte[] value) => throw WinRT.NotSupported();
    }

    public sealed class DataWriter : IDisposable
    {
        public DataWriter() => throw WinRT.NotSupported();

        public void WriteBytes(byte[] value) => throw WinRT.NotSupported();
        public IBuffer DetachBuffer() => throw WinRT.NotSupported();
        public void Dispose() => throw WinRT.NotSupported();
    }
}
