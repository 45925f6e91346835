namespace PrideRen.Html
{
    using System;
    using System.Collections.Generic;
    using System.Text;

    /// <summary>
    /// The inline CSS of an HTML element (the "style" attribute), as property/value pairs in the
    /// order they were first set. Property names are compared case-insensitively. Reading a
    /// missing property gives null; setting null or "" removes it.
    /// </summary>
    public class AlfaCssStylesCollection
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
                Add(aKey, value);
            }
        }

        /// <summary>
        /// Sets the property; one that is already there gets the new value and keeps its place.
        /// A null or empty value removes it.
        /// </summary>
        public void Add(string aKey, string aValue)
        {
            if (aKey == null)
                throw new ArgumentNullException(nameof(aKey));
            aKey = aKey.Trim();
            if (string.IsNullOrEmpty(aValue))
            {
                Remove(aKey);
                return;
            }
            if (!values.ContainsKey(aKey))
                keys.Add(aKey);
            values[aKey] = aValue.Trim();
        }

        public void Remove(string aKey)
        {
            if (aKey != null && values.Remove(aKey.Trim()))
                keys.RemoveAll(k => string.Equals(k, aKey.Trim(), StringComparison.OrdinalIgnoreCase));
        }

        public void Clear()
        {
            keys.Clear();
            values.Clear();
        }

        public int Count
        {
            get { return keys.Count; }
        }

        /// <summary>
        /// A copy of the property names in their order.
        /// </summary>
        public ICollection<string> Keys
        {
            get { return keys.ToArray(); }
        }

        /// <summary>
        /// The collection as the text of a style attribute, "name:value;name:value". Setting it
        /// replaces every property with the ones parsed from the text.
        /// </summary>
        public string Value
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                foreach (string key in keys)
                {
                    sb.Append(key).Append(':').Append(values[key]).Append(';');
                }
                return sb.ToString();
            }
            set
            {
                Clear();
                if (string.IsNullOrEmpty(value))
                    return;
                foreach (string decl in SplitDeclarations(value))
                {
                    int colon = decl.IndexOf(':');
                    if (colon <= 0)
                        continue;
                    Add(decl.Substring(0, colon), decl.Substring(colon + 1));
                }
            }
        }

        /// <summary>
        /// Splits at the semicolons that are outside quotes and parentheses, so values such as
        /// url('data:image/png;base64,...') stay whole.
        /// </summary>
        private static List<string> SplitDeclarations(string aText)
        {
            List<string> res = new List<string>();
            int depth = 0;
            char quote = '\0';
            int start = 0;
            for (int i = 0; i < aText.Length; i++)
            {
                char c = aText[i];
                if (quote != '\0')
                {
                    if (c == quote)
                        quote = '\0';
                }
                else if (c == '\'' || c == '"')
                    quote = c;
                else if (c == '(')
                    depth++;
                else if (c == ')' && depth > 0)
                    depth--;
                else if (c == ';' && depth == 0)
                {
                    res.Add(aText.Substring(start, i - start));
                    start = i + 1;
                }
            }
            res.Add(aText.Substring(start));
            return res;
        }
    }
}
