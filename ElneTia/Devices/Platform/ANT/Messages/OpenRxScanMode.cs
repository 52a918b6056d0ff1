/*
 * Builds the open-receive-scan-mode command (0x5B) with one data byte. That byte is zero because a
 * new byte array starts zeroed. The command takes no channel argument.
 */
using AntReferenceLibrary;
using ElneTia.Devices.HAL.ANT;
using ElneTia.Devices.Platform.ANT.Interfaces;

namespace ElneTia.Devices.Platform.ANT.Messages
{
    public class OpenRxScanMode : IANTMessage
    {
        public ANTMessage GetMessage()
        {
            return new ANTMessage
            {
                Id = (byte) ANTMessageID.OPEN_RX_SCAN_MODE_0x5B,
                Size = 1,
                Data = new byte[1]
            };
        }
    }
}
