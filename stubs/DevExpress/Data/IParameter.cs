// Stand-in for DevExpress.Data.IParameter (not served by NuGet): a named, typed value.
using System;

namespace DevExpress.Data
{
    public interface IParameter
    {
        string Name { get; }

        Type Type { get; }

        object Value { get; }
    }
}
