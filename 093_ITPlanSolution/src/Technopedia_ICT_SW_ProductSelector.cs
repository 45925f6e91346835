/*
 * Lets a user search a remote software catalog and turns the chosen rows into ICTObject objects in
 * the model source. When the view is entered, SetCategoryClass chooses the category class by
 * counting ICTOBJECTCATEGORY rows that have a TP_ID. OnGetProducts builds a sw_product URL from
 * the filter controls or a single ID, fills the data set through the inherited
 * CreateProductDataSet, and renames two columns. On a confirmed exit, OnExitView handles each
 * selected "dsProducts" row in its own transaction: it replaces a substitute ICTObject or finds or
 * creates one. It then may register an auto-translation event and sets the selection to the
 * resulting references. Technopedia_ICT_HW_ProductSelector derives from this class and inherits
 * its OnEnterView.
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
/// It displays a list of Technopedia software frameworkeProducts and it creates a corresponding
/// "ICTO Object" in the model source with the selected frameworkeProducts. It also register a
/// "transformation" between the vendor product and model class to support the
/// bidirectional navigation between the two classes instances.
/// </summary>
[AlfaClass("ViewHandler")]
public class Technopedia_ICT_SW_ProductSelector : Technopedia_ProductSelector
    {
        public Technopedia_ICT_SW_ProductSelector():base()
        {
	        // bIgnoreCaseInStartsWithSupport is a base field that this class turns off; the base
	        // code decides what that changes.
	        tpClass = "ICTObject";
	        bIgnoreCaseInStartsWithSupport = false;
        }
    	
    	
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
	        // The category class must be set before the base handler runs, so that the base sees
	        // the value chosen from the model data rather than the default.
	        SetCategoryClass();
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
                // Cleared first so that an early return or an exception leaves no stale rows in
                // the view.
                aPO.DataSet = null;

                config.CheckServerVarsXml(Cntx);

                string uri = config.Service + config.Api + "sw_product/";

                AlfaNameValueCollection queryParameters = new AlfaNameValueCollection();

                // A value in edtTP_ID takes priority: the URL becomes sw_product/<id>/ and the
                // filters are ignored.
                string technopediaId = GetControlValue(aPO.View, "edtTP_ID");
                if (technopediaId.IsEmptyOrNull())
                {
                    string category = GetControlValue(aPO.View, "cmbCategory");
                    CreateParameter(queryParameters, "taxonomy2012", category);

                    string search = GetControlValue(aPO.View, "edtSearch");
                    // Software searches filter on the "software" field, not "product" as the
                    // hardware selectors do; search text and manufacturer are sent as wildcards.
                    CreateWildcardParameter(queryParameters, "software", search);

                    string manufacturer = GetControlValue(aPO.View, "edtManufacturer");
                    CreateWildcardParameter(queryParameters, "manufacturer", manufacturer);

                    // No request is made without at least one filter. This check must run before
                    // format and limit are added, since those always raise the count.
                    if (queryParameters.Count == 0)
                        return;
                }
                else
                    uri = uri + technopediaId  +  "/";

                CreateParameter(queryParameters, "format", "json");

                // Caps the rows at DataPortion, written with the invariant culture so the URL text
                // does not depend on the current culture.
                CreateParameter(queryParameters, "limit",
                    config.DataPortion.ToString(CultureInfo.InvariantCulture));

                uri = uri + AlfaUrlManager.CreateQueryString(queryParameters);

                AlfaHttpClient httpClient = new AlfaHttpClient(config.Proxy, config.CertificatePath);
                httpClient.AddHeader("Authorization", config.Authorization);

                httpClient.Timeout = config.Timeout;

                // Column names and captions are parallel lists: six names, then cat_sw_product_id
                // with "Technopedia ID", seven of each. Adding to one list without the other would
                // shift every later caption.
                AlfaStrArray querySchemaAttributes = new AlfaStrArray("software,alias,manufacturer,taxonomy2012,component,create_date", ",");

                AlfaStrArray captions = new AlfaStrArray();

                captions.Add(SolTr.Translate("Technopedia Product"));
                captions.Add(SolTr.Translate("Product Alias"));
                captions.Add(SolTr.Translate("Vendor"));
                captions.Add(SolTr.Translate("Technopedia Category"));
                captions.Add(SolTr.Translate("Component"));
                captions.Add(SolTr.Translate("Creation Date"));

                querySchemaAttributes.Add("cat_sw_product_id");
                captions.Add(SolTr.Translate("Technopedia ID"));

                // The data schema starts from the query columns and adds cat_taxonomy2012_id and
                // create_date. Class mapping attributes are then adjoined when an ICTObject
                // mapping exists.
                AlfaStrArray dataSchemaAttributes = new AlfaStrArray(querySchemaAttributes);
                dataSchemaAttributes.Add("cat_taxonomy2012_id");
                dataSchemaAttributes.Add("create_date");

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
                    // The ID column becomes "id", which OnExitView reads for the TP_ID
                    // precondition, and "software" becomes "product_name". Both renames happen
                    // before HighlightExistingObjects sees the data set.
                    aPO.DataSet.RenameColumn("cat_sw_product_id", "id");
                    aPO.DataSet.RenameColumn("software", "product_name");
                    HighlightExistingObjects(aPO.DataSet);
                }
            }
            catch (Exception e)
            {
                // Errors are shown in the caption bar rather than thrown.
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

                AlfaDataSet dataSet = aView.GetControlDataSet("dsProducts");
                if(AlfaDataSet.IsNullOrEmpty(dataSet))
                    return;

                TechnopediaManager technopediaManager =
                    new TechnopediaManager(Cntx, config);

                AlfaRefArray allRefs = new AlfaRefArray();
                // Rows are visited in grid order and matched against the selection by reference;
                // selected references without a row are ignored.
                for(int iRow = 0; iRow < dataSet.Count; ++iRow)
                {
                    if (selection.Contains(dataSet[iRow].Reference))
                    {
                        AlfaNameValueCollection normalized = dataSet.GetNameValueCollectionFromRow(iRow);
                        // Unlike the hardware selectors, the first argument passed to UnifyData is
                        // the empty string rather than "Hardware".
                        technopediaManager.UnifyData(normalized, "", "ICTObject");

                        // One transaction per row, committed only when a reference is obtained. A
                        // failing row rolls back alone, while earlier rows stay committed.
                        Cntx.StartTransaction();
                        bool bCommit = false;
                        try
                        {
                            bool bICTObjectCreated = false;
                            AlfaReference existingObjectRef = AlfaReference.Empty;
                            // A SubstituteBaseObject is taken only from a profile toolbar
                            // activator, and only if its class is ICTObject; otherwise the row
                            // goes through find-or-create.
                            if ((aView.SelectorInfo.Activator is AlfaProfileToolBar) == true)
                            {
                                existingObjectRef = aView.SelectorInfo.Activator.Globals["SubstituteBaseObject"] as AlfaReference;
                                if (!AlfaReference.IsNullOrEmpty(existingObjectRef))
                                {
                                    if (Cntx.GetClassName(existingObjectRef.ClassId) != "ICTObject")
                                        existingObjectRef = null;
                                }
                            }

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

                                // Only new objects get the precondition. For id 5'A and predicate
                                // P, the query is SELECT REFSTR FROM ICTOBJECT WHERE TP_ID =
                                // '5''A' AND P, with a Negative result type.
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

                // After all rows, at most one ICTObject auto-translation event is registered, and
                // only when GenerateAutoTranslateClassEvent returns true.
                const string EventClassName = "ICTObject";
                if (AlfaTranslationServiceInfo.GenerateAutoTranslateClassEvent(Cntx.ModelSource, EventClassName))
                {
                    Dictionary<string, string> context = new Dictionary<string, string>();
                    context.Add("@ClassName", EventClassName);
                    Cntx.StartTransaction();
                    bool bCommit = false;
                    // A failure while registering is logged and rolled back without rethrowing, so
                    // the selection is still set.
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

                // The caller receives the model references in place of the catalog row references.
                aView.SelectorInfo.Selection.Set(allRefs);
            }
            catch (Exception e)
            {
                // Exceptions from the loop stop further rows and go to the view's error state.
                aView.ErrorState.Set(e, AppError.Error);
            }
        }

        /// <summary>
        /// Set the category class:
        /// - VendorProductCategory
        /// - ICTObjectCategory
        /// </summary>
        protected void SetCategoryClass()
        {
	        // VendorProductCategory is the default. It is kept when the query returns null,
	        // returns no rows, or counts zero; a count of 3, for example, switches to
	        // ICTObjectCategory.
	        tpCategoryClass = "VendorProductCategory";
	        string Command =
		        "SELECT COUNT(*) FROM ICTOBJECTCATEGORY WHERE TP_ID IS NOT NULL";
	        var dsCategories = Cntx.ModelSource.GetDataSetSql(Command);
	        if (dsCategories != null && dsCategories.Count > 0)
		        if (dsCategories[0].GetInt(0) > 0)
			        tpCategoryClass = "ICTObjectCategory";
        }
    }
