using System.Collections.Generic;
using QuanoLix;
using AlfaCore;
using Microsoft.Extensions.Primitives;

namespace PrideRen.Helpers
{
    /// <summary>
    /// Bookmark links: a navigation link made for a bookmark carries the bookmark's reference as
    /// one of its query arguments, so that the bookmark can be found again when the link is
    /// followed.
    /// </summary>
    public static class BookmarksHelper
    {
        /// <summary>
        /// The query argument that holds the bookmark's reference.
        /// </summary>
        public const string sBookmarkRef = "BookmarkRef";

        /// <summary>
        /// The bookmark reference carried by aUrl (a whole link or its query string, encrypted or
        /// not as the URL manager writes it); AlfaReference.Empty when it carries none.
        /// </summary>
        public static AlfaReference GetBookmarkRef(string aUrl, AlfaUrlManager urlManager)
        {
            if (string.IsNullOrEmpty(aUrl) || urlManager == null)
                return AlfaReference.Empty;
            int queryStart = aUrl.IndexOf('?');
            string query = queryStart >= 0 ? aUrl.Substring(queryStart) : aUrl;
            Dictionary<string, StringValues> values = urlManager.DecryptAndParseQueryString(query);
            if (values == null || !values.TryGetValue(sBookmarkRef, out StringValues refValues) || refValues.Count == 0)
                return AlfaReference.Empty;
            AlfaReference result;
            return AlfaReference.TryParse(refValues[0], out result) ? result : AlfaReference.Empty;
        }
    }
}
