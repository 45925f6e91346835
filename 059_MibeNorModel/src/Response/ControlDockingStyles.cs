/*
 * String constants naming dock positions, plus a check for whether a dock value is one of the five
 * docked ones.
 */
namespace MibeNor.Model.Response
{
    public static class ControlDockingStyles
    {
        public const string None = "None";
        public const string Top = "Top";
        public const string Bottom = "Bottom";
        public const string Left = "Left";
        public const string Right = "Right";
        public const string Fill = "Fill";
        /// <summary>
        /// Returns false for None, null and any other string; the comparison is case-sensitive, so
        /// "top" is not docked.
        /// </summary>
        public static bool IsDocked(string aStr)
        {
            return aStr == Top || aStr == Bottom || aStr == Left || aStr == Right || aStr == Fill;
        }
    }
}
