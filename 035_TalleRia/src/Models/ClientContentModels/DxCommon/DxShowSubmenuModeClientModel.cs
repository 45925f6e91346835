namespace TalleRia.Models.ClientContentModels.DxCommon
{
    /// <summary>
    /// Describes submenu opening conditions.
    /// </summary>
    public class DxShowSubmenuModeClientModel
    {
        /// <summary>
        /// Describes a submenu open conditions
        /// </summary>
        public static class EventType
        {
            /// <summary>
            /// Values for Name. They are camelCase, as the client reads them.
            /// </summary>
            public const string OnClick = "onClick";
            public const string OnHover = "onHover";
        }

        /// <summary>
        /// Actions' names opening a submenu
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Describes actions' delays before opening a submenu.
        /// </summary>
        public DxShowSubmenuDelayClientModel Delay { get; set; }
    }
}
