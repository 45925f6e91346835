// Helper of this stand-in (no Quanenia counterpart): runs an IMergableLexer over a whole snapshot and
// keeps the tokens in order.
using System.Collections.Generic;

namespace QuaneniaSoftware.Text.Lexing
{
    internal static class TokenList
    {
        internal static List<IToken> Read(ITextSnapshot snapshot, IMergableLexer lexer)
        {
            var tokens = new List<IToken>();
            if (snapshot == null || lexer == null)
            {
                return tokens;
            }
            ITextBufferReader reader = snapshot.GetMergedBufferReader();
            while (!reader.IsAtEnd)
            {
                int before = reader.Offset;
                IToken token = lexer.GetNextToken(reader);
                if (token == null || reader.Offset <= before)
                {
                    break;
                }
                tokens.Add(token);
            }
            return tokens;
        }
    }
}
