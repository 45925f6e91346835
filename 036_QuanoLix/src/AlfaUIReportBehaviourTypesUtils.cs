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
            if (!Enum.IsDefined(typeof(AlfaUIReportBehaviourTypes), aValue))
                return ((byte)aValue).ToString();
            string name = aValue.ToString();
            var buf = new System.Text.StringBuilder(name.Length + 4);
            for (int i = 0; i < name.Length; i++)
            {
                if (i > 0 && char.IsUpper(name[i]))
                    buf.Append(' ');
                buf.Append(name[i]);
            }
            return buf.ToString();
        }
    }
}
