/*
 * Decodes ANT pedal force angle pages: CanHandle accepts pages 224 and 225, then Handle builds a
 * PedalForceAnglePageContent and passes it straight to the callback given at construction.
 */
using System;
using ElneTia.Devices.HAL.ANT;
using ElneTia.Devices.Platform.ANT.Handlers;

namespace ElneTia.Devices.Platform.ANT.Pages
{
    /// <summary>
    /// Handles right (224) and left (225) pedal force angle pages; the page number picks the foot.
    /// </summary>
    public class PedalForceAnglePageHandler : IPageHandler
    {
        private readonly Action<PedalForceAnglePageContent> _callback;

        public PedalForceAnglePageHandler(Action<PedalForceAnglePageContent> callback)
        {
            _callback = callback;
        }

        public bool CanHandle(AntResponse antResponse, byte pageNumber)
        {
            return pageNumber == 224 || pageNumber == 225;
        }

        public void Handle(AntResponse antResponse, byte[] dataPayload, AbstractAntNonAndroidDevice device)
        {
            // Byte 0 holds the page number. The angles are copied raw from bytes 2 to 5. Torque
            // joins byte 6 (low) and byte 7 (high), then divides by 32 using integer division, so
            // 0x40, 0x01 gives 320 / 32 = 10.
            var pontent = new PedalForceAnglePageContent
            {
                IsLeftFoot = dataPayload[0] == 225,
                StartAngleInBinaryRadians = dataPayload[2],
                EndAngleInBinaryRadians = dataPayload[3],
                StartPeakAngleInBinaryRadians = dataPayload[4],
                EndPeakAngleInBinaryRadians = dataPayload[5],
                TorqueInNewtonMetres = (dataPayload[6] | (dataPayload[7] << 8)) / 32
            };
            _callback.Invoke(pontent);
        }
    }
}
