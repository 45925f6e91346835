using System;
using System.Collections.Generic;

namespace AlfaCore.Licensing
{
    /// <summary>
    /// The product families the licence server sells, with their products, capabilities and
    /// constraints; edited as XML (ProductCatalog_EditorHandler).
    /// </summary>
    public class AlfaProductCatalog
    {
        public List<AlfaProductFamily> Families { get; set; } = new List<AlfaProductFamily>();

        /// <summary>
        /// The licence server's stored catalog is not part of this build: the call is refused.
        /// </summary>
        public static AlfaProductCatalog ReadFromDatabase(AlfaModelSource aMS)
        {
            throw new NotSupportedException(Tr.Translate("The licence server's product catalog is not available."));
        }

        /// <summary>
        /// The family of this product (AlfaProductVersion.ProductFamily); null when the catalog has none.
        /// </summary>
        public AlfaProductFamily GetCurrent(AlfaModelSource aMS)
        {
            return Families.Find(f => string.Equals(f.Name, AlfaProductVersion.ProductFamily, StringComparison.OrdinalIgnoreCase));
        }
    }
}
