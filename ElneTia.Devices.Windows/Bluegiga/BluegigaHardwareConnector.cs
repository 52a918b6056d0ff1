/*
 * Finds a Bluegiga dongle by polling WMI for a matching serial port and exposes the open
 * connection through a BehaviorSubject, where null means there is none. Initialize starts a
 * self-rescheduling attempt on the shared event-loop scheduler. An attempt that opens a port
 * publishes the connection and then watches its ReceivedMessage for completion, which publishes
 * null and restarts polling. IsAvailable is derived from whether the current connection is
 * non-null.
 */
using System;
using System.Management;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using ElneTia.Devices.HAL.Bluegiga.Interfaces;
using ElneTia.Devices.Platform.Bluegiga;
using ElneTia.Devices.Client.Interfaces;

namespace ElneTia.Devices.Windows.Bluegiga
{
  public class BluegigaHardwareConnector : IBluegigaHardwareConnector
  {
    private readonly IDeviceScheduler _deviceScheduler;
    private IDisposable _currentSubscription;
    /// <summary>
    /// Starts as null, so IsAvailable first reports false to each subscriber.
    /// </summary>
    private readonly BehaviorSubject<IBluegigaDongleConnection> _dongleConnectionSubject = new BehaviorSubject<IBluegigaDongleConnection>(default(IBluegigaDongleConnection));
    private readonly object _syncRoot = new object();
    private bool _loggedWmiException;
    public BluegigaHardwareConnector(IDeviceScheduler deviceScheduler)
    {
      _deviceScheduler = deviceScheduler;

      // Logs only when availability changes, since null may be published again while availability
      // is already false.
      IsAvailable.DistinctUntilChanged().Subscribe(isAvailble =>
      {
        Log(isAvailble ? "Bluegiga is available." : "Bluegiga is not available", false);
      });
    }

    public IObservable<bool> IsAvailable => _dongleConnectionSubject.Select(connection => connection != null);

    public IObservable<IBluegigaDongleConnection> AvailableDongleConnection => _dongleConnectionSubject;

    private void Log(string message, bool indexWithLogEntries = false)
    {
      TrackingLastFileLogger.Log(message, nameof(BluegigaHardwareConnector), indexWithLogEntries);
    }

    public void Initialize()
    {
      lock (_syncRoot)
      {
        // The lock and the null check make repeated Initialize calls start only one polling chain.
        if (_currentSubscription == null)
        {
          PeriodicallyTryToOpenPort();
        }
      }
    }

    private void PeriodicallyTryToOpenPort()
    {
      // Each attempt is a one-shot schedule after the detection interval, and a failed attempt
      // schedules the next one. _currentSubscription holds either the pending attempt or the
      // subscription to the connection's completion.
      _currentSubscription = _deviceScheduler.GetSharedEventLooperScheduler().Schedule(string.Empty, BluegigaParameters.DongleDetectionInterval, (_, _) =>
      {
        var dongleConnection = TryToOpenPort();
        if (dongleConnection == null)
        {
          PeriodicallyTryToOpenPort();
        }
        else
        {
          _dongleConnectionSubject.OnNext(dongleConnection);
          // Messages are ignored here; only completion matters, and BluegigaDongleConnection
          // signals it when the port closes.
          _currentSubscription = dongleConnection.ReceivedMessage.Subscribe(_ => { },
            () =>
            {
              _dongleConnectionSubject.OnNext(null);
              PeriodicallyTryToOpenPort();
            });
        }

        return Disposable.Empty;
      });
    }

    private BluegigaDongleConnection TryToOpenPort()
    {
      var port = GetSerialPortOfBluegigaDevice();
      if (port == null)
      {
        return null;
      }

      return BluegigaDongleConnection.TryCreateConnection(port);
    }

    private string GetSerialPortOfBluegigaDevice()
    {
      try
      {
        using (var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_SerialPort WHERE Caption LIKE '%Bluegiga%'"))
        {
          var results = searcher.Get();
          foreach (var result in results)
          {
            // Returns the DeviceID, a COM port name, of the first serial port whose caption
            // contains Bluegiga; any further matches are ignored.
            return result["DeviceID"].ToString();
          }
        }
      }
      catch (Exception ex)
      {
        // We don't want to continuously spam the log with the same exception.
        if (!_loggedWmiException)
        {
          Log($"Bluegiga WMI locator threw an exception: {ex}", true);
          _loggedWmiException = true;
        }
      }

      return null;
    }
  }
}
