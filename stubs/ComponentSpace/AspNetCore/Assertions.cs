// Stand-in for ComponentSpace.Saml2.Assertions (not served by NuGet): the assertion parts the callers read.
using System.Collections.Generic;

namespace ComponentSpace.Saml2.Assertions
{
    public class SamlAttribute
    {
        public string Name { get; set; }

        public IList<AttributeValue> AttributeValues { get; set; } = new List<AttributeValue>();
    }

    public class AttributeValue
    {
        public string Data { get; set; }

        public override string ToString()
        {
            return Data;
        }
    }

    public class NameID
    {
        public string Name { get; set; }
    }

    public class AuthnStatement
    {
        public string SessionIndex { get; set; }
    }

    public class SamlAssertion
    {
        public IList<AuthnStatement> Statements { get; } = new List<AuthnStatement>();

        public IList<AuthnStatement> GetAuthenticationStatements()
        {
            return new List<AuthnStatement>(Statements);
        }
    }
}
