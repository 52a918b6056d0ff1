/*
 * Builds a broadcast data message that sets advanced capabilities in a custom profile layout.
 * Nullable flags are packed into two mask and value byte pairs: one for the 4 Hz and 8 Hz rates,
 * and one for power phase, rider position and platform center offset. For each flag, null leaves
 * the setting unchanged, false disables it and true enables it. The constructor stores the flags
 * and rejects a request for both rates. GetMessage builds fresh bytes on every call without
 * changing any state.
 */
using System;
using ElneTia.Devices.HAL.ANT;
using ElneTia.Devices.Platform.ANT.Interfaces;
using AntReferenceLibrary;

namespace ElneTia.Devices.Platform.ANT.Messages
{
    public class SetAdvancedCapabilitiesGarmin : AcknowledgeMessage
    {
        private readonly byte _channel;
        private readonly bool? _transmitAt4Hz;
        private readonly bool? _transmitAt8Hz;
        private readonly bool? _powerPhaseEnabled;
        private readonly bool? _platformCenterOffsetEnabled;
        private readonly bool? _riderPositionEnabled;

        /// <summary>
        /// The custom bit order here differs from SetAdvancedCapabilities2: the rider position bit
        /// comes before PCO.
        /// </summary>
        private readonly byte CustomBit_PowerPhase = 0b00000001;
        /// <summary>
        /// Rider position is bit 1 and PCO is bit 2. The reserved complement in GetMessage is built
        /// from these three constants, so changing one of them changes which bits count as
        /// reserved.
        /// </summary>
        private readonly byte CustomBit_RiderPosition = 0b00000010;
        private readonly byte CustomBit_PCO = 0b00000100;

        /// <summary>
        /// The two rates use bits 0 and 1 of their own interop byte rather than sharing a byte with
        /// the other capabilities.
        /// </summary>
        private readonly byte Interop4hzEnabled = 0b00000001;
        private readonly byte Interop8hzEnabled = 0b00000010;

        public SetAdvancedCapabilitiesGarmin(byte channel, bool? transmitAt4Hz, bool? transmitAt8Hz, bool? powerPhaseEnabled, bool? platformCenterOffsetEnabled, bool? riderPositionEnabled) : base(channel)
        {
            _channel = channel;
            _transmitAt4Hz = transmitAt4Hz;
            _transmitAt8Hz = transmitAt8Hz;
            _powerPhaseEnabled = powerPhaseEnabled;
            _platformCenterOffsetEnabled = platformCenterOffsetEnabled;
            _riderPositionEnabled = riderPositionEnabled;

            // Only two true values throw. True paired with null is accepted and leaves the other
            // rate unchanged.
            if (_transmitAt4Hz == true && _transmitAt8Hz == true)
            {
                throw new InvalidOperationException("SetAdvancedCapabilities2 can only enable one of 4hz or 8hz transmission at a time.");
            }
        }

        public override ANTMessage GetMessage()
        {
            // ApplyCapabilitiesBit only ORs bits in, and the reserved calls below cover the
            // remaining bits, so all eight bits of each byte are decided.
            byte customCapabilitiesMask = 0b00000000;
            byte customCapabilitiesValue = 0b00000000;

            byte interopCapabilitiesMask = 0b00000000;
            byte interopCapabilitiesValue = 0b00000000;

            // With 4 Hz true and 8 Hz null, the mask is 0x02 | 0xFC = 0xFE and the value is also
            // 0xFE.
            ApplyCapabilitiesBit(Interop4hzEnabled, _transmitAt4Hz, ref interopCapabilitiesMask, ref interopCapabilitiesValue);
            ApplyCapabilitiesBit(Interop8hzEnabled, _transmitAt8Hz, ref interopCapabilitiesMask, ref interopCapabilitiesValue);
            // The complement marks bits 2 to 7 of the interop byte as reserved, so they are never
            // changed.
            ApplyCapabilitiesBit((byte)~(Interop4hzEnabled | Interop8hzEnabled), null, ref interopCapabilitiesMask, ref interopCapabilitiesValue); // reserved bits in interop

            // With power phase true, PCO false and rider position null, the mask is 0x02 | 0xF8 =
            // 0xFA. The value is 0x04 | 0x02 | 0xF8 = 0xFE.
            ApplyCapabilitiesBit(CustomBit_PowerPhase, _powerPhaseEnabled, ref customCapabilitiesMask, ref customCapabilitiesValue);
            ApplyCapabilitiesBit(CustomBit_PCO, _platformCenterOffsetEnabled, ref customCapabilitiesMask, ref customCapabilitiesValue);
            ApplyCapabilitiesBit(CustomBit_RiderPosition, _riderPositionEnabled, ref customCapabilitiesMask, ref customCapabilitiesValue);
            // Bits 3 to 7 of the custom byte are treated as reserved in the same way.
            ApplyCapabilitiesBit((byte)~(CustomBit_PowerPhase | CustomBit_PCO | CustomBit_RiderPosition), null, ref customCapabilitiesMask, ref customCapabilitiesValue); // reserved bits in custom

            // Unlike SetAdvancedCapabilities2, both mask bytes come before both value bytes.
            var data = new byte[]
            {
                _channel,
                (byte)0x02,
                0xFD,  // custom profile
                0xFF,
                0xFF,
                interopCapabilitiesMask,
                customCapabilitiesMask,
                interopCapabilitiesValue,
                customCapabilitiesValue
            };

            // Size comes from the array length, nine here, so the two stay in step if bytes are
            // added or removed.
            return new ANTMessage
            {
                Id = (byte)ANTMessageID.BROADCAST_DATA_0x4F,
                Size = (byte)data.Length,
                Data = data
            };
        }

        /// <summary>
        /// A copy of SetAdvancedCapabilities2.ApplyCapabilitiesBit; the two should be changed
        /// together.
        /// </summary>
        private static void ApplyCapabilitiesBit(byte bitToSet, bool? value, ref byte capabilitiesMask, ref byte capabilitiesValue)
        {
            if (value != null)
            {
                if (value == false)
                {
                    capabilitiesValue = (byte)(capabilitiesValue | bitToSet);
                }
            }
            else
            {
                // bitToSet may hold several bits, as the reserved complements do, and all of them
                // are set together.
                capabilitiesMask = (byte)(capabilitiesMask | bitToSet);
                capabilitiesValue = (byte)(capabilitiesValue | bitToSet);
            }
        }
    }
}
