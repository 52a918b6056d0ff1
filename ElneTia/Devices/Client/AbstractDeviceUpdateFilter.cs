/*
 * Decides which device's updates pass through when several devices report the same kind of value.
 * Filter records every update's value per device. It then accepts an update from the same device
 * as the last accepted one; any other update goes to the subclass's FilterInternal and is
 * remembered only if accepted. Initialize must run before NotAccidentalPairing, which reads the
 * controller's device list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElneTia.Devices.Client.Interfaces;

namespace ElneTia.Devices.Client
{
    public abstract class AbstractDeviceUpdateFilter<TKey, TValue> : IDeviceUpdateFilter<TKey, TValue>
        where TKey : class, IDevice
    {
        private readonly object                       _syncRoot                   = new object();
        private readonly IDictionary<TKey, TValue> _lastValues = new Dictionary<TKey, TValue>();
        protected        IDeviceController         _deviceController;

        protected IDeviceUpdate<TKey, TValue> LastUpdate { get; private set; }

        protected virtual IDictionary<TKey, TValue> LastValues
        {
            get
            {
                lock (_syncRoot)
                {
                    // Returns a copy taken under the lock, so callers can enumerate it while new
                    // updates arrive.
                    return new Dictionary<TKey, TValue>(_lastValues);
                }
            }
        }

        public IDeviceUpdateFilter<TKey, TValue> Initialize(IDeviceController controller)
        {
            _deviceController = controller;
            return this;
        }

        public bool Filter(IDeviceUpdate<TKey, TValue> update)
        {
            UpdateLastValues(update);
            // TKey is a class, so this is a reference comparison. On the first update LastUpdate
            // is null, so the update always goes to FilterInternal.
            if (update.Device == LastUpdate?.Device)
            {
                LastUpdate = update; //same device as last, just store the last update
                return true;
            }

            if (FilterInternal(update))
            {
                LastUpdate = update;
                return true;
            }

            return false;
        }

        protected abstract bool FilterInternal(IDeviceUpdate<TKey, TValue> update);

        /// <summary>
        /// True when priorityDevice appears earlier in the controller's list than
        /// subordinateDevice. With list [A, B], (A, B) gives true and (B, A) gives false. A missing
        /// device has index -1: a missing priority device with a present subordinate gives true,
        /// and both missing gives false.
        /// </summary>
        protected bool NotAccidentalPairing(IDevice priorityDevice, IDevice subordinateDevice)
        {
            var srList = _deviceController.GetDevices<IDevice>().ToList(); //should already be sorted newest at top, not sure if it's worth depending on this
            var indexOfSr = srList.IndexOf(priorityDevice);
            var indexOfPm = srList.IndexOf(subordinateDevice);

            return indexOfSr < indexOfPm; //same type of device was connected more recently than this one
        }

        private void UpdateLastValues(IDeviceUpdate<TKey, TValue> update)
        {
            lock (_syncRoot)
            {
                // Adds or overwrites, so each device keeps only its most recent value.
                if (_lastValues.ContainsKey(update.Device))
                {
                    _lastValues[update.Device] = update.Value;
                }
                else
                {
                    _lastValues.Add(update.Device, update.Value);
                }
            }
        }
    }
}
