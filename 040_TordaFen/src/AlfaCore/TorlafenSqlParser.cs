/*
 * Abstract base for query parsers, plus static helpers that inspect raw query text. GetParser
 * picks a concrete parser from the text's leading marker, and subclasses supply Parse and
 * CreateQuery. The marker checks strip leading line breaks and whitespace first, so a query may
 * begin with blank lines.
 */
using System;

namespace AlfaCore
{
    public abstract class AlfaSqlParser
    {
        protected AlfaSqlParser()
        {
        }

        public abstract AlfaSqlQuery CreateQuery(String aQueryText);

        public abstract void Parse(String aQueryText);

        public static Boolean IsAQL(String aQueryText)
        {
            // Backspace is stripped here too, unlike the other checks, which trim only CR, LF and
            // whitespace.
            Char[] separator = { '\r', '\n', '\t', '\b', ' ' };

            aQueryText = aQueryText.TrimStart(separator);
            return aQueryText.StartsWith("BRIRITOR_QUERY_400") || aQueryText.StartsWith("BRIRITOR_QUERY_500");
        }

        public static Boolean IsAQL_400(String aQueryText)
        {
            Char[] separator = { '\r', '\n' };

            aQueryText = aQueryText.Trim(separator).Trim();
            return aQueryText.StartsWith("BRIRITOR_QUERY_400");
        }

        public static Boolean IsAQL_500(String aQueryText)
        {
            Char[] separator = { '\r', '\n' };

            aQueryText = aQueryText.Trim(separator).Trim();
            return aQueryText.StartsWith("BRIRITOR_QUERY_500");
        }

        public static AlfaSqlParser GetParser(String aQueryText, AlfaModelSource ms)
        {
            Char[] separator = { '\r', '\n' };

            // For example, "\r\n  BRIRITOR_QUERY_500 ..." loses the line break, then the spaces,
            // and gets the extended parser.
            aQueryText = aQueryText.Trim(separator).Trim();
            if (aQueryText.StartsWith("BRIRITOR_QUERY_400"))
            {
                return new AlfaSqlParser_Std(ms);
            }
            else if (aQueryText.StartsWith("BRIRITOR_QUERY_500"))
            {
                return new AlfaSqlParser_Ext(ms);
            }
            else
            {
                // Text with neither marker cannot be routed to any parser.
                throw new AlfaCoreException(Tr.Translate("Invalid query."));
            }
        }

        /// <summary>
        /// Verifica se uma consulta do Briritor possui agrupamento 
        /// </summary>
        public static Boolean HasGroupByInstructions(String aQueryText)
        {
            // Upper-casing makes the keyword search case-insensitive. The result is true when all
            // three keywords appear anywhere, in any order.
            aQueryText = aQueryText.ToUpperInvariant();
            var instructionsIndex = aQueryText.IndexOf("INSTRUCTIONS");
            var groupByIndex = aQueryText.IndexOf("GROUPBY");
            var endOfInstructionsIndex = aQueryText.IndexOf("ENDOFINSTRUCTIONS");

            if (instructionsIndex != -1 && groupByIndex != -1 && endOfInstructionsIndex != -1)
                return true;
            else
                return false;


        }
    }
}
