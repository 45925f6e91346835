/*
 * Adds project behavior to the standard class handler: a mandate-change hook that delegates to
 * ProjectManager, an access-rights rule based on the Type attribute, and two bucket operations.
 * Both operations change ProjectBucketAllocation instances inside one transaction. After it ends,
 * they recalculate each selected project's allocation through
 * ProjectManager.UpdateBucketAllocation. StartClassOperation runs the base implementation before
 * checking for the two names.
 */
using System;
using QuanoLix;
using AlfaCore;

namespace ITPlanSolution
{
    [AlfaClass(AlfaSolution.CLASS_HANDLER)]
    public class Project_ClassHandler : ClassHandler_Standard
    {
        /// <summary>
        /// StartClassOperation compares these values against startInfo.Operation.Name.
        /// </summary>
        public const string CLSOPER_AddBucketProject = "AddBucketProject";
        public const string CLSOPER_RemoveBucketProject = "RemoveBucketProject";

        public Project_ClassHandler()
        {
        }

        /// <summary>
        /// Builds a fresh ProjectManager on each call and calls Init before ProjectMandantChanged
        /// with the reference and mask. Any exception is caught here and kept only in a local, so
        /// it does not reach the caller.
        /// </summary>
        [AlfaMethod(AlfaSolution.CLASS_HANDLER, CLMe.OnChangeMandates)]
        public void OnChangeMandates(AlfaReference aRef, int aMask)
        {
            try
            {
                ProjectManager projectMng = new ProjectManager(Cntx);
                projectMng.Init();
                projectMng.ProjectMandantChanged(aRef, aMask);
            }
            catch(Exception ex)
            {
                string st = ex.Message;
            }
        }

        /// <summary>
        /// Only a Type string equal to "Baseline" (ordinal, case-sensitive) gives Edit. Any other
        /// value, including an empty one, gives Read. aUserRef does not affect the result.
        /// </summary>
        [AlfaMethod(AlfaSolution.CLASS_HANDLER, CLMe.OnGetInstanceRights)]
        public AccessRights OnGetInstanceRights(AlfaInstance anInst, AlfaReference aUserRef)
        {
            if (Cntx.GetStrValue(anInst, "Type") == "Baseline")
                return AccessRights.Edit;
            else
                return AccessRights.Read;
        }

        /// <summary>
        /// The base handler runs first for every operation, including the two handled below.
        /// </summary>
        public override void StartClassOperation(ClassOperationStartInfo startInfo, ClassOperationEndInfo endInfo)
        {
            base.StartClassOperation(startInfo, endInfo);

            switch (startInfo.Operation.Name)
            {
                case CLSOPER_AddBucketProject:
                    // startInfo.Base is the bucket, and Sources holds the projects to link to it.
                    AddBucketProject(startInfo.Base, startInfo.Sources);
                    break;
                case CLSOPER_RemoveBucketProject:
                    RemoveProject(startInfo.Base, startInfo.Sources);
                    break;
            }
        }

        /// <summary>
        /// Creates one allocation per project at 100 percent inside a single transaction. Any
        /// exception rolls the transaction back and propagates to the caller.
        /// </summary>
        private void AddBucketProject(AlfaReference bucket, AlfaRefArray projects)
        {
            // ok becomes true only inside the loop, after an allocation is written. An empty
            // project list therefore ends the transaction with false.
            bool ok = false;
            try
            {
                Cntx.StartTransaction();

                for (int i = 0; i < projects.Count; i++)
                {
                    AlfaInstance allocationInst = Cntx.CreateInstance("ProjectBucketAllocation");
                    // A null instance aborts the whole batch through the catch below, so no
                    // allocation from this call survives.
                    if (allocationInst == null)
                    {
                        throw new AlfaSolutionException(SolTr.Translate("Cannot create an object of the class ProjectBucketAllocation."));
                    }

                    allocationInst.PutValue("Bucket", bucket);
                    allocationInst.PutValue("Project", projects[i]);
                    allocationInst.PutValue("Allocation", 100);
                    ok = true;
                }
            }
            catch (Exception)
            {
                ok = false;
                // The bare throw keeps the original stack trace; ok is cleared first so the
                // finally passes false.
                throw;
            }
            finally
            {
                Cntx.EndTransaction(ok);
            }

            // Allocations are recalculated after the transaction ends, and this is skipped when
            // an exception rolled it back.
            for (int i = 0; i < projects.Count; i++)
            {
                ProjectManager.UpdateBucketAllocation(Cntx, projects[i]);
            }
        }

        /// <summary>
        /// Deletes the selected projects' allocations to this bucket in one transaction. Like the
        /// add operation, exceptions propagate to the caller after the rollback.
        /// </summary>
        private void RemoveProject(AlfaReference bucket, AlfaRefArray projects)
        {
            bool ok = false;

            // The transaction starts before the try, so EndTransaction runs only once
            // StartTransaction has succeeded.
            Cntx.StartTransaction();
            try
            {
                AlfaSql sql = new AlfaSql("ProjectBucketAllocation", "");
                // Matches allocations whose Bucket is this bucket and whose Project is any of the
                // selected projects, with the list rendered by ToSqlString.
                sql.Where = $"(AND Bucket = '{bucket}' Project IN({projects.ToSqlString()}))";

                AlfaDataSet ds = Cntx.GetDataSet(sql);

                for(int i = 0; i < ds.Count; i++)
                {
                    Cntx.DeleteInstance(ds[i].Reference);
                }

                // Reached only after every matched allocation is deleted. A query with no matches
                // still ends the transaction with true.
                ok = true;
            }
            finally
            {
                Cntx.EndTransaction(ok);
            }

            // Recalculation covers every selected project, including those that had no allocation
            // to this bucket.
            for (int i = 0; i < projects.Count; i++)
            {
                ProjectManager.UpdateBucketAllocation(Cntx, projects[i]);
            }
        }

    }
}
