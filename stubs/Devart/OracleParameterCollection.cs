// Stand-in for Devart dotConnect for Oracle's OracleParameterCollection (not served by NuGet):
// only the members this product calls. Names are matched without their : or @ prefix and
// without regard to case.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;

namespace Devart.Data.Oracle
{
    public class OracleParameterCollection : DbParameterCollection
    {
        private readonly List<OracleParameter> items = new List<OracleParameter>();

        internal OracleParameterCollection()
        {
        }

        public override int Count => items.Count;

        public override object SyncRoot => ((ICollection)items).SyncRoot;

        public override bool IsFixedSize => false;

        public override bool IsReadOnly => false;

        public override bool IsSynchronized => false;

        public new OracleParameter this[int index] => items[index];

        public OracleParameter Add(OracleParameter parameter)
        {
            items.Add(parameter ?? throw new ArgumentNullException(nameof(parameter)));
            return parameter;
        }

        public override int Add(object value)
        {
            items.Add(Cast(value));
            return items.Count - 1;
        }

        public override void AddRange(Array values)
        {
            foreach (object value in values)
            {
                Add(value);
            }
        }

        public override void Clear()
        {
            items.Clear();
        }

        public override bool Contains(object value)
        {
            return value is OracleParameter parameter && items.Contains(parameter);
        }

        public override bool Contains(string value)
        {
            return IndexOf(value) >= 0;
        }

        public override void CopyTo(Array array, int index)
        {
            ((ICollection)items).CopyTo(array, index);
        }

        public override IEnumerator GetEnumerator()
        {
            return items.GetEnumerator();
        }

        public override int IndexOf(object value)
        {
            return value is OracleParameter parameter ? items.IndexOf(parameter) : -1;
        }

        public override int IndexOf(string parameterName)
        {
            string bare = OracleParameter.BareNameOf(parameterName);
            return items.FindIndex(p => string.Equals(p.BareName, bare, StringComparison.OrdinalIgnoreCase));
        }

        public override void Insert(int index, object value)
        {
            items.Insert(index, Cast(value));
        }

        public override void Remove(object value)
        {
            if (value is OracleParameter parameter)
            {
                items.Remove(parameter);
            }
        }

        public override void RemoveAt(int index)
        {
            items.RemoveAt(index);
        }

        public override void RemoveAt(string parameterName)
        {
            int index = IndexOf(parameterName);
            if (index >= 0)
            {
                items.RemoveAt(index);
            }
        }

        protected override DbParameter GetParameter(int index)
        {
            return items[index];
        }

        protected override DbParameter GetParameter(string parameterName)
        {
            int index = IndexOf(parameterName);
            if (index < 0)
            {
                throw new IndexOutOfRangeException("No parameter named " + parameterName + ".");
            }
            return items[index];
        }

        protected override void SetParameter(int index, DbParameter value)
        {
            items[index] = Cast(value);
        }

        protected override void SetParameter(string parameterName, DbParameter value)
        {
            int index = IndexOf(parameterName);
            if (index < 0)
            {
                throw new IndexOutOfRangeException("No parameter named " + parameterName + ".");
            }
            items[index] = Cast(value);
        }

        internal IReadOnlyList<OracleParameter> Items => items;

        private static OracleParameter Cast(object value)
        {
            return value as OracleParameter ?? throw new InvalidCastException("Only OracleParameter objects can be added.");
        }
    }
}
