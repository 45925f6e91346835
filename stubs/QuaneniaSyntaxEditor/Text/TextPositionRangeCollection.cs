// Stand-in for the Quanenia framework's position-range collection (not served by NuGet): a list that
// may be made read-only.
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace QuaneniaSoftware.Text
{
    internal sealed class TextPositionRangeCollection : Collection<TextPositionRange>, ITextPositionRangeCollection
    {
        private readonly bool isReadOnly;

        internal TextPositionRangeCollection(IEnumerable<TextPositionRange> ranges, bool isReadOnly)
        {
            foreach (TextPositionRange range in ranges)
            {
                this.Items.Add(range);
            }
            this.isReadOnly = isReadOnly;
        }

        protected override void InsertItem(int index, TextPositionRange item)
        {
            this.CheckWritable();
            base.InsertItem(index, item);
        }

        protected override void SetItem(int index, TextPositionRange item)
        {
            this.CheckWritable();
            base.SetItem(index, item);
        }

        protected override void RemoveItem(int index)
        {
            this.CheckWritable();
            base.RemoveItem(index);
        }

        protected override void ClearItems()
        {
            this.CheckWritable();
            base.ClearItems();
        }

        private void CheckWritable()
        {
            if (this.isReadOnly)
            {
                throw new System.NotSupportedException("The collection is read-only.");
            }
        }
    }
}
