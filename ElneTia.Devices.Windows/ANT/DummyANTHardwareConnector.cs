/*
 * ANT connector that reports no hardware: availability and legacy flags stay false, ChannelCount
 * stays zero, every send returns false and no handlers are offered.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Subjects;
using ElneTia.Devices.HAL.ANT;
using ElneTia.Devices.HAL.ANT.Interfaces;
using ElneTia.Devices.Platform.ANT;

namespace ElneTia.Devices.Windows.ANT
{
  public class DummyANTHardwareConnector : IANTHardwareConnector
  {
    /// <summary>
    /// A BehaviorSubject, so every subscriber gets false immediately and never anything else.
    /// </summary>
    public IObservable<bool> IsAvailable { get; } = new BehaviorSubject<bool>(false);

    public IObservable<bool> LegacyAntDeviceConnected { get; } = new BehaviorSubject<bool>(false);

    public void Initialize() { }

    public ushort ChannelCount { get; }

    public bool SendMessage(ANTMessage message)
    {
      return false;
    }

    public IObservable<ANTMessage> ReceivedMessage { get; }

    public bool SendBurstMessage(ANTBurstMessage msg)
    {
      return false;
    }

    public bool SendBroadcastMessage(byte[] message, byte channel, AntChannelId channelId)
    {
      return false;
    }

    public IList<IAntHandler> GetSupportedAntHandlers()
    {
      return new List<IAntHandler>();
    }

    public void Dispose()
    {
    }
  }
}
