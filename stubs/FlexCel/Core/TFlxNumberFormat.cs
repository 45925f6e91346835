// Stand-in for FlexCel's TFlxNumberFormat (not served by NuGet): only the members this product calls.
using System.Globalization;
using System.Text;
using NPOI.SS.UserModel;

namespace FlexCel.Core
{
    public static class TFlxNumberFormat
    {
        /// <summary>True when a number format shows a date or a time.</summary>
        public static bool HasDate(string aFormat)
        {
            if (string.IsNullOrEmpty(aFormat))
                return false;
            return DateUtil.IsADateFormat(-1, aFormat);
        }

        /// <summary>The short date of the current culture as an Excel number format.</summary>
        public static string RegionalDateString
        {
            get { return ToExcelFormat(CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern); }
        }

        /// <summary>The short date and short time of the current culture as an Excel number format.</summary>
        public static string RegionalDateTimeString
        {
            get
            {
                DateTimeFormatInfo dtf = CultureInfo.CurrentCulture.DateTimeFormat;
                return ToExcelFormat(dtf.ShortDatePattern + " " + dtf.ShortTimePattern);
            }
        }

        /// <summary>Turns a .NET date/time pattern into the Excel number format that shows the same.</summary>
        private static string ToExcelFormat(string aPattern)
        {
            DateTimeFormatInfo dtf = CultureInfo.CurrentCulture.DateTimeFormat;
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < aPattern.Length; i++)
            {
                char c = aPattern[i];
                switch (c)
                {
                    case 'M':
                        sb.Append('m');
                        break;
                    case 'H':
                        sb.Append('h');
                        break;
                    case 't':
                        if (i + 1 < aPattern.Length && aPattern[i + 1] == 't')
                            i++;
                        sb.Append("AM/PM");
                        break;
                    case '/':
                        sb.Append(Quote(dtf.DateSeparator));
                        break;
                    case ':':
                        sb.Append(Quote(dtf.TimeSeparator));
                        break;
                    case 'f':
                    case 'F':
                    case 'z':
                    case 'K':
                        break;
                    case '\'':
                    case '"':
                        int end = aPattern.IndexOf(c, i + 1);
                        if (end < 0)
                            end = aPattern.Length;
                        sb.Append(Quote(aPattern.Substring(i + 1, end - i - 1)));
                        i = end;
                        break;
                    case '\\':
                        if (i + 1 < aPattern.Length)
                            sb.Append(Quote(aPattern[++i].ToString()));
                        break;
                    default:
                        sb.Append(c);
                        break;
                }
            }
            return sb.ToString().Trim();
        }

        private static string Quote(string s)
        {
            if (s.Length == 0)
                return s;
            if (s == "/" || s == ":" || s == "." || s == "-" || s == " " || s == ",")
                return s;
            return "\"" + s.Replace("\"", string.Empty) + "\"";
        }
    }
}
