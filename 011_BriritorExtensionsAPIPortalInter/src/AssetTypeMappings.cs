/*
 * Translates between API portal asset types and Briritor stereotypes by searching the deserialized
 * mapping list in order. Each lookup returns the first match, so later duplicates are never
 * returned. A lookup returns null when nothing matches or the list is null. Matching uses exact,
 * case-sensitive Equals called on each entry's attribute, so every entry needs the attribute being
 * searched.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Briritor.Extensions.APIPortalInterface
{
    [XmlRoot(ElementName = "AssetTypeMappings")]
    public class AssetTypeMappings
    {
        [XmlElement(ElementName = "AssetTypeMapping")]
        public List<AssetTypeMapping> AssetTypeMapping { get; set; }

        public string GetBriritorStereotype(string APIPortalAssetType)
        {
            if (AssetTypeMapping != null)
            {
                return AssetTypeMapping.Where(s => s.APIPortalAssetType.Equals(APIPortalAssetType)).Select(s => s.BriritorStereotype).FirstOrDefault();
            }
            return null;
        }

        public string GetAPIPortalStereotype(string BriritorStereotype)
        {
            if (AssetTypeMapping != null)
            {
                return AssetTypeMapping.Where(s => s.BriritorStereotype.Equals(BriritorStereotype)).Select(s => s.APIPortalAssetType).FirstOrDefault();
            }
            return null;
        }

        public AssetTypeMapping GetAssetTypeMappingByAlfaStereotype(string BriritorStereotype)
        {
            if (AssetTypeMapping != null)
            {
                return AssetTypeMapping.Where(s => s.BriritorStereotype.Equals(BriritorStereotype)).FirstOrDefault();
            }
            return null;
        }

        /// <summary>
        /// Returns null rather than an empty list when no mappings are loaded. The result keeps
        /// duplicates and list order.
        /// </summary>
        public List<string> GetAllAPIPortalStereotype()
        {
            if (AssetTypeMapping != null)
            {
                return AssetTypeMapping.Select(s => s.APIPortalAssetType).ToList();
            }
            return null;
        }
    }
}
