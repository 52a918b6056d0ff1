/*
 * Drives a smart trainer that reports through the standard cycling power measurement and accepts
 * commands through a vendor control point. Power is clamped so that negative or null readings
 * publish as zero. Speed uses a wheel circumference scaled down for certain model names, both at
 * construction and on every later set. Trainer modes from the controller arrive at SetTrainerMode,
 * which passes this device to the mode's SetMode. For one model name, mode sends are limited to
 * one every three seconds, and only the newest pending mode is applied.
 */
using ElneTia.Devices.Client;
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Devices.Client.Interfaces.Devices;
using ElneTia.Devices.Client.Interfaces.Enum;
using ElneTia.Devices.Client.Interfaces.WellKnown;
using ElneTia.Devices.Client.TrainerModes;
using ElneTia.Devices.Platform.Bluetooth.Devices.Characteristics;
using ElneTia.Devices.Platform.Bluetooth.Interfaces;
using ElneTia.Shared.Services.Interfaces.Enums;
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace ElneTia.Devices.Platform.Bluetooth.Devices
{
   /// <summary>
   /// A trainer that supports erg and resistance modes through the vendor control point.
   /// </summary>
   public class Elite : AbstractCyclingPower, ITrainerDevice
   {
      #region Explicit Properties
      public TrainerMode[] SupportedModes => new[] { TrainerMode.Erg, TrainerMode.Resistance };
      public ITrainerMode CurrentTrainerMode { get; private set; }

      /// <summary>
      /// A unit named DR starts tests at resistance scale 0.1; every other name starts at 0.5.
      /// </summary>
      public ITrainerMode DefaultTestMode => Name == "DR" ? new ResistanceMode(0.1f) : new ResistanceMode(0.5f);

      public int TrainerTimeOffset => 1;

      public ushort DefaultErgPower => 50;

      /// <summary>
      /// Fires only from the immediate path in SetTrainerMode. The throttled path updates
      /// CurrentTrainerMode without emitting here.
      /// </summary>
      private readonly ISubject<ITrainerMode> _trainerModeChangedSubject = new Subject<ITrainerMode>();

      #endregion

      #region Private Members
      private readonly EliteControlPoint _eliteControlPoint;
      #endregion

      #region Construction
      public Elite(string deviceId, string name, string advertisingName, DeviceService deviceService, IBluetoothAdapter hardwareConnector, IDeviceScheduler deviceScheduler)
          : base(deviceId, name, advertisingName, deviceService, hardwareConnector, SensorType.Trainer, DeviceCategory.Trainer, deviceScheduler)
      {
         // The circumference must be adjusted before the measurement is built, because the
         // measurement takes it at construction. It is stored on the base at the end.
         var circumference = GetAdjustedCircumference(SpeedDeviceConstants.DefaultWheelCircumference);
         this.CyclingPowerMeasurement = new CyclingPowerMeasurement(circumference, false);
         this.CyclingPowerMeasurement.PowerUpdated.Subscribe(
             power => PowerUpdatedSubject.OnNext(DeviceController.GeneratePowerUpdate(this, power > 0 ? power : 0)));
         this.CyclingPowerMeasurement.SpeedUpdated.Subscribe(
             (speed) => this.SpeedUpdatedSubject.OnNext(DeviceController.GenerateSpeedUpdate(this, speed)));
         this.CyclingPowerMeasurement.CadenceUpdated.Subscribe(
             cadence => this.CadenceUpdatedSubject.OnNext(DeviceController.GenerateCadenceUpdate(this, cadence)));

         this._eliteControlPoint = new EliteControlPoint();
         this.Characteristics = new List<ICharacteristic>
         {
             this.CyclingPowerMeasurement,
             _eliteControlPoint
         };
         // Assigned directly instead of through SetWheelCircumference, which would divide the
         // already adjusted value a second time.
         WheelCircumference = circumference;
      }
      #endregion

      /// <summary>
      /// Every circumference set from outside is scaled first. For example, 2.096 on a unit named
      /// TM becomes about 0.119.
      /// </summary>
      public override void SetWheelCircumference(double value)
      {
         base.SetWheelCircumference(GetAdjustedCircumference(value));
      }

      private double GetAdjustedCircumference(double cicrumference)
      {
         double newCircumference = cicrumference;
         // Names must match exactly, case included; any other name keeps the value unchanged.
         if (Name == "TM")
         {
            newCircumference = newCircumference / 17.6;
         }
         if (Name == "RX" || Name == "RM")
         {
            newCircumference = newCircumference / 25.34;
         }
         return newCircumference;
      }

      public void SetTrainerMode(ITrainerMode trainerMode)
      {
         // A null mode is ignored and the current mode stays in place.
         if (trainerMode == null)
            return;

         // Only the exact name RX goes through the throttled path.
         if (Name == "RX")
         {
            DelayMode(trainerMode);
         }
         else
         {
            trainerMode.SetMode(this);
            CurrentTrainerMode = trainerMode;
            _trainerModeChangedSubject.OnNext(trainerMode);
         }
      }
      public IObservable<ITrainerMode> TrainerModeChanged => _trainerModeChangedSubject;
      
      private void DelayMode(ITrainerMode trainerMode)
      {
         lock(_modeSyncRoot)
         {
            // True when the last send was less than three seconds ago. For example, if it was sent
            // at t=5 s and it is now t=6 s, the cutoff is t=3 s, which is before 5, so the mode is
            // deferred.
            if (DateTime.UtcNow.AddSeconds(-3) < _lastModeSent)
            {
               // Only the newest deferred mode is kept; earlier ones that arrive inside the window
               // are overwritten and never sent.
               _lastMode = trainerMode;
               if(_setLastModeCallback == null)
               {
                  // The delay is lastSent minus (now minus 3 s), which is the time left until
                  // three seconds have passed since the last send. Sent at t=5 and now t=6, it
                  // waits 2 s. At most one timer is pending at a time.
                  _setLastModeCallback = Observable.Timer(_lastModeSent - DateTime.UtcNow.AddSeconds(-3)).Subscribe((_) =>
                  {
                     // The callback takes the same lock, so it cannot interleave with a direct
                     // send.
                     lock(_modeSyncRoot)
                     {
                        _setLastModeCallback = null;
                        _lastMode.SetMode(this);
                        CurrentTrainerMode = _lastMode;
                        _lastModeSent = DateTime.UtcNow;
                     }
                  });
               }
               return;
            }
            // A direct send cancels any pending timer, so a stale deferred mode cannot overwrite
            // this newer one later.
            _setLastModeCallback?.Dispose();
            _setLastModeCallback = null;
            trainerMode.SetMode(this); 
            CurrentTrainerMode = trainerMode;
            _lastModeSent = DateTime.UtcNow;
         }
      }
      private ITrainerMode _lastMode;
      private IDisposable _setLastModeCallback;
      private readonly object _modeSyncRoot = new object();
      /// <summary>
      /// MinValue makes the first mode always go out immediately.
      /// </summary>
      private DateTime _lastModeSent = DateTime.MinValue;
     
      public void SetErgMode(IErgMode ergMode)
      {
         // The erg target power goes straight to the control point, and CurrentTrainerMode is
         // updated only after the command.
         _eliteControlPoint.SetLoad(ergMode.Power);  
         CurrentTrainerMode = ergMode;
      }

      public void SetStandardMode(IStandardMode standardMode)
      {  
      }

      public void SetResistanceMode(IResistanceMode resistanceMode)
      {
         _eliteControlPoint.SetResistanceMode(resistanceMode.Scale);
         CurrentTrainerMode = resistanceMode;
      }

      public PowerMatch PowerMatch { get; set; }
      public int MatchOffset { get; set; }

      public void LogSetTrainerMode(ITrainerMode trainerMode)
      {

      }

      #region Update Handling

      protected override IEnumerable<IDisposable> SubscribeToSubjects(DeviceController deviceController)
      {
         // Mode changes are observed on a task pool scheduler. The handler ignores the emitted
         // value and reads the controller's current TrainerMode instead.
         yield return deviceController.TrainerModeChanged.ObserveOn(_deviceScheduler.GetTaskPoolScheduler()).Subscribe(
             (trainerMode) => SetTrainerMode(deviceController.TrainerMode));
         yield return this.PowerUpdated.Subscribe(deviceController.SendDevicePowerUpdate);
         yield return this.CadenceUpdated.Subscribe(deviceController.SendDeviceCadenceUpdate);
         yield return this.SpeedUpdated.Subscribe(deviceController.SendDeviceSpeedUpdate);
      }
      #endregion
   }
}
