// Stand-in for ComponentSpace.SAML2.Exceptions.SAMLSchemaValidationException (not served by NuGet):
// a SAML message failed XML schema validation; carries the schema warnings and errors.
using System.Collections.Generic;
using System.Xml.Schema;

namespace ComponentSpace.SAML2.Exceptions
{
    public class SAMLSchemaValidationException : SAMLException
    {
        public SAMLSchemaValidationException(string message, IList<XmlSchemaException> warnings, IList<XmlSchemaException> errors) : base(message)
        {
            Warnings = warnings ?? new List<XmlSchemaException>();
            Errors = errors ?? new List<XmlSchemaException>();
        }

        public IList<XmlSchemaException> Warnings { get; }

        public IList<XmlSchemaException> Errors { get; }
    }
}
