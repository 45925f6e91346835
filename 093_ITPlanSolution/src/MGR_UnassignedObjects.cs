/*
 * Lists the Migration records that belong to no migration group and lets the user assign the
 * selected ones to a group. The columns come from the view definition, with a fixed default set
 * when it defines none. Caught exceptions go to the presentation's error state.
 */
using QuanoLix;
using AlfaCore;
using ZendeLin;
using PrideRen;
using System;

namespace ITPlanSolution
{
    [AlfaCore.AlfaClassAttribute("PresentationObjectHandler")]
    public class MGR_UnassignedObjects : ObjectRelationDataSet
    {
        public MGR_UnassignedObjects()
        {
        }

        [AlfaCore.AlfaMethodAttribute("PresentationObjectHandler", "OnGetData")]
        public override void OnGetData(PrideRen.AlfaPresentationDataSet anObject)
        {
            try
            {
                anObject.DataSet = null;

                ReadDefinition(anObject);

                string showProps = vx.GetClassShowProps("Migration");
                string sortProps = vx.GetClassSortProps("Migration");

                // An empty show list means the view definition has no columns for Migration, so a
                // default set and sort are used together.
                if (showProps == "")
                {
                    showProps = "ID,Name,CompletionDate";
                    sortProps = "Name";
                }

                AlfaCore.AlfaSql sql = new AlfaCore.AlfaSql("Migration", showProps, sortProps);

                // Only migrations with an empty MigrationGroups relation are returned.
                sql.Where = "MigrationGroups IS NULL";

                AlfaCore.AlfaDataSet ds = Cntx.GetDataSet(sql);

                // Column info is built from the view definition rather than by hand.
                vx.CreateDataSetInfo(ds, null);

                anObject.DataSet = ds;
            }
            catch (System.Exception excp)
            {
                anObject.ErrorState.Set((System.Exception)excp, (AppError)AppError.Error);
            }
        }

        [AlfaCore.AlfaMethodAttribute("PresentationObjectHandler", "OnAddInstance")]
        public override void OnAddInstance(PrideRen.AlfaPresentationObject anObject, PrideRen.AlfaActionInfo anInfo)
        {
            try
            {
                // The as cast yields null for other presentation types; the resulting
                // NullReferenceException ends in the catch block. An empty selection adds nothing.
                AlfaCore.AlfaRefArray selectedRows = (anObject as PrideRen.PageableDataSetBasedPO).DataSet.Selection;

                for (int i = 0; i < selectedRows.Count; i++)
                {
                    // Each selected migration gets a MigrationGroups relation to the group
                    // identified by anInfo.Reference.
                    Cntx.AddRelation(selectedRows[i], "MigrationGroups", anInfo.Reference);
                }
            }
            catch (System.Exception excp)
            {
                anObject.ErrorState.Set((System.Exception)excp, (AppError)AppError.Error);
            }
        }
    }
}
