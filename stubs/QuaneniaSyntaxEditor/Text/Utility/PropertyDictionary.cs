// Stand-in for the syntax-editor framework's PropertyDictionary (not served by NuGet): only the members
// this product calls. Per-object properties keyed by any object; a singleton is created once per key.
using System;
using System.Collections.Generic;

namespace QuaneniaSoftware.Text.Utility
{
    public class PropertyDictionary : Dictionary<object, object>
    {
        public delegate T Creator<T>();

        public T GetOrCreateSingleton<T>(object key, Creator<T> creator)
        {
            if (key == null)
            {
                throw new ArgumentNullException("key");
            }
            lock (this)
            {
                object value;
                if (this.TryGetValue(key, out value) && value is T)
                {
                    return (T)value;
                }
                T created = creator != null ? creator() : default(T);
                this[key] = created;
                return created;
            }
        }
    }
}
