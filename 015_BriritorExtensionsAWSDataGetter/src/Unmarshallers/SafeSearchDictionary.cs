using System.Collections.Generic;

namespace Briritor.Extensions.AWSDataGetter.Unmarshallers
{
    /// <summary>
    /// Read-only view of a dictionary whose indexer gives the default value for a missing key
    /// instead of throwing. A null source is accepted and behaves as an empty dictionary.
    /// </summary>
    public class SafeSearchDictionary<TKey, TValue>
    {
        private readonly IDictionary<TKey, TValue> _source;

        public SafeSearchDictionary(IDictionary<TKey, TValue> source)
        {
            _source = source;
        }

        public TValue this[TKey key]
        {
            get
            {
                TValue value;
                if (_source != null && key != null && _source.TryGetValue(key, out value))
                {
                    return value;
                }

                return default(TValue);
            }
        }
    }
}
