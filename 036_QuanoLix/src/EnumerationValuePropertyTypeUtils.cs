using System;

namespace QuanoLix
{
    /// <summary>
    /// Helpers for EnumerationValuePropertyType values read from XML or database text.
    /// </summary>
    public static class EnumerationValuePropertyTypeUtils
    {
        /// <summary>
        /// Reads an enumeration value property type from its member name (any case, as written by
        /// ToString) or its numeric value. Null or empty text gives String, the zero value. Text
        /// that names no member throws an ArgumentException.
        /// </summary>
        public static EnumerationValuePropertyType Parse(string aText)
        {
            if (string.IsNullOrWhiteSpace(aText))
            {
                return default(EnumerationValuePropertyType);
            }
            EnumerationValuePropertyType ret;
            if (Enum.TryParse(aText.Trim(), true, out ret) && Enum.IsDefined(typeof(EnumerationValuePropertyType), ret))
            {
                return ret;
            }
            throw new ArgumentException(string.Format("'{0}' is not a valid enumeration value property type.", aText), nameof(aText));
        }
    }
}
