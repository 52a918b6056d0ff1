/*
 * Device with no sensor of its own. It turns speed updates from the controller into power, using
 * the assigned trainer's virtual-power conversion, and publishes them as power updates. The same
 * power stream is fed back into the controller through SendDevicePowerUpdate. Connecting goes
 * straight to the connected state, and leaving that state publishes a null power update.
 */
namespace ElneTia.Devices.Client
{
    using System.Collections.Generic;
    using System.Reactive;
    using System.Reactive.Linq;
    using System.Reactive.Subjects;
    using Interfaces;
    using Interfaces.Devices;
    using Interfaces.Enum;
    using Shared.Services.Interfaces.Enums;
    using Extensions;
    using System;

    public class VirtualPowerDevice : AbstractDevice, IVirtualPowerDevice
    {
        /// <summary>
        /// Last speed received, or null when the update or its value was null.
        /// </summary>
        private double? _currentSpeed;

        /// <summary>
        /// A plain Subject: an update published before anyone subscribes is not replayed.
        /// </summary>
        private readonly ISubject<IDeviceUpdate<IPowerDevice, int?>> _powerSubject 
            = new Subject<IDeviceUpdate<IPowerDevice, int?>>();

        public VirtualPowerDevice(IDeviceService deviceService, IDeviceScheduler deviceScheduler) : base(
            "virtual-power"
            , deviceService
            , "Virtual Power"
            , NetworkType.Any
            , SensorType.VirtualPower
            , DeviceCategory.VirtualPower
            , deviceScheduler
            )
        {
        }

        public IObservable<IDeviceUpdate<IPowerDevice, int?>> PowerUpdated => _powerSubject;
        public ITrainer Trainer { get; set; }
        public string SourceString => Trainer?.Description;

        protected override IEnumerable<IDisposable> SubscribeToSubjects(DeviceController deviceController)
        {
            yield return deviceController.SpeedUpdated.Subscribe(
                speedUpdate =>
                {
                    // A null update counts as no speed, which gives a null power rather than 0.
                    var speed = _currentSpeed = speedUpdate?.Value;

                    // For example, with a trainer whose GetVirtualPower maps 30 km/h to 250, a 30
                    // km/h update publishes 250.
                    _powerSubject.OnNext(DeviceController.GeneratePowerUpdate(
                        this,
                        speed.HasValue ? GetPowerFromSpeed(speed.Value) : (int?) null
                        ));
                });

            // Forwards this device's own power updates to the controller. That includes the null
            // published on leaving the connected state, while this subscription is still live.
            yield return PowerUpdated.Subscribe(deviceController.SendDevicePowerUpdate);
        }

        protected override void OnLeavingConnectedState()
        {
            base.OnLeavingConnectedState();
            // Publishes null power so the last computed value doesn't remain the current reading
            // after disconnecting.
            _powerSubject.OnNext(DeviceController.GeneratePowerUpdate(this, null));
        }

        public override string FriendlyId => null;

        /// <summary>
        /// There is no handshake: the device becomes connected right away.
        /// </summary>
        public override void Connect()
        {
            TransitionToConnected();
        }

        /// <summary>
        /// With no trainer assigned this returns 0, so a known speed then yields 0 rather than
        /// null.
        /// </summary>
        public int GetPowerFromSpeed(double kmh)
        {
            return Trainer?.GetVirtualPower(kmh) ?? 0;
        }
    }
}
