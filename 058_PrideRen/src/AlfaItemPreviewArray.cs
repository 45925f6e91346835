/*
 * A typed indexer over AlfaObjectArray for AlfaItemPreview items. Reading casts the stored item,
 * so a non-preview item throws InvalidCastException. The default initial size is 4.
 */
using System.Collections;
using QuanoLix;

namespace PrideRen
{
    public class AlfaItemPreviewArray : AlfaObjectArray
    {
        public AlfaItemPreviewArray()
            : base(4)
        {
        }

        public AlfaItemPreviewArray(int aSize) : base(aSize)
        {
        }

        public new AlfaItemPreview this[int index]
        {
            get { return (AlfaItemPreview)((ArrayList)this)[index]; }
            set { ((ArrayList)this)[index] = value; }
        }
    }
}
