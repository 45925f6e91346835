// Stand-in for the custom document property that FlexCel's TDocumentProperties.GetCustomProperty gives (not served by NuGet).
namespace FlexCel.Core
{
    public class TDocumentCustomProperty
    {
        internal TDocumentCustomProperty(string aName, TDocumentCustomPropertyType aType, string aValue)
        {
            Name = aName;
            PropertyType = aType;
            Value = aValue;
        }

        public string Name { get; }

        public TDocumentCustomPropertyType PropertyType { get; }

        /// <summary>The value; null when the workbook has no property of that name.</summary>
        public string Value { get; }
    }
}
