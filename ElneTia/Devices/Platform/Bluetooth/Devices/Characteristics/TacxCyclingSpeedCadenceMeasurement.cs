using System;
using System.Reactive;
using System.Reactive.Subjects;

namespace ElneTia.Devices.Platform.Bluetooth.Devices.Characteristics
{
    /// <summary>
    /// The speed and cadence measurement as a Tacx trainer offers it: optional, since newer
    /// firmware drops it, and Unavailable tells the device to take speed from FE-C instead.
    /// </summary>
    public class TacxCyclingSpeedCadenceMeasurement : CyclingSpeedCadenceMeasurement
    {
        private readonly ISubject<Unit> _unavailableSubject = new Subject<Unit>();

        public TacxCyclingSpeedCadenceMeasurement(double wheelCircumference) : base(wheelCircumference)
        {
        }

        public IObservable<Unit> Unavailable => _unavailableSubject;

        public override bool IsOptional => true;

        public override void SetUnavailable()
        {
            _unavailableSubject.OnNext(Unit.Default);
        }
    }
}
