/*
 * Records one pending edit to a data-set cell so it can be applied and later undone. The
 * constructor compares the new value with the cell's current value to set IsChanged. Apply writes
 * the value into the row's live cell, marks the cell and row as changed and, for range cells,
 * updates which range rows are selected. Revert writes back the snapshot taken by the first Apply,
 * so it does nothing unless Apply has run with a real change.
 */
using System.Collections.Generic;
using System.Linq;
using AlfaCore;

namespace PrideRen
{
    public class CellUpdateInfo
    {
        public AlfaDataSetRow Row { get; private set; }
        public AlfaDataSetCellInfo CellInfo { get; private set; }
        public AlfaValue NewValue { get; private set; }
        /// <summary>
        /// Reads the cell from the row on each access, so it reflects the row's current value
        /// rather than a copy.
        /// </summary>
        AlfaValue _cellValue { get { return Row[CellInfo.Col]; } }
        public AlfaValue CellValueBeforeApplyingUpdate { get; private set; }
        public bool IsChanged { get; private set; }
        public bool IsApplied { get; set; }
        public string FailedMessage { get; set; } = "";
        public ICollection<int> ApplyAlsoToRowIds { get; set; }
        public ICollection<int> RangeSelectedindices { get; private set; }
        public bool CanSetUpdatedValue { get; set; } = true;

        public CellUpdateInfo(AlfaDataSetRow aRow, AlfaDataSetCellInfo aCellInfo, AlfaValue aNewValue, ICollection<int> rangeSelectedIndices, IEnumerable<int> additionalRowIdsToApplyTo, bool bForceChanged = false)
        {
            Row = aRow;
            CellInfo = aCellInfo;
            NewValue = aNewValue;
            RangeSelectedindices = rangeSelectedIndices;
            // Copies the extra row ids into an array, so later changes to the caller's sequence do
            // not affect this update; null stays null.
            ApplyAlsoToRowIds = additionalRowIdsToApplyTo != null ? additionalRowIdsToApplyTo.ToArray() : null;
            // bForceChanged lets an update run even when the new value equals the current one.
            IsChanged = bForceChanged || !_cellValue.Equals(aNewValue);
        }

        public void Apply()
        {
            if (!IsChanged || !CanSetUpdatedValue) return;

            AlfaValue cellVal = _cellValue;
            // Only the first Apply takes the snapshot, so after repeated applies Revert still
            // restores the value from before the first one.
            if (CellValueBeforeApplyingUpdate == null) CellValueBeforeApplyingUpdate = cellVal.GetCopy();
            if (cellVal is AlfaRefImageValue && NewValue is AlfaRefImageArrayValue) cellVal = new AlfaRefImageArrayValue();
            cellVal.Set(NewValue);
            cellVal.SetChanged();

            AlfaDataSetRowArray rangeRows = CellInfo.Range?.Rows;
            if (RangeSelectedindices != null && rangeRows != null)
            {
                // Each range row ends up selected exactly when its index is in
                // RangeSelectedindices; rows not listed are deselected.
                for (int i = 0; i < rangeRows.Count; ++i)
                {
                    rangeRows[i].IsSelected = RangeSelectedindices.Contains(i);
                }
            }

            Row.Changed = true;
            IsApplied = true;
        }

        public void Revert()
        {
            if (CellValueBeforeApplyingUpdate == null) return;

            AlfaValue cellVal = _cellValue;
            cellVal.Set(CellValueBeforeApplyingUpdate);
            // Revert leaves IsApplied and Row.Changed as they are.
            cellVal.ClearChanged();
        }
    }
}
