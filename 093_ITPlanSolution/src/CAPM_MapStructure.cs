/*
 * Builds a tree of the business capability hierarchy: top-level domains, then for each domain its
 * sub-domains and business functions, down to the depth given by the context's Level value.
 * OnGetData queries the root domains and calls CreateSubRows, which recurses through domains and
 * stops when its level reaches iLevels. The result is handed to the presentation object as a
 * collapsed tree data set. GetAllDataSetRows and CreateLegend are helpers for subclasses such as
 * the evaluation view.
 */
namespace ITPlanSolution
{
    using System;
    using QuanoLix;
    using AlfaCore;
    using PrideRen;
    using System.Drawing;

    /// <summary>
    /// Business capability structure view
    /// </summary>
    [AlfaClass("PresentationObjectHandler")]
    public class CAPM_MapStructure : AlfaExecutable
    {
        /// <summary>
        /// Tree depth. It keeps its previous value, initially 2, when Level cannot be parsed.
        /// </summary>
        protected int iLevels = 2;
        
        public CAPM_MapStructure()
        {
        }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public virtual void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                ((PageableDataSetBasedPO)anObject).DataSet = null;
                string aLevel = Cntx.GetStrValue(anObject.ContextReference, "Level");
                try
                {
                    iLevels = int.Parse(aLevel);
                }
                catch
                { 
                }

                // LevelIDNum only orders the query and is dropped afterwards, and LevelID is
                // merged into the displayed name. The left join supplies the owner group's name
                // and reference, so domains without an owner still appear.
                AlfaSql sql = new AlfaSql("Domain", "Domain.LevelIDNum,Domain.LevelID,Domain.Name,UserGroup.Name,UserGroup.RefStr", "Domain.LevelIDNum");
                sql.Join = "LEFTJOIN UserGroup ON Domain.EvaluationOwner = UserGroup.RefStr";
                sql.Where = "Domain.BelongsTo IS NULL";
                AlfaDataSet ds = Cntx.GetDataSet(sql);
                ds.RemoveColumn("Domain.LevelIDNum");
                ds.JoinColumns("Domain.LevelID,Domain.Name", "Domain.Name");
                ds.Columns[ds.GetColIndex("Domain.Name")] = "Name";
                ds.Columns[ds.GetColIndex("UserGroup.Name")] = "OwnerName";
                ds.Columns[ds.GetColIndex("UserGroup.RefStr")] = "Owner";
                for (int i = 0; i < ds.Count; i++)
                    CreateSubRows(ds[i], 1);
                // The start index is read once, so only the top-level rows present before
                // expansion are expanded, starting from the last one.
                for (int i = ds.Count - 1; i >= 0; i--)
                    ds.ExpandRow(i);
                ds.SortColumns.Clear();
                ds.IsTree = true;
                ds.Info = new AlfaDataSetInfo();
                ds.Info.TreeLevel = iLevels;
                ((PageableDataSetBasedPO)anObject).DataSet = ds;
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }
        
        private void CreateSubRows(AlfaDataSetRow aRow, int aLevel)
        {
            // With iLevels 2, a root's children are added at level 1 and the call for level 2
            // returns, giving two tiers. With 1, only roots remain. A value below 1 is never
            // reached, so recursion goes as deep as the data.
            if (aLevel == iLevels)
                return;

            AlfaSql sql = new AlfaSql("Domain", "Domain.LevelIDNum,Domain.LevelID,Domain.Name,UserGroup.Name,UserGroup.RefStr", "Domain.LevelIDNum");
            sql.Join = "LEFTJOIN UserGroup ON Domain.EvaluationOwner = UserGroup.RefStr";
            sql.Where = "Domain.BelongsTo Contains '" + aRow.Reference?.ToString() + "'";
            AlfaDataSet dsLevels = Cntx.GetDataSet(sql);
            dsLevels.RemoveColumn("Domain.LevelIDNum");
            dsLevels.JoinColumns("Domain.LevelID,Domain.Name", "Domain.Name");
            dsLevels.Columns[dsLevels.GetColIndex("Domain.Name")] = "Name";
            dsLevels.Columns[dsLevels.GetColIndex("UserGroup.Name")] = "OwnerName";
            dsLevels.Columns[dsLevels.GetColIndex("UserGroup.RefStr")] = "Owner";

            sql = new AlfaSql("BusinessFunction", "BusinessFunction.LevelIDNum,BusinessFunction.LevelID,BusinessFunction.Name,UserGroup.Name,UserGroup.RefStr", "BusinessFunction.LevelIDNum");
            sql.Join = "LEFTJOIN UserGroup ON BusinessFunction.EvaluationOwner = UserGroup.RefStr";
            sql.Where = "BusinessFunction.Domain Contains '" + aRow.Reference?.ToString() + "'";
            AlfaDataSet dsFunctions = Cntx.GetDataSet(sql);
            dsFunctions.RemoveColumn("BusinessFunction.LevelIDNum");
            dsFunctions.JoinColumns("BusinessFunction.LevelID,BusinessFunction.Name", "BusinessFunction.Name");
            dsFunctions.Columns[dsFunctions.GetColIndex("BusinessFunction.Name")] = "Name";
            dsFunctions.Columns[dsFunctions.GetColIndex("UserGroup.Name")] = "OwnerName";
            dsFunctions.Columns[dsFunctions.GetColIndex("UserGroup.RefStr")] = "Owner";

            // Sub-domains come first and functions are appended. If both are empty, the row stays
            // a leaf.
            AlfaDataSet ds = null;
            if (dsLevels.Count != 0)
                ds = dsLevels;
            if (dsFunctions.Count != 0)
            {
                if (ds != null)
                    ds.AddDataSet(dsFunctions, false);
                else 
                    ds = dsFunctions;
            }
            if (ds == null)
                return;
            ds.Sort();
            aRow.AddRows(ds.Rows);
            aRow.IsExpanded = false;
            int domClassId = Cntx.GetClassId("Domain");

            for (int i = 0; i < ds.Count; i++)
            {
                // Only domain rows recurse, so business functions are always leaves.
                if(ds[i].Reference.ClassId == domClassId)
                    CreateSubRows(ds[i], aLevel + 1);
            }
        }
               
        /// <summary>
        /// Collects the rows of the tree by calling GetAllChildRows on each top-level row.
        /// </summary>
        protected AlfaDataSetRowArray GetAllDataSetRows(AlfaDataSet ds)
        {
            AlfaDataSetRowArray rows = new AlfaDataSetRowArray();
            for(int i = 0; i < ds.Count; i++)
            {
                if(ds[i].Level == 0)
                    ds[i].GetAllChildRows(rows);
            }
            return rows;
        }

        /// <summary>
        /// Creates the legend of indicators.
        /// </summary>
        /// <param name="anObject">Object.</param>
        protected void CreateLegend(AlfaPresentationObject anObject)
        {
            Font captionFont = new Font("Tahoma", 8, FontStyle.Bold);
            
            // Adds a legend with one vertical three-column group holding a C box for Current and a
            // P box for Plan, matching the column captions used by the evaluation view.
            AlfaPOLegendGroup group = anObject.CreateLegend(110).CreateGroup();
            group.Layout = AlfaPOLegendLayoutType.Vertical;
            group.ColumnCount = 3;
            AlfaPOLegendItem item = group.CreateRectangleWithCaption(SolTr.Translate("Current"), "C", Color.WhiteSmoke, Color.DarkGray, AlfaMilestoneShape.Rectangle);
            item.CaptionFont = captionFont;
            item.RectangleSize = new Size(40, 0);

            item = group.CreateRectangleWithCaption(SolTr.Translate("Plan"), "P", Color.WhiteSmoke, Color.DarkGray, AlfaMilestoneShape.Rectangle);
            item.CaptionFont = captionFont;
            item.RectangleSize = new Size(40, 0);
        }

    }
}
