// Stand-in helper for Aspose.Tasks' typed properties (paid licence, not to use).
using System;
using System.Collections.Generic;

namespace Aspose.Tasks
{
    public abstract class PropertyBag<TKey> where TKey : struct, Enum
    {
        private readonly Dictionary<TKey, object> values = new Dictionary<TKey, object>();

        public T Get<T>(Key<TKey> key) => values.TryGetValue(key.KeyType, out var v) && v is T t ? t : default(T);

        public void Set<T>(Key<TKey> key, T value) => values[key.KeyType] = value;
    }
}
