#if !NETCOREAPP
namespace System.IO;

using System.Text;
using System.Threading.Tasks;

/// <summary>
/// Declared locally because .NET Framework 4.8 has no <c>File.WriteAllTextAsync</c>, which the
/// core calls; newer frameworks ship it. Writes the text as UTF-8 without a byte order mark.
/// </summary>
internal static class FileWriteAllTextAsync
{
    extension(File)
    {
        public static async Task WriteAllTextAsync(string path, string contents)
        {
            using (var writer = new StreamWriter(path, false, new UTF8Encoding(false)))
                await writer.WriteAsync(contents);
        }
    }
}
#endif
