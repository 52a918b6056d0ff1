/*
 * Provides a base class that watches connected devices of one calibratable type for calibration
 * results. When a matching device connects, the subclass's Subscribe hook is attached once per
 * device instance and tracked in a dictionary. The subscription is handed to Register, and later
 * to Deregister when the device is reported not connected. Subclasses implement
 * OnCalibrationComplete and can use GetSavedDevice to find the stored device record for the
 * current member.
 */
using System;
using System.Collections.Generic;
using ElneTia.Client.Domain;
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Devices.Client.Interfaces.Devices;
using ElneTia.Interfaces;

namespace ElneTia.Client.Services
{
    public abstract class CalibrationHandler<TCalibratable, TResult> : DeviceServiceStateHandler where TCalibratable : class, ICalibratable
    {
        private readonly Interfaces.IDevicePersistence _devicePersistence;
        private IDeviceService _deviceService;
        protected abstract void OnCalibrationComplete(TCalibratable spindownCalibratable, TResult result);
        protected abstract IDisposable Subscribe(TCalibratable calibratable);
        /// <summary>
        /// Resolved through GetDependency on first use and cached in _deviceService after that.
        /// </summary>
        public IDeviceService DeviceService => _deviceService ?? (_deviceService = this.GetDependency<IDeviceService>());

        /// <summary>
        /// Keyed by device instance. Guarded by _syncRoot so connect and disconnect notifications
        /// cannot both change it at the same moment.
        /// </summary>
        private readonly IDictionary<ICalibratable, IDisposable> _disposables = new Dictionary<ICalibratable, IDisposable>();
        private readonly object _syncRoot = new object();

        protected CalibrationHandler(IAccessor accessor, Interfaces.IDevicePersistence devicePersistence) : base(accessor) 
        {
            _devicePersistence = devicePersistence;
        }

        public override void OnDeviceConnected(ElneTia.Devices.Client.Interfaces.IDevice device)
        {
            // Devices of any other type are ignored.
            if (!(device is TCalibratable calibratable)) return;

            lock (_syncRoot)
            {
                // A repeated connect notification for a device already tracked is ignored, so no
                // second subscription is created.
                if (_disposables.ContainsKey(calibratable)) return;

                var disposable = Subscribe(calibratable);
                Register(disposable);
                _disposables.Add(calibratable, disposable);
            }
        }

        public override void OnDeviceNotConnected(ElneTia.Devices.Client.Interfaces.IDevice device)
        {
            // Matches any ICalibratable, not just TCalibratable. Devices that were never tracked
            // simply fail the ContainsKey check.
            if (!(device is ICalibratable calibratable)) return;

            lock (_syncRoot)
            {
                if (!_disposables.ContainsKey(calibratable)) return;

                Deregister(_disposables[calibratable], false);
                _disposables.Remove(calibratable);
            }
        }

        protected Device GetSavedDevice(ElneTia.Devices.Client.Interfaces.IDevice device)
        {
            var member = Member;

            // Throws when no member is set, so callers inside result callbacks need a signed-in
            // member.
            if (member == null) throw new InvalidOperationException("Member no longer exists.");

            return _devicePersistence.GetDevice(device.Id, member.Id);
        }
    }
}
