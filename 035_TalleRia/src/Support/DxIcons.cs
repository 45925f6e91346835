namespace TalleRia.Support
{
    /// <summary>
    /// Names of the DevExtreme icons the converters give their menu items, and the CSS class the
    /// client draws such an icon with.
    /// </summary>
    public static class DxIcons
    {
        public static class AutoRenamedDlt
        {
            public static class Name
            {
                /// <summary>
                /// The three dots that open a menu of further commands.
                /// </summary>
                public const string MoreMenu = "overflow";
            }
        }

        public static string GetClientSideClassAttribute(string iconName) => "dx-icon-" + iconName;
    }
}
