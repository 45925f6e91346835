// Stand-in for yFiles' yWorks.Layout.ItemMapping (not served by NuGet): a value per item, from a delegate.
using System;

namespace yWorks.Layout
{
    public class ItemMapping<TItem, TValue>
    {
        public Func<TItem, TValue> Delegate { get; set; }

        internal TValue Get(TItem item) => Delegate != null ? Delegate(item) : default(TValue);
    }
}
