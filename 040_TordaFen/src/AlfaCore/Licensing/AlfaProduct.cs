using System.Collections.Generic;

namespace AlfaCore.Licensing
{
    /// <summary>
    /// A product of a family: the capability/constraint pairs it licenses.
    /// </summary>
    public class AlfaProduct
    {
        public string ProductID { get; set; } = "";

        public string Name { get; set; } = "";

        public List<AlfaProductItem> Items { get; set; } = new List<AlfaProductItem>();
    }
}
