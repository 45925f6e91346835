// Stand-in for the syntax-editor framework's StringHelper: only the members the project calls.
using System;

namespace QuaneniaSoftware.Text.Utility
{
    public static class StringHelper
    {
        /// <summary>
        /// Returns the whitespace that indents a line by <paramref name="indentAmount"/> columns: spaces
        /// only when tabs are converted to spaces, else as many tabs as fit and spaces for the rest.
        /// </summary>
        public static string GetIndentText(bool convertTabsToSpaces, int tabSize, int indentAmount)
        {
            if (indentAmount <= 0)
            {
                return string.Empty;
            }
            if (convertTabsToSpaces || tabSize <= 0)
            {
                return new string(' ', indentAmount);
            }
            return new string('\t', indentAmount / tabSize) + new string(' ', indentAmount % tabSize);
        }
    }
}
