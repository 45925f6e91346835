/*
 * Carries the values a class-operation button factory collects before they are copied onto an
 * AlfaButton. Value-type settings are nullable and reference settings may be null, and
 * InitializeButton treats null as "keep the button's current value".
 */
using QuanoLix;

namespace PrideRen
{
    public class ButtonConfig
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Caption { get; set; }
        public ButtonOperation? Operation { get; set; }
        public bool? Visible { get; set; }
        public bool? Enabled { get; set; }
        public bool? IsStandard { get; set; }
        public bool? EditAfterCreate { get; set; }
        public bool? DisableInShowMode { get; set; }
        public bool? Transaction { get; set; }
        public bool? MultiSelect { get; set; }
        public string View { get; set; }
        public string ApplyTo { get; set; }
        public string ApplyToClass { get; set; }
        public string ClassName { get; set; }
        public string ObjectSelector { get; set; }
        public string Shortcut { get; set; }
        public object Tag { get; set; }
        public string Picture { get; set; }
        public string Hint { get; set; }
        public object Tag1 { get; set; }
        /// <summary>
        /// Defaults to empty rather than null, and unlike the other properties it is always copied,
        /// so setting it to null replaces the button's message with null.
        /// </summary>
        public string ConfirmMessage { get; set; } = "";
        public ButtonLocation? Location { get; set; }
        public AlfaButtonType? Type { get; set; }
        public string XmlDef { get; set; }
        public string Parameters { get; set; }
    }
}
