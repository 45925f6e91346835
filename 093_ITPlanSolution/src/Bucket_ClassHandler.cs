/*
 * Adds and removes ProjectBucketAllocation records between a project (the operation's Base) and
 * the selected buckets (its Sources). After either change, the project's bucket allocation is
 * recalculated. Each method opens its own transaction only when the operation is not already
 * transactional. The transaction commits only if no exception occurred. Errors are logged and
 * rethrown, which also skips the recalculation.
 */
using QuanoLix;
using AlfaCore;


namespace ITPlanSolution
{
    [AlfaClass("ClassHandler")]
    public class Bucket_ClassHandler: ClassHandler_Standard
    {
        public Bucket_ClassHandler() : base()
        {
        }

        #region ClassOper

        public const string CLSOPER_AddProjectBucket = "AddProjectBucket";
        public const string CLSOPER_RemoveProjectBucket = "RemoveProjectBucket";

        #endregion

        public override void StartClassOperation(ClassOperationStartInfo startInfo, ClassOperationEndInfo endInfo)
        {
            base.StartClassOperation(startInfo, endInfo);

            AlfaReference aRef = startInfo.Base;
            AlfaRefArray relations = startInfo.Sources;

            string operation = startInfo.Operation.Name;

            switch (operation)
            {
                case CLSOPER_AddProjectBucket:
                    // With no sources, nothing happens beyond the base handling.
                    if (relations.Count > 0)
                        AddProjectBucket(aRef, relations, !startInfo.Operation.Transaction);
                        
                    break;
                case CLSOPER_RemoveProjectBucket:
                    if (relations.Count > 0)
                        RemoveBucket(aRef, relations, !startInfo.Operation.Transaction);
                    break;

            }


            
        }

        /// <summary>
        /// Creates one allocation per bucket, each set to 100 for this project.
        /// </summary>
        private void AddProjectBucket(AlfaReference project, AlfaRefArray buckets, bool bOpenTA)
        {
            bool bSaveData = false;

            try
            {
                if (bOpenTA)
                {
                    Cntx.StartTransaction();
                }

                for (int i = 0; i < buckets.Count; i++)
                {
                    var inst = Cntx.CreateInstance("ProjectBucketAllocation");
                    if (inst == null)
                    {
                        throw new QuanoLix.AlfaSolutionException(SolTr.Translate("Cannot create an object of the class ProjectBucketAllocation."));
                    }

                    inst.PutValue("Bucket", buckets[i]);
                    inst.PutValue("Project", project );
                    inst.PutValue("Allocation", 100);

                    // bSaveData turns true only after at least one allocation is created, so an
                    // empty bucket list would end its transaction without saving.
                    bSaveData = true;
                }
            }
            catch (System.Exception e)
            {
                LogHelper.WriteError(LogSubjects.System, e.Message, e, false, CLSOPER_AddProjectBucket);
                bSaveData = false;
                throw;
            }
            finally
            {
                if (bOpenTA)
                {
                    // EndTransaction receives false after any exception, so a partly created batch
                    // is not saved.
                    Cntx.EndTransaction(bSaveData);
                }
            }


            // This runs after the transaction has closed, and only if nothing was thrown.
            ProjectManager.UpdateBucketAllocation(Cntx, project);
        }

        private void RemoveBucket(AlfaReference project, AlfaRefArray buckets, bool bOpenTA)
        {
            bool bSaveData = false;

            // Unlike AddProjectBucket, the transaction here starts outside the try, so a failure
            // to start it is neither logged nor followed by EndTransaction.
            if (bOpenTA)
            {
                Cntx.StartTransaction();
            }

            try
            {
                AlfaCore.AlfaSql sql = new AlfaCore.AlfaSql("ProjectBucketAllocation", "");
                // Selects the allocations that match this project and any of the given buckets, so
                // each one is deleted in a single pass.
                sql.Where = string.Format("(AND Project = {0} Bucket IN {1})", project.ToSqlString(), buckets.ToString_AQL());
                var ds = Cntx.GetDataSet(sql);
                for (int i = 0; i < ds.Count; i++)
                {
                    Cntx.DeleteInstance(ds[i].Reference);
                }

                bSaveData = true;
            }
            catch (System.Exception e)
            {
                LogHelper.WriteError(LogSubjects.System, e.Message, e, false, "RemoveBucket");
                bSaveData = false;
                throw;
            }
            finally
            {
                if (bOpenTA)
                {
                    Cntx.EndTransaction(bSaveData);
                }
            }

            ProjectManager.UpdateBucketAllocation(Cntx, project);

        }

    }

}
