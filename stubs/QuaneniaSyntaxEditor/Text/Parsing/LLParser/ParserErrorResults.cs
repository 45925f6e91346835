// Stand-in for the Quanenia framework's ParserErrorResults (not served by NuGet): the error results a
// grammar's handlers return.
namespace QuaneniaSoftware.Text.Parsing.LLParser
{
    public static class ParserErrorResults
    {
        public static readonly IParserErrorResult Continue = new Result(true, true);

        public static readonly IParserErrorResult NoReport = new Result(true, false);

        public static readonly IParserErrorResult Fail = new Result(false, true);

        private sealed class Result : IParserErrorResult
        {
            internal Result(bool proceed, bool report)
            {
                this.Continue = proceed;
                this.ReportError = report;
            }

            public bool Continue { get; private set; }

            public bool ReportError { get; private set; }
        }
    }
}
