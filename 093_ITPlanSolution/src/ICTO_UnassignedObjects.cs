/*
 * Lists ICTObject records that have no Category and lets the selected ones be assigned to one.
 * OnGetData builds the query from the view's configured show and sort properties, and
 * OnAddInstance relates each selected row to the reference carried by the action.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{

    [AlfaClass("PresentationObjectHandler")]
    public class ICTO_UnassignedObjects : ObjectRelationDataSet
    {
        #region Construction
        public ICTO_UnassignedObjects()
        {
        }
        #endregion

        #region Methods
        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public override void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                // Cleared first, so an exception before the final assignment leaves no stale rows.
                anObject.DataSet = null;

                ReadDefinition(anObject);

                string cp = vx.GetClassShowProps("ICTObject");

                string sp = vx.GetClassSortProps("ICTObject");

                // With no configured columns, both columns and sort fall back to fixed defaults; a
                // configured column list keeps its own sort list, even if that list is empty.
                if (cp == "")
                {
                    cp = "Name,StartDate,EndDate,Status";
                    sp = "Name";
                }

                AlfaSql sql = new AlfaSql("ICTObject", cp, sp);

                sql.Where = "Category IS NULL";

                AlfaDataSet ds = Cntx.GetDataSet(sql);

                vx.CreateDataSetInfo(ds, null);

                CommonUtil.TranslateStereotype(Cntx, ds, "Stereotype");

                anObject.DataSet = ds;
            }
            catch (Exception anE)
            { anObject.ErrorState.Set(anE, AppError.Error); }
        }

        [AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
        public override void OnAddInstance(AlfaPresentationObject anObject,
                                           AlfaActionInfo anInfo)
        {
            try
            {
                // Works on the rows selected in this list, not on references in anInfo; an empty
                // selection adds nothing.
                AlfaRefArray refs = ((AlfaPresentationDataSet)anObject).DataSet.Selection;

                for (int i = 0; i < refs.Count; i++)
                {
                    Cntx.AddRelation(refs[i], "Category", anInfo.Reference);
                }
            }
            catch (Exception anE)
            { anObject.ErrorState.Set(anE, AppError.Error); }
        }
        #endregion
    }
}
