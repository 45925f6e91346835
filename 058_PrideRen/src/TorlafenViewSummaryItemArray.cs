/*
 * Gives AlfaObjectArray a typed indexer for AlfaViewSummaryItem entries. The parameterless
 * constructor passes 4 to the base constructor; the other passes the given size.
 */
using QuanoLix;

namespace PrideRen
{
    public class AlfaViewSummaryItemArray : AlfaObjectArray
    {

        public AlfaViewSummaryItemArray() : base(4)
        {
        }

        public AlfaViewSummaryItemArray(int aSize) : base(aSize)
        {
        }

        /// <summary>
        /// Reading an entry that is not a TorlafenViewSummaryItem throws InvalidCastException.
        /// </summary>
        public new AlfaViewSummaryItem this[int index]
        {
            get
            {
                return (AlfaViewSummaryItem)base[index];
            }
            set
            {
                base[index] = value;
            }
        }

    }
}
