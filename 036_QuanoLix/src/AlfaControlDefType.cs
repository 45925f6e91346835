namespace QuanoLix
{
    /// <summary>
    /// Names of the control types that AlfaControlDef.Type holds (the Type tag of a control
    /// definition, compared ordinally).
    /// </summary>
    public static class AlfaControlDefType
    {
        /// <summary>
        /// A control that shows a fixed text (its caption); with SubType "Anchor" it is shown as a link.
        /// </summary>
        public const string StaticText = "StaticText";

        /// <summary>A button control; its XmlDef holds the button definition.</summary>
        public const string Button = "Button";

        /// <summary>A control that embeds a presentation (SubType "View", "DataSet", ...).</summary>
        public const string Presentation = "Presentation";
    }
}
