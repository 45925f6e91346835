// Stand-in for Syncfusion DocIO's CustomDocumentProperties (not served by NuGet): the custom
// properties of a document, by name; only the members this product calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Syncfusion.DocIO.DLS
{
    public class CustomDocumentProperties
    {
        private readonly List<DocumentProperty> items = new List<DocumentProperty>();

        public int Count => items.Count;

        public DocumentProperty this[int index] => items[index];

        public DocumentProperty this[string name] => items.FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));

        public DocumentProperty Add(string name, object value)
        {
            DocumentProperty existing = this[name];
            if (existing != null)
            {
                existing.Value = value;
                return existing;
            }
            var property = new DocumentProperty(name, value);
            items.Add(property);
            return property;
        }

        public void Remove(string name)
        {
            items.RemoveAll(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        internal CustomDocumentProperties Clone()
        {
            var copy = new CustomDocumentProperties();
            foreach (DocumentProperty p in items)
            {
                copy.Add(p.Name, p.Value);
            }
            return copy;
        }
    }
}
