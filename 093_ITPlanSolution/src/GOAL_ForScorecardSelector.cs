/*
 * Lists goals for a scorecard selector, both as a flat grid and as an explorer tree. In the grid
 * path, when baseClassName is "Scorecard", it takes the goals of the org unit's strategies for
 * iYear and subtracts the goals already held by that unit's scorecards. The tree path puts the org
 * unit at the root, its strategies beneath it, and goals beneath each strategy node. Both paths
 * read the shared fields orgaUnit, iYear, baseClassName and goalClassDef, and call
 * GetDataFromBaseObject first while orgaUnit is still empty. Failures are caught and written to
 * the caller's error state.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;
using MibeNor;

namespace ITPlanSolution
{
    [AlfaClass("ViewHandler")]
    public class GOAL_ForScorecardSelector : StandardObjectSelector
    {
        private AlfaReference orgaUnit = AlfaReference.Empty;
        private AlfaReference parentOrgaUnit = AlfaReference.Empty;
        private int iYear;
        private SelectorClassDef goalClassDef = null;
        private string baseClassName = "";

        public GOAL_ForScorecardSelector() : base()
        {

        }

        void GetDataFromBaseObject(AlfaReference aBaseRef, AlfaReference aCntxRef)
        {
        }

        [AlfaMethod("ViewHandler", "OnGetPresentationData")]
        public override void OnGetSimpleDataSet(AlfaPresentationDataSet anObject)
        {
            try
            {
                if (selInfo == null)
                    throw new AlfaSolutionException(SolTr.Translate("The selector definition has not been found."));

                // The fields are filled lazily, so later calls reuse the first resolved org unit
                // and year.
                if (orgaUnit.IsEmpty)
                    GetDataFromBaseObject(anObject.BaseReference, anObject.ContextReference);

                // For any base class other than "Scorecard" this array stays empty, and the grid
                // shows zero rows.
                AlfaRefArray arrRefs = new AlfaRefArray();
                if (baseClassName == "Scorecard")
                {
                    arrRefs = ValueManager30.GetAllOrgaUnitStrategiesGoals(Cntx, orgaUnit, iYear, iYear);

                    AlfaRefArray arrExclude = ValueManager30.GetAllScorecardsGoals(Cntx, orgaUnit, iYear, iYear);

                    // Only strategy goals not yet on any scorecard of the unit remain selectable.
                    arrRefs = arrRefs.Difference(arrExclude);
                }

                // Each show-spec entry has the form property[:caption[:width]]. For example,
                // "Name:Goal:120,Status" yields the query list "Name,Status", the captions "Goal"
                // and "Status", and the widths 120 and 50.
                AlfaStrArray arrClassShow = new AlfaStrArray(goalClassDef.ShowProperties, ',');
                string showProps = "";
                for (int i = 0; i < arrClassShow.Count; i++)
                {
                    AlfaStrArray arrClassShowItem = new AlfaStrArray(arrClassShow[i], ':');
                    if (showProps != "")
                        showProps += ",";
                    showProps += arrClassShowItem[0];
                }

                // The plain property list is passed with the sort properties through
                // ObjectSelectorDef.GetShowProperties before the data set is fetched.
                showProps = ObjectSelectorDef.GetShowProperties(showProps, goalClassDef.SortProperties);

                AlfaDataSet ds = Cntx.GetDataSet(arrRefs, showProps, goalClassDef.SortProperties);
                ds.Info = new AlfaDataSetInfo();
                for (int i = 0; i < arrClassShow.Count; i++)
                {
                    AlfaStrArray arrClassShowItem = new AlfaStrArray(arrClassShow[i], ':');
                    string caption = arrClassShowItem[0];
                    if (arrClassShowItem.Count > 1)
                        caption = arrClassShowItem[1];

                    // A missing or unparsable width keeps the default of 50, because the parse
                    // error is swallowed.
                    int width = 50;
                    if (arrClassShowItem.Count > 2)
                    {
                        try { width = int.Parse(arrClassShowItem[2]); } catch { }
                    }
                    // The column index is the entry's position in the spec, so the spec order must
                    // match the property order queried above.
                    ds.Info.CreateColInfo(caption, i, width, true);
                }
                anObject.DataSet = ds;
                anObject.MultiSelect = false;
                anObject.CaptionBarString = string.Format(SolTr.Translate("Found: {0}"), ds.Count.ToString());
            }
            catch (Exception e)
            {
                // On failure the data set is left unchanged, and the caption bar shows the
                // exception text.
                anObject.ErrorState.Set(e);
                anObject.CaptionBarString = e.Message;
            }
        }
        public override void GetExplorerNodes(IAlfaExplorer anExplorer, IAlfaExplNode aNode)
        {
            try
            {
                if (orgaUnit.IsEmpty)
                    GetDataFromBaseObject(anExplorer.PresentationObject.BaseReference, anExplorer.PresentationObject.ContextReference);

                // Level 0 is the root: one node for the org unit, expandable, with its strategies
                // attached when the base is a scorecard.
                if (aNode.Level == 0)
                {
                    AlfaDataSet arrObject = Cntx.GetDataSet(orgaUnit, "ID,Name", "");
                    aNode.Reference = orgaUnit;
                    // The node text is built from the Name column of the single fetched row.
                    aNode.Text = arrObject.GetRefImage(0, "Name", " ").Image;
                    aNode.Picture = "OrgaUnit";
                    aNode.CanHaveNodes = true;

                    if (baseClassName == "Scorecard")
                    {
                        arrObject = ValueManager30.CreateOrgaUnitStrategiesDataSet(Cntx, orgaUnit, iYear, goalClassDef.ShowProperties, goalClassDef.SortProperties);
                        VM_StrategyGoals_Explorer.CreateStrategyNodes(arrObject, aNode);
                    }
                }
                else
                {
                    // Goal children are added only under nodes whose object class is "Strategy".
                    // Every non-root node is also passed to the base class.
                    if (Cntx.GetClassName(aNode.Reference) == "Strategy")
                    {
                        VM_StrategyGoals_Explorer.CreateGoalNodes(ValueManager30.CreateStrategyGoalsDataSet(Cntx, aNode.Reference, iYear, goalClassDef.ShowProperties, goalClassDef.SortProperties), aNode);
                    }

                    base.GetExplorerNodes(anExplorer, aNode);
                }
            }
            catch (Exception e)
            {
                anExplorer.ErrorState.Set(e);
            }
        }
    }
}
