// Stand-in for the ANT reference enums of the ANT USB stick's driver (not served here): the members
// the code uses, with the ANT protocol's values (the hex suffix of each name is its value).
using System;

namespace AntReferenceLibrary
{
    public enum ANTMessageID : byte
    {
        EVENT_0x01 = 0x01,
        RESPONSE_EVENT_0x40 = 0x40,
        Response_0x40 = 0x40,
        RESPONSE_OR_EVENT_0x40 = 0x40,
        UNASSIGN_CHANNEL_0x41 = 0x41,
        ASSIGN_CHANNEL_0x42 = 0x42,
        CHANNEL_MESG_PERIOD_0x43 = 0x43,
        CHANNEL_SEARCH_TIMEOUT_0x44 = 0x44,
        CHANNEL_RADIO_FREQ_0x45 = 0x45,
        NETWORK_KEY_0x46 = 0x46,
        OPEN_CHANNEL_0x4B = 0x4B,
        CLOSE_CHANNEL_0x4C = 0x4C,
        REQUEST_MESSAGE_0x4D = 0x4D,
        BROADCAST_DATA_0x4E = 0x4E,
        SEND_EXT_ACKNOWLEDGED_0x4E = 0x4E,
        ACKNOWLEDGED_DATA_0x4F = 0x4F,
        BROADCAST_DATA_0x4F = 0x4F,
        BURST_DATA_0x50 = 0x50,
        BURST_TRANSFER_0x50 = 0x50,
        CHANNEL_ID_0x51 = 0x51,
        CHANNEL_STATUS_0x52 = 0x52,
        CAPABILITIES_0x54 = 0x54,
        OPEN_RX_SCAN_MODE_0x5B = 0x5B,
        EXT_BROADCAST_DATA_0x5D = 0x5D,
        EXT_ACKNOWLEDGED_DATA_0x5E = 0x5E,
        EXT_BURST_DATA_0x5F = 0x5F,
        LP_SEARCH_TIMEOUT_0x63 = 0x63,
        ENABLE_EXT_RX_MESGS_0x66 = 0x66
    }

    public enum ANTEventID : byte
    {
        RESPONSE_NO_ERROR_0x00 = 0x00,
        EVENT_RX_FAIL_0x02 = 0x02,
        EVENT_TX_0x03 = 0x03,
        EVENT_TRANSFER_TX_COMPLETED_0x05 = 0x05,
        EVENT_TX_6 = 0x06,
        EVENT_CHANNEL_CLOSED_0x07 = 0x07,
        EVENT_RX_FAIL_GO_TO_SEARCH_0x08 = 0x08,
        EVENT_CHANNEL_COLLISION_0x09 = 0x09
    }

    [Flags]
    public enum ChannelType : byte
    {
        BASE_Slave_Receive_0x00 = 0x00,
        BASE_Master_Transmit_0x10 = 0x10,
        ADV_TxRx_Only_or_RxAlwaysWildCard_0x40 = 0x40
    }

    [Flags]
    public enum ChannelExtendedAssignmentFlags : byte
    {
        EnableBackgroundScanning = 0x01
    }

    /// <summary>Channel RF frequency as an offset from 2400 MHz.</summary>
    public enum RfFrequency : byte
    {
        ANTPLUS_RF_FREQ = 57,
        // The PowerBeam Pro's own frequency is not an ANT protocol value and is not given in the code.
        PBP_RF_FREQ = 66
    }

    public enum ANTDeviceType : byte
    {
        FEC_17 = 17
    }
}
