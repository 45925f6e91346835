using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using QuanoLix;
using AlfaCore;
using System.Collections.Concurrent;
using System.Threading.Tasks;

namespace PrideRen.PresentationDataSet
{
    /// <summary>
    /// The <see cref="DataSetIntegralTraitsCollector"/> class is designed to collect
    /// all integral traits of row sets while traversing a dataset. It ensures
    /// efficient single-pass scanning of the dataset while capturing comprehensive
    /// details about keys, selected rows, and hierarchical levels.
    /// </summary>
    /// <remarks>
    /// This class is essential for use cases involving hierarchical data sets where
    /// selected rows are applied to parent or child rows, such as with the
    /// multilevel dataset UI component. It ensures that all relevant IDs and levels
    /// are identified, even in scenarios where rows are fully recursive or widely
    /// distributed in the dataset structure.
    /// </remarks>
    internal class DataSetIntegralTraitsCollector
    {
        /// <summary>
        /// This holds the highest row level seen; it is raised through a compare-and-swap loop
        /// because ScanDataSet examines rows in parallel.
        /// </summary>
        private int _level;

        /// <summary>
        /// The dictionary serves as a concurrent set of selected row ids, with the byte value
        /// unused.
        /// </summary>
        private readonly ConcurrentDictionary<int, byte> _selectedRowIDsAccumulator =
            new ConcurrentDictionary<int, byte>();

        private readonly AlfaDataSet? _ds;
        private readonly int _colCount;
        private bool _scanCompleted;

        private static readonly AlfaValueType[] _objectSelectorValueTypes = new[]
        {
            AlfaValueType.Boolean,
            AlfaValueType.EnumString,
            AlfaValueType.Text,
            AlfaValueType.Custom,
        };

        private Func<AlfaDataSetRow, bool> _isRowSelected;

        internal DataSetIntegralTraitsCollector(AlfaDataSet ds)
        {
            _ds = ds;
            _isRowSelected = (row) => row.IsSelected;
            _colCount = ds?.Columns?.Count ?? 0;
        }

        private void FullyExamineRow(AlfaDataSetRow row)
        {
            ApplySelected(row);
            ExamineRowLevels(row);
        }

        private Func<AlfaDataSetRow, bool> IsRowSelectedFactory(IEnumerable<int>? selectedRowIDs)
        {
            // Building a new predicate resets the accumulated selection, so the ids reflect only
            // the latest pass.
            _selectedRowIDsAccumulator.Clear();
            if (selectedRowIDs is null)
            {
                // With no ids given, each row's current selected flag is kept.
                return (row) => row.IsSelected;
            }

            var selectedHash = selectedRowIDs.ToHashSet();

            return (row) => selectedHash.Contains(row.RowID);
        }

        private void ApplySelected(AlfaDataSetRow row)
        {
            var isSelected = _isRowSelected(row);
            // The flag is written back to the row, so rows missing from the id list are
            // deselected.
            row.IsSelected = isSelected;
            if (isSelected)
            {
                _selectedRowIDsAccumulator.TryAdd(row.RowID, default);
            }
        }

        private void ExamineRowLevels(AlfaDataSetRow row)
        {
            var rowLevel = row.Level;
            int maxLevelInitial;
            // The loop retries until the stored level is at least the row level or this thread's
            // swap succeeds, so a concurrent larger value is never overwritten.
            do
            {
                maxLevelInitial = _level;
            } while (rowLevel > maxLevelInitial
                     && maxLevelInitial != Interlocked.CompareExchange(ref _level, rowLevel, maxLevelInitial));
        }

        internal IEnumerable<AlfaDataSetRow> EnumerateAllRows(IEnumerable<int>? rowIDsToSelect)
        {
            _isRowSelected = IsRowSelectedFactory(rowIDsToSelect);
            // Once a full scan has run, the levels are already known and only selection is
            // reapplied.
            var examineAction = _scanCompleted
                ? (Action<AlfaDataSetRow>) ApplySelected
                : FullyExamineRow;
            // This runs lazily: nothing is examined until the caller enumerates, and rows not
            // enumerated are not touched.
            foreach (var row in _ds!.TraverseAllRows())
            {
                examineAction(row);
                yield return row;
            }
        }

        internal void ScanDataSet(IEnumerable<int>? rowIDsToSelect)
        {
            _scanCompleted = false;
            _isRowSelected = IsRowSelectedFactory(rowIDsToSelect);
            // The completed flag is set only after every parallel row has been examined.
            Parallel.ForEach(_ds!.TraverseAllRows(), FullyExamineRow);
            _scanCompleted = true;
        }

        internal int HierarchyLevel => _level;

        internal IEnumerable<int> SelectedRowIDs => _selectedRowIDsAccumulator.Keys.AsEnumerable();
    }
}
