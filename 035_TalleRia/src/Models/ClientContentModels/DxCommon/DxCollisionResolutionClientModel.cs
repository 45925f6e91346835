namespace TalleRia.Models.ClientContentModels.DxCommon
{
    /// <summary>
    /// An descripton of a collision response by a paired element.
    /// </summary>
    public class DxCollisionResolutionClientModel
    {
        /// <summary>
        /// Describes manual types of collision resolution.
        /// </summary>
        public static class CollisionResolutionType
        {
            /// <summary>
            /// Values for X and Y. "flipfit" is a single lowercase word, not camelCase.
            /// </summary>
            public const string Fit = "fit";
            public const string Flip = "flip";
            public const string Flipfit = "flipfit";
            public const string None = "none";
        }

        /// <summary>
        /// X and Y are separate strings, so each axis can take a different value.
        /// </summary>
        public string X { get; set; }
        public string Y { get; set; }
    }
}
