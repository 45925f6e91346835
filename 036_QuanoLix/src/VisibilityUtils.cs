using System;

namespace QuanoLix
{
    /// <summary>
    /// Helpers for Visibility values read from XML or database text.
    /// </summary>
    public static class VisibilityUtils
    {
        /// <summary>
        /// Reads a visibility from its member name (any case) or its numeric value. Null or empty
        /// text gives Visible, the zero value. Text that names no member throws an
        /// ArgumentException, so a reader that does not catch it stops.
        /// </summary>
        public static Visibility Parse(string aText)
        {
            if (string.IsNullOrWhiteSpace(aText))
            {
                return default(Visibility);
            }
            Visibility ret;
            if (Enum.TryParse(aText.Trim(), true, out ret) && Enum.IsDefined(typeof(Visibility), ret))
            {
                return ret;
            }
            throw new ArgumentException(string.Format("'{0}' is not a valid visibility.", aText), nameof(aText));
        }
    }
}
