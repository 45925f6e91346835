/*
 * Describes one extra button: its Location (default after), name, size, tab order, element
 * attributes, and a nested button model in Options.
 */
using TalleRia.Models.ClientContentModels;
using System.Collections.Generic;

namespace TalleRia.Models.ClientContentModels {
    public class DxCustomButton {
        /// <summary>
        /// These are the two values Location expects, though nothing restricts the property to
        /// them.
        /// </summary>
        public const string SelectBoxButtonLocation_Before = "before";
        public const string SelectBoxButtonLocation_After = "after";
        public string Location { get; set; } = SelectBoxButtonLocation_After;
        public string Name { get; set; }
        public string Height { get; set; }
        public string Width { get; set; }
        public int? TabIndex { get; set; }
        public DxButtonClientModel Options { get; set; }
        public IDictionary<string, string> ElementAttr { get; set; }
    }
}
