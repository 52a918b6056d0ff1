/*
 * Decodes product information pages (0x51) into model number, hardware revision and serial number,
 * and hands them to the callback given at construction. Bytes 2 and 3 are passed through
 * unchanged, and the serial comes from bytes 4-7.
 */
using System;
using ElneTia.Devices.HAL.ANT;
using ElneTia.Devices.Platform.ANT.Handlers;

namespace ElneTia.Devices.Platform.ANT.Pages
{
    public class ProductInfoDataPageHandler : IPageHandler
    {
        private readonly Action<ProductInfoDataPageContent> _callback;

        public ProductInfoDataPageHandler(Action<ProductInfoDataPageContent> callback)
        {
            _callback = callback;
        }

        public bool CanHandle(AntResponse antResponse, byte pageNumber)
        {
            return pageNumber == 0x51;
        }

        public void Handle(AntResponse antResponse, byte[] dataPayload, AbstractAntNonAndroidDevice device)
        {
            var modelNumber = dataPayload[2];
            var hwRevision = dataPayload[3];
            // BitConverter reads bytes 4-7 in the machine's byte order and returns a signed value,
            // so if the top byte is 0x80 or higher on a little-endian machine, the serial is
            // negative.
            var serialNumber = BitConverter.ToInt32(dataPayload, 4);

            _callback(new ProductInfoDataPageContent(serialNumber, hwRevision, modelNumber));
        }
    }
}
