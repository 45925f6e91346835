namespace PrideRen.Html
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// The attributes of an HTML element, kept in the order they were first set. Names are
    /// compared case-insensitively (HTML rules) and written with the spelling first used. Reading
    /// a missing name gives null; setting null removes the attribute.
    /// </summary>
    public class AlfaHtmlAttributesCollection
    {
        private readonly List<string> keys = new List<string>();
        private readonly Dictionary<string, string> values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public string this[string aKey]
        {
            get
            {
                string val;
                return values.TryGetValue(aKey, out val) ? val : null;
            }
            set
            {
                if (value == null)
                    Remove(aKey);
                else
                    Add(aKey, value);
            }
        }

        /// <summary>
        /// Sets the attribute; an attribute that is already there gets the new value and keeps
        /// its place.
        /// </summary>
        public void Add(string aKey, string aValue)
        {
            if (aKey == null)
                throw new ArgumentNullException(nameof(aKey));
            if (!values.ContainsKey(aKey))
                keys.Add(aKey);
            values[aKey] = aValue ?? "";
        }

        public void Remove(string aKey)
        {
            if (aKey != null && values.Remove(aKey))
                keys.RemoveAll(k => string.Equals(k, aKey, StringComparison.OrdinalIgnoreCase));
        }

        public void Clear()
        {
            keys.Clear();
            values.Clear();
        }

        public bool ContainsKey(string aKey)
        {
            return aKey != null && values.ContainsKey(aKey);
        }

        public int Count
        {
            get { return keys.Count; }
        }

        /// <summary>
        /// A copy of the names in their order, so the collection may change while it is walked.
        /// </summary>
        public ICollection<string> Keys
        {
            get { return keys.ToArray(); }
        }
    }
}
