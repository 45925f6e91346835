/*
 * Renders the diagnostic Razor view to a string with a null model, using the shared host fixture
 * and the render helpers of ViewToStringRendererTests, and looks for the placeholder's id.
 */
using System.Threading.Tasks;
using MibeNor.Model.Response;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace WebClient.Tests
{
    /// <summary>
    /// The diagnostic view renders its placeholder div when it has no view model.
    /// </summary>
    public class AlfaTelnetecViewTests : IClassFixture<WebHostTests.NoRepositoryHost>
    {
        private readonly WebHostTests.NoRepositoryHost _host;

        /// <summary>
        /// xUnit creates the NoRepositoryHost fixture once for this class and passes that same
        /// instance to each test.
        /// </summary>
        public AlfaTelnetecViewTests(WebHostTests.NoRepositoryHost host) => _host = host;

        [Fact]
        public async Task View_without_a_model_renders_the_placeholder_div()
        {
            using var scope = _host.Services.CreateScope();

            string html = await ViewToStringRendererTests.Renderer(scope).RenderAsync(
                "~/Views/Briritor/AlfaTelnetecView.cshtml", (AlfaViewModel)null,
                ViewToStringRendererTests.BriritorActionContext(scope));

            Assert.Contains("id=\"dummy\"", html);
        }
    }
}
