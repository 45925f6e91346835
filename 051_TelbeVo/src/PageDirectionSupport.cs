/*
 * Turns left and right CSS property names into physical ones based on the owner's IsRTL flag, so
 * that layout mirrors on right-to-left pages. For example, LeftStyleProperty returns "left" for
 * left-to-right and "right" for right-to-left. Every helper reads anOwner.IsRTL, so a null owner
 * throws NullReferenceException. DynamicStyles keeps four class-name constants.
 */
namespace TelbeVo
{
    using ZendeLin;

    public class PageDirectionSupport
    {
        /// <summary>
        /// Each Right helper returns the opposite of its Left counterpart for the same owner.
        /// </summary>
        public static string RightStyleProperty(IContentProvider anOwner)
        {
            return (!anOwner.IsRTL ? "right" : "left");
        }

        public static string LeftStyleProperty(IContentProvider anOwner)
        {
            return (!anOwner.IsRTL ? "left" : "right");
        }

        public static string PaddingRightStyleProperty(IContentProvider anOwner)
        {
            return (!anOwner.IsRTL ? "padding-right" : "padding-left");
        }

        public static string PaddingLeftStyleProperty(IContentProvider anOwner)
        {
            return (!anOwner.IsRTL ? "padding-left" : "padding-right");
        }

        public static string MarginRightStyleProperty(IContentProvider anOwner)
        {
            return (!anOwner.IsRTL ? "margin-right" : "margin-left");
        }

        public static string MarginLeftStyleProperty(IContentProvider anOwner)
        {
            return (!anOwner.IsRTL ? "margin-left" : "margin-right");
        }

        public static string BorderRightStyleProperty(IContentProvider anOwner)
        {
            return (!anOwner.IsRTL ? "border-right" : "border-left");
        }

        public static string BorderLeftStyleProperty(IContentProvider anOwner)
        {
            return (!anOwner.IsRTL ? "border-left" : "border-right");
        }

        /// <summary>
        /// Fixed class-name strings that do not depend on direction.
        /// </summary>
        public static class DynamicStyles
        {
            public const string FLeft = "torlafen_fleft";
            public const string FRight = "torlafen_fright";
            public const string TextAlignLeft = "torlafen_tal";
            public const string TextAlignRight = "torlafen_tar";
        }
    }
}
