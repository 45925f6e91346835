// Stand-in for the Quanenia framework's LL-parser display strings (not served by NuGet): the English
// messages of the parse errors the grammars report.
using System.Collections.Generic;
using System.Globalization;

namespace QuaneniaSoftware.Products.Text.LLParser
{
    public enum SRName
    {
        ParseErrorExpected
    }

    public static class SR
    {
        private static readonly Dictionary<SRName, string> Messages = new Dictionary<SRName, string>
        {
            { SRName.ParseErrorExpected, "{0} expected." }
        };

        public static string GetString(SRName name, params object[] args)
        {
            string text;
            if (!Messages.TryGetValue(name, out text))
            {
                return name.ToString();
            }
            return args != null && args.Length > 0 ? string.Format(CultureInfo.CurrentCulture, text, args) : text;
        }
    }
}
