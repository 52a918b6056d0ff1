/*
 * Wraps a cycling power sensor. A measurement characteristic turns notifications into power,
 * cadence and speed values, which are republished through the base class subjects. A control point
 * characteristic runs zero-offset calibration. Calibrate sets IsCalibrating, asks the control
 * point to start and signals readiness; the control point's result then goes to the completion or
 * failure path, and both paths clear IsCalibrating and signal not ready. Leaving the connected
 * state during a calibration counts as a failure with a null result, and SubscribeToSubjects
 * forwards the three update streams to a controller.
 */
using ElneTia.Devices.Client;
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Devices.Client.Interfaces.Devices;
using ElneTia.Devices.Client.Interfaces.Enum;
using ElneTia.Devices.Client.Interfaces.WellKnown;
using ElneTia.Devices.Platform.Bluetooth.Devices.Characteristics;
using ElneTia.Devices.Platform.Bluetooth.Interfaces;
using ElneTia.Interfaces.Attributes;
using ElneTia.Shared.Services.Interfaces.Enums;
using System;
using System.Collections.Generic;
using System.Reactive.Subjects;

namespace ElneTia.Devices.Platform.Bluetooth.Devices
{
   /// <summary>
   /// Adds zero calibration and an optional cadence-only output flag on top of the shared cycling
   /// power base.
   /// </summary>
   public class CyclingPower : AbstractCyclingPower, IZeroCalibratable, IOptionalCadenceOnlyDevice
   {
      #region Properties

      /// <summary>
      /// When true, each non-null power reading is doubled before it is published, so a reported
      /// 120 W goes out as 240 W; a null reading stays null.
      /// </summary>
      protected bool DoublePower { get; set; }

      #endregion

      #region Private Members

      /// <summary>
      /// Emits only when IsCalibrating actually changes, never when the same value is set again.
      /// </summary>
      private readonly ISubject<bool> _isCalibratingChangedSubject = new Subject<bool>();
      private bool _isCalibrating;
      private readonly ISubject<IZeroCalibrationResult> _calibrationCompletedSubject = new Subject<IZeroCalibrationResult>();
      private readonly ISubject<IZeroCalibrationResult> _calibrationFailureSubject = new Subject<IZeroCalibrationResult>();
      /// <summary>
      /// Emits true when a calibration starts and false when it ends, whether it succeeded or
      /// failed.
      /// </summary>
      private readonly ISubject<bool> _isCalibrationReady = new Subject<bool>();
      private readonly CyclingPowerControlPoint _cyclingPowerControlPoint;

      #endregion

      #region Construction
      public CyclingPower(
          string deviceId,
          string name,
          string advertisingName,
          DeviceService deviceService,
          IBluetoothAdapter hardwareConnector,
          SensorType sensorType,
          DeviceCategory deviceCategory,
          bool doublePower,
          IDeviceScheduler deviceScheduler)
          : base(deviceId, name, advertisingName, deviceService, hardwareConnector, sensorType, deviceCategory, deviceScheduler)
      {
         this.DoublePower = doublePower;
         // The second argument is true only for one exact device name. The wheel circumference is
         // read from the base once, at construction.
         this.CyclingPowerMeasurement = new CyclingPowerMeasurement(this.WheelCircumference, Name == "Misuro B+");

         // Each measurement stream is passed through DeviceController, which wraps the value in an
         // update tagged with this device before it reaches subscribers.
         this.CyclingPowerMeasurement.SpeedUpdated.Subscribe(
             speed => this.SpeedUpdatedSubject.OnNext(DeviceController.GenerateSpeedUpdate(this, speed)));
         this.CyclingPowerMeasurement.CadenceUpdated.Subscribe(
             cadence => this.CadenceUpdatedSubject.OnNext(DeviceController.GenerateCadenceUpdate(this, cadence)));
         this.CyclingPowerMeasurement.PowerUpdated.Subscribe(
             power =>
             {
                 this.PowerUpdatedSubject.OnNext(
                     DeviceController.GeneratePowerUpdate(
                         this,
                         DoublePower
                         ? (power == null ? (int?)null : 2 * power.Value)
                         : power));
             });

         this._cyclingPowerControlPoint = new CyclingPowerControlPoint();
         this._cyclingPowerControlPoint.ZeroCalibrationResult.Subscribe(
             result =>
             {
                 // Any status other than Success is treated as a failure, not just explicit error
                 // statuses.
                 if (result.Status == CalibrationStatus.Success)
                 {
                     this.DoCalibrationComplete(result);
                 }
                 else
                 {
                     this.DoCalibrationFailure(result);
                 }
             });
         // Calibration starts out unavailable for that same exact device name. Otherwise it
         // becomes true only when the control point reports its characteristic missing, and
         // nothing here sets it back to false.
         this.CalibrationUnavaliable = Name == "Misuro B+";
         this._cyclingPowerControlPoint.CharacteristicUnavailable.Subscribe(
            c =>
            {
               this.CalibrationUnavaliable = true; 
            });
         // The device exposes exactly these two characteristics: measurement first, then the
         // control point.
         this.Characteristics = new List<ICharacteristic>
         {
             this.CyclingPowerMeasurement,
             _cyclingPowerControlPoint
         };
      }
      #endregion

      #region Disconnect Handling

      protected override void OnLeavingConnectedState()
      {
         base.OnLeavingConnectedState();

         // Without this, a disconnect during calibration would leave IsCalibrating stuck at true,
         // and every later Calibrate call would return early.
         if (IsCalibrating)
         {
            DoCalibrationFailure(null);
         }
      }
      #endregion

      #region Calibrations Completions

      /// <summary>
      /// The UTC time and the result's offset are stored before listeners are notified, so
      /// ZeroCalibrationCompleted subscribers already see the new LastCalibration and Offset.
      /// </summary>
      internal void DoCalibrationComplete(IZeroCalibrationResult result)
      {
         IsCalibrating = false;
         this.LastCalibration = DateTime.UtcNow;
         this.Offset = result.Offset;
         _calibrationCompletedSubject.OnNext(result);
         _isCalibrationReady.OnNext(false);
      }

      /// <summary>
      /// The result may be null, as it is on cancel or disconnect, so failure subscribers must
      /// handle a null value.
      /// </summary>
      internal void DoCalibrationFailure(IZeroCalibrationResult result)
      {
         IsCalibrating = false;
         _calibrationFailureSubject.OnNext(result);
         _isCalibrationReady.OnNext(false);
      }
      #endregion

      public void Calibrate()
      {
         // Prevents overlapping calibrations: a second call while one is running does nothing.
         if (IsCalibrating)
         {
            return;
         }
         // The flag is set before the request goes out, so a result that arrives quickly still
         // finds IsCalibrating true and can clear it.
         IsCalibrating = true;
         _cyclingPowerControlPoint.InitZeroOffsetCalibration();
         this._isCalibrationReady.OnNext(true);
      }

      public void CancelCalibration()
      {
         // Cancelling reuses the failure path with a null result, even when no calibration is
         // running.
         this.DoCalibrationFailure(null);
      }
      #region Calibratable Properties
      public float CalibrateReadySpeed => 38.62f;

      public bool IsCalibrating
      {
         get => _isCalibrating;
         set
         {
            if (_isCalibrating != value)
            {
               // The field is assigned inside the OnNext argument, so it already holds the new
               // value by the time listeners receive that value.
               _isCalibratingChangedSubject.OnNext((_isCalibrating = value));
            }
         }
      }

      public IObservable<bool> IsCalibratingChanged => _isCalibratingChangedSubject;

      /// <summary>
      /// Each Calibration/ZeroCalibration pair exposes the same subject, once under the general
      /// result type and once under the zero-specific type.
      /// </summary>
      public IObservable<ICalibrationResult> CalibrationCompleted => _calibrationCompletedSubject;

      public IObservable<IZeroCalibrationResult> ZeroCalibrationCompleted => _calibrationCompletedSubject;

      public IObservable<ICalibrationResult> CalibrationFailure => _calibrationFailureSubject;
      public IObservable<IZeroCalibrationResult> ZeroCalibrationFailure => _calibrationFailureSubject;

      public bool CalibrationUnavaliable { get; set; } 

      public DateTime LastCalibration { get; private set; }

      public bool? IsCalibrationSupported => true;

      public IObservable<bool> IsCalibrationReady => this._isCalibrationReady; 

      public int? Offset { get; set; }

      public AutoZeroStatus AutoZeroStatus { get; }

      #endregion

      #region Update Handling
      /// <summary>
      /// This is an iterator, so nothing is subscribed until the caller enumerates the sequence;
      /// the caller owns each yielded disposable.
      /// </summary>
      protected override IEnumerable<IDisposable> SubscribeToSubjects(DeviceController deviceController)
      {
         yield return this.PowerUpdated.Subscribe(deviceController.SendDevicePowerUpdate);
         yield return this.CadenceUpdated.Subscribe(deviceController.SendDeviceCadenceUpdate);
         yield return this.SpeedUpdated.Subscribe(deviceController.SendDeviceSpeedUpdate);
      }
      #endregion
      public bool OutputCadenceOnly { get; set; }
   }
}
