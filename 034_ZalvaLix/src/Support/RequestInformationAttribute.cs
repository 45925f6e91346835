/*
 * An action filter that runs before each marked action and stores a new RequestInformationFeature
 * for the request. For browser GETs it records the request's own URL. For other kinds it reads a
 * "url" value from the first action argument, keeping it encoded and also decoding it for display.
 * It adds the session ID when an authentication feature is present.
 */
using System.Net;
using System.Linq;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using ZalvaLix.Models;
using Newtonsoft.Json.Linq;
using TalleRia.Authentication;

namespace ZalvaLix.Support;

public class RequestInformationAttribute : ActionFilterAttribute
{
    private readonly RequestInformationFeature.RequestKind _kind;

    public RequestInformationAttribute(RequestInformationFeature.RequestKind aKind)
    {
        _kind = aKind;
    }
    public override void OnActionExecuting(ActionExecutingContext context)
    {
        RequestInformationFeature rif = new RequestInformationFeature() { KindOfRequest = _kind };
        if (_kind == RequestInformationFeature.RequestKind.BrowserGet)
        {
            var uri = context.HttpContext.Request;
            rif.AssociatedDisplayUrl = uri.GetDisplayUrl();
            rif.AssociatedEncodedUrl = uri.GetEncodedUrl();
        }
        else
        {
            if (context.ActionArguments.Count > 0)
            {
                // Only the first argument is read; if it is not a JObject or has no "url", both
                // URLs stay unset.
                JObject? act = context.ActionArguments.Values.First() as JObject;
                string? enc = (string?)(act?[@"url"]);
                if (!string.IsNullOrEmpty(enc))
                {
                    rif.AssociatedEncodedUrl = enc;
                    rif.AssociatedDisplayUrl = WebUtility.UrlDecode(enc); ;
                }
            }
        }
        var fti = context.HttpContext.Features.Get<AlfaAuthenticationFeature>();
        if (fti != null)
        {
            rif.SessionID = fti.AlfaSessionId;
        }
        // Replaces any feature set earlier in the same request, so the last filter to run wins.
        context.HttpContext.Features.Set<RequestInformationFeature>(rif);
        base.OnActionExecuting(context);
    }
}
