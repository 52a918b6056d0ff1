/*
 * Base for Kinetic control points: commands are not written directly but emitted as
 * WriteToCharacteristicRequest items on WriteToCharacteristic, and whoever subscribes performs the
 * write. Subclasses supply the calibration command bytes, and incoming notifications are ignored.
 */
using System;
using System.Reactive.Subjects;
using ElneTia.Devices.Platform.Bluetooth.Interfaces;

namespace ElneTia.Devices.Platform.Bluetooth.Devices.Characteristics
{
    public abstract class KineticControlPoint : IControlPoint
    {
        public abstract byte[] Uuid { get; }
        public abstract byte[] ServiceUuid { get; }

        public byte[] SystemId { protected get; set; }

        public void HandleAttributeReceived(IAttribute attribute)
        {
        }

        public bool IsOptional => false;

        public void SetUnavailable()
        {
        }

        protected readonly ISubject<WriteToCharacteristicRequest> WriteToCharacteristicSubject =
            new Subject<WriteToCharacteristicRequest>();

        public IObservable<WriteToCharacteristicRequest> WriteToCharacteristic => WriteToCharacteristicSubject;

        /// <summary>
        /// Reads StartCalibrationCommandData at call time, so each call emits whatever the subclass
        /// returns then; with no subscriber attached, the plain subject drops the request.
        /// </summary>
        public void StartCalibration()
        {
            WriteToCharacteristicSubject.OnNext(new WriteToCharacteristicRequest
            {
                Data = StartCalibrationCommandData
            });
        }

        public void StopCalibration()
        {
            WriteToCharacteristicSubject.OnNext(new WriteToCharacteristicRequest
            {
                Data = StopCalibrationCommandData
            });
        }

        public void SetKurtConfig(bool proFlywheel, bool enableSpindown)
        {
        }

        public abstract byte[] StartCalibrationCommandData { get; }
        public abstract byte[] StopCalibrationCommandData { get; }
    }
}
