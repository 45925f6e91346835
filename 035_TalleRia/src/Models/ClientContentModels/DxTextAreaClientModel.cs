/*
 * Configures a multi-line text input on the shared base control model. Label location is the only
 * non-nullable setting and defaults to "top"; every other value stays null until set.
 */
using System.Collections.Generic;

namespace TalleRia.Models.ClientContentModels
{
    public class DxTextAreaClientModel : DxBaseControlClientModel
    {
        public string? Value { get; set; }
        public string? Label { get; set; }
        public string LabelLocation { get; set; } = "top";
        public string? Height { get; set; }
        public string? Width { get; set; }
        public int? TabIndex { get; set; }
        public IDictionary<string, string>? ElementAttr { get; set; }

        public string? Placeholder { get; set; }

        public bool? AutoResizeEnabled { get; set; }


    }
}
