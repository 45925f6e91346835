/*
 * Lets a user search the Technopedia manufacturer REST service from a selector view and turn the
 * chosen result into a local Vendor object. OnEnterView reads the configuration, can lock the
 * manufacturer filter to a value passed by the activator, and fills idDict from Vendor rows that
 * carry a TP_ID. OnGetVendors builds a filtered query URL, and CreateDataSet follows the paged
 * results through each page's "meta.next" link into a grid; HighlightExistingObjects then marks
 * rows found in idDict. OnExitView runs a separate transaction for each selected row to find,
 * create or substitute a Vendor, then replaces the selection with those local references.
 * OnGetPreviewDataSet shows the raw JSON attributes kept on an unsaved row.
 */
using QuanoLix;
using AlfaCore;
using AlfaCore.DatabaseTableUsageModel;
using AlfaCore.Events;
using AlfaCore.Rest.v1;
using PrideRen;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Net;

namespace ITPlanSolution
{
    [AlfaClassAttribute("ViewHandler")]
    public class Technopedia_ManufacturerSelector : AlfaExecutable
    {
        /// <summary>
        /// Manufacturer name from the activator's "TechnopediaManufacturer" global; the "as string"
        /// cast leaves it null when that global is missing or is not a string.
        /// </summary>
        protected string tpVendor;

        /// <summary>
        /// Supplies the service URL, API path, authorization header, proxy, certificate, timeout,
        /// page size, search limit and class mappings used by the requests below.
        /// </summary>
        protected TechnopediaConfig config = new TechnopediaConfig();

        /// <summary>
        /// Picks __istartswith over __startswith for trailing-asterisk searches; it starts as
        /// false, so prefix matching is case-sensitive unless something sets it.
        /// </summary>
        protected bool bIgnoreCaseInStartsWithSupport;

        /// <summary>
        /// Maps Technopedia id strings (Vendor.TP_ID) to local Vendor references;
        /// CreateIdDictionary fills it and HighlightExistingObjects reads it.
        /// </summary>
        protected Dictionary<string, AlfaReference> idDict = new Dictionary<string, AlfaReference>();

        /// <summary>
        /// Name of the boolean grid column that HighlightExistingObjects sets for rows already in
        /// the local database.
        /// </summary>
        protected const string ExistsInDBColumn = "__ExistsInDB__";

        public Technopedia_ManufacturerSelector()
        {
        }

        [AlfaMethodAttribute("ViewHandler", "OnEnterView")]
        public virtual void OnEnterView(IAlfaView aView)
        {
            try
            {
                // Read first so that the later view events have the service settings.
                config.ReadXml(Cntx);

                if (aView.SelectorInfo.Activator != null)
                {
                    tpVendor = aView.SelectorInfo.Activator.Globals["TechnopediaManufacturer"] as string;
                    if (!String.IsNullOrEmpty(tpVendor))
                    {
                        // The filter field is disabled and prefilled so that every search stays
                        // tied to the manufacturer passed in by the activator.
                        IAlfaControl lCtrl = aView.FindControl("edtManufacturer");
                        if (lCtrl != null)
                        {
                            lCtrl.Enabled = false;
                            aView.PutCntxValue("edtManufacturer", new AlfaStrValue(tpVendor));
                        }

                    }

                    // The dictionary is only built when there is an activator; without one idDict
                    // stays empty and no result row is highlighted.
                    CreateIdDictionary();
                }

            }
            catch (Exception x)
            {
                aView.ErrorState.Set(x, AppError.Error);
            }
        }

        [AlfaMethodAttribute("ViewHandler", "OnGetPresentationData")]
        public virtual void OnGetVendors(AlfaPresentationDataSet aPO)
        {
            try
            {
                // Cleared up front so that an early return or an exception leaves the grid empty
                // rather than showing stale results.
                aPO.DataSet = null;

                config.CheckServerVarsXml(Cntx);

                string tpUrl = config.Service + config.Api + "manufacturer/";
                AlfaNameValueCollection qParams = new AlfaNameValueCollection();

                string sSearch = GetControlValue(aPO.View, "edtManufacturer");
                CreateWildcardParameter(qParams, "manufacturer", sSearch);

                string sOwner = GetControlValue(aPO.View, "edtOwner");
                CreateWildcardParameter(qParams, "manufacturer_owner", sOwner);

                string sIndustrytag = GetControlValue(aPO.View, "edtIndustryTag");
                CreateWildcardParameter(qParams, "industrytag_title", sIndustrytag);
                // When all three filters are blank no request is made, so the service is never
                // asked for an unfiltered manufacturer list.
                if (qParams.Count == 0)
                {
                    return;
                }

                CreateParameter(qParams, "format", "json");
                // The limit is the page size of each request, not the total; CreateDataSet keeps
                // fetching pages until SearchLimit. The invariant culture keeps the number free of
                // group separators.
                CreateParameter(qParams, "limit", config.DataPortion.ToString(CultureInfo.InvariantCulture));
                tpUrl += AlfaUrlManager.CreateQueryString(qParams);

                AlfaHttpClient client = new AlfaHttpClient(config.Proxy, config.CertificatePath);
                client.AddHeader("Authorization", config.Authorization);
                client.Timeout = config.Timeout;

                // The six columns shown to the user; showAttrsTr must hold their translated
                // captions in the same order.
                AlfaStrArray attrs = AlfaStrArray.FromCommaString("manufacturer,symbol,country,city,manufacturer_owner,industrytag_title");
                AlfaStrArray showAttrsTr = new AlfaStrArray();
                showAttrsTr.Add(SolTr.Translate("Manufacturer"));
                showAttrsTr.Add(SolTr.Translate("Symbol"));
                showAttrsTr.Add(SolTr.Translate("Country"));
                showAttrsTr.Add(SolTr.Translate("City"));
                showAttrsTr.Add(SolTr.Translate("Manufacturer Owner"));
                showAttrsTr.Add(SolTr.Translate("Industry Tag"));

                // Every column the grid stores: the shown six plus "id" and any attributes of the
                // Vendor class mapping, so that OnExitView finds them in the row's name-value
                // collection.
                AlfaStrArray showAttrs = new AlfaStrArray(attrs);
                showAttrs.Add("id");

                TechnopediaClassMapping lVendorMap = config.FindClassMappingByName("Vendor");
                if (lVendorMap != null)
                {
                    for (int i = 0; i < lVendorMap.Attributes.Count; i++)
                    {
                        showAttrs.Adjoin(lVendorMap.Attributes[i].TpAttr);
                    }
                }

                // Argument order matters here: CreateDataSet's attrs parameter gets the full
                // column list and its showAttrs parameter gets the visible six.
                CreateDataSet(aPO, tpUrl, showAttrs, attrs, showAttrsTr);
                if (aPO.DataSet != null)
                {
                    HighlightExistingObjects(aPO.DataSet, "manufacturer");
                }
            }
            catch (Exception x)
            {
                aPO.CaptionBarException = x;
            }
        }

        /// <summary>
        /// For each row whose key column value is a key of idDict, puts the local reference on the
        /// row, colours it green, makes it unselectable and sets the ExistsInDB flag.
        /// </summary>
        protected void HighlightExistingObjects(AlfaDataSet ds, string aKeyColumn)
        {
            if (AlfaDataSet.IsNullOrEmpty(ds))
            {
                return;
            }

            int col = ds.GetColIndex(ExistsInDBColumn);
            for (int i = 0; i < ds.Count; i++)
            {
                string s = ds.GetString(i, aKeyColumn);

                if (idDict.TryGetValue(s, out AlfaReference r))
                {
                    // Replaces the row's negative placeholder reference with the real Vendor
                    // reference.
                    ds[i].Reference = r;
                    ds[i].RowInfo = new AlfaDataSetRowInfo(Color.Gainsboro, Color.PaleGreen);
                    ds[i].RowInfo.FgColor = Color.Black;
                    ds[i].IsSelectable = false;

                    ds[i][col].Set(true);
                }
            }
        }

        /// <summary>
        /// Pages through the results starting at anUrl and creates one column for every entry of
        /// attrs. Only showAttrs, captioned by showAttrsTr, plus the "In Database" flag get column
        /// info.
        /// </summary>
        protected void CreateDataSet(AlfaPresentationDataSet aPO, string anUrl, AlfaStrArray attrs, AlfaStrArray showAttrs, AlfaStrArray showAttrsTr)
        {
            string service = config.Service;
            AlfaHttpClient client = new AlfaHttpClient(config.Proxy, config.CertificatePath);
            client.AddHeader("Authorization", config.Authorization);
            client.Timeout = config.Timeout;

            AlfaDataSet ds = Cntx.CreateDataSet();
            for (int i = 0; i < attrs.Count; i++)
            {
                ds.AddColumn(attrs[i], AlfaValueType.String, true);
            }
            ds.AddColumn(ExistsInDBColumn, AlfaValueType.Boolean, false);

            // Rows get placeholder references -1, -2, -3 and so on, unique within the grid;
            // OnGetPreviewDataSet treats a negative InstanceId as a row not yet saved.
            int classId = Cntx.GetClassId("Vendor");
            int id = -1;

            // objectCount counts every returned item, including skipped to_be_deleted ones.
            // bIsMoreObjectsFound turns false only when the limit stops the paging.
            int objectCount = 0;
            bool bIsMoreObjectsFound = true;

            while (true)
            {
                // Checked only before each request, so the total can pass SearchLimit by up to one
                // page. Example: SearchLimit 100 and pages of 50 give 100 after two pages (not
                // over), a third fetch reaches 150, and the caption says "More than 150".
                if (objectCount > config.SearchLimit)
                {
                    bIsMoreObjectsFound = false;
                    break;
                }

                string sResult = "";
                try
                {
                    sResult = client.MakeRequest(anUrl, AlfaHttpVerb.GET);
                }
                catch (WebException x)
                {
                    // Rethrown with the HTTP response body attached when there is one, so the
                    // caption bar shows the server's message.
                    throw ConvertWebException(x);
                }

                if (String.IsNullOrEmpty(sResult))
                {
                    // An empty or malformed response ends the loop, keeping the rows already
                    // read from earlier pages.
                    break;
                }

                AlfaJsonObjectArray res = new AlfaJsonObjectArray();
                TechnopediaManager.ReadJson(res, sResult);
                // A valid page parses to one top-level object holding "meta" plus at least one
                // item, so a page with only "meta" (fewer than two children) also ends the loop.
                if (res.Count != 1)
                {
                    break;
                }

                AlfaJsonObject aResponseObject = res[0];
                if (aResponseObject.Children == null || aResponseObject.Children.Count < 2)
                {
                    break;
                }

                AlfaJsonObject meta = aResponseObject.FindFirstChild("meta");
                if (meta == null)
                {
                    break;
                }
                // With meta removed, the remaining children are exactly the result items.
                aResponseObject.Children.Remove(meta);

                for (int i = 0; i < aResponseObject.Children.Count; i++)
                {
                    objectCount++;
                    AlfaJsonObject child = aResponseObject.Children[i];
                    // Items flagged to_be_deleted are counted but get no row.
                    if (String.IsNullOrEmpty(child.Attributes["to_be_deleted"]))
                    {
                        AlfaDataSetRow r = ds.AddEmptyRow();
                        r.Reference = new AlfaReference(classId, id--);
                        // The JSON item is kept on the row for OnGetPreviewDataSet.
                        r.Tag = child;

                        for (int j = 0; j < attrs.Count; j++)
                        {
                            string attr = attrs[j];

                            string val = child.Attributes[attr];
                            if (val != null)
                            {
                                // Attribute values are trimmed and stripped of characters that XML
                                // cannot hold before they are stored.
                                val = val.Trim();
                                val = val.CleanInvalidXmlChars();
                                ds.PutValue(ds.Count - 1, attr, val);
                            }
                        }
                    }
                }

                // The next-page link is relative and is prefixed with the service root; when it is
                // missing the last page has been read.
                anUrl = meta.Attributes["next"];
                if (String.IsNullOrEmpty(anUrl))
                {
                    break;
                }
                anUrl = service + anUrl;

            }

            ds.Sort();

            // Only the visible columns and the flag get column info; "id" and the mapped
            // attributes stay in the data without one.
            ds.Info = new AlfaDataSetInfo();
            for (int i = 0; i < showAttrs.Count; i++)
            {
                ds.Info.CreateColInfo(showAttrsTr[i], ds.GetColIndex(showAttrs[i]));
            }
            ds.Info.CreateColInfo(SolTr.Translate("In Database"), ds.GetColIndex(ExistsInDBColumn));

            aPO.MultiSelect = false;
            aPO.DataSet = ds;
            // The caption distinguishes three cases: nothing found, paging stopped at the limit,
            // or a complete result count.
            if (objectCount == 0)
            {
                aPO.CaptionBarString = SolTr.Translate("No Technopedia manufacturers have been found in Technopedia.");
            }
            else
            if (!bIsMoreObjectsFound)
            {
                aPO.CaptionBarString = string.Format(SolTr.Translate("More than {0} Technopedia manufacturers have been found in Technopedia. Please redefine your search criteria"), objectCount);
            }
            else
            {
                aPO.CaptionBarString = string.Format(SolTr.Translate("{0} Technopedia manufacturers have been found in Technopedia."), objectCount);
            }
        }

        /// <summary>
        /// Returns the original exception when there is no response or its body is empty; otherwise
        /// returns an AlfaSolutionException whose message adds the body after " : " and which keeps
        /// the original stack trace text.
        /// </summary>
        private Exception ConvertWebException(WebException ex)
        {
            string sRes = string.Empty;
            if (ex.Response == null)
            {
                return ex;
            }

            Exception outEx = ex;

            using (Stream stream = ex.Response.GetResponseStream())
            {
                if (stream != null)
                {
                    using (StreamReader sr = new StreamReader(stream))
                    {
                        sRes = sr.ReadToEnd();
                    }
                }
            }
            string sResult = sRes;
            if (!String.IsNullOrEmpty(sResult))
            {
                outEx = new AlfaSolutionException(ex.Message + " : " + sResult, ex.StackTrace);
            }

            return outEx;
        }
        /// <summary>
        /// Returns the trimmed text of a view control. A missing control or a null value gives "",
        /// and a boolean control gives "Y" or "N".
        /// </summary>
        protected string GetControlValue(AlfaView aView, string aCtrlName)
        {
            IAlfaControl lCtrl = aView.FindControl(aCtrlName);
            if (lCtrl == null)
            {
                return "";
            }
            string res = "";
            switch (lCtrl.ControlDef.ValueType)
            {
                case AlfaValueType.Boolean:
                    bool b = aView.GetCntxBoolValue(aCtrlName);
                    res = "N";
                    if (b)
                    {
                        res = "Y";
                    }
                    break;
                default:
                    res = aView.GetCntxStrValue(aCtrlName);
                    break;
            }

            if (res == null)
            {
                return "";
            }
            return res.Trim();
        }

        /// <summary>
        /// Adds nothing for a blank value. Examples for "manufacturer": "*soft" gives
        /// manufacturer__icontains=soft; "Micro*" gives manufacturer__startswith=Micro; "Microsoft"
        /// gives __icontains when AutoWildCard is on, otherwise an exact manufacturer=Microsoft;
        /// "Mi*cro" gives an exact match on "Micro", because every asterisk is removed.
        /// </summary>
        protected void CreateWildcardParameter(QuanoLix.AlfaNameValueCollection qParams, string aParam, string aValue)
        {
            if (!String.IsNullOrEmpty(aValue))
            {
                string sFilter = "";
                if (aValue.StartsWith("*") ||
                    (Cntx.ModelSource.SearchManager.AutoWildCard && !aValue.Contains("*")))
                {
                    sFilter = "__icontains";
                }
                else if (aValue.EndsWith("*"))
                {
                    if (bIgnoreCaseInStartsWithSupport)
                    {
                        sFilter = "__istartswith";
                    }
                    else
                    {
                        sFilter = "__startswith";
                    }
                }
                aValue = aValue.Replace("*", "");
                qParams[aParam + sFilter] = aValue;
            }
        }

        /// <summary>
        /// Skips blank values, so a blank setting never adds an empty query parameter.
        /// </summary>
        protected void CreateParameter(QuanoLix.AlfaNameValueCollection qParams, string aParam, string aValue)
        {
            if (!String.IsNullOrEmpty(aValue))
            {
                qParams[aParam] = aValue;
            }

        }

        protected void CreateIdDictionary()
        {
            // Cleared first so that re-entering the view rebuilds it from the current database
            // state.
            idDict.Clear();

            AlfaClass lClass = Cntx.ModelSource.FindClassByName("Vendor");
            if (lClass != null &&
                lClass.HasProperty("TP_ID"))
            {
                string sql = String.Format("SELECT REFSTR,TP_ID FROM {0} WHERE TP_ID IS NOT NULL",
                    lClass.DBTableName);
                AlfaDataSet ds = Cntx.ModelSource.GetDataSetSql(sql);
                if (AlfaDataSet.IsNullOrEmpty(ds))
                {
                    return;
                }

                for (int i = 0; i < ds.Count; i++)
                {
                    string tpId = ds.GetString(i, "TP_ID");

                    // Empty ids are skipped; when two Vendors share a TP_ID, the later row
                    // overwrites the earlier entry.
                    if (tpId != "")
                    {
                        AlfaReference r = ds.GetReference(i, "REFSTR");
                        idDict[tpId] = r;
                    }
                }
            }
        }
        [AlfaMethodAttribute("ViewHandler", "OnExitView")]
        public virtual void OnExitView(IAlfaView aView, bool bRes)
        {
            // Does nothing unless the selector was confirmed.
            if (!bRes)
            {
                return;

            }
            try
            {
                AlfaRefArray selection = aView.SelectorInfo.Selection;
                if (selection.Count == 0)
                {
                    return;
                }

                AlfaDataSet ds = aView.GetControlDataSet("dsManufacturers");
                if (AlfaDataSet.IsNullOrEmpty(ds))
                {
                    return;
                }

                TechnopediaManager manager = new TechnopediaManager(Cntx, config);

                AlfaRefArray newSelection = new AlfaRefArray();

                // Walks the grid rather than the selection, so the new selection follows the
                // sorted grid order.
                for (int i = 0; i < ds.Count; i++)
                {
                    if (selection.Contains(ds[i].Reference))
                    {
                        AlfaNameValueCollection nv = ds.GetNameValueCollectionFromRow(i);
                        
                        // Each row has its own transaction, committed only when a Vendor reference
                        // comes out. An exception rolls back that row and reaches the outer catch,
                        // which ends the loop while earlier rows stay committed.
                        Cntx.StartTransaction();
                        bool bCommit = false;
                        string sMan = nv["manufacturer"];
                        try
                        {
                            bool bNew = false;

                            AlfaReference lSubstituteBaseObject = AlfaReference.Empty;
                            if (aView.SelectorInfo.Activator != null)
                            {
                                lSubstituteBaseObject = aView.SelectorInfo.Activator.Globals["SubstituteBaseObject"] as AlfaReference;
                            }

                            // With a SubstituteBaseObject from the activator, that existing object
                            // is replaced with Technopedia data; otherwise a Vendor is found or
                            // created by manufacturer name.
                            if (!AlfaReference.IsNullOrEmpty(lSubstituteBaseObject))
                            {
                                manager.ReplaceVendorWithTechnopediaVendor(nv, lSubstituteBaseObject, out bNew);
                            }
                            else
                            {
                                lSubstituteBaseObject = manager.FindOrCreateVendor(sMan, out bNew, nv);
                            }

                            if (!AlfaReference.IsNullOrEmpty(lSubstituteBaseObject))
                            {
                                newSelection.Adjoin(lSubstituteBaseObject);
                                if (bNew)
                                {
                                    // For a newly created Vendor, the active transaction gets a
                                    // precondition with a negative result type, based on a query
                                    // for any Vendor that already has this Technopedia id. The
                                    // single quotes in the id are doubled to keep the SQL literal
                                    // intact.
                                    AlfaMemTransaction lMemTransaction = Cntx.ModelSource.GetActiveTransaction();
                                    string sId = ds.GetString(i, "id");
                                    AlfaTACondition lTACondition = new AlfaTACondition();
                                    lTACondition.Query = string.Format("SELECT REFSTR FROM VENDOR WHERE TP_ID = '{0}'", sId?.Replace("'", "''"));
                                    lTACondition.ResultType = AlfaRuleResultType.Negative;
                                    lMemTransaction.AddPreCondition(lTACondition);
                                }
                                bCommit = true;
                            }
                        }
                        finally
                        {
                            Cntx.EndTransaction(bCommit);
                        }

                    }

                }

                string className = "Vendor";
                // The auto-translation event runs in its own transaction after all rows are done;
                // a failure there is only logged and does not block the selection update.
                if (AlfaTranslationServiceInfo.GenerateAutoTranslateClassEvent(this.Cntx.ModelSource, className, null))
                {
                    Dictionary<string, string> paramList = new Dictionary<string, string>();
                    paramList.Add("@ClassName", className);
                    Cntx.StartTransaction();
                    bool bCommit = false;
                    try
                    {
                        this.Cntx.ModelSource.EventManager.RegisterEvent(
                            "GetAutomatedTranslations_For_Class",
                            AlfaReference.Empty,
                            AlfaReference.Empty,
                            AlfaReference.Empty,
                            paramList);
                        bCommit = true;
                    }
                    catch (Exception ex)
                    {
                        LogHelper.WriteDebug(LogSubjects.General, ex.Message, ex);
                    }
                    finally
                    {
                        Cntx.EndTransaction(bCommit);
                    }
                }

                // Callers get local Vendor references instead of the grid's negative placeholders;
                // rows that gave no reference drop out.
                aView.SelectorInfo.Selection.Set(newSelection);
            }
            catch (Exception x)
            {
                aView.ErrorState.Set(x, AppError.Error);
            }
        }

        /// <summary>
        /// Builds a one-row preview with a column for each JSON attribute of an unsaved row, using
        /// that attribute's first value.
        /// </summary>
        [AlfaMethodAttribute("ViewHandler", "OnGetPreviewDataSet")]
        public virtual void OnGetPreviewDataSet(AlfaPresentationDataSet aPO, AlfaActionInfo anInfo)
        {
            try
            {
                if (aPO.DataSet == null)
                {
                    return;
                }
                AlfaDataSetRow r = aPO.DataSet.Rows.FindRowByReference(anInfo.Reference);
                // Only rows with a negative placeholder id and a JSON object in Tag are previewed;
                // other rows leave anInfo.DataSet unchanged.
                if (r != null &&
                    r.Reference.InstanceId < 0 &&
                    r.Tag != null &&
                    r.Tag is AlfaJsonObject)
                {
                    AlfaDataSet ds = Cntx.CreateDataSet();
                    AlfaJsonObject child = r.Tag as AlfaJsonObject;
                    int cnt = child.Attributes.Count;
                    AlfaDataSetRow rr = null;
                    for (int i = 0; i < cnt; i++)
                    {
                        string key = child.Attributes.GetKey(i);
                        string[] values = child.Attributes.GetValues(i);
                        if (values == null ||
                            values.Length == 0)
                        {
                            continue;
                        }
                        string val = values[0];
                        ds.AddColumn(key, AlfaValueType.String, false);
                        // The row is created lazily, so an item whose attributes all lack values
                        // gives a dataset with no columns and no row.
                        if (rr == null)
                        {
                            rr = ds.AddEmptyRow();
                        }
                        // The value goes into the column just added, so column and value stay
                        // paired even when attributes are skipped.
                        rr[ds.Columns.Count - 1].Set(val);
                    }
                    anInfo.DataSet = ds;
                }
            }
            catch (Exception ex)
            {
                // Errors are reported on the presentation object instead of being thrown.
                aPO.ErrorState.Set(ex, AppError.Error);
            }
        }
    }

}
