/*
 * Pairs an ANT device with a Bluetooth device when any of the listed heuristics judges them
 * matched. GetDeviceMatch takes the ANT-typed and the Bluetooth-typed device from the two
 * arguments in either order. It runs the heuristics in turn and wraps the pair in a
 * DualbandMatchedResult on the first match, or returns null.
 */
using System.Linq;
using ElneTia.Devices.Client.DualbandDetection.Detectors;
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Devices.Platform.ANT;
using ElneTia.Devices.Platform.Bluetooth;

namespace ElneTia.Devices.Client.DualbandDetection
{
  public class DualbandDetector : IDualbandDetector
  {
    private readonly IDualbandDetectionHeuristic[] _detectors = new IDualbandDetectionHeuristic[]
    {
      new DualbandDetectorForAntDeviceFriendlyNameInBluetoothName(),
      new DeveloperDevicesWithHardcodedIds()
    };

    public DualbandMatchedResult GetDeviceMatch(IDevice device1, IDevice device2)
    {
      var antDevice = device1 as AbstractAntDevice ?? device2 as AbstractAntDevice;
      var bluetoothDevice = device1 as AbstractBluetoothDevice ?? device2 as AbstractBluetoothDevice;
      // A pair without one device of each kind returns null, for example two ANT devices.
      if (antDevice == null || bluetoothDevice == null) return null;

      if (_detectors.Any(d => d.AreDevicesMatched(antDevice, bluetoothDevice)))
        return new DualbandMatchedResult(antDevice, bluetoothDevice);
      return null;
    }
  }

  public class DualbandMatchedResult
  {
    public DualbandMatchedResult(AbstractAntDevice antDevice,
      AbstractBluetoothDevice bluetoothDevice)
    {
      AntDevice = antDevice;
      BluetoothDevice = bluetoothDevice;
    }

    public AbstractAntDevice AntDevice { get; }
    public AbstractBluetoothDevice BluetoothDevice { get; }
  }
}
