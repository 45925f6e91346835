#if !NETCOREAPP
namespace System.Data;

using System.Data.Common;
using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// Declared locally because .NET Framework 4.8 has no <c>DbDataReader.GetSchemaTableAsync</c>,
/// which MsSqlCancellationAwareReader calls; newer frameworks ship it. Like the framework's own
/// default, a cancelled token gives a cancelled task, else the schema is read at once.
/// </summary>
internal static class DbDataReaderGetSchemaTableAsync
{
    public static Task<DataTable> GetSchemaTableAsync(this DbDataReader reader, CancellationToken cancellationToken)
    {
        if (cancellationToken.IsCancellationRequested)
            return Task.FromCanceled<DataTable>(cancellationToken);
        try
        {
            return Task.FromResult(reader.GetSchemaTable());
        }
        catch (Exception e)
        {
            return Task.FromException<DataTable>(e);
        }
    }
}
#endif
