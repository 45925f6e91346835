using System;

namespace QuanoLix
{
    /// <summary>
    /// Display texts of AlfaUIBehaviourTypes, as shown in design grids, and the way back.
    /// </summary>
    public static class AlfaUIBehaviourTypesUtils
    {
        /// <summary>
        /// Returns the display text of <paramref name="aValue"/>: its member name with a space
        /// before each inner capital ("Visible Not Executable"). An undefined value gives its
        /// number.
        /// </summary>
        public static string ToString(AlfaUIBehaviourTypes aValue)
        {
            return DisplayText(aValue);
        }

        /// <summary>
        /// The member name of a byte-based enum value with a space before each inner capital; an
        /// undefined value gives its number.
        /// </summary>
        internal static string DisplayText(Enum aValue)
        {
            if (!Enum.IsDefined(aValue.GetType(), aValue))
                return Convert.ToByte(aValue).ToString();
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

        /// <summary>
        /// Reads a value from its display text, its member name (any case, spaces ignored) or its
        /// number. Empty or unknown text gives Default, as the XML reader of ADIF objects does.
        /// </summary>
        public static AlfaUIBehaviourTypes ParseDesc(string aDesc)
        {
            if (string.IsNullOrWhiteSpace(aDesc))
                return AlfaUIBehaviourTypes.Default;
            AlfaUIBehaviourTypes ret;
            if (Enum.TryParse(aDesc.Replace(" ", "").Trim(), true, out ret) && Enum.IsDefined(typeof(AlfaUIBehaviourTypes), ret))
                return ret;
            return AlfaUIBehaviourTypes.Default;
        }
    }
}
