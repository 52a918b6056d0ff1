using System;

namespace Bluegiga.BLE.Responses.System
{
    /// <summary>
    /// Has no fields; the event itself is the whole response content.
    /// </summary>
    public class AesSetkeyEventArgs : EventArgs
    {
        public AesSetkeyEventArgs()
        {
        }
    }
}
