using System.Collections.Generic;

namespace TordaFen
{
    /// <summary>
    /// Typed list of tree nodes, kept as its own class so it can be named in settings.
    /// </summary>
    public class TorlafenDataSetTreeInfoArray : List<TorlafenDataSetTreeInfo>
    {
        public TorlafenDataSetTreeInfoArray() : base()
        {
        }

        /// <summary>
        /// aSize is only the initial capacity; the list starts empty.
        /// </summary>
        public TorlafenDataSetTreeInfoArray(int aSize) : base(aSize)
        {
        }
    }
}
