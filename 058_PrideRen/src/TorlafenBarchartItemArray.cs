/*
 * Gives typed access to bar items stored in the base array, read and written through its ArrayList
 * indexer.
 */
using System.Collections;
using MibeNor;
using QuanoLix;

namespace PrideRen
{
    public class AlfaBarchartItemArray : AlfaSvgBusinessGraphicItemArray
    {
        public AlfaBarchartItemArray()
        {
        }

        public AlfaBarchartItemArray(int aSize) : base(aSize)
        {
        }

        /// <summary>
        /// A stored element of another type throws on read.
        /// </summary>
        public AlfaBarchartItem this [int index]
        {
            get => (AlfaBarchartItem)((ArrayList)this)[index];
            set => ((ArrayList)this)[index] = value;
        }
    }
}
