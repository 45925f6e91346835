/*
 * Builds the project ranking table for a project group or bucket. The presentation handler asks
 * ProjectPrioritizationManager for the prioritization scheme chosen in the context, then for a
 * dataset with one row per project. The manager queries the projects and their stored ProjectRank
 * records, scores each project against the scheme's weights through EvaluationManager, and stores
 * a weighted average. SetRanking then numbers the rows by that average and moves rows with a
 * manual rank to their chosen position, using ProjectManualRankingComparer to split manual rows
 * from calculated ones first. Throughout, the integer int.MinValue is treated as "no rank".
 */
using System;
using System.Collections.Generic;
using System.Text;
using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class PRJG_PrioritizationDataSet : AlfaExecutable
    {
        public PRJG_PrioritizationDataSet()
            : base()
        {
        }


        #region Events

        /// <summary>
        /// Builds the dataset with indicator columns included and also stores it in the object's
        /// Globals under RankingDataSet. Any exception is recorded on the object's ErrorState
        /// instead of propagating.
        /// </summary>
        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                ProjectPrioritizationManager manager = new ProjectPrioritizationManager(Cntx);
                PrioScheme scheme = manager.GetSchemeFromContext(anObject.ContextReference);
                AlfaDataSet ds = manager.CreatePrioritizationDataSet(anObject.BaseReference, scheme, true);
                anObject.DataSet = ds;
                anObject.Globals["RankingDataSet"] = anObject.DataSet;
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex);
            }
        }


        #endregion

        #region Methods

        /// <summary>
        /// Same lookup as the manager's GetVisualization: the evaluation type is tried before the
        /// indicator type, and a type without icons counts as none.
        /// </summary>
        private IndicatorVisualization GetVisualization(PrioWeight aWeight, EvaluationManager evm)
        {
            IndicatorVisualization vis = evm.GetEvaluationType(aWeight.TypeRef);
            if (vis == null)
                vis = evm.GetIndicatorType(aWeight.TypeRef);
            if (vis != null && !vis.HasIcons())
                vis = null;
            return vis;
        }

        /// <summary>
        /// Same ranking steps as the manager's SetRanking, where the worked example is given.
        /// </summary>
        private void SetRanking(AlfaDataSet ds)
        {
            if (ds.GetColIndex("Average") != -1)
            {
                ds.SortColumns.Clear();
                ds.SortColumns.Add("Average");
                ds.Sort(true);
                ds.SortColumns.Clear();
                ds.CurrentSortColumn = "";
            }

            for (int i = 0; i < ds.Count; i++)
            {
                ds.SetValue(i, "RankingCalculated", i + 1);
            }

            ProjectManualRankingComparer comparer = new ProjectManualRankingComparer(ds);
            ds.Rows.Sort(comparer);
            int colIndex = ds.Columns.IndexOf("RankingManually");
            AlfaDataSetRowArray manualRows = new AlfaDataSetRowArray(ds.Rows.Count);
            for (int i = ds.Count - 1; i >= 0; i--)
            {
                AlfaDataSetRow row = ds[i];
                if (row.GetInt(colIndex) == int.MinValue)
                    break;
                manualRows.Insert(0, row);
                ds.Rows.RemoveAt(i);
            }
            AlfaDataSetRowArray rows = ds.Rows;
            int startIndex = 0;
            for (int i = 0; i < manualRows.Count; i++)
            {
                AlfaDataSetRow row = manualRows[i];
                int rankValue = row.GetInt(colIndex);
                if (rankValue <= 1)
                {
                    rows.Insert(startIndex, row);
                    startIndex++;
                    continue;
                }
                if (rankValue > ds.Rows.Count)
                {
                    rows.Add(row);
                    continue;
                }
                rows.Insert(rankValue - 1, row);
            }
        }

        #endregion
    }

    /// <summary>
    /// Orders rows without a manual rank (int.MinValue) first, sorted by calculated rank, and
    /// manually ranked rows last, sorted by manual rank. A null row sorts before any other row.
    /// </summary>
    public class ProjectManualRankingComparer : IComparer<AlfaDataSetRow>
    {
        private AlfaDataSet ds;
        /// <summary>
        /// Column indexes are looked up once. An index of -1 means the column is absent, and the
        /// matching values then stay int.MinValue in Compare.
        /// </summary>
        private int cCalculated;
        private int cManually;

        public ProjectManualRankingComparer(AlfaDataSet aDS)
        {
            ds = aDS;
            cCalculated = ds.Columns.IndexOf("RankingCalculated");
            cManually = ds.Columns.IndexOf("RankingManually");
        }

        public int Compare(AlfaDataSetRow row1, AlfaDataSetRow row2)
        {
            if (row1 == row2)
                return 0;
            if (row1 == null)
                return -1;
            if (row2 == null)
                return 1;
            int man1 = int.MinValue;
            int man2 = int.MinValue;
            int calc1 = int.MinValue;
            int calc2 = int.MinValue;
            if (cManually != -1)
            {
                man1 = row1.GetInt(cManually);
                man2 = row2.GetInt(cManually);
            }
            if (cCalculated != -1)
            {
                calc1 = row1.GetInt(cCalculated);
                calc2 = row2.GetInt(cCalculated);
            }
            // When neither row has a manual rank, the calculated ranks decide. If
            // RankingCalculated is absent, both values are int.MinValue and the rows compare
            // equal.
            if (man1 == int.MinValue && man2 == int.MinValue)
            {
                if (calc1 < calc2)
                    return -1;
                if (calc1 > calc2)
                    return 1;
                return 0;
            }
            // A row without a manual rank sorts ahead of a manually ranked one. This groups every
            // manual row at the end, where SetRanking collects them.
            if (man1 == int.MinValue)
                return -1;
            if (man2 == int.MinValue)
                return 1;
            if (man1 < man2)
                return -1;
            if (man1 > man2)
                return 1;
            return 0;
        }
    }

    /// <summary>
    /// Queries and prepares project data for a ProjectGroup or Bucket reference. The context passed
    /// in is its only state, and every query goes through it.
    /// </summary>
    public class ProjectPrioritizationManager
    {
        #region Fields

        protected IAlfaContext cntx;

        #endregion

        public ProjectPrioritizationManager(IAlfaContext aCntx)
        {
            cntx = aCntx;
        }

        public IAlfaContext Cntx
        {
            get { return cntx; }
        }

        /// <summary>
        /// Returns the projects of a group with the requested comma-separated show and sort
        /// properties. Returns null when the reference is neither a ProjectGroup nor a Bucket.
        /// </summary>
        public AlfaDataSet GetGroupProjects(AlfaReference aGroupRef, string aShowProps, string aSortProps)
        {
            string className = Cntx.GetClassName(aGroupRef);
            AlfaDataSet ds = null;
            switch (className)
            {
                case "ProjectGroup":
                    {
                        AlfaSql sql = new AlfaSql("Project", aShowProps, aSortProps);
                        // A group's projects are matched through their ProjectGroups property.
                        sql.Where = "(AND Type = 'Project' ProjectGroups ContainsOR " + aGroupRef.ToSqlString() + ")";
                        ds = Cntx.GetDataSet(sql);
                    }
                    break;
                case "Bucket":
                    {
                        // Bucket projects come through a join on ProjectBucketAllocation. Every
                        // requested property therefore needs the Project. prefix, and the
                        // allocation column is added from the joined class.
                        AlfaStrArray showList = new AlfaStrArray(aShowProps, ',');
                        showList.Adjoin("BusinessCase");
                        AlfaStrArray sortList = new AlfaStrArray(aSortProps, ',');
                        showList.AddPrefix("Project.");
                        showList.Add("ProjectBucketAllocation.Allocation");
                        sortList.AddPrefix("Project.");
                        AlfaSql sql = new AlfaSql("Project", showList.ToCommaString(), sortList.ToCommaString());
                        sql.Join = "INNERJOIN ProjectBucketAllocation ON ProjectBucketAllocation.Project = Project.REFSTR";
                        sql.Where = String.Format("(AND Project.Type = 'Project' ProjectBucketAllocation.Bucket = '{0}')", aGroupRef);
                        ds = Cntx.GetDataSet(sql);
                        ds.RenameColumn("ProjectBucketAllocation.Allocation", "Allocation");
                        ds.RenameColumn("Project.BusinessCase", "BusinessCase");
                        // Strips the remaining Project. prefixes, so Project.Name becomes Name.
                        // Names without a dot, or whose first part differs, are left alone.
                        for (int i = 0; i < ds.Columns.Count; i++)
                        {
                            AlfaStrArray names = new AlfaStrArray(ds.Columns[i], '.');
                            if (names.Count == 2 && names[0] == "Project")
                                ds.RenameColumn(ds.Columns[i], names[1]);
                        }
                    }
                    break;
            }
            return ds;
        }

        /// <summary>
        /// Builds the ranking table: one row per project, keyed by project reference, holding name,
        /// per-weight columns, average, both ranks, the ProjectRank record and its comment. With an
        /// empty scheme there is no Average column, so RankingCalculated follows the query's name
        /// order.
        /// </summary>
        public AlfaDataSet CreatePrioritizationDataSet(AlfaReference aGroupRef, PrioScheme aScheme, bool bCreateIndicatorColumns)
        {
            string className = Cntx.GetClassName(aGroupRef);
            AlfaDataSet ds = null;
            AlfaDataSet dsRanking = null;
            switch (className)
            {
                case "ProjectGroup":
                    {
                        AlfaSql sql = new AlfaSql("Project", "Name", "Name");
                        sql.Where = "(AND Type = 'Project' ProjectGroups CONTAINSOR " + aGroupRef.ToSqlString() + ")";
                        ds = Cntx.GetDataSet(sql);
                        // The ProjectRank records of this group hold the manual ranks merged in
                        // below.
                        sql = new AlfaSql("ProjectRank", "Project,Group,Rank,Comment");
                        sql.Where = "Group Contains " + aGroupRef.ToSqlString();
                        dsRanking = Cntx.GetDataSet(sql);
                    }
                    break;
                case "Bucket":
                    {
                        AlfaSql sql = new AlfaSql("Project", "Project.Name", "Project.Name");
                        sql.Join = "INNERJOIN ProjectBucketAllocation ON ProjectBucketAllocation.Project = Project.REFSTR";
                        sql.Where = String.Format("(AND Project.Type = 'Project' ProjectBucketAllocation.Bucket = '{0}')", aGroupRef);
                        ds = Cntx.GetDataSet(sql);
                        // Renamed so that both branches expose the name as Name for the row loop.
                        ds.RenameColumn("Project.Name", "Name");
                        sql = new AlfaSql("ProjectRank", "Project,Group,Rank,Comment");
                        sql.Where = "Group Contains " + aGroupRef.ToSqlString();
                        dsRanking = Cntx.GetDataSet(sql);
                    }
                    break;
            }
            EvaluationManager evm = new EvaluationManager(Cntx);
            evm.ComputeIndicators = true;
            AlfaDataSet ret = Cntx.CreateDataSet("", "");
            ret.AddColumn("Name", AlfaValueType.String, false);
            ret.AddColumn("RankingCalculated", AlfaValueType.Integer, false);
            ret.AddColumn("RankingManually", AlfaValueType.Integer, false);
            // RankRef holds the ProjectRank record behind a manual rank and gets no column info.
            ret.AddColumn("RankRef", AlfaValueType.Reference, false);
            ret.AddColumn("Comment", AlfaValueType.Text, false);
            AlfaDataSetInfo info = new AlfaDataSetInfo();
            ret.Info = info;
            info.CreateColInfo(SolTr.Translate("Name"), ret.GetColIndex("Name"), 40);
            int width = 10;
            if (!aScheme.IsEmpty)
            {
                if (bCreateIndicatorColumns)
                {
                    // Each scheme weight gets a column named after its type reference. Types with
                    // icons get a text column shown as progress; other types get a real column.
                    // The cell loop below calls GetVisualization again, so both places agree on
                    // the value type.
                    for (int i = 0; i < aScheme.Weights.Count; i++)
                    {
                        PrioWeight weight = aScheme.Weights[i];
                        string colName = weight.TypeRef.ToString();
                        if (GetVisualization(weight, evm) != null)
                        {
                            ret.AddColumn(colName, AlfaValueType.String, false);
                            info.CreateColInfo(weight.Name, ret.GetColIndex(colName), width).SubType = AlfaDataSetColSubType.Progress;
                        }
                        else
                        {
                            ret.AddColumn(colName, AlfaValueType.Real, false);
                            info.CreateColInfo(weight.Name, ret.GetColIndex(colName), width);
                        }
                    }
                }
                ret.AddColumn("Average", AlfaValueType.Real, false);
                info.CreateColInfo(SolTr.Translate("Average"), ret.GetColIndex("Average"), width);
            }
            info.CreateColInfo(SolTr.Translate("Ranking Calculated"), ret.GetColIndex("RankingCalculated"), width);
            info.CreateColInfo(SolTr.Translate("Ranking Manually"), ret.GetColIndex("RankingManually"), width);
            info.CreateColInfo(SolTr.Translate("Comment"), ret.GetColIndex("Comment"), width);
            for (int i = 0; i < ds.Count; i++)
            {
                // Rows are keyed by project reference so that the ranking merge below can find
                // them with Rows.IndexOf.
                AlfaReference projRef = ds[i].Reference;
                AlfaDataSetRow row =
                    ret.AddEmptyRow(projRef);
                ret.SetValue(row, "Name", ds.GetString(i, "Name"));
                if (!aScheme.IsEmpty)
                {
                    // Indicators are computed per project and reduced to one value per scheme
                    // weight.
                    AlfaDataSet indicators = evm.CreateIndicatorDataSet(projRef, true, null);
                    PrioValueArray values = aScheme.GetValues(projRef, indicators);
                    if (bCreateIndicatorColumns)
                    {
                        for (int j = 0; j < values.Count; j++)
                        {
                            PrioValue val = values[j];
                            string colName = val.Weight.TypeRef.ToString();
                            IndicatorVisualization vis = GetVisualization(val.Weight, evm);
                            if (vis != null)
                            {
                                // An icon type yields a picture name, stored with an Icon: prefix.
                                // If the name is empty, the value is written with N2 instead, so
                                // 3.456 shows as 3.46 with current-culture separators.
                                string picName = vis.GetIndicatorPicture(val.Value);
                                if (picName != "")
                                    picName = "Icon:" + picName;
                                else
                                    picName = val.Value.ToString("N2");
                                ret.SetValue(row, colName, picName);
                            }
                            else
                            {
                                ret.SetValue(row, colName, val.Value);
                            }
                        }
                    }
                    // This weighted average is the score that SetRanking sorts on.
                    double average = values.GetWeightingAverage(false);
                    ret.SetValue(row, "Average", average);
                }
            }
            // Merges stored manual ranks. Records without a rank, or for a project not in the
            // table, are skipped. When a project has several records, the last one read wins.
            for (int i = 0; i < dsRanking.Count; i++)
            {
                string comment = dsRanking.GetString(i, "Comment");
                AlfaReference rankRef = dsRanking[i].Reference;
                AlfaReference projRef = dsRanking.GetReference(i, "Project");
                int rank = dsRanking.GetInt(i, "Rank");
                if (rank != int.MinValue)
                {
                    int index = ret.Rows.IndexOf(projRef);
                    if (index != -1)
                    {
                        ret.SetValue(index, "RankingManually", rank);
                        ret.SetValue(index, "RankRef", rankRef);
                        ret.SetValue(index, "Comment", comment);
                    }
                }
            }
            SetRanking(ret);
            return ret;
        }

        /// <summary>
        /// Numbers rows by Average, then places manually ranked rows at their rank. Example: A, B,
        /// C, D have calculated ranks 1 to 4, D has manual rank 1 and B has manual rank 3. The
        /// comparer gives A, C, D, B. D and B are taken off the end, leaving A, C. D (rank 1) goes
        /// to the front, giving D, A, C. B (rank 3) is inserted at index 2, giving D, A, B, C.
        /// </summary>
        private void SetRanking(AlfaDataSet ds)
        {
            if (ds.GetColIndex("Average") != -1)
            {
                ds.SortColumns.Clear();
                ds.SortColumns.Add("Average");
                ds.Sort(true);
                // Sort columns are cleared again after sorting, so the returned dataset carries no
                // sort setting.
                ds.SortColumns.Clear();
                ds.CurrentSortColumn = "";
            }

            // RankingCalculated is the 1-based position after the Average sort, or the incoming
            // order when there is no Average column.
            for (int i = 0; i < ds.Count; i++)
            {
                ds.SetValue(i, "RankingCalculated", i + 1);
            }

            ProjectManualRankingComparer comparer = new ProjectManualRankingComparer(ds);
            ds.Rows.Sort(comparer);
            int colIndex = ds.Columns.IndexOf("RankingManually");
            AlfaDataSetRowArray manualRows = new AlfaDataSetRowArray(ds.Rows.Count);
            // Walks back from the end, collecting manual rows until the first row without a manual
            // rank. Inserting each at index 0 keeps them in ascending manual rank.
            for (int i = ds.Count - 1; i >= 0; i--)
            {
                AlfaDataSetRow row = ds[i];
                if (row.GetInt(colIndex) == int.MinValue)
                    break;
                manualRows.Insert(0, row);
                ds.Rows.RemoveAt(i);
            }
            AlfaDataSetRowArray rows = ds.Rows;
            int startIndex = 0;
            for (int i = 0; i < manualRows.Count; i++)
            {
                AlfaDataSetRow row = manualRows[i];
                int rankValue = row.GetInt(colIndex);
                // Ranks of 1 or less go to the front in their collected order. startIndex stops
                // several such rows from reversing each other.
                if (rankValue <= 1)
                {
                    rows.Insert(startIndex, row);
                    startIndex++;
                    continue;
                }
                // The row count grows with each insertion, so a rank beyond the current end
                // appends the row.
                if (rankValue > ds.Rows.Count)
                {
                    rows.Add(row);
                    continue;
                }
                // Otherwise the row lands at index rank minus one, pushing the later rows down.
                rows.Insert(rankValue - 1, row);
            }
        }

        /// <summary>
        /// Returns the visualization for a weight's type, trying the evaluation type before the
        /// indicator type. A type without icons yields null, which callers treat as a plain numeric
        /// column.
        /// </summary>
        private IndicatorVisualization GetVisualization(PrioWeight aWeight, EvaluationManager evm)
        {
            IndicatorVisualization vis = evm.GetEvaluationType(aWeight.TypeRef);
            if (vis == null)
                vis = evm.GetIndicatorType(aWeight.TypeRef);
            if (vis != null && !vis.HasIcons())
                vis = null;
            return vis;
        }

        /// <summary>
        /// Returns the scheme selected in the context. The context's SchemeWeighting XML holds
        /// scheme copies. If it contains the selected scheme, that copy is used and synchronized
        /// with the stored scheme; otherwise the stored scheme is read. With no selection, a new
        /// PrioScheme that was never read is returned.
        /// </summary>
        public PrioScheme GetSchemeFromContext(AlfaReference aContextReference)
        {
            AlfaReference selScheme = Cntx.GetRefValue(aContextReference, "CurrentScheme");
            PrioScheme prScheme = new PrioScheme(Cntx);
            if (!selScheme.IsEmpty)
            {
                string xml = Cntx.GetStrValue(aContextReference, "SchemeWeighting");
                PrioSchemeArray arr = PrioScheme.ReadSchemeArray(Cntx, xml);
                int index = arr.IndexOf(selScheme);
                if (index != -1)
                {
                    prScheme = arr[index];
                    prScheme.Synchronize(selScheme);
                }
                else
                    prScheme.Read(selScheme);
            }
            return prScheme;
        }
    }
}
