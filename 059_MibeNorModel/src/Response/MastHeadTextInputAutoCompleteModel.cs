/*
 * Masthead text input with auto-complete, holding suggestion items plus caption, placeholder,
 * icon, grouping, parameter strings and child controls; each suggestion item carries caption,
 * value, group, a default flag and a property dictionary.
 */
using System.Collections.Generic;

namespace MibeNor.Model.Response
{
    public class MastHeadTextInputAutoComplete : MastheadItemBase
    {
        public MastHeadTextInputAutoComplete()
        {
            // Controls and Params start as empty lists, but Items is left null until assigned.
            Controls = new List<AlfaControlModelBase>();
            Params = new List<string>();

        }
        public List<MastHeadTextInputAutoCompleteItem> Items { get; set; }
        public string Caption { get; set; }
        public string Placeholder { get; set; }
        public string Icon { get; set; }
        /// <summary>
        /// Defaults to true, unlike the other flags here.
        /// </summary>
        public bool Submit { get; set; } = true;
        public bool? Group { set;get; }
        public string Id { get; set; }

        public string CustomId { get; set; }
        public List<string> Params { get; set; }
        public List<AlfaControlModelBase> Controls { get; set; }
        public string NoDataText { get; set; }
        public string Text { get; set; }
        public string Value { get; set; }

    }

    public class MastHeadTextInputAutoCompleteItem
    {
        public string Caption { set; get; }
        public string Value { set; get; }
        public string Icon { set; get; }
        public string Group { set; get; }
        public bool? Default { set; get; }
        public string Id { set; get; }
        /// <summary>
        /// Starts as an empty dictionary so callers can add properties without creating one.
        /// </summary>
        public Dictionary<string, string> Properties { set; get; } = new Dictionary<string, string>();
        
    }
}
