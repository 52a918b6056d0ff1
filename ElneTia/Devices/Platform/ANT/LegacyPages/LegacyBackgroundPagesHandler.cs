/*
 * Base decoder for legacy ANT sensor pages. It reports manufacturer id, product id and battery
 * level from background pages to callbacks. Subclasses call HandlePage first and then read their
 * own data bytes.
 */
using System;

namespace ElneTia.Devices.Platform.ANT.LegacyPages
{
    public class LegacyBackgroundPagesHandler
    {
        private readonly Action<int> _manufacturerIdHandler;
        private readonly Action<int> _productIdHandler;
        private readonly Action<double?> _batteryLevelHandler;
        /// <summary>
        /// Once any page has the high bit of byte 0 set, this stays true for the life of the
        /// instance. Until then no background page is decoded.
        /// </summary>
        private bool _sawToggleBit = false;

        public LegacyBackgroundPagesHandler(Action<int> manufacturerIdHandler, Action<int> productIdHandler,
            Action<double?> batteryLevelHandler)
        {
            _manufacturerIdHandler = manufacturerIdHandler;
            _productIdHandler = productIdHandler;
            _batteryLevelHandler = batteryLevelHandler;
        }

        public virtual void HandlePage(byte[] page)
        {

            if ((page[0] & 0x80) != 0)
            {
                _sawToggleBit = true;
            }

            if (!_sawToggleBit)
            {
                return;
            }

            // The low seven bits give the page number, so 0x87 gives page 7.
            var pageNumber = page[0] & ~0x80;
            if (pageNumber == 2)
            {
                _manufacturerIdHandler(page[1]);
            }

            if (pageNumber == 3)
            {
                _productIdHandler(page[3]);
            }

            if (pageNumber == 7 && page[1] != 255)
            {
                // Byte 1 is scaled to a fraction, so 80 gives 0.8. A value of 255 is skipped and
                // no level is sent.
                _batteryLevelHandler(page[1] / 100.0);
            }
        }
    }
}
