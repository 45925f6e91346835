using System;
using System.Linq.Expressions;
using System.Text;

using QuanoLix;
using AlfaCore;
using ZendeLin;

using System.ComponentModel;


using System.Collections.Generic;
using PrideRen;
using System.Drawing.Design;

namespace ITPlanSolution
{
    #region Report Rules
    /// <summary>
    /// This rule manager manages the data of connection rules from the MatrixDiagramReport who actually generate the query
    /// </summary>
    internal class ReportConnectionRuleManager : ReportRuleManager
    {

        /// <summary>
        /// Keyed by x reference, y reference and item reference, in that order; FindItemByRef must
        /// build its tuple in the same order.
        /// </summary>
        private readonly Dictionary<Tuple<AlfaReference, AlfaReference, AlfaReference>, AlfaMatrixItem> refsToItem = new Dictionary<Tuple<AlfaReference, AlfaReference, AlfaReference>, AlfaMatrixItem>(); // this dictionary is used to make fast lookup if some items reference from/to
        private readonly List<ReportConnectionRuleInfo> rulesInfo = new List<ReportConnectionRuleInfo>(); // list of rules

        public ReportConnectionRuleManager(IAlfaContext aCntx, MatrixDiagramReport matrixDiagramReport)
            : base(aCntx, matrixDiagramReport)
        {
        }

        /// <summary>
        /// Using the base <see cref="ReportRuleManager.reportCntx"/> object to return it as <see cref="MatrixDiagramReport"/>, this way we ensure that this always is a matrix report
        /// </summary>
        public MatrixDiagramReport MatrixDiagramReportItem { get { return reportCntx as MatrixDiagramReport; } }
        public List<ReportConnectionRuleInfo> RulesInfo { get { return rulesInfo; } }


        /// <summary>
        /// Always clears first, so empty or null input leaves the manager with no rules and no item
        /// lookup.
        /// </summary>
        internal void InitRules(NameableObjectArray connectionRules, MatrixDiagramReport.MatrixReportCellArray cells)
        {
            Clear(); // clear the data and then fetch the rule pools
            if (connectionRules == null || connectionRules.Count == 0 || cells == null || cells.Count == 0)
                return;
            // generate the rules info from the rules queries
            foreach (ReportConnectionRule rule in connectionRules)
            {
                // Rules whose query gives no rows add nothing; the rest add one info per row.
                AlfaDataSet ds = GetRuleDataSet(rule.Query); // execute the query
                if (AlfaDataSet.IsNullOrEmpty(ds) || ds.Rows.Count <= 0)
                    continue;
                HandleSingleRuleDataSet(ds, rule);
            }
        }

        /// <summary>
        /// Clears the data of matrix connection manager
        /// </summary>
        private void Clear()
        {
            refsToItem.Clear();
            rulesInfo.Clear();
        }

        /// <summary>
        /// Handles the result of single rule query
        /// </summary>
        private void HandleSingleRuleDataSet(AlfaDataSet ds, ReportConnectionRule rule)
        {
            // Each index is -1 when the rule names a column the query lacks; SetRuleValue then
            // keeps the rule default.
            int yRefFromIdx     = GetColIndex(ds, rule.YRefFromColumn);
            int xRefFromIdx     = GetColIndex(ds, rule.XRefFromColumn);
            int itemRefFromIdx  = GetColIndex(ds, rule.ItemRefFromColumn);
            int yRefToIdx       = GetColIndex(ds, rule.YRefToColumn);
            int xRefToIdx       = GetColIndex(ds, rule.XRefToColumn);
            int itemRefToIdx    = GetColIndex(ds, rule.ItemRefToColumn);

            int itemCaptionIdx  = GetColIndex(ds, rule.ItemCaptionColumn);
            int lineWidthIdx    = GetColIndex(ds, rule.LineWidthColumn);
            int dashStyleIdx    = GetColIndex(ds, rule.DashStyleColumn);
            int backColorIdx    = GetColIndex(ds, rule.BackColorColumn);
            int startCapStyleIdx = GetColIndex(ds, rule.StartCapStyleColumn); 
            int endCapStyleIdx  = GetColIndex(ds, rule.EndCapStyleColumn);
            
            int legendTextIdx   = GetColIndex(ds, rule.LegendTextColumn);
            int legendGroupIdx  = GetColIndex(ds, rule.LegendGroupColumn);
            int clickableItemRefIdx = GetColIndex(ds, rule.ClickableItemRefColumn);
            
            int captionAlignmentIdx = GetColIndex(ds, rule.CaptionAlignmentColumn);

            int fromPositionYIndex  = GetColIndex(ds, rule.VerticalPositionFromColumn);
            int fromPositionXIndex  = GetColIndex(ds, rule.HorizontalPositionFromColumn);
            int toPositionYIndex    = GetColIndex(ds, rule.VerticalPositionToColumn);
            int toPositionXIndex    = GetColIndex(ds, rule.HorizontalPositionToColumn);

            // iterate and fetch all query rows 
            foreach (AlfaDataSetRow row in ds.Rows)
            {
                ReportConnectionRuleInfo rInfo = new ReportConnectionRuleInfo(rule.Name);
                rInfo.YRefTo = row.GetString(yRefToIdx, true);
                rInfo.XRefTo = row.GetString(xRefToIdx, true);
                rInfo.ItemRefTo = row.GetString(itemRefToIdx, true);
                
                rInfo.YRefFrom = row.GetString(yRefFromIdx, true);
                rInfo.XRefFrom = row.GetString(xRefFromIdx, true);
                rInfo.ItemRefFrom = row.GetString(itemRefFromIdx, true);

                rInfo.ItemCaption = SetRuleValue(itemCaptionIdx, string.Empty, row);
                // A blank caption falls back to the rule name for the legend text, so the legend
                // never shows an empty entry.
                string captionRuleValue = string.IsNullOrWhiteSpace(rInfo.ItemCaption) ?  rule.Name : rInfo.ItemCaption;
                rInfo.LegendText    = SetRuleValue(legendTextIdx, captionRuleValue, row);
                rInfo.LegendGroup   = SetRuleValue(legendGroupIdx, string.Empty, row);
                rInfo.Reference     = SetRuleValue(clickableItemRefIdx, string.Empty, row);

                // Per-row values override the rule's own styling only when the row's cell is
                // present and convertible.
                rInfo.LineWidth     = SetRuleValue(lineWidthIdx, rule.LineWidth, row);
                rInfo.BackColor     = SetRuleValue(backColorIdx, rule.BackColor, row);
                rInfo.DashStyle     = SetRuleValue(dashStyleIdx, rule.DashStyle, row);
                rInfo.StartCapStyle = SetRuleValue(startCapStyleIdx, rule.StartCapStyle, row);
                rInfo.CaptionAlignment = SetRuleValue(captionAlignmentIdx, rule.CaptionAlignment, row);
                rInfo.EndCapStyle   = SetRuleValue(endCapStyleIdx, rule.EndCapStyle, row);

                rInfo.HorizontalPositionFrom    = SetRuleValue(fromPositionXIndex, rule.HorizontalPositionFrom, row);
                rInfo.VerticalPositionFrom      = SetRuleValue(fromPositionYIndex, rule.VerticalPositionFrom, row);
                rInfo.HorizontalPositionTo      = SetRuleValue(toPositionXIndex, rule.HorizontalPositionTo, row);
                rInfo.VerticalPositionTo        = SetRuleValue(toPositionYIndex, rule.VerticalPositionTo, row);

                // and finally, add the rule info to rules pool
                rulesInfo.Add(rInfo);
            }
        }

        /// <summary>
        /// Blank text or a failed conversion returns the default, so a bad row value never stops
        /// processing. For example "3" gives 3 for an int width, while "abc" keeps the rule's
        /// width.
        /// </summary>
        private T SetRuleValue<T>(int columnIdx, T defaultValue, AlfaDataSetRow row)
        {
            T ruleValue = defaultValue;
            if (columnIdx >= 0)
            {
                string valString = row.GetString(columnIdx, true);
                if (!string.IsNullOrWhiteSpace(valString))
                {
                    TypeConverter converter = TypeDescriptor.GetConverter(typeof(T));
                    try { ruleValue = (T)converter.ConvertFromString(valString);  }
                    catch { ruleValue = defaultValue; }
                }
            }
            return ruleValue;
        }

        /// <summary>
        /// Returns the index of a specified query column. If given column doesn't exist in query column set, return -1.
        /// </summary>
        private int GetColIndex(AlfaDataSet ds, string colName)
        {
            // Checked first so a missing column gives -1 instead of relying on the data set's own
            // lookup.
            if (!ds.Columns.Contains(colName)) return -1;
            return ds.GetColIndex(colName);
        }

        /// <summary>
        /// Finds the item in given matrix by reference coordinates.
        /// </summary>
        /// <param name="yRef">The row references from  <see cref="AlfaMatrix.Rows"/> collection by row index</param>
        /// <param name="xRef">The column reference from <see cref="AlfaMatrix.Columns"/> collection by column index</param>
        /// <param name="itemRef">The item reference from another reference, so we can make sure that the cell item is intended to the rule</param>
        public AlfaMatrixItem FindItemByRef(string xRef, string yRef, string itemRef)
        {
            // Argument order is x, y, item, matching the key order built in BuildItemsHash.
            return FindItemByRef(new AlfaReference(xRef), new AlfaReference(yRef), new AlfaReference(itemRef));
        }

        public AlfaMatrixItem FindItemByRef(AlfaReference xRef, AlfaReference yRef, AlfaReference itemRef)
        {
            AlfaMatrixItem foundItem;
            Tuple<AlfaReference, AlfaReference, AlfaReference> refTuple = new Tuple<AlfaReference, AlfaReference, AlfaReference>(xRef, yRef, itemRef);
            // Returns null when no cell item matches all three references.
            if (!refsToItem.TryGetValue(refTuple, out foundItem))
                foundItem = null;
            return foundItem;
        }

        /// <summary>
        /// Rebuilds the lookup from scratch; call again after the matrix changes or lookups go
        /// stale.
        /// </summary>
        public void BuildItemsHash(AlfaMatrix aMatrix)
        {
            refsToItem.Clear();
            // Row 0 and column 0 hold the headers, so data cells start at index 1; the header's
            // first item supplies the row or column reference.
            for (int iy = 1; iy < aMatrix.RowCount; iy++)
            {
                AlfaMatrixCell cell = aMatrix.GetCell(iy, 0); // row dimension
                // Rows or columns whose header has no items are skipped, so their cells cannot be
                // found.
                if (cell.Items.Count > 0)
                {
                    AlfaReference yRef = cell.Items[0].Reference;
                    for (int ix = 1; ix < aMatrix.ColCount; ix++)
                    {
                        AlfaMatrixCell col = aMatrix.GetCell(0, ix); // column dimension
                        if (col.Items.Count > 0)
                        {
                            AlfaReference xRef = col.Items[0].Reference;
                            AlfaMatrixCell matrixCell = aMatrix.GetCell(iy, ix);
                            foreach (AlfaMatrixItem item in matrixCell.Items)
                            {
                                Tuple<AlfaReference, AlfaReference, AlfaReference> refTuple = new Tuple<AlfaReference, AlfaReference, AlfaReference>(xRef, yRef, item.Reference);
                                // Indexer assignment lets a later item with the same three
                                // references replace an earlier one instead of throwing.
                                refsToItem[refTuple] = item;
                            }
                        }
                    }
                }
            }
        }
    }
    #endregion Report rules
}
