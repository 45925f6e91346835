/*
 * Holds the settings for a single-line text input. The value is kept as a string, and there are
 * separate attribute maps for the outer element and the inner input.
 */
using DevExtreme.AspNet.Mvc;
using System.Collections.Generic;


namespace TalleRia.Models.ClientContentModels
{
    public class DxTextBoxClientModel : DxBaseControlClientModel
    {

        public string Label { get; set; }
        /// <summary>
        /// String constants for LabelMode. The property itself is a free string and starts null.
        /// </summary>
        public static class LabelModeType
        {
            public const string Static = "static";
            public const string Floating = "floating";
            public const string Hidden = "hidden";
        }
        public string LabelMode { get; set; }
        public string Placeholder { get; set; }
        public string Hint { get; set; }
        public string Value { get; set; }
        public string Height { get; set; }
        public string Width { get; set; }
        public int? TabIndex { get; set; }
        public bool? ReadOnly { get; set; }
        public bool? ShowClearButton { get; set; }
        public IDictionary<string, string> ElementAttr { get; set; }
        public IDictionary<string, string> InputAttr { get; set; }
        public object[] Buttons { get; set; }
        public string ValueChangeEvent { get; set; }

        /// <summary>
        /// The only property given a default, top.
        /// </summary>
        public string LabelLocation { get; set; } = "top";
        /// <summary>
        /// Uses the library's TextBoxMode enum. It is nullable, so no mode is set unless one is
        /// assigned.
        /// </summary>
        public TextBoxMode? Mode { get; set; }
    }
}
