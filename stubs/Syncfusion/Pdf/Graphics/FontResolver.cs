// Helper of the PDF stand-in (not a Syncfusion type): lets PDFsharp find TrueType files on any
// system (Windows fonts folder, /usr/share/fonts, ~/.fonts). A family that is not installed falls
// back to DejaVu Sans or Liberation Sans, then to any installed font.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PdfSharp.Fonts;

namespace Syncfusion.Pdf.Graphics
{
    /// <summary>
    /// Indexes the .ttf files under the common Windows, Linux and macOS font folders by file name,
    /// lowercased and stripped to letters and digits, keeping the first path per name; Ensure sets
    /// one instance as PDFsharp's fallback resolver once per process. ResolveTypeface tries the
    /// family, then the fallback families, first with style suffixes such as "bd", then as a plain
    /// face with simulated bold or italic, and lastly the shortest indexed name.
    /// </summary>
    internal class FontResolver : IFontResolver
    {
        private static readonly object Gate = new object();
        private static bool installed;
        private readonly Dictionary<string, string> files;

        private FontResolver()
        {
            files = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            var roots = new List<string>
            {
                Environment.GetFolderPath(Environment.SpecialFolder.Fonts),
                "/usr/share/fonts",
                "/usr/local/share/fonts",
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".fonts"),
                "/Library/Fonts",
                "/System/Library/Fonts"
            };
            foreach (string root in roots.Where(r => !string.IsNullOrEmpty(r) && Directory.Exists(r)))
            {
                IEnumerable<string> found;
                try
                {
                    found = Directory.EnumerateFiles(root, "*.ttf", SearchOption.AllDirectories).ToList();
                }
                catch (IOException)
                {
                    continue;
                }
                catch (UnauthorizedAccessException)
                {
                    continue;
                }
                foreach (string f in found)
                {
                    string key = Normalize(Path.GetFileNameWithoutExtension(f));
                    if (!files.ContainsKey(key))
                    {
                        files[key] = f;
                    }
                }
            }
        }

        /// <summary>Installs the resolver as PDFsharp's fallback once per process.</summary>
        internal static void Ensure()
        {
            lock (Gate)
            {
                if (installed)
                {
                    return;
                }
                installed = true;
                if (GlobalFontSettings.FallbackFontResolver == null)
                {
                    GlobalFontSettings.FallbackFontResolver = new FontResolver();
                }
            }
        }

        public FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic)
        {
            string family = Normalize(familyName);
            string[] suffixes = isBold && isItalic ? new[] { "bolditalic", "boldoblique", "bi", "z" }
                : isBold ? new[] { "bold", "bd", "b" }
                : isItalic ? new[] { "italic", "oblique", "i" }
                : new[] { "", "regular", "book", "r" };
            foreach (string fam in new[] { family, "dejavusans", "liberationsans", "arial" })
            {
                foreach (string s in suffixes)
                {
                    if (files.ContainsKey(fam + s))
                    {
                        return new FontResolverInfo(fam + s);
                    }
                }
                foreach (string s in new[] { "", "regular", "book" })
                {
                    if (files.ContainsKey(fam + s))
                    {
                        return new FontResolverInfo(fam + s, isBold, isItalic);
                    }
                }
            }
            string any = files.Keys.OrderBy(k => k.Length).FirstOrDefault();
            return any == null ? null : new FontResolverInfo(any, isBold, isItalic);
        }

        public byte[] GetFont(string faceName)
        {
            return files.TryGetValue(faceName, out string path) ? File.ReadAllBytes(path) : null;
        }

        private static string Normalize(string name)
        {
            return new string((name ?? string.Empty).Where(char.IsLetterOrDigit).ToArray()).ToLowerInvariant();
        }
    }
}
