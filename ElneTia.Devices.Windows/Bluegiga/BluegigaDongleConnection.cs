/*
 * Wraps an already opened serial port for the dongle. The constructor starts a read loop: each
 * completed ReadAsync publishes a copy of the bytes received and queues the next read into the
 * same 1024-byte buffer. Writes run asynchronously and are checked only on completion. A
 * cancelled, faulted or synchronously failing read or write, or a call to Close, cancels the
 * shared token, closes the port and completes ReceivedMessage, which BluegigaHardwareConnector
 * treats as the end of the connection. The lock and the token check before and inside it make the
 * close run once and stop any new read or write from starting after it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using ElneTia.Devices.Platform.Bluegiga;
using ElneTia.Devices.HAL.Bluegiga.Interfaces;

namespace ElneTia.Devices.Windows.Bluegiga
{
  public class BluegigaDongleConnection : IBluegigaDongleConnection
  {
    private readonly SerialPort _serialPort;
    private readonly Subject<byte[]> _receivedMessage;
    private readonly CancellationTokenSource _cancellationTokenSource;
    private readonly CancellationToken _cancellationToken;
    /// <summary>
    /// Serialises the starting of reads and writes against closing, so no I/O begins once the token
    /// has been cancelled.
    /// </summary>
    private object _syncRoot = new object();

    public BluegigaDongleConnection(SerialPort port)
    {
      _serialPort = port;
      _receivedMessage = new Subject<byte[]>();
      _cancellationTokenSource = new CancellationTokenSource();
      _cancellationToken = _cancellationTokenSource.Token;
      // One buffer is reused for the whole loop; each completion copies its bytes out before the
      // next read is issued.
      ReadNextMessage(new byte[1024]);
    }

    public IObservable<byte[]> ReceivedMessage => _receivedMessage;

    public void SendMessage(byte[] buffer)
    {
      // Checked outside the lock to avoid locking after close, then checked again inside because a
      // close may finish while this call waits for the lock.
      if (_cancellationToken.IsCancellationRequested)
      {
        return;
      }
      lock (_syncRoot)
      {
        if (_cancellationTokenSource.Token.IsCancellationRequested)
        {
          return;
        }
        try
        {
          // The write task is not awaited. HandleWriteCompletion acts only on cancellation or
          // failure, and the token also cancels the continuation after a close.
          _serialPort.BaseStream.WriteAsync(buffer, 0, buffer.Length, _cancellationToken)
            .ContinueWith(HandleWriteCompletion, _cancellationToken);
        }
        catch (Exception ex)
        {
          // A synchronous InvalidOperationException is taken to mean the port was already closed,
          // so it is logged without indexing.
          if (ExceptionLooksLikeSocketWasClosed(ex))
          {
            Log("Bluegiga serial port write failed synchronously, it looks like the dongle was disconnected.", false);
          }
          else
          {
            Log($"Bluegiga serial port write failed asynchronously with error: {ex}", true);
          }
          CloseSocketAndMarkUnavailable();
        }
      }
    }

    private void HandleWriteCompletion(Task writeTask)
    {
      // A write that completed normally needs no further action.
      if (writeTask.IsCanceled || writeTask.IsFaulted)
      {
        if (writeTask.IsCanceled)
        {
          Log("Bluegiga serial port write was cancelled.");
        }
        else if (writeTask.IsFaulted)
        {
          if (writeTask.Exception == null)
          {
            Log("Bluegiga serial port write faulted with no exception reported.");
          }
          else
          {
            // Yields the HRESULT of the first IOException that matches an unplug code, or null for
            // any other failure.
            var hResult = ExceptionLooksLikeDongleWasUnplugged(writeTask.Exception);
            if (hResult.HasValue)
            {
              Log($"Bluegiga serial port write failed asynchronously, it looks like the dongle was disconnected (HRESULT:0x{Convert.ToString(hResult.Value, 16)}).");
            }
            else
            {
              Log($"Bluegiga serial port write failed asynchronously with error: {writeTask.Exception}", true);
            }
          }
        }

        CloseSocketAndMarkUnavailable();
      }
    }

    private void ReadNextMessage(byte[] buffer)
    {
      if (_cancellationToken.IsCancellationRequested)
      {
        return;
      }
      lock (_syncRoot)
      {
        if (_cancellationToken.IsCancellationRequested)
        {
          return;
        }
        try
        {
          // The continuation gets the same buffer, so HandleReadCompletion can copy from it and
          // then reuse it.
          _serialPort.BaseStream.ReadAsync(buffer, 0, buffer.Length, _cancellationToken)
            .ContinueWith(t => HandleReadCompletion(t, buffer), _cancellationToken);
        }
        catch (Exception ex)
        {
          if (ExceptionLooksLikeSocketWasClosed(ex))
          {
            Log("Bluegiga serial port read failed synchronously, it looks like the dongle was disconnected.", false);
          }
          else
          {
            Log($"Bluegiga serial port read failed asynchronously with error: {ex}", true);
          }

          CloseSocketAndMarkUnavailable();
        }
      }
    }

    private int HandleReadCompletion(Task<int> readTask, byte[] buffer)
    {
      if (readTask.IsCanceled || readTask.IsFaulted)
      {
        if (readTask.IsCanceled)
        {
          Log("Bluegiga serial port read was cancelled.");
        }
        else if (readTask.IsFaulted)
        {
          if (readTask.Exception == null)
          {
            Log("Bluegiga serial port read faulted with no exception reported.");
          }
          else
          {
            var hResult = ExceptionLooksLikeDongleWasUnplugged(readTask.Exception);
            if (hResult.HasValue)
            {
              Log($"Bluegiga serial port read failed asynchronously, it looks like the dongle was disconnected (HRESULT:0x{Convert.ToString(hResult.Value, 16)}).");
            }
            else
            {
              Log($"Bluegiga serial port read failed asynchronously with error: {readTask.Exception}", true);
            }
          }
        }

        // No next read is queued after a failure, so the read loop ends here.
        CloseSocketAndMarkUnavailable();
        return 0;
      }

      // Only the filled part is copied: a 7-byte read publishes a new 7-byte array, so later reads
      // into the shared buffer cannot change data already published.
      if (readTask.Result > 0)
      {
        var receivedData = new byte[readTask.Result];
        Array.Copy(buffer, receivedData, readTask.Result);
        _receivedMessage.OnNext(receivedData);
      }
      else
      {
        // A zero-byte read is only logged, and the loop still carries on.
        Log("SerialPort ReadAsync received 0 bytes.");
      }

      // Starting the next read from the completion keeps exactly one read outstanding at a time.
      ReadNextMessage(buffer);
      return readTask.Result;
    }

    public void Close()
    {
      CloseSocketAndMarkUnavailable();
    }

    private void CloseSocketAndMarkUnavailable()
    {
      if (_cancellationToken.IsCancellationRequested)
      {
        return;
      }
      lock (_syncRoot)
      {
        if (_cancellationToken.IsCancellationRequested)
        {
          return;
        }
        try
        {
          // Cancelling first makes every later read, write or close attempt return early and drops
          // pending continuations.
          _cancellationTokenSource.Cancel();
          _serialPort.Close();
        }
        catch (Exception ex)
        {
          Log($"Exception seen while closing socket: {ex}", true);
        }
      }
      // Reached only by the caller that performed the cancel, because any later caller returns at
      // a token check, so completion is signalled once.
      _receivedMessage.OnCompleted();
    }

    private void Log(string message, bool? indexWithLogEntries = null)
    {
      TrackingLastFileLogger.Log(message, GetType().Name, indexWithLogEntries);
    }

    /// <summary>
    /// Returns null when the port cannot be opened, and logs access denied, meaning the port is
    /// already in use, differently from other errors.
    /// </summary>
    public static BluegigaDongleConnection TryCreateConnection(string port)
    {
      var serialPort = new SerialPort
      {
        PortName = port,
        Handshake = Handshake.RequestToSend,
        BaudRate = 115200,
        DataBits = 8,
        StopBits = StopBits.One,
        Parity = Parity.None,
        ReadTimeout = 1000,
        WriteTimeout = 1000,
      };
      try
      {
        serialPort.Open();
      }
      catch (Exception ex)
      {
        if (ex.HResult == ExceptionHResults.E_ACCESSDENIED)
        {
          TrackingLastFileLogger.Log($"Failed to attach to {port} because it is already in use.", nameof(BluegigaDongleConnection));
        }
        else
        {
          TrackingLastFileLogger.Log($"Failed to attach to {port} due to exception {ex}", nameof(BluegigaDongleConnection), true);
        }
        return null;
      }
      return new BluegigaDongleConnection(serialPort);
    }

    /// <summary>
    /// Accepts either the AggregateException from a faulted task or a single exception, and only
    /// IOExceptions are considered.
    /// </summary>
    private static int? ExceptionLooksLikeDongleWasUnplugged(Exception ex)
    {
      IEnumerable<Exception> exceptions = null;
      if (ex is AggregateException aggregateEx)
      {
        exceptions = aggregateEx.InnerExceptions;
      }
      else
      {
        exceptions = new[] { ex };
      }

      return exceptions.OfType<IOException>()
        .FirstOrDefault(e => e.HResult == ExceptionHResults.E_OPERATION_ABORTED || e.HResult == ExceptionHResults.E_GEN_FAILURE)
        ?.HResult;
    }

    /// <summary>
    /// Only InvalidOperationException counts as the port having been closed already.
    /// </summary>
    private static bool ExceptionLooksLikeSocketWasClosed(Exception e)
    {
      return e is InvalidOperationException;
    }

    /// <summary>
    /// Compared against Exception.HResult; the unchecked casts keep these high-bit values as
    /// negative ints so the comparisons match.
    /// </summary>
    private static class ExceptionHResults
    {
      public const int E_ACCESSDENIED = unchecked((int) 0x80070005);
      public const int E_OPERATION_ABORTED = unchecked((int) 0x800703E3);
      public const int E_GEN_FAILURE = unchecked((int)0x8007001F);
    }
  }
}
