/*
 * Builds a filter condition from the current XML element's attributes. Names are matched ignoring
 * case, values are trimmed, and unknown attributes are ignored.
 */
using System.Xml;

namespace Briritor.Extensions.JIRAIntegration.UIHandlers {
    public class FilterCondition {
        public string PropertyName { get; set; }
        public FilterConditionOperation Operation { get; set; }
        public string Value { get; set; }

        public void ReadXmlAttributes(XmlReader reader) {
            for (var i = 0; i < reader.AttributeCount; i++) {
                reader.MoveToAttribute(i);
                var attributeName = reader.Name.ToLowerInvariant();
                var attributeValue = reader.Value
                    .Trim();

                switch (attributeName) {
                    case "propertyname": {
                        PropertyName = attributeValue;
                        break;
                    }
                    case "operation": {
                        // Operation words also ignore case, so "StartsWith" maps to StartsWith.
                        // Any other word leaves Operation at its current value, which for a new
                        // instance is the enum's default.
                        if (attributeValue.ToLowerInvariant()
                            .Equals("equals")) {
                            Operation = FilterConditionOperation.Equals;
                        }
                        else if (attributeValue.ToLowerInvariant()
                            .Equals("contains")) {
                            Operation = FilterConditionOperation.Contains;
                        }
                        else if (attributeValue.ToLowerInvariant()
                            .Equals("startswith")) {
                            Operation = FilterConditionOperation.StartsWith;
                        }

                        break;
                    }
                    // If two attributes differ only in case, such as Value and value, both reach
                    // this case and the later one wins.
                    case "value": {
                        Value = attributeValue;
                        break;
                    }
                }
            }

            // Moves back from the attributes to the element so the caller can keep reading.
            reader.MoveToElement();
        }
    }
}
