using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Briritor.Extensions.CumulocityDataGetter.Model
{
    /// <summary>
    /// Root of the saved import file. Each list serializes as repeated sibling elements under
    /// managedObjects, with no wrapper element per list.
    /// </summary>
    [XmlRoot(ElementName = "managedObjects")]
    public class c8yInventoryXML
    {
        [XmlElement("ManagedObject")]
        public List<ManagedObject> ManagedObject { get; set; }

        /// <summary>
        ///  Represent one field at a time. If multiple values are specified for a single key then 
        ///  multiple property elements will be added. The Count of Property element will depend upon the
        ///  datatype and structure returned from C8y api 
        /// </summary>
        [XmlElement("Property")]
        public List<Property> Property { get; set; }

        [XmlElement("AssetParent")]
        public List<AssetParent> AssetParent { get; set; }
        [XmlElement("DeviceParent")]
        public List<DeviceParent> DeviceParent { get; set; }
        [XmlElement("ChildAsset")]
        public List<ChildAsset> ChildAsset { get; set; }
        [XmlElement("ChildDevice")]
        public List<ChildDevice> ChildDevice { get; set; }
        [XmlElement("ManagedObjectGroup")]
        public List<ManagedObjectGroup> ManagedObjectGroup { get; set; }
        [XmlElement("DeviceSoftware")]
        public List<DeviceSoftware> DeviceSoftware { get; set; }
        [XmlElement("DeviceFirmware")]
        public List<DeviceFirmware> DeviceFirmware { get; set; }
        [XmlElement("DeviceHardware")]
        public List<DeviceHardware> DeviceHardware { get; set; }
    }
}
