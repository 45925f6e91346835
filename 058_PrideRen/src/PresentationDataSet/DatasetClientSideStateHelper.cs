/*
 * Copies dataset grid state, field by field, between the presentation-side DatasetClientSideState
 * and the internal DatasetClientSideStateInternal, with a matching per-column copy in each
 * direction. Incoming state is always copied in full. Outgoing state for a child dataset carries
 * only the column layout, allowed page sizes, filter panel and filter value. A third helper
 * returns the filtered references held by internal state, but only when that state reports a
 * filter as applied.
 */
using System.Collections.Generic;
using QuanoLix;
using AlfaCore.AlfaDataSetImplementation;
using MibeNor.Model.DatasetClientSideStateModel;
using System.Linq;

namespace PrideRen.PresentationDataSet
{
    /// <summary>
    /// Helper class for converting between DatasetClientSideState (Presentation interface) and
    /// DatasetClientSideStateInternal (Core implementation).
    /// </summary>
    internal static class DatasetClientSideStateHelper
    {
        /// <summary>
        /// Converts DatasetClientSideState to DatasetClientSideStateInternal.
        /// This is used by BaseTorlafenDataSet to convert incoming state to the internal storage format.
        /// </summary>
        internal static DatasetClientSideStateInternal FromClientState(DatasetClientSideState state)
        {
            // Local mapping for one column; every column property is assigned directly, so a
            // property added to both column types must be added here and in the reverse mapping
            // below.
            DatasetColumnClientSideStateInternal FromClientStateColumn(DatasetColumnClientSideState col)
            {
                return new DatasetColumnClientSideStateInternal
                {
                    Fixed = col.Fixed,
                    FixedPosition = col.FixedPosition,
                    VisibleIndex = col.VisibleIndex,
                    Name = col.Name,
                    DataType = col.DataType,
                    Visible = col.Visible,
                    FilterValue = col.FilterValue,
                    FilterValues = col.FilterValues,
                    SelectedFilterOperation = col.SelectedFilterOperation,
                    FilterType = col.FilterType,
                    SortIndex = col.SortIndex,
                    SortOrder = col.SortOrder,
                    Width = col.Width
                };
            }

            // Null Columns stay null instead of becoming an empty array, and a new internal filter
            // panel is built only when the incoming state has one.
            return new DatasetClientSideStateInternal
            {
                SelectedRowKeys = state.SelectedRowKeys,
                Columns = state.Columns?.Select(FromClientStateColumn).ToArray(),
                AllowedPageSizes = state.AllowedPageSizes,
                FilterPanel = state.FilterPanel is null ? null : new DatasetFilterPanelClientSideStateInternal
                {
                    FilterEnabled = state.FilterPanel.FilterEnabled
                },
                FilterValue = state.FilterValue,
                FocusedRowKey = state.FocusedRowKey,
                SearchText = state.SearchText,
                PageIndex = state.PageIndex,
                PageSize = state.PageSize,
                ExpandedRowKeys = state.ExpandedRowKeys,
                Level = state.Level,
                FocusedColRuntimeId = state.FocusedColRuntimeId
            };
        }

        /// <summary>
        /// Converts DatasetClientSideStateInternal to DatasetClientSideState.
        /// This is used to return state from BaseTorlafenDataSet to presentation layer.
        /// </summary>
        internal static DatasetClientSideState ToClientSideState(this DatasetClientSideStateInternal state, bool isChildDatasetState)
        {
            // Reverse of the column mapping in FromClientState; the two lists of assignments must
            // stay in step.
            DatasetColumnClientSideState FromInternalClientStateColumn(DatasetColumnClientSideStateInternal col)
            {
                return new DatasetColumnClientSideState
                {
                    Fixed = col.Fixed,
                    FixedPosition = col.FixedPosition,
                    VisibleIndex = col.VisibleIndex,
                    Name = col.Name,
                    DataType = col.DataType,
                    Visible = col.Visible,
                    FilterValue = col.FilterValue,
                    FilterValues = col.FilterValues,
                    SelectedFilterOperation = col.SelectedFilterOperation,
                    FilterType = col.FilterType,
                    SortIndex = col.SortIndex,
                    SortOrder = col.SortOrder,
                    Width = col.Width
                };
            }

            // Child dataset state leaves out selected, focused and expanded row keys, search text,
            // page index and size, level and focused column, so those keep their
            // DatasetClientSideState defaults.
            if (isChildDatasetState)
            {
                return new DatasetClientSideState
                {
                    Columns = state.Columns?.Select(FromInternalClientStateColumn).ToArray(),
                    AllowedPageSizes = state.AllowedPageSizes,
                    FilterPanel = state.FilterPanel is null ? null : new DatasetFilterPanelClientSideState
                    {
                        FilterEnabled = state.FilterPanel.FilterEnabled
                    },
                    FilterValue = state.FilterValue
                };
            }

            // Top-level state mirrors FromClientState field for field, so every field copied in is
            // also copied back out.
            return new DatasetClientSideState
            {
                SelectedRowKeys = state.SelectedRowKeys,
                Columns = state.Columns?.Select(FromInternalClientStateColumn).ToArray(),
                AllowedPageSizes = state.AllowedPageSizes,
                FilterPanel = state.FilterPanel is null ? null : new DatasetFilterPanelClientSideState
                {
                    FilterEnabled = state.FilterPanel.FilterEnabled
                },
                FilterValue = state.FilterValue,
                FocusedRowKey = state.FocusedRowKey,
                SearchText = state.SearchText,
                PageIndex = state.PageIndex,
                PageSize = state.PageSize,
                ExpandedRowKeys = state.ExpandedRowKeys,
                Level = state.Level,
                FocusedColRuntimeId = state.FocusedColRuntimeId
            };
        }

        /// <summary>
        /// Extracts filtered references from internal state.
        /// </summary>
        internal static IEnumerable<AlfaReference>? GetFilteredReferences(DatasetClientSideStateInternal state)
        {
            // Comparing with true covers a null state as well as any flag value other than true.
            // Null therefore means no filter is in effect, while an applied filter that matched
            // nothing can yield an empty sequence.
            if (state?.IsFilterApplied != true)
            {
                return null;
            }
            // AsEnumerable only changes the static type; a null FilteredRefs still gives null.
            var filteredRefs = state.FilteredRefs;
            return filteredRefs?.AsEnumerable();
        }
    }
}
