namespace QuanoLix
{
    /// <summary>
    /// The interface control types the view-control descriptor names, as the control definitions
    /// store them (AlfaControlDef.Type); see also AlfaControlDefType.
    /// </summary>
    public static class AlfaDControlType
    {
        public const string Page = "Page";
    }
}
