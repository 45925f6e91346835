using System.Collections;
using QuanoLix;

namespace PrideRen
{
    /// <summary>
    /// A list of presentation objects (views, controls and the objects inside them), as filled by
    /// IPresentationObject.GetParentObjects and GetChildObjects.
    /// </summary>
    public partial class PresentationObjectArray : AlfaObjectArray
    {
        public PresentationObjectArray()
            : base(4)
        {
        }

        public PresentationObjectArray(int aSize) : base(aSize)
        {
        }

        /// <summary>
        /// Reads cast every element, so an element that is not an IPresentationObject throws
        /// InvalidCastException when read.
        /// </summary>
        public new IPresentationObject this[int index]
        {
            get { return (IPresentationObject)((ArrayList)this)[index]; }
            set { ((ArrayList)this)[index] = value; }
        }
    }
}
