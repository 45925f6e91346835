using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Xml.Linq;
using Briritor.Extensions.Helpers;
using QuanoLix;
using AlfaCore;

namespace Briritor.Extensions.ServiceNowDataGetter
{
    /// <summary>
    /// Reads the metadata of an import-set web service that the export writes to, through the
    /// ServiceNow table API: its fields (the dictionary of its staging table, which carries the web
    /// service's name), its transform maps, the target column, table and coalesce flag each map
    /// gives a field, and the internal type, size and display flag of those target columns.
    /// Failures leave an empty result and the reason in _sErrorMessage.
    /// </summary>
    public class ServiceNowExportDetailsFetch : ServiceNowAPIFetch
    {
        public ServiceNowExportDetailsFetch(ServiceNowHttpClient anSnowHttpClient)
        {
            this._snowHttpClient = anSnowHttpClient;
        }

        /// <summary>
        /// The field names of the web service (the elements of its staging table), sorted; with
        /// bSkipSystemFields the fields ServiceNow keeps for itself (sys_*) are left out, as an
        /// insert cannot set them.
        /// </summary>
        public List<string> FetchWSColumns(ServiceAccessInfo anAccessInfo, string sWebServiceID, bool bSkipSystemFields)
        {
            List<string> lstColumns = new List<string>();
            if (anAccessInfo == null || string.IsNullOrWhiteSpace(sWebServiceID))
            {
                return lstColumns;
            }
            foreach (XElement xRecord in GetRecords("sys_dictionary", "name=" + sWebServiceID + "^internal_type!=collection", "element"))
            {
                string sElement = GetField(xRecord, "element");
                if (string.IsNullOrWhiteSpace(sElement) || lstColumns.Contains(sElement))
                {
                    continue;
                }
                if (bSkipSystemFields && sElement.StartsWith("sys_", StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                lstColumns.Add(sElement);
            }
            lstColumns.Sort(StringComparer.OrdinalIgnoreCase);
            return lstColumns;
        }

        /// <summary>
        /// The active transform maps whose source is the web service's staging table.
        /// </summary>
        public List<TransformMapDetails> FetchWsTransformMaps(ServiceAccessInfo anAccessInfo, string sWebServiceID)
        {
            List<TransformMapDetails> lstMaps = new List<TransformMapDetails>();
            if (anAccessInfo == null || string.IsNullOrWhiteSpace(sWebServiceID))
            {
                return lstMaps;
            }
            foreach (XElement xRecord in GetRecords("sys_transform_map", "source_table=" + sWebServiceID + "^active=true", "sys_id,name"))
            {
                lstMaps.Add(new TransformMapDetails
                {
                    TransformMapID = GetField(xRecord, "sys_id"),
                    TransformMapName = GetField(xRecord, "name")
                });
            }
            if (lstMaps.Count == 0 && string.IsNullOrWhiteSpace(_sErrorMessage))
            {
                _sErrorMessage = string.Format(ExtensionsTr.Translate("No active transform map found for '{0}'.", true), sWebServiceID);
            }
            return lstMaps;
        }

        /// <summary>
        /// Adds to each field what the transform maps do with it (one entry per map field: target
        /// column, target table, map name; coalesce when any map coalesces on it) and returns the
        /// fields that at least one map writes.
        /// </summary>
        public List<AttributeMapping> FetchWsAttributesMoreDetails(ServiceAccessInfo anAccessInfo, List<TransformMapDetails> lstTransformMaps, List<AttributeMapping> lstAttributes)
        {
            List<AttributeMapping> lstMapped = new List<AttributeMapping>();
            if (anAccessInfo == null || lstTransformMaps == null || lstAttributes == null)
            {
                return lstMapped;
            }
            foreach (TransformMapDetails oMap in lstTransformMaps)
            {
                foreach (XElement xRecord in GetRecords("sys_transform_entry", "map=" + oMap.TransformMapID, "source_field,target_field,target_table,coalesce"))
                {
                    string sSourceField = GetField(xRecord, "source_field");
                    AttributeMapping oAttribute = lstAttributes.Find(item => string.Equals(item.WSFieldName, sSourceField, StringComparison.OrdinalIgnoreCase));
                    if (oAttribute == null)
                    {
                        continue;
                    }
                    oAttribute.WSFieldTargetColumnName ??= new List<string>();
                    oAttribute.WSFieldTargetTableName ??= new List<string>();
                    oAttribute.WSFieldTransformMapName ??= new List<string>();
                    oAttribute.WSFieldTargetColumnName.Add(GetField(xRecord, "target_field"));
                    oAttribute.WSFieldTargetTableName.Add(GetField(xRecord, "target_table"));
                    oAttribute.WSFieldTransformMapName.Add(oMap.TransformMapName);
                    if (string.Equals(GetField(xRecord, "coalesce"), "true", StringComparison.OrdinalIgnoreCase))
                    {
                        oAttribute.WSFieldCoalesce = true;
                    }
                    if (!lstMapped.Contains(oAttribute))
                    {
                        lstMapped.Add(oAttribute);
                    }
                }
            }
            if (lstMapped.Count == 0 && string.IsNullOrWhiteSpace(_sErrorMessage))
            {
                _sErrorMessage = ExtensionsTr.Translate("No web service field is mapped by the transform maps.", true);
            }
            return lstMapped;
        }

        /// <summary>
        /// Sets the internal type and size of each target column (in the order of the targets) and
        /// the display flag when a target column is its table's display field.
        /// </summary>
        public List<AttributeMapping> FetchWsFieldsDetails(ServiceAccessInfo anAccessInfo, List<AttributeMapping> lstAttributes)
        {
            if (anAccessInfo == null || lstAttributes == null)
            {
                return lstAttributes ?? new List<AttributeMapping>();
            }
            Dictionary<string, XElement> dictColumns = new Dictionary<string, XElement>(StringComparer.OrdinalIgnoreCase);
            foreach (AttributeMapping oAttribute in lstAttributes)
            {
                oAttribute.WSFieldInternalType = new List<string>();
                oAttribute.WSFieldSize = new List<string>();
                int iTargets = oAttribute.WSFieldTargetColumnName?.Count ?? 0;
                for (int i = 0; i < iTargets; i++)
                {
                    string sTable = oAttribute.WSFieldTargetTableName?.ElementAtOrDefault(i) ?? string.Empty;
                    string sColumn = oAttribute.WSFieldTargetColumnName[i];
                    string sKey = sTable + "." + sColumn;
                    if (!dictColumns.TryGetValue(sKey, out XElement xColumn))
                    {
                        xColumn = GetRecords("sys_dictionary", "name=" + sTable + "^element=" + sColumn, "internal_type,max_length,display").FirstOrDefault();
                        dictColumns[sKey] = xColumn;
                    }
                    oAttribute.WSFieldInternalType.Add(GetField(xColumn, "internal_type"));
                    oAttribute.WSFieldSize.Add(GetField(xColumn, "max_length"));
                    if (string.Equals(GetField(xColumn, "display"), "true", StringComparison.OrdinalIgnoreCase))
                    {
                        oAttribute.WSFieldDisplay = true;
                    }
                }
            }
            return lstAttributes;
        }

        /// <summary>
        /// The records of a table API query (raw values, the given fields); a refused token is
        /// renewed once. A failed call leaves its reason in _sErrorMessage and gives no records.
        /// </summary>
        private List<XElement> GetRecords(string sTable, string sQuery, string sFields)
        {
            string sUrl = "/table/" + sTable
                + "?sysparm_exclude_reference_link=true&sysparm_display_value=false"
                + "&sysparm_query=" + Uri.EscapeDataString(sQuery)
                + "&sysparm_fields=" + sFields;
            try
            {
                _iServiceCallCount++;
                HttpResponseMessage oResponse = _snowHttpClient.GetHttpResponse(sUrl, false, true);
                if (oResponse.StatusCode == HttpStatusCode.Unauthorized)
                {
                    _snowHttpClient.GetServiceNowOathToken();
                    _iServiceCallCount++;
                    oResponse = _snowHttpClient.GetHttpResponse(sUrl, false, true);
                }
                string sContent = oResponse.Content.ReadAsStringAsync().Result;
                if (!oResponse.IsSuccessStatusCode)
                {
                    _sErrorMessage = string.Format(ExtensionsTr.Tr(BriritorServiceNowConstants.SNOWCLIENTERROR_HTTPRESPONSEMSG), sContent + " Reason : " + oResponse.ReasonPhrase);
                    FileHelper.WriteToLogHelper(_sErrorMessage, LogSubjects.REST, LogHelperType.Info);
                    return new List<XElement>();
                }
                FileHelper.WriteToLogHelper("Response xml from SNOW Server : " + sContent, LogSubjects.REST, LogHelperType.Debug);
                XElement xRoot = XDocument.Parse(sContent.RemoveInvalidXmlChars()).Root;
                return xRoot?.Elements("result").ToList() ?? new List<XElement>();
            }
            catch (Exception ex)
            {
                _sErrorMessage = ex.HasInnerExceptionOfType(typeof(System.Security.Authentication.AuthenticationException))
                    ? BriritorServiceNowConstants.SNOWCLIENTERROR_CERTIFICATERROR
                    : ex.GetCombinedMessageFromAllExceptions();
                FileHelper.WriteToLogHelper("Response from SNOW Server error : " + ex.GetCombinedMessageFromAllExceptions(), LogSubjects.REST, LogHelperType.Debug);
                return new List<XElement>();
            }
        }

        private static string GetField(XElement xRecord, string sName)
        {
            return xRecord?.Element(sName)?.Value ?? string.Empty;
        }
    }
}
