/*
 * Builds URLs for static resources. When a CDN domain is configured, icon paths are rewritten to
 * that domain's icon endpoint; otherwise they resolve as app-relative content paths. The resource
 * type is instance state that decides which branch GetResourceUrl takes, and GetIconSourceUrl sets
 * it to Icon before delegating. Any failure while building the CDN URL falls back to the local
 * path, so callers always get a string back.
 */
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using MibeNor.Model.Configuration;
using Microsoft.Extensions.Options;
using System.Linq;

namespace TalleRia.Support
{
    public class CdnResourceUrlProvider : ICdnResourceUrlProvider, IIconSourceUrlProvider
    {
        /// <summary>
        /// This state persists between calls, so once GetIconSourceUrl has run, later
        /// GetResourceUrl calls on the same instance also treat paths as icons.
        /// </summary>
        private AlfaResourceType _resourceType;
        private IUrlHelper _urlHelper;
        private string _cdnDomainUrl;

        public CdnResourceUrlProvider(IUrlHelper urlHelper, IOptions<BriritorWebOptions> briritorWebOptions)
        {
            _urlHelper = urlHelper;
            // The domain is read once, when the object is constructed; a later change to the
            // options does not reach this instance.
            _cdnDomainUrl = briritorWebOptions.Value.cdnDomainUrl;
        }

        public AlfaResourceType Type
        {
            get => _resourceType;
            set => _resourceType = value;
        }

        public string CdnDomain => _cdnDomainUrl;

        public string GetIconSourceUrl(string iconPartialPath)
        {
            _resourceType = AlfaResourceType.Icon;
            return GetResourceUrl(iconPartialPath);
        }

        /// <summary>
        /// Returns the text after the last occurrence of the prefix. For example,
        /// "/images/icons/a.png" with prefix "/images" gives "/icons/a.png". A missing prefix
        /// throws KeyNotFoundException, which GetResourceUrl catches so it can fall back.
        /// </summary>
        private string GetPartOfPath(string path, string prefix)
        {
            if (path.Contains(prefix))
            {
                return path.Split(prefix, StringSplitOptions.None).Last();
            }
            throw new KeyNotFoundException();
        }

        /// <summary>
        /// Returns full icon source url.
        /// </summary>
        /// <param name="partialPath">partial icon path started from "images"</param>
        /// <returns></returns>
        public string GetResourceUrl(string partialPath)
        {
            // A null or empty domain skips the CDN logic entirely and yields the app-relative
            // path.
            if(string.IsNullOrEmpty(_cdnDomainUrl))
            {
                return DefaultPathBehaviorWhenCdnDomainIsNull(partialPath);
            }

            try
            {
                switch (_resourceType)
                {
                    case AlfaResourceType.Icon:
                        // The leading "/" is added so that a path which starts with "images" still
                        // contains "/images". For example, "images/icons/checkmark.png" becomes
                        // cdnPath "/api/icon/icons/checkmark.png".
                        string cdnPath = "/api/icon" + GetPartOfPath("/" + partialPath, "/images");
                        // Because cdnPath starts with "/", Uri combination replaces any path part
                        // of the configured domain and keeps only its scheme, host and port. A
                        // domain that is not a valid absolute URI throws here.
                        return new Uri(new Uri(_cdnDomainUrl), cdnPath).ToString();
                    case AlfaResourceType.File:
                        throw new NotImplementedException();
                    default:
                        throw new NotImplementedException();
                }
            }
            catch (Exception)
            {
                // This catches every failure: a bad domain URI, a path without "/images", and the
                // NotImplementedException thrown for File and other types. In each case the local
                // content path is returned.
                return DefaultPathBehaviorWhenCdnDomainIsNull(partialPath);
            }
        }

        private string DefaultPathBehaviorWhenCdnDomainIsNull(string partialPath)
        {
            // IUrlHelper.Content resolves the "~/" prefix against the application's base path.
            return _urlHelper.Content("~/" + partialPath);
        }
    }
}
