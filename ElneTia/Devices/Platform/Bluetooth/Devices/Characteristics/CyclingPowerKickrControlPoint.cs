using System;
using System.Reactive.Subjects;
using ElneTia.Devices.Client;
using ElneTia.Devices.Client.Interfaces.Devices;
using ElneTia.Devices.Platform.ANT.Pages.CalibrationPages;
using ElneTia.Devices.Platform.Bluetooth.Interfaces;
using ElneTia.Shared.Services.Interfaces.Enums;
using OpCode = ElneTia.Devices.Platform.ANT.AntKickrReferenceLibrary.ANTMessageID;

namespace ElneTia.Devices.Platform.Bluetooth.Devices.Characteristics
{
    /// <summary>
    /// Kickr trainer modes and spindown over the Wahoo control point, with the op codes and value
    /// layouts of the ANT Kickr messages.
    /// </summary>
    public class CyclingPowerKickrControlPoint : CyclingPowerWahooControlPoint
    {
        private readonly ISubject<bool> _isCalibrationReadySubject = new Subject<bool>();
        private readonly ISubject<ISpindownResult> _spindownResultSubject = new Subject<ISpindownResult>();

        public IObservable<bool> IsCalibrationReady => _isCalibrationReadySubject;
        public IObservable<ISpindownResult> SpindownResultResult => _spindownResultSubject;

        public void SetLoad(ushort watts)
        {
            WriteToControlPoint(new[] { (byte)OpCode.TargetPower_0x42, (byte)watts, (byte)(watts >> 8) });
        }

        public void SetStandardMode(StandardLevel level)
        {
            WriteToControlPoint(new[] { (byte)OpCode.Standard_0x41, (byte)level });
        }

        /// <summary>
        /// Clamped to 0..1 and inverted like KickrResistanceMode: 1 sends 0, 0 sends 16383.
        /// </summary>
        public void SetResistanceMode(float scale)
        {
            var resistanceValue = (short)((1.0 - Math.Min(Math.Max(scale, 0f), 1f)) * 16383);
            WriteToControlPoint(new[] { (byte)OpCode.BasicResistance_0x40, (byte)resistanceValue, (byte)(resistanceValue >> 8) });
        }

        public void SetTrainerSpindownMode()
        {
            WriteToControlPoint(new[] { (byte)OpCode.CalibrationRequest_0x49 });
        }

        /// <summary>
        /// An acknowledged spindown request means the rider may spin up; the spindown result has
        /// the layout of the ANT response page (time, temperature, offset from byte 2).
        /// </summary>
        public override void HandleAttributeReceived(IAttribute e)
        {
            if (e.Value.Length < 2 || e.Value[0] != (byte)WahooControlPointOpCodes.Reserved02) return;
            if (e.Value[1] == (byte)OpCode.CalibrationRequest_0x49)
            {
                _isCalibrationReadySubject.OnNext(true);
            }
            else if (e.Value[1] == (byte)OpCode.SpindownResult_0x5A && e.Value.Length >= 8)
            {
                _isCalibrationReadySubject.OnNext(false);
                var response = new KickrCalibrationRequestResponse(e.Value);
                _spindownResultSubject.OnNext(new SpindownResult(response.Time, response.Temperature, (ushort)response.Offset, response.Status));
            }
        }
    }
}
