namespace QuanoLix
{
    /// <summary>
    /// The values of a control definition's Dock (AlfaControlDef.Dock, a string), as the view
    /// definitions write them ("Top", "Fill").
    /// </summary>
    public static class DockStyles
    {
        public const string Top = "Top";
        public const string Fill = "Fill";
    }
}
