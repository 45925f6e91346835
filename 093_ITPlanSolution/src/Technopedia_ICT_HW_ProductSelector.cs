/*
 * Lets a user search a remote hardware catalog and turns the chosen rows into ICTObject objects in
 * the model source. The class extends Technopedia_ICT_SW_ProductSelector and overrides both the
 * query and the exit handling. OnGetProducts builds a URL for the hw_product endpoint from the
 * filter controls or a single ID, lets the inherited CreateProductDataSet fill the data set, and
 * renames the product ID column to "id". OnExitView relies on that rename when it reads each
 * selected row's "id". For every selected "dsProducts" row it replaces a substitute ICTObject or
 * finds or creates one, each in its own transaction, then may register a class auto-translation
 * event and sets the selection to the resulting references.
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
/// "ICT Object" in the model source with the selected frameworkeProducts. It also register a
/// "transformation" between the vendor product and model class to support the
/// bidirectional navigation between the two classes instances.
/// </summary>
[AlfaClass("ViewHandler")]
public class Technopedia_ICT_HW_ProductSelector : Technopedia_ICT_SW_ProductSelector
    {
        #region ctor

        /// <summary>
        /// tpCategoryClass is only an initial value. OnEnterView calls the base
        /// Technopedia_ICT_SW_ProductSelector.OnEnterView, whose SetCategoryClass resets it to
        /// VendorProductCategory or ICTObjectCategory based on the model data.
        /// </summary>
        public Technopedia_ICT_HW_ProductSelector() : base()
        {
            tpCategoryClass = "ICTObjectCategory";
            tpClass = "ICTObject";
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
                // Cleared first so that an early return or an exception leaves the view without
                // the previous rows.
                aPO.DataSet = null;

                config.CheckServerVarsXml(Cntx);

                // Hardware products come from the hw_product endpoint, built from Service followed
                // by Api.
                string uri = config.Service + config.Api + "hw_product/";

                AlfaNameValueCollection queryParameters = new AlfaNameValueCollection();

                // A value in edtTP_ID takes priority: the URL becomes hw_product/<id>/ and the
                // filter controls are not read.
                string technopediaId = GetControlValue(aPO.View, "edtTP_ID");
                if (technopediaId.IsEmptyOrNull())
                {
                    string category = GetControlValue(aPO.View, "cmbCategory");
                    // The category combo filters by taxonomy2012. Search text and manufacturer are
                    // sent as wildcard filters, and tier as a plain filter.
                    CreateParameter(queryParameters, "taxonomy2012", category);

                    string search = GetControlValue(aPO.View, "edtSearch");
                    CreateWildcardParameter(queryParameters, "product", search);

                    string manufacturer = GetControlValue(aPO.View, "edtManufacturer");
                    CreateWildcardParameter(queryParameters, "manufacturer", manufacturer);

                    string tier = GetControlValue(aPO.View, "edtTier");
                    CreateParameter(queryParameters, "tier", tier);

                    // No request is made when no filter added a parameter. This must come before
                    // format and limit are added, since those two always raise the count.
                    if (queryParameters.Count == 0)
                        return;
                }
                else
                    uri = uri + technopediaId + "/";

                // Both branches ask for JSON and cap the number of rows at DataPortion.
                CreateParameter(queryParameters, "format", "json");

                // The invariant culture keeps the number in the URL independent of the current
                // culture.
                CreateParameter(queryParameters, "limit",
                    config.DataPortion.ToString(CultureInfo.InvariantCulture));

                uri = uri + AlfaUrlManager.CreateQueryString(queryParameters);

                AlfaHttpClient httpClient = new AlfaHttpClient(config.Proxy, config.CertificatePath);
                httpClient.AddHeader("Authorization", config.Authorization);

                httpClient.Timeout = config.Timeout;

                // Column names and captions are parallel lists: five names, then cat_hw_product_id
                // with its "Technopedia ID" caption, six of each. Adding to one list without the
                // other would shift every later caption.
                AlfaStrArray querySchemaAttributes = new AlfaStrArray("product,tier,manufacturer,taxonomy2012,create_date", ",");

                AlfaStrArray captions = new AlfaStrArray();

                captions.Add(SolTr.Translate("Technopedia Product"));
                captions.Add(SolTr.Translate("Tier"));
                captions.Add(SolTr.Translate("Vendor"));
                captions.Add(SolTr.Translate("Technopedia Category"));
                captions.Add(SolTr.Translate("Creation Date"));

                querySchemaAttributes.Add("cat_hw_product_id");
                captions.Add(SolTr.Translate("Technopedia ID"));

                // The data schema starts from the query columns and adds cat_taxonomy2012_id,
                // which is requested but gets no caption.
                AlfaStrArray dataSchemaAttributes = new AlfaStrArray(querySchemaAttributes);
                dataSchemaAttributes.Add("cat_taxonomy2012_id");

                // When an ICTObject class mapping exists, each of its catalog attribute names is
                // adjoined to the requested fields.
                TechnopediaClassMapping classMapping = config.FindClassMappingByName("ICTObject");
                if (classMapping != null)
                {
                    for (int i = 0; i < classMapping.Attributes.Count; ++i)
                        dataSchemaAttributes.Adjoin(classMapping.Attributes[i].TpAttr);
                }

                // The last argument is true only when looking up a single ID.
                CreateProductDataSet(aPO, "ICTObject", uri,
                    dataSchemaAttributes, querySchemaAttributes, captions,
                    !technopediaId.IsEmptyOrNull());

                if (aPO.DataSet != null)
                {
                    // Renamed so the ID column is called "id". HighlightExistingObjects and
                    // OnExitView then see the same column name as in the other selectors;
                    // OnExitView reads this column to build the TP_ID precondition.
                    aPO.DataSet.RenameColumn("cat_hw_product_id", "id");
                    HighlightExistingObjects(aPO.DataSet);
                }
            }
            catch (Exception e)
            {
                // Errors are shown in the caption bar instead of being thrown.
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
            // An unconfirmed exit creates nothing and leaves the selection unchanged.
            if(! bRes)
                return;

            try
            {
                AlfaRefArray selection = aView.SelectorInfo.Selection;
                if(selection.Count == 0)
                    return;

                // Selected references are matched against the rows of the "dsProducts" control
                // data set to recover each row's values.
                AlfaDataSet dataSet = aView.GetControlDataSet("dsProducts");
                if(AlfaDataSet.IsNullOrEmpty(dataSet))
                    return;

                TechnopediaManager technopediaManager =
                    new TechnopediaManager(Cntx, config);

                AlfaRefArray allRefs = new AlfaRefArray();
                // Rows are visited in grid order, and a selected reference without a matching row
                // is skipped.
                for(int iRow = 0; iRow < dataSet.Count; ++iRow)
                {
                    if (selection.Contains(dataSet[iRow].Reference))
                    {
                        AlfaNameValueCollection normalized = dataSet.GetNameValueCollectionFromRow(iRow);
                        // Normalizes the row for the "Hardware" / "ICTObject" pair. The result
                        // drives object creation and supplies ___TP_TYPE below.
                        technopediaManager.UnifyData(normalized, "Hardware", "ICTObject");

                        // One transaction per row. bCommit stays false unless a reference is
                        // obtained, so a failed row rolls back alone and earlier rows stay
                        // committed.
                        Cntx.StartTransaction();
                        bool bCommit = false;
                        try
                        {
                            bool bICTObjectCreated = false;
                            AlfaReference existingObjectRef = AlfaReference.Empty;
                            // Only an activator that is a profile toolbar can supply a
                            // SubstituteBaseObject, and only one of class ICTObject is used. Any
                            // other class falls through to find-or-create.
                            if ((aView.SelectorInfo.Activator is AlfaProfileToolBar) == true)
                            {
                                existingObjectRef = aView.SelectorInfo.Activator.Globals["SubstituteBaseObject"] as AlfaReference;
                                if (!AlfaReference.IsNullOrEmpty(existingObjectRef))
                                {
                                    if (Cntx.GetClassName(existingObjectRef.ClassId) != "ICTObject")
                                        existingObjectRef = null;
                                }
                            }

                            // The replace path keeps the substitute reference as the result; only
                            // find-or-create assigns a new one.
                            if (!AlfaReference.IsNullOrEmpty(existingObjectRef))
                                technopediaManager.ReplaceICTObjectWithTechnopediaProduct(normalized,
                                    existingObjectRef, out bICTObjectCreated);
                            else
                            {
                                existingObjectRef = technopediaManager.FindOrCreateICTObject(
                                    normalized,
                                    out bICTObjectCreated);
                            }

                            if (!AlfaReference.IsNullOrEmpty(existingObjectRef))
                            {
                                allRefs.Adjoin(existingObjectRef);

                                // Only a newly created ICTObject gets the precondition. Quotes in
                                // the ID are doubled, so for id 77 and predicate P the query is
                                // SELECT REFSTR FROM ICTOBJECT WHERE TP_ID = '77' AND P, with a
                                // Negative result type.
                                if (bICTObjectCreated)
                                {
                                    //the product should be translated based on TP_ID
                                    AlfaMemTransaction tr = Cntx.ModelSource.GetActiveTransaction();
                                    string technopediaId = dataSet.GetString(iRow, "id");
                                    const string QueryFormat =
                                        "SELECT REFSTR " +
                                        "FROM ICTOBJECT " +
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

                // At most one auto-translation event is registered for the class after all rows,
                // and only when GenerateAutoTranslateClassEvent returns true.
                const string EventClassName = "ICTObject";
                if (AlfaTranslationServiceInfo.GenerateAutoTranslateClassEvent(Cntx.ModelSource, EventClassName))
                {
                    Dictionary<string, string> context = new Dictionary<string, string>();
                    context.Add("@ClassName", EventClassName);
                    Cntx.StartTransaction();
                    bool bCommit = false;
                    // A failure while registering the event is logged and rolled back without
                    // rethrowing, so the selection is still set below.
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

                // The selection is replaced by the model references, so the caller receives
                // ICTObject objects instead of catalog rows.
                aView.SelectorInfo.Selection.Set(allRefs);
            }
            catch (Exception e)
            {
                // Exceptions from the row loop end the processing and are reported in the view's
                // error state.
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
