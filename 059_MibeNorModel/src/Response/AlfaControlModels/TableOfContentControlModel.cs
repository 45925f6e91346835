/*
 * Table of contents control made of a list of items. Each item has an id, a caption, nullable
 * error, warning and hint numbers, a no-violations text, and a color for each severity.
 */
using System.Collections.Generic;

namespace MibeNor.Model.Response.AlfaControlModels
{
    public class TableOfContentControlItemModel
    {
        public string Id { get; set; }
        public string Caption { get; set; }
        public int? Error { get; set; }
        public int? Warning { get; set; }
        public int? Hint { get; set; }
        public string NoViolationsText { get; set; }
        public string DataQualityRuleHintColor { get; set; }
        public string DataQualityRuleErrorColor { get; set; }
        public string DataQualityRuleWarningColor { get; set; }
    }
    public class TableOfContentControlModel : AlfaControlModelBase
    {
        /// <summary>
        /// Unlike the other control models in this set, this constructor sets no controlModelType,
        /// so the value from the base class stays in place.
        /// </summary>
        public TableOfContentControlModel()
        {
        }

        public IList<TableOfContentControlItemModel> Items { get; set; }
    }
}
