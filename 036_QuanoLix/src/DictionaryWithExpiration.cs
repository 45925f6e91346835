/*
 * Keeps key/value pairs that each expire a set time after they were stored, on top of a
 * thread-safe concurrent dictionary. Every value is wrapped with the tick count at which it
 * expires. Expired entries are dropped in two ways: a timer sweeps the whole map on a fixed
 * interval, and any read that finds an expired entry removes it. Entries are never updated in
 * place; every add or update stores a new wrapper with a new deadline. Disposing stops the timer
 * but leaves the stored entries as they are.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace QuanoLix
{
    public class DictionaryWithExpiration<TKey, TValue> : IEnumerable<KeyValuePair<TKey, TValue>>, IDisposable
    {
        public DictionaryWithExpiration(TimeSpan? cleanUpInterval = null)
        {
            // If no interval is given, the sweep runs every five seconds, with the first sweep one
            // interval after construction.
            var interval = cleanUpInterval ?? DefaultCleanupInterval;
            _cleanUpTimer = new System.Threading.Timer(_=>
            {
                // Locking on the timer object lets only one sweep run at a time; a tick that fires
                // while a sweep is still running skips its turn instead of waiting.
                if (System.Threading.Monitor.TryEnter(_cleanUpTimer))
                {
                    try
                    {
                        // Enumerating a ConcurrentDictionary while removing from it is allowed, so
                        // entries can be removed inside the loop.
                        foreach (var item in _internalDictionary)
                        {
                            if (item.Value.IsExpired())
                            {
                                _internalDictionary.TryRemove(item.Key, out var _);
                            }
                        }
                    }
                    finally
                    {
                        System.Threading.Monitor.Exit(_cleanUpTimer);
                    }
                }
            }, null, interval, interval);
        }

        public void AddOrUpdate(TKey key, TValue value, TimeSpan timeToExpiration)
        {
            var expirableValue = new ExpirableValue(value, timeToExpiration);
            // The add path and the update path store the same new wrapper, so updating a key
            // always resets its expiry.
            _ = _internalDictionary.AddOrUpdate(key, expirableValue,
                (TKey k, ExpirableValue v) => expirableValue);
        }

        public bool TryGet(TKey key, out TValue value)
        {
            value = default(TValue);
            // A key that is missing and a key whose entry has expired both give false, with value
            // left at its default.
            if (!_internalDictionary.TryGetValue(key, out var expirableValue))
            {
                return false;
            }

            if (expirableValue.IsExpired())
            {
                var pair = new KeyValuePair<TKey, ExpirableValue>(key, expirableValue);
                // The pair overload removes the entry only while the key still maps to this same
                // wrapper instance, so a value stored at the same moment by another thread is
                // kept.
                _ = _internalDictionary.TryRemove(pair);
                return false;
            }

            value = expirableValue.Value;
            return true;
        }

        public bool TryAdd(TKey key, TValue value, TimeSpan timeToExpiration)
        {
            // TryGet also removes an expired entry, so adding succeeds for a key whose old value
            // has expired.
            if (TryGet(key, out var _))
            {
                return false;
            }
            var expirableValue = new ExpirableValue(value, timeToExpiration);
            return _internalDictionary.TryAdd(key, expirableValue);
        }

        public TValue GetOrAdd(TKey key, Func<TKey, TValue> valueFactory, TimeSpan timeToExpiration)
        {
            if (TryGet(key, out var value))
            {
                return value;
            }

            // The factory runs only when the key is absent. Under contention ConcurrentDictionary
            // may call it more than once, but only one result is kept. The timeToExpiration
            // argument goes to the factory, so the lambda does not capture it.
            var f = _internalDictionary.GetOrAdd(key, (TKey k, TimeSpan v) => new ExpirableValue(valueFactory(k), v), timeToExpiration);
            return f.Value;
        }

        public void Remove(TKey key)
        {
            _ = _internalDictionary.TryRemove(key, out var _);
        }



        /// <summary>
        /// Expired entries are skipped but not removed, and the enumeration shows concurrent
        /// changes, not a fixed snapshot.
        /// </summary>
        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            foreach (var item in _internalDictionary)
            {
                if (item.Value.IsExpired())
                    continue;
                yield return new KeyValuePair<TKey, TValue>(item.Key, item.Value.Value);
            }
        }

        public void Clear()
        {
            _internalDictionary.Clear();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        #region IDisposable Support

        public void Dispose()
        {
            Dispose(disposing: true);
        }

        private bool _disposedValue;

        protected virtual void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                    _cleanUpTimer.Dispose();
                }

                _disposedValue = true;
            }
        }
        #endregion

        #region Class Fields
        private static readonly TimeSpan DefaultCleanupInterval = TimeSpan.FromSeconds(5);

        private readonly System.Threading.Timer _cleanUpTimer;

        private readonly ConcurrentDictionary<TKey, ExpirableValue> _internalDictionary = new ConcurrentDictionary<TKey, ExpirableValue>();
        #endregion Class Fields


        #region Nested Class

        private class ExpirableValue
        {
            public readonly TValue Value;

            public readonly long TicksCountAtExpirationMoment;

            public ExpirableValue(TValue value, TimeSpan timeToExpiration)
            {
                Value = value;

                // Fractions of a millisecond are dropped by the cast. For example, 1.9 ms becomes
                // 1.
                var unsignedTime = (long)timeToExpiration.TotalMilliseconds;
                // Any negative span, such as Timeout.InfiniteTimeSpan (-1 ms), makes the entry
                // never expire.
                if (unsignedTime < 0)
                {
                    TicksCountAtExpirationMoment = long.MaxValue;
                    return;
                }

                TicksCountAtExpirationMoment = Environment.TickCount64 + unsignedTime;
            }

            public bool IsExpired()
            {
                // The comparison is strict, so an entry stored with a zero span stays valid until
                // the 64-bit tick count moves past the tick at which it was stored.
                return Environment.TickCount64 > TicksCountAtExpirationMoment;
            }
        }
        #endregion Nested Class
    }
}
