/*
 * Presentation handler for data action groups, linked by DataActions and ConsistsOf relations.
 * OnCreateInstance runs the base creation and leaves the view's new-reference list holding only
 * the created instance. OnDeleteInstance has two phases. In the enable phase, it only asks for
 * confirmation, by throwing ActionEnableException when the group has sub-elements. In the action
 * phase, it walks the group's descendants breadth-first and deletes every data action and
 * sub-group that no other parent references. ContainsSubElements counts the group's outgoing
 * relations of those two kinds.
 */
using System;
using AlfaCore;
using QuanoLix;
using PrideRen;
using MibeNor;

namespace ITPlanSolution
{
    ////////////////////////////////////////////////////
    // DataActionGroupsDataSet
    ////////////////////////////////////////////////////
    [AlfaClass("PresentationObjectHandler")]
    public class DAG_DataActionGroupsDataSet : ObjectRelationDataSet
    {
        ////////////////////////////////////////////////////////////////////////////////////////
        // OnCreateInstance
        //
        [AlfaMethod("PresentationObjectHandler", "OnCreateInstance")]
        public override void OnCreateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // After the base creation, the new-reference lists of both the view and the object
                // are cleared. Only the created instance is then put back on the view's list.
                base.OnCreateInstance(anObject, anInfo);

                (anObject.View as AlfaPresentationObject).NewReferences.Clear();
                anObject.NewReferences.Clear();
                (anObject.View as AlfaPresentationObject).NewReferences.Add(anInfo.Instance.Reference);
            }
            catch (Exception x)
            {
                anObject.ErrorState.Set(x, AppError.Error);
            }
        }

        ////////////////////////////////////////////////////////////////////////////////////////
        // OnDeleteInstance
        //
        [AlfaMethod("PresentationObjectHandler", "OnDeleteInstance")]
        public override void OnDeleteInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            // In the enable phase nothing is deleted. A group with sub-elements raises a
            // confirmation prompt, and a group without them returns at once.
            if (anInfo.EnableAction)
            {
                if (ContainsSubElements(anInfo.Reference))
                {
                    throw new ActionEnableException(SolTr.Translate("If you delete this data action group, "
                        + "all related subordinate data action groups and their data actions that are not referenced "
                        + "by another data action group will be irrevocably deleted. "
                        + "Do you want to proceed?"));                    
                }
                return;
            }
            try
            {
                AlfaRefArray deletedElements = new AlfaRefArray();
                AlfaRefArray refsToDelete = new AlfaRefArray();
                refsToDelete.Add(anInfo.Reference);
                AlfaClass subGroupClass = Cntx.ModelSource.FindClassByName("DataActionGroup");

                // refsToDelete grows while the loop runs, so each queued sub-group gets its own
                // pass. Index 0 is the group being deleted.
                for (int i = 0; i < refsToDelete.Count; i++)
                {
                    // Returns the children of the current group that no other group links to
                    // through DataActions or ConsistsOf. Shared children are kept, and so is
                    // everything below them.
                    string sql = "SELECT R1.TOREF FROM RELATIONS R1  \r\n";
                    sql += $" WHERE R1.PROPERTY IN ('DataActions','ConsistsOf') AND R1.FROMREF = '{refsToDelete[i]}'\r\n";
                    sql += " AND NOT EXISTS (SELECT 1 FROM RELATIONS WHERE PROPERTY IN ('DataActions','ConsistsOf') \r\n";
                    sql += $" AND FROMREF != '{refsToDelete[i]}' AND TOREF = R1.TOREF \r\n";
                    sql += " ) \r\n";
                    AlfaDataSet ds = Cntx.ModelSource.GetDataSetSql(sql);
                    if (ds != null)
                    {
                        for (int j = 0; j < ds.Count; j++)
                        {
                            AlfaReference r = ds.GetReference(j, "TOREF");
                            deletedElements.Add(r);
                            // Sub-groups are queued for their own pass. Any other child, such as a
                            // data action, is deleted here.
                            if (r.ClassId == subGroupClass.Id)
                            {
                                refsToDelete.Add(r);
                            }
                            else
                            {
                                // Data actions are deleted at once; a sub-group is deleted only
                                // after its own children have been queried, so they stay linked
                                // to it and count as unshared for its pass.
                                Cntx.DeleteInstance(r);
                            }
                        }
                    }
                    // Sub-groups are deleted after their own pass. The group at index 0 is never
                    // deleted by this loop. Example: group G owns action A and sub-group S, and S
                    // owns action B, which group H also links to. Pass 0 deletes A and queues S.
                    // Pass 1 finds no unshared child of S, keeps B and deletes S.
                    if (i > 0)
                    {
                        Cntx.DeleteInstance(refsToDelete[i]);
                    }
                }
            }
            catch (Exception x)
            {
                anObject.ErrorState.Set(x, AppError.Error);
            }
        }
        
        private bool ContainsSubElements(AlfaReference aRef)
        {
            // Counts the relations of both kinds that start from the group; any count above zero
            // means it has sub-elements.
            string sql = $"SELECT COUNT(1) AS A_COUNT FROM RELATIONS WHERE FROMREF = '{aRef}' AND PROPERTY IN ('DataActions','ConsistsOf')";
            return Cntx.ModelSource.GetDataSetSql(sql).GetInt(0, "A_COUNT") > 0;
        }

    }
}
