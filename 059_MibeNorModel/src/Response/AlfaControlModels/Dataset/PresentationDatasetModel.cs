using System;
using System.Collections.Generic;
using System.Linq;
using MibeNor.Model.Configuration.DataSetConfiguration;
using MibeNor.Model.Response.AlfaControlModels.ValueControl;

namespace MibeNor.Model.Response.AlfaControlModels.Dataset
{
    /// <summary>
    /// Dataset grid model with column and row collections, selection, editing, hierarchy and server
    /// event names.
    /// </summary>
    public class PresentationDatasetModel : PresentationObjectModel
    {
        /// <summary>
        /// Values for SelectionMode, compared as exact strings.
        /// </summary>
        public static class SelectionModeType
        {
            public const string None = "None";
            public const string Single = "Single";
            public const string Multiple = "Multiple";
        }

        public const string LevelButtonCSSClassName = "ds-tree-level";
        /// <summary>
        /// Pixel width of each level button. A tree three levels deep probably uses about 3 × 22 =
        /// 66 px, though the layout is left to the client.
        /// </summary>
        public const int LevelNumberButtonWidthPix = 22;
        public const string DefaultSavingDataRequestObjectPropertyName = "data";
        /// <summary>
        /// With this separator, selected values "A" and "B" are joined as "A, B".
        /// </summary>
        public const string DefaultMultipleSelectionJoinSeparator = ", ";

        /// <summary>
        /// The collections start empty. Their setters accept null, so a null value is stored as it
        /// is.
        /// </summary>
        private List<DatasetRowModel> _rows = new List<DatasetRowModel>();

        private List<DatasetColumnModel> _columns = new List<DatasetColumnModel>();

        /// <summary>
        /// Several display flags default to true, so a new model shows filter panel, headers and
        /// row numbers unless told otherwise.
        /// </summary>
        public bool IsSortable { get; set; } = true;

        public bool IsRowNumberColVisible { get; set; } = true;

        public bool ShowRefImageColumn { get; set; } = true;

        public bool IsSelectRowColVisible { get; set; } = true;

        /// <summary>
        /// Defaults to None. Set it to Single or Multiple before SelectedRowIDs can mean anything.
        /// </summary>
        public string SelectionMode { get; set; } = SelectionModeType.None;

        public string MultipleSelectionJoinSeparator { get; set; } = DefaultMultipleSelectionJoinSeparator;

        public bool ShowFilterPanel { get; set; } = true;

        public bool ShowColumnHeaders { get; set; } = true;

        /// <summary>
        /// English defaults; callers must replace them for localized captions.
        /// </summary>
        public string CreateFilterButtonCaption { get; set; } = "Filter";

        public string CreateFilterPopupCaption { get; set; } = "Filter Builder";

        public bool StateStoringEnabled { get; set; } = true;

        public bool NavigateToLastFocusedCell { get; set; } = true;

        /// <summary>
        /// Must match the ID of a column.
        /// </summary>
        public string ObjectNavigationColumnID { get; set; }

        public List<DatasetRowModel> Rows { get { return _rows; } set { _rows = value; } }

        public List<DatasetColumnModel> Columns { get { return _columns; } set  {  _columns = value; } }

        public int? HierarchyLevel { get; set; }

        /// <summary>
        /// Marks the parent row of the level currently loaded.
        /// </summary>
        public string RootLevelParentRowID { get; set; }

        public bool IsEditable { get; set; }

        public bool InlineEdit { get; set; }

        public bool ShowRowNumbers { get; set; }

        public bool ShowSelectRowColumn { get; set; }

        public bool ShowNavigationColumn { get; set; }

        /// <summary>
        /// Gets or sets path of a SVG or PNG icon that will be displayed in a row setup column
        /// </summary>
        public string LensIconRelativePath { get; set; }

        public string NoDataToDisplayText { get; set; }

        public string RowNumberingColumnName { get; set; }

        public string SubmitAllServerEventName { get; set; }

        public string ValueChangedServerEventName { get; set; }

        /// <summary>
        /// Read-only and always returns the constant, so serializers that bind to setters cannot
        /// change it.
        /// </summary>
        public string SavingDataRequestObjectPropertyName { get { return DefaultSavingDataRequestObjectPropertyName; } }

        /// <summary>
        /// Gets or sets text displayed in Data Workbench notification message on browser closing if there were changes when auto
        /// sending didn't function any more. It's set if there were immediate changes of the dataset data after unsuccessful auto data
        /// sending.
        /// </summary>
        public string ChangesNotSavedMessage { get; set; }

        public string DropBoxGetEditDataServerEventName { get; set; }

        public string CellNavigationServerEventName { get; set; }

        public bool? SendUpdateOnEveryChange { get; set; }

        public bool RefreshViewOnFilterChanged { get; set; }

        public string DeletePictureConfirmationPrompt { get; set; }

        public string ConfirmDeleteButtonText { get; set; }

        public string NoAccessToInstanceEditionMessage { get; set; }

        public string CancelDeleteButtonText { get; set; }

        //Defines column RuntimeId which value has been changed
        public string EditedColRuntimeId { get; set; }

        //Defines RowId that contains a cell which value has been changed
        public string EditedRowId { get; set; }

        public string SaveClientSideServerEventName { get; set; }

        public string GetClientSideServerEventName { get; set; }

        public IconModel NavigateIcon { get; set; }

        public IconModel UploadFileIcon { get; set; }

        public string SelectAllButtonCaption { get; set; }

        public string ClearAllButtonCaption { get; set; }

        public string AdvancedSearchButtonCaption { get; set; }

        /// <summary>
        /// Most string properties ending in EventName hold server event names for the client to
        /// raise; null turns that feature off.
        /// </summary>
        public string EditSearchServerEventName { get; set; }

        // to get an object selector popup at client side
        public string ShowObjectSelectorPopupEventName { get; set; }

        // applying additional texts from serverside
        public ValueFieldTextsModel Texts { get; set; }

        public string FixedColumnPosition { get; set; }

        public bool IsDataWorkbench { get; set; }

        /// <summary>
        /// The text that is used for a dataset cell that must be displayed in edit mode.
        /// Can be used when the first line of a text area dataset cell has a representant value
        /// </summary>
        public string InEditableDisplayText { get; set; }

        /// <summary>
        /// Relative ID property that is generated via converting of a caption of the column that contains
        /// object (entity) name, this dataset is connected with.
        /// </summary>
        public string ObjectColumnName { get; set; }

        /// <summary>
        /// Search placeholder text for the dataset model local search functionality.
        /// </summary>
        public string SearchPlaceholderText { get; set; }

        public string CheckedIcon { get; set; }

        public string SelectionFilterAllCaption { get; set; }

        public string SelectionFilterSelectedCaption { get; set; }

        public string SelectionFilterUnselectedCaption { get; set; }

        /// <summary>
        /// The name of the server event to trigger data load
        /// Condition for triggering this event is client-side moment when we need to load missing dataset cell values
        /// </summary>
        public string LoadDataEventName { get; set; }

        public string ExpandRowsToLevelEventName { get; set; }

        public string ReorderRowsEventName { get; set; }

        /// <summary>
        /// Gets or sets a value indicating IDs of selected rows.
        /// </summary>
        public IList<string> SelectedRowIDs { get; set; }

        /// <summary>
        /// Gets or sets additional options in the configuration of the dataset model.
        /// Values have to be loaded from the server side
        /// </summary>
        public DataSetVisualizationConfigurationOptions ConfigurationOptions { get; set; }

        /// <summary>
        /// Gets or sets a value indicating if a row ordering is allowed.
        /// </summary>
        public bool? AllowManualRowReordering { get; set; }

        /// <summary>
        /// Gets or sets a value indicating if items can be added inside a node while reordering rows within a dataset model.
        /// </summary>
        public bool? AllowDropInsideItemWhileReordering { get; set; }

        /// <summary>
        /// Icon that indicates  whether user has access to changing data via Entity editor or not
        /// </summary>
        public IconModel UnableToUpdateDataIcon { get; set; }

        /// <summary>
        /// Property that indicates whether dataset model can have child level
        /// </summary>
        public bool? HasChildLevel { get; set; }

        public bool? IsMultiLevelDataSet { get; set; }

        /// <summary>
        /// Gets or set an event name used to retrieve a model data for a next or previous level.
        /// </summary>
        public string GetLevelModelEventName { get; set; }

        public string CollapseRowEventName { get; set; }

        /// <summary>
        /// Gets or sets a value indicating IDs of expanded rows.
        /// </summary>
        public IList<string> ExpandedRowIDs { get; set; }
    }
}
