/*
 * Thread-safe unordered store of widespread changes: any thread may add, and TryTake removes some
 * item or returns false when the store is empty.
 */
using System.Collections.Concurrent;

namespace AlfaCore.Infrastructure.WidspreadChanges;
internal class DefaultWidespreadChangesCollection : IWidespreadChangesCollection
{
    public void Add(WidspreadChangeBase changed) => this._changes.Add(changed);

    public bool TryTake(out WidspreadChangeBase changed) => this._changes.TryTake(out changed!);

    private readonly ConcurrentBag<WidspreadChangeBase> _changes = new();
}
