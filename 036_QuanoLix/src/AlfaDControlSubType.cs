namespace QuanoLix
{
    /// <summary>
    /// The sub types of interface controls the view-control descriptor tells apart, as the
    /// control definitions store them (AlfaControlDef.SubType); see also ControlSubtypeNames.
    /// </summary>
    public static class AlfaDControlSubType
    {
        public const string ActionBar = ControlSubtypeNames.ActionBar;
        public const string Anchor = ControlSubtypeNames.Anchor;
        public const string EmbeddedHtml = ControlSubtypeNames.EmbeddedHtml;
        public const string View = ControlSubtypeNames.View;
        public const string Html = "Html";
        public const string IDocument = "IDocument";
        public const string StringEnum = "StringEnum";
    }
}
