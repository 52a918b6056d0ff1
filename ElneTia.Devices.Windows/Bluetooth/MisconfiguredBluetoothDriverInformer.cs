/*
 * Windows Bluetooth pieces: an interface that reports compatibility, a WMI check for the Bluetooth
 * LE enumerator device, and a Bluetooth connector whose operations do nothing.
 */
using System;
using System.Management;
using System.Reactive.Subjects;
using ElneTia.Devices.HAL.Bluetooth.Interfaces;
using ElneTia.Devices.Platform.Blue;
using ElneTia.Devices.Platform.Bluetooth;
using ElneTia.Interfaces;

namespace ElneTia.Devices.Windows.Bluetooth
{
  public interface IBluetoothWindows10CompatibilityChecker
  {
    bool IsCompatible { get; }
  }

  public class WindowsBluetoothChecker
  {
    /// <summary>
    /// The WHERE clause already filters by name; the loop checks the Name property against the same
    /// value again before returning true.
    /// </summary>
    const string WmiBluetoothQuery = "select Name from Win32_PnPEntity WHERE Name = 'Microsoft Bluetooth LE Enumerator'";
    const string WmiPropertyName = "Name";
    const string WmiPropertyValue = "Microsoft Bluetooth LE Enumerator";
    /// <summary>
    /// Static, so the first WMI failure is logged once per process, whoever calls IsAvailable.
    /// </summary>
    private static bool _loggedErrorOnce;
    public static bool IsAvailable()
    {
      try
      {
        // select Name from Win32_PnPEntity WHERE Name = 'Microsoft Bluetooth LE Enumerator'
        using (var searcher = new ManagementObjectSearcher(WmiBluetoothQuery))
        {
          var results = searcher.Get();
          foreach (var result in results)
          {
            var resultName = result.Properties[WmiPropertyName].Value?.ToString();
            if (resultName == WmiPropertyValue)
            {
              // Found the bluetooth device.
              return true;
            }
          }
        }
      }
      catch (Exception ex)
      {
        if (!_loggedErrorOnce)
        {
          // When LastInstance is null nothing is written, but the flag below is still set, so no
          // later failure is logged either.
          TrackingLastFileLogger.LastInstance?.WriteLine($"QueryPropertyMatch - Exception{Environment.NewLine}{ex}", "BluetoothHardwareConnector");
        }
        _loggedErrorOnce = true;
      }

      // No matching device, an empty result or an exception all give false.
      return false;
    }
  }

  public class DummyBluetoothHardwareConnector : IBluetoothHardwareConnector
  {
    /// <summary>
    /// Starts false and is never changed, so subscribers only ever see false.
    /// </summary>
    private readonly ISubject<bool> _isAvailable = new BehaviorSubject<bool>(false);
    /// <summary>
    /// Nothing is ever pushed to it, and both advertising streams expose this same subject.
    /// </summary>
    private readonly ISubject<AdvertisingData> _advertisingData = new Subject<AdvertisingData>();

        public DummyBluetoothHardwareConnector(IFileLogger fileLogger)
        {
            // Only logs that it was loaded; every later operation does nothing, and
            // DisconnectDevice always returns false.
            new FileLogWriter(fileLogger, GetType()).WriteLine("Loaded");
        }

        public void OnOpenedDevicePage() { }

        public void Initialize() { }

    public void StartDiscovery() { }

    public void StopDiscovery() { }

    public void ConnectDevice(AbstractBluetoothDevice device) { }

    public bool DisconnectDevice(AbstractBluetoothDevice device) {
      return false;
    }

    public void RegisterDevice(AbstractBluetoothDevice device) { }

    public IObservable<bool> IsAvailable => _isAvailable;

    public IObservable<AdvertisingData> AdvertisingDataReady => _advertisingData;

    public IObservable<AdvertisingData> AdvertisingDataLost => _advertisingData;

  }
}
