namespace Briritor.Extensions.Helpers
{
    #region Using...

    using System.Collections.Specialized;
    using System.Linq;
    using System.Net;

    #endregion Using...

    public static class NameValueCollectionExtensions
    {
        #region Methods

        /// <summary>
        /// Joins the pairs as name=value separated by '&amp;', a name with several values giving
        /// one pair per value. Names and values are URL-encoded only when bUrlEncode is true.
        /// With prefixQuestionMark a '?' goes in front; an empty collection gives an empty string.
        /// </summary>
        public static string ToQueryString(this NameValueCollection nvc, bool bUrlEncode = true, bool prefixQuestionMark = true)
        {
            if (nvc == null || nvc.Count == 0)
            {
                return string.Empty;
            }

            var pairs = nvc.AllKeys
                .SelectMany(key => (nvc.GetValues(key) ?? new string[] { null }).Select(value => new { key, value }))
                .Select(p => bUrlEncode
                    ? WebUtility.UrlEncode(p.key) + "=" + WebUtility.UrlEncode(p.value ?? string.Empty)
                    : p.key + "=" + p.value);

            string query = string.Join("&", pairs);
            return prefixQuestionMark ? "?" + query : query;
        }

        #endregion Methods
    }
}
