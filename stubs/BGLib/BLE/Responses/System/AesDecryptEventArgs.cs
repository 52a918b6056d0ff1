using System;

namespace Bluegiga.BLE.Responses.System
{
    /// <summary>
    /// Holds the response bytes as passed in; the array is stored, not copied.
    /// </summary>
    public class AesDecryptEventArgs : EventArgs
    {
        public readonly byte[] data;

        public AesDecryptEventArgs(byte[] data)
        {
            this.data = data;
        }
    }
}
