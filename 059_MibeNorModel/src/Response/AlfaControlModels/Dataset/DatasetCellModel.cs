using MibeNor.Model.Response.AlfaControlModels.ExactStyle;
using MibeNor.Model.Response.AlfaControlModels.PresentationObjectsModels;

namespace MibeNor.Model.Response.AlfaControlModels.Dataset
{
    /// <summary>
    /// Dataset cell; the value itself comes from ValueFieldModelBase.
    /// </summary>
    public class DatasetCellModel : ValueFieldModelBase
    {
        public bool? IsIndicator { get; set; } = false;

        /// <summary>
        /// A public field, not a property, so serializers that read only properties will leave it
        /// out.
        /// </summary>
        public bool? IsLocked = false;

        public HorizontalAlignmentStyle? TextHorizontalAlignment { get; set; }

        public HorizontalAlignmentStyle? IconPosition { get; set; }

        /// <summary>
        /// Ties the cell to its column through DatasetColumnModel.ID.
        /// </summary>
        public string ColumnID { get; set; }

        /// <summary>
        /// Icon path that is displayed in a dataset cell next to the icon that indicates data quality
        /// violation that has been set in the Workbench
        /// </summary>
        public string SecondaryIconPath { get; set; }

        /// <summary>
        /// Text displayed as image alternate text that is displayed in a dataset cell next to the icon
        /// that indicates data quality violation that has been set in the Workbench
        /// </summary>
        public string SecondaryIconAltText { get; set; }

        /// <summary>
        /// OnChange behavior of the control that in the current context is represented by this cell
        /// </summary>
        public string OnChangeBehavior { get; set; }

        /// <summary>
        /// FDataQualityViolationElement object
        /// </summary>
        public DataQualityViolationElementModel DataQualityViolation { get; set; }

        /// <summary>
        /// The text that is used for a dataset cell that must be displayed in edit mode.
        /// Can be used when the first line of a text area dataset cell has a representant value
        /// </summary>
        public string InEditableDisplayText { get; set; }

        /// <summary>
        /// Indicates whether the dataset value is read-only
        /// </summary>
        public bool? UnableToUpdateData { get; set; }

        /// <summary>
        /// String values for cell hint kinds; the client compares them as exact text.
        /// </summary>
        public static class DataSetCellHintType
        {
            public const string Regular = "Regular";
            public const string Error = "Error";
        }
    }
}
