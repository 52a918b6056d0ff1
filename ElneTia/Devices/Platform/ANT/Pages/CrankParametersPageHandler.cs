/*
 * Publishes the raw crank length, sensor status and capability bytes from the page 2 variant with
 * MessageContents[2] equal to 1. CrankParametersPageContent decodes its flags from those bytes
 * each time a property is read.
 */
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using ElneTia.Devices.Platform.ANT.Handlers;

namespace ElneTia.Devices.Platform.ANT.Pages
{
    public class CrankParametersPageHandler : IPageHandler
    {
        public class CrankParametersPageContent
        {
            public byte CrankLengthValue;
            public byte SensorStatus;
            public byte SensorCapabilities;

            /// <summary>
            /// Bits 2 and 3 form one two-bit field: 01 means the right sensor's software is older
            /// and 10 the left's, while 00 and 11 make both properties false. Example: SensorStatus
            /// 0x34 gives right-older true, left-older false, and both sensors present.
            /// </summary>
            public bool SensorStatusRightSensorSoftwareIsOlder { get { return (SensorStatus & 0b00001100) == 0b00000100; } }
            public bool SensorStatusLeftSensorSoftwareIsOlder { get { return (SensorStatus & 0b00001100) == 0b00001000; } }
            public bool SensorStatusLeftSensorPresent { get { return (SensorStatus & 0b00010000) != 0; } }
            public bool SensorStatusRightSensorPresent { get { return (SensorStatus & 0b00100000) != 0; } }
            public bool SensorCapabilitesAutoCrankLength { get { return (SensorCapabilities & 0b00000001) != 0; } }
        }

        private Subject<CrankParametersPageContent> _crankParameterResults = new Subject<CrankParametersPageContent>();

        public IObservable<CrankParametersPageContent> CrankParametersContent { get { return _crankParameterResults; } }

        /// <summary>
        /// This page handler assumes device is GarminFec
        /// </summary>
        public bool CanHandle(AntResponse antResponse, byte pageNumber)
        {
            return pageNumber == 2 && antResponse.MessageContents[2] == 1;
        }

        public void Handle(AntResponse antResponse, byte[] dataPayload, AbstractAntNonAndroidDevice device)
        {
            _crankParameterResults.OnNext(new CrankParametersPageContent()
            {
                CrankLengthValue = dataPayload[4],
                SensorStatus = dataPayload[5],
                SensorCapabilities = dataPayload[6],
            });
        }
    }
}
