/*
 * Reads a pattern class setting from the attributes of the current XML element. Attribute names
 * are matched ignoring case, values are trimmed, and unknown attributes are ignored.
 */
using System.Xml;

namespace Briritor.Extensions.JIRAIntegration.UIHandlers {
    public class AlfaIntegrationPatternClassSetting {
        public string AlfaClassName { get; set; }
        public string PermittedStdProperties { get; set; }

        public void ReadXmlAttributes(XmlReader reader) {
            for (var i = 0; i < reader.AttributeCount; i++) {
                reader.MoveToAttribute(i);
                var attributeName = reader.Name.ToLowerInvariant();
                var attributeValue = reader.Value
                    .Trim();

                switch (attributeName) {
                    case "class": {
                        AlfaClassName = attributeValue;
                        break;
                    }
                    case "permittedstandardproperties": {
                        PermittedStdProperties = attributeValue;
                        break;
                    }
                }
            }

            // Moves the reader from the last attribute back to its element, so the caller's read
            // loop continues from the element.
            reader.MoveToElement();
        }
    }
}
