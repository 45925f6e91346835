/*
 * Presentation handlers that the framework calls by event name (the method attributes) to fill and
 * act on four list views: products of a vendor, vendors of the current user or of a user group,
 * diagrams attached to an object, and the architecture elements linked to a measure type. Most
 * handlers catch exceptions and record them in the presentation object's error state instead of
 * throwing. State is kept per handler instance: the products handler does its setup on the first
 * data request only. The architecture handler creates its manager in OnInitObject, and OnGetData
 * and OnGetSelector use it afterwards, so that call order is required; OnGetData also restarts its
 * row counter on each load.
 */
using QuanoLix;
using QuanoLix.Cryptography;
using AlfaCore;
using ObdaLix;
using PrideRen;
using MibeNor;
using System;
using System.Collections;
using System.Collections.Generic;

namespace ITPlanSolution
{
    // Class: VDR_ProductsDataSet
    [AlfaClass("PresentationObjectHandler")]
    public class VDR_ProductsDataSet : ObjectRelationDataSet
    {
        /// <summary>
        /// Makes the setup block in OnGetData run only on the first call for this handler instance;
        /// later calls go straight to the base.
        /// </summary>
        private bool bInitialized;
        /// <summary>
        /// TP_ID of the base object, read once; an empty value hides both create buttons in
        /// EnableButtons.
        /// </summary>
        private string tp_id = "";

        public VDR_ProductsDataSet() : base()
        {
        }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public override void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                if (!this.bInitialized)
                {
                    this.bInitialized = true;
                    // When TP_ID is empty, the TechnopediaManufacturer global is not written, so
                    // any earlier value there stays.
                    this.tp_id = this.Cntx.GetStrValue(anObject.BaseReference, "TP_ID");
                    if (this.tp_id != "")
                    {
                        anObject.Globals["TechnopediaManufacturer"] = this.tp_id;
                    }
                    // Button visibility depends on tp_id, so this must run after it is assigned.
                    this.EnableButtons(anObject);
                }
                // The base data load runs on every call, including the first one.
                base.OnGetData(anObject);
            }
            catch (Exception exc)
            {
                anObject.ErrorState.Set(exc);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
        public override void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // ShiftTime is prepared by the helper using the current selection; every other
                // action name goes to the base handler.
                if (anInfo.Name == "ShiftTime")
                {
                    ObjectLifeCycleManagerHelper.PrepareShiftOperation(this.Cntx, anObject.GetSelection(), anInfo);
                }
                else
                {
                    base.OnExecuteAction(anObject, anInfo);
                }
            }
            catch (Exception exc)
            {
                anObject.ErrorState.Set(exc);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
        public override void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            // When EnableAction is true, the call goes to the base outside the try block, so an
            // exception there reaches the caller instead of the error state.
            if (anInfo.EnableAction)
            {
                base.OnAddInstance(anObject, anInfo);
            }
            else
            {
                try
                {
                    // MergeVendorProduct needs exactly one selected row; with zero or two selected
                    // it returns without changing anything, and the base handler is not called for
                    // this action.
                    if (anInfo.Name == "MergeVendorProduct")
                    {
                        AlfaRefArray selection = anObject.GetSelection();
                        if (selection.Count != 1)
                        {
                            return;
                        }
                        // The incoming reference is kept in the MergeWithObject global, then
                        // replaced by the selected row's reference.
                        anObject.Globals["MergeWithObject"] = anInfo.Reference;
                        anInfo.Reference = selection[0];
                    }
                    else
                    {
                        base.OnAddInstance(anObject, anInfo);
                    }
                }
                catch (Exception exc)
                {
                    anObject.ErrorState.Set(exc);
                }
            }
        }

        /// <summary>
        /// Each button is looked up by name and skipped if absent; a button is hidden when tp_id is
        /// empty or the manager reports it inactive. Visible is never set to true here, so
        /// otherwise the configured visibility stays.
        /// </summary>
        private void EnableButtons(AlfaPresentationObject anObj)
        {
            AlfaButton but = null;
            but = anObj.FindButtonByName("CreateFromTechnopedia");
            if (but != null)
            {
                if (string.IsNullOrEmpty(this.tp_id))
                {
                    but.Visible = false;
                }
                else
                {
                    TechnopediaManager tpm = new TechnopediaManager(this.Cntx);
                    if (!tpm.IsActive)
                    {
                        but.Visible = false;
                    }
                }
            }
            but = anObj.FindButtonByName("CreateFromTechnopedia_HW");
            if (but != null)
            {
                if (string.IsNullOrEmpty(this.tp_id))
                {
                    but.Visible = false;
                }
                else
                {
                    TechnopediaManager tpm = new TechnopediaManager(this.Cntx);
                    if (!tpm.IsActive)
                    {
                        but.Visible = false;
                    }
                }
            }
        }
    }

    // Class: VDR_UserVendors
    [AlfaClass("PresentationObjectHandler")]
    public class VDR_UserVendors : TP_ObjectRelationDataSet
    {
        /// <summary>
        /// Turns off clipboard support through the inherited flag.
        /// </summary>
        public VDR_UserVendors() : base()
        {
            this.bAllowClipboard = false;
        }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public override void OnGetData(AlfaPresentationDataSet anObject)
        {
            AlfaDataSet ds = null;
            try
            {
                // The definition must be read before this.vx supplies the columns and sort order
                // used by the queries below; DataSet is cleared so a failure leaves it null.
                this.Initialize(anObject);
                anObject.DataSet = null;
                this.ReadDefinition(anObject);
                // Stays empty when there is no rights manager; the user query then gets no Where
                // filter and returns all vendors allowed by the mandate mask.
                AlfaReference personRef = AlfaReference.Empty;
                if (this.Cntx.RightsManager != null)
                {
                    personRef = this.Cntx.RightsManager.PersonRef;
                }
                // The flag only sets the Checked state of the SetPropagation button here;
                // OnExecuteAction toggles it.
                bool myObjFlag = this.Cntx.GetBoolValue(anObject.ContextReference, "MyObjectsFlag");
                AlfaButton btnMyObjects = anObject.FindButtonByName("SetPropagation");
                if (btnMyObjects != null)
                {
                    btnMyObjects.Checked = myObjFlag;
                }
                // A UserGroup base object lists vendors whose ResponsibleUserGroups contain that
                // group; any other base object lists vendors whose ResponsibleUser contains the
                // current person.
                if (this.Cntx.GetClassName(anObject.BaseReference) == "UserGroup")
                {
                    AlfaSql queryUg = new AlfaSql("Vendor", this.vx.GetDataSetColumns(), this.vx.SortProps);
                    queryUg.Where = "ResponsibleUserGroups ContainsOR '" + anObject.BaseReference + "'";
                    queryUg.Mandates = this.Cntx.UserMandateMask;
                    ds = this.Cntx.GetDataSet(queryUg);
                }
                else
                {
                    AlfaSql query = new AlfaSql("Vendor", this.vx.GetDataSetColumns(), this.vx.SortProps);
                    if (!personRef.IsEmpty)
                    {
                        query.Where = "ResponsibleUser Contains '" + personRef + "'";
                    }
                    query.Mandates = this.Cntx.UserMandateMask;
                    ds = this.Cntx.GetDataSet(query);
                }
                // Display info is built from the definition and stereotypes translated before the
                // data set is handed to the view.
                this.vx.CreateDataSetInfo(ds, null);
                CommonUtil.TranslateStereotype(this.Cntx, ds);
                anObject.DataSet = ds;
            }
            catch (Exception exc)
            {
                anObject.ErrorState.Set(exc);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnCreateInstance")]
        public override void OnCreateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                base.OnCreateInstance(anObject, anInfo);
            }
            catch (Exception exc)
            {
                anObject.ErrorState.Set(exc);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnDuplicateInstance")]
        public override void OnDuplicateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo, AlfaReference aSrcRef)
        {
            try
            {
                string actionName = anInfo.Name;
            }
            catch (Exception exc)
            {
                anObject.ErrorState.Set(exc);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnDeleteInstance")]
        public override void OnDeleteInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
        }

        [AlfaMethod("PresentationObjectHandler", "OnBeforeEdit")]
        public override void OnBeforeEdit(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
        {
            try
            {
                string text = anInfo.Name;
                // &MultiEdit and &MultiEdit2 prepare a temporary context instance, &Edit and
                // &EditSimple pass through untouched, and any other name goes to the base handler.
                switch (text)
                {
                    case "&MultiEdit":
                        {
                            AlfaDataSet editDs = anObject.DataSet;
                            // With no rows the translated error is thrown and caught below, ending
                            // up in the error state.
                            if (editDs == null || editDs.Count == 0)
                            {
                                throw new AlfaSolutionException(SolTr.Translate("There are no objects to edit."));
                            }
                            // Without a base object a temporary CntxDummy instance is supplied as
                            // the edit instance.
                            if (anObject.BaseReference.IsEmpty)
                            {
                                AlfaInstance dummyInstance = this.Cntx.CreateTmpInstance("CntxDummy");
                                anInfo.Instance = dummyInstance;
                            }
                            // The rows being edited are handed on through the MultiEditDataSet
                            // global.
                            anObject.Globals["MultiEditDataSet"] = editDs;
                            break;
                        }
                    // Same dummy-instance step as &MultiEdit, but without the empty check or the
                    // global.
                    case "&MultiEdit2":
                        {
                            if (!anObject.BaseReference.IsEmpty)
                            {
                                break;
                            }
                            AlfaInstance dummyInstance2 = this.Cntx.CreateTmpInstance("CntxDummy");
                            anInfo.Instance = dummyInstance2;
                            break;
                        }
                    case "&Edit":
                        break;
                    case "&EditSimple":
                        break;
                    default:
                        base.OnBeforeEdit(anObject, anInfo);
                        break;
                }
            }
            catch (Exception exc)
            {
                anObject.ErrorState.Set(exc);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
        public override void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // SetPropagation flips MyObjectsFlag in the context instance and refreshes it, so
                // the next OnGetData shows the new Checked state.
                if (anInfo.Name == "SetPropagation")
                {
                    bool myObjFlag = this.Cntx.GetBoolValue(anObject.ContextReference, "MyObjectsFlag");
                    this.Cntx.PutValue(anObject.ContextReference, "MyObjectsFlag", !myObjFlag);
                    anObject.View.UpdateContextInstance();
                }
                else
                {
                    base.OnExecuteAction(anObject, anInfo);
                }
            }
            catch (Exception exc)
            {
                anObject.ErrorState.Set(exc);
            }
        }
    }

    // Class: VISIOD_DiagramsDataSet
    // Predecessor: AlfaExecutable
    [AlfaClass("PresentationObjectHandler")]
    public class VISIOD_DiagramsDataSet : AlfaExecutable
    {
        public VISIOD_DiagramsDataSet() : base()
        {
        }

        /// <summary>
        /// Builds a two-level tree: one category row per diagram definition and one child row per
        /// diagram. Grouping compares each DEFNAME only with the previous one, so it relies on the
        /// query sorting by DEFNAME then NAME; rows (A,x),(A,y),(B,z) give category A with x and y,
        /// then B with z.
        /// </summary>
        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public void OnGetData(AlfaPresentationDataSet anObject)
        {
            string diagramName;
            AlfaDataSetRow diagramRow = null;
            // Holds the definition name of the current category row.
            string diagramName1 = "";
            try
            {
                VisioDiagramSupportDef supportDef = VisioDiagramSupportDef.GetDef(this.Cntx);
                anObject.DataSet = null;
                AlfaSql query = new AlfaSql("ALFA_VISIODIAGRAM", "NAME,DEFNAME", "DEFNAME,NAME");
                // Only diagrams whose MASTEROBJECT contains the base object are read.
                string str = string.Concat("MASTEROBJECT Contains ", anObject.BaseReference.ToSqlString());
                query.Where = str;
                AlfaDataSet ds = this.Cntx.GetDataSet(query);
                AlfaDataSet treeDs = this.Cntx.CreateDataSet("", "");
                treeDs.IsTree = true;
                treeDs.AddColumn("Name", AlfaValueType.String, true);
                AlfaDataSetRowInfo definitionRowInfo = DSStyle.GetCategoryInfo(treeDs);
                for (int i = 0; i < ds.Count; i++)
                {
                    diagramName = ds.GetString(i, "DEFNAME");
                    string str1 = diagramName;
                    if (str1 != diagramName1)
                    {
                        diagramName1 = diagramName;
                        diagramRow = treeDs.AddEmptyRow();
                        diagramRow.RowInfo = definitionRowInfo;
                        string label = diagramName1;
                        // The label is the translated caption of the diagram definition when one
                        // is found, otherwise the raw DEFNAME.
                        AlfaDiagramDescription visioDef = supportDef.GetDiagramDef(diagramName1);
                        if (visioDef != null)
                        {
                            label = Tr.TranslateMM(visioDef.Caption);
                        }
                        treeDs.SetValue(diagramRow, "Name", label);
                    }
                    diagramName = ds.GetString(i, "NAME");
                    AlfaDataSetRow subRow = diagramRow.CreateSubRow();
                    // The child row carries the diagram's reference, so selecting it points at the
                    // diagram instance.
                    subRow.Reference = ds[i].Reference;
                    treeDs.SetValue(subRow, "Name", diagramName);
                }
                treeDs.ExpandAllRows();
                treeDs.Info = new AlfaDataSetInfo();
                // Two tree levels shown in a single "Type/Name" column of width 60.
                treeDs.Info.TreeLevel = 2;
                treeDs.Info.CreateColInfo(SolTr.Translate("Type/Name"), 0, 60);
                anObject.DataSet = treeDs;
            }
            catch (Exception exc)
            {
                anObject.ErrorState.Set(exc);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnCreateInstance")]
        public void OnCreateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // The new diagram is linked to the base object both as a relation and, when it can
                // be loaded, as its MASTEROBJECT value, which is what OnGetData's query matches.
                this.Cntx.AddRelation(anInfo.Reference, "MASTEROBJECT", anObject.BaseReference);
                AlfaInstance newDiagram = this.Cntx.GetInstance(anInfo.Reference);
                if (newDiagram != null)
                {
                    newDiagram.PutValue("MASTEROBJECT", anObject.BaseReference);
                }
            }
            catch (Exception exc)
            {
                anObject.ErrorState.Set(exc);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnDuplicateInstance")]
        public void OnDuplicateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo, AlfaReference aSrcRef)
        {
            try
            {
                string text = anInfo.Name;
            }
            catch (Exception exc)
            {
                anObject.ErrorState.Set(exc);
            }
        }
    }

    // Class: VMMSRTYP_ArchitectureElements
    [AlfaClass("PresentationObjectHandler")]
    public class VMMSRTYP_ArchitectureElements : ObjectRelationDataSet
    {
        /// <summary>
        /// Created once in OnInitObject and used by OnGetData and OnGetSelector.
        /// </summary>
        private AffectedArchManager aam;
        /// <summary>
        /// Counter for category row references; reset to 1 on every OnGetData, so the first
        /// category row gets id 1, the next 2, and so on.
        /// </summary>
        private int dummyId = 1;

        public VMMSRTYP_ArchitectureElements() : base()
        {
            this.bAllowClipboard = false;
        }

        [AlfaMethod("PresentationObjectHandler", "OnInitObject")]
        public override void OnInitObject(AlfaPresentationObject anObject)
        {
            base.OnInitObject(anObject);
            // Set up only once per handler instance; the architecture classes allowed for the base
            // object's class decide which add buttons are shown.
            if (this.aam == null)
            {
                this.aam = new AffectedArchManager(this.Cntx);
                this.aam.Init();
                AlfaStrArray types = this.aam.GetArchitectureClasses(this.Cntx.GetClassName(anObject.BaseReference));
                this.aam.UpdateButtons(anObject, types);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public override void OnGetData(AlfaPresentationDataSet anObject)
        {
            int i;
            AlfaDataSetRow lastRow;
            AlfaClass measureClass;
            AlfaDataSetRow row;
            try
            {
                this.dummyId = 1;
                anObject.DataSet = null;
                AlfaReference measureTypeRef = anObject.BaseReference;
                AlfaSql query = null;
                AlfaDataSet architectureQuery = null;
                this.ReadDefinition(anObject);
                // Without a VMMeasureTypeArch entry in the definition, the method returns with
                // DataSet left null.
                AlfaClassEntry e = this.vx.Entries.Find("VMMeasureTypeArch");
                if (e == null)
                {
                    return;
                }
                // Link rows are read with the entry's ShowProps plus Object and Comments, filtered
                // by this measure type.
                AlfaStrArray ssp = new AlfaStrArray(e.ShowProps, ',');
                ssp.Adjoin("Object");
                ssp.Adjoin("Comments");
                query = new AlfaSql("VMMeasureTypeArch", ssp.ToCommaString());
                query.Where = "MeasureType CONTAINS " + measureTypeRef.ToSqlString();
                AlfaDataSet ds = this.Cntx.GetDataSet(query);
                // objConnections maps an Object reference to the row indices of its link rows;
                // uniqueRefGroup holds each linked object once.
                Hashtable objConnections = ds.CreateHashTableForColumn("Object");
                AlfaRefArray uniqueRefGroup = ds.GetColumnRefArray("Object");
                uniqueRefGroup.RemoveDuplications();
                architectureQuery = this.aam.CreateEmptyObjectDataSet();
                (AlfaStrArray, Dictionary<string, AlfaIntArray>) obinfo = this.aam.FillObjectDataSet(architectureQuery, uniqueRefGroup);
                AlfaStrArray orderedObjectNames = obinfo.Item1;
                Dictionary<string, AlfaIntArray> objName2Index = obinfo.Item2;
                AlfaDataSet treeDs = this.Cntx.CreateDataSet();
                treeDs.IsTree = true;
                treeDs.TreeInfoType = DSTreeInfoType.RowId;
                treeDs.AddColumn("Name", AlfaValueType.String);
                treeDs.AddColumn("ID", AlfaValueType.String);
                // Holds the link record reference for each element row; detach, edit and navigate
                // read it back from here.
                treeDs.AddColumn("VMMeasureTypeArch", AlfaValueType.Reference);
                treeDs.Info = new AlfaDataSetInfo();
                treeDs.Info.FixedColCount = this.vx.NumberOfFixedColumns;
                treeDs.Info.TreeLevel = 2;
                AlfaDataSetColInfo nameCol1 = treeDs.Info.CreateColInfo(SolTr.Translate("Name"), treeDs.GetColIndex("Name"), 50);
                if (anObject.View.RescanMode == PORescanMode.Normal)
                {
                    nameCol1.SubType = AlfaDataSetColSubType.Text;
                }
                treeDs.Info.CreateColInfo(SolTr.Translate("ID"), treeDs.GetColIndex("ID"), 10);
                AlfaDataSetRowInfo categoryInfo = DSStyle.GetCategoryInfo(treeDs);
                // Object is dropped so the remaining ShowProps become extra columns, labelled with
                // the class caption and property caption; names that are not properties of the
                // class get no column.
                ssp.Remove("Object");
                AlfaClass archClass = this.Cntx.ModelSource.FindClassByName("VMMeasureTypeArch");
                for (i = 0; i < ssp.Count; i++)
                {
                    AlfaProperty p = archClass.GetProperty(ssp[i]);
                    if (p != null)
                    {
                        treeDs.AddColumn(ssp[i], p.Type);
                        treeDs.Info.CreateColInfo(Tr.TranslateMM(archClass.Caption) + " " + this.Cntx.GetPropertyCaption(archClass, p, true), treeDs.GetColIndex(ssp[i]), 20);
                    }
                }
                AlfaRefArray objRefs = new AlfaRefArray();
                i = 0;
                for (int objCount = orderedObjectNames.Count; i < objCount; i++)
                {
                    string objDisplayname = orderedObjectNames[i];
                    // The category row is added before the checks below, so a name with no indices
                    // or an unknown class leaves a category row with no Name value.
                    lastRow = treeDs.AddEmptyRow(this.GetDummyRef());
                    lastRow.RowInfo = categoryInfo;
                    AlfaIntArray elementIndices;
                    if (objName2Index.TryGetValue(objDisplayname, out elementIndices) && elementIndices.Count != 0)
                    {
                        // The class of the first element is looked up only to decide whether the
                        // group is filled.
                        measureClass = this.Cntx.ModelSource.FindClassById(architectureQuery[elementIndices[0]].Reference.ClassId);
                        if (!(measureClass == null))
                        {
                            treeDs.PutValue(treeDs.Count - 1, "Name", objDisplayname);
                            for (int j = 0; j < elementIndices.Count; j++)
                            {
                                int dsIndex = elementIndices[j];
                                row = this.aam.CreateSubRowWithBasicValues(treeDs, lastRow, architectureQuery, dsIndex);
                                // Element rows are marked with category PRIM.
                                row.Category = "PRIM";
                                // Only the first link row of an object is used: if an object
                                // appears in link rows 3 and 7, row 3 supplies the link reference
                                // and shown values.
                                AlfaIntArray rowIndexArr = (AlfaIntArray)objConnections[architectureQuery[dsIndex].Reference];
                                if (rowIndexArr != null)
                                {
                                    row[treeDs.GetColIndex("VMMeasureTypeArch")].Set(ds[rowIndexArr[0]].Reference);
                                    for (int l = 0; l < ssp.Count; l++)
                                    {
                                        AlfaValue v = ds.GetValue(rowIndexArr[0], ssp[l]);
                                        row[treeDs.GetColIndex(ssp[l])].Set(v);
                                    }
                                }
                            }
                        }
                    }
                }
                // In object view mode every display column except the first is removed and the
                // tree is collapsed; otherwise all rows are expanded.
                if (anObject.View.ObjectViewMode == ObjectViewMode.ObjectView)
                {
                    // Removing from the last index down keeps the remaining indices valid; column
                    // 0 is kept.
                    for (int k = treeDs.Info.Columns.Count - 1; k > 0; k--)
                    {
                        treeDs.Info.Columns.RemoveAt(k);
                    }
                    treeDs.CollapseAllRows();
                }
                else
                {
                    treeDs.ExpandAllRows();
                }
                // The image column is added only in normal rescan mode, matching the Text subtype
                // set earlier.
                if (anObject.View.RescanMode == PORescanMode.Normal)
                {
                    treeDs.CreateRefImageColumn("Object", "Name");
                }
                anObject.DataSet = treeDs;
                this.EnableButtons(anObject);
            }
            catch (Exception exc)
            {
                anObject.ErrorState.Set(exc);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
        public override void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // The references chosen in the selector become link records for this measure type.
                this.AssignAffectedArchitecture(anObject.BaseReference, anInfo.RefBlock);
            }
            catch (Exception exc)
            {
                anObject.ErrorState.Set(exc);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnDetachInstance")]
        public override void OnDetachInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // The displayed row is found by reference and its link record deleted, not the
                // architecture object; when no row matches, nothing happens.
                AlfaDataSet ds = ((AlfaPresentationDataSet)anObject).DataSet;
                int row = ds.Rows.IndexOf(anInfo.Reference);
                if (row != -1)
                {
                    AlfaReference conRef = ds.GetReference(row, "VMMeasureTypeArch");
                    this.Cntx.DeleteInstance(conRef);
                }
            }
            catch (Exception exc)
            {
                anObject.ErrorState.Set(exc);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnBeforeEdit")]
        public override void OnBeforeEdit(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // EditArch swaps the row reference for the link record, so the link is edited;
                // other action names pass through unchanged.
                if (anInfo.Name == "EditArch")
                {
                    AlfaDataSet ds = anObject.DataSet;
                    int row = ds.Rows.IndexOf(anInfo.Reference);
                    if (row != -1)
                    {
                        AlfaReference conRef = ds.GetReference(row, "VMMeasureTypeArch");
                        anInfo.Reference = conRef;
                    }
                }
            }
            catch (Exception exc)
            {
                anObject.ErrorState.Set(exc);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnBeforeNavigate")]
        public void OnBeforeNavigate(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // NavigateToArch swaps the row reference for the link record in the same way.
                if (anInfo.Name == "NavigateToArch")
                {
                    AlfaDataSet ds = ((AlfaPresentationDataSet)anObject).DataSet;
                    int row = ds.Rows.IndexOf(anInfo.Reference);
                    if (row != -1)
                    {
                        AlfaReference conRef = ds.GetReference(row, "VMMeasureTypeArch");
                        anInfo.Reference = conRef;
                    }
                }
            }
            catch (Exception exc)
            {
                anObject.ErrorState.Set(exc);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
        public override void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                string actionName = anInfo.Name;
                // RemoveAll deletes every link of this measure type in one delete command.
                if (actionName == "RemoveAll")
                {
                    this.RemoveAffectedArchitecture(anObject.BaseReference);
                }
                else
                {
                    base.OnExecuteAction(anObject, anInfo);
                }
            }
            catch (Exception exc)
            {
                anObject.ErrorState.Set(exc);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnGetSelector")]
        public override void OnGetSelector(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // Add buttons created by the manager get their selector info from it; all others
                // use the base selector.
                if (this.aam.IsDynamicAddButton(anInfo.Button))
                {
                    this.aam.UpdateSelectorInfo(anInfo);
                }
                else
                {
                    string text = anInfo.Button.Name;
                    base.OnGetSelector(anObject, anInfo);
                }
            }
            catch (Exception exc)
            {
                anObject.ErrorState.Set(exc);
            }
        }

        /// <summary>
        /// Creates a link only for references not yet linked to the type. Each new one is added to
        /// objref, so duplicates in refs create a single link: existing {A} and refs [A,B,B] give
        /// one new link for B.
        /// </summary>
        private void AssignAffectedArchitecture(AlfaReference aTypeRef, AlfaRefArray refs)
        {
            AlfaSql query = new AlfaSql("VMMeasureTypeArch", "Object");
            query.Where = "MeasureType CONTAINS " + aTypeRef.ToSqlString();
            AlfaDataSet oldds = this.Cntx.GetDataSet(query);
            AlfaRefArray objref = oldds.GetColumnRefArray("Object");
            for (int i = 0; i < refs.Count; i++)
            {
                if (!objref.Contains(refs[i]))
                {
                    AlfaInstance conInst = this.Cntx.CreateInstance("VMMeasureTypeArch");
                    conInst.PutValue("MeasureType", aTypeRef);
                    conInst.PutValue("Object", refs[i]);
                    objref.Add(refs[i]);
                }
            }
        }

        /// <summary>
        /// Deletes all VMMeasureTypeArch rows whose MeasureType contains the type, directly through
        /// the model source rather than instance by instance.
        /// </summary>
        public void RemoveAffectedArchitecture(AlfaReference aTypeRef)
        {
            AlfaDeleteSql query2 = new AlfaDeleteSql("VMMeasureTypeArch");
            query2.Where = "MeasureType CONTAINS " + aTypeRef.ToSqlString();
            this.Cntx.ModelSource.ExecuteCommandSql(query2);
        }

        private void EnableButtons(AlfaPresentationObject anObject)
        {
        }

        /// <summary>
        /// Post-increment returns the current counter, then raises it: after a reset the calls give
        /// ids 1, 2, 3, always with 1 as the first argument.
        /// </summary>
        private AlfaReference GetDummyRef()
        {
            return new AlfaReference(1, this.dummyId++);
        }
    }
}
