using System.Collections;

namespace PrideRen
{
    public class AlfaPiechartItemArray : AlfaSvgBusinessGraphicItemArray
    {
        public AlfaPiechartItemArray()
        {
        }

        public AlfaPiechartItemArray(int aSize) : base(aSize)
        {
        }

        /// <summary>
        /// The ArrayList cast calls the untyped indexer instead of this one, which avoids
        /// recursion. Elements that are not pie items throw on read.
        /// </summary>
        public new AlfaPiechartItem this [int index]
        {
            get => (AlfaPiechartItem)((ArrayList)this)[index];
            set => ((ArrayList)this)[index] = value;
        }
    }
}
