/*
 * Settings holder whose layout and input options stay null unless set, plus a string list data
 * source with key and display field names.
 */
using System.Collections.Generic;

namespace TalleRia.Models.ClientContentModels
{
    public class DxAutoCompleteClientModel
    {
        public string? Placeholder { get; set; }
        public object[]? Buttons { get; set; }
        public string? Height { get; set; }
        public string? Width { get; set; }
        public int? TabIndex { get; set; }
        public IDictionary<string, string>? ElementAttr { get; set; }

        /// <summary>
        /// Starts as an empty list rather than null, so items can be added without creating it
        /// first.
        /// </summary>
        public List<string> DataSource { get; set; } = [];
        public string KeyExpr { get; set; } = "key";
        public string DisplayExpr { get; set; } = "value";
    }
}
