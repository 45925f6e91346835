/*
 * Holds the grid state a client sends and receives for a dataset as plain properties that
 * Newtonsoft.Json serializes, with one nested state for each child level. Setting
 * SerializingForPersistentStorage before serializing leaves the focused column and the selected
 * row keys out of the output.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using QuanoLix;

namespace AlfaCore.AlfaDataSetImplementation
{
    public partial class DatasetClientSideStateInternal
    {
        public HashSet<AlfaReference> FilteredRefs { get; set; }
        public string[] SelectedRowKeys { get; set; }
        public DatasetColumnClientSideStateInternal[] Columns { get; set; }
        public int[] AllowedPageSizes { get; set; }
        public DatasetFilterPanelClientSideStateInternal FilterPanel { get; set; }
        public System.Collections.IList FilterValue { get; set; }
        public string FocusedRowKey { get; set; }
        public string SearchText { get; set; }
        public int? PageIndex{ get; set; }
        public int? PageSize { get; set; }
        public string[] ExpandedRowKeys { get; set; }
        public int? Level { get; set; }
        public string FocusedColRuntimeId { get; set; }
        public int? UICulture { get; set; }
        /// <summary>
        /// Each entry is a full state of the same type, so child levels can nest to any depth.
        /// </summary>
        public DatasetClientSideStateInternal[] ChildLevelsClientSideStates { get; set; }

        /// <summary>
        /// This is true only when the panel exists, its FilterEnabled is exactly true (null counts
        /// as off), and a filter value is present.
        /// </summary>
        public bool IsFilterApplied => FilterPanel?.FilterEnabled == true && FilterValue != null;

        /// <summary>
        /// The flag itself is never written to JSON; it only steers the ShouldSerialize methods
        /// below.
        /// </summary>
        [JsonIgnore]
        public bool SerializingForPersistentStorage { get; set; }

        /// <summary>
        /// Json.NET finds ShouldSerializeX by its name and calls it to decide whether to write
        /// property X.
        /// </summary>
        public bool ShouldSerializeFocusedColRuntimeId()
        {
            return !SerializingForPersistentStorage;
        }

        public bool ShouldSerializeSelectedRowKeys()
        {
            return !SerializingForPersistentStorage;
        }
    }
    public class DatasetColumnClientSideStateInternal
    {
        public bool? Fixed { get; set; }
        public string FixedPosition { get; set; }
        public int? VisibleIndex { get; set; }
        public string Name { get; set; }
        public string DataType { get; set; }
        public bool? Visible { get; set; }
        public object FilterValue { get; set; }
        public object[] FilterValues { get; set; }
        public string SelectedFilterOperation { get; set; }
        public string FilterType { get; set; }
        public int? SortIndex { get; set; }
        public string SortOrder { get; set; }
        public object Width { get; set; }
    }
    public class DatasetFilterPanelClientSideStateInternal
    {
        public bool? FilterEnabled { get; set; }
    }
}
