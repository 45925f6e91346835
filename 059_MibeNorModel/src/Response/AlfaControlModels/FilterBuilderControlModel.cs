/*
 * Describes a filter builder control and its fields. Each field has a caption, a data field, a
 * data type and an optional list of allowed values, and the control names its target control by
 * id.
 */
using System.Collections;
using System.Collections.Generic;

namespace MibeNor.Model.Response.AlfaControlModels
{
    public class FilterBuilderControlModel : AlfaControlModelBase
    {
        /// <summary>
        /// Starts as an empty list, so a new model has non-null Fields unless a caller sets it to
        /// null.
        /// </summary>
        public IList<FilterBuilderFieldModel> Fields { get; set; } = new List<FilterBuilderFieldModel>();

        public FilterBuilderControlModel()
        {
            controlModelType = "FilterBuilder";
        }

        public string TargetControlId { get; set; }
        public IList Value { get; set; }
        public string IsAnyOfFilterOperationCaption { get; set; }
        public string IsNoneOfFilterOperationCaption { get; set; }
    }

    public class FilterBuilderFieldModel
    {
        public string Caption { get; set; }
        public string DataField { get; set; }
        public string DataType { get; set; }
        public List<string> DataSource { get; set; }
    }
}
