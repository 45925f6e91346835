#if !NETCOREAPP
namespace System.Threading.Tasks;

using System.Collections.Generic;
using System.Threading;

/// <summary>
/// Declared locally because .NET Framework 4.8 has no <c>Parallel.ForEachAsync</c>, which the
/// view manager calls; newer frameworks ship it. Like the original it runs the body for the
/// items concurrently, at most one worker per processor, each worker taking the next item from
/// the shared source; the first failure cancels the token handed to the bodies still running
/// and no further items are started, and the returned task carries the failures.
/// </summary>
internal static class ParallelForEachAsync
{
    extension(Parallel)
    {
        public static Task ForEachAsync<TSource>(IEnumerable<TSource> source, Func<TSource, CancellationToken, ValueTask> body)
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));
            if (body == null)
                throw new ArgumentNullException(nameof(body));
            return RunAsync(source, body);
        }
    }

    private static async Task RunAsync<TSource>(IEnumerable<TSource> source, Func<TSource, CancellationToken, ValueTask> body)
    {
        using (var cts = new CancellationTokenSource())
        using (IEnumerator<TSource> items = source.GetEnumerator())
        {
            object gate = new object();

            async Task Worker()
            {
                while (!cts.IsCancellationRequested)
                {
                    TSource item;
                    lock (gate)
                    {
                        if (!items.MoveNext())
                            return;
                        item = items.Current;
                    }
                    try
                    {
                        await body(item, cts.Token).ConfigureAwait(false);
                    }
                    catch
                    {
                        cts.Cancel();
                        throw;
                    }
                }
            }

            var workers = new Task[Environment.ProcessorCount];
            for (int i = 0; i < workers.Length; i++)
                workers[i] = Task.Run(Worker);
            await Task.WhenAll(workers).ConfigureAwait(false);
        }
    }
}
#endif
