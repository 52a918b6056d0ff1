// Stand-in for Mindscape.Raygun4Net's message types (the crash-reporting client, not served here):
// only the members the project and the stand-in RaygunClient use.
using System.Collections;
using System.Collections.Generic;

namespace Mindscape.Raygun4Net.Messages
{
    public class RaygunMessage
    {
        public RaygunMessageDetails Details { get; set; }
    }

    public class RaygunMessageDetails
    {
        public IDictionary UserCustomData { get; set; }

        public IList<string> Tags { get; set; }

        public RaygunIdentifierMessage User { get; set; }
    }

    public class RaygunIdentifierMessage
    {
        public RaygunIdentifierMessage(string user)
        {
            Identifier = user;
        }

        public string Identifier { get; set; }

        public string Email { get; set; }

        public string FullName { get; set; }

        public string FirstName { get; set; }
    }
}
