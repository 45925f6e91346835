namespace TalleRia.Models.ClientContentModels.DxCommon
{
    /// <summary>
    /// Describes a position toward another element
    /// </summary>
    public class DxRelativePositionClientModel
    {
        /// <summary>
        /// Horizontal position values
        /// </summary>
        public static class XPositionType
        {
            /// <summary>
            /// Values for X.
            /// </summary>
            public const string Center = "center";
            public const string Left = "left";
            public const string Right = "right";
        }

        /// <summary>
        /// Vertical position values
        /// </summary>
        public static class YPositionType
        {
            /// <summary>
            /// Values for Y. Center has the same string on both axes, so "center" is valid for X
            /// and Y alike.
            /// </summary>
            public const string Bottom = "bottom";
            public const string Center = "center";
            public const string Top = "top";
        }

        /// <summary>
        /// Plain strings, so nothing limits X and Y to these lists.
        /// </summary>
        public string X { get; set; }
        public string Y { get; set; }
    }
}
