// Stand-in for yFiles' node and edge maps (not served by NuGet): a dictionary behind INodeMap and IEdgeMap.
using System;
using System.Collections.Generic;

namespace yWorks.Algorithms
{
    internal sealed class DataMap : INodeMap, IEdgeMap
    {
        private readonly Dictionary<object, object> values = new Dictionary<object, object>();

        public object Get(object dataHolder) => dataHolder != null && values.TryGetValue(dataHolder, out var v) ? v : null;

        public int GetInt(object dataHolder) => Get(dataHolder) is object v ? Convert.ToInt32(v) : 0;

        public double GetDouble(object dataHolder) => Get(dataHolder) is object v ? Convert.ToDouble(v) : 0.0;

        public bool GetBool(object dataHolder) => Get(dataHolder) is object v && Convert.ToBoolean(v);

        public void Set(object dataHolder, object value) => values[dataHolder] = value;

        public void SetInt(object dataHolder, int value) => values[dataHolder] = value;

        public void SetDouble(object dataHolder, double value) => values[dataHolder] = value;

        public void SetBool(object dataHolder, bool value) => values[dataHolder] = value;
    }
}
