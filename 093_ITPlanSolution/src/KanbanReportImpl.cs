/*
 * Adapts the matrix report to a kanban board with numbered lanes. SetMatrixSize fixes the lane
 * count. HandleCellItemsDataSet adds a lane-number column to the cell items, filled from each
 * item's class entry. CreateContentCellItems replaces the lane axis with the texts 1 to laneCount,
 * so items land in the lane whose text matches their number.
 */
using QuanoLix;
using AlfaCore;
using System;

namespace ITPlanSolution
{
     public class KanbanReportImpl : MatrixDiagramReport
    {
        protected KanbanReportDef reportDef;
        /// <summary>
        /// Last count stored by SetMatrixSize; 1 until then.
        /// </summary>
        private int laneCount = 1;

        public KanbanReportImpl(IAlfaContext aCntx, KanbanReportDef aDef) : base(aCntx, aDef)
        {
            reportDef = aDef;
        }

        /// <summary>
        /// Only lane reports are resized. Size is a struct, so the change applies to the local copy
        /// that is passed on to the base.
        /// </summary>
        protected override void SetMatrixSize(System.Drawing.Size aMatrixSize, System.Drawing.Size aHeaderSize)
        {
            if (reportDef.Type == KanbanReportDef.ReportType.ColumnLane)
            {
                // Cells beyond the header. For example, width 5 with a header width of 2 and
                // LaneCount 4 gives sizeFromIts 3, then laneCount 4 and a width of 6.
                int sizeFromIts = aMatrixSize.Width - aHeaderSize.Width;
                this.laneCount = Math.Max(reportDef.LaneCount, sizeFromIts);
                aMatrixSize.Width = aHeaderSize.Width + this.laneCount;
            }
            if (reportDef.Type == KanbanReportDef.ReportType.RowLane)
            {
                int sizeFromIts = aMatrixSize.Height - aHeaderSize.Height;
                this.laneCount = Math.Max(reportDef.LaneCount, sizeFromIts);
                aMatrixSize.Height = aHeaderSize.Height + this.laneCount;
            }
            base.SetMatrixSize(aMatrixSize, aHeaderSize);
        }

        private void SetLaneNumber(AlfaDataSet ds, int iCol)
        {
            for (int i = 0; i < ds.Count; i++)
            {
                string className = cntx.GetClassAndStereotypeName(ds[i].Reference, ds[i].Stereotype);
                KanbanReportDef.ClassEntry classEntry = reportDef.GetEntry(className);
                if (classEntry != null)
                {
                    // Items whose class has no entry keep the column unset. The invariant text
                    // matches the axis texts built in CreateContentCellItems.
                    ds[i][iCol].Set(classEntry.GetLane(reportDef.Type).ToString(System.Globalization.CultureInfo.InvariantCulture));
                }
            }
        }

        /// <summary>
        /// Points the row or column reference at the added lane column, so items are placed by lane
        /// instead of by a property.
        /// </summary>
        protected override void HandleCellItemsDataSet(AlfaDataSet ds)
        {
            string colName = "__LaneNumber__";
            CustomReportColumnInfo info = ds.Tag as CustomReportColumnInfo;

            if (reportDef.Type == KanbanReportDef.ReportType.RowLane)
            {
                ds.AddColumn(colName, AlfaValueType.Integer, false);
                info.RowRefColumn = ds.GetColIndex(colName);
                SetLaneNumber(ds, info.RowRefColumn);
            }
            if (reportDef.Type == KanbanReportDef.ReportType.ColumnLane)
            {
                ds.AddColumn(colName, AlfaValueType.Integer, false);
                info.ColumnRefColumn = ds.GetColIndex(colName);
                SetLaneNumber(ds, info.ColumnRefColumn);
            }
        }


        /// <summary>
        /// Clears and refills the lane axis before the base builds the cells. Simple reports keep
        /// their axes.
        /// </summary>
        protected override void CreateContentCellItems()
        {
            if (reportDef.Type == KanbanReportDef.ReportType.RowLane)
            {
                this.yObjects.Clear();
                for (int i = 1; i <= laneCount; i++)
                {
                    this.yObjects.Adjoin(i.ToString(System.Globalization.CultureInfo.InvariantCulture));
                }
            }
            if (reportDef.Type == KanbanReportDef.ReportType.ColumnLane)
            {
                this.xObjects.Clear();
                for (int i = 1; i <= laneCount; i++)
                {
                    this.xObjects.Adjoin(i.ToString(System.Globalization.CultureInfo.InvariantCulture));
                }
            }
            base.CreateContentCellItems();
        }
    }
}
