// Stand-in for ComponentSpace.Saml2.Protocols (not served by NuGet): the logout messages the callers read.
using System.Collections.Generic;
using ComponentSpace.Saml2.Assertions;

namespace ComponentSpace.Saml2.Protocols
{
    public class SessionIndex
    {
        public string Index { get; set; }
    }

    public class LogoutRequest
    {
        public string ID { get; set; }

        public NameID NameID { get; set; }

        public IList<SessionIndex> SessionIndexes { get; set; } = new List<SessionIndex>();
    }

    public class LogoutResponse
    {
        public string InResponseTo { get; set; }
    }
}
