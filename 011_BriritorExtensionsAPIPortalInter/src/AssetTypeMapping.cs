/*
 * Pairs an API portal asset type with a Briritor stereotype, so AssetTypeMappings can look up
 * either side from the other.
 */
using System.Xml.Serialization;

namespace Briritor.Extensions.APIPortalInterface
{
    [XmlRoot(ElementName = "AssetTypeMapping")]
    public class AssetTypeMapping
    {
        [XmlAttribute(AttributeName = "APIPortalAssetType")]
        public string APIPortalAssetType { get; set; }
        [XmlAttribute(AttributeName = "BriritorStereotype")]
        public string BriritorStereotype { get; set; }
    }
}
