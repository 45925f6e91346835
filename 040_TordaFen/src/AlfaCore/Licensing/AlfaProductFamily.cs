using System.Collections.Generic;

namespace AlfaCore.Licensing
{
    /// <summary>
    /// A product family of the catalog: its products and the capabilities and constraints they
    /// combine.
    /// </summary>
    public class AlfaProductFamily
    {
        public string Name { get; set; } = "";

        public List<AlfaProduct> Products { get; set; } = new List<AlfaProduct>();

        public AlfaProductCapabilityArray Capabilities { get; set; } = new AlfaProductCapabilityArray();

        public AlfaProductConstraintArray Constraints { get; set; } = new AlfaProductConstraintArray();
    }
}
