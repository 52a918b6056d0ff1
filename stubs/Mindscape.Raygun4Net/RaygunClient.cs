// Stand-in for Mindscape.Raygun4Net's RaygunClient (the crash-reporting client, not served here).
// Only the members the project calls. It sends nothing anywhere: Send builds the message, lets
// SendingMessage handlers fill it in, and writes what it would send to the trace log.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Mindscape.Raygun4Net.Messages;

namespace Mindscape.Raygun4Net
{
    public class RaygunClient
    {
        private readonly string _apiKey;
        private readonly List<Type> _wrapperExceptions = new List<Type>();

        public RaygunClient(string apiKey)
        {
            _apiKey = apiKey;
        }

        public static RaygunClient Current { get; private set; }

        public static void Attach(string apiKey)
        {
            Current = new RaygunClient(apiKey);
        }

        public string User { get; set; }

        public RaygunIdentifierMessage UserInfo { get; set; }

        public event EventHandler<RaygunSendingMessageEventArgs> SendingMessage;

        public void AddWrapperExceptions(params Type[] wrapperExceptions)
        {
            _wrapperExceptions.AddRange(wrapperExceptions);
        }

        public void Send(Exception exception, IList<string> tags)
        {
            // Wrapper exceptions are not reported themselves: their inner exceptions are.
            if (_wrapperExceptions.Contains(exception.GetType()) && exception.InnerException != null)
            {
                var inner = exception is AggregateException aggregate ? aggregate.InnerExceptions.ToList() : new List<Exception> { exception.InnerException };
                inner.ForEach(e => Send(e, tags));
                return;
            }
            var message = new RaygunMessage { Details = new RaygunMessageDetails { Tags = tags?.ToList(), User = UserInfo ?? (User == null ? null : new RaygunIdentifierMessage(User)) } };
            var args = new RaygunSendingMessageEventArgs(message);
            SendingMessage?.Invoke(this, args);
            var custom = message.Details.UserCustomData == null ? "" : string.Join(", ", message.Details.UserCustomData.Keys.Cast<object>().Select(k => k + "=" + message.Details.UserCustomData[k]));
            Trace.WriteLine($"Raygun stand-in (not sent, key {_apiKey}): {exception.GetType().Name}: {exception.Message} tags [{string.Join(", ", message.Details.Tags ?? new List<string>())}] user {message.Details.User?.Identifier} data [{custom}]");
        }
    }

    public class RaygunSendingMessageEventArgs : EventArgs
    {
        public RaygunSendingMessageEventArgs(RaygunMessage message)
        {
            Message = message;
        }

        public RaygunMessage Message { get; }
    }
}
