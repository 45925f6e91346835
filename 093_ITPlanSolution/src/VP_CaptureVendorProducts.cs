/*
 * Presentation handlers that fill and edit vendor-product and value-stream views. Each OnGetData
 * override clears the target's DataSet and calls ReadDefinition, then builds a query restricted by
 * the user's mandate mask, loads it through Cntx and attaches the result. The other overrides
 * react to create, add, duplicate, edit and action events, mostly by adding relations or passing
 * through to ObjectRelationDataSet. Nearly every handler catches exceptions and records them in
 * the presentation object's ErrorState instead of rethrowing. VP_CaptureVendorProducts extends
 * VP_UserVendorProducts and shares its bInitialized flag.
 */
using System;
using System.Xml.Serialization;

using QuanoLix;
using AlfaCore;
using PrideRen;
using MibeNor;

namespace ITPlanSolution
{
    #region Vendor Products

    /// <summary>
    /// Inherits every event from VP_UserVendorProducts except OnGetData, where the class of the
    /// context instance's "Authorization" reference decides which products are listed.
    /// </summary>
    [AlfaClass("PresentationObjectHandler")]
    public class VP_CaptureVendorProducts : VP_UserVendorProducts
    {
        #region Constructor and destructor

        public VP_CaptureVendorProducts() : base()
        {
        }

        #endregion

        #region PresentationObjectHandler events

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public override void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                // bInitialized is the base class's protected field, so the Technopedia button
                // check runs once per handler object; the flag is set before the call, so a
                // failing check is not retried on later refreshes.
                if (!bInitialized)
                {
                    bInitialized = true;
                    VendorProductManager.CheckTechnopediaButtons(Cntx, anObject);
                }
                // Clearing first means an exception or an early return below leaves the view with
                // no dataset rather than the previous rows.
                anObject.DataSet = null;

                ReadDefinition(anObject);

                // Three branches follow, for a Person reference, a class id of 0 and a UserGroup
                // reference; a reference of any other class leaves ds null, and that null is
                // passed to CreateDataSetInfo and assigned to the view.
                AlfaReference userRef = Cntx.GetRefValue(anObject.ContextReference, "Authorization");
                if (userRef.IsEmpty)
                    return;

                AlfaDataSet ds = null;

                if (userRef.ClassId == Cntx.GetClassId("Person"))
                {
                    // Classic user
                    AlfaSql veProductSql = new AlfaSql("VendorProduct", vx.GetDataSetColumns(), vx.SortProps);
                    // The reference's string form is embedded in single quotes in the filter text,
                    // matching products whose ResponsibleUser contains it.
                    veProductSql.Where = "ResponsibleUser Contains '" + userRef + "'";
                    veProductSql.Mandates = Cntx.UserMandateMask;
                    ds = Cntx.GetDataSet(veProductSql);
                }
                // Because userRef is reassigned in this branch, the UserGroup test further down
                // checks the current user's reference rather than the original one.
                if (userRef.ClassId == 0)
                {
                    // Current user - read assigned deputies
                    userRef = Cntx.GetCurrentUser().Reference;
                    // First pass of a two-step lookup: read only the Object column of Deputy
                    // records whose Object is of the VendorProduct class and whose Deputy contains
                    // the current user.
                    AlfaSql deputySql = new AlfaSql("Deputy", "Object");
                    deputySql.Where = "(AND Object TypeOf '" + Cntx.GetClassId("VendorProduct") +
                        "' Deputy Contains '" + userRef + "')";
                    ds = Cntx.GetDataSet(deputySql);
                    AlfaRefArray deputies = ds.GetColumnRefArray("Object");
                    // Several Deputy records can point to the same product, so duplicates are
                    // removed; with none left the method returns and the view stays without a
                    // dataset.
                    deputies.RemoveDuplications();
                    if (deputies.Count == 0)
                        return;
                    // Loads exactly the collected product references with the view's columns and
                    // sort order, under the same mandate mask as the other branches.
                    AlfaSelectSql veProductSql = new AlfaSelectSql("VendorProduct", deputies, vx.GetDataSetColumns(), vx.SortProps);
                    veProductSql.Mandates = Cntx.UserMandateMask;
                    ds = Cntx.GetDataSet(veProductSql);
                }
                if (userRef.ClassId == Cntx.GetClassId("UserGroup"))
                {
                    // User group
                    AlfaSql veProductSql = new AlfaSql("VendorProduct", vx.GetDataSetColumns(), vx.SortProps);
                    veProductSql.Where = "ResponsibleUserGroups Contains '" + userRef + "'";
                    veProductSql.Mandates = Cntx.UserMandateMask;
                    ds = Cntx.GetDataSet(veProductSql);
                }

                // Column info comes from the definition loaded by ReadDefinition; stereotype
                // values are translated before the dataset is handed to the view.
                vx.CreateDataSetInfo(ds, null);
                CommonUtil.TranslateStereotype(Cntx, ds);

                anObject.DataSet = ds;
            }
            catch (Exception e)
            {
                // Errors are stored on the presentation object and the event returns normally.
                anObject.ErrorState.Set(e);
            }
        }

        #endregion
    }

    #endregion

    #region Object relation datasets

    /// <summary>
    /// Relation view for components of the base object; it names new instances after the base
    /// object and routes the ShiftTime action to the life-cycle helper.
    /// </summary>
    [AlfaClass("PresentationObjectHandler")]
    public class VP_ComponentsDataSet : ObjectRelationDataSet
    {
        #region Constructor and destructor

        public VP_ComponentsDataSet() : base()
        {
        }

        #endregion

        #region PresentationObjectHandler events

        [AlfaMethod("PresentationObjectHandler", "OnCreateInstance")]
        public override void OnCreateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            // The base call sits outside the try block, so exceptions from it propagate; only the
            // naming step below is caught.
            base.OnCreateInstance(anObject, anInfo);
            try 
            {
                // If the base object cannot be loaded, the new instance keeps whatever name the
                // base creation gave it.
                AlfaInstance instance = Cntx.GetInstance(anObject.BaseReference);
                if (instance == null) 
                    return;
                string name = Cntx.GetStrValue(instance, "Name");
                string edition = Cntx.GetStrValue(instance, "Edition");
                // The edition is appended after a space only when present, e.g. Name "Alpha" and
                // Edition "Pro" give "Alpha Pro", while an empty Edition leaves "Alpha".
                if (!string.IsNullOrEmpty(edition))
                    name += " " + edition;
                anInfo.Instance.PutValue("Name", name);
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e);
            }

        }

        [AlfaMethod("PresentationObjectHandler", "OnDeleteInstance")]
        public override void OnDeleteInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // Only wraps the base deletion so that its exceptions end up in ErrorState.
                base.OnDeleteInstance(anObject, anInfo);
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
        public override void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // ShiftTime prepares a shift for the current selection with the life-cycle helper;
                // any other action name goes to the base handler.
                if (anInfo.Name == "ShiftTime")
                {
                    // Object Life Cycle MANAGER:
                    ObjectLifeCycleManagerHelper.PrepareShiftOperation(Cntx, anObject.GetSelection(), anInfo);
                }
                else
                {
                    base.OnExecuteAction(anObject, anInfo);
                }
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e);
            }
        }
        #endregion
    }

    /// <summary>
    /// Relation view of standard platforms; only action handling is overridden.
    /// </summary>
    [AlfaClass("PresentationObjectHandler")]
    public class VP_StandardPlatformsDataSet : ObjectRelationDataSet
    {
        #region Constructor and destructor

        public VP_StandardPlatformsDataSet() : base()
        {
        }

        #endregion

        #region PresentationObjectHandler events

        [AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
        public override void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
               // Same split as the components view: ShiftTime is handled here and all other
               // actions go to the base.
               if (anInfo.Name == "ShiftTime")
                {
                    // Object Life Cycle MANAGER:
                    ObjectLifeCycleManagerHelper.PrepareShiftOperation(Cntx, anObject.GetSelection(), anInfo);
                }
                else
                {
                    base.OnExecuteAction(anObject, anInfo);
                }
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e);
            }
        }
        #endregion
    }

    /// <summary>
    /// Relation view of sub-products; new sub-products take over the parent's Category.
    /// </summary>
    [AlfaClass("PresentationObjectHandler")]
    public class VP_SubProductsDataSet : ObjectRelationDataSet
    {
        #region Constructor and destructor

        public VP_SubProductsDataSet() : base()
        {
        }

        #endregion

        #region PresentationObjectHandler events

        [AlfaMethod("PresentationObjectHandler", "OnCreateInstance")]
        public override void OnCreateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            base.OnCreateInstance(anObject, anInfo);
            // If the base creation reported an error, the category is not copied.
            if (anObject.ErrorState.IsError)
                return;
            try
            {
                // The parent is the view's base object; when it has no Category, the new instance
                // gets no Category relation.
                AlfaReference categoryRef = Cntx.GetRefValue(anObject.BaseReference, "Category");
                if (!categoryRef.IsEmpty)
                    Cntx.AddRelation(anInfo.Reference, "Category", categoryRef);
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
        public override void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // ShiftTime goes to the life-cycle helper; every other action goes to the base.
                if (anInfo.Name == "ShiftTime")
                {
                    // Object Life Cycle MANAGER:
                    ObjectLifeCycleManagerHelper.PrepareShiftOperation(Cntx, anObject.GetSelection(), anInfo);
                }
                else
                {
                    base.OnExecuteAction(anObject, anInfo);
                }
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e);
            }
        }
        #endregion
    }

    /// <summary>
    /// Lists vendor products without a Category and assigns selected ones to a category through
    /// OnAddInstance.
    /// </summary>
    [AlfaClass("PresentationObjectHandler")]
    public class VP_UnassignedObjects : ObjectRelationDataSet
    {
        #region Constructor and destructor

        public VP_UnassignedObjects() : base()
        {
        }

        #endregion

        #region PresentationObjectHandler events

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public override void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                anObject.DataSet = null;

                ReadDefinition(anObject);

                string columns = vx.GetClassShowProps("VendorProduct");
                string sortProps = vx.GetClassSortProps("VendorProduct");
                // When the class has no configured show columns, a fixed column list is used and
                // the configured sort order is replaced by Name as well.
                if (columns == "")
                {
                    columns = "Name,Version,StartDate,EndDate,Status";
                    sortProps = "Name";
                }
                
                AlfaSql sql = new AlfaSql("VendorProduct", columns, sortProps);
                // Only products with no Category relation are selected.
                sql.Where = "Category IS NULL";
                sql.Mandates = Cntx.UserMandateMask;
                AlfaDataSet ds = Cntx.GetDataSet(sql);
                vx.CreateDataSetInfo(ds, null);

                anObject.DataSet = ds;
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e);
            }
        }

         [AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
        public override void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // Add relation for all selected instances
                AlfaRefArray selection = ((AlfaPresentationDataSet)anObject).DataSet.Selection;
                for (int i = 0; i < selection.Count; i++)
                {
                    Cntx.AddRelation(selection[i], "Category", anInfo.Reference);
                }
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e);
            }
        }
        #endregion
    }

    [AlfaClass("PresentationObjectHandler")]
    public class VP_UserVendorProducts : ObjectRelationDataSet
    {
        /// <summary>
        /// Per-instance flag that limits the Technopedia button check to the first OnGetData call;
        /// subclasses use it too.
        /// </summary>
        protected bool bInitialized = false;

        #region Constructor and destructor

        public VP_UserVendorProducts() : base()
        {
            // Clipboard handling is switched off for this view and for VP_CaptureVendorProducts.
            this.bAllowClipboard = false;
        }

        #endregion

        #region PresentationObjectHandler events

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public override void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                if (!bInitialized)
                {
                    bInitialized = true;
                    VendorProductManager.CheckTechnopediaButtons(Cntx, anObject);
                }
                anObject.DataSet = null;

                ReadDefinition(anObject);

                // The person comes from the rights manager when there is one; otherwise the
                // reference stays empty.
                AlfaReference userRef = AlfaReference.Empty;
                if (Cntx.RightsManager != null)
                    userRef = Cntx.RightsManager.PersonRef;
                // The flag only sets the checked state of the SetPropagation button here; it does
                // not change the query.
                bool myObjectsFlag = Cntx.GetBoolValue(anObject.ContextReference, "MyObjectsFlag");

                AlfaButton btnPropagation = anObject.FindButtonByName("SetPropagation");
                if (btnPropagation != null)
                    btnPropagation.Checked = myObjectsFlag;

                AlfaDataSet ds = null;

                // When the view is opened on a user group, products are matched on
                // ResponsibleUserGroups with the ContainsOR operator against the base object.
                if (Cntx.GetClassName(anObject.BaseReference) == "UserGroup")
                {
                    AlfaSql veProductSql = new AlfaSql("VendorProduct", vx.GetDataSetColumns(), vx.SortProps);
                    veProductSql.Where = "ResponsibleUserGroups ContainsOR '" + anObject.BaseReference + "'";
                    veProductSql.Mandates = Cntx.UserMandateMask;
                    ds = Cntx.GetDataSet(veProductSql);
                }
                else
                {
                    AlfaSql veProductSql = new AlfaSql("VendorProduct", vx.GetDataSetColumns(), vx.SortProps);
                    // With no person reference no filter is set, so the query returns every
                    // VendorProduct allowed by the mandate mask.
                    if (!userRef.IsEmpty)
                    {
                        veProductSql.Where = "ResponsibleUser Contains '" + userRef + "'";
                    }
                    veProductSql.Mandates = Cntx.UserMandateMask;
                    ds = Cntx.GetDataSet(veProductSql);
                }

                vx.CreateDataSetInfo(ds, null);
                CommonUtil.TranslateStereotype(Cntx, ds);

                anObject.DataSet = ds;
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e);
            }
        }
        
        [AlfaMethod("PresentationObjectHandler", "OnCreateInstance")]
        public override void OnCreateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                base.OnCreateInstance(anObject, anInfo);
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnDuplicateInstance")]
        public override void OnDuplicateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo, AlfaReference aSrcRef)
        {
            try
            {
                // Only the named duplication actions are handled; any other name does nothing and
                // the base is not called.
                switch (anInfo.Name)
                {
                    case "CreateNewProductVersion":
                        // Passes the source product and the new copy's reference to the manager,
                        // which builds the new version.
                        VendorProductManager.CreateNewVersion(Cntx, aSrcRef, anInfo.Reference);
                        break;

                    case "CreateFromTechnopedia_HW":
                    case "CreateFromTechnopedia":
                        // For both Technopedia actions only the existence of the source is
                        // checked; a missing source throws a translated message that ends up in
                        // ErrorState.
                        AlfaInstance technoInstance = Cntx.GetInstance(aSrcRef);
                        if (technoInstance == null)
                            throw new AlfaSolutionException(SolTr.Translate("The object cannot be found."));
                        break;
                }
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e);
            }
        }

        /// <summary>
        /// This override has no body, so the base class's delete handling does not run for this
        /// view or its subclass.
        /// </summary>
        [AlfaMethod("PresentationObjectHandler", "OnDeleteInstance")]
        public override void OnDeleteInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
        }

        [AlfaMethod("PresentationObjectHandler", "OnBeforeEdit")]
        public override void OnBeforeEdit(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
        {
            try
            {
                switch (anInfo.Name)
                {
                    // Multi-edit requires a non-empty dataset and stores it in Globals under
                    // "MultiEditDataSet"; a view without a base object gets a temporary CntxDummy
                    // instance as its edit target.
                    case "&MultiEdit":
                        AlfaDataSet dataSet = anObject.DataSet;
                        if (dataSet == null || dataSet.Count == 0)
                        {
                            throw new AlfaSolutionException(SolTr.Translate("There are no objects to edit."));
                        }
                        else
                        {
                            if (anObject.BaseReference.IsEmpty)
                            {
                                AlfaInstance tmpInstance = Cntx.CreateTmpInstance("CntxDummy");
                                anInfo.Instance = tmpInstance;
                            }
                            anObject.Globals["MultiEditDataSet"] = dataSet; 
                        }
                        break;

                    // Unlike &MultiEdit, this action performs no dataset check and stores nothing
                    // in Globals; it only supplies the dummy instance when there is no base
                    // object.
                    case "&MultiEdit2":
                        if (anObject.BaseReference.IsEmpty)
                        {
                            AlfaInstance tmpInstance = Cntx.CreateTmpInstance("CntxDummy");
                            anInfo.Instance = tmpInstance;
                        }
                        break;
                   

                    // Plain edits skip the base pre-edit handling; any unlisted action name falls
                    // through to the base.
                    case "&Edit":
                    case "&EditSimple":
                        break;
                    default:
                        base.OnBeforeEdit(anObject, anInfo);
                        break;
                }

            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
        public override void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                switch (anInfo.Name)
                {
                    case "ShiftTime":
                        // Object Life Cycle MANAGER:
                        ObjectLifeCycleManagerHelper.PrepareShiftOperation(Cntx, anObject.GetSelection(), anInfo);
                        break;

                    case "SetPropagation":
                        // Toggles MyObjectsFlag on the context instance (false becomes true and
                        // back) and refreshes the context, so the next OnGetData shows the new
                        // state on the SetPropagation button.
                        bool myObjectsFlag = Cntx.GetBoolValue(anObject.ContextReference, "MyObjectsFlag");
                        Cntx.PutValue(anObject.ContextReference, "MyObjectsFlag", !myObjectsFlag);
                        anObject.View.UpdateContextInstance();
                        break;

                    default:
                        base.OnExecuteAction(anObject, anInfo);
                        break;
                }
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e);
            }
        }
        #endregion
    }
    #endregion

    #region Value Stream datasets

    /// <summary>
    /// Shows the conditions of a value stream step as a tree with an Entry node and an Exit node.
    /// </summary>
    [AlfaClass("PresentationObjectHandler")]
    public class VSTS_Conditions : ObjectRelationDataSet
    {
        #region Constructor and destructor

        public VSTS_Conditions() : base()
        {
        }
        #endregion

        #region PresentationObjectHandler events

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public override void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                ReadDefinition(anObject);
                anObject.DataSet = null;

                string columns = "Stereotype,Name";
                string sortProps = "Stereotype,Name";

                AlfaDataSet ds = null;

                // Create filter
                AlfaSql sql = new AlfaSql("ValueStreamCondition", columns, sortProps);
                // Selects the conditions whose Step is the view's base object.
                sql.Where = "Step = " + anObject.BaseReference.ToSqlString();
                ds = Cntx.GetDataSet(sql);

                // Create tree structure
                AlfaClass conditionsClass = Cntx.FindClassByName("ValueStreamCondition");
                // The plural captions of the Entry and Exit stereotypes become the names of the
                // two group rows.
                AlfaStereotype entriesStereo = conditionsClass.Stereotypes.Find("Entry");
                AlfaStereotype exitsStereo = conditionsClass.Stereotypes.Find("Exit");
                // Inserting the group rows at indices 0 and 1 shifts the query rows so that they
                // start at index 2, which is where the loop begins.
                AlfaDataSetRow entries = ds.InsertRow(0);
                ds.SetValue(entries, "Name", Tr.TranslateMM(entriesStereo.CaptionPlural));
                AlfaDataSetRow exits = ds.InsertRow(1);
                ds.SetValue(exits, "Name", Tr.TranslateMM(exitsStereo.CaptionPlural));
                for (int i = 2; i < ds.Count; i++)
                {
                    // Rows whose stereotype name equals Entry go under the Entry group; every
                    // other row, whatever its stereotype, goes under the Exit group.
                    if (ds.GetString(i, "Stereotype", false) == entriesStereo.Name)
                        entries.AddRow(ds[i]);
                    else
                        exits.AddRow(ds[i]);
                }
                // Removes the moved rows from the top level, e.g. with five conditions Count is 7,
                // the loop visits indices 2 to 6, and RemoveRange(2, 5) leaves just the two group
                // rows.
                ds.Rows.RemoveRange(2, ds.Count - 2);

                // A fresh info object replaces any column info; the tree depth is one more than
                // the enumerated levels, and a single Name column is shown before all rows are
                // expanded.
                ds.Info = new AlfaDataSetInfo();
                ds.IsTree = true;
                ds.Info.TreeLevel = ds.EnumerateLevels() + 1;
                ds.Info.CreateColInfo(Tr.TranslateMM("Name"), ds.GetColIndex("Name"), 10);
                ds.ExpandAllRows();
                anObject.DataSet = ds;
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnCreateInstance")]
        public override void OnCreateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // A new condition is linked to the step the view is opened on; the base creation
                // handler is not called.
                Cntx.AddRelation(anInfo.Reference, "Step", anObject.BaseReference);
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e);
            }
        }

        /// <summary>
        /// Empty override: adding existing conditions does nothing and the base is not called.
        /// </summary>
        [AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
        public override void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
        }

        /// <summary>
        /// Empty override: delete events do nothing here and the base is not called.
        /// </summary>
        [AlfaMethod("PresentationObjectHandler", "OnDeleteInstance")]
        public override void OnDeleteInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
        }
        #endregion
    }

    #endregion
}
