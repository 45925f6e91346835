using System;
using System.Collections.Generic;

namespace AlfaCore.Licensing
{
    /// <summary>
    /// A licence as the licence server maps it from a product licence request: the environment
    /// and the licensed capability/constraint pairs.
    /// </summary>
    public class AlfaProductLicense
    {
        public EnvTypes EnvType { get; set; }

        public string EnvID { get; set; } = "";

        public string EnvName { get; set; } = "";

        public DateTime ActivationDate { get; set; } = DateTime.MinValue;

        public string SerialNumber { get; set; } = "";

        public List<AlfaProductLicenseItem> Items { get; set; } = new List<AlfaProductLicenseItem>();
    }
}
