/*
 * Lets a user search a remote hardware catalog and turns the chosen rows into VendorProduct
 * objects in the model source. OnGetProducts builds a request URL either from the view's filter
 * controls or from a single ID. It hands the URL, the column names and the captions to the
 * inherited CreateProductDataSet, then highlights objects that already exist. On a confirmed exit,
 * OnExitView reads the "dsProducts" rows that are in the selection, normalizes each one and, in a
 * transaction per row, either replaces a substitute VendorProduct or finds or creates one. It may
 * then register one auto-translation event and replace the view selection with the resulting
 * references.
 */
using QuanoLix;
using QuanoLix.Utilities;
using AlfaCore;
using AlfaCore.Events;
using PrideRen;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace ITPlanSolution;

/// <summary>
/// It displays a list of Technopedia hardware frameworkeProducts and it creates a corresponding
/// "Hardware" object in the model source with the selected frameworkeProducts. It also register a
/// "transformation" between the vendor product and model class to support the
/// bidirectional navigation between the two classes instances.
/// </summary>
[AlfaClass("ViewHandler")]
public class Technopedia_HardwareProductSelector : Technopedia_ProductSelector
    {
        #region ctor

        public Technopedia_HardwareProductSelector()
        {
        }

        #endregion ctor


        /// <summary>
        /// 	<para>
        /// 		<b>
        ///    <i>Summary:</i>
        ///    	Called when the view has been entered.
        /// </b>
        /// 	</para>
        /// 	<para>
        /// 	<b>Name:</b> OnEnterView </para>
        ///</summary>
        [AlfaMethod("ViewHandler", "OnEnterView")]
        public override void OnEnterView(IAlfaView aView)
        {
        	base.OnEnterView(aView);
        }


        /// <summary>
        /// 	<para>
        /// 		<b>
        ///    <i>Summary:</i>
        ///    	Called to load the data to present. This method is automatically called when the page is first presented to a user and every time the 'Reload' or 'Search' buttons are pressed.
        /// </b>
        /// 	</para>
        /// 	<para>
        /// 	<b>Name:</b> OnGetPresentationData </para>
        ///</summary>
        [AlfaMethod("ViewHandler", "OnGetPresentationData")]
        public override void OnGetProducts(AlfaPresentationDataSet aPO)
        {
            try
            {
                // Cleared first so that the early return below, or an exception, leaves the view
                // with no rows rather than the previous result.
                aPO.DataSet = null;

                // Runs before Service, Api and the other config values are read to build the
                // request.
                config.CheckServerVarsXml(Cntx);

                // The base URL is Service followed by Api and then the endpoint segment; the
                // trailing slash lets an ID or a query string be appended directly.
                string uri = config.Service + config.Api + "hardware_extended/";

                AlfaNameValueCollection queryParameters = new AlfaNameValueCollection();

                // A value in edtTP_ID takes priority over every filter: the URL becomes the
                // endpoint plus that ID plus "/", and the filter controls are not read at all.
                string technopediaId = GetControlValue(aPO.View, "edtTP_ID");
                if (technopediaId.IsEmptyOrNull())
                {
                    string category = GetControlValue(aPO.View, "cmbCategory");
                    CreateParameter(queryParameters, "sub_category", category);

                    // A tpInfo whose Id is not the empty string limits the results to that catalog
                    // product, and the free-text search box is then ignored; otherwise edtSearch
                    // becomes a wildcard filter on the product name.
                    if (tpInfo != null  &&  tpInfo.Id != "")
                        CreateParameter(queryParameters, "cat_hw_product_id", tpInfo.Id);
                    else
                    {
                        string search = GetControlValue(aPO.View, "edtSearch");
                        CreateWildcardParameter(queryParameters, "product", search);
                    }

                    string manufacturer = GetControlValue(aPO.View, "edtManufacturer");
                    CreateWildcardParameter(queryParameters, "manufacturer", manufacturer);

                    string model = GetControlValue(aPO.View, "edtModel");
                    CreateParameter(queryParameters, "model", model);

                    string tier = GetControlValue(aPO.View, "edtTier");
                    CreateParameter(queryParameters, "tier", tier);

                    // Only the exact value "Y" counts as checked; in that case the request also
                    // asks for hidden entries with show_all=y.
                    if (GetControlValue(aPO.View, "chbShowHidden") == "Y")
                        CreateParameter(queryParameters, "show_all", "y");

                    // If no filter added a parameter, no request is made and DataSet stays null.
                    // This check must come before format and limit are added below, because those
                    // two would always make the count non-zero.
                    if (queryParameters.Count == 0)
                        return;
                }
                else
                    uri = uri + technopediaId + "/";

                // format and limit are added in both branches, so a lookup by ID is also returned
                // as JSON and capped at DataPortion rows.
                CreateParameter(queryParameters, "format", "json");

                // Formatted with the invariant culture so the number in the URL does not depend on
                // the current culture.
                CreateParameter(queryParameters, "limit",
                    config.DataPortion.ToString(CultureInfo.InvariantCulture));

                uri = uri + AlfaUrlManager.CreateQueryString(queryParameters);

                AlfaHttpClient httpClient = new AlfaHttpClient(config.Proxy, config.CertificatePath);
                httpClient.AddHeader("Authorization", config.Authorization);

                httpClient.Timeout = config.Timeout;

                // querySchemaAttributes and captions are parallel lists: caption i labels column
                // i. Six names are split from the string, then "id" and its caption are appended
                // together, which keeps both lists at seven entries. Adding to one list without
                // the other would shift every later caption.
                AlfaStrArray querySchemaAttributes = new AlfaStrArray("product,model,tier,manufacturer,sub_category,category", ",");

                AlfaStrArray captions = new AlfaStrArray();

                captions.Add(SolTr.Translate("Technopedia Hardware Product"));
                captions.Add(SolTr.Translate("Model"));
                captions.Add(SolTr.Translate("Tier"));
                captions.Add(SolTr.Translate("Vendor"));
                captions.Add(SolTr.Translate("Technopedia Sub-Category"));
                captions.Add(SolTr.Translate("Technopedia Category"));
                querySchemaAttributes.Add("id");
                captions.Add(SolTr.Translate("Technopedia ID"));

                // The data schema starts from the seven query columns and adds the availability
                // dates, the obsolete date and the taxonomy ID. These fields are requested but get
                // no caption.
                AlfaStrArray dataSchemaAttributes = new AlfaStrArray(querySchemaAttributes);
                dataSchemaAttributes.Add("general_availability_date");
                dataSchemaAttributes.Add("last_availability_date");
                dataSchemaAttributes.Add("obsolete_date");
                dataSchemaAttributes.Add("cat_taxonomy2012_id");

                // When a VendorProduct class mapping exists, each of its catalog attribute names
                // is also adjoined to the requested fields. Without a mapping, only the fixed
                // fields are requested.
                TechnopediaClassMapping classMapping = config.FindClassMappingByName("VendorProduct");
                if (classMapping != null)
                {
                    for (int i = 0; i < classMapping.Attributes.Count; ++i)
                        dataSchemaAttributes.Adjoin(classMapping.Attributes[i].TpAttr);
                }

                // The last argument is true only for a lookup by a single ID, which tells
                // CreateProductDataSet which kind of request the URL is.
                CreateProductDataSet(aPO, "VendorProduct", uri,
                    dataSchemaAttributes, querySchemaAttributes, captions,
                    !technopediaId.IsEmptyOrNull());

                // Highlighting runs only when a data set was produced; a failed or empty request
                // leaves DataSet null.
                if (aPO.DataSet != null)
                    HighlightExistingObjects(aPO.DataSet);
            }
            catch (Exception e)
            {
                // Errors are shown in the view's caption bar instead of being thrown to the
                // caller.
                aPO.CaptionBarException = e;
            }
        }


        /// <summary>
        /// Invoked to add the selected products in the model source and to set
        /// the selection
        /// </summary>
        [AlfaMethod("ViewHandler", "OnExitView")]
        public override void OnExitView(IAlfaView aView, bool bRes)
        {
            // bRes false means the view was left without confirming, so nothing is created and the
            // selection is left as it is.
            if(! bRes)
                return;

            try
            {
                AlfaRefArray selection = aView.SelectorInfo.Selection;
                if(selection.Count == 0)
                    return;

                // The selection holds row references. The rows themselves, with their fetched
                // values, come from the "dsProducts" control data set.
                AlfaDataSet dataSet = aView.GetControlDataSet("dsProducts");
                if(AlfaDataSet.IsNullOrEmpty(dataSet))
                    return;

                TechnopediaManager technopediaManager =
                    new TechnopediaManager(Cntx, config);

                AlfaRefArray allRefs = new AlfaRefArray();
                // The loop runs over the grid rows rather than over the selection. Objects are
                // therefore processed in grid order, and a selected reference with no matching row
                // is ignored.
                for(int iRow = 0; iRow < dataSet.Count; ++iRow)
                {
                    if (selection.Contains(dataSet[iRow].Reference))
                    {
                        AlfaNameValueCollection normalized = dataSet.GetNameValueCollectionFromRow(iRow);
                        // Normalizes the row for the "Hardware" / "VendorProduct" pair. The
                        // normalized collection feeds the create or replace calls and later
                        // supplies ___TP_TYPE for the precondition.
                        technopediaManager.UnifyData(normalized, "Hardware", "VendorProduct");

                        // Each selected row gets its own transaction. bCommit starts false, so an
                        // exception or an empty result ends the transaction without commit; rows
                        // committed in earlier iterations stay.
                        Cntx.StartTransaction();
                        bool bCommit = false;
                        try
                        {
                            bool bProductCreated = false;
                            AlfaReference existingProductRef = AlfaReference.Empty;
                            // A substitute object is considered only when the view was opened from
                            // a profile toolbar. A SubstituteBaseObject of any class other than
                            // VendorProduct is dropped, so that row goes through find-or-create
                            // instead.
                            if ((aView.SelectorInfo.Activator is AlfaProfileToolBar) == true)
                            {
                                existingProductRef = aView.SelectorInfo.Activator.Globals["SubstituteBaseObject"] as AlfaReference;
                                if (!AlfaReference.IsNullOrEmpty(existingProductRef))
                                {
                                    if (Cntx.GetClassName(existingProductRef.ClassId) != "VendorProduct")
                                        existingProductRef = null;
                                }
                            }

                            // The replace path keeps the substitute reference as the result; only
                            // the find-or-create path assigns a new one.
                            if (!AlfaReference.IsNullOrEmpty(existingProductRef))
                                technopediaManager.ReplaceVendorProductWithTechnopediaProduct(normalized,
                                    existingProductRef, out bProductCreated);
                            else
                            {
                                existingProductRef = technopediaManager.FindOrCreateProduct(
                                    normalized,
                                    out bProductCreated);
                            }

                            // With no resulting reference the row adds nothing to allRefs, and its
                            // transaction ends without commit.
                            if (!AlfaReference.IsNullOrEmpty(existingProductRef))
                            {
                                allRefs.Adjoin(existingProductRef);

                                // Only newly created products get a precondition on the active
                                // transaction. Single quotes in the row's "id" are doubled, so an
                                // ID 12'3 becomes '12''3' in the query. For id 123 and type
                                // predicate P, the query reads SELECT REFSTR FROM VENDORPRODUCT
                                // WHERE TP_ID = '123' AND P, with a Negative result type.
                                if (bProductCreated)
                                {
                                    //the product should be translated based on TP_ID
                                    AlfaMemTransaction tr = Cntx.ModelSource.GetActiveTransaction();
                                    string technopediaId = dataSet.GetString(iRow, "id");
                                    const string QueryFormat =
                                        "SELECT REFSTR " +
                                        "FROM VENDORPRODUCT " +
                                        "WHERE TP_ID = '{0}' AND {1}";
                                    tr.AddPreCondition(new AlfaTACondition
                                    {
                                        Query = String.Format(QueryFormat,
                                            technopediaId?.Replace("'", "''"),
                                            technopediaManager.GetTPTypePredicate(normalized["___TP_TYPE"])),
                                        ResultType = AlfaRuleResultType.Negative
                                    });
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

                // After all rows, at most one auto-translation event is registered for the whole
                // class, and only when GenerateAutoTranslateClassEvent returns true.
                const string EventClassName = "VendorProduct";
                if (AlfaTranslationServiceInfo.GenerateAutoTranslateClassEvent(Cntx.ModelSource, EventClassName))
                {
                    Dictionary<string, string> context = new Dictionary<string, string>();
                    context.Add("@ClassName", EventClassName);
                    Cntx.StartTransaction();
                    bool bCommit = false;
                    // The event gets its own transaction. A failure here is logged and rolled back
                    // but not rethrown, so the selection below is still updated.
                    try
                    {
                        Cntx.ModelSource.EventManager.RegisterEvent("GetAutomatedTranslations_For_Class",
                            AlfaReference.Empty, AlfaReference.Empty, AlfaReference.Empty,
                            context, string.Empty, default(DateTime), 0, false, EventTriggerTypes.BRIRITOR);
                        bCommit = true;
                    }
                    catch (Exception ex)
                    {
                        LogHelper.WriteDebug(LogSubjects.Exception, ex.Message, ex);
                    }
                    finally { Cntx.EndTransaction(bCommit); }
                }

                // Replaces the row-based selection with the model references that were found,
                // created or replaced, so the caller receives VendorProduct objects rather than
                // catalog rows.
                aView.SelectorInfo.Selection.Set(allRefs);
            }
            catch (Exception e)
            {
                // An exception stops the loop and is reported through the view's error state;
                // products committed before it remain.
                aView.ErrorState.Set(e, AppError.Error);
            }
        }

        /// <summary>
        /// 	<para>
        /// 		<b>
        ///    <i>Summary:</i>
        ///    	Called to load the data to preview when the mouse hovers over an object in the list. The default functionality is to retrieve the object properties and present them in a tooltip. This method allows one to override the default functionality by implementing a custom display.
        /// </b>
        /// 	</para>
        /// 	<para>
        /// 	<b>Name:</b> OnGetPreviewDataSet </para>
        ///</summary>
        [AlfaMethod("ViewHandler", "OnGetPreviewDataSet")]
        public override void OnGetPreviewDataSet(AlfaPresentationDataSet aPO, AlfaActionInfo anInfo)
        {
        	base.OnGetPreviewDataSet(aPO, anInfo);
        }
    }
