/*
 * Fills a presentation dataset with investment costs for the projects of a project group or bucket
 * over a span of years. The handler collects the project references, plus each project's bucket
 * allocation for buckets. It passes these, with the currency and year range read from the context,
 * to ProjectCostManager, whose dataset becomes the object's DataSet.
 */
using System;
using System.Collections;
using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class PRJG_ProjectCostsDataSet : AlfaExecutable
    {
        public PRJG_ProjectCostsDataSet()
            : base()
        {
        }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                string className = Cntx.GetClassName(anObject.BaseReference);
                AlfaDataSet projects = null;
                // Maps each project reference to its allocation in the bucket. It stays empty for
                // a project group and is handed to the monetary manager as CostAllocation.
                Hashtable tAlloc = new Hashtable();
                switch (className)
                {
                    case "ProjectGroup":
                        {
                            AlfaSql sql = new AlfaSql("Project", "Name", "Name");
                            sql.Where = "(AND Type = 'Project' ProjectGroups ContainsOR " + anObject.BaseReference.ToSqlString() + ")";
                            projects = Cntx.GetDataSet(sql);
                        }
                        break;
                    case "Bucket":
                        {
                            AlfaSql sql = new AlfaSql("Project", "Project.Name,ProjectBucketAllocation.Allocation", "Project.Name");
                            sql.Join = "INNERJOIN ProjectBucketAllocation ON ProjectBucketAllocation.Project = Project.REFSTR";
                            sql.Where = String.Format("(AND Project.Type = 'Project' ProjectBucketAllocation.Bucket = '{0}')", anObject.BaseReference);
                            projects = Cntx.GetDataSet(sql);
                            projects.RenameColumn("Project.Name", "Name");
                            projects.RenameColumn("ProjectBucketAllocation.Allocation", "Allocation");
                            for (int i = 0; i < projects.Count; i++)
                            {
                                tAlloc[projects[i].Reference] = projects.GetReal(i, "Allocation");
                            }
                        }
                        break;
                }
                AlfaRefArray list = projects.GetRowsReferences();
                // With no projects, DataSet is left untouched.
                if (list.Count == 0)
                    return;
                // int.MinValue marks a year that is missing or fails to parse.
                int startPoint = int.MinValue;
                int endPoint = int.MinValue;
                MonetaryManagerDef def = MonetaryManagerDef.GetDefinition(base.Cntx);
                ProjectCostManager manager = new ProjectCostManager(Cntx);
                manager.UnifyCurrency = true;
                manager.MonetaryManager.CostAllocation = tAlloc;
                // An empty context currency falls back to the manager's default currency.
                AlfaReference currRef = Cntx.GetRefValue(anObject.ContextReference, "Currency");
                if (currRef.IsEmpty)
                    currRef = manager.MonetaryManager.DefaultCurrency.Reference;
                string sttStr = Cntx.GetStrValue(anObject.ContextReference, "StartPoint");
                if (sttStr != "")
                {
                    try
                    {
                        startPoint = int.Parse(sttStr);
                    }
                    catch { }
                }
                string endStr = Cntx.GetStrValue(anObject.ContextReference, "EndPoint");
                if (endStr != "")
                {
                    try
                    {
                        endPoint = int.Parse(endStr);
                    }
                    catch { }
                }
                // Fills in missing years. With neither year, the range runs from this year to
                // three years later. With only an end year Y, it runs from Y-1 to Y. With only a
                // start year Y, it runs from Y to Y+3. An end before the start is raised to the
                // start.
                if (startPoint == int.MinValue)
                {
                    if (endPoint == int.MinValue)
                        startPoint = DateTime.Today.Year;
                    else
                        startPoint = endPoint - 1;
                }
                if (endPoint == int.MinValue)
                {
                    endPoint = startPoint + 3;
                }
                if (endPoint < startPoint)
                    endPoint = startPoint;
                manager.StartYear = startPoint;
                manager.EndYear = endPoint;
                manager.NameColumnInfo = true;
                // Only the visible monetary codes of the architecture cost definition are
                // included.
                manager.MonetaryCode = def.ArchitectureCosts.GetVisibleMonetaryCodes();
                AlfaDataSet ds = manager.CreateInvestmentCostDataSet(list, true, true, currRef, true, false);
                anObject.DataSet = ds;
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex);
            }
        }
    }
}
