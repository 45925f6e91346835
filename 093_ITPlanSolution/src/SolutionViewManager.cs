/*
 * Supplies a replacement data set for a list-view tab of a Project. When the current user profile
 * has a view entry for the base instance, it returns the project together with the projects whose
 * Parent contains it, with the base project first and selected. Every other case returns null.
 */
using System;
using MibeNor;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass ("SolutionViewManagerHandler")]
    public class SolutionViewManager : AlfaExecutable
    {
        public SolutionViewManager()
        {
        }

        [AlfaMethod("SolutionViewManager", "GetViewTabDataSet")]
        public AlfaDataSet GetViewTabDataSet(AlfaView aView, AlfaReference aBaseRef)
        {
            if (aView.ViewDef.Type != AlfaViewDef.Types.Viewtype_List)
                return null;
            if (aView.ViewDef.Name.StartsWith("ObjectView:"))
                return null;
            AlfaInstance aBaseInst = Cntx.GetInstance(aBaseRef);
            if (aBaseInst == null)
                return null;
            string lSourceClass = aBaseInst.ClassAndStereotypeName;
            string lViewName = aView.ViewDef.Name;
            string lUser = Cntx.GetCurrentUserProfileName();
            // The entry is looked up first by class and stereotype name, then by the plain class
            // name, both for the current user profile.
            bool lHasSpecificView = Cntx.ModelSource.Solution.SolutionViewManager.HasEntry(lSourceClass, lViewName, lUser);
            if (!lHasSpecificView)
                lHasSpecificView = Cntx.ModelSource.Solution.SolutionViewManager.HasEntry(aBaseInst.Class.Name, lViewName, lUser);
            if (!lHasSpecificView)
                return null;
            if (aBaseInst.Class.Name == "Project")
            {
                AlfaSql lIDSql = new AlfaSql("Project", "Name,Number", "Name,Number");
                lIDSql.Where = "(OR REFSTR = '" + AlfaSql.GetSqlString(Convert.ToString(aBaseRef)) + "' Parent CONTAINS '" + AlfaSql.GetSqlString(Convert.ToString(aBaseRef)) + "')";
                AlfaDataSet lIDDS = Cntx.GetDataSet(lIDSql);
                // Fewer than two rows means no project has this one as parent, so no data set is
                // returned.
                if (!AlfaDataSet.IsNullOrEmpty(lIDDS) && lIDDS.Count > 1)
                {
                    // The base project's row is moved to index 0 and selected; if it is not among
                    // the rows, null is returned.
                    int aIndex = lIDDS.Rows.IndexOf(aBaseRef);
                    if (aIndex == -1)
                        return null;
                    AlfaDataSetRow anIDRow = lIDDS[aIndex];
                    lIDDS.Rows.RemoveAt(aIndex);
                    lIDDS.Rows.Insert(0, anIDRow);
                    lIDDS.Select(0, true);
                    return lIDDS;
                }
            }
            return null;
        }
    }
}
