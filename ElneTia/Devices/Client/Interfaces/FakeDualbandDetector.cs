/*
 * Answers dual-band detection from matches registered in advance. A lookup finds a pair of devices
 * given in either order.
 */
namespace ElneTia.Devices.Client.Interfaces
{
    using System.Collections.Generic;
    using DualbandDetection;

    public class FakeDualbandDetector : IDualbandDetector
    {
        /// <summary>
        /// Guarded by locking the list itself, so registering and lookup can run on different
        /// threads.
        /// </summary>
        private List<DualbandMatchedResult> _fakeMatches = new List<DualbandMatchedResult>();

        public void SetupDeviceMatches(params DualbandMatchedResult[] matches)
        {
            lock (_fakeMatches)
                _fakeMatches.AddRange(matches);
        }

        /// <summary>
        /// Scans in the order matches were added and returns the first hit, or null if none fits.
        /// Devices are compared with ==, which is reference equality for interface-typed values.
        /// </summary>
        public DualbandMatchedResult GetDeviceMatch(IDevice device1, IDevice device2)
        {
            lock (_fakeMatches)
            {
                foreach (var match in _fakeMatches)
                {
                    if (match.AntDevice == device1
                        && match.BluetoothDevice == device2)
                        return match;
                    // The second check lets callers pass the ANT and Bluetooth devices in either
                    // order.
                    if (match.AntDevice == device2
                        && match.BluetoothDevice == device1)
                        return match;
                }
            }
            return null;
        }
    }
}
