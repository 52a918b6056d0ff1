/*
 * Accepts pages 0x01 and 0xF0 and forwards the payload and device to the first calibration page
 * object whose CanHandle accepts dataPayload[1].
 */
using System.Linq;
using System.Collections.Generic;
using ElneTia.Devices.Platform.ANT.Handlers;
using ElneTia.Devices.Platform.ANT.Pages.CalibrationPages;

namespace ElneTia.Devices.Platform.ANT.Pages
{
    public class CalibrationPageHandler : IPageHandler
    {
        /// <summary>
        /// List order decides which page object wins when more than one accepts the same
        /// dataPayload[1] value.
        /// </summary>
        private readonly IList<ICalibrationPage> _calibrationPageHandlers = new List<ICalibrationPage>()
                                                                            {
                                                                                new KickrCalibrationPage(),
                                                                                new CtfCalibrationPage(),
                                                                                new FecCalibrationPage(),
                                                                                new FailureCalibrationPage(),
                                                                                new SuccessCalibrationPage()
                                                                            };

        public bool CanHandle(AntResponse antResponse, byte pageNumber)
        {
            return (pageNumber == 0x01 || pageNumber == 0xF0);
        }

        public void Handle(AntResponse antResponse, byte[] dataPayload, AbstractAntNonAndroidDevice device)
        {
            // A dataPayload[1] value that no page object accepts is dropped without error or
            // callback.
            var handler = _calibrationPageHandlers.FirstOrDefault(ph => ph.CanHandle(dataPayload[1]));
            if (handler != null)
            {
                handler.Handle(dataPayload, device);
            }
        }
    }
}
