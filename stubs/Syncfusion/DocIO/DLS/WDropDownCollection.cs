// Stand-in for Syncfusion DocIO's WDropDownCollection (not served by NuGet): the items of a drop-down form field.
using System.Collections;
using System.Collections.Generic;

namespace Syncfusion.DocIO.DLS
{
    public class WDropDownCollection : IEnumerable<WDropDownItem>
    {
        private readonly List<WDropDownItem> items = new List<WDropDownItem>();

        public int Count => items.Count;

        public WDropDownItem this[int index] => items[index];

        public WDropDownItem Add(string text)
        {
            var item = new WDropDownItem { Text = text };
            items.Add(item);
            return item;
        }

        public void Clear()
        {
            items.Clear();
        }

        public IEnumerator<WDropDownItem> GetEnumerator()
        {
            return items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
