#if !NETCOREAPP
namespace System.IO;

using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// Declared locally because .NET Framework 4.8 has no <c>Stream.CopyToAsync(Stream,
/// CancellationToken)</c>, which the SQL Server reader calls to stream a column; newer frameworks
/// ship it. Copies with the default buffer size of the framework (81920 bytes).
/// </summary>
internal static class StreamCopyToAsyncToken
{
    public static Task CopyToAsync(this Stream source, Stream destination, CancellationToken cancellationToken)
    {
        return source.CopyToAsync(destination, 81920, cancellationToken);
    }
}
#endif
