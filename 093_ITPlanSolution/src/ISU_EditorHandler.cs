/*
 * Builds the editor behaviour for an Issue whose Owner is one of eleven architecture classes,
 * letting the user pick which of the owner's elements the issue concerns. OnEnterView loads the
 * issue's existing IssueAssoc rows into the dsElements field, and OnGetAssocElements later uses
 * them to preselect rows. OnGetAssocElements calls a per-class Get…Elements method, which in turn
 * calls a Fill… helper chosen by the issue's Type, to build a data set with one "Name" column.
 * GetAvailableClasses and GetAvailableTypes fix which owner classes and Type values are offered.
 * OnExitView deletes the issue's IssueAssoc rows and creates one new IssueAssoc instance per
 * selected element.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ITPlanSolution
{
    /// <summary>
    /// The AlfaClass and AlfaMethod attributes tag this class and its handlers with the
    /// "EditorHandler" name and the event each handler serves ("OnEnterView", "OnGetControlData",
    /// "OnExitView").
    /// </summary>
    [AlfaClass("EditorHandler")]
    public class ISU_EditorHandler : ArtifactEditorHandler
    {
        /// <summary>
        /// Holds the IssueAssoc rows (columns AssocType and Element) read in OnEnterView for an
        /// issue that is not new. It stays unassigned for a new issue, so OnGetAssocElements checks
        /// it with IsNullOrEmpty before using it to preselect elements.
        /// </summary>
        private AlfaCore.AlfaDataSet dsElements;
        #region Constructor

        public ISU_EditorHandler()
        {
        }

        #endregion

        #region Methods

        [AlfaMethod("EditorHandler", "OnEnterView")]
        public override void OnEnterView(IAlfaView aView)
        {
            // The base handler runs first, and this method stops if the view is already in an
            // error state after that call.
            base.OnEnterView(aView);

            if (aView.ErrorState.IsError)
                return;

            try
            {
                // The owner's class decides everything else. For an owner outside the eleven
                // supported classes, the "pgElements" control is hidden and no IssueAssoc rows are
                // loaded.
                AlfaReference oOwner = Cntx.GetRefValue(aView.BaseReference, "Owner");
                string sClass = Cntx.GetClassName(oOwner);
                if (!GetAvailableClasses().Contains(sClass))
                {
                    IAlfaControl pgElements = aView.FindControl("pgElements");
                    if (pgElements != null)
                        pgElements.Visible = false;
                    return;
                }
                // get current relationships
                if (!Cntx.IsInstanceNew(aView.BaseReference))
                {
                    // Reads every IssueAssoc row of this issue, whatever its AssocType. Filtering
                    // by the current Type happens later in OnGetAssocElements, so a change of Type
                    // in the editor can be matched against the same rows.
                    AlfaCore.AlfaSql oSql = new AlfaCore.AlfaSql("IssueAssoc", "AssocType,Element", "");
                    oSql.Where = $"Issue = '{aView.BaseReference}'";
                    dsElements = Cntx.GetDataSet(oSql);
                }
            }
            catch (Exception ex)
            {
                // Any exception is recorded on the view's ErrorState rather than rethrown, the
                // same pattern every handler here follows.
                aView.ErrorState.Set(ex, QuanoLix.AppError.Error);
            }
        }

        /// <summary>
        /// Fills the element list for the control. The owner's class picks a Get…Elements method,
        /// and the issue's Type picks which elements that method lists. Selection is then restored
        /// either from the control's previous data set or, failing that, from the stored IssueAssoc
        /// rows, and the result is sorted and assigned to the control.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void OnGetAssocElements(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                // Captures the control's current selection before the data set is rebuilt. A
                // re-fetch, for example after the Type changes, then keeps what the user already
                // ticked instead of reverting to the stored associations.
                AlfaCore.AlfaRefArray oRefSel = new AlfaCore.AlfaRefArray();
                if (!AlfaCore.AlfaDataSet.IsNullOrEmpty(aCtrl.DataSet))
                    oRefSel = aCtrl.DataSet.Selection;
                AlfaReference oOwner = Cntx.GetRefValue(aView.BaseReference, "Owner");
                string sType = Cntx.GetStrValue(aView.BaseReference, "Type");
                // This empty one-column data set is what the control receives when the owner's
                // class matches none of the cases below.
                AlfaCore.AlfaDataSet ds = Cntx.CreateDataSet();
                ds.AddColumn("Name", AlfaValueType.String, true);
                // Each case replaces ds with a fresh data set from its Get…Elements method. A Type
                // value that method does not handle, such as "Free", "Time" or "Costs", yields an
                // empty data set with only the "Name" column.
                switch (Cntx.GetClassName(oOwner)) {
                    case "Project":
                        ds = GetProjectElements(oOwner, sType);
                        break;
                    case "Application":
                        ds = GetApplicationElements(oOwner, sType);
                        break;
                    case "Component":
                        ds = GetComponentElements(oOwner, sType);
                        break;
                    case "StandardPlatform":
                        ds = GetStandardPlatformElements(oOwner, sType);
                        break;
                    case "Deployment":
                        ds = GetDeploymentElements(oOwner, sType);
                        break;
                    case "ServiceProduct":
                        ds = GetServiceProductElements(oOwner, sType);
                        break;
                    case "Peripheral":
                        ds = GetPeripheralElements(oOwner, sType);
                        break;
                    case "VendorProduct":
                        ds = GetVendorProductElements(oOwner, sType);
                        break;
                    case "BusinessSupport":
                        ds = GetBusinessSupportElements(oOwner, sType);
                        break;
                    case "Demand":
                        ds = GetDemandElements(oOwner, sType);
                        break;
                    case "ValueNode":
                        ds = GetValueNodeElements(oOwner, sType);
                        break;
                }
                // select the elements that were selected earlier
                if (oRefSel.Count > 0)
                    ds.Select(oRefSel, true);
                else if (!AlfaCore.AlfaDataSet.IsNullOrEmpty(dsElements))
                {
                    // select the elements according to the entries in IssueAssoc
                    for (int i = 0; i < dsElements.Count; i++)
                    {
                        // Only associations stored under the current Type are preselected.
                        // Example: an issue of Type "Milestones" with IssueAssoc rows (Milestones,
                        // M1) and (Buckets, B1) selects M1 and ignores B1.
                        if (dsElements.GetString(i, "AssocType") == sType)
                        {
                            AlfaReference r = dsElements.GetReference(i, "Element");
                            ds.Select(r, true);
                        }
                    }
                }
                // Sorting happens after selection, so the selected rows are found by reference and
                // keep their selection whatever order they end up in.
                ds.Sort();
                aCtrl.DataSet = ds;
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, QuanoLix.AppError.Error);
            }
        }

        /// <summary>
        /// Offers the Type values valid for the owner's class, each paired with its translated
        /// caption, and preselects the issue's current Type.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void OnGetIssueTypes(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                // get the available types for the view.BaseReference
                AlfaReference oOwner = Cntx.GetRefValue(aView.BaseReference, "Owner");
                string sClass = Cntx.GetClassName(oOwner);
                // GetAvailableTypes always returns "Free", "Time" and "Costs" first, followed by
                // the class-specific values.
                AlfaStrArray Values = GetAvailableTypes(sClass);
                AlfaStrArray TrValues = CommonUtil.TranslateMMStringArray(Values);
                // Values supplies the stored strings and TrValues the shown captions, so the
                // selection below matches on the untranslated Type string.
                AlfaCore.AlfaDataSet ds = Cntx.CreateStringDataSet(Values, TrValues, true, false);
                // select the type specified for the BaseReference
                string sIssueType = Cntx.GetStrValue(aView.BaseReference, "Type");
                ds.Select(sIssueType, true);
                // set the DataSet of the aCtrl
                aCtrl.DataSet = ds;
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, QuanoLix.AppError.Error);
            }
        }

        /// <summary>
        /// Lists every other Issue with the same Owner, ordered by Name, and preselects those
        /// already held in the issue's AssociatedIssues.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void OnGetAssociatedIssues(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                AlfaReference oOwner = Cntx.GetRefValue(aView.BaseReference, "Owner");
                AlfaCore.AlfaSql oSql = new AlfaCore.AlfaSql("Issue", "Name", "Name");
                oSql.Where = $"Owner = '{oOwner}'";
                oSql.AutoDSInfo = true;
                AlfaCore.AlfaDataSet ds = Cntx.GetDataSet(oSql);
                // The issue itself is removed so it cannot be associated with itself.
                ds.RemoveRow(aView.BaseReference);
                AlfaCore.AlfaRefArray SelRefs = Cntx.GetRefArrayValue(aView.BaseReference, "AssociatedIssues");
                ds.Select(SelRefs, true);
                aCtrl.DataSet = ds;
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, QuanoLix.AppError.Error);
            }
        }

        [AlfaMethod("EditorHandler", "OnExitView")]
        public override void OnExitView(IAlfaView aView, bool bRes)
        {
            // When the view is left without success (bRes false), even the base handler is skipped
            // and nothing is saved.
            if (!bRes)
                return;
            base.OnExitView(aView, bRes);
            if (aView.ErrorState.IsError)
                return;
            try
            {
                // get the owner of the Issue
                AlfaReference oOwner = Cntx.GetRefValue(aView.BaseReference, "Owner");
                // As in OnEnterView, only owners of the eleven supported classes have element
                // associations to maintain.
                string sClass = Cntx.GetClassName(oOwner);
                // if the Owner is one of the classes, delete the old relationship instances (if any)
                if (GetAvailableClasses().Contains(sClass))
                {
                    // All existing IssueAssoc rows of this issue are removed, whatever their
                    // AssocType. The selected rows are then recreated under the current Type, so
                    // associations saved under an earlier Type are dropped.
                    AlfaCore.AlfaNativeSql oSql = new AlfaCore.AlfaNativeSql($"DELETE FROM ISSUEASSOC WHERE ISSUE = '{aView.BaseReference}'");
                    // The delete is given the OnTransactionEnd execution type instead of the
                    // default, and is then handed to the model source.
                    oSql.ExecutionType = AlfaCore.AQLExecutionType.OnTransactionEnd;
                    Cntx.ModelSource.ExecuteCommandSql(oSql);
                    // get selected elements
                    AlfaCore.AlfaDataSet dsElements = aView.GetControlDataSet("lbxElements");
                    if (!AlfaCore.AlfaDataSet.IsNullOrEmpty(dsElements))
                    {
                        string sIssueType = Cntx.GetStrValue(aView.BaseReference, "Type");
                        for (int i = 0; i < dsElements.Count; i++)
                        {
                            // Each selected row yields one new IssueAssoc holding the issue, the
                            // row's reference as Element, and the current Type as AssocType. These
                            // are the values OnGetAssocElements matches on the next time the
                            // editor opens.
                            if (dsElements[i].IsSelected)
                            {
                                // create an IssueAssoc instance for the Issue
                                AlfaInstance RelInst = Cntx.CreateInstance("IssueAssoc");
                                RelInst.PutValue("Issue", aView.BaseReference);
                                RelInst.PutValue("Element", dsElements[i].Reference);
                                RelInst.PutValue("AssocType", sIssueType);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, QuanoLix.AppError.Error);
            }
        }

        /// <summary>
        /// Lists the eleven owner classes that get element associations. OnEnterView, OnExitView
        /// and the switch in OnGetAssocElements all rely on this same set.
        /// </summary>
        private QuanoLix.AlfaStrArray GetAvailableClasses()
        {
            QuanoLix.AlfaStrArray array = new QuanoLix.AlfaStrArray("Project,Application,BusinessSupport,Component,StandardPlatform,Deployment,ServiceProduct,Peripheral,VendorProduct,Demand,ValueNode", ',');
            return array;
        }

        /// <summary>
        /// Builds the Type list for an owner class as three general values plus class-specific
        /// ones. Example: "Project" yields 3 + 9 = 12 entries and "Demand" yields 4 ("Free",
        /// "Time", "Costs", "Affected Architecture"). A class not in the switch yields only the
        /// three general values. Each class-specific string must match a case in the matching
        /// Get…Elements method, or that Type lists no elements.
        /// </summary>
        private QuanoLix.AlfaStrArray GetAvailableTypes(string aClassName)
        {
            QuanoLix.AlfaStrArray values = new QuanoLix.AlfaStrArray("Free,Time,Costs", ',');
            QuanoLix.AlfaStrArray classStrings = new QuanoLix.AlfaStrArray();
            switch (aClassName)
            {
                case "Project":
                    classStrings = new QuanoLix.AlfaStrArray("As-Is Architecture,To-Be Architecture,Milestones,Resources," +
                                        "Value Nodes,Buckets,Sub-Projects,Cost Centers,Input Demands", ',');
                    break;
                case "Application":
                    classStrings = new QuanoLix.AlfaStrArray("Local Components,Business Services,Information Flows," +
                                        "Platform Information Flows", ',');
                    break;
                case "Component":
                    classStrings = new QuanoLix.AlfaStrArray("Local Components,Technical Services,Information Flows," +
                                        "Platform Information Flows", ',');
                    break;
                case "StandardPlatform":
                    classStrings = new QuanoLix.AlfaStrArray("Platform Elements,Platform Information Flows", ',');
                    break;
                case "Deployment":
                    classStrings = new QuanoLix.AlfaStrArray("Deployment Elements,Deployment Information Flows", ',');
                    break;
                case "ServiceProduct":
                    classStrings = new QuanoLix.AlfaStrArray("Product Items", ',');
                    break;
                case "Peripheral":
                    classStrings = new QuanoLix.AlfaStrArray("Information Flows", ',');
                    break;
                case "VendorProduct":
                    classStrings = new QuanoLix.AlfaStrArray("Components,Standard Platforms,Sub-Products", ',');
                    break;
                case "BusinessSupport":
                    classStrings = new QuanoLix.AlfaStrArray("Aspects", ',');
                    break;
                case "Demand":
                    classStrings = new QuanoLix.AlfaStrArray("Affected Architecture", ',');
                    break;
                case "ValueNode":
                    classStrings = new QuanoLix.AlfaStrArray("Affected Architecture", ',');
                    break;
            }
            // For an unknown class, classStrings is still the empty array created above, so adding
            // it changes nothing.
            values.AddRange(classStrings);
            return values;
        }

        /// <summary>
        /// Every Get…Elements method starts from a data set with one String column "Name" and fills
        /// it through a Fill… helper chosen by the Type string. An unmatched Type leaves it empty.
        /// </summary>
        private AlfaCore.AlfaDataSet GetApplicationElements(AlfaReference anOwner, string anIssueType)
        {
            AlfaCore.AlfaDataSet dsRes = Cntx.CreateDataSet();
            dsRes.AddColumn("Name", AlfaValueType.String, true);

            switch (anIssueType)
            {
                case "Local Components":
                    FillLocalComponentsDataSet(anOwner, dsRes);
                    break;
                case "Business Services":
                    FillBusinessServicesDataSet(anOwner, dsRes);
                    break;
                case "Information Flows":
                    FillConnectionDataSet(anOwner, dsRes);
                    break;
                case "Platform Information Flows":
                    // Platform flows are looked up through the application's "Platform" reference,
                    // not the application itself, with "Application" passed as the base class
                    // name.
                    AlfaReference oPlat = Cntx.GetRefValue(anOwner, "Platform");
                    FillPlatformInformationFlowsDataSet("Application", oPlat, dsRes);
                    break;
            }
            return dsRes;
        }

        private AlfaCore.AlfaDataSet GetComponentElements(AlfaReference anOwner, string anIssueType)
        {
            AlfaCore.AlfaDataSet dsRes = Cntx.CreateDataSet();
            dsRes.AddColumn("Name", AlfaValueType.String, true);

            switch (anIssueType)
            {
                case "Local Components":
                    FillLocalComponentsDataSet(anOwner, dsRes);
                    break;
                case "Technical Services":
                    FillTechnicalServicesDataSet(anOwner, dsRes);
                    break;
                case "Information Flows":
                    FillConnectionDataSet(anOwner, dsRes);
                    break;
                case "Platform Information Flows":
                    // Mirrors the Application case, passing "Component" as the base class name
                    // together with the component's "Platform" reference.
                    AlfaReference oPlat = Cntx.GetRefValue(anOwner, "Platform");
                    FillPlatformInformationFlowsDataSet("Component", oPlat, dsRes);
                    break;
            }
            return dsRes;
        }

        private AlfaCore.AlfaDataSet GetStandardPlatformElements(AlfaReference anOwner, string anIssueType)
        {
            AlfaCore.AlfaDataSet dsRes = Cntx.CreateDataSet();
            dsRes.AddColumn("Name", AlfaValueType.String, true);

            switch (anIssueType)
            {
                case "Platform Elements":
                    FillPlatformElementsDataSet(anOwner, dsRes);
                    break;
                case "Platform Information Flows":
                    // A standard platform is itself the platform, so the owner reference is passed
                    // directly.
                    FillPlatformInformationFlowsDataSet("StandardPlatform", anOwner, dsRes);
                    break;
            }
            return dsRes;
        }

        private AlfaCore.AlfaDataSet GetDeploymentElements(AlfaReference anOwner, string anIssueType)
        {
            AlfaCore.AlfaDataSet dsRes = Cntx.CreateDataSet();
            dsRes.AddColumn("Name", AlfaValueType.String, true);

            switch (anIssueType)
            {
                case "Deployment Elements":
                    FillDeploymentElementsDataSet(anOwner, dsRes);
                    break;
                case "Deployment Information Flows":
                    FillDeploymentInformationFlowsDataSet(anOwner, dsRes);
                    break;
            }
            return dsRes;
        }

        private AlfaCore.AlfaDataSet GetServiceProductElements(AlfaReference anOwner, string anIssueType)
        {
            AlfaCore.AlfaDataSet dsRes = Cntx.CreateDataSet();
            dsRes.AddColumn("Name", AlfaValueType.String, true);

            // A service product supports only the "Product Items" type. Any other Type returns the
            // empty data set.
            if (anIssueType == "Product Items")
            {
                FillServiceProductItemsDataSet(anOwner, dsRes);
            }
            return dsRes;
        }

        private AlfaCore.AlfaDataSet GetPeripheralElements(AlfaReference anOwner, string anIssueType)
        {
            AlfaCore.AlfaDataSet dsRes = Cntx.CreateDataSet();
            dsRes.AddColumn("Name", AlfaValueType.String, true);

            // For a peripheral, "Information Flows" uses the same connection lookup as
            // applications and components.
            if (anIssueType == "Information Flows")
            {
                FillConnectionDataSet(anOwner, dsRes);
            }
            return dsRes;
        }

        private AlfaCore.AlfaDataSet GetVendorProductElements(AlfaReference anOwner, string anIssueType)
        {
            AlfaCore.AlfaDataSet dsRes = Cntx.CreateDataSet();
            dsRes.AddColumn("Name", AlfaValueType.String, true);

            switch (anIssueType)
            {
                case "Components":
                    FillVendorProductComponentsDataSet(anOwner, dsRes);
                    break;
                case "Standard Platforms":
                    FillVendorProductStandardPlatformsDataSet(anOwner, dsRes);
                    break;
                case "Sub-Products":
                    FillVendorProductSubProductsDataSet(anOwner, dsRes);
                    break;
            }
            return dsRes;
        }

        private AlfaCore.AlfaDataSet GetBusinessSupportElements(AlfaReference anOwner, string anIssueType)
        {
            AlfaCore.AlfaDataSet dsRes = Cntx.CreateDataSet();
            dsRes.AddColumn("Name", AlfaValueType.String, true);

            if (anIssueType == "Aspects")
            {
                FillBusinessSupportAspectsDataSet(anOwner, dsRes);
            }
            return dsRes;
        }

        /// <summary>
        /// Builds the Project element list for each of the nine project-specific Types. Every case
        /// adds rows the same way: AddEmptyRow with the source reference, then the label is written
        /// into the last row (Count - 1), since that is the row just added.
        /// </summary>
        private AlfaCore.AlfaDataSet GetProjectElements(AlfaReference anOwner, string anIssueType)
        {
            AlfaCore.AlfaDataSet dsRes = Cntx.CreateDataSet();
            dsRes.AddColumn("Name", AlfaValueType.String, true);

            switch (anIssueType)
            {
                case "As-Is Architecture":
                    // As-Is Architecture: the objects listed in ProjectArch for this project may
                    // belong to several classes, so they are grouped by class id and each group is
                    // read with that class's own image properties.
                    AlfaCore.AlfaSql oSql = new AlfaCore.AlfaSql("ProjectArch", "Object", "");
                    oSql.Where = $"Project = '{anOwner}'";
                    AlfaCore.AlfaDataSet ds = Cntx.GetDataSet(oSql);
                    var oArchHash = ds.GetColumnRefArray("Object").CreateHashByClassId();
                    var oEnumeratorArch = oArchHash.GetEnumerator();
                    while (oEnumeratorArch.MoveNext())
                    {
                        int iClassId = (int)oEnumeratorArch.Key;
                        AlfaClass Cls = Cntx.FindClassById(iClassId);
                        // Class ids that no longer resolve to a class, and empty groups, are
                        // skipped.
                        if (Cls == null)
                            continue;
                        AlfaCore.AlfaRefArray oRefs = oEnumeratorArch.Value as AlfaCore.AlfaRefArray;
                        if (oRefs == null || oRefs.Count == 0)
                            continue;
                        AlfaClassSettings oSettings = Cntx.GetClassSettings(Cls.Name);
                        // Falls back to "Name" when the class settings define no ImageProperties.
                        // Example: a group whose settings list "Name,Version" is read with both
                        // columns and shown as "Name Version (Class Caption)".
                        string sImageProp = "Name";
                        if (oSettings != null && !string.IsNullOrEmpty(oSettings.ImageProperties))
                            sImageProp = oSettings.ImageProperties;
                        // Reassigns ds, which held the ProjectArch query result. The enumerator
                        // was already built from that result's hash, so the loop keeps working on
                        // the original groups.
                        ds = Cntx.GetDataSet(oRefs, sImageProp, sImageProp);
                        for (int i = 0; i < ds.Count; i++)
                        {
                            dsRes.AddEmptyRow(ds[i].Reference);
                            AlfaRefImage oImage = ds.GetRefImage(i, sImageProp, " ");
                            string sClassCaption = Cntx.GetClassCaption(oImage.Reference);
                            dsRes.PutValue(dsRes.Count - 1, "Name", oImage.Image + " (" + sClassCaption + ")");
                        }
                    }
                    break;
                case "To-Be Architecture":
                    // To-Be Architecture: each of the five solution classes is queried for rows
                    // whose Project is this project. The Deleted flag is read as well, so the
                    // label can mark each row as retired or new.
                    QuanoLix.AlfaStrArray solArchTypes = new QuanoLix.AlfaStrArray("SolutionApplication,SolutionComponent,SolutionStandardPlatform,SolutionDevice,SolutionInformationFlow", ",");

                    for (int i = 0; i < solArchTypes.Count; i++)
                    {
                        AlfaClass Cls = Cntx.FindClassByName(solArchTypes[i]);
                        if (Cls == null)
                            continue;
                        AlfaClassSettings oSettings = Cntx.GetClassSettings(Cls.Name);
                        string sImageProp = "Name";
                        if (oSettings != null && oSettings.ImageProperties != "")
                            sImageProp = oSettings.ImageProperties;
                        AlfaCore.AlfaSql oSql1 = new AlfaCore.AlfaSql(Cls.Name, sImageProp + ",Deleted", sImageProp);
                        oSql1.Where = $"Project = '{anOwner}'";
                        AlfaCore.AlfaDataSet dsArch = Cntx.GetDataSet(oSql1);
                        for (int j = 0; j < dsArch.Count; j++)
                        {
                            string sName = dsArch.GetCombinedString(j, sImageProp, " ", true);
                            dsRes.AddEmptyRow(dsArch[j].Reference);
                            // Example: a SolutionApplication "CRM" with Deleted true is shown as
                            // "CRM - <translated retire> <class caption>". With Deleted false, the
                            // translated "new" is used instead.
                            if (dsArch.GetBool(j, "Deleted"))
                                sName = sName + " - " + SolTr.Translate("retire") + " " + Cls.Caption;
                            else
                                sName = sName + " - " + SolTr.Translate("new") + " " + Cls.Caption;
                            dsRes.PutValue(dsRes.Count - 1, "Name", sName);
                        }
                    }
                    break;
                case "Milestones":
                    AlfaCore.AlfaSql oSql2 = new AlfaCore.AlfaSql("Milestone", "Name,Caption,PlanDate", "Caption,Name");
                    // Milestones owned by the project that are not completed, where a null
                    // Completed counts as not completed.
                    oSql2.Where = $"(AND Object = '{anOwner}' (OR Completed = false Completed IS NULL))";
                    AlfaCore.AlfaDataSet dsMst = Cntx.GetDataSet(oSql2);
                    for (int i = 0; i < dsMst.Count; i++)
                    {
                        dsRes.AddEmptyRow(dsMst[i].Reference);
                        string sName = dsMst.GetString(i, "Caption");
                        if (String.IsNullOrEmpty(sName))
                            sName = dsMst.GetString(i, "Name");
                        // The label is Caption, or Name when Caption is empty, followed by the
                        // plan date in short date format.
                        sName = sName + " " + dsMst.GetDate(i, "PlanDate").ToShortDateString();
                        dsRes[dsRes.Count - 1].Reference = dsMst[i].Reference;
                        dsRes.PutValue(dsRes.Count - 1, "Name", sName);
                    }
                    break;
                case "Resources":
                    AlfaCore.AlfaSql oSql3 = new AlfaCore.AlfaSql("SkillRequest", "SkillRequest.Name,Skill.Name,OrgaUnit.Name,OrgaUnit.ShortName," +
                                                                                  "Person.Name,Person.FirstName", "");
                    // The inner join keeps only skill requests that have a skill. The left joins
                    // keep requests that have no organization or person.
                    oSql3.Join = "INNERJOIN Skill ON Skill.REFSTR = SkillRequest.Skill\r\n" +
                                    "LEFTJOIN OrgaUnit ON SkillRequest.Organization = OrgaUnit.REFSTR\r\n" +
                                    "LEFTJOIN Person ON SkillRequest.Person = Person.REFSTR";
                    oSql3.Where = $"SkillRequest.Project = '{anOwner}'";
                    AlfaCore.AlfaDataSet ds1 = Cntx.GetDataSet(oSql3);
                    for (int i = 0; i < ds1.Count; i++)
                    {
                        dsRes.AddEmptyRow(ds1[i].Reference);
                        string sName = ds1.GetString(i, "SkillRequest.Name");
                        sName = sName + " " + ds1.GetString(i, "Skill.Name");
                        // A person takes priority over an organizational unit. Example: request
                        // "R1", skill "Java", no person, unit "IT"/"ITS" gives "R1 Java - IT/ITS".
                        // With no person or unit, the label is just "R1 Java".
                        string sNamePerson = ds1.GetCombinedString(i, "Person.Name,Person.FirstName", " ", true);
                        if (sNamePerson == "")
                            sNamePerson = ds1.GetCombinedString(i, "OrgaUnit.Name,OrgaUnit.ShortName", "/", true);
                        if (sNamePerson != "")
                            sName = sName + " - " + sNamePerson;
                        dsRes[dsRes.Count - 1].Reference = ds1[i].Reference;
                        dsRes.PutValue(dsRes.Count - 1, "Name", sName);
                    }

                    // Adds the project's IT resources that have a Provider, after the skill
                    // requests. Each label is the resource name, " / ", the provider's image, then
                    // the translated word "Resource".
                    AlfaCore.AlfaSql oSql4 = new AlfaCore.AlfaSql("ITResource", "Name,Provider", "");
                    oSql4.Where = $"(AND Requestor = '{anOwner}' Provider IS NOT NULL)";
                    AlfaCore.AlfaDataSet ds2 = Cntx.GetDataSet(oSql4);
                    for (int i = 0; i < ds2.Count; i++)
                    {
                        dsRes.AddEmptyRow(ds2[i].Reference);
                        string sName = ds2.GetString(i, "Name");
                        AlfaReference oRef = ds2.GetReference(i, "Provider");
                        AlfaRefImage oImage = Cntx.ModelSource.GetRefImage(oRef);
                        sName = sName + " / " + oImage.Image;
                        sName = sName + " " + SolTr.Translate("Resource");
                        dsRes[dsRes.Count - 1].Reference = ds2[i].Reference;
                        dsRes.PutValue(dsRes.Count - 1, "Name", sName);
                    }
                    break;
                case "Value Nodes":
                    AlfaCore.AlfaSql oSql5 = new AlfaCore.AlfaSql("ValueNode", "ValueNode.Name,ValueNode.Stereotype", "ValueNode.Name");
                    // Value nodes linked to the project through ValueNodeArch. A non-empty
                    // stereotype is appended as " - " plus its translated form.
                    oSql5.Join = "INNERJOIN ValueNodeArch ON ValueNodeArch.ValueNode = ValueNode.REFSTR";
                    oSql5.Where = $"ValueNodeArch.Object = '{anOwner}'";
                    AlfaCore.AlfaDataSet ds3 = Cntx.GetDataSet(oSql5);
                    for (int i = 0; i < ds3.Count; i++)
                    {
                        dsRes.AddEmptyRow(ds3[i].Reference);
                        string sName = ds3.GetString(i, "ValueNode.Name");
                        string sStereo = ds3.GetString(i, "ValueNode.Stereotype");
                        if (sStereo != "")
                            sName = sName + " - " + sStereo.TranslateMM();
                        dsRes[dsRes.Count - 1].Reference = ds3[i].Reference;
                        dsRes.PutValue(dsRes.Count - 1, "Name", sName);
                    }
                    break;
                case "Buckets":
                    // Buckets allocated to the project, labelled with the allocation to two
                    // decimals. Example: allocation 0.5 gives "Bucket A 0.50".
                    AlfaCore.AlfaSql oSql6 = new AlfaCore.AlfaSql("Bucket", "Bucket.Name,ProjectBucketAllocation.Allocation", "Bucket.Name");
                    oSql6.Join = "INNERJOIN ProjectBucketAllocation ON ProjectBucketAllocation.Bucket = Bucket.REFSTR";
                    oSql6.Where = $"ProjectBucketAllocation.Project = '{anOwner}'";
                    AlfaCore.AlfaDataSet ds5 = Cntx.GetDataSet(oSql6);
                    for (int i = 0; i < ds5.Count; i++)
                    {
                        dsRes.AddEmptyRow(ds5[i].Reference);
                        string sName = ds5.GetString(i, "Bucket.Name");
                        sName = sName + " " + ds5.GetReal(i, "ProjectBucketAllocation.Allocation").ToString("F2");
                        dsRes[dsRes.Count - 1].Reference = ds5[i].Reference;
                        dsRes.PutValue(dsRes.Count - 1, "Name", sName);
                    }
                    break;
                case "Sub-Projects":
                    // Direct child projects (Parent = this project), labelled with name and number
                    // joined by a space.
                    AlfaCore.AlfaSql oSql9 = new AlfaCore.AlfaSql("Project", "Name,Number", "Name");
                    oSql9.Where = $"Parent = '{anOwner}'";
                    AlfaCore.AlfaDataSet ds9 = Cntx.GetDataSet(oSql9);
                    for (int i = 0; i < ds9.Count; i++)
                    {
                        dsRes.AddEmptyRow(ds9[i].Reference);
                        string sName = ds9.GetCombinedString(i, "Name,Number", " ", true);
                        dsRes[dsRes.Count - 1].Reference = ds9[i].Reference;
                        dsRes.PutValue(dsRes.Count - 1, "Name", sName);
                    }
                    break;
                case "Cost Centers":
                    AlfaCore.AlfaSql oSql7 = new AlfaCore.AlfaSql("CostCentre", "CostCentre.Name", "CostCentre.Name");
                    // Cost centres linked to the project through CostCentreAllocation, labelled by
                    // name only.
                    oSql7.Join = "INNERJOIN CostCentreAllocation ON CostCentreAllocation.CostCentre = CostCentre.RefStr";
                    oSql7.Where = $"CostCentreAllocation.Object = '{anOwner}'";
                    AlfaCore.AlfaDataSet ds7 = Cntx.GetDataSet(oSql7);
                    for (int i = 0; i < ds7.Count; i++)
                    {
                        dsRes.AddEmptyRow(ds7[i].Reference);
                        string sName = ds7.GetString(i, "CostCentre.Name");
                        dsRes[dsRes.Count - 1].Reference = ds7[i].Reference;
                        dsRes.PutValue(dsRes.Count - 1, "Name", sName);
                    }
                    break;
                case "Input Demands":
                    // Demands whose AssignedToProject is this project, labelled by name.
                    AlfaCore.AlfaSql oSql8 = new AlfaCore.AlfaSql("Demand", "Name", "Name");
                    oSql8.Where = $"AssignedToProject = '{anOwner}'";
                    AlfaCore.AlfaDataSet ds8 = Cntx.GetDataSet(oSql8);
                    for (int i = 0; i < ds8.Count; i++)
                    {
                        dsRes.AddEmptyRow(ds8[i].Reference);
                        string sName = ds8.GetString(i, "Name");
                        dsRes[dsRes.Count - 1].Reference = ds8[i].Reference;
                        dsRes.PutValue(dsRes.Count - 1, "Name", sName);
                    }
                    break;

            }
            return dsRes;
        }

        /// <summary>
        /// Lists the business support's Aspects references, each labelled as "name (class
        /// caption)". The caption comes from CommonUtil.GetClassTrCaption using the row's reference
        /// and stereotype.
        /// </summary>
        private void FillBusinessSupportAspectsDataSet(AlfaReference anOwner, AlfaCore.AlfaDataSet dsRes)
        {
            AlfaCore.AlfaRefArray refs = Cntx.GetRefArrayValue(anOwner, "Aspects");
            AlfaCore.AlfaDataSet ds = Cntx.GetDataSet(refs, "Name", "Name");
            for (int i = 0; i < ds.Count; i++)
            {
                dsRes.AddEmptyRow(ds[i].Reference);
                string sName = ds.GetString(i, "Name");
                string sArch = CommonUtil.GetClassTrCaption(Cntx, ds[i].Reference, ds[i].Stereotype);
                sName = sName + " (" + sArch + ")";
                dsRes[dsRes.Count - 1].Reference = ds[i].Reference;
                dsRes.PutValue(dsRes.Count - 1, "Name", sName);
            }
        }

        /// <summary>
        /// Components whose VendorProduct contains this vendor product. Name and version are joined
        /// with " v.", so name "Gateway" and version "2.1" give "Gateway v.2.1".
        /// </summary>
        private void FillVendorProductComponentsDataSet(AlfaReference anOwner, AlfaCore.AlfaDataSet dsRes)
        {
            AlfaSql oSql1 = new AlfaSql("Component", "Name,Version", "Name,Version");
            oSql1.Where = "VendorProduct Contains " + anOwner.ToSqlString();
            AlfaDataSet ds = Cntx.GetDataSet(oSql1);
            for (int i = 0; i < ds.Count; i++)
            {
                dsRes.AddEmptyRow(ds[i].Reference);
                string sName = ds.GetCombinedString(i, "Name,Version", " v.", true);
                dsRes[dsRes.Count - 1].Reference = ds[i].Reference;
                dsRes.PutValue(dsRes.Count - 1, "Name", sName);
            }
        }

        /// <summary>
        /// Reads the standard platforms referenced by the vendor product's "StandardPlatforms"
        /// attribute and labels them as name v.version.
        /// </summary>
        private void FillVendorProductStandardPlatformsDataSet(AlfaReference anOwner, AlfaDataSet dsRes)
        {
            AlfaRefArray refs = Cntx.GetRefArrayValue(anOwner, "StandardPlatforms");
            AlfaDataSet ds = Cntx.GetDataSet(refs, "Name,Version", "Name,Version");
            for (int i = 0; i < ds.Count; i++)
            {
                dsRes.AddEmptyRow(ds[i].Reference);
                string sName = ds.GetCombinedString(i, "Name,Version", " v.", true);
                dsRes[dsRes.Count - 1].Reference = ds[i].Reference;
                dsRes.PutValue(dsRes.Count - 1, "Name", sName);
            }
        }

        /// <summary>
        /// Sub-products come from the vendor product's "ConsistsOf" references and use the same
        /// name v.version label.
        /// </summary>
        private void FillVendorProductSubProductsDataSet(AlfaReference anOwner, AlfaDataSet dsRes)
        {
            AlfaRefArray refs = Cntx.GetRefArrayValue(anOwner, "ConsistsOf");
            AlfaDataSet ds = Cntx.GetDataSet(refs, "Name,Version", "Name,Version");
            for (int i = 0; i < ds.Count; i++)
            {
                dsRes.AddEmptyRow(ds[i].Reference);
                string sName = ds.GetCombinedString(i, "Name,Version", " v.", true);
                dsRes[dsRes.Count - 1].Reference = ds[i].Reference;
                dsRes.PutValue(dsRes.Count - 1, "Name", sName);
            }
        }

        /// <summary>
        /// ReadXml is called on the new manager before product items are requested. The label is
        /// taken from the returned "itmName" column, not from "Name".
        /// </summary>
        private void FillServiceProductItemsDataSet(AlfaReference anOwner, AlfaCore.AlfaDataSet dsRes)
        {
            ServiceProductManager oMgr = new ServiceProductManager(Cntx);
            oMgr.ReadXml();
            AlfaStrArray ImageAtts = new AlfaStrArray("Name", ',');
            AlfaCore.AlfaDataSet dsRes2 = oMgr.GetProductItemsDataSet(anOwner, ImageAtts);
            for (int i = 0; i < dsRes2.Count; i++)
            {
                dsRes.AddEmptyRow(dsRes2[i].Reference);
                string sName = dsRes2.GetString(i, "itmName");
                dsRes[dsRes.Count - 1].Reference = dsRes2[i].Reference;
                dsRes.PutValue(dsRes.Count - 1, "Name", sName);
            }
        }

        /// <summary>
        /// The deployment's "Object" reference is passed as the solution. The manager's deployment
        /// dictionary is built for this deployment before the information flow data set is
        /// requested from it.
        /// </summary>
        private void FillDeploymentInformationFlowsDataSet(AlfaReference anOwner, AlfaCore.AlfaDataSet dsRes)
        {
            DeploymentManager oMgr = new DeploymentManager(Cntx);
            AlfaReference oSoln = Cntx.GetRefValue(anOwner, "Object");
            oMgr.CreateDeploymentDictionary(anOwner);
            AlfaStrArray ImageAtts = new AlfaStrArray("Name", ',');
            AlfaDataSet dsRes2 = oMgr.GetInformationFlowDataSet(oSoln, anOwner, ImageAtts);
            for (int i = 0; i < dsRes2.Count; i++)
            {
                // Rows whose Category is not "DPL_IF" are skipped.
                if (dsRes2[i].Category != "DPL_IF")
                    continue;
                dsRes.AddEmptyRow(dsRes2[i].Reference);
                // The label chains inputs, object and outputs with " >> ", e.g. "A >> B >> C".
                string sName = dsRes2.GetCombinedString(i, "Inputs,Object,Outputs", " >> ", true);
                dsRes[dsRes.Count - 1].Reference = dsRes2[i].Reference;
                dsRes.PutValue(dsRes.Count - 1, "Name", sName);
            }
        }

        /// <summary>
        /// Deployment rows are labelled by their Type and Component values joined with a space.
        /// </summary>
        private void FillDeploymentElementsDataSet(AlfaReference anOwner, AlfaCore.AlfaDataSet dsRes)
        {
            DeploymentManager oMgr1 = new DeploymentManager(Cntx);
            AlfaCore.AlfaDataSet dsRes1 = oMgr1.GetDeploymentDataSet(anOwner);
            for (int i = 0; i < dsRes1.Count; i++)
            {
                dsRes.AddEmptyRow(dsRes1[i].Reference);
                string sName = dsRes1.GetCombinedString(i, "Type,Component", " ", true);
                dsRes[dsRes.Count - 1].Reference = dsRes1[i].Reference;
                dsRes.PutValue(dsRes.Count - 1, "Name", sName);
            }
        }

        /// <summary>
        /// Relies on GetPlatformComponents renaming its columns, so the joined name and version can
        /// be read from the plain "Name" column.
        /// </summary>
        private void FillPlatformElementsDataSet(AlfaReference anOwner, AlfaCore.AlfaDataSet dsRes)
        {
            AlfaCore.AlfaDataSet ds = GetPlatformComponents(anOwner);
            for (int i = 0; i < ds.Count; i++)
            {
                dsRes.AddEmptyRow(ds[i].Reference);
                string sName = ds.GetString(i, "Name");
                dsRes[dsRes.Count - 1].Reference = ds[i].Reference;
                dsRes.PutValue(dsRes.Count - 1, "Name", sName);
            }
        }

        /// <summary>
        /// Returns the components placed on a standard platform through PlatformElement.
        /// Component.Version is merged into Component.Name with " v.", and the "Component." prefix
        /// is then removed from every column name. A caller can therefore read "Name" and get, for
        /// example, "Linux v.9". The sort columns are cleared before the data set is returned.
        /// </summary>
        public AlfaCore.AlfaDataSet GetPlatformComponents(AlfaReference aSPLRef)
        {
            AlfaCore.AlfaSql oSql = new AlfaCore.AlfaSql("PlatformElement", "Component.Name,Component.Version", "Component.Name,Component.Version");
            oSql.Join = "INNERJOIN Component ON PlatformElement.Component = Component.REFSTR";
            oSql.Where = "PlatformElement.Owner CONTAINS " + aSPLRef.ToSqlString();
            AlfaCore.AlfaDataSet ds = Cntx.GetDataSet(oSql);
            ds.JoinColumns("Component.Name,Component.Version", "Component.Name", " v.");
            for (int i = 0; i < ds.Columns.Count; i++)
                ds.Columns[i] = ds.Columns[i].Replace("Component.", "");
            ds.SortColumns.Clear();
            return ds;
        }

        /// <summary>
        /// Technical services come from the component's "Services" references, fetched with no sort
        /// order and labelled as name v.version.
        /// </summary>
        private void FillTechnicalServicesDataSet(AlfaReference anOwner, AlfaCore.AlfaDataSet dsRes)
        {
            AlfaCore.AlfaRefArray refs = Cntx.GetRefArrayValue(anOwner, "Services");
            AlfaCore.AlfaDataSet ds = Cntx.GetDataSet(refs, "Name,Version", "");
            for (int i = 0; i < ds.Count; i++)
            {
                dsRes.AddEmptyRow(ds[i].Reference);
                string sName = ds.GetCombinedString(i, "Name,Version", " v.", true);
                dsRes[dsRes.Count - 1].Reference = ds[i].Reference;
                dsRes.PutValue(dsRes.Count - 1, "Name", sName);
            }
        }

        /// <summary>
        /// PlatformManager supplies the platform's flows for the given base class name. Each is
        /// labelled "Source &gt;&gt; Target".
        /// </summary>
        private void FillPlatformInformationFlowsDataSet(string aBaseClassName, AlfaReference aPlatRef, AlfaCore.AlfaDataSet dsRes)
        {
            AlfaCore.AlfaDataSet ds = PlatformManager.GetDataSet(Cntx, aBaseClassName, aPlatRef);
            for (int i = 0; i < ds.Count; i++)
            {
                dsRes.AddEmptyRow(ds[i].Reference);
                string sName = ds.GetCombinedString(i, "Source,Target", " >> ", true);
                dsRes[dsRes.Count - 1].Reference = ds[i].Reference;
                dsRes.PutValue(dsRes.Count - 1, "Name", sName);
            }
        }

        /// <summary>
        /// Lists the services BusinessServiceManager reports as provided by the owner, labelled by
        /// name.
        /// </summary>
        private void FillBusinessServicesDataSet(AlfaReference anOwner, AlfaCore.AlfaDataSet dsRes)
        {
            AlfaCore.AlfaDataSet ds = BusinessServiceManager.GetObjectProvidedServices(Cntx, anOwner);
            for (int i = 0; i < ds.Count; i++)
            {
                dsRes.AddEmptyRow(ds[i].Reference);
                string sName = ds.GetString(i, "Name");
                dsRes[dsRes.Count - 1].Reference = ds[i].Reference;
                dsRes.PutValue(dsRes.Count - 1, "Name", sName);
            }
        }

        /// <summary>
        /// Local components whose Owner contains the owner reference, labelled as name v.version.
        /// </summary>
        private void FillLocalComponentsDataSet(AlfaReference anOwner, AlfaCore.AlfaDataSet dsRes)
        {
            AlfaSql oSql1 = new AlfaSql("LocalComponent", "Name,Version", "Name,Version");
            oSql1.Where = "Owner Contains " + anOwner.ToSqlString();
            AlfaDataSet ds11 = Cntx.GetDataSet(oSql1);
            for (int i = 0; i < ds11.Count; i++)
            {
                dsRes.AddEmptyRow(ds11[i].Reference);
                string sName = ds11.GetCombinedString(i, "Name,Version", " v.", true);
                dsRes[dsRes.Count - 1].Reference = ds11[i].Reference;
                dsRes.PutValue(dsRes.Count - 1, "Name", sName);
            }
        }

        /// <summary>
        /// Labels each connection with its role relative to the owner. The checks run in a fixed
        /// order, and the first match wins: outgoing flow (FromOwner), input flow (ToOwner), source
        /// interface, then target interface. When none match, the row came from the InterfaceSystem
        /// part of the lookup and is labelled "Interface System".
        /// </summary>
        private void FillConnectionDataSet(AlfaReference anOwner, AlfaCore.AlfaDataSet dsRes)
        {
            // get connection info
            AlfaCore.AlfaDataSet ds = GetConnectionsDataSet(anOwner);
            for (int i = 0; i < ds.Count; i++)
            {
                dsRes.AddEmptyRow(ds[i].Reference);
                string sName = ds.GetString(i, "Name");
                dsRes[dsRes.Count - 1].Reference = ds[i].Reference;

                string sSuffix = "";
                if (ds.GetReference(i, "FromOwner").Equals(anOwner))
                    sSuffix = SolTr.Translate("Outgoing Information Flow");
                if ((sSuffix == "") && (ds.GetReference(i, "ToOwner").Equals(anOwner)))
                    sSuffix = SolTr.Translate("Input Information Flow");
                if ((sSuffix == "") && (ds.GetReference(i, "SourceInterface").Equals(anOwner)))
                    sSuffix = SolTr.Translate("Source Interface");
                if ((sSuffix == "") && (ds.GetReference(i, "TargetInterface").Equals(anOwner)))
                    sSuffix = SolTr.Translate("Target Interface");
                if (sSuffix == "")
                    sSuffix = SolTr.Translate("Interface System");
                sName = sName + " (" + sSuffix + ")";
                dsRes.PutValue(dsRes.Count - 1, "Name", sName);
            }
        }

        /// <summary>
        /// Collects the owner's information flows in two queries and merges them. The first finds
        /// flows where the owner appears as FromOwner, ToOwner, SourceInterface or TargetInterface.
        /// The second finds flows where the owner is listed as an InterfaceSystem with no
        /// InterfaceType. The merged set is passed to
        /// InformationFlowManager.ReviseConnectionDataSet before it is returned.
        /// </summary>
        private AlfaCore.AlfaDataSet GetConnectionsDataSet(AlfaReference anOwner)
        {
            AlfaSql oSql = new AlfaSql("InformationFlow", 
                            "Name,NameSuffix,ObjectState,StartDate,EndDate,From,To,FromOwner,ToOwner,SourceInterface,TargetInterface");
            oSql.Where = "(OR FromOwner Contains " + anOwner.ToSqlString() + " ToOwner Contains " + anOwner.ToSqlString() +
                        " SourceInterface Contains " + anOwner.ToSqlString() + " TargetInterface Contains " + anOwner.ToSqlString() + ")";
            AlfaDataSet dsFrom = Cntx.GetDataSet(oSql);
            // A flow can match more than one of the four OR conditions, so duplicates are removed
            // once here and again after the second query is merged in.
            dsFrom.RemoveDuplications();

            // The second query prefixes its columns with "InformationFlow." because of the join,
            // but it asks for the same eleven columns as the first, so AddDataSet can append its
            // rows to dsFrom.
            oSql = new AlfaSql("InformationFlow", 
                        "InformationFlow.Name,InformationFlow.NameSuffix,InformationFlow.ObjectState,InformationFlow.StartDate,InformationFlow.EndDate," +
                        "InformationFlow.From,InformationFlow.To,InformationFlow.FromOwner,InformationFlow.ToOwner," +
                        "InformationFlow.SourceInterface,InformationFlow.TargetInterface");
            oSql.Join = "Innerjoin InterfaceSystem ON InterfaceSystem.InformationFlow = InformationFlow.RefStr";
            oSql.Where = "(AND InterfaceSystem.System Contains " + anOwner.ToSqlString() + " InterfaceSystem.InterfaceType IS NULL)";
            AlfaDataSet ds = Cntx.GetDataSet(oSql);
            dsFrom.AddDataSet(ds, false);
            dsFrom.RemoveDuplications();
            InformationFlowManager.ReviseConnectionDataSet(Cntx, dsFrom);
            return dsFrom;
        }

        /// <summary>
        /// Demand and ValueNode owners support only "Affected Architecture". The architecture
        /// objects are read through DemandArch or ValueNodeArch, and dsRes is replaced by a data
        /// set of their reference images.
        /// </summary>
        private AlfaCore.AlfaDataSet GetDemandElements(AlfaReference anOwner, string anIssueType)
        {
            AlfaCore.AlfaDataSet dsRes = Cntx.CreateDataSet();
            dsRes.AddColumn("Name", AlfaValueType.String, true);

            if (anIssueType == "Affected Architecture")
            {
                AlfaCore.AlfaSql oSql = new AlfaCore.AlfaSql("DemandArch", "Object", "");
                oSql.Where = $"Demand = '{anOwner}'";
                AlfaCore.AlfaRefArray refs = Cntx.GetDataSet(oSql).GetColumnRefArray("Object");
                dsRes = Cntx.ModelSource.GetRefImagesDataSet(refs, " ");
                // The columns of the image data set are replaced with a single "Name" column.
                // AddClassCaptionToDataSet then reads and rewrites column 0 by index.
                dsRes.Columns.Clear();
                dsRes.Columns.Add("Name");
                AddClassCaptionToDataSet(dsRes);
            }
            return dsRes;
        }

        private AlfaCore.AlfaDataSet GetValueNodeElements(AlfaReference anOwner, string anIssueType)
        {
            AlfaCore.AlfaDataSet dsRes = Cntx.CreateDataSet();
            dsRes.AddColumn("Name", AlfaValueType.String, true);

            if (anIssueType == "Affected Architecture")
            {
                AlfaCore.AlfaSql oSql = new AlfaCore.AlfaSql("ValueNodeArch", "Object", "");
                oSql.Where = $"ValueNode = '{anOwner}'";
                AlfaCore.AlfaRefArray refs = Cntx.GetDataSet(oSql).GetColumnRefArray("Object");
                dsRes = Cntx.ModelSource.GetRefImagesDataSet(refs, " ");
                dsRes.Columns.Clear();
                dsRes.Columns.Add("Name");
                AddClassCaptionToDataSet(dsRes);
            }
            return dsRes;
        }

        /// <summary>
        /// Appends each row's translated class caption to the text in column 0 and writes the
        /// result into that cell's TranslatedDatum. Example: an image "Order Service" of an
        /// application row becomes "Order Service (&lt;application caption&gt;)".
        /// </summary>
        private void AddClassCaptionToDataSet(AlfaCore.AlfaDataSet ds)
        {
            for (int i = 0; i < ds.Count; i++)
            {
                string sName = ds[i].GetString(0, true);
                string sNameClass = CommonUtil.GetClassTrCaption(Cntx, ds[i].Reference, ds[i].Stereotype);
                ds[i][0].TranslatedDatum = sName + " (" + sNameClass + ")";
            }
        }
        #endregion Methods
    }
}
