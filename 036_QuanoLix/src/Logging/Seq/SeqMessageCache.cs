/*
 * Buffers Seq RawEvent objects in a per-process MemoryCache and sends them in batches through a
 * SeqAppender. AddToCache stores events under a static semaphore. WriteToSeq drains every entry
 * under that same semaphore and then sends the batch outside it. WriteToSeq runs on a five-second
 * timer, which is started only when the constructor's connection check succeeds, and again on
 * Dispose. Because the semaphore is static, all instances in the process serialize their cache
 * access against one another.
 */
using System;
using System.Runtime.Caching;
using System.Threading;
using System.Globalization;
using System.Linq;

namespace QuanoLix.Logging.Seq;

internal class SeqMessageCache : IDisposable
{
    private static readonly SemaphoreSlim SemaphoreSlim = new SemaphoreSlim(1);
    private readonly MemoryCache cache;
    private CacheItemPolicy policy;
    private readonly SeqAppender seqAppender;
    public bool SeqEnabled;
    private int cachedItems;
    private int writtenItems;
    /// <summary>
    /// Each instance owns its timer, so disposing an instance stops and disposes only its own.
    /// </summary>
    private readonly System.Timers.Timer SeqTimer = new ();

    public SeqMessageCache(string serverUrl, string apiKey)
    {
        var process = System.Diagnostics.Process.GetCurrentProcess();

        // The cache name combines the machine name and the process id.
        cache = new MemoryCache($"{process.MachineName}_{process.Id}");
        seqAppender = new SeqAppender {ServerUrl = serverUrl, ApiKey = apiKey};
        if (seqAppender.CheckConnection())
        {
            SeqEnabled = true;
            SeqTimer.Interval = TimeSpan.FromSeconds(5).TotalMilliseconds;
            SeqTimer.AutoReset = true;
            SeqTimer.Enabled = true;
            SeqTimer.Elapsed += SeqTimerOnElapsed;
            SeqTimer.Start();
        }
        else
        {
            SeqEnabled = false;
        }
    }

    /// <summary>
    /// Only InvalidOperationException is swallowed here; any other exception from a flush escapes
    /// the timer callback.
    /// </summary>
    private void SeqTimerOnElapsed(object sender, System.Timers.ElapsedEventArgs e)
    {
        try
        {
            WriteToSeq();
        }
        catch (InvalidOperationException)
        {
        }
    }

    public void AddToCache(RawEvent cacheItem)
    {
        // Each entry expires ten seconds after insertion. With the five-second timer running, an
        // event is normally flushed before it lapses; without the timer, entries simply expire.
        policy = new CacheItemPolicy()
        {
            AbsoluteExpiration = DateTimeOffset.Now.AddSeconds(10),
            Priority = CacheItemPriority.Default
        };

        SemaphoreSlim.Wait();
        try
        {
            // The running counter keeps keys unique even when two events get the same timestamp
            // text.
            var key =
                $"KEY{cachedItems}_{DateTime.UtcNow.ToString(CultureInfo.InvariantCulture)}";
            cache.Set(key, cacheItem, policy);
            cachedItems++;
        }
        catch
        {
            // well...
        }
        finally
        {
            SemaphoreSlim.Release();
        }
    }

    public void WriteToSeq()
    {
        RawEvents events = null;

        SemaphoreSlim.Wait();
        try
        {
            // The array is sized from the count at this moment, so slots after the last RawEvent
            // stay null until the array is trimmed below.
            events = new RawEvents { Events = new RawEvent[cache.GetCount()] };

            long idx = 0;
            // Every entry is removed whether or not it is a RawEvent, while idx counts only the
            // events actually copied.
            foreach (var cacheItem in cache.ToArray())
            {
                if (cacheItem.Value is RawEvent evnts)
                {
                    events.Events[idx] = evnts;
                    idx++;
                    writtenItems++;
                }

                cache.Remove(cacheItem.Key);
            }

            // Trims the array to the copied events; for example, 5 counted slots holding 3
            // RawEvents yield a 3-element array.
            events.Events = events.Events.Take((int)idx).ToArray();
        }
        catch
        {
            // well...
        }
        finally
        {
            SemaphoreSlim.Release();
        }

        // Send runs after the semaphore is released, so AddToCache callers are not held up during
        // delivery. An empty cache still yields a non-null, empty batch here.
        if (events != null)
        {
            seqAppender.Send(events);
        }
    }

    protected virtual void Dispose(bool disposing)
    {
        if (disposing)
        {
            // The final flush must run before the cache is disposed, because WriteToSeq reads and
            // empties it.
            WriteToSeq();
            SeqTimer.Stop();
            SeqTimer.Dispose();
            cache?.Dispose();
        }
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }
}
