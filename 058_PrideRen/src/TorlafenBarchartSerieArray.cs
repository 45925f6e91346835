using System.Collections;
using MibeNor;
using QuanoLix;

namespace PrideRen
{
    public class AlfaBarchartSerieArray : ArrayList
    {
        public AlfaBarchartSerieArray()
        {
        }

        /// <summary>
        /// Reads cast to TorlafenBarchartSerie, so any other element added through ArrayList throws
        /// on read.
        /// </summary>
        public AlfaBarchartSerie this[int index]
        {
            get => (AlfaBarchartSerie)base[index];
            set => base[index] = value;
        }
    }
}
