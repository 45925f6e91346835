/*
 * Holds the settings for a hierarchical data set presentation object: tree-list options, names of
 * server events, selectors, templates, captions and editing flags. It only carries data and has no
 * logic of its own. Its fixed ClientPresentationType identifies it. Two public constants supply
 * the starting values for the level column name and the no-property indicator.
 */
using TalleRia.Models.ClientContentModels;
using TalleRia.Models.ClientContentModels.DxTreeList;
using System.Collections.Generic;
namespace TalleRia.Models.PresentationObjectsClientModels
{
    public class HierarchyDataSetClientModel : PresentationObjectClientModelBase
    {
        /// <summary>
        /// Starting value of LevelColumnName below.
        /// </summary>
        public const string DefaultLevelColumnName = "levels";
        /// <summary>
        /// Starting value of NoPropertyIndicator below.
        /// </summary>
        public const string DefaultNoPropertyIndicator = "-";

        /// <summary>
        /// A fixed type string, unlike the graphics client models, where the type is assigned at
        /// run time.
        /// </summary>
        public override string ClientPresentationType => "hierarchyDataSet";

        public DxTreeListOptionsClientModel Options { get; set; }
        public string LevelButtonSelector { get; set; }
        public string NumberingColumnHeaderCssClass { get; set; }
        public string RowNumberingColumnName { get; set; }
        public string SavingDataRequestObjectPropertyName { get; set; }
        public string SubmitAllServerEventName { get; set; }
        public string ValueChangedServerEventName { get; set; }
        public string ChangesNotSavedMessage { get; set; }
        public string DropBoxGetEditDataServerEventName { get; set; }
        public string MultipleSelectionJoinSeparator { get; set; }
        /// <summary>
        /// Nullable, so an unset offset stays null instead of reading as zero.
        /// </summary>
        public int? DropBoxItemIdToIndexOffset { get; set; }
        public string DropBoxItemIdToIndexOffsetPropertyName { get; set; }
        public string CellNavigationServerEventName { get; set; }
        
        /// <summary>
        /// This nullable flag and the others in the class stay null until assigned, which is
        /// distinct from false.
        /// </summary>
        public bool? IsEditable { get; set; }
        /// <summary>
        /// Starts at "levels" but can be overwritten, including with null.
        /// </summary>
        public string LevelColumnName { get; set; } = DefaultLevelColumnName;
        public bool? SendUpdateOnEveryChange { get; set; }
        public string NavigationCellTemplate { get; set; }
        public string NoPropertyIndicator { get; set; } = DefaultNoPropertyIndicator;
        public string EditedColRuntimeId { get; set; }
        public string EditedRowId { get; set; }
        public string SaveClientSideServerEventName { get; set; }
        public string GetClientSideServerEventName { get; set; }
        public string DropDownEditIconTemplate { get; set; }
        public string SelectorEditIconTemplate {  get; set; }
        public bool NavigateToLastFocusedCell { get; set; }
        public string ShowObjectSelectorPopupEventName { get; set; }
        public string LevelHeadTemplate { get; set; }
        public string SearchPlaceholderText { get; set; }
        public DxDataSourceClientModel LoadOnDemandDataSource { get; set; }
        /// <summary>
        /// The only nullable flag that starts as false rather than null.
        /// </summary>
        public bool? RefreshViewOnFilterChanged { get; set; } = false;
        public string SelectionFilterAllCaption {  get; set; }
        public string SelectionFilterSelectedCaption { get; set; }
        public string SelectionFilterUnselectedCaption { get; set; }
        public string ObjectNavigationColumnID { get; set; }
        public string ExpandRowsToLevelEventName { get; set; }
        public string ReorderRowsEventName {  get; set; }
        public bool? IsDataGrid { get; set; }
        public string FilterBuilderContainerId { get; set; }
        public bool? HasChildLevel { get; set; }
        public string GetLevelModelEventName { get; set; }
        public string CollapseRowEventName {  get; set; }
        public string ChildLevelTemplate {  get; set; }
        public string ChildElementSelector {  get; set; }
        /// <summary>
        /// Null until assigned; no empty list is created here.
        /// </summary>
        public IList<string> ExpandedRowIDs { get; set; }
    }
}
