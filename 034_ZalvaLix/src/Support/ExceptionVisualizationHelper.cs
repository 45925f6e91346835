/*
 * Builds an error page for an exception and writes it straight to the response.
 * CreateErrorViewModel asks the session manager for an explanation, using the session ID that
 * RequestInformationAttribute stored in RequestInformationFeature. If that fails or returns null,
 * it builds a default explanation. ReportException renders Error.cshtml with this model and sends
 * it as UTF-8 HTML. It blocks on each async call until the whole response is complete.
 */
using System;
using System.Linq;
using System.Text;
using ZalvaLix.Models;
using MibeNor;
using MibeNor.Factories;
using MibeNor.Model;
using MibeNor.Model.Configuration;
using TalleRia.Models;
using TalleRia.PresentationResponseConverters;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Abstractions;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace ZalvaLix.Support;

public class ExceptionVisualizationHelper
{
    private readonly IPresentationSessionManager _presentationSessionManager;
    private readonly IOptions<BriritorRuntimeOptions> _runtimeOptions;
    private readonly ILogger _logger;
    private readonly ViewToStringRenderer _renderer;
    private readonly IUrlHelper _urlHelper;

    public ExceptionVisualizationHelper(
        IPresentationSessionManager presentationSessionManager,
        IBriritorLoggerFactory loggerFactory,
        IOptions<BriritorRuntimeOptions> runtimeOptions,
        IUrlHelper urlHelper,
        ViewToStringRenderer renderer)
    {
        _logger = loggerFactory.CreateLogger<ExceptionVisualizationHelper>();
        _presentationSessionManager = presentationSessionManager;
        _runtimeOptions = runtimeOptions;
        _urlHelper = urlHelper;
        _renderer = renderer;
    }

    internal void ReportException(HttpContext httpContext, Exception exception) // Here the aspnetcore error pages must be mimicked as good as possible!
    {
        ErrorViewModel evm = CreateErrorViewModel(exception, httpContext, httpContext.Request.RouteValues);
        var context = new ActionContext(httpContext, httpContext.GetRouteData(), new ActionDescriptor());
        // The view is rendered into a string first, so its byte length is known before anything is
        // written.
        string sdoc = _renderer.RenderAsync("~/Views/Shared/Error.cshtml", evm, context).Result;
        var response = httpContext.Response;
        // Uses the explanation's error code unless it is -1 or missing, in which case the status
        // is 500.
        response.StatusCode = (evm.ErrorExplanation != null && evm.ErrorExplanation.ErrorCode != -1) ? evm.ErrorExplanation.ErrorCode : 500;
        var ct = new System.Net.Http.Headers.MediaTypeHeaderValue("text/html") { CharSet = Encoding.UTF8.WebName }.ToString();
        response.ContentType = ct;
        // Counts UTF-8 bytes, not characters, so a body with "ä" gets one more byte per such
        // letter than its string length.
        response.ContentLength = Encoding.UTF8.GetByteCount(sdoc);
        response.WriteAsync(sdoc).Wait();
        response.CompleteAsync().Wait();
    }

    internal ErrorViewModel CreateErrorViewModel(Exception? exception, HttpContext httpContext, RouteValueDictionary? rvd)
    {
        // get the last known action
        RequestInformationFeature? rif = httpContext.Features.Get<RequestInformationFeature>();
        ErrorExplanationModel? eem = null;
        try
        {
            // A failure while interpreting the exception is logged and handled like a null result,
            // so the page is still produced.
            eem = _presentationSessionManager.GetExceptionDetails(exception, rif?.SessionID);
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Exception raised while trying to interpret previous exception: ");
        }
        if (eem == null)
        {
            // The stack trace is shown only with the Debug option; otherwise it is an empty
            // string, which splits into a single empty line.
            string? stackTrace = _runtimeOptions.Value.Debug ? (exception?.StackTrace ?? string.Empty) : null;
            eem = new ErrorExplanationModel()
            {
                ErrorMessage = exception?.Message ?? "Unknown Error;",
                Reaction = "StopExecution",
                StackTrace = (stackTrace ?? string.Empty).Split(Environment.NewLine),
                LastActionPrompt = "Last Action:",
                ShowLastAction = true
            };
        }

        // The reaction decides the page's link: the Index action, the display URL of the last
        // recorded request, or no link (the default "StopExecution" case).
        string hrefLink = eem.Reaction switch
        {
            "GoToStartPage" => _urlHelper.Action("Index")!,
            "ReturnToCurrentPage" => (rif?.AssociatedDisplayUrl ?? string.Empty),
            _ => string.Empty,
        };
        string? lastAction = null;
        if (rvd != null && rvd.TryGetValue("controller", out object? contName) && rvd.TryGetValue("action", out object? actName))
        {
            // The leading empty string gives a rooted path, e.g. controller "Home" and action
            // "Index" become "/Home/Index"; it stays null unless both route values exist.
            lastAction = string.Join('/', string.Empty, contName, actName);
        }
        if (eem != null && !string.IsNullOrEmpty(eem.IconRelPath))
        {
            // Turns the stored relative icon path into a URL under the app's base path.
            eem.IconRelPath = _urlHelper.Content("~/" + eem.IconRelPath); ;
        }
        ErrorViewModel evm = new ErrorViewModel()
        {
            ErrorExplanation = eem,
            Href = hrefLink,
            LastAction = lastAction
        };
        return evm;
    }
}
