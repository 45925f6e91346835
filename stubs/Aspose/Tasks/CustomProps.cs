// Stand-in for Aspose.Tasks' custom document properties (paid licence, not to use): named values of a project.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Aspose.Tasks
{
    public class CustomProjectProperty
    {
        internal CustomProjectProperty(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }

        public object Value { get; set; }
    }

    public class CustomProjectPropertyCollection : IEnumerable<CustomProjectProperty>
    {
        private readonly List<CustomProjectProperty> items = new List<CustomProjectProperty>();

        public int Count => items.Count;

        public bool Contains(string name) => items.Any(p => p.Name == name);

        public CustomProjectProperty Add(string name, string value)
        {
            var p = new CustomProjectProperty(name, value);
            items.Add(p);
            return p;
        }

        public bool Remove(string name) => items.RemoveAll(p => p.Name == name) > 0;

        public CustomProjectProperty this[string name] => items.FirstOrDefault(p => p.Name == name);

        public IEnumerator<CustomProjectProperty> GetEnumerator() => items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();
    }
}
