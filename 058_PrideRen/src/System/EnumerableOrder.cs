#if !NETCOREAPP
namespace System.Linq;

using System.Collections.Generic;

/// <summary>
/// Declared locally because .NET Framework 4.8 has no <c>Enumerable.Order</c> (sorting by the
/// elements themselves), which 046's property descriptors call; newer frameworks ship it.
/// </summary>
internal static class EnumerableOrder
{
    public static IOrderedEnumerable<T> Order<T>(this IEnumerable<T> source)
    {
        return source.OrderBy(item => item);
    }
}
#endif
