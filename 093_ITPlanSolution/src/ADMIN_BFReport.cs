/*
 * Builds a report dataset with one row per business function, counting users whose last login
 * falls within the last 3, 6 and 12 months, split into named and anonym columns, plus a totals
 * row. Each row's profile references filter a user query, and each matching user is counted in
 * exactly one period bucket. The first OnGetData call after construction only sets bInit and
 * returns; later calls build the data. AdjoinProfile and IncrementFunctionCount read the column
 * indices that OnGetDataSet stores in fields, so they depend on it having run first.
 */
using System;
using System.Data;
using System.Drawing;
using QuanoLix;
using AlfaCore;
using PrideRen;
using ObdaLix;


namespace ITPlanSolution
{
    #region ADMIN_BFReport
    [AlfaClass("PresentationObjectHandler")]
    public class ADMIN_BFReport : AlfaExecutable
    {
        /// <summary>
        /// Set by the first OnGetDataSet call, which returns without assigning any dataset; only
        /// later calls build the report.
        /// </summary>
        private bool bInit = false;

        private AlfaDataSet ds;
        /// <summary>
        /// Column indices of the three named counters, filled in by OnGetDataSet; each anonym
        /// counter sits at the next index. They stay -1 until the dataset has been built.
        /// </summary>
        private int col3m = -1;
        private int col6m = -1;
        private int col12m = -1;

        public ADMIN_BFReport()
        {
        }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public void OnGetDataSet(AlfaPresentationDataSet anObject)
        {
            try
            {
                if (bInit == false)
                {
                    bInit = true;
                    return;
                }

                AlfaSql fSql = new AlfaSql("ALFA_USERPROFILE", "NAME");
                AlfaDataSet dsProf = Cntx.GetDataSet(fSql);

                ds = this.Cntx.CreateDataSet("", "");
                // Column order matters: each anonym column must directly follow its named column
                // and the six counters must be consecutive, because the code below addresses
                // anonym cells as named index + 1 and the users buckets as index - col3m.
                ds.AddColumn("funs", AlfaValueType.String, false);
                ds.AddColumn("profiles", AlfaValueType.ReferenceArray, false);
                ds.AddColumn("3m_named", AlfaValueType.Integer, false);
                ds.AddColumn("3m_anonym", AlfaValueType.Integer, false);
                ds.AddColumn("6m_named", AlfaValueType.Integer, false);
                ds.AddColumn("6m_anonym", AlfaValueType.Integer, false);
                ds.AddColumn("12m_named", AlfaValueType.Integer, false);
                ds.AddColumn("12m_anonym", AlfaValueType.Integer, false);

                this.col3m = ds.Columns.IndexOf("3m_named");
                this.col6m = ds.Columns.IndexOf("6m_named");
                this.col12m = ds.Columns.IndexOf("12m_named");

                DateTime d3m, d6m, d12m;
                DateTime now = DateTime.Now;

                // AddMonths keeps the time of day; because the comparisons below are inclusive, a
                // login exactly on a boundary falls into the narrower period.
                d3m = now.AddMonths(-3);
                d6m = now.AddMonths(-6);
                d12m = now.AddMonths(-12);

                // One set of user references per counter column, in column order: 0/1 are 3-month
                // named/anonym, 2/3 are 6-month, 4/5 are 12-month; these feed the totals row.
                AlfaRefArray[] users = new AlfaRefArray[6] { new AlfaRefArray(), new AlfaRefArray(), 
                                                             new AlfaRefArray(), new AlfaRefArray(), 
                                                             new AlfaRefArray(), new AlfaRefArray()  };

                for (int i = 0; i < ds.Count; i++)
                {
                    AlfaRefArray profs = ds.GetRefArray(i, "profiles");

                    fSql = new AlfaSql(AlfaUser.AlfaClass, "LASTLOGIN,TYPE", "");
                    // Fetches users of either counted type whose last login lies in the last 12
                    // months and whose PROFILES match, via ContainsOR, this row's profile list
                    // passed as a comma-separated string.
                    fSql.Where = "(AND (OR TYPE = " + ((int) UserType.NamedUser).ToString() + " TYPE = " + ((int) UserType.x_alfacollab).ToString() + 
                        ")  LASTLOGIN >= '" + Cntx.GetDateSqlString(d12m) + "'  LASTLOGIN <= '" + Cntx.GetDateSqlString(now) +
                        "'  PROFILES ContainsOR '" + profs.ToCommaString() + "')";

                    AlfaDataSet users2 = Cntx.GetDataSet(fSql);
                    
                    for (int j = 0; j < users2.Count; j++)
                    {
                        DateTime lastLogin = users2.GetDate(j, "LASTLOGIN");
                        
                        // Users with no recorded login come back as DateTime.MinValue and are not
                        // counted.
                        if (lastLogin == DateTime.MinValue) continue;

                        int positionInDs = -1;

                        // Any other user type leaves positionInDs at -1, so the user is skipped.
                        switch ((UserType) users2.GetInt(j, "TYPE"))
                        {
                            case UserType.NamedUser:
                            {
                                // Buckets are exclusive and checked narrowest first: a login 4
                                // months ago fails the 3-month test, passes the 6-month test, and
                                // is counted only in the 6-month column, not also in the 12-month
                                // one.
                                if (d3m <= lastLogin && lastLogin <= now)
                                    positionInDs = col3m;
                                else
                                    if (d6m <= lastLogin && lastLogin <= now)
                                        positionInDs = col6m;
                                    else
                                        if (d12m <= lastLogin && lastLogin <= now)
                                            positionInDs = col12m;

                                break;
                            }

                            case UserType.x_alfacollab:
                            {
                                // Same period test as for NamedUser, shifted one column right to
                                // the anonym counters.
                                if (d3m <= lastLogin && lastLogin <= now)
                                    positionInDs = col3m + 1;
                                else
                                    if (d6m <= lastLogin && lastLogin <= now)
                                        positionInDs = col6m + 1;
                                    else
                                        if (d12m <= lastLogin && lastLogin <= now)
                                            positionInDs = col12m + 1;
                                
                                break;
                            }
                        }

                        if (positionInDs != -1)
                        {
                            // positionInDs - col3m maps a counter column to its users bucket; e.g.
                            // with col3m = 2, the 6-month anonym column 5 maps to users[3].
                            users[positionInDs - col3m].Adjoin(users2[j].Reference);

                            // Per-row count: a user whose profiles match several rows is counted
                            // once in each of those rows.
                            AlfaIntValue val = (AlfaIntValue) ds[i].Values[positionInDs];
                            val.Datum = val.Datum + 1;
                        }
                    }
                }

                ///////////////////////////////////// INFO

                Font hdrFont = ds.GetFont(DSStyle.BoldFont);
                Font txtFont = ds.GetFont(DSStyle.TextFont);

                ds.Info = new AlfaDataSetInfo();
                // Header layout: one group holding the Business Function column, then one group
                // per period, each with Named and Anonymous sub-columns of width 20.
                AlfaDataSetColInfo colInfo = ds.Info.CreateColInfo("", -1);
                colInfo.CreateColInfo(SolTr.Translate("Business Function"), ds.Columns.IndexOf("funs"), 80);
                colInfo.CaptionFont = hdrFont;
                colInfo.TextFont = txtFont;

                AlfaDataSetColInfo mailColInfo = ds.Info.CreateColInfo(SolTr.Translate("Last 3 Months"), -1);
                mailColInfo.CaptionFont = hdrFont;
                mailColInfo.TextFont = txtFont;
                mailColInfo.CreateColInfo(SolTr.Translate("Named"), this.col3m, 20);
                mailColInfo.CaptionFont = hdrFont;
                mailColInfo.TextFont = txtFont;
                mailColInfo.CreateColInfo(SolTr.Translate("Anonymous"), this.col3m + 1, 20);
                mailColInfo.CaptionFont = hdrFont;
                mailColInfo.TextFont = txtFont;

                mailColInfo = ds.Info.CreateColInfo(SolTr.Translate("Last 6 Months"), -1);
                mailColInfo.CaptionFont = hdrFont;
                mailColInfo.TextFont = txtFont;
                mailColInfo.CreateColInfo(SolTr.Translate("Named"), this.col6m, 20);
                mailColInfo.CaptionFont = hdrFont;
                mailColInfo.TextFont = txtFont;
                mailColInfo.CreateColInfo(SolTr.Translate("Anonymous"), this.col6m + 1, 20);
                mailColInfo.CaptionFont = hdrFont;
                mailColInfo.TextFont = txtFont;

                mailColInfo = ds.Info.CreateColInfo(SolTr.Translate("Last 12 Months"), -1);
                mailColInfo.CaptionFont = hdrFont;
                mailColInfo.TextFont = txtFont;
                mailColInfo.CreateColInfo(SolTr.Translate("Named"), this.col12m, 20);
                mailColInfo.CaptionFont = hdrFont;
                mailColInfo.TextFont = txtFont;
                mailColInfo.CreateColInfo(SolTr.Translate("Anonymous"), this.col12m + 1, 20);
                mailColInfo.CaptionFont = hdrFont;
                mailColInfo.TextFont = txtFont;

                // Sorting happens before the spacer and totals rows are added, so those two rows
                // stay at the bottom.
                ds.Sort(false);

                ds.AddEmptyRow();
                // Totals row: each cell takes the Count of the matching users bucket, not a sum of
                // the column above it.
                AlfaDataSetRow sumRow = ds.AddEmptyRow();
                sumRow.RowInfo = DSStyle.BlueInfo;
                sumRow.RowInfo.Font = hdrFont;
                sumRow.Values[0].Set("Number of Users");
                sumRow.Values[this.col3m].Set(users[0].Count);
                sumRow.Values[this.col3m + 1].Set(users[1].Count);
                sumRow.Values[this.col6m].Set(users[2].Count);
                sumRow.Values[this.col6m + 1].Set(users[3].Count);
                sumRow.Values[this.col12m].Set(users[4].Count);
                sumRow.Values[this.col12m + 1].Set(users[5].Count);

                // Reached only on success; on an exception the message goes to ErrorState and no
                // dataset is assigned.
                anObject.DataSet = ds;
            }
            catch (Exception exc)
            {
                anObject.ErrorState.SetError(exc.Message);
            }
        }

        /// <summary>
        /// Ensures a row exists for each business function in bFuns and adds aProfile to that row's
        /// profiles list. A new row gets the function name in column 0 and all six counters set to
        /// 0, so col3m, col6m and col12m must already hold real indices.
        /// </summary>
        private void AdjoinProfile(AlfaDataSet ds, AlfaStrArray bFuns, AlfaReference aProfile)
        {
            for (int i = 0; i < bFuns.Count; i++)
            {
                AlfaDataSetRow row = ds.FindRowByValue("funs", bFuns[i]);

                if (row == null)
                {
                    row = ds.AddEmptyRow();
                    row.Values[0].Set(bFuns[i]);
                    row.Values[this.col3m].Set(0);
                    row.Values[this.col3m + 1].Set(0);
                    row.Values[this.col6m].Set(0);
                    row.Values[this.col6m + 1].Set(0);
                    row.Values[this.col12m].Set(0);
                    row.Values[this.col12m + 1].Set(0);
                }

                ((AlfaRefCValue) row.Values[ds.Columns.IndexOf("profiles")]).Add(aProfile);
            }
        }

        /// <summary>
        /// Adds one to column col of the row whose first column equals each name in funs; names
        /// that have no row are ignored.
        /// </summary>
        private void IncrementFunctionCount(AlfaStrArray funs, AlfaDataSet ds, int col)
        {
            for (int i = 0; i < funs.Count; i++)
            {
                AlfaDataSetRow row = ds.FindRowByValue(0, new AlfaStrValue(funs[i]));

                if (row != null)
                {
                    ((AlfaIntValue) row.Values[col]).Datum++;
                }
            }
        }

        #endregion
    }
}
