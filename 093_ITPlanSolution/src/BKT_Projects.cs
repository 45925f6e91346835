/*
 * Lists the projects allocated to a bucket object and lets users add or remove them. OnGetData
 * joins Project with ProjectBucketAllocation for the bucket in BaseReference and keeps each
 * allocation's reference in an AllocationRef column. RemoveProject in OnExecuteAction later reads
 * that column from the shown data set, so it relies on OnGetData having run. Adding creates
 * allocation records with a zero share and removing deletes one; both call
 * ProjectManager.UpdateBucketAllocation after their transaction ends. OnAfterEdit turns an
 * exported file into a download.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class BKT_Projects : ObjectRelationDataSet
    {
        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public override void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                PageableDataSetBasedPO sender = (PageableDataSetBasedPO)anObject;
                sender.DataSet = null;
                // ReadDefinition is called before the show and sort properties and the fixed
                // column count are read.
                ReadDefinition(anObject);
                string sShowProps = vx.GetClassShowProps("Project");
                string sSortProps = vx.GetClassSortProps("Project");
                AlfaStrArray showAttrs = new AlfaStrArray(sShowProps, ',');
                AlfaStrArray sortAttrs = new AlfaStrArray(sSortProps, ',');
                // Properties are prefixed with the class name for the join query, and the
                // allocation share and its reference are appended after them.
                showAttrs.AddPrefix("Project.");
                showAttrs.Add("ProjectBucketAllocation.Allocation");
                showAttrs.Add("ProjectBucketAllocation.REFSTR");
                sortAttrs.AddPrefix("Project.");
                AlfaSql selQuery = new AlfaSql("Project", showAttrs.ToCommaString(), sortAttrs.ToCommaString());
                selQuery.Join = "INNERJOIN ProjectBucketAllocation ON ProjectBucketAllocation.Project = Project.REFSTR";
                // Only rows of Type 'Project' that are allocated to this bucket are selected.
                selQuery.Where = String.Format("(AND ProjectBucketAllocation.Bucket = '{0}' Project.Type = 'Project')", anObject.BaseReference);
                if (vx.Mandates)
                {
                    selQuery.Mandates = Cntx.UserMandateMask;
                }
                AlfaDataSet result = Cntx.GetDataSet(selQuery);
                result.RenameColumn("ProjectBucketAllocation.REFSTR", "AllocationRef");
                result.RenameColumn("ProjectBucketAllocation.Allocation", "Allocation");
                AlfaClass cls = Cntx.FindClassByName("Project");
                // The unprefixed list is rebuilt to look up properties on the Project class.
                // Caption i goes to column i, which assumes the shown properties fill the first
                // columns in order. Properties the class lacks get no caption.
                showAttrs = new AlfaStrArray(sShowProps, ',');
                result.Info = new AlfaDataSetInfo
                {
                    FixedColCount = vx.NumberOfFixedColumns
                };
                for (int i = 0; i < showAttrs.Count; i++)
                {
                    AlfaProperty prop = cls.GetProperty(showAttrs[i]);
                    if (prop != null)
                    {
                        result.Info.CreateColInfo(Cntx.GetPropertyCaption(cls, prop, true), i, 20);
                    }
                }
                result.Info.CreateColInfo(Tr.Translate("Allocation in %"), result.GetColIndex("Allocation"), 20);
                sender.DataSet = result;
            }
            catch (System.Exception exc)
            {
                anObject.ErrorState.Set(exc, AppError.Error);
            }
        }
        [AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
        public override void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            // only one bucket allocation can exist per project.
            try
            {
                AlfaClass r = Cntx.FindClassByName("ProjectBucketAllocation");
                // Single quotes are doubled so the bucket reference fits inside the SQL string
                // literal.
                string sBucket = Convert.ToString(anObject.BaseReference).Replace("'", "''");
                string sQuery = string.Format("SELECT PROJECT FROM {0} WHERE BUCKET = '{1}'", r.DBTableName, sBucket);
                AlfaDataSet ds = Cntx.ModelSource.GetDataSetSql(sQuery);
                // refs holds projects already allocated to this bucket; those projects are skipped
                // below.
                AlfaRefArray refs = ds.GetColumnRefArray("PROJECT");
                AlfaRefArray delRows = new AlfaRefArray();
                bool bEnd = false;
                // The flag passed to EndTransaction becomes true only if the loop finishes without
                // an exception.
                Cntx.StartTransaction();
                try
                {
                    for (int i = 0; i < anInfo.RefBlock.Count; i++)
                    {
                        if (!refs.Contains(anInfo.RefBlock[i]))
                        {
                            AlfaInstance instance = Cntx.CreateInstance("ProjectBucketAllocation");
                            if (instance == null)
                            {
                                throw new AlfaSolutionException(SolTr.Translate("Cannot create an object of the class ProjectBucketAllocation."));
                            }
                            instance.PutValue("Project", anInfo.RefBlock[i]);
                            instance.PutValue("Bucket", anObject.BaseReference);
                            // New allocations start with a share of 0.
                            instance.PutValue("Allocation", 0);
                            delRows.Add(anInfo.RefBlock[i]);
                        }
                    }
                    bEnd = true;
                }
                finally
                {
                    Cntx.EndTransaction(bEnd);
                }
                // UpdateBucketAllocation runs for each newly added project, and only after the
                // transaction has ended.
                for (int p = 0; p < delRows.Count; p++)
                {
                    ProjectManager.UpdateBucketAllocation(Cntx, delRows[p]);
                }
            }
            catch (System.Exception exc)
            {
                anObject.ErrorState.Set(exc, AppError.Error);
            }
        }
        [AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
        public override void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                if (anInfo.Name == "RemoveProject")
                {
                    // The row is looked up in the data set currently shown, whose AllocationRef
                    // column comes from OnGetData. Only the first matching row's allocation is
                    // deleted.
                    AlfaDataSet ds = ((PageableDataSetBasedPO)((AlfaPresentationDataSet)anObject)).DataSet;
                    AlfaReference refProject = AlfaReference.Empty;
                    bool bEnd = false;
                    Cntx.StartTransaction();
                    try
                    {
                        for (int i = 0; i < ds.Count; i++)
                        {
                            if (ds[i].Reference.Equals(anInfo.Reference))
                            {
                                AlfaReference refAllocation = ds.GetReference(i, "AllocationRef");
                                refProject = ds[i].Reference;
                                Cntx.DeleteInstance(refAllocation);
                                break;
                            }
                        }
                        bEnd = true;
                    }
                    finally
                    {
                        Cntx.EndTransaction(bEnd);
                    }
                    // refProject stays empty when no row matched, and then no update runs.
                    if (!refProject.IsEmpty)
                    {
                        ProjectManager.UpdateBucketAllocation(Cntx, refProject);
                    }
                }
                else
                {
                    // All other actions go to the base handler.
                    base.OnExecuteAction(anObject, anInfo);
                }
            }
            catch (System.Exception exc)
            {
                anObject.ErrorState.Set(exc, AppError.Error);
            }
        }
        [AlfaMethod("PresentationObjectHandler", "OnAfterEdit")]
        public virtual void OnAfterEdit(AlfaPresentationObject anObject, AlfaActionInfo anInfo, bool bRes)
        {
            try
            {
                // After the export action, the activator's CreatedMPPFile global holds the path of
                // the created file. A download is issued only when that path is set; the bare file
                // name becomes the result, and the full path is registered in TmpFiles.
                if (anInfo.Name == "ExportSelectedProjectAsMPP" && anObject.Activator != null)
                {
                    string fileName = (string)anObject.Activator.Globals["CreatedMPPFile"];
                    if (!string.IsNullOrWhiteSpace(fileName))
                    {
                        System.IO.FileInfo file = new System.IO.FileInfo(fileName);
                        anInfo.NextOperation = ButtonOperation.DownloadFile;
                        anInfo.ResultFile = file.Name;
                        anObject.TmpFiles.Add(fileName);
                    }
                }
            }
            catch (System.Exception exc)
            {
                anObject.ErrorState.Set(exc, AppError.Error);
            }
        }

    }
}
