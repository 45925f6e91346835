// Part of the stand-in for General SQL Parser (gudusoft, not served by NuGet): splits SQL text
// into source tokens for the T-SQL and Oracle dialects.
using System.Collections.Generic;

namespace gudusoft.gsqlparser
{
    /// <summary>
    /// Cuts SQL text into tokens in one pass: Tokenize picks each token's type from its first one
    /// or two characters, and the Skip helpers return the index just past it, so the tokens' texts
    /// joined back give the input unchanged. A CR LF pair makes one line-break token, kept apart
    /// from other whitespace. Square-bracket identifiers and @ variables are read only for T-SQL,
    /// and :name bind variables only for Oracle. Words are all typed ttkeyword. An unclosed comment
    /// or quote runs to the end of the text. Operators take the first entry of MultiCharOperators
    /// that matches, else a single character.
    /// </summary>
    internal static class SqlLexer
    {
        private static readonly string[] MultiCharOperators = { "<=", ">=", "<>", "!=", "!<", "!>", "||", "::", "+=", "-=", "*=", "/=", "%=", "&=", "|=", "^=", "=>" };

        public static List<TSourceToken> Tokenize(string text, EDbVendor vendor)
        {
            var tokens = new List<TSourceToken>();
            int i = 0;
            int n = text.Length;
            while (i < n)
            {
                int start = i;
                char c = text[i];
                ETokenType type;
                if (c == '\r' || c == '\n')
                {
                    i += (c == '\r' && i + 1 < n && text[i + 1] == '\n') ? 2 : 1;
                    type = ETokenType.ttreturn;
                }
                else if (char.IsWhiteSpace(c))
                {
                    while (i < n && char.IsWhiteSpace(text[i]) && text[i] != '\r' && text[i] != '\n')
                    {
                        i++;
                    }
                    type = ETokenType.ttwhitespace;
                }
                else if (c == '-' && At(text, i + 1, '-'))
                {
                    while (i < n && text[i] != '\r' && text[i] != '\n')
                    {
                        i++;
                    }
                    type = ETokenType.ttsimplecomment;
                }
                else if (c == '/' && At(text, i + 1, '*'))
                {
                    int close = text.IndexOf("*/", i + 2, System.StringComparison.Ordinal);
                    i = close < 0 ? n : close + 2;
                    type = ETokenType.ttbracketedcomment;
                }
                else if (c == '\'' || ((c == 'N' || c == 'n') && At(text, i + 1, '\'')))
                {
                    i = SkipQuoted(text, c == '\'' ? i : i + 1, '\'');
                    type = ETokenType.ttsqstring;
                }
                else if (c == '[' && vendor == EDbVendor.dbvmssql)
                {
                    i = SkipQuoted(text, i, ']');
                    type = ETokenType.ttidentifier;
                }
                else if (c == '"')
                {
                    i = SkipQuoted(text, i, '"');
                    type = ETokenType.ttidentifier;
                }
                else if (char.IsDigit(c) || (c == '.' && i + 1 < n && char.IsDigit(text[i + 1])))
                {
                    i = SkipNumber(text, i);
                    type = ETokenType.ttnumber;
                }
                else if (IsWordStart(c))
                {
                    i = SkipWord(text, i + 1);
                    type = ETokenType.ttkeyword;
                }
                else if (c == '@' && vendor == EDbVendor.dbvmssql && i + 1 < n && (IsWordStart(text[i + 1]) || text[i + 1] == '@'))
                {
                    i = SkipWord(text, i + 1);
                    type = ETokenType.ttsqlvar;
                }
                else if (c == ':' && vendor == EDbVendor.dbvoracle && i + 1 < n && (IsWordStart(text[i + 1]) || char.IsDigit(text[i + 1])))
                {
                    i = SkipWord(text, i + 1);
                    type = ETokenType.ttbindvar;
                }
                else if (c == '@')
                {
                    i++;
                    type = ETokenType.ttatsign;
                }
                else if (c == ':' && !At(text, i + 1, ':') && !At(text, i + 1, '='))
                {
                    i++;
                    type = ETokenType.ttcolon;
                }
                else if (c == '?')
                {
                    i++;
                    type = ETokenType.ttquestionMark;
                }
                else
                {
                    i += OperatorLength(text, i);
                    type = ETokenType.ttsymbol;
                }

                var token = new TSourceToken(text.Substring(start, i - start), type, start, tokens.Count);
                token.Length = i - start;
                tokens.Add(token);
            }
            return tokens;
        }

        private static bool At(string text, int index, char c)
        {
            return index < text.Length && text[index] == c;
        }

        private static bool IsWordStart(char c)
        {
            return char.IsLetter(c) || c == '_' || c == '#';
        }

        private static int SkipWord(string text, int i)
        {
            while (i < text.Length && (char.IsLetterOrDigit(text[i]) || text[i] == '_' || text[i] == '$' || text[i] == '#' || text[i] == '@'))
            {
                i++;
            }
            return i;
        }

        /// <summary>
        /// Skips a quoted run starting at the opening character; a doubled closing character is
        /// part of the text. An unclosed run ends with the text.
        /// </summary>
        private static int SkipQuoted(string text, int i, char close)
        {
            i++;
            while (i < text.Length)
            {
                if (text[i] == close)
                {
                    if (i + 1 < text.Length && text[i + 1] == close)
                    {
                        i += 2;
                        continue;
                    }
                    return i + 1;
                }
                i++;
            }
            return i;
        }

        private static int SkipNumber(string text, int i)
        {
            int n = text.Length;
            if (text[i] == '0' && i + 1 < n && (text[i + 1] == 'x' || text[i + 1] == 'X'))
            {
                i += 2;
                while (i < n && System.Uri.IsHexDigit(text[i]))
                {
                    i++;
                }
                return i;
            }

            while (i < n && char.IsDigit(text[i]))
            {
                i++;
            }
            if (i < n && text[i] == '.')
            {
                i++;
                while (i < n && char.IsDigit(text[i]))
                {
                    i++;
                }
            }
            if (i < n && (text[i] == 'e' || text[i] == 'E'))
            {
                int j = i + 1;
                if (j < n && (text[j] == '+' || text[j] == '-'))
                {
                    j++;
                }
                if (j < n && char.IsDigit(text[j]))
                {
                    i = j;
                    while (i < n && char.IsDigit(text[i]))
                    {
                        i++;
                    }
                }
            }
            return i;
        }

        private static int OperatorLength(string text, int i)
        {
            foreach (string op in MultiCharOperators)
            {
                if (string.CompareOrdinal(text, i, op, 0, op.Length) == 0)
                {
                    return op.Length;
                }
            }
            return 1;
        }
    }
}
