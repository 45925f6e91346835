using QuanoLix;
using AlfaCore;
using Briritor.Extensions.Helpers;
using System.Collections.Generic;
using System;
using System.Linq;

namespace Briritor.Extensions.ARISDataGetter
{
    /// <summary>
    /// Class to handle data connection filters
    /// </summary>
    public class ARISDataConnectionFilter
    {
        private ArisDataConnection _oDataConnection;
        private List<ARISGroupDetail> _lstGroupDetails;
        private List<string> _lstApplicableGrpIDs;

        /// <summary>
        /// Constructor for filter ARIS data
        /// </summary>
        /// <param name="oDataConnect">Data Connection containing details for filtering data</param>
        /// <param name="lstGroupDetails">List of Group Details</param>
        public ARISDataConnectionFilter(ArisDataConnection oDataConnect, List<ARISGroupDetail> lstGroupDetails)
        {
            _oDataConnection = oDataConnect;
            _lstGroupDetails = lstGroupDetails;
            _lstApplicableGrpIDs = new List<string>();
        }

        /// <summary>
        /// Constructor to filter ARIS Data
        /// </summary>
        /// <param name="oDataConnect">Data connection containing filter details</param>
        public ARISDataConnectionFilter(ArisDataConnection oDataConnect)
        {
            _oDataConnection = oDataConnect;
            _lstApplicableGrpIDs = new List<string>();
        }

        /// <summary>
        /// Filter the Item matching with Data connection filters
        /// </summary>
        /// <param name="dtItemDetails">Dictionary containing Item details</param>
        /// <param name="eType">Type of input JSON passed for filtering.</param>
        /// <param name="sLastRanDateTime">Second last Date time of processing</param>
        /// <returns></returns>
        public Dictionary<string, object> FilterItems(IDictionary<string, object> dtItemDetails, eParentInfoType eType, string sLastRanDateTime)
        {
            bool bApplyModelFilter = false;
            bool bApplyObjectFilter = false;
            List<string> lstModelTypeFilters = new List<string>();
            List<string> lstObjectTypeFilters = new List<string>();
            // The model and object type lists are filled by this call, so they must be created
            // before it; the group ID set used later by object filtering is also rebuilt here on
            // every call.
            ProcessDataConnectionFilter(ref bApplyModelFilter, ref bApplyObjectFilter, lstModelTypeFilters, lstObjectTypeFilters);
            // With no model or object filter configured, the item is returned untouched and the
            // last-update check is skipped as well.
            if (!bApplyModelFilter && !bApplyObjectFilter)
                return (Dictionary<string, object>)dtItemDetails;

            string sAPIName = JsonHelper.GetNodeof(BriritorARISConstants._Apiname, dtItemDetails).Value.ToString();

            switch (eType)
            {
                case eParentInfoType.Model:
                    if (lstModelTypeFilters?.Count > 0)
                    {
                        // Names are compared trimmed and case-insensitively, so a configured type
                        // of " MT_EEPC " still matches "mt_eepc".
                        if (!lstModelTypeFilters.Any((oAPIName) => string.Equals(sAPIName.Trim(), oAPIName.Trim(), StringComparison.OrdinalIgnoreCase)))
                            return new Dictionary<string, object>();                        
                    }
                    // The model object list is filtered in place on the same dictionary that is
                    // returned.
                    FilterObjectsinsideModel(dtItemDetails, lstObjectTypeFilters);
                    break;
                case eParentInfoType.Object:
                    // For an object, an empty dictionary comes back when the type or group does
                    // not match, which the caller receives as the filtered result.
                    dtItemDetails = FilteringObjects(dtItemDetails, lstObjectTypeFilters);
                    break;
            }
            // An item not changed since the last run is replaced with an empty dictionary even
            // when it passed the type filters.
            if (FilterBasedonLastUpdate(dtItemDetails, sLastRanDateTime))
                dtItemDetails = new Dictionary<string, object>();
            return (Dictionary<string, object>)dtItemDetails;
        }

        /// <summary>
        /// Check whether object or model type matches with datasource filters.
        /// </summary>
        /// <param name="kind">Type of Object - Model or Object</param>
        /// <param name="sAPIName">API Name to be compared.</param>
        /// <returns>Returns true if API name matches with filter, else returns false</returns>
        public bool CanAddID(eParentInfoType kind, string sAPIName)
        {
            if (kind != eParentInfoType.Model && kind != eParentInfoType.Object)
                return false;            
            // The Types of all model filters, or of all object filters, are combined here.
            List<string> lstModelTypes = GetTypefilters(kind);
            // No configured types means every ID is accepted.
            if (lstModelTypes == null || lstModelTypes.Count <= 0)
                return true;
            if (lstModelTypes.Exists(item => string.Equals(sAPIName?.Trim(), item.Trim(), StringComparison.OrdinalIgnoreCase)))
                return true;
            return false;
        }

        /// <summary>
        /// Function to filter objects inside Model
        /// </summary>
        /// <param name="dtItemDetails">Dictionary containing Item details</param>
        /// <param name="lstObjectTypeFilters">List containing object type filters</param>
        private void FilterObjectsinsideModel(IDictionary<string, object> dtItemDetails, List<string> lstObjectTypeFilters)
        {
            KeyValuePair<string, object> kvModelObject = JsonHelper.GetNodeof(BriritorARISConstants._modelobjects, dtItemDetails);

            List<object> lstFiltObject = new List<object>();

            // Process if MDobjects exists having count greater than zero
            if ((kvModelObject.Value as List<object>)?.Count > 0)
            {
                (kvModelObject.Value as List<object>).ForEach(objItem =>
                {
                    Dictionary<string, object> dtFinalObject = FilteringObjects(objItem, lstObjectTypeFilters);
                    if (dtFinalObject.Count > 0)
                        lstFiltObject.Add(dtFinalObject);
                });
            }
            // The key is looked up case-insensitively, so a differently cased copy of the node is
            // also removed before the filtered list is written back.
            string sModelObjectNode = dtItemDetails.FirstOrDefault(item => string.Equals(item.Key, BriritorARISConstants._modelobjects, StringComparison.OrdinalIgnoreCase)).Key;
            if (!string.IsNullOrWhiteSpace(sModelObjectNode) && dtItemDetails.ContainsKey(sModelObjectNode))
                dtItemDetails.Remove(sModelObjectNode);
            // When nothing survives filtering, the node is left out entirely rather than stored as
            // an empty list.
            if (lstFiltObject.Count > 0)
                dtItemDetails[BriritorARISConstants._modelobjects] = lstFiltObject;
            return;
        }

        /// <summary>
        /// Process the data connection filter for obtaining Model types and object types.
        /// </summary>
        /// <param name="bApplyModelFilter">Returns true if model filter is to be applied. Returns false if no model filter has been modeled.</param>
        /// <param name="bApplyObjectFilter">Returns true if object filter is to be applied. Returns false if no object filter has been modeled.</param>
        /// <param name="lstModelTypeFilters">Returns list of model types specified.</param>
        /// <param name="lstObjectTypeFilters">Returns list of object types specified.</param>
        private void ProcessDataConnectionFilter(ref bool bApplyModelFilter, ref bool bApplyObjectFilter, List<string> lstModelTypeFilters, List<string> lstObjectTypeFilters)
        {
            bool bAplyModel = false;
            bool bAplyObjet = false;
            List<string> lstObjectGroupFilters = new List<string>();

            _oDataConnection?.ModelFilters?.ForEach(iModel =>
            {
                if (iModel == null)
                    return;                
                // A model type counts only when the filter also names at least one model group.
                if ((iModel?.ModelGroupNames?.Count > 0 && !string.IsNullOrWhiteSpace(iModel.Type)))
                {
                    bAplyModel = true;
                    lstModelTypeFilters.AddRange(iModel.Type.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList());
                }

                if (iModel.ObjectFilters?.Count > 0)
                {
                    iModel.ObjectFilters.ForEach(iObject =>
                    {
                        if (iObject == null)
                            return;
                        // An object filter applies when it has either groups or a type, so a
                        // group-only filter sets the flag without adding any types.
                        if ((iObject?.ObjectGroupNames?.Count > 0 || !string.IsNullOrWhiteSpace(iObject.Type)))
                        {
                            bAplyObjet = true;
                            lstObjectTypeFilters.AddRange(iObject.Type?.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries) ?? new string[0]);
                            // Each matching object filter adds its group names to this list.
                            lstObjectGroupFilters.AddRange(iObject?.ObjectGroupNames?.Select(item => item.GroupName)?.Where(r => !string.IsNullOrWhiteSpace(r))?.ToList() ?? new List<string>());
                        }
                    });
                }
            });

            bApplyModelFilter = bAplyModel;
            bApplyObjectFilter = bAplyObjet;

            // Identify the group IDs from the group name.            
            _lstApplicableGrpIDs = new List<string>();
            // Names not found among the group details are dropped; each remaining group then adds
            // itself and all descendant groups to the applicable set.
            lstObjectGroupFilters = GetGroupIDsFromName(lstObjectGroupFilters);
            lstObjectGroupFilters.ForEach(item =>
            {
                GetGroupFromCurrentToTop(item);

            });
        }

        /// <summary>
        /// Get types of data from ARIS
        /// </summary>
        /// <param name="kind">Type of data - Object or Model</param>
        /// <returns>List of Model or object types filtered in the datasource</returns>
        private List<string> GetTypefilters(eParentInfoType kind)
        {
            string sTypeFilters = string.Empty;
            _oDataConnection?.ModelFilters?.ForEach((iModel) =>
            {
                if (kind == eParentInfoType.Model)
                    sTypeFilters += !string.IsNullOrWhiteSpace(iModel.Type) ? "," + iModel.Type : string.Empty;
                else if (kind == eParentInfoType.Object)
                {
                    if (iModel.ObjectFilters?.Count > 0)
                    {
                        iModel.ObjectFilters.ForEach((iObject) =>
                        {
                            sTypeFilters += !string.IsNullOrWhiteSpace(iObject.Type) ? "," + iObject.Type : string.Empty;
                        });
                    }
                }
            });
            return sTypeFilters?.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries)?.ToList();
        }

        /// <summary>
        /// To match object type with Objects Sub object
        /// </summary>
        /// <param name="objItem">Dictionary object containing object type and objects</param>
        /// <param name="lstObjectTypeFilters">List of object filters</param>
        /// <returns>Dictionary containing filtered item</returns>
        private Dictionary<string, object> FilteringObjects(object objItem, List<string> lstObjectTypeFilters)
        {
            Dictionary<string, object> dtFinalObject = JsonHelper.ConverttoDictionary(objItem);
            KeyValuePair<string, object> kvObjAPIName = JsonHelper.GetNodeof(BriritorARISConstants._Apiname, dtFinalObject);
            

            // API condition check
            if (lstObjectTypeFilters == null)
                lstObjectTypeFilters = new List<string>();
            // The object is kept when no types are configured, or when its API name matches one of
            // them after trimming and ignoring case.
            if (!((lstObjectTypeFilters?.Count > 0 && kvObjAPIName.Value != null && lstObjectTypeFilters.Any((oAPIName) => string.Equals(kvObjAPIName.Value.ToString().Trim(), oAPIName.Trim(), StringComparison.OrdinalIgnoreCase))) || lstObjectTypeFilters.Count <= 0))
                dtFinalObject = new Dictionary<string, object>();
            else
            {
                //Filter group if filter specified
                KeyValuePair<string, object> kvObjParentGrp = JsonHelper.GetNodeof(BriritorARISConstants._ParentGroup, dtFinalObject);
                // The parent group node is assumed to be present and to be a dictionary whenever
                // it has a non-blank value.
                if (!string.IsNullOrWhiteSpace(kvObjParentGrp.Value.ToString()))
                {
                    Dictionary<string, object> dtObjParGrp = (Dictionary<string, object>)kvObjParentGrp.Value;
                    string sParentGrpID = JsonHelper.GetNodeof(BriritorARISConstants._Guid, dtObjParGrp).Value.ToString();
                    if (!string.IsNullOrWhiteSpace(sParentGrpID))
                    {
                        // An empty applicable group set means no group restriction, so only a
                        // non-empty set can reject an object.
                        if (_lstApplicableGrpIDs?.Count > 0 && !_lstApplicableGrpIDs.Any(iGrp => string.Equals(sParentGrpID.Trim(), iGrp.Trim(), StringComparison.OrdinalIgnoreCase)))
                            dtFinalObject = new Dictionary<string, object>();
                    }
                }
            }
            return dtFinalObject;
        }

        /// <summary>
        /// Get group IDs from the list of group names
        /// </summary>
        /// <param name="lstGroupTypes">List of group type names</param>
        /// <returns>List of group IDs</returns>
        private List<string> GetGroupIDsFromName(List<string> lstGroupTypes)
        {
            List<string> lstGroupIDs = new List<string>();

            lstGroupTypes.ForEach(item =>
            {
                // Names are matched trimmed and case-insensitively, and only the first group with
                // that name is used.
                ARISGroupDetail oAD = _lstGroupDetails.Find(grpDetail => string.Equals(item.Trim(), grpDetail.GroupName.Trim(), StringComparison.OrdinalIgnoreCase));
                if (!string.IsNullOrWhiteSpace(oAD?.GroupGuid))
                    lstGroupIDs.Add(oAD.GroupGuid);
            });

            return lstGroupIDs;
        }

        /// <summary>
        /// Get all the child groups from node specified to top node.
        /// </summary>
        /// <param name="sGroupID"></param>
        private void GetGroupFromCurrentToTop(string sGroupID)
        {

            // The check keeps each group ID only once, even if it is reached again through another
            // start group.
            if (!_lstApplicableGrpIDs.Contains(sGroupID))
                _lstApplicableGrpIDs.Add(sGroupID);
            // Recursion walks down from the given group to every child whose parent GUID matches,
            // so the set covers the whole subtree.
            _lstGroupDetails.FindAll(grpDetail => string.Equals(grpDetail.ParentGroupGuid.Trim(), sGroupID, StringComparison.OrdinalIgnoreCase))?.ForEach(item =>
            {
                GetGroupFromCurrentToTop(item.GroupGuid);
            });
        }

        /// <summary>
        /// Check if the item was updated after the last processing.
        /// </summary>
        /// <param name="dtItemDetails">Dictionary containing Model/object details</param>
        /// <param name="sLastRanDateTime">Last processing date time</param>
        /// <returns></returns>
        private bool FilterBasedonLastUpdate(IDictionary<string, object> dtItemDetails, string sLastRanDateTime)
        {

            bool bResult = false;
            // The update check runs only when net change is enabled and a last run time is given;
            // otherwise nothing is excluded.
            if (!_oDataConnection.bNetChange || string.IsNullOrWhiteSpace(sLastRanDateTime))
                return bResult;

            DateTime dtLastprocessed = Convert.ToDateTime(sLastRanDateTime);
            DateTime dtItemLastUpdate = DateTime.MinValue;

            (JsonHelper.GetNodeof(BriritorARISConstants._attributes, dtItemDetails).Value as List<object>)?.ForEach(objItem =>
            {
                Dictionary<string, object> dtAttribute = (Dictionary<string, object>)objItem;
                if (BriritorARISHelper.DoesDictionaryContainsAPI(dtAttribute, BriritorARISConstants._ATLastChng2))
                {
                    string sLastUpdate = JsonHelper.GetValueFromDictionary(dtAttribute, BriritorARISConstants._Value, null).ToString();
                    // If several attributes carry the last-change API, the last one read wins.
                    dtItemLastUpdate = Convert.ToDateTime(sLastUpdate);
                }
            });
            
            // An item without a last-change value is never excluded; it is excluded only when the
            // last run is strictly later than its change time.
            if (dtItemLastUpdate != DateTime.MinValue && DateTime.Compare(dtLastprocessed, dtItemLastUpdate) > 0)
                return true;
            return bResult;
        }
    }
}
