// Stand-in for Devart dotConnect for Oracle's OracleDataAdapter (not served by NuGet): only the
// members this product calls; filling and updating run through OracleCommand.
using System.Data.Common;

namespace Devart.Data.Oracle
{
    public class OracleDataAdapter : DbDataAdapter
    {
    }
}
