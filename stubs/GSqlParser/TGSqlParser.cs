// Stand-in for General SQL Parser's TGSqlParser (gudusoft, not served by NuGet): only the members
// this product calls; the parsing is done by Microsoft.SqlServer.TransactSql.ScriptDom.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using gudusoft.gsqlparser.nodes;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace gudusoft.gsqlparser
{
    /// <summary>
    /// Parses SQL text into statements and source tokens. T-SQL is parsed by the SQL Server
    /// script parser. Oracle text is read by the same parser after its bind variables (:name)
    /// and || operators are put in T-SQL form, so Oracle-only syntax is reported as an error.
    /// </summary>
    public class TGSqlParser
    {
        private List<TSourceToken> tokens = new List<TSourceToken>();

        public TGSqlParser(EDbVendor vendor)
        {
            DbVendor = vendor;
        }

        public EDbVendor DbVendor { get; }

        public string sqltext { get; set; } = string.Empty;

        /// <summary>
        /// Kept for callers that set it; the whole text is always parsed, and any syntax error
        /// fails the parse.
        /// </summary>
        public bool EnablePartialParsing { get; set; }

        public string Errormessage { get; private set; } = string.Empty;

        public TStatementList sqlstatements { get; private set; } = new TStatementList();

        public TSourceTokenList sourcetokenlist { get; private set; } = new TSourceTokenList(new List<TSourceToken>());

        /// <summary>
        /// Splits sqltext into source tokens without parsing it.
        /// </summary>
        public void tokenizeSqltext()
        {
            tokens = SqlLexer.Tokenize(sqltext ?? string.Empty, DbVendor);
            sourcetokenlist = new TSourceTokenList(tokens);
        }

        /// <summary>
        /// Parses sqltext. Returns 0 on success, the number of syntax errors otherwise (described
        /// in Errormessage), or -1 when the parser itself failed.
        /// </summary>
        public int parse()
        {
            Errormessage = string.Empty;
            sqlstatements = new TStatementList();
            try
            {
                tokenizeSqltext();
                var parser = new TSql160Parser(true);
                IList<ParseError> errors;
                TSqlFragment fragment;
                using (var reader = new StringReader(ToTransactSql(tokens)))
                {
                    fragment = parser.Parse(reader, out errors);
                }

                if (errors.Count > 0)
                {
                    Errormessage = DescribeErrors(errors);
                    return errors.Count;
                }

                var builder = new ScriptDomTreeBuilder(this, tokens);
                foreach (var statement in builder.BuildScript(fragment as TSqlScript))
                {
                    sqlstatements.Add(statement);
                }
                return 0;
            }
            catch (Exception ex)
            {
                Errormessage = ex.Message;
                return -1;
            }
        }

        /// <summary>
        /// Parses a condition or a scalar expression on its own. Returns null when the text is
        /// neither.
        /// </summary>
        public TExpression parseExpression(string text)
        {
            var expressionTokens = SqlLexer.Tokenize(text ?? string.Empty, DbVendor);
            string transactSql = ToTransactSql(expressionTokens);
            var parser = new TSql160Parser(true);
            IList<ParseError> errors;
            TSqlFragment fragment;
            using (var reader = new StringReader(transactSql))
            {
                fragment = parser.ParseBooleanExpression(reader, out errors);
            }
            if (errors.Count > 0 || fragment == null)
            {
                using (var reader = new StringReader(transactSql))
                {
                    fragment = parser.ParseExpression(reader, out errors);
                }
            }
            if (errors.Count > 0 || fragment == null)
            {
                return null;
            }

            var builder = new ScriptDomTreeBuilder(this, expressionTokens);
            return builder.BuildLooseExpression(fragment);
        }

        /// <summary>
        /// The text the SQL Server parser reads: the same length as the source, with Oracle bind
        /// variables written with @ and || written as +.
        /// </summary>
        private string ToTransactSql(List<TSourceToken> sourceTokens)
        {
            var sb = new StringBuilder();
            foreach (var token in sourceTokens)
            {
                string text = token.astext;
                if (DbVendor == EDbVendor.dbvoracle)
                {
                    if (token.tokentype == ETokenType.ttbindvar)
                    {
                        text = "@" + text.Substring(1);
                    }
                    else if (token.tokentype == ETokenType.ttsymbol && text == "||")
                    {
                        text = "+ ";
                    }
                }
                sb.Append(text);
            }
            return sb.ToString();
        }

        private static string DescribeErrors(IList<ParseError> errors)
        {
            return string.Join(Environment.NewLine, errors.Select(e => string.Format("syntax error, line {0}, column {1}: {2}", e.Line, e.Column, e.Message)));
        }
    }
}
