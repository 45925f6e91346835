/*
 * Serves the grid of budget buckets linked to a project through ProjectBucketAllocation objects.
 * OnGetData takes the Bucket show and sort properties from the view definition and asks a
 * ProjectCostManager for the allocation data set. It enables EditAllocation only for projects
 * without equal allocation, and equalizes the percentages when equal allocation is on.
 * OnAddInstance links each newly selected bucket with a zero allocation. The RemoveBucket action
 * deletes the allocation object behind a row. Both run their changes in a transaction and then
 * call ProjectManager.UpdateBucketAllocation for the project. The manager and the equal-allocation
 * flag are kept in fields between calls on the same handler instance.
 */
using System;
using System.Data.Common;

using QuanoLix;
using AlfaCore;
using ZendeLin;
using PrideRen;

namespace ITPlanSolution
{
    /// <summary>
    /// Summary description for PRJ_Buckets.    
    /// </summary>
    [AlfaClass("PresentationObjectHandler")]
    public class PRJ_BucketsDataSet : ObjectRelationDataSet
    {
        /// <summary>
        /// Created on the first OnGetData and reused by later calls on this instance.
        /// </summary>
        private ProjectCostManager manager = null;
        /// <summary>
        /// Read again from the project's BucketEqualAllocation value on every OnGetData.
        /// </summary>
        private bool bEqualAllocation = false;

        public PRJ_BucketsDataSet() : base()
        {
        }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public override void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                ((PageableDataSetBasedPO)anObject).DataSet = null;
                ReadDefinition(anObject);

                string aShowProps = vx.GetClassShowProps("Bucket");
                string aSortProps = vx.GetClassSortProps("Bucket");
                if (manager == null) 
                    manager = new ProjectCostManager(Cntx);

                // For example, if the flag is true, the EditAllocation button below is disabled
                // and every row's percentage is synchronized.
                bEqualAllocation = Cntx.GetBoolValue(anObject.BaseReference, "BucketEqualAllocation");
                AlfaDataSet aPopulatedBuckets = manager.CreateBucketsAllocationDataSet(anObject.BaseReference, aShowProps, aSortProps);

                // An equal allocation cannot be directly changed by the user.
                AlfaButton aButton = anObject.FindButtonByName("EditAllocation");
                if (aButton != null)
                {
                    // For example, with equal allocation off and three rows, the button is
                    // enabled. With no rows it is disabled even when equal allocation is off.
                    aButton.Enabled = !bEqualAllocation && (aPopulatedBuckets.Count > 0);
                }
                // If the buckets are equal, change the allocation percent in all rows here.
                if (bEqualAllocation)
                {
                    manager.SynchronizeEqualBucketAllocation(aPopulatedBuckets);
                }
                // The returned set may carry no info object, so the fixed column count is set only
                // when one exists.
                if (aPopulatedBuckets.Info != null)
                {
                    aPopulatedBuckets.Info.FixedColCount = vx.NumberOfFixedColumns;
                }
                ((PageableDataSetBasedPO)anObject).DataSet = aPopulatedBuckets;
            }
            catch (Exception anEx)
            {
                anObject.ErrorState.Set(anEx, AppError.Error);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
        public void OnAddInstance(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // The buckets already linked are read straight from the allocation class's table,
                // so existing links are not created twice.
                AlfaClass aClass = Cntx.FindClassByName("ProjectBucketAllocation");
                string aSQL = string.Format("SELECT BUCKET FROM {0} WHERE PROJECT = '{1}'", aClass.DBTableName, anObject.BaseReference);
                AlfaRefArray aPopulatedBuckets = Cntx.ModelSource.GetDataSetSql(aSQL).GetColumnRefArray("BUCKET") as AlfaRefArray;

                // loop over all selected buckets
                for (int iNext = 0; iNext < anInfo.RefBlock.Count; iNext++)
                {
                    // Check that the bucket is not already part of the selection
                    if (!aPopulatedBuckets.Contains(anInfo.RefBlock[iNext]))
                    {
                        // Each new link gets its own transaction. If CreateInstance or PutValue
                        // throws, bOK stays false and EndTransaction receives false.
                        bool bOK = false;
                        Cntx.StartTransaction();
                        try
                        {
                            AlfaInstance aProjBucket = Cntx.CreateInstance("ProjectBucketAllocation");
                            if (aProjBucket == null)
                            {
                                throw new AlfaSolutionException(SolTr.Translate("Cannot create an object of the class ProjectBucketAllocation."));
                            }
                            aProjBucket.PutValue("Bucket", anInfo.RefBlock[iNext]);
                            aProjBucket.PutValue("Project", anObject.BaseReference);
                            // A new link starts with an allocation of 0, before
                            // UpdateBucketAllocation is called for the project.
                            aProjBucket.PutValue("Allocation", 0);
                            bOK = true;
                        }
                        finally
                        {
                            Cntx.EndTransaction(bOK);
                        }
                        // Called after the transaction has ended, once for every bucket added. The
                        // list of linked buckets is read only once before the loop, so a bucket
                        // that appears twice in the selection passes the check both times.
                        ProjectManager.UpdateBucketAllocation(Cntx, anObject.BaseReference);
                    }
                }
            }
            catch (Exception anEx)
            {
                anObject.ErrorState.Set(anEx, AppError.Error);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
        public override void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // Rows are matched by their own reference against anInfo.Reference. What gets
                // deleted is the object in the row's AllocationRef column, not the bucket itself.
                if (anInfo.Name == "RemoveBucket")
                {
                    AlfaDataSet aDataSet = ((AlfaPresentationDataSet)anObject).DataSet;
                    bool bOK = false;
                    Cntx.StartTransaction();
                    try
                    {
                        for (int i = 0; i < aDataSet.Count; i++)
                        {
                            if (aDataSet[i].Reference.Equals(anInfo.Reference))
                            {
                                // Only the first matching row is deleted. If no row matches, the
                                // transaction still ends with true and nothing is removed.
                                AlfaReference aReference = aDataSet.GetReference(i, "AllocationRef");
                                Cntx.DeleteInstance(aReference);
                                break;
                            }
                        }
                        bOK = true;
                    }
                    finally
                    {
                        Cntx.EndTransaction(bOK);
                    }
                    // Runs after the transaction, even when no row matched.
                    ProjectManager.UpdateBucketAllocation(Cntx, anObject.BaseReference);
                }
                else
                {
                    base.OnExecuteAction(anObject, anInfo);
                }
            }
            catch (Exception anEx)
            {
                anObject.ErrorState.Set(anEx, AppError.Error);
            }
        }
    }
}
