/*
 * Resolves icon paths as URLs on the application's own host.
 */
using Microsoft.AspNetCore.Mvc;
using System;

namespace TalleRia.Support
{
    public class SameHostIconSourceUrlProvider : IIconSourceUrlProvider
    {
        private readonly IUrlHelper _urlHelper;

        public SameHostIconSourceUrlProvider(IUrlHelper urlHelper)
        {
            _urlHelper = urlHelper;
        }

        public string GetIconSourceUrl(string iconPartialPath)
        {
            // A value without "/" is treated as a plain name and returned unchanged; null becomes
            // an empty string.
            if (iconPartialPath != null && iconPartialPath.Contains("/"))
            {
                // Doubled slashes are collapsed. For example, "/images/a.png" becomes
                // "~//images/a.png", which would otherwise resolve to a URL containing "//".
                return _urlHelper.Content("~/" + iconPartialPath).Replace("//", "/");
            }
            else
            {
                return iconPartialPath ?? string.Empty;
            }
        }
    }
}
