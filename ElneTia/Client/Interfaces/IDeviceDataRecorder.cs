/*
 * Records device data for one ride: set up with a device controller, file store, ride-time
 * callback and member id, then started, stopped and written out under a workout record id.
 */
using System;
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Interfaces;

namespace ElneTia.Client.Interfaces
{
    public interface IDeviceDataRecorder
    {
        void InitializeForSingleRide(IDeviceController deviceController, IFileStore fileStore, Func<TimeSpan> getRideRunningTime, int memberId);
        void Start();
        void Stop();
        void Write(string workoutRecordId);
    }
}
