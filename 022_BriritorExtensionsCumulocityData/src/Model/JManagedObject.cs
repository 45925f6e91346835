using System.Collections.Generic;

namespace Briritor.Extensions.CumulocityDataGetter.Model
{
    /// <summary>
    /// A managed object of the inventory API (JSON) with the links and fragments the import reads.
    /// </summary>
    public class JManagedObject
    {
        public string id { get; set; }
        public string name { get; set; }
        public JReferences assetParents { get; set; }
        public JReferences deviceParents { get; set; }
        public JReferences childAssets { get; set; }
        public JReferences childDevices { get; set; }
        public Dictionary<string, string> c8y_Software { get; set; }
        public JHardware c8y_Hardware { get; set; }
        public JFirmware c8y_Firmware { get; set; }
    }
}
