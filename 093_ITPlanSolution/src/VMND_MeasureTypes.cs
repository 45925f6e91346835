/*
 * Builds a tree of measure categories and measure types for display, and handles the actions that
 * link, create and re-parent them. OnGetData loads all categories and measure types sorted by Name
 * and creates one bold row per category. It then links those rows under their parent category
 * rows, or at the top when the parent is not found. Measure types hang under their category's row,
 * or sit at the top level without one. The other handlers change the Category and Parent relations
 * and prefill new instances from the current selection. The next OnGetData call reflects those
 * changes.
 */
using System;
using System.Collections;
using QuanoLix;
using AlfaCore;
using PrideRen;
using MibeNor;

namespace ITPlanSolution;

[AlfaClass("PresentationObjectHandler")]
public class VMND_MeasureTypes : AlfaExecutable {
    public VMND_MeasureTypes() : base() {
    }

    [AlfaMethod("PresentationObjectHandler", "OnGetData")]
    public void OnGetData(AlfaPresentationDataSet anObject) {
        try {
            //set the default DataSet...
            anObject.DataSet = null;
            
            AlfaSql sql = new AlfaSql("VMMeasureCategory","Parent,Name,Description", "Name"); 
            AlfaDataSet categories = Cntx.GetDataSet(sql);
            // Inserts an empty Unit column before Description; the later loops read only Name,
            // Description and Parent from this set.
            categories.InsertColumn(categories.GetColIndex("Description"), 
                "Unit", AlfaValueType.String, false);
            sql = new AlfaSql("VMMeasureType","Category,Name,Unit,Description", "Name");
            AlfaDataSet measureTypes = Cntx.GetDataSet(sql);
            // newDs only creates and styles the category rows; the row objects are attached into
            // the tree set ds later, and newDs itself is never assigned to the presentation.
            AlfaDataSet newDs = Cntx.CreateDataSet();
            newDs.AddColumn("Name", AlfaValueType.String, false);
            newDs.AddColumn("Type", AlfaValueType.String, false);
            newDs.AddColumn("Unit", AlfaValueType.String, false);
            newDs.AddColumn("Description", AlfaValueType.String, false);
            AlfaDataSetRowInfo boldInfo = DSStyle.GetBoldInfo(newDs);
            
            // Maps each category reference to its row. Hashtable returns null for a missing key,
            // and the later lookups rely on that to spot a parent or category that is not among
            // the loaded categories.
            Hashtable categoryRowBinding = new Hashtable();
            for (int i = 0; i < categories.Count; i++){
                AlfaReference catRef = categories[i].Reference;
                AlfaDataSetRow row = newDs.AddEmptyRow();
                row.RowInfo = boldInfo;
                row.Reference = catRef;
                // Values go to index Count - 1, the row just added; Unit is left empty for
                // category rows.
                newDs.PutValue(newDs.Count - 1, "Name", categories.GetString(i, "Name"));
                newDs.PutValue(newDs.Count - 1, "Type", SolTr.Translate("Category"));
                newDs.PutValue(newDs.Count - 1, "Description", categories.GetString(i, "Description"));
                categoryRowBinding[catRef] = row;
            }

            AlfaDataSet ds = Cntx.CreateDataSet();
            ds.IsTree = true;
            ds.TreeInfoType = DSTreeInfoType.RowId;
            ds.AddColumn("Name", AlfaValueType.String, false);
            ds.AddColumn("Type", AlfaValueType.String, false);
            ds.AddColumn("Unit", AlfaValueType.String, false);
            ds.AddColumn("Description", AlfaValueType.String, false);
            // Every category row already exists, so the Name order of this pass does not matter:
            // with A (no parent) and B (parent A), B is added under A's row whether or not A has
            // been placed yet.
            for (int i = 0; i < categories.Count; i++){
                AlfaReference catRef = categories[i].Reference;
                AlfaDataSetRow row = (AlfaDataSetRow)categoryRowBinding[catRef];
                if (row == null){
                    continue;
                }
                AlfaReference parentRef = categories.GetReference(i, "Parent");
                // An empty Parent, or one that is not a loaded category, gives a null row here,
                // and the category becomes a root.
                AlfaDataSetRow parentRow = (AlfaDataSetRow)categoryRowBinding[parentRef];
                if (parentRow is null){
                    ds.Rows.Add(row);   // as a root
                    continue;
                }
                parentRow.AddRow(row);
            }
            // A measure type with an empty Category, or with a category that has no row, becomes a
            // top-level row; any other becomes a sub-row of its category's row.
            for (int i = 0; i < measureTypes.Count; i++){
                AlfaReference mesRef = measureTypes[i].Reference;
                AlfaReference ocatRef = measureTypes.GetReference(i, "Category");
                AlfaDataSetRow row = (AlfaDataSetRow)categoryRowBinding[ocatRef];
                if (ocatRef.IsEmpty || row is null){
                    ds.AddEmptyRow().Reference = mesRef;
                    ds.PutValue(ds.Count - 1, "Name", measureTypes.GetString(i, "Name"));
                    ds.PutValue(ds.Count - 1, "Type", SolTr.Translate("Measure"));
                    ds.PutValue(ds.Count - 1, "Unit", measureTypes.GetString(i, "Unit"));
                    ds.PutValue(ds.Count - 1, "Description", measureTypes.GetString(i, "Description"));
                    continue;
                }
                AlfaDataSetRow subRow = row.CreateSubRow();
                subRow.Reference = mesRef;
                subRow[ds.GetColIndex("Name")].Set(measureTypes.GetString(i, "Name"));
                subRow[ds.GetColIndex("Type")].Set(SolTr.Translate("Measure"));
                subRow[ds.GetColIndex("Unit")].Set(measureTypes.GetString(i, "Unit"));
                subRow[ds.GetColIndex("Description")].Set(measureTypes.GetString(i, "Description"));
            }
            ds.Info = new AlfaDataSetInfo();
            // The tree level is one more than the depth TreeDepth reports, for example 3 when it
            // reports 2.
            ds.Info.TreeLevel = ds.TreeDepth() + 1;    
            ds.Info.CreateColInfo(SolTr.Translate("Measure Type"), ds.GetColIndex("Name"), 30);
            ds.Info.CreateColInfo(SolTr.Translate("Type"), ds.GetColIndex("Type"), 10);
            ds.Info.CreateColInfo(SolTr.Translate("Unit"), ds.GetColIndex("Unit"), 10);
            ds.Info.CreateColInfo(SolTr.Translate("Description"), ds.GetColIndex("Description"), 70);
            ds.SetTreeColumns("Name");
            ds.ExpandAllRows();
            anObject.DataSet = ds;
            
        }
        catch ( Exception e ) {
            // Reported as a warning; DataSet stays null from the first step.
            anObject.ErrorState.Set(e, AppError.Warning);
        }
    }
    

    /// <summary>
    /// For AddTypeToCategory, each selected object's Category relation is set to anInfo.Reference,
    /// the target category.
    /// </summary>
    [AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
    public void OnAddInstance( AlfaPresentationObject anObject, AlfaActionInfo anInfo ) {
        try {
            switch (anInfo.Name) {
                case "AddTypeToCategory": {
                    AlfaRefArray sel = anObject.GetSelection();
                    int i;
                    for (i = 0; i < sel.Count; i++){
                        Cntx.AddRelation(sel[i], "Category", anInfo.Reference);
                    }
                    break;
                }
                case "AddCategoryToCategory": {
                    AlfaRefArray sel = anObject.GetSelection();
                    // A selected category found among the objects collected from the target across
                    // Parent relations would close a loop if it became the target's child.
                    AlfaRefArray topLevelObjects = Cntx.GetAllObjectsRecursive(anInfo.Reference,
                        "Parent");
                    for (int i = 0; i < sel.Count; i++){
                        if (topLevelObjects.Contains(sel[i])){
                            throw new AlfaSolutionException(SolTr.Translate(
                                "Attempt to create a loop in the hierarchy."));
                        }
                        // When a later selected item is rejected, the items before it already have
                        // their Parent relation set when the exception ends the loop.
                        Cntx.AddRelation(sel[i], "Parent", anInfo.Reference);
                    }
                    break;
                }
            }
        }
        catch ( Exception e ) {
            anObject.ErrorState.SetError(e.Message);
        }

    }

    /// <summary>
    /// Prefills the new instance from the selection; CreateCategory leaves it untouched.
    /// </summary>
    [AlfaMethod("PresentationObjectHandler", "OnCreateInstance")]
    public void OnCreateInstance( AlfaPresentationObject anObject, AlfaActionInfo anInfo ) {
        try {
            switch(anInfo.Name) {
                case "CreateSubCategory": {
                    AlfaRefArray sel = anObject.GetSelection();
                    // A sub-category gets a Parent only when exactly one item is selected; with
                    // none or several selected it is created without one.
                    if (sel.Count != 1) {
                        break;
                    }
                    anInfo.Instance.PutValue("Parent", sel[0]);
                    break;
                }
                case "CreateMeasureType": {
                    AlfaRefArray sel = anObject.GetSelection();
                    // Only the first selected item is checked, and it is used only if it is a
                    // VMMeasureCategory; otherwise the new measure type starts without a Category.
                    if (sel.Count > 0 && sel[0].ClassId == Cntx.GetClassId("VMMeasureCategory")) {
                        anInfo.Instance.PutValue("Category", sel[0]);
                    }
                    break;
                }
                case "CreateCategory": {
                    break;
                }
            }
        }
        catch ( Exception e ) {
            anObject.ErrorState.SetError(e.Message);
        }

    }
    [AlfaMethod("PresentationObjectHandler", "OnDetachInstance")]
    public void OnDetachInstance(AlfaPresentationDataSet anObject,
        AlfaActionInfo anInfo){
        
    }

    [AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
    public void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo) {
        try{
            // Clearing Parent makes each selected category a root on the next OnGetData.
            if (anInfo.Name == "MakeCategoryAsRoot") {
                AlfaRefArray cats = anObject.GetSelection();
                for (int i = 0; i < cats.Count; i++ ) {
                    AlfaInstance instance = Cntx.GetInstanceForUpdate(cats[i]);
                    // GetInstanceForUpdate may return null; that selection is skipped.
                    instance?.ClearValue("Parent", false);
                }
            }
        }
        catch(Exception e) {    
            anObject.ErrorState.SetError(e.Message);    
        }
    }
}
