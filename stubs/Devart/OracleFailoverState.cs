// Stand-in for Devart dotConnect for Oracle's OracleFailoverState (not served by NuGet): only the
// members this product calls.
namespace Devart.Data.Oracle
{
    public enum OracleFailoverState
    {
        Begin,
        End,
        Abort,
        Reauth,
        Error,
    }
}
