/*
 * Builds a broadcast data message (0x4F) that sets five tri-state options through a mask byte and
 * a value byte, one bit per option. True leaves both bits 0. False sets only the value bit. Null
 * sets the bit in both the mask and the value. The reserved bits are always handled like null. The
 * constructor rejects turning on 4 Hz and 8 Hz together.
 */
using System;
using ElneTia.Devices.HAL.ANT;
using ElneTia.Devices.Platform.ANT.Interfaces;
using AntReferenceLibrary;

namespace ElneTia.Devices.Platform.ANT.Messages
{
    public class SetAdvancedCapabilities2 : AcknowledgeMessage
    {
        private const byte TransmitAt4hzBit        = 1 << 0;
        private const byte TransmitAt8hzBit        = 1 << 1;
        private const byte PowerPhaseBit           = 1 << 3;
        private const byte PlatformCenterOffsetBit = 1 << 4;
        private const byte RiderPositionBit        = 1 << 5;
        /// <summary>
        /// Bits 2, 6 and 7 together make 0xC4.
        /// </summary>
        private const byte ReservedBits            = 1 << 2 | 1 << 6 | 1 << 7;

        private readonly byte _channel;
        private readonly bool? _transmitAt4Hz;
        private readonly bool? _transmitAt8Hz;
        private readonly bool? _powerPhaseEnabled;
        private readonly bool? _platformCenterOffsetEnabled;
        private readonly bool? _riderPositionEnabled;

        public SetAdvancedCapabilities2(byte channel, bool? transmitAt4Hz, bool? transmitAt8Hz, bool? powerPhaseEnabled, bool? platformCenterOffsetEnabled, bool? riderPositionEnabled) : base(channel)
        {
            _channel = channel;
            _transmitAt4Hz = transmitAt4Hz;
            _transmitAt8Hz = transmitAt8Hz;
            _powerPhaseEnabled = powerPhaseEnabled;
            _platformCenterOffsetEnabled = platformCenterOffsetEnabled;
            _riderPositionEnabled = riderPositionEnabled;

            // Only both set to true is refused; true paired with false or null is accepted.
            if(_transmitAt4Hz == true && _transmitAt8Hz == true)
            {
                throw new InvalidOperationException("SetAdvancedCapabilities2 can only enable one of 4hz or 8hz transmission at a time.");
            }
        }

        public override ANTMessage GetMessage()
        {
            // Both bytes start at zero, and the six calls below cover all eight bits between them.
            byte capabilitiesMask = 0b00000000;
            byte capabilitiesValue = 0b00000000;

            // Example: 4 Hz true, 8 Hz false and the rest null give mask 0x08|0x10|0x20|0xC4 =
            // 0xFC. The value is 0x02|0x08|0x10|0x20|0xC4 = 0xFE.
            ApplyCapabilitiesBit(TransmitAt4hzBit, _transmitAt4Hz, ref capabilitiesMask, ref capabilitiesValue);
            ApplyCapabilitiesBit(TransmitAt8hzBit, _transmitAt8Hz, ref capabilitiesMask, ref capabilitiesValue);
            ApplyCapabilitiesBit(PowerPhaseBit, _powerPhaseEnabled, ref capabilitiesMask, ref capabilitiesValue);
            ApplyCapabilitiesBit(PlatformCenterOffsetBit, _platformCenterOffsetEnabled, ref capabilitiesMask, ref capabilitiesValue);
            ApplyCapabilitiesBit(RiderPositionBit, _riderPositionEnabled, ref capabilitiesMask, ref capabilitiesValue);
            // Passing null always puts the reserved bits into both bytes, as 0xC4.
            ApplyCapabilitiesBit(ReservedBits, null, ref capabilitiesMask, ref capabilitiesValue);

            // Byte order: channel, 0x02, 0xFE, two 0xFF bytes, the mask, a 0xFF byte, the value,
            // and a final 0xFF.
            var data = new byte[]
            {
                _channel,
                (byte)0x02,
                0xFE                                                                   ,
                0xFF                                                                  ,
                0xFF                                                                 ,
                capabilitiesMask                                                    ,
                0xFF                                                               , // only FCT supports COD routing config
                capabilitiesValue                                                 ,
                0xFF
            };

            return new ANTMessage
            {
                Id = (byte)ANTMessageID.BROADCAST_DATA_0x4F,
                Size = (byte)data.Length,
                Data = data
            };
        }

        /// <summary>
        /// Changes the caller's bytes through ref. bitToSet may hold several bits, as ReservedBits
        /// does, and each of them is set together.
        /// </summary>
        private static void ApplyCapabilitiesBit(byte bitToSet, bool? value, ref byte capabilitiesMask, ref byte capabilitiesValue)
        {
            if (value != null)
            {
                if(value == false)
                {
                    capabilitiesValue = (byte)(capabilitiesValue | bitToSet);
                }
            }
            else
            {
                capabilitiesMask = (byte)(capabilitiesMask | bitToSet);
                capabilitiesValue = (byte)(capabilitiesValue | bitToSet);
            }
        }
    }
}
