/*
 * Holds the translatable message template for XML parse errors; its {0} placeholder takes the name
 * of the XML object being parsed.
 */
using Briritor.Extensions.Helpers;

namespace Briritor.Extensions.APIGatewayInterface.Common
{
    public class APIGErrorMsg
    {
        public static readonly string XmlParse = ExtensionsTr.Translate("Error while parsing the XML object '{0}'", false);
    }
}
