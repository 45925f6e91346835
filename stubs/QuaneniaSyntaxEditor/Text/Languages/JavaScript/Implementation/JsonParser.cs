// Stand-in for the Quanenia JavaScript add-on's JSON parser (not served by NuGet): checks the text
// against the JSON grammar (RFC 8259) and reports the first syntax error with its position.
using QuaneniaSoftware.Text.Parsing;
using QuaneniaSoftware.Text.Parsing.LLParser.Implementation;

namespace QuaneniaSoftware.Text.Languages.JavaScript.Implementation
{
    internal sealed class JsonParser : IParser
    {
        public IParseData Parse(IParseRequest request)
        {
            var data = new LLParseData { Snapshot = request.Snapshot };
            if (request.Snapshot == null)
            {
                return data;
            }
            var scanner = new Scanner(request.Snapshot.Text);
            scanner.SkipWhitespace();
            if (!scanner.AtEnd)
            {
                if (scanner.ParseValue(0))
                {
                    scanner.SkipWhitespace();
                    if (!scanner.AtEnd)
                    {
                        scanner.Fail("Unexpected text after the end of the JSON value.");
                    }
                }
            }
            if (scanner.ErrorMessage != null)
            {
                TextPosition start = request.Snapshot.OffsetToPosition(scanner.ErrorOffset);
                TextPosition end = request.Snapshot.OffsetToPosition(scanner.ErrorOffset + 1);
                data.Errors.Add(new ParseError(ParseErrorLevel.Error, scanner.ErrorMessage, new TextPositionRange(start, end)));
            }
            return data;
        }

        private sealed class Scanner
        {
            private const int MaxDepth = 512;
            private readonly string text;
            private int offset;

            public Scanner(string text)
            {
                this.text = text;
            }

            public string ErrorMessage { get; private set; }

            public int ErrorOffset { get; private set; }

            public bool AtEnd
            {
                get { return this.offset >= this.text.Length; }
            }

            private char Current
            {
                get { return this.AtEnd ? '\0' : this.text[this.offset]; }
            }

            public bool Fail(string message)
            {
                if (this.ErrorMessage == null)
                {
                    this.ErrorMessage = message;
                    this.ErrorOffset = this.offset;
                }
                return false;
            }

            public void SkipWhitespace()
            {
                while (!this.AtEnd && (this.Current == ' ' || this.Current == '\t' || this.Current == '\r' || this.Current == '\n'))
                {
                    this.offset++;
                }
            }

            public bool ParseValue(int depth)
            {
                if (depth > MaxDepth)
                {
                    return this.Fail("The JSON text is nested too deeply.");
                }
                this.SkipWhitespace();
                switch (this.Current)
                {
                    case '{':
                        return this.ParseObject(depth);
                    case '[':
                        return this.ParseArray(depth);
                    case '"':
                        return this.ParseString();
                    case 't':
                        return this.ParseLiteral("true");
                    case 'f':
                        return this.ParseLiteral("false");
                    case 'n':
                        return this.ParseLiteral("null");
                    default:
                        if (this.Current == '-' || char.IsDigit(this.Current))
                        {
                            return this.ParseNumber();
                        }
                        return this.Fail(this.AtEnd ? "A value is expected before the end of the text." : "A value is expected.");
                }
            }

            private bool ParseObject(int depth)
            {
                this.offset++;
                this.SkipWhitespace();
                if (this.Current == '}')
                {
                    this.offset++;
                    return true;
                }
                while (true)
                {
                    this.SkipWhitespace();
                    if (this.Current != '"')
                    {
                        return this.Fail("A property name in double quotes is expected.");
                    }
                    if (!this.ParseString())
                    {
                        return false;
                    }
                    this.SkipWhitespace();
                    if (this.Current != ':')
                    {
                        return this.Fail("':' is expected after the property name.");
                    }
                    this.offset++;
                    if (!this.ParseValue(depth + 1))
                    {
                        return false;
                    }
                    this.SkipWhitespace();
                    if (this.Current == ',')
                    {
                        this.offset++;
                        continue;
                    }
                    if (this.Current == '}')
                    {
                        this.offset++;
                        return true;
                    }
                    return this.Fail("',' or '}' is expected.");
                }
            }

            private bool ParseArray(int depth)
            {
                this.offset++;
                this.SkipWhitespace();
                if (this.Current == ']')
                {
                    this.offset++;
                    return true;
                }
                while (true)
                {
                    if (!this.ParseValue(depth + 1))
                    {
                        return false;
                    }
                    this.SkipWhitespace();
                    if (this.Current == ',')
                    {
                        this.offset++;
                        continue;
                    }
                    if (this.Current == ']')
                    {
                        this.offset++;
                        return true;
                    }
                    return this.Fail("',' or ']' is expected.");
                }
            }

            private bool ParseString()
            {
                this.offset++;
                while (!this.AtEnd)
                {
                    char ch = this.text[this.offset];
                    if (ch == '"')
                    {
                        this.offset++;
                        return true;
                    }
                    if (ch < ' ')
                    {
                        return this.Fail("A control character is not allowed in a string.");
                    }
                    if (ch == '\\')
                    {
                        this.offset++;
                        char escape = this.Current;
                        if (escape == 'u')
                        {
                            for (int i = 1; i <= 4; i++)
                            {
                                if (this.offset + i >= this.text.Length || !IsHexDigit(this.text[this.offset + i]))
                                {
                                    return this.Fail("'\\u' must be followed by four hexadecimal digits.");
                                }
                            }
                            this.offset += 4;
                        }
                        else if ("\"\\/bfnrt".IndexOf(escape) < 0 || this.AtEnd)
                        {
                            return this.Fail("The escape sequence is not valid.");
                        }
                    }
                    this.offset++;
                }
                return this.Fail("The string is not closed.");
            }

            private bool ParseNumber()
            {
                if (this.Current == '-')
                {
                    this.offset++;
                }
                if (this.Current == '0')
                {
                    this.offset++;
                }
                else if (!this.SkipDigits())
                {
                    return this.Fail("A digit is expected.");
                }
                if (this.Current == '.')
                {
                    this.offset++;
                    if (!this.SkipDigits())
                    {
                        return this.Fail("A digit is expected after the decimal point.");
                    }
                }
                if (this.Current == 'e' || this.Current == 'E')
                {
                    this.offset++;
                    if (this.Current == '+' || this.Current == '-')
                    {
                        this.offset++;
                    }
                    if (!this.SkipDigits())
                    {
                        return this.Fail("A digit is expected in the exponent.");
                    }
                }
                return true;
            }

            private bool SkipDigits()
            {
                int start = this.offset;
                while (this.Current >= '0' && this.Current <= '9')
                {
                    this.offset++;
                }
                return this.offset > start;
            }

            private bool ParseLiteral(string literal)
            {
                if (string.CompareOrdinal(this.text, this.offset, literal, 0, literal.Length) == 0)
                {
                    this.offset += literal.Length;
                    return true;
                }
                return this.Fail("A value is expected.");
            }

            private static bool IsHexDigit(char ch)
            {
                return (ch >= '0' && ch <= '9') || (ch >= 'a' && ch <= 'f') || (ch >= 'A' && ch <= 'F');
            }
        }
    }
}
