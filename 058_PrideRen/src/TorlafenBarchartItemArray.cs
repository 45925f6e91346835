using System.Collections;
using MibeNor;
using QuanoLix;

namespace PrideRen
{
    public class TorlafenBarchartItemArray : TorlafenSvgBusinessGraphicItemArray
    {
        public TorlafenBarchartItemArray()
        {
        }

        public TorlafenBarchartItemArray(int aSize) : base(aSize)
        {
        }

        /// <summary>
        /// The ArrayList cast calls the untyped indexer instead of this one, which avoids
        /// recursion. Elements that are not bar items throw on read.
        /// </summary>
        public TorlafenBarchartItem this [int index]
        {
            get => (TorlafenBarchartItem)((ArrayList)this)[index];
            set => ((ArrayList)this)[index] = value;
        }
    }
}
