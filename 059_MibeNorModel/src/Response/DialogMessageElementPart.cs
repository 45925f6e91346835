using System.Collections.Generic;

namespace MibeNor.Model.Response
{
    /// <summary>
    /// Special elementof ialog element
    /// </summary>
    public abstract class DialogMessageElementPart
    {
        /// <summary>
        /// List of sub elements
        /// </summary>
        public IList<DialogMessageElementPart> Items { get; set; }       
    }
}
