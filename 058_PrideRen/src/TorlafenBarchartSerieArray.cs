using System.Collections;
using MibeNor;
using QuanoLix;

namespace PrideRen
{
    public class TorlafenBarchartSerieArray : ArrayList
    {
        public TorlafenBarchartSerieArray()
        {
        }

        /// <summary>
        /// Reads cast to TorlafenBarchartSerie, so any other element added through ArrayList throws
        /// on read.
        /// </summary>
        public TorlafenBarchartSerie this[int index]
        {
            get => (TorlafenBarchartSerie)base[index];
            set => base[index] = value;
        }
    }
}
