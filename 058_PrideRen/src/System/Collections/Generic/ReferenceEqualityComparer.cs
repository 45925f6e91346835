#if !NETCOREAPP
namespace System.Collections.Generic;

using System.Runtime.CompilerServices;

/// <summary>
/// Declared locally because .NET Framework 4.8 has no <c>ReferenceEqualityComparer</c> (newer
/// frameworks ship it in System.Collections.Generic), which the core hands to JSON serializer
/// settings: two objects are equal only when they are the same instance.
/// </summary>
internal sealed class ReferenceEqualityComparer : IEqualityComparer<object>, IEqualityComparer
{
    private ReferenceEqualityComparer()
    {
    }

    public static ReferenceEqualityComparer Instance { get; } = new ReferenceEqualityComparer();

    public new bool Equals(object x, object y)
    {
        return ReferenceEquals(x, y);
    }

    public int GetHashCode(object obj)
    {
        return RuntimeHelpers.GetHashCode(obj);
    }
}
#endif
