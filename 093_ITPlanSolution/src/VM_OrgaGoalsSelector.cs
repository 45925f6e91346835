/*
 * Serves a single-selection list of goals for one year, plus an explorer tree over the same goals.
 * Both entry points call GetDataFromBaseObject while orgaUnit is still empty. They then branch on
 * baseClassName: "Goal" reads the goals of parentOrgaUnit, and "Scorecard" reads the strategy
 * goals of orgaUnit. The list takes its columns and sorting from goalClassDef, and the tree takes
 * node properties from explDef. The private fields hold the state that both entry points share.
 */
using QuanoLix;
using AlfaCore;
using ObdaLix;
using PrideRen;
using MibeNor;
using System;
using System.Data;

namespace ITPlanSolution
{
    [AlfaClass("ViewHandler")]
    public class VM_OrgaGoalsSelector : StandardObjectSelector
    {
        private GroupExplorerDef explDef;
        /// <summary>
        /// Single year passed as both start and end of every goal query, so results are limited to
        /// that year.
        /// </summary>
        private int iYear;
        /// <summary>
        /// An empty value marks that GetDataFromBaseObject still has to be called. Both entry
        /// points test it before doing anything else.
        /// </summary>
        private AlfaReference orgaUnit = AlfaReference.Empty;
        private AlfaReference parentOrgaUnit = AlfaReference.Empty;
        private string baseClassName = "";
        private SelectorClassDef goalClassDef;

        public VM_OrgaGoalsSelector()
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
                // A missing selector definition throws here and ends up in the catch below as an
                // error state.
                if (selInfo == null) throw new AlfaSolutionException(SolTr.Translate("The selector definition cannot be found."));

                if (orgaUnit.IsEmpty)
                    this.GetDataFromBaseObject(anObject.BaseReference, anObject.ContextReference);

                AlfaRefArray goalRefs = new AlfaRefArray();
                // If baseClassName matches neither case, goalRefs stays empty and the list shows
                // no rows.
                switch (baseClassName)
                {
                    case "Goal":
                        goalRefs = ValueManager30.GetAllOrgaUnitGoals(Cntx, parentOrgaUnit, false, iYear, iYear);
                        break;
                    case "Scorecard":
                        goalRefs = ValueManager30.GetAllOrgaUnitStrategiesGoals(Cntx, orgaUnit, iYear, iYear);
                        // exclude goals of scorecard
                        var scorecardGoalRefs = ValueManager30.GetAllScorecardsGoals(Cntx, orgaUnit, iYear, iYear);
                        // For example, if the strategies hold goals A, B and C and the scorecards
                        // hold B, the list offers A and C.
                        goalRefs = goalRefs.Difference(scorecardGoalRefs);
                        break;
                }

                // Each ShowProperties entry is "property[:column[:number]]", and only the property
                // part goes into the query. For example, "Name:Title:80,Status" queries
                // "Name,Status".
                AlfaStrArray showProps = new AlfaStrArray(goalClassDef.ShowProperties, ',');
                string propList = "";
                for (int i = 0; i < showProps.Count; i++)
                {
                    AlfaStrArray propParts = new AlfaStrArray(showProps[i], ':');
                    if (propList != "") propList = propList + ",";
                    propList = propList + propParts[0];
                }
                propList = ObjectSelectorDef.GetShowProperties(propList, goalClassDef.SortProperties);
                AlfaDataSet listDataSet = Cntx.GetDataSet(goalRefs, propList, goalClassDef.SortProperties);

                listDataSet.Info = new AlfaDataSetInfo();
                for (int i = 0; i < showProps.Count; i++)
                {
                    AlfaStrArray propParts = new AlfaStrArray(showProps[i], ':');
                    string propName = propParts[0];
                    if (propParts.Count > 1)
                        propName = propParts[1];
                    // The optional third part replaces the default of 50. A value that int.Parse
                    // rejects is ignored, and 50 remains.
                    int propLineCount = 50;
                    if (propParts.Count > 2)
                        try
                        {
                            propLineCount = int.Parse(propParts[2] as string);
                        }
                        catch { }
                    // The column info uses the entry's position i, so the columns follow the order
                    // of ShowProperties.
                    listDataSet.Info.CreateColInfo(propName, i, propLineCount, true);
                }
                
                anObject.DataSet = listDataSet;
                anObject.MultiSelect = false;
                (anObject as AlfaPresentationObject).CaptionBarString = string.Format(SolTr.Translate("Found: {0}"), listDataSet.Count.ToString());
            }
            catch (Exception ex)
            {
                // Any failure is reported through the error state and the caption bar instead of
                // propagating to the caller.
                anObject.ErrorState.Set(ex, AppError.Error);
                anObject.CaptionBarString = ex.Message;
            }
        }

        public override void GetExplorerNodes(IAlfaExplorer anExplorer, IAlfaExplNode aNode)
        {
            try
            {
                if (orgaUnit.IsEmpty)
                    this.GetDataFromBaseObject((anExplorer as AlfaExplorer).PresentationObject.BaseReference, (anExplorer as AlfaExplorer).PresentationObject.ContextReference);

                // The level 0 node becomes the orga unit itself. Its children are built right
                // here, and the method returns before the base explorer logic runs.
                if (aNode.Level == 0)
                {
                    AlfaDataSet explDataSet = Cntx.GetDataSet(orgaUnit, "ID,Name", "");

                    aNode.Reference = orgaUnit;
                    aNode.Text = explDataSet.GetRefImage(0, "Name", " ").Image;
                    aNode.Picture = "OrgaUnit";
                    aNode.CanHaveNodes = true;

                    switch (baseClassName)
                    {
                        case "Goal":
                            explDataSet = ValueManager30.CreateOrgaUnitGoalsDataSet(Cntx, parentOrgaUnit, iYear, explDef.ObjectShowProps, explDef.ObjectSortProps);
                            VM_StrategyGoals_Explorer.CreateGoalNodes(explDataSet, aNode);
                            break;
                        case "Scorecard":
                            explDataSet = ValueManager30.CreateOrgaUnitStrategiesDataSet(Cntx, orgaUnit, iYear, explDef.GroupShowProps, explDef.GroupSortProps);
                            VM_StrategyGoals_Explorer.CreateStrategyNodes(explDataSet, aNode);
                            break;
                    }
                    return;
                }
                else if (Cntx.GetClassName(aNode.Reference) == "Strategy")
                {
                    // A strategy node is expanded into its goals for iYear. The base logic then
                    // runs as well, as it does for every node below the root.
                    AlfaDataSet explDataSet = ValueManager30.CreateStrategyGoalsDataSet(Cntx, aNode.Reference, iYear, explDef.ObjectShowProps, explDef.ObjectSortProps);
                    VM_StrategyGoals_Explorer.CreateGoalNodes(explDataSet, aNode);
                }

                base.GetExplorerNodes(anExplorer, aNode);
            }
            catch (Exception ex)
            {
                // Errors are recorded on the explorer, and the node is left as far as it was
                // filled.
                anExplorer.ErrorState.Set(ex, AppError.Error);
            }
        }
    }
}
