using TalleRia.Support.Legacy;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;

namespace TalleRia.Support
{
    public class ContentPatternReplacer
    {
        /// <summary>
        /// Replace all fragments inside "relativePathMarker" in "content" with fn's result.
        /// This method handles relative paths for nested sources, see tests.
        /// </summary>
        /// <param name="content"></param>
        /// <param name="relativePathMarker">The paths to replace should be located inside "~/%relativePathMarker%/../"</param>
        /// <param name="replace">Converter for relative path</param>
        /// <returns></returns>
        [return: NotNullIfNotNull("content")]
        public string ReplaceContentByPattern(string content, string relativePathMarker, Func<string, string> replace)
        {
            if (string.IsNullOrEmpty(content) || string.IsNullOrEmpty(relativePathMarker))
            {
                return content;
            }

            ReadOnlySpan<char> scontent = content.AsSpan();
            ReadOnlySpan<char> marker = relativePathMarker.AsSpan();

            StringBuilder sb = new();
            int sindx;
            int markerLen = relativePathMarker.Length;
            // The comparison is ordinal, so the match is exact and independent of culture.
            while ((sindx = scontent.IndexOf(marker, StringComparison.Ordinal)) >= 0)
            {
                sb.Append(scontent.Slice(0, sindx));
                scontent = scontent.Slice(sindx + markerLen);
                int tildar = scontent.IndexOf(marker, StringComparison.Ordinal);
                // An opening marker without a closing one rejects the whole content.
                if (tildar < 0)
                {
                    throw new InvalidOperationException("Structure of relative URL is incorrect.");
                }
                string resPath = scontent.Slice(0, tildar).ToString();

                var result = replace(resPath);

                sb.Append(result);

                scontent = scontent.Slice(tildar + markerLen);
            }

            if (sb.Length == 0)
            {
                return content;
            }
            // Keeps whatever follows the last closing marker.
            sb.Append(scontent);
            return sb.ToString();
        }
    }
}
