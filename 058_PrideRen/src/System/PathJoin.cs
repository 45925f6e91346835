#if !NETCOREAPP
namespace System.IO;

/// <summary>
/// Declared locally because .NET Framework 4.8 has no <c>Path.Join</c>, which the runtime options
/// call; newer frameworks ship it. Like the original it puts one separator between the parts and,
/// unlike <c>Path.Combine</c>, does not let a rooted part discard the ones before it.
/// </summary>
internal static class PathJoin
{
    extension(Path)
    {
        public static string Join(params string[] paths)
        {
            var result = string.Empty;
            foreach (var part in paths)
            {
                if (string.IsNullOrEmpty(part))
                    continue;
                if (result.Length == 0)
                    result = part;
                else if (IsSeparator(result[result.Length - 1]) || IsSeparator(part[0]))
                    result += part;
                else
                    result += Path.DirectorySeparatorChar + part;
            }
            return result;
        }
    }

    private static bool IsSeparator(char c) => c == Path.DirectorySeparatorChar || c == Path.AltDirectorySeparatorChar;
}
#endif
