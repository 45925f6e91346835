// Stand-in for Devart dotConnect for Oracle's OracleException (not served by NuGet): only the
// members this product calls.
using System;
using System.Data.Common;

namespace Devart.Data.Oracle
{
    /// <summary>
    /// An error reported by the Oracle server; Code and ErrorCode are the ORA number.
    /// </summary>
    public class OracleException : DbException
    {
        public OracleException(string message, int code, Exception innerException)
            : base(message, innerException)
        {
            Code = code;
        }

        public int Code { get; }

        public override int ErrorCode => Code;
    }
}
