using System.Collections.Generic;
using MibeNor.Model.Response.AlfaControlModels.ExactStyle;

namespace MibeNor.Model.Response.AlfaControlModels.Dataset
{
    /// <summary>
    /// Column description. It can nest child columns to build grouped caption headers.
    /// </summary>
    public class DatasetColumnModel
    {
        /// <summary>
        /// Allowed OnChangeBehavior values; the client compares them as exact strings.
        /// </summary>
        public static class OnChangeBehaviorTypes
        {
            public const string TriggerValueChanged = "TriggerValueChanged";
            public const string SubmitDataSet = "SubmitDataSet";
        }

        /// <summary>
        /// Caption of the dataset column.
        /// </summary>
        private string _caption = string.Empty;

        /// <summary>
        /// Initializes a new instance of the DataSetColumnModel class.
        /// </summary>
        public DatasetColumnModel() { }

        /// <summary>
        /// A collection of column caption groups.
        /// </summary>
        public List<DatasetColumnModel> Columns { get; set; }

        /// <summary>
        /// Caption of the dataset column.
        /// </summary>
        public string Caption
        {
            get { return _caption; }
            set { _caption = value; }
        }

        /// <summary>
        /// Free text; the reader decides how to interpret it, and DateTimeFormat applies to date
        /// types.
        /// </summary>
        public string DataType { get; set; }

        public DateTimeFormatInfoModel DateTimeFormat { get; set; }

        public bool IsEditable { get; set; }

        /// <summary>
        /// Cells point back to this value through ColumnID, so it must be unique within the
        /// dataset.
        /// </summary>
        public string ID { get; set; }

        /// <summary>
        /// Gets of sets a string that reflects OnChange behavior of the control represented in this column
        /// </summary>
        public string OnChangeBehavior { get; set; }

        /// <summary>
        /// Gets or sets a value that indicates whether the control represented in this column is presented as TextArea
        /// </summary>
        public bool? IsTextArea { get; set; }

        /// <summary>
        /// Gets or sets a value that indicates whether the control represented in this column is presented as switch
        /// </summary>
        public bool? IsSwitch { get; set; }

        /// <summary>
        /// Gets or sets a value that indicates whether the control represented in this column is presented as Picture control
        /// </summary>
        public bool? IsPicture { get; set; }

        /// <summary>
        /// Gets or sets a value that indicates whether the control represented in this column is presented as Url control
        /// </summary>
        public bool? IsUrl { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the column's value represented as Unknown type on server side
        /// </summary>
        public bool? IsUnknown { get; set; }

        /// <summary>
        /// Gets or sets an info class that encapsulates upload restriction limitations
        /// </summary>
        public FileUploadRestrictionsModel UploadRestrictions { get; set; }

        /// <summary>
        /// Gets or sets the value that indicates whether the column is show or hide.
        /// </summary>
        public bool? Visible { get; set; }

        /// <summary>
        /// Gets or sets the hint of this dataSetColumn.
        /// </summary>
        public string Hint { get; set; }

        /// <summary>
        /// Gets or sets the horizontal alignment of the column item.
        /// Server should init this property to avoid conflicts between default client stylesheet and settings defined on the server wise.
        /// </summary>
        public HorizontalAlignmentStyle? TextHorizontalAlignment { get; set; }

        /// <summary>
        /// Gets or sets the horizontal alignment of the column caption.
        /// Server should init this property to avoid conflicts between default client stylesheet and settings defined on the server wise.
        /// </summary>
        public HorizontalAlignmentStyle? CaptionHorizontalAlignment { get; set; }

        /// <summary>
        /// Gets or sets the orientation of the column caption
        /// </summary>
        public TextOrientationStyle? CaptionOrientation { get; set; }

        /// <summary>
        /// Gets or sets range items values as an array of Strings. The length of the array shouldn't be 0, but there are no limitations from both sides.
        /// </summary>
        public string[] RangeValues { get; set; }

        /// <summary>
        /// Gets or sets range items values as a key-value Dictionary where Keys represent unique identifiers of range items
        /// </summary>
        public Dictionary<int, string> RangeKeyValues { get; set; }

        /// <summary>
        /// Data Set model may have a View which is more compact version of full content and which can be extended to the full
        /// Rather often this View contains some sort of a DropBox control that shows a list of items when user clicks on that control
        /// Property indicates if this DropBox represents a Range or not
        /// </summary>
        public bool? IsRange { get; set; }

        /// <summary>
        /// Data Set model may have a View which is more compact version of full content and which can be extended to the full
        /// Rarely this View contains an ObjectSelectorInvoker control which label is updated depending on the row (object) that is 
        /// selected within this ObjectSelector
        /// Property indicates if the column represents an ObjectSelectorInvoker or not
        /// </summary>
        public bool? IsObjectSelector { get; set; }
    }
}
