#if !NETCOREAPP
namespace System.IO;

/// <summary>
/// Declared locally because .NET Framework 4.8 has no <c>Path.EndsInDirectorySeparator</c> and
/// <c>Path.TrimEndingDirectorySeparator</c>, which the core calls; newer frameworks ship them. A
/// root path keeps its separator.
/// </summary>
internal static class PathDirectorySeparators
{
    extension(Path)
    {
        public static bool EndsInDirectorySeparator(string path)
            => !string.IsNullOrEmpty(path) && (path[path.Length - 1] == Path.DirectorySeparatorChar || path[path.Length - 1] == Path.AltDirectorySeparatorChar);

        public static string TrimEndingDirectorySeparator(string path)
            => Path.EndsInDirectorySeparator(path) && path.Length > (Path.GetPathRoot(path) ?? string.Empty).Length ? path.Substring(0, path.Length - 1) : path;
    }
}
#endif
