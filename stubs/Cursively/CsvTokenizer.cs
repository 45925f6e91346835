// Part of the stand-in for Cursively (not served by NuGet): splits CSV bytes into fields and
// records as RFC 4180 describes, and hands them to a visitor.
using System;

namespace Cursively
{
    /// <summary>
    /// Splits CSV bytes into fields and records. Quoted fields may hold delimiters, line breaks
    /// and doubled quotes; a record ends at CR, LF or CRLF. Empty lines are skipped. Each field is
    /// collected whole and given to the visitor as its final piece.
    /// </summary>
    internal sealed class CsvTokenizer
    {
        private enum State
        {
            StartOfField,
            InUnquotedField,
            InQuotedField,
            QuoteInQuotedField,
        }

        private readonly byte delimiter;
        private byte[] field = new byte[256];
        private int fieldLength;
        private int fieldsInRecord;
        private bool skipLineFeed;
        private State state = State.StartOfField;

        public CsvTokenizer(byte delimiter)
        {
            this.delimiter = delimiter;
        }

        public void ProcessNextChunk(ReadOnlySpan<byte> chunk, CsvReaderVisitorBase visitor)
        {
            for (int i = 0; i < chunk.Length; i++)
            {
                byte b = chunk[i];
                if (skipLineFeed)
                {
                    skipLineFeed = false;
                    if (b == (byte)'\n')
                    {
                        continue;
                    }
                }

                switch (state)
                {
                    case State.StartOfField:
                        if (b == (byte)'"')
                        {
                            state = State.InQuotedField;
                        }
                        else if (b == delimiter)
                        {
                            EndField(visitor);
                        }
                        else if (b == (byte)'\r' || b == (byte)'\n')
                        {
                            // A line break right after a delimiter ends a last, empty field; on
                            // an empty line there is no record at all.
                            if (fieldsInRecord > 0)
                            {
                                EndField(visitor);
                                EndRecord(visitor);
                            }
                            skipLineFeed = b == (byte)'\r';
                        }
                        else
                        {
                            Append(b);
                            state = State.InUnquotedField;
                        }
                        break;

                    case State.InUnquotedField:
                        if (b == delimiter)
                        {
                            EndField(visitor);
                        }
                        else if (b == (byte)'\r' || b == (byte)'\n')
                        {
                            EndField(visitor);
                            EndRecord(visitor);
                            skipLineFeed = b == (byte)'\r';
                        }
                        else
                        {
                            Append(b);
                        }
                        break;

                    case State.InQuotedField:
                        if (b == (byte)'"')
                        {
                            state = State.QuoteInQuotedField;
                        }
                        else
                        {
                            Append(b);
                        }
                        break;

                    case State.QuoteInQuotedField:
                        if (b == (byte)'"')
                        {
                            Append(b);
                            state = State.InQuotedField;
                        }
                        else if (b == delimiter)
                        {
                            EndField(visitor);
                        }
                        else if (b == (byte)'\r' || b == (byte)'\n')
                        {
                            EndField(visitor);
                            EndRecord(visitor);
                            skipLineFeed = b == (byte)'\r';
                        }
                        else
                        {
                            // Text after the closing quote is kept as part of the field.
                            Append(b);
                            state = State.InUnquotedField;
                        }
                        break;
                }
            }
        }

        public void ProcessEndOfStream(CsvReaderVisitorBase visitor)
        {
            if (state == State.StartOfField && fieldsInRecord == 0)
            {
                return;
            }

            // Input that ends without a line break still ends its last field and record; an
            // unclosed quote keeps what was read.
            EndField(visitor);
            EndRecord(visitor);
        }

        private void Append(byte b)
        {
            if (fieldLength == field.Length)
            {
                Array.Resize(ref field, field.Length * 2);
            }
            field[fieldLength++] = b;
        }

        private void EndField(CsvReaderVisitorBase visitor)
        {
            visitor.VisitEndOfField(new ReadOnlySpan<byte>(field, 0, fieldLength));
            fieldLength = 0;
            fieldsInRecord++;
            state = State.StartOfField;
        }

        private void EndRecord(CsvReaderVisitorBase visitor)
        {
            visitor.VisitEndOfRecord();
            fieldsInRecord = 0;
            state = State.StartOfField;
        }
    }
}
