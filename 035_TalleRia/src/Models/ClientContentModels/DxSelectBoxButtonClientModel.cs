/*
 * Holds the settings for one extra button attached to a select box: its name, size, tab order,
 * placement, nested button options and an attribute map. Only Location has a default.
 */
using DevExtreme.AspNet.Mvc;
using System.Collections.Generic;


namespace TalleRia.Models.ClientContentModels
{
    public class DxSelectBoxButtonClientModel
    {
        public string Name { get; set; }
        public string Height
        {
            get;
            set;
        }
        public string Width
        {
            get;
            set;
        }
        public int? TabIndex
        {
            get;
            set;
        }
        public const string SelectBoxButtonLocation_Before = "before";
        public const string SelectBoxButtonLocation_After = "after";
        /// <summary>
        /// Defaults to the after constant. The two constants above are the only placement values
        /// declared here, and the setter accepts any string.
        /// </summary>
        public string Location { get; set; } = SelectBoxButtonLocation_After;
        public DxButtonClientModel Options { get; set; }
        public IDictionary<string, string> ElementAttr { get; set; }
    }
}
