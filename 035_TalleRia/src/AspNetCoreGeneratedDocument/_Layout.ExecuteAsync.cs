namespace AspNetCoreGeneratedDocument
{
    using Microsoft.AspNetCore.Antiforgery;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.Extensions.DependencyInjection;

    /// <summary>
    /// The markup of the page layout (its other half, _Layout.Generated.cs, holds what the layout
    /// injects): the page's title, the antiforgery request token the page's requests send back,
    /// the stylesheet, the page body inside page_root, the start script of the page's content kind
    /// and the start module. Scripts carry the nonce of the page's content security policy.
    /// </summary>
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Shared/_Layout.cshtml")]
    internal sealed partial class Views_Shared__Layout
    {
        public override async global::System.Threading.Tasks.Task ExecuteAsync()
        {
            var requestToken = Context.RequestServices.GetRequiredService<IAntiforgery>().GetAndStoreTokens(Context).RequestToken;
            var nonce = ViewData[nameof(TalleRia.Support.ContentSecurityPolicyOptions.Nonce)] as string;
            var startupScriptUrl = Url.Action(controllersAndActionsNamesProvider.StartupScriptActionName,
                controllersAndActionsNamesProvider.DefaultControllerName, new { scriptContentType = Model?.ContentType });

            WriteLiteral("<!DOCTYPE html>\r\n<html>\r\n<head>\r\n    <meta charset=\"utf-8\" />\r\n    <meta name=\"request-verification-token\" content=\"");
            Write(requestToken);
            WriteLiteral("\" />\r\n    <title>");
            Write(Model?.PageTitle);
            WriteLiteral("</title>\r\n    <link rel=\"stylesheet\" href=\"");
            Write(Url.Content("~/css/briritor.css"));
            WriteLiteral("\" />\r\n</head>\r\n<body role=\"application\">\r\n    <div id=\"page_root\">");
            Write(RenderBody());
            WriteLiteral("</div>\r\n    <script nonce=\"");
            Write(nonce);
            WriteLiteral("\" src=\"");
            Write(startupScriptUrl);
            WriteLiteral("\"></script>\r\n    <script nonce=\"");
            Write(nonce);
            WriteLiteral("\" type=\"module\" src=\"");
            Write(Url.Content("~/js/briritor.js"));
            WriteLiteral("\"></script>\r\n</body>\r\n</html>\r\n");
            await global::System.Threading.Tasks.Task.CompletedTask;
        }
    }
}
