using System.Collections.Generic;
using QuanoLix;
using AlfaCore;
using Microsoft.AspNetCore.WebUtilities;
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

        /// <summary>
        /// The external-access bookmark that a link to the external access page carries
        /// (AlfaModelSource.GetWebServerExternalAccessPage: ?AccessType=..&amp;Bookmark=&lt;guid&gt;, with
        /// UserType, Profile, View and Object where the link names them); null when the query names no
        /// access type of the external access page (WebMessage, WorkMessage, ExternalAccess). Whether
        /// the alias lets the access in is checked where the bookmark is used
        /// (AlfaPresentationApp.InitExternalAccess); only the user type of a link that names none
        /// follows the alias here: an alias that lets external users in as signed-in users only makes
        /// it a USER bookmark, otherwise it is a visitor's.
        /// </summary>
        public static AppBookMark TryCreatingExternalBookmarkFromUrlQuery(string aQuery, AlfaMSAlias alias)
        {
            if (string.IsNullOrWhiteSpace(aQuery))
                return null;
            Dictionary<string, StringValues> values = QueryHelpers.ParseQuery(aQuery);
            string accessType = GetValue(values, WebStartParameter.AccessType);
            if (!string.Equals(accessType, WebStartParameter.WebMessage, System.StringComparison.InvariantCultureIgnoreCase)
                && !string.Equals(accessType, WebStartParameter.WorkMessage, System.StringComparison.InvariantCultureIgnoreCase)
                && !string.Equals(accessType, WebStartParameter.ExternalAccess, System.StringComparison.InvariantCultureIgnoreCase))
                return null;

            AppBookMark bm = new AppBookMark();
            bm.AccessType = accessType;
            bm.UserType = GetValue(values, WebStartParameter.UserType);
            if (string.IsNullOrWhiteSpace(bm.UserType) && alias != null && alias.ExternalAccess == ExternalAccess.AllowedAsAuthenticatedUser)
                bm.UserType = UserType.NamedUser.ToString().ToUpper();
            bm.Guid = GetValue(values, WebStartParameter.Bookmark);
            bm.Profile = GetValue(values, WebStartParameter.Profile);
            bm.View = GetValue(values, WebStartParameter.View);
            bm.BaseReference = GetValue(values, WebStartParameter.Object);
            return bm;
        }

        /// <summary>
        /// The external-access bookmark that aUrl (a whole link) carries in its query; null when it
        /// carries none (see TryCreatingExternalBookmarkFromUrlQuery).
        /// </summary>
        public static AppBookMark TryCreatingExternalBookmarkFromUrl(string aUrl, AlfaMSAlias alias)
        {
            if (string.IsNullOrEmpty(aUrl))
                return null;
            int queryStart = aUrl.IndexOf('?');
            if (queryStart < 0)
                return null;
            return TryCreatingExternalBookmarkFromUrlQuery(aUrl.Substring(queryStart), alias);
        }

        private static string GetValue(Dictionary<string, StringValues> values, string key)
        {
            // ParseQuery's keys are case-sensitive; the links write the parameter names as
            // WebStartParameter does.
            return values.TryGetValue(key, out StringValues v) && v.Count > 0 ? v[0] ?? string.Empty : string.Empty;
        }
    }
}
