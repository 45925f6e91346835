/*
 * Searches goals by filter values held in the view's context object: year, hierarchy type, org
 * unit, name, responsible organization, responsible user and status. OnGetSimpleDataSet builds a
 * prefix-notation where clause of the form "(AND term term ...)" and queries the class named in
 * the control's XML definition. The control-data handlers fill the status, hierarchy and year
 * pickers. OnGetHierarchyType and OnGetYears also write default choices back into the context, so
 * the search reads the same values the pickers show.
 */
using System;
using AlfaCore;
using QuanoLix;
using ZendeLin;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("ViewHandler")]
    public class GOAL_Selector : StandardObjectSelector
    {
        private DataSetDef goalClassDef = null;
        /// <summary>
        /// The order is significant. Index 0 means organizational goals filtered by OrgaUnit, and
        /// any other index means strategic goals filtered through strategies.
        /// </summary>
        private AlfaStrArray goalTypes = new AlfaStrArray();

        public GOAL_Selector()
            : base()
        {
            goalTypes.Add(SolTr.Translate("Organizational Goals"));
            goalTypes.Add(SolTr.Translate("Strategic Goals"));
        }

        #region Selector
        [AlfaMethod("ViewHandler", "OnGetPresentationData")]
        public override void OnGetSimpleDataSet(AlfaPresentationDataSet anObject)
        {
            // The definition is parsed from the control XML on the first call only and reused
            // afterwards.
            if (goalClassDef == null)
            {
                goalClassDef = new DataSetDef();
                goalClassDef.ReadXml(anObject.Control.XmlDef);
                if (goalClassDef == null)
                    throw new AlfaSolutionException(SolTr.Translate("The class definition has not been found."));
            }

            int iYear = Cntx.GetIntValue(anObject.ContextReference, "Year");
            // int.MinValue means the year was never set, and the search refuses to run without a
            // year.
            if (iYear == int.MinValue)
                throw new AlfaSolutionException(SolTr.Translate("The year has not been defined."));

            // Each term ends with a space, and the whole list is wrapped in "(AND ...)" below. For
            // example, year Y with org unit R gives "(AND Year LIKE 'Y' OrgaUnit CONTAINS 'R' )".
            string where = "Year LIKE '" + iYear.ToString() + "' ";

            string sHierarchy = (string)Cntx.GetStrValue(anObject.ContextReference, "Hierarchy");
            // A hierarchy value not in goalTypes gives -1 and is handled like the strategic case.
            int iGoalType = goalTypes.IndexOf(sHierarchy);
            if (iGoalType == 0)
            {
                AlfaReference orgaUnit = Cntx.GetRefValue(anObject.ContextReference, "OrgaUnit");
                // Without an org unit, every goal that has any OrgaUnit is matched.
                if (!orgaUnit.IsEmpty)
                    where += "OrgaUnit CONTAINS '" + orgaUnit.ToString() + "' ";
                else
                {
                    where += "OrgaUnit IS NOT NULL ";
                }
            }
            else
            {
                AlfaReference orgaUnit = Cntx.GetRefValue(anObject.ContextReference, "OrgaUnit");
                if (!orgaUnit.IsEmpty)
                {
                    AlfaSql strat = new AlfaSql("Strategy", "", "Name");
                    strat.Where = "OrgaUnit CONTAINS '" + orgaUnit.ToString() + "' ";
                    // The strategy query matches both the year and the org unit.
                    strat.Where = "(AND Year LIKE '" + iYear.ToString() + "' " + strat.Where + ")";
                    AlfaDataSet ds = Cntx.GetDataSet(strat);
                    // If the unit has no strategies for that year, the method returns without
                    // assigning a data set, so the grid keeps its previous content.
                    if (ds.Count == 0)
                    {
                        return;
                    }
                    where += "Strategy CONTAINSOR '" + ds.GetRowsReferences().ToCommaString() + "' ";
                }
                else
                {
                    where += "Strategy IS NOT NULL ";
                }
            }

            string sSql = (string)Cntx.GetStrValue(anObject.ContextReference, "Name");
            // The name filter goes through AlfaSql.GetSqlString and is added only when the result
            // is non-empty.
            sSql = AlfaSql.GetSqlString(sSql);
            if (sSql != "")
            {
                where += "Name like '" + sSql + "'";
            }

            AlfaReference respOrganization = Cntx.GetRefValue(anObject.ContextReference, "RespOrgaUnit");
            if (!respOrganization.IsEmpty)
                where += " ResponsibleOrganization CONTAINS '" + respOrganization + "' ";

            AlfaReference respUser = Cntx.GetRefValue(anObject.ContextReference, "RespUser");
            if (!respUser.IsEmpty)
                where += " ResponsibleUser CONTAINS '" + respUser + "' ";

            sSql = Cntx.GetStrValue(anObject.ContextReference, "Status", false);
            sSql = AlfaSql.GetSqlString(sSql);
            if (sSql != "")
            {
                where += " Status like '" + sSql + "'";
            }

            if (where != "")
                where = "(AND " + where + " )";

            // Same property[:caption[:width]] spec as the other selectors, but only the property
            // names are used here, and captions and widths are ignored.
            AlfaStrArray arrClassShow = new AlfaStrArray(goalClassDef.ShowProperties, ',');
            string showProps = "";
            for (int i = 0; i < arrClassShow.Count; i++)
            {
                AlfaStrArray arrClassShowItem = new AlfaStrArray(arrClassShow[i], ':');
                if (showProps != "")
                    showProps += ",";
                showProps += arrClassShowItem[0];
            }

            AlfaSql goalSql = new AlfaSql(goalClassDef.ClassName, showProps, goalClassDef.SortProperties);
            goalSql.Where = where;

            anObject.DataSet = Cntx.GetDataSet(goalSql);
        }

        public override void GetExplorerNodes(IAlfaExplorer anExplorer, IAlfaExplNode aNode)
        {
        }

        #endregion

        // GET ControlData

        [AlfaMethod("ViewHandler", "OnGetControlData")]
        public virtual void OnGetStatusSet(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                // The status list is built for the "Goal" class from the view's context.
                aCtrl.DataSet = ArtifactManager.CreateStatusDataSet(Cntx, aView.ContextReference, "Goal", true, true);
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e);
            }
        }

        [AlfaMethod("ViewHandler", "OnGetControlData")]
        public virtual void OnGetHierarchyType(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                string selType = Cntx.GetStrValue(aView.ContextReference, "Hierarchy");

                aCtrl.DataSet = Cntx.CreateDataSet("Name", "Name");

                // Each goal type becomes one row. If no hierarchy has been chosen yet, the first
                // type is stored in the context and selected, so the search gets organizational
                // goals by default.
                for (int i = 0; i < goalTypes.Count; i++)
                {
                    aCtrl.DataSet.AddRow(goalTypes[i]);
                    if ((i == 0) && (selType == ""))
                    {
                        Cntx.PutValue(aView.ContextReference, "Hierarchy", goalTypes[i]);
                        aCtrl.DataSet.Select(0, true);
                    }
                    else if (selType == goalTypes[i])
                    {
                        aCtrl.DataSet.Select(i, true);
                    }
                }
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e);
            }
        }

        [AlfaMethod("ViewHandler", "OnGetControlData")]
        public void OnGetYears(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                // An unset year defaults to the current year, but it is written into the context
                // only if it falls inside the listed range.
                int iSelYear = Cntx.GetIntValue(aView.ContextReference, "Year");
                if (iSelYear == int.MinValue)
                {
                    iSelYear = DateTime.Today.Year;
                }

                DateTime dtYear = DateTime.Today.AddYears(-ValueManager30.YearGap);
                // The list starts with a blank row, followed by 2 × YearGap years beginning
                // YearGap years back. For example, with YearGap 3 and current year Y, the list is
                // blank, then Y-3 through Y+2.
                AlfaDataSet ds = Cntx.CreateDataSet("", "");
                ds.AddColumn("Year", AlfaValueType.Unknown);
                ds.AddEmptyRow();
                int YearGap = (ValueManager30.YearGap * 2);
                for (int i = 0; i < YearGap; i++)
                {
                    ds.AddEmptyRow().Values[0].Set(dtYear.Year.ToString());
                    if (dtYear.Year == iSelYear)
                    {
                        ds.Select(ds.Count - 1, true);
                        Cntx.PutValue(aView.ContextReference, "Year", dtYear.Year);
                    }
                    dtYear = dtYear.AddYears(1);
                }

                aCtrl.DataSet = ds;
                // The control value is set even when the selected year lies outside the listed
                // range and no row was selected.
                aCtrl.Data = iSelYear.ToString();
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e);
            }
        }
    }
}
