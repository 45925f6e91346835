/*
 * Reconciles business cases with the projects that reference them. A business case joined to a
 * project gets that project as Owner when the two differ, and one joined to no project is deleted.
 * The owner updates and the single delete run inside one context transaction, and the number
 * deleted is logged.
 */
using QuanoLix;
using AlfaCore;
using ZendeLin;
using ITPlanSolution;

namespace ITPlanMigration
{
    [AlfaClass("ScriptHandler")]
    public class BusinessCaseMigration : AlfaExecutable
    {
        [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
        public void DeleteOrphanBusinessCases(AlfaMMDesignHelper aHelper)
        {
            var ms = aHelper.MS;
            // 19-01-2021: ORDERS-13429, removing orphan business case objects
            AlfaSql ssql = new AlfaSql("BusinessCase", "BusinessCase.Owner,Project.REFSTR", "");
            // The left join keeps business cases that no project references, leaving
            // Project.REFSTR empty for them.
            ssql.Join = "LeftJoin Project ON Project.BusinessCase = BusinessCase.REFSTR";
            var ds = ms.GetDataSet(ssql);
            if (AlfaDataSet.IsNullOrEmpty(ds))
                return;

            bool success = false;
            ms.Context.StartTransaction();
            try
            {
                AlfaRefArray layersRefsArr = new AlfaRefArray();
                for (int i = 0; i < ds.Count; i++)
                {
                    AlfaReference bcRef = ds[i].Reference;
                    AlfaReference bcOwner = ds.GetReference(i, "BusinessCase.Owner");
                    AlfaReference projectRef = ds.GetReference(i, "Project.REFSTR");
                    if (!projectRef.IsEmpty)
                    {
                        if (!bcOwner.Equals(projectRef))
                        {
                            // update bc owner
                            AlfaInstance bcInst = Cntx.GetInstanceForUpdate(bcRef);
                            if (bcInst != null)
                                bcInst.PutValue("Owner", projectRef);
                        }
                    }
                    else
                        layersRefsArr.Add(bcRef);
                }
                if (layersRefsArr.Count > 0)
                {
                    // All orphans are removed with one native DELETE over the REFSTR list rather
                    // than one instance at a time.
                    AlfaNativeSql deleteSql = new AlfaNativeSql($"DELETE FROM BUSINESSCASE WHERE REFSTR IN {layersRefsArr.ToString_NativeSql()}");
                    deleteSql.ExecutionType = default(AQLExecutionType);
                    Cntx.ModelSource.ExecuteCommandSql(deleteSql);
                }

                // The logged number is the orphan count, which is zero when every business case
                // has a project.
                var infoMessage = string.Format(SolTr.Translate("{0} orphan business case objects deleted"), layersRefsArr.Count);
                aHelper.DesignManager.Tracer.WriteLogInfo(infoMessage);
                success = true;
            }
            finally
            {
                // If anything above threw, success is still false when the transaction is ended.
                ms.Context.EndTransaction(success);
            }
        }

    }
}
