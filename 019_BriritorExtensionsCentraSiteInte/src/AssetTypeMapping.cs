/*
 * Deserialization targets for the asset type mapping section of a connection's XML configuration,
 * with lookups that translate between CentraSite asset types and Briritor stereotypes, and between
 * association types and properties. Each lookup scans the deserialized list in document order and
 * takes the first match. It returns null when the list is absent or nothing matches. Comparisons
 * use string.Equals, so they are case-sensitive and ordinal.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using QuanoLix;

namespace Briritor.Extensions.CentraSiteInterface
{
    public class AssetTypeMappings
    {
        /// <summary>
        /// Maps each repeated AssetTypeMapping child element straight into this list, without a
        /// wrapper element.
        /// </summary>
        [XmlElement(ElementName = "AssetTypeMapping")]
        public List<AssetTypeMapping> AssetTypeMapping { get; set; }

        public string getBriritorStereotype(string CentraSiteAssetType)
        {
            var AssetTypeMapping = this.AssetTypeMapping;
            if (AssetTypeMapping == null) return null;
            // Example: with entries (A→X) and (A→Y), asking for A returns X, and asking for an
            // unknown type returns null.
            return AssetTypeMapping.Where(s => s.CentraSiteAssetType.Equals(CentraSiteAssetType)).Select(s => s.BriritorStereotype).FirstOrDefault();
        }

        public string getCentraSiteStereotype(string BriritorStereotype)
        {
            var AssetTypeMapping = this.AssetTypeMapping;
            if (AssetTypeMapping == null) return null;
            // Reverse lookup of getBriritorStereotype; with several asset types mapped to one
            // stereotype, the first in document order wins.
            return AssetTypeMapping.Where(s => s.BriritorStereotype.Equals(BriritorStereotype)).Select(s => s.CentraSiteAssetType).FirstOrDefault();
        }

        public AssetTypeMapping getAssetTypeMappingByAlfaStereotype(string BriritorStereotype)
        {
            var AssetTypeMapping = this.AssetTypeMapping;
            if (AssetTypeMapping == null) return null;
            return AssetTypeMapping.FirstOrDefault(s => s.BriritorStereotype.Equals(BriritorStereotype));
        }

        public List<string> getAllCentraSiteStereotype()
        {
            var AssetTypeMapping = this.AssetTypeMapping;
            if (AssetTypeMapping == null) return null;
            // Returns asset types in document order with duplicates kept; callers must handle null
            // when no mappings were configured.
            return AssetTypeMapping.Select(s => s.CentraSiteAssetType).ToList();
        } 
    }

    public class AssetTypeMapping
    {
        [XmlAttribute]
        public string CentraSiteAssetType;

        [XmlAttribute]
        public string BriritorStereotype;

        [XmlElement]
        public List<AttributeMapping> AttributeMapping { get; set; }

        [XmlElement]
        public AssociationMapping AssociationMapping { get; set; }

        [XmlAttribute]
        public string HandoverStatus;

        [XmlAttribute]
        public string TerminatingCentraSiteStatus;

        /// <summary>
        /// A plain bool field, so it stays false when the attribute is omitted.
        /// </summary>
        [XmlAttribute]
        public bool TerminatePrehandOverAssetsInCentraSite;

        [XmlAttribute]
        public string CentraSiteNamespace;
        

        public AssociationType getBriritorProperty(string CentraSiteAssociationType)
        {
            var AssociationMapping = this.AssociationMapping;
            if (AssociationMapping == null) return null;
            // Searches only this asset type's association list, and returns null when the type has
            // no AssociationMapping element.
            return AssociationMapping.AssociationType.FirstOrDefault(s => s.CentraSiteAssociationType.Equals(CentraSiteAssociationType));
        }
    }
    public class AssociationType
    {
        [XmlAttribute("CentraSiteAssociationType")]
        public string CentraSiteAssociationType { get; set; }

        [XmlAttribute("BriritorProperty")]
        public string BriritorProperty { get; set; }
    }
    public class AssociationMapping
    {
        [XmlElement(ElementName = "AssociationType")]
        public List<AssociationType> AssociationType { get; set; }
    }
}
