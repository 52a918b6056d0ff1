/*
 * Decodes the 0xFD variant of page 2 into an AdvancedCapabilitiesPageContent with crank-length
 * flags, interoperable capabilities and custom capabilities, then pushes it synchronously to
 * Results subscribers. Three groups of masks are read, each against its own payload bytes. Every
 * boolean is derived the same way: it is true when its bit is clear.
 */
using System;
using System.Reactive.Linq;
using ElneTia.Devices.HAL.ANT;
using ElneTia.Devices.Platform.ANT.Handlers;
using System.Reactive.Subjects;
using ElneTia.Devices.Extensions;

namespace ElneTia.Devices.Platform.ANT.Pages
{
    /// <summary>
    /// In this page, we must reset flags in byte 2 and 5 BEFORE setting flags in byte 1 and 4 (the ACTUAL supported and enabled).
    /// Otherwise, flags will fail to be set
    /// </summary>
    public class AdvancedCapabilitiesPageHandler : IPageHandler
    {
        private readonly Subject<AdvancedCapabilitiesPageContent>
            _resultsSubject = new Subject<AdvancedCapabilitiesPageContent>();

        public IObservable<AdvancedCapabilitiesPageContent> Results { get { return _resultsSubject; } }

        /// <summary>
        /// These masks apply only to dataPayload[2].
        /// </summary>
        private const byte UsingDefaultCrankLengthPropertiesBit = 0x01;
        private const byte RequiresCrankLengthPropertiesBit = 0x02;

        /// <summary>
        /// These masks apply to the interoperable bytes, dataPayload[4] for supported and
        /// dataPayload[6] for enabled; bits 0x04 and 0x08 are not used.
        /// </summary>
        private const byte Transmit4HzInteroperableCapabilitiesBit = 0x01;
        private const byte Transmit8HzInteroperableCapabilitiesBit = 0x02;

        private const byte AutoZeroInteroperableCapabilitiesBit = 0x10;
        private const byte AutoCrankLengthInteroperableCapabilitiesBit = 0x20;
        private const byte TorqueEffectivenessAndPedalSmoothnessPagesInteroperableCapabilitiesBit = 0x40;

        /// <summary>
        /// These masks apply to the custom bytes, dataPayload[5] for supported and dataPayload[7]
        /// for enabled. They reuse numeric values from the groups above but test different bytes.
        /// </summary>
        private const byte PowerPhaseGarminCustomCapabilitiesBit = 0x01;
        private const byte RiderPositionGarminCustomCapabilitiesBit = 0x02;
        private const byte PlatformCenterOffsetGarminCustomCapabilitiesBit = 0x04;

        /// <summary>
        /// This page handler assumes device is GarminFec
        /// </summary>
        public bool CanHandle(AntResponse antResponse, byte pageNumber)
        {
            // A value of 0xFD in MessageContents[2] separates this handler from the 0xFE and 1
            // variants of page 2.
            return pageNumber == 2 && antResponse.MessageContents[2] == 0xFD; //garmin uses 0xFD
        }

        public void Handle(AntResponse antResponse, byte[] dataPayload, AbstractAntNonAndroidDevice device)
        {
            // dataPayload must hold at least eight bytes; bytes 0, 1 and 3 are not read.
            var defaultCrankLengthFlags = dataPayload[2];

            var interopSupportedFlags = dataPayload[4];
            var garminSupportedFlags = dataPayload[5];

            var interopEnabledFlags = dataPayload[6];
            var garminEnabledFlags = dataPayload[7];

            // Example: interopSupportedFlags 0x30 makes AutoZeroSupported and
            // AutoCrankLengthSupported false, while both transmit-rate flags and
            // TorqueEffectivenessAndPedalSmoothnessPagesSupported stay true. A
            // defaultCrankLengthFlags of 0x00 makes both crank-length properties true.
            _resultsSubject.OnNext(
                new AdvancedCapabilitiesPageContent
                {
                    UsingDefaultCrankLength = (defaultCrankLengthFlags & UsingDefaultCrankLengthPropertiesBit) == 0,
                    RequiresCrankLength = (defaultCrankLengthFlags & RequiresCrankLengthPropertiesBit) == 0,

                    TransmitAt4HzSupported = (interopSupportedFlags & Transmit4HzInteroperableCapabilitiesBit) == 0,
                    TransmitAt8HzSupported = (interopSupportedFlags & Transmit8HzInteroperableCapabilitiesBit) == 0,
                    AutoZeroSupported = (interopSupportedFlags & AutoZeroInteroperableCapabilitiesBit) == 0,
                    AutoCrankLengthSupported = (interopSupportedFlags & AutoCrankLengthInteroperableCapabilitiesBit) == 0,
                    TorqueEffectivenessAndPedalSmoothnessPagesSupported = (interopSupportedFlags & TorqueEffectivenessAndPedalSmoothnessPagesInteroperableCapabilitiesBit) == 0,

                    TransmitAt4HzEnabled = (interopEnabledFlags & Transmit4HzInteroperableCapabilitiesBit) == 0,
                    TransmitAt8HzEnabled = (interopEnabledFlags & Transmit8HzInteroperableCapabilitiesBit) == 0,
                    AutoZeroEnabled = (interopEnabledFlags & AutoZeroInteroperableCapabilitiesBit) == 0,
                    AutoCrankLengthEnabled = (interopEnabledFlags & AutoCrankLengthInteroperableCapabilitiesBit) == 0,
                    TorqueEffectivenessAndPedalSmoothnessPagesEnabled = (interopEnabledFlags & TorqueEffectivenessAndPedalSmoothnessPagesInteroperableCapabilitiesBit) == 0,

                    GarminOnly_PowerPhaseSupported = (garminSupportedFlags & PowerPhaseGarminCustomCapabilitiesBit) == 0,
                    GarminOnly_RiderPositionSupported = (garminSupportedFlags & RiderPositionGarminCustomCapabilitiesBit) == 0,
                    GarminOnly_PlatformCenterOffsetSupported = (garminSupportedFlags & PlatformCenterOffsetGarminCustomCapabilitiesBit) == 0,

                    GarminOnly_PowerPhaseEnabled = (garminEnabledFlags & PowerPhaseGarminCustomCapabilitiesBit) == 0,
                    GarminOnly_RiderPositionEnabled = (garminEnabledFlags & RiderPositionGarminCustomCapabilitiesBit) == 0,
                    GarminOnly_PlatformCenterOffsetEnabled = (garminEnabledFlags & PlatformCenterOffsetGarminCustomCapabilitiesBit) == 0
                }
                );
        }        
    }
}
