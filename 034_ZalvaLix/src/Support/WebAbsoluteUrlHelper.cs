using System;
using System.Text.RegularExpressions;
using MibeNor.ServiceProviders;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Infrastructure;
using Microsoft.AspNetCore.Mvc.Routing;
using Microsoft.AspNetCore.Routing;

namespace ZalvaLix.Support;

internal class WebAbsoluteUrlHelper : UrlHelper, IAbsoluteUrlHelper
{
    /// <summary>
    /// Without an action context an empty one is used, so BuildAbsoluteUrl then returns the
    /// relative URL unchanged.
    /// </summary>
    public WebAbsoluteUrlHelper(IActionContextAccessor actionContextAccessor)
        : base(actionContextAccessor.ActionContext ?? new ActionContext { RouteData = new RouteData() })
    {
    }

    string IAbsoluteUrlHelper.BuildAbsoluteUrl(string relativeUrl)
    {
        HttpRequest? request = ActionContext.HttpContext?.Request;
        if (request == null)
        {
            return relativeUrl ?? string.Empty;
        }

        string? relUrlWithoutAnyKnownPathBase;
        // A non-root path base is prefixed so links still work when the app is hosted under a
        // sub-path.
        if (!string.IsNullOrWhiteSpace(request.PathBase) && request.PathBase != "/")
        {
            relUrlWithoutAnyKnownPathBase = $"{request.PathBase}/{relativeUrl}";
        }
        else
        {
            relUrlWithoutAnyKnownPathBase = relativeUrl ?? string.Empty;
        }

        string applicationRelUrl = relUrlWithoutAnyKnownPathBase;
        string absoluteUrl =
            GenerateUrl(request.Scheme, request.Host.Value, applicationRelUrl ?? string.Empty) ?? string.Empty;
        // builtin algorithm cannot append pathbase before supplied relative url that produces an unwanted segmnent with two slashes at the end... This is repaired here
        return Regex.Replace(absoluteUrl, @"(?<!:)/{2,}", "/"); //Wherever two ore more duplicate '/' appear that are not preceded by a ':' the replacement gets active...
    }
}
