/*
 * Decodes manufacturer information page 80 and hands hardware revision, manufacturer id and model
 * number to the callback given at construction, once per received page. Bytes 4-5 and 6-7 are read
 * little-endian, so bytes 0x20, 0x00 give 32. Bytes 1 and 2 are not read.
 */
using System;
using ElneTia.Devices.HAL.ANT;
using ElneTia.Devices.Platform.ANT.Handlers;

namespace ElneTia.Devices.Platform.ANT.Pages
{
    public class ManufacturerDataPageHandler : IPageHandler
    {
        private readonly Action<ManufacturerDataPageContent> _callback;

        public ManufacturerDataPageHandler(Action<ManufacturerDataPageContent> callback)
        {
            _callback = callback;
        }

        public bool CanHandle(AntResponse antResponse, byte pageNumber)
        {
            return pageNumber == 80;
        }

        public void Handle(AntResponse antResponse, byte[] dataPayload, AbstractAntNonAndroidDevice device)
        {
            var hardwareRevision = dataPayload[3];
            var manufacturerId = dataPayload[4] | (dataPayload[5] << 8);
            var modelNumber = dataPayload[6] | (dataPayload[7] << 8);
            _callback.Invoke(new ManufacturerDataPageContent(hardwareRevision, manufacturerId, modelNumber));
        }
    }
}
