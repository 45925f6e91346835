using System.Threading.Tasks;
using MibeNor.Model.Response;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace WebClient.Tests
{
    /// <summary>
    /// The diagnostic view renders its placeholder div when it has no view model.
    /// </summary>
    public class AlfaTelnetecViewMendTests : IClassFixture<WebHostTests.NoRepositoryHost>
    {
        private readonly WebHostTests.NoRepositoryHost _host;

        public AlfaTelnetecViewMendTests(WebHostTests.NoRepositoryHost host) => _host = host;

        [Fact]
        public async Task View_without_a_model_renders_the_placeholder_div()
        {
            using var scope = _host.Services.CreateScope();

            string html = await ViewToStringRendererMendTests.Renderer(scope).RenderAsync(
                "~/Views/Briritor/AlfaTelnetecView.cshtml", (AlfaViewModel)null,
                ViewToStringRendererMendTests.BriritorActionContext(scope));

            Assert.Contains("id=\"dummy\"", html);
        }
    }
}
