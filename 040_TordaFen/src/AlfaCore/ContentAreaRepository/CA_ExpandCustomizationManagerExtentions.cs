/*
 * String helpers that reshape text into an identifier-friendly form, either by replacing runs of
 * disallowed characters with underscores or by spelling digits as letters.
 */
using System.Text.RegularExpressions;

namespace AlfaCore.ContentAreaRepository
{

    public static class CA_ExpandCustomizationManagerExtentions
    {
        /// <summary>
        /// The trailing + makes each run of disallowed characters collapse into a single
        /// underscore, so "a-b  c" becomes "a_b_c".
        /// </summary>
        private static readonly Regex _invalidChars = new Regex(@"[^0-1a-zA-Z_]+", RegexOptions.Compiled);

        public static string EnsureValidId(this string input)
        {
            return _invalidChars.Replace(input, "_");
        }

        public static string EnsureHashNoDigits(this string input)
        {
            // Each digit becomes the letter at the same position, 0 to A through 9 to J, so "a19"
            // becomes "aBJ".
            input = input.Replace("0", "A");
            input = input.Replace("1", "B");
            input = input.Replace("2", "C");
            input = input.Replace("3", "D");
            input = input.Replace("4", "E");
            input = input.Replace("5", "F");
            input = input.Replace("6", "G");
            input = input.Replace("7", "H");
            input = input.Replace("8", "I");
            input = input.Replace("9", "J");

            return input;
        }
    }
}
