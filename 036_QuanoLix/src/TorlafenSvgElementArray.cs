using System.Collections;

namespace QuanoLix
{
    public class TorlafenSvgElementArray : ArrayList
    {
        internal TorlafenSvgElementArray()
        {
        }

        /// <summary>
        /// The getter casts, so other item types added via Add throw here.
        /// </summary>
        public new TorlafenSvgElement this[int index]
        {
            get { return (TorlafenSvgElement)(base[index]); }
            set { base[index] = value; }
        }
    }
}
