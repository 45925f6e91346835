#if !NETCOREAPP
namespace System.Threading;

using System.Threading.Tasks;

/// <summary>
/// Declared locally because .NET Framework 4.8 has no <c>CancellationTokenSource.CancelAsync</c>,
/// which the core awaits; newer frameworks ship it. Cancels the source on a pool thread, so the
/// registered callbacks do not run on the caller's thread, and completes when they have run.
/// </summary>
internal static class CancellationTokenSourceCancelAsync
{
    extension(CancellationTokenSource source)
    {
        public Task CancelAsync()
        {
            return Task.Run(() => source.Cancel());
        }
    }
}
#endif
