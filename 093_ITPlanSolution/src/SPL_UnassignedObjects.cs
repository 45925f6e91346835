/*
 * Lists the standard platforms that have no Category and lets the user assign the chosen one to
 * each selected row. OnGetData builds the list and OnAddInstance writes the Category relations.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution {
    [AlfaClass("PresentationObjectHandler")]
    public class SPL_UnassignedObjects : ObjectRelationDataSet {
        public SPL_UnassignedObjects() : base() {
        }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public override void OnGetData(AlfaPresentationDataSet anObject) {
            try {
                // Cleared first, so that a failure leaves no stale list behind.
                anObject.DataSet = null;

                ReadDefinition(anObject);

                // The class's configured display and sort properties are used; when none are
                // configured, both fall back to Name.
                string columns = vx.GetClassShowProps("StandardPlatform");
                string sortOrder = vx.GetClassSortProps("StandardPlatform");
                if (columns == "") {
                    columns = "Name";
                    sortOrder = "Name";
                }

                var sql = new AlfaSql("StandardPlatform", columns, sortOrder);
                sql.Where = "Category IS NULL";

                AlfaDataSet ds = Cntx.GetDataSet(sql);

                vx.CreateDataSetInfo(ds, null);
                anObject.DataSet = ds;
            } catch (Exception e) {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
        public override void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo) {
            try {
                AlfaRefArray selection = ((AlfaPresentationDataSet)anObject).DataSet.Selection;

                for (int i = 0; i < selection.Count; i++) {
                    // Each selected platform gets a Category relation to the chosen reference,
                    // which removes it from this list the next time it loads.
                    Cntx.AddRelation(selection[i], "Category", anInfo.Reference);
                }
            } catch (Exception e) {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }
    }
}
