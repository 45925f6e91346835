using System;

namespace AlfaCore
{
    /// <summary>
    /// Writes the CSS declarations of guide pages styles (the rules of a class block or of an
    /// inline style attribute).
    /// </summary>
    public static class GPStyleRulesInlineNames
    {
        /// <summary>
        /// One declaration on its own line: "height" and "20px" give "height: 20px;".
        /// </summary>
        public static string GetRuleString(string aRuleName, string aValue)
        {
            return aRuleName + ": " + aValue + ";" + Environment.NewLine;
        }
    }
}
