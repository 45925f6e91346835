// Part of the FlexCel stand-in (not served by NuGet): splits delimited text (CSV) into records for XlsFile.Open.
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace FlexCel.XlsAdapter
{
    internal static class DelimitedTextReader
    {
        /// <summary>Records of fields; a field in double quotes may hold the delimiter, line breaks and "" for a quote.</summary>
        public static IEnumerable<List<string>> ReadRecords(TextReader aReader, char aDelimiter)
        {
            List<string> fields = new List<string>();
            StringBuilder field = new StringBuilder();
            bool inQuotes = false;
            bool any = false;
            int ch;
            while ((ch = aReader.Read()) >= 0)
            {
                char c = (char)ch;
                any = true;
                if (inQuotes)
                {
                    if (c == '"')
                    {
                        if (aReader.Peek() == '"')
                        {
                            field.Append('"');
                            aReader.Read();
                        }
                        else
                            inQuotes = false;
                    }
                    else
                        field.Append(c);
                }
                else if (c == '"' && field.Length == 0)
                    inQuotes = true;
                else if (c == aDelimiter)
                {
                    fields.Add(field.ToString());
                    field.Clear();
                }
                else if (c == '\r' || c == '\n')
                {
                    if (c == '\r' && aReader.Peek() == '\n')
                        aReader.Read();
                    fields.Add(field.ToString());
                    field.Clear();
                    yield return fields;
                    fields = new List<string>();
                    any = false;
                }
                else
                    field.Append(c);
            }
            if (any)
            {
                fields.Add(field.ToString());
                yield return fields;
            }
        }
    }
}
