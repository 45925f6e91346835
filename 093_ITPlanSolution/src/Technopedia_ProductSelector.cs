/*
 * Lets a user pick software products from a remote catalog service and turns the picks into local
 * VendorProduct objects. OnEnterView reads the configuration and the activator's globals. These
 * preset and lock the category, manufacturer and search fields, and it loads a map of catalog ids
 * already stored locally. The category combo is filled either from the service or from the local
 * category class, as configured. Product lists come from paged JSON requests built from the form's
 * fields, with rows already in the database highlighted and made unselectable. On exit, each
 * chosen row is found, created or substituted locally in its own transaction, and the selector's
 * selection is replaced by the resulting local references.
 */
using AlfaCore.Rest.v1;
using System.Web;
using QuanoLix;
using QuanoLix.Utilities;
using ZendeLin;
using PrideRen;
using MibeNor;
using QuanoLix.Logging;
using AlfaCore;
using System;
using System.Data;
using System.Net;
using System.IO;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Collections;
using System.Collections.Generic;
using QuanoLix.Cryptography;
using System.Globalization;

namespace ITPlanSolution
{
    [AlfaClass("ViewHandler")]
    public class Technopedia_ProductSelector : AlfaExecutable
    {
        // Start - do not delete
        //
        // NOTE: Do not modify anything between '// Start - do not delete' and '// End - do not delete'.
        //       This section is used by Alfa Modeler to synchronize changes between the definition of
        //       the executable element in Alfa Modeler and this c# file.
        //
        //       We recommend to put your implementation code outside of this code block.
        //

        // End - do not delete
        // ^^^^^^^^^^ Do not modify or delete anything above this line ^^^^^^^^^^
        //---------- Put your implementation code below ----------------------
        protected string tpCategory;
        /// <summary>
        /// Manufacturer preset from the activator; when set, OnEnterView locks the manufacturer
        /// field and writes this value into it, so it becomes a wildcard filter in OnGetProducts.
        /// </summary>
        protected string tpVendor;
        /// <summary>
        /// Product passed by the activator: an empty Id means a plain name search, while a
        /// non-empty Id makes OnGetProducts search by cat_sw_product_id instead of the search text.
        /// </summary>
        protected TechnopediaManager.ProductInfo tpInfo;
        /// <summary>
        /// Name of the extra boolean column that CreateProductDataSet adds and
        /// HighlightExistingObjects sets to true for rows whose catalog id already exists locally.
        /// </summary>
        protected const string ExistsInDBColumn = "__ExistsInDB__";
        /// <summary>
        /// Filled by ReadXml in OnEnterView; the other handlers read its service URL, credentials,
        /// proxy, timeout, page size and search limit.
        /// </summary>
        protected TechnopediaConfig config = new TechnopediaConfig();
        /// <summary>
        /// Class whose TP_ID values CreateIdDictionary loads to detect products that are already
        /// stored.
        /// </summary>
        protected string tpClass = "VendorProduct";
        /// <summary>
        /// Category class queried for preset and locally sourced categories; an activator global
        /// can replace it.
        /// </summary>
        protected string tpCategoryClass = "VendorProductCategory";
        /// <summary>
        /// Maps a catalog id (TP_ID) to the local object reference; CreateIdDictionary fills it and
        /// HighlightExistingObjects reads it.
        /// </summary>
        protected Dictionary<string, AlfaReference> idDict = new Dictionary<string, AlfaReference>();

        // default is to have Technopedia's ignore-case-in-starts-with behavior
        protected bool bIgnoreCaseInStartsWithSupport = true;

        [AlfaMethod("ViewHandler", "OnEnterView")]
        public virtual void OnEnterView(IAlfaView aView)
        {
            try
            {
                // Configuration is read before anything else, because the category and product
                // handlers depend on it.
                config.ReadXml(Cntx);
                // Without an activator nothing is preset and CreateIdDictionary is not called, so
                // idDict stays empty and no result rows get highlighted.
                if (aView.SelectorInfo.Activator != null)
                {
                    var sCat = aView.SelectorInfo.Activator.Globals["TechnopediaCategoryClass"] as string;
                    if (!string.IsNullOrEmpty(sCat))
                    {
                        tpCategoryClass = sCat;
                    }
                    // A preset category makes OnGetTaxonomies show only that category, so the
                    // combo is disabled to keep it fixed.
                    tpCategory = aView.SelectorInfo.Activator.Globals["TechnopediaCategory"] as string;
                    if (!string.IsNullOrEmpty(tpCategory))
                    {
                        IAlfaControl ctrl = aView.FindControl("cmbCategory");
                        if (ctrl != null)
                        {
                            ctrl.Enabled = false;
                        }
                    }

                    // Writing the manufacturer into the view context makes GetControlValue return
                    // it later, so it always takes part in the product query.
                    tpVendor = aView.SelectorInfo.Activator.Globals["TechnopediaManufacturer"] as string;
                    if (!string.IsNullOrEmpty(tpVendor))
                    {
                        IAlfaControl ctrl = aView.FindControl("edtManufacturer");
                        if (ctrl != null)
                        {
                            ctrl.Enabled = false;
                            aView.PutCntxValue("edtManufacturer", new AlfaStrValue(tpVendor));
                        }
                    }

                    // The product name is copied into the search box; the box stays editable only
                    // when the product carries no Id, because a non-empty Id replaces the name
                    // filter.
                    this.tpInfo = aView.SelectorInfo.Activator.Globals["TechnopediaProduct"] as TechnopediaManager.ProductInfo;
                    if (this.tpInfo != null && !string.IsNullOrEmpty(this.tpInfo.Name))
                    {
                        IAlfaControl ctrl = aView.FindControl("edtSearch");
                        if (ctrl != null)
                        {
                            // if a product token has been given, it means, that a new substitute product must be searched, so disable editing
                            ctrl.Enabled = this.tpInfo.Id == "" ? true : false;
                            aView.PutCntxValue("edtSearch", new AlfaStrValue(tpInfo.Name));
                        }
                    }

                    // Runs once per view entry, so rows are checked against the database state at
                    // the time the view opened.
                    CreateIdDictionary();
                }
            }
            catch (Exception ex)
            {
                // Errors are stored on the view rather than thrown, so the view still opens.
                aView.ErrorState.Set(ex, AppError.Exception);
            }
        }

        [AlfaMethod("ViewHandler", "OnGetControlData")]
        public virtual void OnGetTaxonomies(IAlfaView aView, IAlfaControl aCtrl)
        {

            try
            {
                AlfaDataSet ds = null;

                // if a category token has been given, it means, that a subcategory must be selected, so disable the category and display the subcategory
                if (!string.IsNullOrEmpty(tpCategory))
                {
                    // The preset category is looked up by TP_ID with quotes doubled. Its first
                    // match is selected, and its name is written to cmbCategory, which
                    // OnGetProducts sends as sub_category. When nothing matches, the control keeps
                    // its data and the method still returns.
                    AlfaSql sql = new AlfaSql(this.tpCategoryClass, "Name");
                    sql.Where = string.Format("TP_ID = '{0}'", this.tpCategory.Replace("'", "''"));
                    ds = Cntx.GetDataSet(sql);
                    if (!AlfaDataSet.IsNullOrEmpty(ds))
                    {
                        ds.Select(0, true);
                        aCtrl.DataSet = ds;
                        aView.PutCntxValue("cmbCategory", new AlfaStrValue(ds.GetString(0, "Name")));
                    }
                    return;
                }

                // first fill categories
                List<TechnopediaCategory> topCategory = null;
                // The configured source is compared ignoring case: one setting reads the category
                // tree from the service, the other builds it from local category objects.
                if (config.CategorySource.Equals("TECHNOPEDIA", StringComparison.InvariantCultureIgnoreCase))
                {
                    TechnopediaManager manager = new TechnopediaManager(Cntx, config);
                    // read all the categories
                    topCategory = manager.ReadCategories(null);
                }
                else if (config.CategorySource.Equals("BRIRITOR", StringComparison.InvariantCultureIgnoreCase))
                {
                    // Only local categories with a TP_ID are loaded, ordered by name, with
                    // BelongsTo giving each one's parent.
                    AlfaSql sql = new AlfaSql(tpCategoryClass, "Name,BelongsTo", "Name");
                    sql.Where = "TP_ID IS NOT NULL";
                    AlfaDataSet catDs = Cntx.GetDataSet(sql);
                    topCategory = new List<TechnopediaCategory>();
                    var dict = new Hashtable();
                    for (int n = 0; n < catDs.Count; n++)
                    {
                        var reference = catDs[n].Reference;
                        var name = catDs.GetString(n, "Name");
                        var parent = catDs.GetReference(n, "BelongsTo");
                        // An empty BelongsTo gives an empty ParentId, which the next loop treats
                        // as a top-level category.
                        string parentId = parent.IsEmpty ? "" : parent.ToString();
                        var tpCat = new TechnopediaCategory(name, reference.ToString(), parentId);
                        dict.Add(tpCat.Id, tpCat);
                    }
                    // Parents are linked in a second pass, after every category is in the table,
                    // so the order of rows does not matter.
                    var enumer = dict.GetEnumerator();
                    while (enumer.MoveNext())
                    {
                        var cat = enumer.Value as TechnopediaCategory;
                        if (string.IsNullOrEmpty(cat.ParentId))
                        {
                            topCategory.Add(cat);
                        }
                        else
                        {
                            // The Hashtable indexer gives null for a missing key, so a category
                            // whose parent was not loaded (no TP_ID) is dropped, not shown as a
                            // root.
                            var parent = dict[cat.ParentId] as TechnopediaCategory;
                            if (parent != null)
                            {
                                parent.Children.Add(cat);
                            }
                        }
                    }
                }

                // sort the returned dataset
                TechnopediaCategory.Sort(topCategory);

                // ...and add it to the return data set
                ds = Cntx.CreateDataSet();
                // A single NAME column; each top-level category adds itself and its children
                // through AddIntoDataSet starting at level 0.
                ds.AddColumn("NAME", AlfaValueType.String, true);
                for (int i = 0; i < topCategory.Count; i++)
                {
                    topCategory[i].AddIntoDataSet(ds, 0);
                }

                // A leading row is added ahead of the categories; an empty category value later
                // adds no sub_category parameter, because CreateParameter skips empty values.
                ds.InsertRow(0);

                // The current combo value is selected again, so refilling the list keeps the
                // user's choice.
                string value = GetControlValue((AlfaView)aView, "cmbCategory");
                if (!string.IsNullOrEmpty(value)) ds.Select(value, true);

                aCtrl.DataSet = ds;
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Exception);
            }

        }

        [AlfaMethod("ViewHandler", "OnGetPresentationData")]
        public virtual void OnGetProducts(AlfaPresentationDataSet aPO)
        {
            try
            {
                // The result is cleared first, so an early return or an error leaves an empty list
                // instead of the previous one.
                aPO.DataSet = null;
                config.CheckServerVarsXml(Cntx);

                AlfaNameValueCollection qParams = new AlfaNameValueCollection();
                // Every request targets the software_extended endpoint under the configured
                // service and API path.
                string url = config.Service + config.Api + "software_extended/";

                // Check if TP_ID is given, if yes this takes precedence towards any other attribute
                string id = GetControlValue((AlfaView)aPO.View, "edtTP_ID");
                // A TP_ID in edtTP_ID overrides all other filters: it becomes a path segment, and
                // only format and limit go in the query.
                if (!id.IsEmptyOrNull())
                {
                    url = url + id + "/";
                }
                else
                {
                    string subCat = GetControlValue((AlfaView)aPO.View, "cmbCategory");
                    CreateParameter(qParams, "sub_category", subCat);

                    // A product Id from the activator replaces the name search, so substitutes of
                    // that product are listed.
                    if (tpInfo != null && this.tpInfo.Id != "")
                    {
                        CreateParameter(qParams, "cat_sw_product_id", this.tpInfo.Id);
                    }
                    else
                    {
                        string prodName = GetControlValue((AlfaView)aPO.View, "edtSearch");
                        CreateWildcardParameter(qParams, "product_name", prodName);
                    }

                    string manu = GetControlValue((AlfaView)aPO.View, "edtManufacturer");
                    CreateWildcardParameter(qParams, "manufacturer", manu);

                    string major = GetControlValue((AlfaView)aPO.View, "cmbMajor");
                    // Only the value "Major" sends Y; any other non-empty choice sends N, and an
                    // empty choice sends no filter.
                    if (!string.IsNullOrEmpty(major))
                    {
                        var majorValue = "N";
                        if (major == "Major") majorValue = "Y";
                        CreateParameter(qParams, "is_major_release", majorValue);
                    }

                    string version = GetControlValue((AlfaView)aPO.View, "edtVersion");
                    CreateParameter(qParams, "version", version);

                    string edition = GetControlValue((AlfaView)aPO.View, "edtEdition");
                    CreateParameter(qParams, "edition", edition);

                    string showHidden = GetControlValue((AlfaView)aPO.View, "chbShowHidden");
                    // GetControlValue turns a boolean control into "Y" or "N", so only a checked
                    // box adds show_all.
                    if (showHidden == "Y")
                    {
                        CreateParameter(qParams, "show_all", "y");
                    }

                    // With no filter at all the method returns before any request, leaving DataSet
                    // null.
                    if (qParams.Count == 0)
                    {
                        return;
                    }
                }

                // Format and page size are added in both branches; DataPortion sets how many rows
                // each page holds.
                CreateParameter(qParams, "format", "json");
                CreateParameter(qParams, "limit", config.DataPortion.ToString(CultureInfo.InvariantCulture));

                url = url + AlfaUrlManager.CreateQueryString(qParams);

                AlfaHttpClient req = new AlfaHttpClient(config.Proxy, config.CertificatePath);
                req.AddHeader("Authorization", config.Authorization);
                req.Timeout = config.Timeout;

                // The ten displayed JSON keys; showAttrsTr holds their translated captions in the
                // same order, so the two arrays must stay aligned.
                AlfaStrArray attrs = new AlfaStrArray("product_name,version,product_alias,suite_name,edition,manufacturer,sub_category,category,version_group,patchlevel", ",");
                AlfaStrArray showAttrsTr = new AlfaStrArray();
                showAttrsTr.Add(SolTr.Translate("Technopedia Product"));
                showAttrsTr.Add(SolTr.Translate("Version"));
                showAttrsTr.Add(SolTr.Translate("Alias"));
                showAttrsTr.Add(SolTr.Translate("Suite"));
                showAttrsTr.Add(SolTr.Translate("Edition"));
                showAttrsTr.Add(SolTr.Translate("Vendor"));
                showAttrsTr.Add(SolTr.Translate("Technopedia Sub-Category"));
                showAttrsTr.Add(SolTr.Translate("Technopedia Category"));
                showAttrsTr.Add(SolTr.Translate("Version Group"));
                showAttrsTr.Add(SolTr.Translate("Patch Level"));

                // The id is added to both arrays together, keeping keys and captions matched at
                // eleven entries.
                attrs.Add("id");
                showAttrsTr.Add(SolTr.Translate("Technopedia ID"));
                // Fetched columns are the displayed keys plus lifecycle dates, the taxonomy id and
                // any attributes of the VendorProduct class mapping.
                AlfaStrArray showAttrs = new AlfaStrArray(attrs);
                showAttrs.Add("general_availability_date");
                showAttrs.Add("end_of_life_date");
                showAttrs.Add("obsolete_date");
                showAttrs.Add("cat_taxonomy2012_id");

                TechnopediaClassMapping mapping = config.FindClassMappingByName("VendorProduct");
                if (mapping != null)
                {
                    for (int i = 0; i < mapping.Attributes.Count; i++)
                    {
                        showAttrs.Adjoin(mapping.Attributes[i].TpAttr);
                    }
                }
                // The argument order is deliberate: showAttrs goes in as the full list of columns
                // to fetch and attrs as the displayed subset, and the by-id flag switches JSON
                // parsing to a single object.
                CreateProductDataSet(aPO, "VendorProduct", url, showAttrs, attrs, showAttrsTr, !id.IsEmptyOrNull());
                // Highlighting runs after the rows are built, because it replaces their
                // placeholder references.
                if (aPO.DataSet != null) HighlightExistingObjects(aPO.DataSet);
            }
            catch (Exception ex)
            {
                aPO.CaptionBarException = ex;
            }
        }

        /// <summary>
        /// Rows whose id is in idDict get their real local reference, green colors, a true flag
        /// column and are made unselectable, so stored products cannot be picked again.
        /// </summary>
        protected void HighlightExistingObjects(AlfaDataSet ds)
        {
            if (AlfaDataSet.IsNullOrEmpty(ds))
            {
                return;
            }

            int existColIndex = ds.GetColIndex(ExistsInDBColumn);
            for (int i = 0; i < ds.Count; i++)
            {
                string id = ds.GetString(i, "id");
                AlfaReference aRef;
                if (idDict.TryGetValue(id, out aRef))
                {
                    ds[i].Reference = aRef;
                    ds[i].RowInfo = new AlfaDataSetRowInfo(System.Drawing.Color.Gainsboro, System.Drawing.Color.PaleGreen);
                    ds[i].RowInfo.FgColor = System.Drawing.Color.Black;
                    ds[i].IsSelectable = false;

                    ds[i][existColIndex].Set(true);
                }
            }
        }

        /// <summary>
        /// Fetches pages until the service gives no next link, the response is unusable, or the
        /// search limit is passed. Each JSON object becomes a row with a negative placeholder
        /// reference and the object kept in Tag. The column captions and the caption bar message
        /// are then set.
        /// </summary>
        protected void CreateProductDataSet(AlfaPresentationDataSet aPO, string aClassName, string anUrl, AlfaStrArray attrs, AlfaStrArray showAttrs, AlfaStrArray showAttrsTr, bool byId = false)
        {
            string srv = config.Service;
            AlfaHttpClient req = new AlfaHttpClient(config.Proxy, config.CertificatePath);
            req.AddHeader("Authorization", config.Authorization);
            req.Timeout = config.Timeout;

            // Every fetched attribute is a string column, and the flag column after them defaults
            // to false.
            AlfaDataSet ds = Cntx.CreateDataSet();
            for (int i = 0; i < attrs.Count; i++)
            {
                ds.AddColumn(attrs[i], AlfaValueType.String, true);
            }
            ds.AddColumn(ExistsInDBColumn, AlfaValueType.Boolean, false);

            var classId = Cntx.GetClassId(aClassName);
            // Placeholder references count down from -1 (-1, -2, -3 …) within the class, so
            // OnGetPreviewDataSet can tell rows built here by their negative instance id.
            int localId = -1;
            // Counts every JSON row read, including the ones skipped as to be deleted, and drives
            // both the limit check and the message.
            int count = 0;
            var complete = true;
            while (true)
            {
                // The limit is checked only before fetching the next page, so the total can pass
                // it. With a limit of 500 and pages of 200, the loop stops after three pages with
                // count 600 and complete set to false.
                if (count > config.SearchLimit)
                {
                    complete = false;
                    break;
                }

                string jsonString = "";
                try
                {
                    jsonString = req.MakeRequest(anUrl, AlfaHttpVerb.GET);
                }
                catch (System.Net.WebException webEx)
                {
                    // A failed request is rethrown with the server's error text, when there is
                    // one, and reaches the caller's caption bar.
                    throw ConvertWebException(webEx);
                }

                if (string.IsNullOrEmpty(jsonString))
                {
                    // An empty response or one not parsing to exactly one root ends the loop,
                    // keeping the rows already read from earlier pages.
                    break;
                }
                AlfaJsonObjectArray elements = new AlfaJsonObjectArray();
                TechnopediaManager.ReadJson(elements, jsonString);

                if (elements.Count != 1)
                {
                    break;
                }
                AlfaJsonObject meta = null;
                List<AlfaJsonObject> children = null;
                // In a list response, the single root holds a meta child plus one child per
                // product; fewer than two children means there are no products.
                if (!byId)
                {
                    AlfaJsonObject root = elements[0];
                    if (root.Children == null || root.Children.Count < 2)
                    {
                        break;
                    }

                    meta = root.FindFirstChild("meta");
                    if (meta == null)
                    {
                        break;
                    }

                    // Removing meta leaves only product objects in the children list.
                    root.Children.Remove(meta);

                    children = root.Children;
                }
                else
                {
                    // A lookup by id returns the product object itself; a made-up meta with an
                    // empty next ends the loop after this pass.
                    children = new List<AlfaJsonObject>();
                    children.Add(elements[0]);
                    meta = new AlfaJsonObject();
                    meta.Attributes["next"] = "";
                }

                for (int i = 0; i < children.Count; i++)
                {
                    count++;
                    var row = children[i];
                    // Rows marked to_be_deleted are counted but not added.
                    if (!string.IsNullOrEmpty(row.Attributes["to_be_deleted"]))
                    {
                        continue;
                    }
                    var aRow = ds.AddEmptyRow();
                    aRow.Reference = new AlfaReference(classId, localId--);
                    // The full JSON object stays on the row for the preview pane.
                    aRow.Tag = row;

                    // Keys missing from the JSON leave the cell empty; present values are trimmed
                    // and stripped of characters invalid in XML.
                    for (int j = 0; j < attrs.Count; j++)
                    {
                        string jsonKey = attrs[j];
                        var input = row.Attributes[jsonKey];
                        if (input != null)
                        {
                            input = input.Trim();
                            input = input.CleanInvalidXmlChars();
                            ds.PutValue(ds.Count - 1, jsonKey, input);
                        }
                    }
                }

                // The next link is relative, so it is joined to the service base before the next
                // request.
                anUrl = meta.Attributes["next"];
                if (string.IsNullOrEmpty(anUrl))
                {
                    break;
                }
                else
                {
                    anUrl = srv + anUrl;
                }
            }
            ds.Sort();

            ds.Info = new AlfaDataSetInfo();
            // Captions are created only for the displayed keys, plus the flag column.
            for (int i = 0; i < showAttrs.Count; i++)
            {
                ds.Info.CreateColInfo(showAttrsTr[i], ds.GetColIndex(showAttrs[i]));
            }
            ds.Info.CreateColInfo(SolTr.Translate("In Database"), ds.GetColIndex(ExistsInDBColumn));

            aPO.MultiSelect = false;
            aPO.DataSet = ds;
            // Zero means nothing was read, an incomplete loop reports "more than" count, and
            // otherwise the exact count is shown.
            if (count == 0)
            {
                // No Technopedia products have been found
                aPO.CaptionBarString = SolTr.Translate("No Technopedia products have been found in Technopedia.");
            }
            else if (!complete)
            {
                // More than {0} Technopedia products have been found. Please redefine your search criteria
                aPO.CaptionBarString = string.Format(SolTr.Translate("More than {0} Technopedia products have been found in Technopedia. Please redefine your search criteria"), count);
            }
            else
            {
                // {0} Technopedia products have been found
                aPO.CaptionBarString = string.Format(SolTr.Translate("{0} Technopedia products have been found in Technopedia."), count);
            }
        }

        /// <summary>
        /// When the failed response has a body, returns a new exception whose message adds that
        /// body to the original message; otherwise returns the original exception.
        /// </summary>
        private Exception ConvertWebException(WebException ex)
        {
            var text = string.Empty;

            if (ex.Response == null)
            {
                return ex;
            }

            Exception resultException = ex;

            using (var responseStream = ex.Response.GetResponseStream())
            {
                if (responseStream != null)
                {
                    using (var reader = new StreamReader(responseStream))
                    {
                        text = reader.ReadToEnd();
                    }
                }
            }

            var res = text;
            if (!string.IsNullOrEmpty(res))
            {
                resultException = new AlfaSolutionException(ex.Message + " : " + res, ex.StackTrace);
            }

            return resultException;
        }

        /// <summary>
        /// Returns "" for a missing control or a null value, "Y"/"N" for boolean controls, and
        /// otherwise the trimmed context string.
        /// </summary>
        protected string GetControlValue(AlfaView aView, string aCtrlName)
        {
            var ctrl = aView.FindControl(aCtrlName);
            if (ctrl == null)
            {
                return "";
            }

            string value = "";

            switch (ctrl.ControlDef.ValueType)
            {
                case AlfaValueType.Boolean:
                    var oVal = aView.GetCntxBoolValue(aCtrlName);
                    value = "N";
                    if (oVal)
                        value = "Y";
                    break;
                default:
                    value = aView.GetCntxStrValue(aCtrlName);
                    break;
            }
            if (value == null)
            {
                return "";
            }

            return value.Trim();
        }

        /// <summary>
        /// Chooses the service's match operator from asterisks. "*office" or "office*x" gives
        /// __icontains if it starts with *. With automatic wildcards on, a value with no asterisk
        /// also gives contains. "Micro*" gives __istartswith, or __startswith when case-insensitive
        /// support is off. Otherwise there is no suffix, so an exact match. All asterisks are then
        /// removed, so "*office" is sent as "office".
        /// </summary>
        protected void CreateWildcardParameter(AlfaNameValueCollection qParams, string aParam, string aValue)
        {
            if (!string.IsNullOrEmpty(aValue))
            {
                string suffix = "";
                if (aValue.StartsWith("*") || (Cntx.ModelSource.SearchManager.AutoWildCard && !aValue.Contains("*")))
                {
                    suffix = "__icontains";
                }
                else if (aValue.EndsWith("*"))
                {
                    if (bIgnoreCaseInStartsWithSupport)
                    {
                        suffix = "__istartswith";
                    }
                    else
                    {
                        suffix = "__startswith";
                    }
                }
                aValue = aValue.Replace("*", "");

                qParams[aParam + suffix] = aValue;
            }
        }

        /// <summary>
        /// Empty values add nothing; a repeated name overwrites the earlier value.
        /// </summary>
        protected void CreateParameter(AlfaNameValueCollection qParams, string aParam, string aValue)
        {
            if (!string.IsNullOrEmpty(aValue))
            {
                qParams[aParam] = aValue;
            }
        }

        /// <summary>
        /// Cleared first so a repeated call rebuilds the map; nothing is loaded when the class is
        /// missing or lacks TP_ID. Empty ids are skipped, and for a duplicate TP_ID the last row
        /// read wins.
        /// </summary>
        protected void CreateIdDictionary()
        {
            idDict.Clear();
            AlfaClass cls = Cntx.ModelSource.FindClassByName(tpClass);
            if (cls != null && cls.HasProperty("TP_ID"))
            {
                string sqlStr = string.Format("SELECT REFSTR,TP_ID FROM {0} WHERE TP_ID IS NOT NULL", cls.DBTableName);
                AlfaDataSet ds = Cntx.ModelSource.GetDataSetSql(sqlStr);
                if (AlfaDataSet.IsNullOrEmpty(ds))
                {
                    return;
                }
                for (int i = 0; i < ds.Count; i++)
                {
                    string id = ds.GetString(i, "TP_ID");
                    if (id != "")
                    {
                        var aRef = ds.GetReference(i, "REFSTR");
                        idDict[id] = aRef;
                    }
                }
            }
        }

        [AlfaMethod("ViewHandler", "OnExitView")]
        public virtual void OnExitView(IAlfaView aView, Boolean bRes)
        {
            // A cancelled selector leaves everything unchanged.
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

                // Only rows of dsProducts whose reference is in the selection are processed; these
                // are placeholder references, since highlighted rows cannot be selected.
                AlfaDataSet ds = aView.GetControlDataSet("dsProducts");
                if (AlfaDataSet.IsNullOrEmpty(ds))
                {
                    return;
                }

                TechnopediaManager manager = new TechnopediaManager(Cntx, config);
                AlfaRefArray refArray = new AlfaRefArray();
                for (int i = 0; i < ds.Count; i++)
                {
                    if (!selection.Contains(ds[i].Reference))
                    {
                        continue;
                    }
                    AlfaNameValueCollection nvc = ds.GetNameValueCollectionFromRow(i);
                    // The row becomes a name/value collection, brought into VendorProduct form
                    // before lookup or creation.
                    manager.UnifyData(nvc, "", "VendorProduct");

                    // this one need to be committed until the end of all actions
                    Cntx.StartTransaction();
                    // Each row commits only when a local product reference resulted; an exception
                    // rolls back this row and leaves rows already committed in place.
                    var bCommit = false;
                    try
                    {
                        var found = false;
                        AlfaReference prdRef = AlfaReference.Empty;
                        // A substitute target is taken only from a profile toolbar activator, and
                        // any reference that is not a VendorProduct is discarded.
                        if (aView.SelectorInfo.Activator != null
                       && aView.SelectorInfo.Activator is AlfaProfileToolBar)
                        {
                            prdRef = aView.SelectorInfo.Activator.Globals["SubstituteBaseObject"] as AlfaReference;

                            // make sure it is always VendorProduct
                            if (!AlfaReference.IsNullOrEmpty(prdRef) && Cntx.GetClassName(prdRef.ClassId) != "VendorProduct")
                            {
                                prdRef = null;
                            }
                        }

                        // With a target, the target is replaced by the catalog product; without
                        // one, an existing product is reused or a new one created.
                        if (!AlfaReference.IsNullOrEmpty(prdRef))
                        {
                            // a product has been passed so this must be replaced by the new one
                            manager.ReplaceVendorProductWithTechnopediaProduct(nvc, prdRef, out found);
                        }
                        else
                        {
                            prdRef = manager.FindOrCreateProduct(nvc, out found);
                        }

                        if (!AlfaReference.IsNullOrEmpty(prdRef))
                        {
                            refArray.Adjoin(prdRef);
                            // When a product was found, a precondition with a Negative result type
                            // is added to the active transaction. Its query looks for
                            // VendorProducts with this row's TP_ID (quotes doubled) and the type
                            // predicate for the row's ___TP_TYPE.
                            if (found)
                            {
                                /* Special case: Must handle a wrong entry in Briritor called in BriritorBasic
					                Problem are products, which only have different TP_IDs, but qualify the identic product resulting 
					                in creating a new entry with others identifying attributes rather than using the existing one.
					                Also the technopedia object will not be in sync. anymore, which might lead to future workflow problems
                                */

                                var tr = Cntx.ModelSource.GetActiveTransaction();
                                var id = ds.GetString(i, "id");
                                AlfaTACondition con = new AlfaTACondition();
                                con.Query = $"SELECT REFSTR FROM VENDORPRODUCT WHERE TP_ID = '{(id ?? "").Replace("'", "''")}' AND {manager.GetTPTypePredicate(nvc["___TP_TYPE"])}";
                                con.ResultType = AlfaRuleResultType.Negative;
                                tr.AddPreCondition(con);

                            }
                            bCommit = true;
                        }
                    }
                    finally
                    {
                        Cntx.EndTransaction(bCommit);
                    }
                }
                // After all rows, a class-wide translation event is registered in its own
                // transaction when the translation service asks for it; failures are only logged,
                // so selection still completes.
                var  className = "VendorProduct";
                if (AlfaTranslationServiceInfo.GenerateAutoTranslateClassEvent(Cntx.ModelSource, className))
                {
                    var eventParams = new Dictionary<string, string>();
                    eventParams.Add("@ClassName", className);

                    Cntx.StartTransaction();
                    var bCommit = false;
                    try
                    {
                        Cntx.ModelSource.EventManager.RegisterEvent(
                          "GetAutomatedTranslations_For_Class",
                          AlfaReference.Empty,
                          AlfaReference.Empty,
                          AlfaReference.Empty,
                          eventParams,
                          "");
                        bCommit = true;
                    }
                    catch (System.Exception ex)
                    {
                        LogHelper.WriteDebug(LogSubjects.Presentation, ex.Message, ex);
                    }
                    finally
                    {
                        Cntx.EndTransaction(bCommit);
                    }
                }
                // The selection is replaced by the local references collected above, so callers
                // receive stored objects, not placeholder rows.
                aView.SelectorInfo.Selection.Set(refArray);
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Exception);
            }
        }

        /// <summary>
        /// For a row still holding a negative placeholder reference and its JSON object, builds a
        /// one-row dataset with one column per JSON attribute that has a value, using only its
        /// first value.
        /// </summary>
        [AlfaMethod("ViewHandler", "OnGetPreviewDataSet")]
        public virtual void OnGetPreviewDataSet(AlfaPresentationDataSet aPO, AlfaActionInfo anInfo)
        {
            try
            {
                if (aPO.DataSet == null)
                {
                    return;
                }
                var row = (AlfaDataSetRow)aPO.DataSet.Rows.FindRowByReference(anInfo.Reference);

                if (row != null && row.Reference.InstanceId < 0 && row.Tag != null && row.Tag is AlfaJsonObject)
                {
                    var dataSet = Cntx.CreateDataSet();
                    AlfaJsonObject elem = row.Tag as AlfaJsonObject;
                    int count = elem.Attributes.Count;

                    AlfaDataSetRow newRow = null;
                    for (int i = 0; i < count; i++)
                    {
                        var key = elem.Attributes.GetKey(i);
                        var vals = elem.Attributes.GetValues(i);
                        if (vals != null && vals.Length > 0)
                        {
                            string value = vals[0];
                            dataSet.AddColumn(key, AlfaValueType.String, false);
                            if (newRow == null)
                            {
                                newRow = dataSet.AddEmptyRow();
                            }
                            newRow[dataSet.Columns.Count - 1].Set(value);
                        }
                    }
                    anInfo.DataSet = dataSet;
                }
            }
            catch (Exception ex)
            {
                aPO.ErrorState.Set(ex, AppError.Exception);
            }
        }

        //---------- Put your implementation code above ----------------------
    }
}
