/*
 * Turns one API response of nested dictionaries into flat row dictionaries held in an
 * ARISProcessedData. PrepareARISProcessedInfo resets the result, records the connection and model
 * guid, and dispatches model or object responses to the populate methods. A model response yields
 * one model row, plus object, relationship and attribute data for every item. An object response
 * yields one object row, plus assignment and attribute data for every item. Parent group
 * references are resolved through the per-language group table given to the constructor, walking
 * up the group ancestry, and GetProcessedDetails returns the result once PrepareARISProcessedInfo
 * has run.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using AlfaCore;
using QuanoLix;
using Briritor.Extensions.Helpers;
using Briritor.Extensions.ARISHelper.Models;

namespace Briritor.Extensions.ARISDataGetter
{
    public partial class ARISFormatResponse : IProcessARISResponse
    {
        /// <summary>
        /// Replaced by a new instance on every PrepareARISProcessedInfo call, so
        /// GetProcessedDetails returns null before the first call. Its bProcessAttributes flag is
        /// false only while the first item or first language is handled, which is how header rows
        /// get added just once.
        /// </summary>
        private ARISProcessedData _objARISProcessedInfo;        
        private string _GUILink;
        private string _DataConnectName = string.Empty;
        /// <summary>
        /// Written only for responses that are not of kind Object, so an object response reuses the
        /// guid from an earlier model response on this instance, or the empty string if there was
        /// none.
        /// </summary>
        private string _ModelGUID = string.Empty;
        private ARISSvcConnection _ArisConRef = new ARISSvcConnection();
        /// <summary>
        /// Group details keyed by language; each list is searched by group guid in
        /// PopulateGroupInfo, and every key is visited for each parent group reference.
        /// </summary>
        Dictionary<string, List<ARISGroupDetail>> _dtGroupDetails;
        ADIF_LogWriter _LogWriter;  

        /// <summary>
        /// Only stores references; the connection name, connection and model guid are filled later,
        /// per response, by PrepareARISProcessedInfo.
        /// </summary>
        public ARISFormatResponse(string GUILink, Dictionary<string, List<ARISGroupDetail>> dtGroupDetails, ADIF_LogWriter oLogWriter)
        {
            this._GUILink = GUILink;
            this._dtGroupDetails = dtGroupDetails;
            _LogWriter = oLogWriter;
        }

        #region Public Methods
        /// <summary>
        /// Must run before GetProcessedDetails; each call discards the previous result, so one
        /// instance handles one response at a time.
        /// </summary>
        public void PrepareARISProcessedInfo(ARISAPIResponseData oAnArisData)
        {
            _objARISProcessedInfo = new ARISProcessedData();          
            _DataConnectName = oAnArisData.DataConnectionName;
            _ArisConRef = oAnArisData.ArisConnection;

            // Keep the model guid, it is needed while processing the attributes when the api response does not carry the model guids
            if (oAnArisData.eKindOf != eParentInfoType.Object)
                _ModelGUID = oAnArisData.guid;
            
            List<object> collProcessed = new List<object>();

            // With no items the fresh result is kept empty, although the connection name,
            // connection and model guid above have already been updated.
            if(oAnArisData.diclstItems == null) return;

            // Only the item values are kept; the populate methods cast each one to
            // Dictionary<string, object>, and the keys are dropped.
            foreach (KeyValuePair<string, IDictionary<string, dynamic>> item in oAnArisData.diclstItems)
            {
                collProcessed.Add(item.Value);
            }
            PopulateBasedonKindType(collProcessed, oAnArisData.eKindOf);
        
        }

        public ARISProcessedData GetProcessedDetails()
        {
            return _objARISProcessedInfo;
        }
        #endregion

        #region PrivateMethods
        /// <summary>
        /// Only Model and Object kinds add anything; any other kind leaves the freshly created
        /// result empty.
        /// </summary>
        private void PopulateBasedonKindType(List<object> lstBasedonLang, eParentInfoType eKind)
        {
            switch (eKind)
            {
                case eParentInfoType.Model:
                    PopulateModelInfo(lstBasedonLang);
                    break;

                case eParentInfoType.Object:
                    PopulateObjectInfo(lstBasedonLang);
                    break;
            }
        }

        /// <summary>
        /// Any exception from an item is logged and not rethrown, so rows added for earlier items
        /// stay in the result.
        /// </summary>
        private void PopulateModelInfo( List<object> objAnArisProcess)
        {
            try
            {
                Dictionary<string, object> dicModelAttrDet = new Dictionary<string, object>(); ;
                // Passing _Guid puts the model guid under the plain guid key, where the GUI link
                // step below reads it, instead of under the model guid key used for object rows.
                dicModelAttrDet = dicModelAttrDet.Merge(ReadSourceBasicInfo(BriritorARISConstants._Guid));

                _objARISProcessedInfo.bProcessAttributes = false;

                objAnArisProcess.ForEach(item =>
                {
                    Dictionary<string, object> objCompleteInfo = (Dictionary<string, object>)item;
                    // True only for the first item: model header fields are merged from it alone,
                    // and later items only contribute object, relationship and attribute data.
                    if (!_objARISProcessedInfo.bProcessAttributes)
                    {
                        dicModelAttrDet = dicModelAttrDet.Merge(ReadParentGroupID(objCompleteInfo));
                        dicModelAttrDet = dicModelAttrDet.Merge(ReadBasicInfo(objCompleteInfo));
                        // Reads guid and api name from the row built so far, so it must follow the
                        // source info and ReadBasicInfo merges that put those keys in place.
                        dicModelAttrDet = dicModelAttrDet.Merge(ReadGUILinkInfo(dicModelAttrDet));
                        dicModelAttrDet = dicModelAttrDet.Merge(ReadCommonInfo(objCompleteInfo));
                        // The row is added only once, because the flag is set to true at the end
                        // of the first iteration.
                        _objARISProcessedInfo.ModelInfo.Add(dicModelAttrDet);
                    }
                    PopulateObjectInfo(objCompleteInfo);
                    PopulateRelationshipInfo(objCompleteInfo);
                    PopulateAttributeInfo(objCompleteInfo, eParentInfoType.Model, objCompleteInfo.GetValueFromDictionary(BriritorARISConstants._Guid).ToString());
                    _objARISProcessedInfo.bProcessAttributes = true;
                });
            }
            catch (Exception ex)
            {
                FileHelper.WriteLogs(string.Format(ExtensionsTr.Translate("Error while populating the business process model information: {0}", true), ex.GetCombinedMessageFromAllExceptions()), _LogWriter, AlfaLogEntryType.ERROR, null);
            }
        }

        /// <summary>
        /// Same first-item pattern as the model path: the flag is cleared here and set after each
        /// item, so ReadObjectInfo writes an object row only for the first item.
        /// </summary>
        private void PopulateObjectInfo(List<object> objAnArisProcess)
        {
            _objARISProcessedInfo.bProcessAttributes = false;
            objAnArisProcess.ForEach(item =>
            {
                Dictionary<string, object> objCompleteInfo = (Dictionary<string, object>)item;
                ReadObjectInfo( objCompleteInfo);
                _objARISProcessedInfo.bProcessAttributes = true;
            });
        }

        /// <summary>
        /// Assignment and attribute data are gathered for every item, using the item's own guid;
        /// the header row is built only while the flag is false.
        /// </summary>
        private void ReadObjectInfo(Dictionary<string, object> dictCompleteInfo)
        {
            Dictionary<string, object> dictObjInfo = new Dictionary<string, object>();
            if (!_objARISProcessedInfo.bProcessAttributes)
            {
                // With no argument the source info stores _ModelGUID under the model guid key,
                // which links the object row to the last model seen by this instance.
                dictObjInfo = dictObjInfo.Merge(ReadSourceBasicInfo());
                dictObjInfo = dictObjInfo.Merge(ReadParentGroupID(dictCompleteInfo));
                dictObjInfo = dictObjInfo.Merge(ReadObjectSpecificInfo(dictCompleteInfo));
                _objARISProcessedInfo.ObjectInfo.Add(dictObjInfo);
            }
            PopulateAssignmentInfo(dictCompleteInfo, dictCompleteInfo.GetValueFromDictionary(BriritorARISConstants._Guid).ToString());
            PopulateAttributeInfo(dictCompleteInfo, eParentInfoType.Object, dictCompleteInfo.GetValueFromDictionary(BriritorARISConstants._Guid).ToString());
        }
        
        /// <summary>
        /// Adds the group and then recurses to its parent, so one call can add a whole ancestor
        /// chain. For example, group A with parent B, where B's parent is marked not applicable,
        /// adds A, then B, and stops because B's parent becomes null.
        /// </summary>
        private void PopulateGroupInfo(string sGroupID, string slangKey, bool bProcessAttributes)
        {
            Dictionary<string, object> dictGroupInfo = new Dictionary<string, object>();
            // The language key comes from the dictionary's own keys in ReadParentGroupID, so the
            // indexer finds it; the guid match is ordinal and case-sensitive.
            ARISGroupDetail theGroupDetail = _dtGroupDetails[slangKey].Find(item => string.Equals(item.GroupGuid, sGroupID));
            // A missing group, or one with a blank name, also ends the climb up the ancestry,
            // because the recursion below is never reached.
            if (theGroupDetail == null || string.IsNullOrWhiteSpace(theGroupDetail.GroupName))
                return;
            
            BriritorARISHelper.CheckAndAddToDict(dictGroupInfo, BriritorARISConstants._DataConnectionName, _DataConnectName);
            BriritorARISHelper.CheckAndAddToDict(dictGroupInfo, BriritorARISConstants._GroupGuid, sGroupID);
            BriritorARISHelper.CheckAndAddToDict(dictGroupInfo, BriritorARISConstants._ArisConnection, _ArisConRef.oArisConRef.ToString());
            // The not-applicable marker is compared case-insensitively and becomes null, which
            // stops the recursion at the root group.
            string parentGUID = !string.Equals(theGroupDetail.ParentGroupGuid, BriritorARISConstants._NotApplicable, StringComparison.OrdinalIgnoreCase)
                ? theGroupDetail.ParentGroupGuid : null;

            BriritorARISHelper.CheckAndAddToDict(dictGroupInfo, BriritorARISConstants._ParentGroupGuid, parentGUID);
            BriritorARISHelper.CheckAndAddToDict(dictGroupInfo, BriritorARISConstants._GroupName, theGroupDetail.GroupName);
            
            // The comparison uses the five keys set so far, before the language and attribute keys
            // are added, so the same group reached through several children is handled only once.
            if (!_objARISProcessedInfo.GroupInfo.Exists(item => item.CompareForEquals(dictGroupInfo)))
            {
                // Group rows are added only for the first language; later languages reach this
                // point only to gather attributes.
                if (!bProcessAttributes)
                    _objARISProcessedInfo.GroupInfo.Add(dictGroupInfo);
                // These entries go into the same dictionary object that may just have been stored
                // in GroupInfo, not into a copy.
                BriritorARISHelper.CheckAndAddToDict(dictGroupInfo, BriritorARISConstants._TypeName, BriritorARISConstants._GroupName);
                BriritorARISHelper.CheckAndAddToDict(dictGroupInfo, BriritorARISConstants._Value, theGroupDetail.GroupName);
                BriritorARISHelper.CheckAndAddToDict(dictGroupInfo, BriritorARISConstants._Language, slangKey);
                BriritorARISHelper.CheckAndAddToDict(dictGroupInfo, BriritorARISConstants._Id, sGroupID);
                PopulateAttributeInfo(dictGroupInfo, eParentInfoType.Group, sGroupID);
            }
            if (!string.IsNullOrWhiteSpace(parentGUID))
            {
                PopulateGroupInfo(theGroupDetail.ParentGroupGuid, slangKey, bProcessAttributes);
            }
        }

        /// <summary>
        /// Copies each relation field only when the key exists, so a sparse response gives a
        /// smaller dictionary rather than null values. Source and target links are read from their
        /// nested href entries.
        /// </summary>
        private Dictionary<string, object> ReadRelationSpecificInfo(Dictionary<string, object> objDictInfo)
        {
            Dictionary<string, object> dictRelationInfo = new Dictionary<string, object>();
            if (JsonHelper.DoesDictionaryContainsKey(objDictInfo, BriritorARISConstants._Guid))
                BriritorARISHelper.CheckAndAddToDict(dictRelationInfo, BriritorARISConstants._Guid, objDictInfo.GetValueFromDictionary(BriritorARISConstants._Guid));
            
            if (JsonHelper.DoesDictionaryContainsKey(objDictInfo, BriritorARISConstants._Occid))
                BriritorARISHelper.CheckAndAddToDict(dictRelationInfo, BriritorARISConstants._Occid, objDictInfo.GetValueFromDictionary(BriritorARISConstants._Occid));
            
            dictRelationInfo = dictRelationInfo.Merge(ReadBasicInfo(objDictInfo));
            dictRelationInfo = dictRelationInfo.Merge(ReadCommonInfo(objDictInfo));
            
            if (JsonHelper.DoesDictionaryContainsKey(objDictInfo, BriritorARISConstants._Source_guid))
                BriritorARISHelper.CheckAndAddToDict(dictRelationInfo, BriritorARISConstants._Source_guid, objDictInfo.GetValueFromDictionary(BriritorARISConstants._Source_guid));
            
            if (JsonHelper.DoesDictionaryContainsKey(objDictInfo, BriritorARISConstants._Target_guid))
                BriritorARISHelper.CheckAndAddToDict(dictRelationInfo, BriritorARISConstants._Target_guid, objDictInfo.GetValueFromDictionary(BriritorARISConstants._Target_guid));
            
            if (JsonHelper.DoesDictionaryContainsKey(objDictInfo, BriritorARISConstants._Source_link))
                BriritorARISHelper.CheckAndAddToDict(dictRelationInfo, BriritorARISConstants._Source_link, objDictInfo.GetValueFromDictionary(BriritorARISConstants._Source_link, BriritorARISConstants._Href));
            
            if (JsonHelper.DoesDictionaryContainsKey(objDictInfo, BriritorARISConstants._Target_link))
                BriritorARISHelper.CheckAndAddToDict(dictRelationInfo, BriritorARISConstants._Target_link, objDictInfo.GetValueFromDictionary(BriritorARISConstants._Target_link, BriritorARISConstants._Href));
            
            if (JsonHelper.DoesDictionaryContainsKey(objDictInfo, BriritorARISConstants._Source_occid))
                BriritorARISHelper.CheckAndAddToDict(dictRelationInfo, BriritorARISConstants._Source_occid, objDictInfo.GetValueFromDictionary(BriritorARISConstants._Source_occid));
            
            if (JsonHelper.DoesDictionaryContainsKey(objDictInfo, BriritorARISConstants._target_occid))
                BriritorARISHelper.CheckAndAddToDict(dictRelationInfo, BriritorARISConstants._target_occid, objDictInfo.GetValueFromDictionary(BriritorARISConstants._target_occid));
            return dictRelationInfo;
        }

        /// <summary>
        /// Builds the object header: ids, basic info, the api link from the nested link href
        /// (stored under the api link key), the symbol names, then the common fields.
        /// </summary>
        private Dictionary<string, object> ReadObjectSpecificInfo(Dictionary<string, object> objDictInfo)
        {
            Dictionary<string, object> dictObjSpecInfo = new Dictionary<string, object>();

            if (JsonHelper.DoesDictionaryContainsKey(objDictInfo, BriritorARISConstants._Guid))
                BriritorARISHelper.CheckAndAddToDict(dictObjSpecInfo, BriritorARISConstants._Guid, objDictInfo.GetValueFromDictionary(BriritorARISConstants._Guid));
            
            if (JsonHelper.DoesDictionaryContainsKey(objDictInfo, BriritorARISConstants._Occid))
                BriritorARISHelper.CheckAndAddToDict(dictObjSpecInfo, BriritorARISConstants._Occid, objDictInfo.GetValueFromDictionary(BriritorARISConstants._Occid));
            
            dictObjSpecInfo = dictObjSpecInfo.Merge(ReadBasicInfo(objDictInfo));

            if (JsonHelper.DoesDictionaryContainsKey(objDictInfo, BriritorARISConstants._Link))
                BriritorARISHelper.CheckAndAddToDict(dictObjSpecInfo, BriritorARISConstants._Apilink, objDictInfo.GetValueFromDictionary(BriritorARISConstants._Link, BriritorARISConstants._Href));
            
            if (JsonHelper.DoesDictionaryContainsKey(objDictInfo, BriritorARISConstants._Symbolname))
                BriritorARISHelper.CheckAndAddToDict(dictObjSpecInfo, BriritorARISConstants._Symbolname, objDictInfo.GetValueFromDictionary(BriritorARISConstants._Symbolname));
            
            if (JsonHelper.DoesDictionaryContainsKey(objDictInfo, BriritorARISConstants._Symbol_apiname))
                BriritorARISHelper.CheckAndAddToDict(dictObjSpecInfo, BriritorARISConstants._Symbol_apiname, objDictInfo.GetValueFromDictionary(BriritorARISConstants._Symbol_apiname));
            
            dictObjSpecInfo = dictObjSpecInfo.Merge(ReadCommonInfo(objDictInfo));
            return dictObjSpecInfo;
        }        

        /// <summary>
        /// Returns an empty dictionary when neither the api name nor the type name key is present.
        /// </summary>
        private Dictionary<string, object> ReadBasicInfo(Dictionary<string, object> objDictInfo)
        {
            Dictionary<string, object> dictBasicInfo = new Dictionary<string, object>();
            if (JsonHelper.DoesDictionaryContainsKey(objDictInfo, BriritorARISConstants._Apiname))
                BriritorARISHelper.CheckAndAddToDict(dictBasicInfo, BriritorARISConstants._Apiname, objDictInfo.GetValueFromDictionary(BriritorARISConstants._Apiname));
            
            if (JsonHelper.DoesDictionaryContainsKey(objDictInfo, BriritorARISConstants._TypeName))
                BriritorARISHelper.CheckAndAddToDict(dictBasicInfo, BriritorARISConstants._TypeName, objDictInfo.GetValueFromDictionary(BriritorARISConstants._TypeName));
            return dictBasicInfo;
        }

        /// <summary>
        /// Only the string form of the value is copied, and only when it is not blank. Because
        /// Dictionary.Add is used, a key already in the target throws ArgumentException.
        /// </summary>
        private void AddIfNotEmpty(Dictionary<string, object> dictBasicInfo, ref Dictionary<string, object> dictSortedBasicInfo, string strKey)
        {
            string strCellValue = dictBasicInfo.GetValueFromDictionary(strKey).ToString();
            if (!string.IsNullOrWhiteSpace(strCellValue))
                dictSortedBasicInfo.Add(strKey, strCellValue);
        }

        /// <summary>
        /// A null, empty or whitespace column name falls back to the model guid key; the model path
        /// passes the guid key instead.
        /// </summary>
        private Dictionary<string, object> ReadSourceBasicInfo(string sGUIDColName = null)
        {
            if (string.IsNullOrWhiteSpace(sGUIDColName))
                sGUIDColName = BriritorARISConstants._ModelGuid;
            
            Dictionary<string, object> dictSourceInfo = new Dictionary<string, object>();
            
            BriritorARISHelper.CheckAndAddToDict(dictSourceInfo, BriritorARISConstants._DataConnectionName, _DataConnectName);
            BriritorARISHelper.CheckAndAddToDict(dictSourceInfo, sGUIDColName, _ModelGUID);
            BriritorARISHelper.CheckAndAddToDict(dictSourceInfo, BriritorARISConstants._ArisConnection, _ArisConRef.oArisConRef.ToString());
            return dictSourceInfo;
        }

        /// <summary>
        /// A target guid, when present, replaces the item's own guid. The diagram link type,
        /// derived from the api name, and the compressed guid are passed to string.Format as
        /// arguments 0 and 1 against the _GUILink pattern.
        /// </summary>
        private Dictionary<string, object> ReadGUILinkInfo(Dictionary<string, object> lstParentDetails)
        {
            Dictionary<string, object> dictLinkInfo = new Dictionary<string, object>();
            string sGuid = lstParentDetails.GetValueFromDictionary(BriritorARISConstants._Guid).ToString();
            string sapiName = lstParentDetails.GetValueFromDictionary(BriritorARISConstants._Apiname).ToString();
            if (JsonHelper.DoesDictionaryContainsKey(lstParentDetails, BriritorARISConstants._Target_guid))
                sGuid = lstParentDetails.GetValueFromDictionary(BriritorARISConstants._Target_guid).ToString();
            string sGUILink = string.Format(_GUILink, ArisHelper.GetDiagramLinkType(sapiName), ArisHelper.CompressGuid(sGuid));
            BriritorARISHelper.CheckAndAddToDict(dictLinkInfo, BriritorARISConstants._Guilink, sGUILink);
            return dictLinkInfo;
        }

        /// <summary>
        /// The returned dictionary holds only the parent group guid, or nothing when the item has
        /// no parent group or the group lacks a guid. As a side effect it fills the group rows and
        /// their attributes.
        /// </summary>
        private Dictionary<string, object> ReadParentGroupID(Dictionary<string, object> lstParentDetails)
        {
            Dictionary<string, object> dictGroupInfo = new Dictionary<string, object>();
            if (!JsonHelper.DoesDictionaryContainsKey(lstParentDetails, BriritorARISConstants._ParentGroup))
                return dictGroupInfo;

            object objGroupValue = lstParentDetails.GetValueFromDictionary(BriritorARISConstants._ParentGroup);
            Dictionary<string, object> objGroup = JsonHelper.ConverttoDictionary(objGroupValue);
            if (!JsonHelper.DoesDictionaryContainsKey(objGroup, BriritorARISConstants._Guid))
                return dictGroupInfo;

            string groupGUId = objGroup.GetValueFromDictionary(BriritorARISConstants._Guid).ToString();
            bool bProcessAttributes = false;
            // The closure flips the captured flag after the first language, so for languages "en"
            // and "de" the first one enumerated adds the group rows and both gather attributes.
            // ToList takes a snapshot of the language entries before the calls run.
            _dtGroupDetails.ToList().ForEach(item => { PopulateGroupInfo(groupGUId, item.Key, bProcessAttributes); bProcessAttributes = true; });
            BriritorARISHelper.CheckAndAddToDict(dictGroupInfo, BriritorARISConstants._ParentGroupGuid, groupGUId);
            return dictGroupInfo;
        }
        #endregion
    }
}
