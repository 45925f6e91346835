using MibeNor.Model.Response.AlfaControlModels.PresentationObjectsModels;
using MibeNor.Model.Response.AlfaControlModels.ValueControl;
using System.Collections.Generic;

namespace MibeNor.Model.Response
{
    /// <summary>
    /// A model class that describes ValueControl for view side
    /// </summary>
    public class ValueControlModel : AlfaControlModelBase
    {
        public ValueControlModel()
        {
            // Tag from the class name is "ValueControl".
            controlModelType = GetType().Name.Replace("Model", "");
        }

        /// <summary>
        /// Model describes ValueFields 
        /// </summary>
        public ValueFieldModel ValueModel { get; set; }

        /// <summary>
        /// Model describes AnchorModels
        /// </summary>
        public List<AnchorModel> LinkModels { get; set; }

        /// <summary>
        /// Text shown above input if nothing is selected
        /// </summary>
        public string TextForUndefinedLink { get; set; }

        /// <summary>
        /// Upload file icon
        /// </summary>
        public IconModel UploadFileIcon { get; set; }

        /// <summary>
        /// Item name of server event used for submit edit search data
        /// </summary>
        public string EditSearchServerEventName { get; set; }

        /// <summary>
        /// Item name of server event used for drop box submit edit view
        /// </summary>
        public string SubmitValueServerEventName { get; set; }

        public ValueFieldTextsModel Texts { get; set; }

        /// <summary>
        /// Is rtl culture in edit search to correctly present width of divs.
        /// </summary>
        public bool IsRtlCulture { get; set; }

        public string ShowObjectSelectorPopupEventName { get; set; }

        public string DropBoxGetEditDataServerEventName { get; set; }

        /// <summary>
        /// Indicates violation of data quality.
        /// </summary>
        public DataQualityViolationElementModel DataQualityViolation { get; set; }

        public string CheckedIconPath { get; set; }

        public string ShowAllText { get; set; }

        public string ShowLessText { get; set; }
    }

    /// <summary>
    /// Model class for ValueField as being on the view side
    /// </summary>
    public class ValueFieldModel : ValueFieldModelBase
    {
        /// <summary>
        /// ValueField IndicatorOptions from server side is mapped to this enum
        /// </summary>
        public enum IndicatorOptionsEnum
        {
            /// <summary>
            /// Numeric values are fixed so they match the server side options they are mapped from.
            /// </summary>
            None = 0,
            SimpleValue = 1,
            SelectableValue = 2,
            Computable = 3,
        }

        private const string ValueFielsSuffix = "_val_fld";

        /// <summary>
        /// For control id "vc1" the field id is "vc1_val_fld".
        /// </summary>
        public static string GetValueFieldId(string ctrlId) => ctrlId + ValueFielsSuffix;

        public string ControlId { get; set; }

        /// <summary>
        /// Follows ControlId; with ControlId null the result is just "_val_fld".
        /// </summary>
        public string ContainerId => GetValueFieldId(ControlId);

        /// <summary>
        /// DataType of ValueField model ex: "integer"
        /// </summary>
        public string DataType { get; set; }

        /// <summary>
        /// ValueField has here model for mapping server side DateTimeFormatInfo
        /// </summary>
        public DateTimeFormatInfoModel DateTimeFormat { get; set; }

        /// <summary>
        /// Indicates if multiline textarea needs to be used
        /// </summary>
        public bool? IsTextArea { get; set; }

        /// <summary>
        /// Indicate if switch should be used
        /// </summary>
        public bool? IsSwitch { get; set; }

        /// <summary>
        /// Indicates if we should use RichText editor
        /// </summary>
        public bool? IsRichText { get; set; }

        public ValueFieldModel.IndicatorOptionsEnum? IndicatorOptions { get; set; }
    }

}
