// Stand-in for the Windows Runtime foundation types (Windows.Foundation, AsTask/await of WinRT
// operations), which are not served for this target. Only what ElneTia.Devices.Windows calls;
// nothing here works: every call throws PlatformNotSupportedException.
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Windows.Foundation
{
    public delegate void TypedEventHandler<TSender, TResult>(TSender sender, TResult args);

    public interface IAsyncOperation<TResult>
    {
    }

    internal static class WinRT
    {
        public static PlatformNotSupportedException NotSupported() =>
            new PlatformNotSupportedException("The Windows Runtime Bluetooth stack is not available here (stand-in).");
    }
}

namespace System
{
    public static class WindowsRuntimeSystemExtensions
    {
        public static Task<TResult> AsTask<TResult>(this global::Windows.Foundation.IAsyncOperation<TResult> source) =>
            throw global::Windows.Foundation.WinRT.NotSupported();

        public static TaskAwaiter<TResult> GetAwaiter<TResult>(this global::Windows.Foundation.IAsyncOperation<TResult> source) =>
            source.AsTask().GetAwaiter();
    }
}
