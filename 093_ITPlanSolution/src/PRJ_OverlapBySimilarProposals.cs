/*
 * Finds other projects that overlap with the presented project, either through shared affected
 * architecture objects or through demands that share architecture with the project's own demands.
 * OnGetData reads the SimilaritiesSet and Statuses context values, runs up to two Project queries,
 * drops repeated projects across both and merges them into one two-column data set.
 * GetSimilarDemands and GetSimiliratyClasses supply the demand list and the class filter.
 * OnBeforeNavigate redirects the conflict report to the presented project.
 */
using System;
using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class PRJ_OverlapBySimilarProposals : AlfaExecutable
    {
        public PRJ_OverlapBySimilarProposals()
            : base() { }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                // Cleared first, so a return before the end leaves no data set from an earlier
                // call.
                anObject.DataSet = null;

                AlfaReference xPrjRef = anObject.BaseReference;
                string xSetSrc = Cntx.GetStrValue(anObject.ContextReference, "SimilaritiesSet");
                AlfaSql xSql = null;

                // Affected Architecture
                AlfaRefArray xAff = ProjectManager.GetArchitectureElements(Cntx, xPrjRef);

                AlfaRefArray xDem = new AlfaRefArray();

                // With an empty SimilaritiesSet the demand search is skipped and all architecture
                // elements are kept. Otherwise entries other than the two fixed phrases are class
                // names, and elements of other classes are removed, walking backwards so RemoveAt
                // skips no items.
                if (xSetSrc != "")
                {
                    AlfaStrArray xStrArr = new AlfaStrArray();

                    xStrArr.SetFromText(xSetSrc);

                    if (xStrArr.Contains("Affected Architecture Based On Demands"))
                    {
                        xDem = GetSimilarDemands(xPrjRef);
                    }

                    // Filter Affected Architecture Set based on selection
                    AlfaStrArray xClassesAsInSetOfSimilaritySource = GetSimiliratyClasses(xStrArr);

                    for (Int32 i = xAff.Count - 1; i >= 0; i--)
                    {
                        AlfaReference xRef = xAff[i];
                        string xCls = Cntx.GetClassName(xRef);

                        if (xClassesAsInSetOfSimilaritySource.IndexOf(xCls) == -1)
                        {
                            xAff.RemoveAt(i);
                        }
                    }
                }

                string xSet = Cntx.GetStrValue(anObject.ContextReference, "Statuses", false).Trim();
                AlfaStrArray xStatusArr = new AlfaStrArray();

                xStatusArr.Set(xSet);

                // Collects project references across both queries, so each project shows once even
                // when the joins or both queries return it.
                AlfaRefArray xRefAdded = new AlfaRefArray();
                AlfaDataSet xSrch = null;

                if (xAff.Count > 0)
                {
                    xSql = new AlfaSql("Project", "Project.Name,Project.Status",
                        "Project.Name");

                    xSql.Join = "INNERJOIN ProjectArch ON ProjectArch.Project = Project.REFSTR";
                    // The current project is excluded, and CONTAINSOR matches projects linked to
                    // any remaining element; the group closes only after the optional status term.
                    xSql.Where = "(AND Project.REFSTR NOT LIKE '" + xPrjRef + "' ProjectArch.Object CONTAINSOR '" + xAff.ToCommaString() + "'";

                    // When the status array is empty, neither query adds a status term.
                    if (xStatusArr.Count > 0)
                    {
                        xSql.Where += " Project.Status IN " + xStatusArr.ToString_NativeSql();
                    }

                    xSql.Where += ")";
                    xSql.Mandates = Cntx.UserMandateMask;

                    xSrch = Cntx.GetDataSet(xSql);

                    for (Int32 i = xSrch.Count - 1; i >= 0; i--)
                    {
                        if (xRefAdded.Contains(xSrch[i].Reference))
                        {
                            xSrch.Rows.RemoveAt(i);
                        }
                        else
                        {
                            xRefAdded.Add(xSrch[i].Reference);
                        }
                    }
                }

                // Projects here that the architecture query already returned are dropped before
                // merging; if that query did not run, this result is used alone.
                if (xDem.Count > 0)
                {
                    xSql = new AlfaSql("Project", "Project.Name,Project.Status", "Project.Name");

                    xSql.Join = "INNERJOIN Demand ON Demand.AssignedToProject = Project.REFSTR";
                    // The CONTAINSOR term compares Demand.REFSTR with demand
                    // references.
                    xSql.Where = "(AND Project.REFSTR NOT LIKE '" + xPrjRef + "' Demand.REFSTR CONTAINSOR '" + xDem.ToCommaString() + "'";

                    if (xStatusArr.Count > 0)
                    {
                        xSql.Where += " Project.Status IN " + xStatusArr.ToString_NativeSql();
                    }

                    xSql.Where += ")";
                    xSql.Mandates = Cntx.UserMandateMask;

                    AlfaDataSet xDemSrch = Cntx.GetDataSet(xSql);

                    for (Int32 i = xDemSrch.Count - 1; i >= 0; i--)
                    {
                        if (xRefAdded.Contains(xDemSrch[i].Reference))
                        {
                            xDemSrch.Rows.RemoveAt(i);
                        }
                        else
                        {
                            xRefAdded.Add(xDemSrch[i].Reference);
                        }
                    }

                    if (xSrch is null)
                    {
                        xSrch = xDemSrch;
                    }
                    else
                    {
                        xSrch.AddDataSet(xDemSrch, true);
                    }
                }

                // Null means neither query ran, because no elements and no similar demands
                // remained; anObject.DataSet stays null.
                if (xSrch is null)
                {
                    return;
                }

                // Only name and status get captions, placed at the column indexes the query
                // produced.
                xSrch.Info = new AlfaDataSetInfo();
                xSrch.Info.CreateColInfo(SolTr.Translate("Project"), xSrch.GetColIndex("Project.Name"));
                xSrch.Info.CreateColInfo(SolTr.Translate("Project Status"), xSrch.GetColIndex("Project.Status"));

                anObject.DataSet = xSrch;
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnBeforeNavigate")]
        public void OnBeforeNavigate(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
        {
            try
            {
                if (anInfo.Name is "OpenConflictReport")
                {
                    // The clicked project goes into Globals before the reference is overwritten
                    // with the presented project, so the report opens for this project and can
                    // still read the selection.
                    anObject.Globals["SelectedProject"] = anInfo.Reference;
                    anInfo.Reference = anObject.BaseReference;
                }
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e);
            }
        }

        /// <summary>
        /// Returns the project's own demands plus each demand whose DemandArch rows point at any
        /// architecture element of one of them, merged with Adjoin; a demand without elements adds
        /// only itself.
        /// </summary>
        protected AlfaRefArray GetSimilarDemands(AlfaReference aPrjRef)
        {
            AlfaSql xSql = new AlfaSql("Demand", "", "");

            xSql.Where = "AssignedToProject CONTAINS '" + aPrjRef + "'";
            xSql.Mandates = Cntx.UserMandateMask;

            AlfaDataSet xDs = Cntx.GetDataSet(xSql);

            AlfaRefArray xDemandRefs = xDs.GetRowsReferences();
            AlfaRefArray xDem = new AlfaRefArray();

            for (int i = 0; i < xDemandRefs.Count; i++)
            {
                AlfaReference xDemRef = xDemandRefs[i];

                AlfaRefArray xAff = DemandManager.GetArchitectureElements(Cntx, xDemRef);

                if (xAff.Count > 0)
                {
                    xSql = new AlfaSql("DemandArch", "Demand", "");
                    xSql.Where = " Object ContainsOR " + xAff.ToSqlString();
                    xDs = Cntx.GetDataSet(xSql);

                    if ((!(xDs is null)) && xDs.Count > 0)
                    {
                        xDem.Adjoin(xDs.GetColumnRefArray("Demand"));
                    }
                }

                xDem.Adjoin(xDemRef);
            }

            return xDem;
        }

        /// <summary>
        /// Drops the two fixed phrases and empty entries and keeps the rest in order; e.g. Affected
        /// Architecture,Application,Server gives Application,Server.
        /// </summary>
        public AlfaStrArray GetSimiliratyClasses(AlfaStrArray aSet)
        {
            AlfaStrArray xArr = new AlfaStrArray();

            for (int i = 0; i < aSet.Count; i++)
            {
                string xSrc = aSet[i];

                if (xSrc is "Affected Architecture Based On Demands"
                    || xSrc is "Affected Architecture")
                {
                    xSrc = "";
                }

                if (xSrc != "")
                {
                    xArr.Add(xSrc);
                }
            }

            return xArr;
        }
    }
}
