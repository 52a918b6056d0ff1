/*
 * Contract for a service started with a cancellation token that raises AllSessionsGone.
 */
using System;
using System.Threading.Tasks;

namespace ElneTia.Embedded.WebSocketDevice
{
    public interface IWebsocketDeviceService
    {
        Task Start(System.Threading.CancellationToken token);

        event EventHandler AllSessionsGone;
    }
}
