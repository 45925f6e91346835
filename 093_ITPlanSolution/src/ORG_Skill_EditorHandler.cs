/*
 * Monthly grid editor for the skill offers of one organization unit over a period passed in view
 * globals. OnEnterView reads the period and unit and shows a caption. OnGetDataSet builds dsRes
 * once and caches it: one row per skill, one Real column per month, and headers grouped by year,
 * filled from existing SkillOffer rows. On confirmation, OnExitView handles every changed row. It
 * deletes that skill's offers within the period, then creates one SkillOffer per month with a
 * defined value, each in its own transaction.
 */
using System;
using System.Text;
using QuanoLix;
using AlfaCore;
using PrideRen;
using MibeNor;
using System.Threading;

namespace ITPlanSolution
{
    [AlfaClass("EditorHandler")]
    public class ORG_Skill_EditorHandler : AlfaExecutable
    {
        /// <summary>
        /// Built on the first presentation request and returned unchanged after that; OnExitView
        /// reads the user's edits from it, so it must have been built first.
        /// </summary>
        private AlfaDataSet dsRes = null;
        private DateTime start = DateTime.MinValue;
        private DateTime end = DateTime.MinValue;
        private AlfaReference orgaUnit = AlfaReference.Empty;

        public ORG_Skill_EditorHandler()
        {
        }

        [AlfaMethod("EditorHandler", "OnEnterView")]
        public virtual void OnEnterView(IAlfaView aView)
        {
            try
            {
                //avoid checking unique key to prevent multiple creation attempt
                aView.CheckUniqueKey = false;
                
                // The globals must hold a DateTime, a DateTime and an AlfaReference; a missing or
                // mistyped entry throws and goes into the error state.
                start = (DateTime)aView.Globals["SkillOffer_Start"];
                end = (DateTime)aView.Globals["SkillOffer_End"];
                orgaUnit = (AlfaReference)aView.Globals["SkillOffer_OrgaUnit"];

                IAlfaControl uiObj = aView.FindControl("txtOrga");
                if (uiObj != null)
                {
                    uiObj.Data = String.Format(SolTr.Translate("Skill offer for organization {0} in the period {1} - {2}"),
                                    Cntx.ModelSource.GetRefImage(orgaUnit), start.ToShortDateString(), end.ToShortDateString());
                }
            }
            catch (Exception exc)
            {
                aView.ErrorState.Set(exc);
            }
        }
        [AlfaMethod("EditorHandler", "OnGetPresentationData")]
        public virtual void OnGetDataSet(AlfaPresentationDataSet anObject)
        {
            try
            {
                if (dsRes != null)
                {
                    anObject.DataSet = dsRes;
                    return;
                }
                anObject.DataSet = null;

                AlfaSql sql = new AlfaSql("Skill", "Skill.Name,SkillOffer.StartDate,SkillOffer.EndDate,SkillOffer.Count", "Skill.Name");
                sql.Join = "INNERJOIN SkillOffer ON SkillOffer.Skill = Skill.REFSTR";
                sql.Where = "SkillOffer.Organization CONTAINS '" + orgaUnit + "'";
                AlfaDataSet skillRes = Cntx.GetDataSet(sql);

                dsRes = Cntx.CreateDataSet();

                DateTime x = start;
                dsRes.AddColumn("Skill", AlfaValueType.Text, false);
                // A column is added for each month from start while x < end. For example, a start
                // on 15 November and an end on 10 February give November, December and January;
                // the February step (15 February) is not before the end.
                while (x < end)
                {
                    dsRes.AddColumn(x.Year.ToString() + "_" + x.Month.ToString(), AlfaValueType.Real, false);
                    x = x.AddMonths(1);
                }
                dsRes.Info = new AlfaDataSetInfo();
                dsRes.Info.FixedColCount = 1;
                dsRes.Info.Layout = AlfaDataSetLayout.Resizable;

                string[] months = System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat.AbbreviatedMonthNames;
                x = start;
                int year = x.Year;

                // The first header group has an empty caption and holds only Skill; each later
                // group is a year whose children use the culture's abbreviated month names. Index
                // c follows the month columns starting at 1.
                AlfaDataSetColInfo yearCol = dsRes.Info.CreateColInfo("", -1);
                yearCol.CreateColInfo(SolTr.Translate("Skill"), dsRes.GetColIndex("Skill"), 30);
                yearCol = dsRes.Info.CreateColInfo(year.ToString(), -1);
                int c = 1;
                while (x < end)
                {
                    if (x.Year != year)
                    {
                        year = x.Year;
                        yearCol = dsRes.Info.CreateColInfo(year.ToString(), -1);
                    }
                    yearCol.CreateColInfo(months[x.Month - 1], c++, 6).ReadOnly = false;
                    x = x.AddMonths(1);
                }

                sql = new AlfaSql("Skill", "Name", "Name");
                // Every skill gets a row, including skills with no offer for this unit.
                AlfaDataSet skills = Cntx.GetDataSet(sql);

                for (int i = 0; i < skills.Count; i++)
                {
                    dsRes.AddEmptyRow(skills[i].Reference);
                    dsRes.PutValue(dsRes.Count - 1, "Skill", skills.GetString(i, "Name"));

                    for (int j = 0; j < skillRes.Count; j++)
                    {
                        if (skills[i].Reference.Equals(skillRes[j].Reference))
                        {
                            DateTime dateFrom = skillRes.GetDate(j, "SkillOffer.StartDate");
                            DateTime dateTo = skillRes.GetDate(j, "SkillOffer.EndDate");
                            // Offers starting before the period or after its end are ignored.
                            if (dateFrom < start || dateFrom > end)
                            {
                                continue;
                            }

                            x = start;
                            c = 1;
                            // Walks the months from start and puts the offer's Count into the
                            // first month column whose date lies within the offer's dates, then
                            // stops. So each offer fills one cell. For example, with start 1
                            // January, an offer from 1 March to 31 March lands in column 3.
                            while (x < dateTo && c < dsRes.Columns.Count)
                            {
                                if (x >= dateFrom && x <= dateTo)
                                {
                                    dsRes[dsRes.Count - 1][c].Set(skillRes.GetReal(j, "SkillOffer.Count"));
                                    break;
                                }

                                x = x.AddMonths(1);
                                c++;
                            }
                        }
                    }
                }

                anObject.DataSet = dsRes;
            }
            catch (Exception exc)
            {
                anObject.ErrorState.Set(exc);
            }
        }

        [AlfaMethod("EditorHandler", "OnExitView")]
        public virtual void OnExitView(IAlfaView aView, bool bRes)
        {
            if (bRes == false)
            {
                return;
            }

            try
            {
                for (int i = 0; i < dsRes.Count; i++)
                {
                    if (dsRes[i].Changed)
                    {
                        AlfaReference skill = dsRes[i].Reference;

                        AlfaDeleteSql delete = new AlfaDeleteSql("SkillOffer");
                        // Offers of this skill and unit that lie wholly inside the period are
                        // deleted before the grid values are recreated.
                        delete.Where = "(AND Skill CONTAINS '" + skill + "'"
                            + " Organization CONTAINS '" + orgaUnit + "'"
                            + " StartDate >= " + AlfaSql.GetDateSql(start, Cntx.ModelSource.DatabaseDriver)
                            + " EndDate <= " + AlfaSql.GetDateSql(end, Cntx.ModelSource.DatabaseDriver) + ")";
                        Cntx.ModelSource.ExecuteCommandSqlDirect(delete);

                        DateTime x = start;
                        int c = 1;
                        while (x < end)
                        {
                            AlfaValue presence = dsRes[i][c];
                            // Empty cells create nothing, so clearing a cell leaves that month
                            // without an offer after the delete above.
                            if (!presence.Defined())
                            {
                                x = x.AddMonths(1);
                                c++;
                                continue;
                            }

                            double value = ((AlfaRealValue)presence).Datum;
                            // Each offer is created in its own transaction, ended with false if
                            // setting a value throws.
                            Cntx.StartTransaction();
                            bool success = false;
                            try
                            {
                                AlfaInstance presRow = Cntx.CreateInstance("SkillOffer");
                                presRow.PutValue("Skill", skill);
                                presRow.PutValue("Organization", orgaUnit);
                                presRow.PutValue("StartDate", x);
                                // The end is the day before the same day next month; a period
                                // starting on the 1st gives whole calendar months.
                                presRow.PutValue("EndDate", x.AddMonths(1).AddDays(-1));
                                presRow.PutValue("Count", value);
                                success = true;
                            }
                            finally
                            {
                                Cntx.EndTransaction(success);
                            }

                            x = x.AddMonths(1);
                            c++;
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                aView.ErrorState.Set(exc);
            }
        }
    }
}
