/*
 * Shared base for the Kinetic notification characteristics: subclasses decode payloads in
 * HandleAttributeReceived and push the results into the protected subjects, which callers see only
 * as read-only observables. SystemId is assigned from outside and can be read only by subclasses,
 * which use it to gate or decode their data.
 */
using System;
using System.Reactive.Subjects;
using ElneTia.Devices.Client.Interfaces.Devices;
using ElneTia.Devices.Platform.Bluetooth.Interfaces;

namespace ElneTia.Devices.Platform.Bluetooth.Devices.Characteristics
{
    public abstract class KineticCharacteristic : INeedsNotifications
    {
        public abstract byte[] Uuid { get; }
        public abstract byte[] ServiceUuid { get; }
        public abstract void HandleAttributeReceived(IAttribute attribute);

        /// <summary>
        /// These are plain subjects that keep no history, so a subscriber attaching after a value
        /// was pushed never receives that value.
        /// </summary>
        protected readonly ISubject<IKineticSpindownResult> SpindownResultSubject =
            new Subject<IKineticSpindownResult>();

        public IObservable<IKineticSpindownResult> SpindownResultResult => SpindownResultSubject;

        protected readonly ISubject<double?> SpeedUpdatedSubject = new Subject<double?>();
        public IObservable<double?> SpeedUpdated => SpeedUpdatedSubject;

        protected readonly ISubject<int?> CadenceUpdatedSubject = new Subject<int?>();
        public IObservable<int?> CadenceUpdated => CadenceUpdatedSubject;

        protected readonly ISubject<int?> PowerUpdatedSubject = new Subject<int?>();
        public IObservable<int?> PowerUpdated => PowerUpdatedSubject;

        protected readonly ISubject<bool> IsCalibrationReadySubject = new Subject<bool>();
        public IObservable<bool> IsCalibrationReady => IsCalibrationReadySubject;

        public byte[] SystemId { protected get; set; }

        public bool IsOptional => false;

        public void SetUnavailable()
        {
        }
    }
}
