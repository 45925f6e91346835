// Stand-in for ComponentSpace.SAML2.Assertions.SAMLAttribute and AttributeValue (not served by NuGet):
// one attribute of a SAML assertion with its values.
using System.Collections.Generic;

namespace ComponentSpace.SAML2.Assertions
{
    public class SAMLAttribute
    {
        public SAMLAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; set; }

        public IList<AttributeValue> Values { get; } = new List<AttributeValue>();
    }

    public class AttributeValue
    {
        public AttributeValue(string data)
        {
            Data = data;
        }

        public string Data { get; set; }

        public override string ToString()
        {
            return Data;
        }
    }
}
