/*
 * Lists environment item definitions, ordered by Position then Name. Under an environment
 * definition it shows the top-level items without a Parent; under an item definition it shows that
 * item's direct children. OnGetData stores the owner reference and the row count, which
 * OnCreateInstance and OnDuplicateInstance use to set Owner, Parent and the next Position, so
 * those handlers depend on an earlier fetch. OnMoveItem reorders rows by drag and drop and
 * rewrites every row's Position as its new one-based index.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution;

[AlfaClass("PresentationObjectHandler")]
public class ENVDEF_Items : ObjectRelationDataSet {
    /// <summary>
    /// Row count from the last fetch; a new instance gets Position itemsCount + 1, e.g. 3 listed
    /// items give Position 4.
    /// </summary>
    private int itemsCount;
    /// <summary>
    /// Stays empty until OnGetData sees one of the two supported base classes.
    /// </summary>
    private AlfaReference ownerRef = AlfaReference.Empty;

    public ENVDEF_Items() {
        bAllowClipboard = false;
    }

    //---------------------------------------------------------------------------
    // Retrieves/creates the data
    //---------------------------------------------------------------------------
    [AlfaMethod("PresentationObjectHandler", "OnGetData")]
    public override void OnGetData(AlfaPresentationDataSet anObject) {
        try {
            anObject.DataSet = null;
            ReadDefinition(anObject);

            AlfaDataSet ds = null;

            // Falls back to Name alone when no shown properties are configured for the class.
            var shownProps = vx.GetClassShowProps("EnvironmentItemDef");
            if (shownProps == "") {
                shownProps = "Name";
            }

            var className = Cntx.GetClassName(anObject.BaseReference);
            switch (className) {
                case "EnvironmentDef":
                    // The environment definition is the owner, and only items without a Parent are
                    // listed.
                    ownerRef = anObject.BaseReference;
                    AlfaSql eitSql = new ("EnvironmentItemDef", shownProps, "Position,Name") {
                        Where = "(AND Owner CONTAINS '" + anObject.BaseReference + "' Parent IS NULL)", AutoDSInfo = true,
                    };
                    ds = Cntx.GetDataSet(eitSql);
                    break;
                case "EnvironmentItemDef":
                    // The owner is taken from the item's Owner value; the listed rows are the
                    // items whose Parent is this item.
                    ownerRef = Cntx.GetRefValue(anObject.BaseReference, "Owner");
                    AlfaSql sql = new ("EnvironmentItemDef", shownProps, "Position,Name") {
                        Where = "Parent CONTAINS '" + anObject.BaseReference + "'", AutoDSInfo = true,
                    };
                    ds = Cntx.GetDataSet(sql);
                    break;
            }

            itemsCount = ds.Count;
            ds.Info.FixedColCount = vx.NumberOfFixedColumns;
            // Enables the drag reordering that OnMoveItem handles.
            ds.Info.AllowReorder = true;
            ds.Info.Columns[0].Width = 4;
            anObject.DataSet = ds;
        } catch (Exception ex) {
            anObject.ErrorState.Set(ex);
        }
    }

    //---------------------------------------------------------------------------
    //OnCreateInstance - occurs when a user selects the "Create a new instance" toolbar button.
    //Create a new instance of the custom class EnvironmentItemDef and insert it into the database.
    //NB: Now anchored in "Enterprise Analysis"
    //---------------------------------------------------------------------------
    [AlfaMethod("PresentationObjectHandler", "OnCreateInstance")]
    public override void OnCreateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo) {
        try {
            var className = Cntx.GetClassName(anObject.BaseReference);
            switch (className) {
                case "EnvironmentDef":
                    anInfo.Instance.PutValue("Owner", ownerRef);
                    // Places the new item after the existing rows; the nested case below also sets
                    // Parent to the base item.
                    anInfo.Instance.PutValue("Position", itemsCount + 1);
                    break;
                case "EnvironmentItemDef":
                    anInfo.Instance.PutValue("Owner", ownerRef);
                    anInfo.Instance.PutValue("Parent", anObject.BaseReference);
                    anInfo.Instance.PutValue("Position", itemsCount + 1);
                    break;
            }
        } catch (Exception ex) {
            anObject.ErrorState.Set(ex);
        }
    }

    //---------------------------------------------------------------------------
    // OnDuplicateInstance Occurs when a user selects the "Duplicate a new instance" toolbar button.
    //NB: Now anchored in "Enterprise Analysis"
    //---------------------------------------------------------------------------
    [AlfaMethod("PresentationObjectHandler", "OnDuplicateInstance")]
    public override void OnDuplicateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo, AlfaReference aSrcRef) {
        try {
            var i = Cntx.GetInstance(aSrcRef);
            Cntx.ModelSource.CopyInstance(i, anInfo.Instance, "");
            // Position is overwritten after copying, so the duplicate goes to the end of the list.
            anInfo.Instance.PutValue("Position", itemsCount + 1);
        } catch (Exception ex) {
            anObject.ErrorState.Set(ex);
        }
    }

    [AlfaMethod("PresentationObjectHandler", "OnMoveItem")]
    public void OnMoveItem(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo) {
        try {
            // Needed for OnMoveItem to work !
            var ds = anObject.DataSet;
            // With fewer than two rows there is nothing to reorder.
            if (ds == null || ds.Count < 2) {
                return;
            }

            AlfaActionDropInfo dropInfo = (AlfaActionDropInfo)anInfo.Argument;
            if (dropInfo.Row == anInfo.Row) {
                return;
            }

            // Example: rows [A,B,C,D] with row 0 dropped on row 2 become [B,C,D] after removal and
            // [B,C,A,D] after insertion, giving Positions B=1, C=2, A=3, D=4.
            var iDrop = dropInfo.Row;
            var iDrag = anInfo.Row;
            var r = ds.Rows[iDrag];
            ds.Rows.RemoveAt(iDrag);
            ds.Rows.Insert(iDrop, r);

            int i;
            for (i = 0; i < ds.Count; i++) {
                // Every row's Position is rewritten, not only the moved one, so the stored order
                // matches the new dataset order.
                AlfaObjectUpdateSql updateSql = new ("EnvironmentItemDef", ds[i].Reference);
                updateSql.Update = "Position = " + (i + 1);
                Cntx.ModelSource.ExecuteCommandSqlDirect(updateSql);
            }
        } catch (Exception ex) {
            anObject.ErrorState.Set(ex);
        }
    }
}
