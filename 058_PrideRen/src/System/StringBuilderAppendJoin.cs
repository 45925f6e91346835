#if !NETCOREAPP
namespace System.Text;

using System.Collections.Generic;

/// <summary>
/// Declared locally because .NET Framework 4.8 has no <c>StringBuilder.AppendJoin</c>, which the
/// core calls; newer frameworks ship it. Appends the values with the separator between them.
/// </summary>
internal static class StringBuilderAppendJoin
{
    public static StringBuilder AppendJoin<T>(this StringBuilder builder, string separator, IEnumerable<T> values)
    {
        bool first = true;
        foreach (T value in values)
        {
            if (!first)
                builder.Append(separator);
            builder.Append(value);
            first = false;
        }
        return builder;
    }
}
#endif
