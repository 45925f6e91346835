/*
 * Renders a Razor view to a string in the host built without a repository. The renderer is built
 * from the scope's view engine, temp data provider and metadata provider, and the action context
 * is passed to RenderAsync, with a route that names the Briritor controller. The accessor handed
 * to the renderer never holds a context, so the view is found through the passed context alone.
 */
using System.Threading.Tasks;
using MibeNor.Model.Response;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Abstractions;
using Microsoft.AspNetCore.Mvc.Infrastructure;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.AspNetCore.Mvc.Razor;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.DependencyInjection;
using TalleRia.PresentationResponseConverters;
using Xunit;

namespace WebClient.Tests
{
    /// <summary>
    /// Views rendered to a string through the web client's view engine, with the action context
    /// given by the caller.
    /// </summary>
    public class ViewToStringRendererTests : IClassFixture<WebHostTests.NoRepositoryHost>
    {
        private readonly WebHostTests.NoRepositoryHost _host;

        public ViewToStringRendererTests(WebHostTests.NoRepositoryHost host) => _host = host;

        /// <summary>
        /// Its ActionContext is never set here and stays null, so the renderer cannot get a context
        /// from the accessor.
        /// </summary>
        private class NoActionContextAccessor : IActionContextAccessor
        {
            public ActionContext ActionContext { get; set; }
        }

        internal static ActionContext BriritorActionContext(IServiceScope scope)
        {
            // Razor's view location uses the controller route value, so a plain name such as
            // AlfaTelnetecView is looked up in the Briritor controller's view folders as well as
            // the shared ones.
            var routeData = new RouteData();
            routeData.Values["controller"] = "Briritor";
            return new ActionContext(new DefaultHttpContext { RequestServices = scope.ServiceProvider }, routeData, new ActionDescriptor());
        }

        internal static ViewToStringRenderer Renderer(IServiceScope scope) => new ViewToStringRenderer(
            scope.ServiceProvider.GetRequiredService<IRazorViewEngine>(),
            new NoActionContextAccessor(),
            scope.ServiceProvider.GetRequiredService<ITempDataProvider>(),
            scope.ServiceProvider.GetRequiredService<IModelMetadataProvider>());

        [Fact]
        public async Task Plain_view_name_is_found_with_the_given_action_context()
        {
            using var scope = _host.Services.CreateScope();
            var model = new AlfaViewModel { Id = "v1" };

            // The model's Id is written into the rendered markup, so "v1" shows up as id="v1".
            string html = await Renderer(scope).RenderAsync("AlfaTelnetecView", model, BriritorActionContext(scope));

            Assert.Contains("id=\"v1\"", html);
        }
    }
}
