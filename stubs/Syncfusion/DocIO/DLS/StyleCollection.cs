// Stand-in for Syncfusion DocIO's StyleCollection (not served by NuGet): the named styles of a
// document; "Normal" and "Heading 1" to "Heading 9" are always there, as in Word.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Syncfusion.DocIO.DLS
{
    public class StyleCollection : IEnumerable<IStyle>
    {
        private readonly List<IStyle> items = new List<IStyle>();

        internal StyleCollection()
        {
            items.Add(new Style("Normal"));
            for (int i = 1; i <= 9; i++)
            {
                items.Add(new Style("Heading " + i));
            }
        }

        public int Count => items.Count;

        public IStyle FindByName(string name)
        {
            return items.FirstOrDefault(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        internal void Ensure(string name)
        {
            if (!string.IsNullOrEmpty(name) && FindByName(name) == null)
            {
                items.Add(new Style(name));
            }
        }

        internal StyleCollection Clone()
        {
            var copy = new StyleCollection();
            foreach (IStyle s in items)
            {
                copy.Ensure(s.Name);
            }
            return copy;
        }

        public IEnumerator<IStyle> GetEnumerator()
        {
            return items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
