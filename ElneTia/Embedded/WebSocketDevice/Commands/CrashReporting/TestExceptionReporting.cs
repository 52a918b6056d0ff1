/*
 * Socket command that deliberately throws an exception, to exercise exception reporting, using a
 * caller-supplied message or a default.
 */
using System;

namespace ElneTia.Embedded.WebSocketDevice.Commands.CrashReporting
{
    public class TestExceptionReporting : ISocketCommand
    {
        public string ExceptionMessage;
        public void Execute(WebSocketSession session)
        {
            ExceptionMessage = ExceptionMessage ?? "Throwing test exception to test exception handling.";
            throw new Exception(ExceptionMessage);
        }
    }
}
