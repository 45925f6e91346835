/*
 * Describes the XML form of import settings and of asset-type mappings. The chain runs DataImport,
 * then DataConnectivityInfo, then a list of DataConnection, each with a list of Import entries
 * that have a Type and a FilterGroup. AssetTypeMappings keeps a list of mappings and offers
 * lookups that translate between gateway asset types and Briritor stereotypes. Each lookup returns
 * null when the list is unset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Briritor.Extensions.APIGatewayInterface.Config.Models
{
    [XmlRoot(ElementName = "Import")]
    public class Import
    {
        /// <summary>
        /// Named values for the Type attribute; deserialization does not check Type against them.
        /// </summary>
        public const string API = "API";
        public const string APPLICATION = "APPLICATION";
        public const string POLICY = "POLICY";
        public const string TRANSACTION = "TRANSACTION";
        public const string TRANSACTIONDETAIL = "TRANSACTIONDETAIL";
        public const string PACKAGE = "PACKAGE";
        public const string PLAN = "PLAN";

        [XmlElement(ElementName = "FilterGroup")]
        public FilterGroup FilterGroup { get; set; }
        [XmlAttribute(AttributeName = "Type")]
        public string Type { get; set; }
    }

    [XmlRoot(ElementName = "DataConnection")]
    public class DataConnection
    {
        [XmlElement(ElementName = "Import")]
        public List<Import> Import { get; set; }
        [XmlAttribute(AttributeName = "Name")]
        public string Name { get; set; }
    }

    [XmlRoot(ElementName = "DataConnectivityInfo")]
    public class DataConnectivityInfo
    {
        [XmlElement(ElementName = "DataConnection")]
        public List<DataConnection> DataConnection { get; set; }
    }

    /// <summary>
    /// Maps one gateway asset type to a Briritor stereotype and the handover status for it.
    /// </summary>
    [XmlRoot(ElementName = "AssetTypeMapping")]
    public class AssetTypeMapping
    {
        [XmlAttribute(AttributeName = "APIGatewayAssetType")]
        public string APIGatewayAssetType { get; set; }
        [XmlAttribute(AttributeName = "BriritorStereotype")]
        public string BriritorStereotype { get; set; }

        [XmlAttribute(AttributeName = "HandoverStatus")]
        public string HandoverStatus { get; set; }
    }

    [XmlRoot(ElementName = "AssetTypeMappings")]
    public class AssetTypeMappings
    {
        [XmlElement(ElementName = "AssetTypeMapping")]
        public List<AssetTypeMapping> AssetTypeMapping { get; set; }

        /// <summary>
        /// Finds the first mapping in list order whose APIGatewayAssetType equals the argument
        /// under case-sensitive ordinal Equals. With a mapping REST→X, "REST" yields "X" but "rest"
        /// yields null. Every mapping must carry the attribute, because Equals is called on it.
        /// </summary>
        public string GetBriritorStereotype(string APIGatewayAssetType)
        {
            if (this.AssetTypeMapping != null)
                return this.AssetTypeMapping.Where(s => s.APIGatewayAssetType.Equals(APIGatewayAssetType)).Select(s => s.BriritorStereotype).FirstOrDefault();
            else
                return null;
        }
        /// <summary>
        /// Reverse of GetBriritorStereotype. When several mappings share a stereotype, the one that
        /// comes first in the document wins.
        /// </summary>
        public string GetAPIGatewayStereotype(string BriritorStereotype)
        {
            if (this.AssetTypeMapping != null)
                return this.AssetTypeMapping.Where(s => s.BriritorStereotype.Equals(BriritorStereotype)).Select(s => s.APIGatewayAssetType).FirstOrDefault();
            else
                return null;
        }

        /// <summary>
        /// Returns the list's own mapping object, so changes to it show up in AssetTypeMapping.
        /// </summary>
        public AssetTypeMapping GetAssetTypeMappingByAlfaStereotype(string BriritorStereotype)
        {
            if (this.AssetTypeMapping != null)
                return this.AssetTypeMapping.Where(s => s.BriritorStereotype.Equals(BriritorStereotype)).FirstOrDefault();
            else
                return null;
        }

        /// <summary>
        /// The ?. operator turns "no matching mapping" into a null status instead of an exception.
        /// </summary>
        public string GetHandOverStatusByAlfaStereotype(string BriritorStereotype)
        {
            if (this.AssetTypeMapping != null)
                return this.AssetTypeMapping.Where(s => s.BriritorStereotype.Equals(BriritorStereotype)).FirstOrDefault()?.HandoverStatus;
            else
                return null;
        }

        /// <summary>
        /// Keeps list order and duplicates. Returns null rather than an empty list when no mappings
        /// were loaded.
        /// </summary>
        public List<string> GetAllAPIGatewayStereotype()
        {
            if (this.AssetTypeMapping != null)
                return this.AssetTypeMapping.Select(s => s.APIGatewayAssetType).ToList();
            else
                return null;
        }
    }

    [XmlRoot(ElementName = "DataImport")]
    public class DataImport
    {
        [XmlElement(ElementName = "DataConnectivityInfo")]
        public DataConnectivityInfo DataConnectivityInfo { get; set; }
    }
}
