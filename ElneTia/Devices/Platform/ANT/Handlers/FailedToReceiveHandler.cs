/*
 * Turns ANT channel-event messages for receive failures, drops to search and channel collisions
 * into connection-quality reports. CanHandle accepts a response when byte 1 is 1 and byte 2 is one
 * of the listed event codes. Handle then maps the response's channel to a device id through the
 * channel tracker and calls the matching reporter method.
 */
using System;
using System.Linq;
using AntReferenceLibrary;
using ElneTia.Devices.Platform.ANT.Interfaces;

namespace ElneTia.Devices.Platform.ANT.Handlers
{
    public class FailedToReceiveHandler : IAntHandler
    {
        /// <summary>
        /// CanHandle filters on this list; a code added here without a matching case in Handle is
        /// accepted but reported nowhere.
        /// </summary>
        public static readonly ANTEventID[] HandledEventIds =
        {
            ANTEventID.EVENT_RX_FAIL_0x02,
            ANTEventID.EVENT_RX_FAIL_GO_TO_SEARCH_0x08,
            ANTEventID.EVENT_CHANNEL_COLLISION_0x09
        };

        private readonly IAntChannelTracker _channelTracker;
        private readonly AntConnectionQualityReporter _connectionQualityReporter;

        public FailedToReceiveHandler(IAntChannelTracker channelTracker, AntConnectionQualityReporter connectionQualityReporter)
        {
            _channelTracker = channelTracker;
            _connectionQualityReporter = connectionQualityReporter;
        }
        
        public bool CanHandle(AntResponse response)
        {
            return response.MessageContents[1] == 1 && HandledEventIds.Contains((ANTEventID)response.MessageContents[2]);
        }

        public void Handle(AntResponse response, MasterAntHandler masterAntHandler)
        {
            var channel = response.AntChannel;
            // A channel the tracker cannot map is still reported, under the id "unknown".
            var id = _channelTracker.GetIdForChannel(channel) ?? "unknown";

            switch (response.MessageContents[1])
            {
                case 1:
                    // Byte 2 holds the event code that CanHandle checked, and it is compared
                    // against the event ids below.
                    byte numberOfFailures = response.MessageContents[2];
                    switch (numberOfFailures)
                    {
                        case (byte)ANTEventID.EVENT_RX_FAIL_GO_TO_SEARCH_0x08:
                            _connectionQualityReporter.ReportChannelGoToSearch(id);
                            break;
                        case (byte)ANTEventID.EVENT_RX_FAIL_0x02:
                            _connectionQualityReporter.ReportMissedReceive(id);
                            break;
                        case (byte)ANTEventID.EVENT_CHANNEL_COLLISION_0x09:
                            _connectionQualityReporter.ReportChannelCollision(id);
                            break;
                    }
                    break;
            }
        }
    }
}
