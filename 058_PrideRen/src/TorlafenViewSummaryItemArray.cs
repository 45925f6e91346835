using QuanoLix;

namespace PrideRen
{
    /// <summary>
    /// Typed array of summary items with a default capacity of 4.
    /// </summary>
    public class TorlafenViewSummaryItemArray : TorlafenObjectArray
    {

        public TorlafenViewSummaryItemArray() : base(4)
        {
        }

        public TorlafenViewSummaryItemArray(int aSize) : base(aSize)
        {
        }

        /// <summary>
        /// Reading an entry that is not a TorlafenViewSummaryItem throws InvalidCastException.
        /// </summary>
        public new TorlafenViewSummaryItem this[int index]
        {
            get
            {
                return (TorlafenViewSummaryItem)base[index];
            }
            set
            {
                base[index] = value;
            }
        }

    }
}
