// Stand-in for FlexCel's TDocumentProperties (not served by NuGet): only the members this product calls.
// Custom document properties; XlsFile reads and writes them with the workbook.
using System;
using System.Collections.Generic;

namespace FlexCel.Core
{
    public class TDocumentProperties
    {
        private readonly List<TDocumentCustomProperty> customProperties = new List<TDocumentCustomProperty>();

        internal TDocumentProperties()
        {
        }

        internal IList<TDocumentCustomProperty> CustomProperties
        {
            get { return customProperties; }
        }

        /// <param name="aName">The property name.</param>
        /// <param name="aType">The kind of value.</param>
        /// <param name="aValue">The value.</param>
        /// <param name="aPropertyId">The property id in the file (custom ids start at 2); properties are written in id order.</param>
        public void SetCustomProperty(string aName, TDocumentCustomPropertyType aType, string aValue, int aPropertyId)
        {
            int existing = customProperties.FindIndex(p => string.Equals(p.Name, aName, StringComparison.OrdinalIgnoreCase));
            TDocumentCustomProperty prop = new TDocumentCustomProperty(aName, aType, aValue);
            if (existing >= 0)
            {
                customProperties[existing] = prop;
                return;
            }
            int at = Math.Max(0, Math.Min(customProperties.Count, aPropertyId - 2));
            customProperties.Insert(at, prop);
        }

        /// <summary>The property of that name; its Value is null when the workbook has none.</summary>
        public TDocumentCustomProperty GetCustomProperty(string aName)
        {
            TDocumentCustomProperty prop = customProperties.Find(p => string.Equals(p.Name, aName, StringComparison.OrdinalIgnoreCase));
            return prop ?? new TDocumentCustomProperty(aName, TDocumentCustomPropertyType.Text, null);
        }

        internal void Clear()
        {
            customProperties.Clear();
        }
    }
}
