/*
 * Socket command that identifies the current member to the reporting service, along with custom
 * attributes sent as key/value pairs.
 */
using System.Linq;
using System.Collections.Generic;
using ElneTia.Client.Interfaces;

namespace ElneTia.Embedded.WebSocketDevice.Commands.CrashReporting
{
    public class SetRaygunCustomAttributes : ISocketCommand
    {
        private readonly IReportingService _reportingService;

        public SetRaygunCustomAttributes(IReportingService reportingService)
        {
            _reportingService = reportingService;
        }

        public string MemberId;

        public KeyValuePair<string, string>[] CustomAttributes;

        public void Execute(WebSocketSession session)
        {
            // ToDictionary throws on a repeated key, so duplicate attribute names fail the command
            // before Identify is called.
            _reportingService.Identify(MemberId, CustomAttributes.ToDictionary(kvp => kvp.Key, kvp => kvp.Value));
        }
    }
}
