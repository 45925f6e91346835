// Stand-in for DevExpress.DataAccess.Parameter (not served by NuGet): a data source parameter.
using System;
using DevExpress.Data;

namespace DevExpress.DataAccess
{
    public class Parameter : IParameter
    {
        public Parameter(string name, Type type, object value)
        {
            Name = name;
            Type = type;
            Value = value;
        }

        public string Name { get; set; }

        public Type Type { get; set; }

        public object Value { get; set; }
    }
}
