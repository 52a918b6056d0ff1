/*
 * Decodes the 0xFE variant of page 2 into an AdvancedCapabilities2PageContent and pushes it
 * synchronously to subscribers of Results; it keeps no other state.
 */
using System;
using System.Reactive.Linq;
using ElneTia.Devices.HAL.ANT;
using ElneTia.Devices.Platform.ANT.Handlers;
using System.Reactive.Subjects;
using ElneTia.Devices.Extensions;

namespace ElneTia.Devices.Platform.ANT.Pages
{
    public class AdvancedCapabilities2PageHandler : IPageHandler
    {
        private readonly Subject<AdvancedCapabilities2PageContent> _resultsSubject = new Subject
        <AdvancedCapabilities2PageContent>();

        public IObservable<AdvancedCapabilities2PageContent> Results { get { return _resultsSubject; } }

        private const byte Transmit4HzBit = 0x01;
        private const byte Transmit8HzBit = 0x02;
        private const byte PowerPhaseBit = 0x08;
        private const byte PlatformCenterOffsetBit = 0x10;
        private const byte RiderPositionBit = 0x20;

        public bool CanHandle(AntResponse antResponse, byte pageNumber)
        {
            // Page 2 is shared with other handlers here: 0xFE in MessageContents[2] selects this
            // one, while 0xFD and 1 select the advanced-capabilities and crank-parameters
            // handlers.
            return pageNumber == 2 && antResponse.MessageContents[2] == 0xFE; //garmin uses 0xFE
        }

        public void Handle(AntResponse antResponse, byte[] dataPayload, AbstractAntNonAndroidDevice device)
        {
            // dataPayload must hold at least seven bytes. Bytes 4 and 6 carry the supported and
            // enabled masks, which share one bit layout.
            var supportedFlags = dataPayload[4];
            var enabledFlags = dataPayload[6];

            // Each flag is true when its bit is clear. Example: supportedFlags 0x09 makes
            // TransmitAt4HzSupported and PowerPhaseSupported false and the other three supported
            // flags true. Bit 0x04 is not read.
            _resultsSubject.OnNext(
                new AdvancedCapabilities2PageContent
                {
                    TransmitAt4HzSupported = (supportedFlags & Transmit4HzBit) == 0,
                    TransmitAt8HzSupported = (supportedFlags & Transmit8HzBit) == 0,
                    PowerPhaseSupported = (supportedFlags & PowerPhaseBit) == 0,
                    PlatformCenterOffsetSupported = (supportedFlags & PlatformCenterOffsetBit) == 0,
                    RiderPositionSupported = (supportedFlags & RiderPositionBit) == 0,

                    TransmitAt4HzEnabled = (enabledFlags & Transmit4HzBit) == 0,
                    TransmitAt8HzEnabled = (enabledFlags & Transmit8HzBit) == 0,
                    PowerPhaseEnabled = (enabledFlags & PowerPhaseBit) == 0,
                    PlatformCenterOffsetEnabled = (enabledFlags & PlatformCenterOffsetBit) == 0,
                    RiderPositionEnabled = (enabledFlags & RiderPositionBit) == 0
                }
                );
        }        
    }
}
