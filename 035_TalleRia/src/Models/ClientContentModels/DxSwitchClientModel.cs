/*
 * Configures a switch on top of the shared base control model: its name, the text for each state,
 * tab order, current value and extra element attributes. Every field is nullable and stays unset
 * until assigned.
 */
using System.Collections.Generic;

namespace TalleRia.Models.ClientContentModels
{
    /// <summary>
    /// <see href='https://js.devexpress.com/Documentation/ApiReference/UI_Components/dxSwitch/Configuration/'/>
    /// </summary>
    public class DxSwitchClientModel : DxBaseControlClientModel
    {
        public string? Name { get; set; }
        public string? SwitchedOffText { get; set; }
        public string? SwitchedOnText { get; set; }
        public int? TabIndex { get; set; }
        public bool? Value { get; set; }

        public IDictionary<string, string>? ElementAttr { get; set; }
    }
}
