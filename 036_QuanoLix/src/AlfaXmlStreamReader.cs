using System.IO;
using System.Text;
using System.Xml;

namespace QuanoLix
{
    /// <summary>
    /// A StreamReader for XML text that leaves out the characters XML does not allow (control
    /// characters, lone surrogates ...), so that an XmlReader reading through it does not fail on
    /// data written by other programs.
    /// </summary>
    public class AlfaXmlStreamReader : StreamReader
    {
        private bool lastKeptHighSurrogate;

        public AlfaXmlStreamReader(Stream stream) : base(stream, Encoding.UTF8, true)
        {
        }

        public AlfaXmlStreamReader(string path) : base(path, Encoding.UTF8, true)
        {
        }

        public override int Peek()
        {
            int c = base.Peek();
            while (c != -1 && !IsValidXmlChar(c))
            {
                base.Read();
                c = base.Peek();
            }
            return c;
        }

        public override int Read()
        {
            int c = base.Read();
            while (c != -1 && !IsValidXmlChar(c))
            {
                c = base.Read();
            }
            return c;
        }

        public override int Read(char[] buffer, int index, int count)
        {
            int read;
            do
            {
                read = base.Read(buffer, index, count);
                if (read == 0)
                    return 0;

                // keep the valid characters, moved together at the start; a surrogate is kept only
                // as part of a pair
                int kept = 0;
                for (int i = 0; i < read; i++)
                {
                    char c = buffer[index + i];
                    bool valid;
                    if (char.IsHighSurrogate(c))
                        valid = i + 1 < read ? char.IsLowSurrogate(buffer[index + i + 1]) : char.IsLowSurrogate((char)base.Peek());
                    else if (char.IsLowSurrogate(c))
                        valid = lastKeptHighSurrogate;
                    else
                        valid = IsValidXmlChar(c);
                    if (valid)
                        buffer[index + kept++] = c;
                    lastKeptHighSurrogate = valid && char.IsHighSurrogate(c);
                }
                read = kept;
            }
            while (read == 0);
            return read;
        }

        public override string ReadToEnd()
        {
            var sb = new StringBuilder();
            char[] buffer = new char[4096];
            int read;
            while ((read = Read(buffer, 0, buffer.Length)) > 0)
            {
                sb.Append(buffer, 0, read);
            }
            return sb.ToString();
        }

        private static bool IsValidXmlChar(int c)
        {
            // surrogates are checked as pairs by Read(char[], int, int)
            return XmlConvert.IsXmlChar((char)c) || char.IsSurrogate((char)c);
        }
    }
}
