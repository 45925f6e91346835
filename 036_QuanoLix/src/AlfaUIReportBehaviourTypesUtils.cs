using System;

namespace QuanoLix
{
    /// <summary>
    /// Display texts of AlfaUIReportBehaviourTypes, as shown to the user.
    /// </summary>
    public static class AlfaUIReportBehaviourTypesUtils
    {
        /// <summary>
        /// Returns the display text of <paramref name="aValue"/>: its member name with a space
        /// before each inner capital ("Not Visible"). An undefined value gives its number.
        /// </summary>
        public static string ToString(AlfaUIReportBehaviourTypes aValue)
        {
            return AlfaUIBehaviourTypesUtils.DisplayText(aValue);
        }
    }
}
