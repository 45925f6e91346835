/*
 * Converts a navigation presentation model into one client model that holds the navigation target
 * and an href. Session file addresses become links built from the file-view action URL and the
 * current session id. An empty address falls back to the default controller action, with the
 * model's query appended. Convert is an async stream that yields exactly one item.
 */
using TalleRia.Authentication;
using TalleRia.Models.ClientContentModels;
using TalleRia.Support;
using MibeNor.Model.Response;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Threading.Tasks;

namespace TalleRia.PresentationResponseConverters
{
    public class NavigateUrlModelConverter : IPresentationModelToClientModelConverter<NavigateUrlModel>
    {
        private readonly IUrlHelper _urlHelper;
        private readonly IHttpContextAccessor _httpContextAccessor;
        private readonly IControllersAndActionsNamesProvider _controllerNamesProvider;

        public NavigateUrlModelConverter(IHttpContextAccessor httpContextAccessor, IUrlHelper urlHelper, IControllersAndActionsNamesProvider controllerNamesProvider)
        {
            _httpContextAccessor = httpContextAccessor;
            _urlHelper = urlHelper;
            this._controllerNamesProvider = controllerNamesProvider;
        }

        public async IAsyncEnumerable<AlfaControlClientModelBase> Convert(NavigateUrlModel presModel)
        {
            string? url = null;
            // Only the session's files (UserSessionFile: file token and name) become a
            // session file link, which throws when there is no HttpContext or no
            // AlfaAuthenticationFeature; every other address passes through unchanged.
            url = presModel.UrlNature is NavigateUrlModel.NavigationUrlNature.UserSessionFile ? CreateSessionFileUrl(presModel.Url) : presModel.Url;

            // Only pass-through addresses can reach this fallback: a session file link always
            // contains its '/' separators, so it is never empty.
            if (string.IsNullOrEmpty(url))
            {
                url = _urlHelper.Action(_controllerNamesProvider.DefaultGetMethodName, _controllerNamesProvider.DefaultControllerName);

                if (!string.IsNullOrEmpty(presModel.Query))
                {
                    // The query is appended as-is with no separator, so any leading '?' must
                    // already be part of Query.
                    url += presModel.Query;
                }
            }

            var actionClientModel = new AlfaNavigateUrlClientModel
            {
                NavigateTo = presModel.NavigateTo,
                Href = url
            };

            // Awaiting a completed task only lets this async iterator compile; it does no real
            // waiting.
            await Task.CompletedTask;

            yield return actionClientModel;
        }

        private string CreateSessionFileUrl(string? href)
        {
            var httpContext = _httpContextAccessor.HttpContext;
            if (httpContext == null)
            {
                throw new InvalidOperationException("Cannot create download URL without HttpContext.");
            }

            var authFeature = httpContext.Features.Get<AlfaAuthenticationFeature>();
            if (authFeature == null)
            {
                throw new InvalidOperationException("AlfaAuthenticationFeature feature has not been provided");
            }

            var pomUrl = _urlHelper.Action(_controllerNamesProvider.ViewFileMethodName, _controllerNamesProvider.DataServiceControllerName);
            // A null href counts as empty, which leaves a trailing slash. For example, action
            // "/Svc/View", session "s1" and href "f" give "/Svc/View/s1/f".
            return string.Join('/', pomUrl, authFeature.AlfaSessionId, href);
        }
    }
}
