/*
 * Starts the web client in process with an alias that no alias file names and a model source file
 * path that does not exist, then checks what still works without a repository. That covers the
 * start page and its static files, the nonces of the security policy under two concurrent
 * requests, and the error page for a content request. It also covers Razor lookup of views by path
 * and the conversion of a login page model into client controls. Every test in the class shares
 * one factory through the class fixture; the nonce test derives its own host from it with an extra
 * result filter.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using MibeNor.Model.Response;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using TalleRia.Models.ClientContentModels;
using TalleRia.PresentationResponseConverters;
using Xunit;

namespace WebClient.Tests
{
    /// <summary>
    /// 034's host as Program builds it (settings from its appsettings.json), without a repository:
    /// the alias named in the environment is in no alias file. The factory's Development
    /// environment checks every registration when the host is built.
    /// </summary>
    public class WebHostTests : IClassFixture<WebHostTests.NoRepositoryHost>
    {
        public class NoRepositoryHost : WebApplicationFactory<ZalvaLix.Program>
        {
            public NoRepositoryHost()
            {
                // Read by Program before the host is built, so they are given as environment settings.
                Environment.SetEnvironmentVariable("BriritorPresentationSessionServiceConfig__alias", "NOSUCHALIAS");
                // In .NET configuration a double underscore becomes the section separator, so
                // these override BriritorPresentationSessionServiceConfig:alias and :msfile. The
                // variables belong to the process, so they stay set after this factory is built.
                Environment.SetEnvironmentVariable("BriritorPresentationSessionServiceConfig__msfile", Path.Combine(Path.GetTempPath(), "no-such-briritorms.xml"));
            }
        }

        private readonly NoRepositoryHost _host;

        public WebHostTests(NoRepositoryHost host) => _host = host;

        [Fact]
        public async Task Start_page_and_the_static_content_it_loads_are_served()
        {
            var client = _host.CreateClient();
            var page = await client.GetStringAsync("/");

            Assert.Contains("/js/briritor.js", page);
            Assert.Contains("/Briritor/StartupScript", page);
            Assert.Equal(HttpStatusCode.OK, (await client.GetAsync("/js/briritor.js")).StatusCode);
            Assert.Equal(HttpStatusCode.OK, (await client.GetAsync("/css/briritor.css")).StatusCode);
        }

        [Fact]
        public async Task Start_pages_rendered_together_carry_the_nonce_of_their_own_policy_header()
        {
            // the first page waits after its action until the second page's action has run
            var secondActionRan = new TaskCompletionSource();
            // Counts the result filter's runs across both requests. Interlocked is needed because
            // the two requests run at the same time.
            var arrivals = 0;
            var client = _host.WithWebHostBuilder(b => b.ConfigureServices(services =>
                services.Configure<Microsoft.AspNetCore.Mvc.MvcOptions>(o => o.Filters.Add(new ResultGate(async () =>
                {
                    // The first arrival waits until the second arrives and releases it, so both
                    // actions have run before either page renders. If the second request never
                    // comes, WaitAsync throws after ten seconds and that request fails.
                    if (Interlocked.Increment(ref arrivals) == 1)
                        await secondActionRan.Task.WaitAsync(TimeSpan.FromSeconds(10));
                    else
                        secondActionRan.TrySetResult();
                }))))).CreateClient();

            // Both requests are sent at once. Each response's own header nonce must match both
            // script tags of that page: with the header 'nonce-abc', the page must have exactly
            // two <script nonce="abc"> tags and no other nonces.
            foreach (var response in await Task.WhenAll(client.GetAsync("/"), client.GetAsync("/")))
            {
                // Requires exactly one Content-Security-Policy header value per response.
                var header = Assert.Single(response.Headers.GetValues("Content-Security-Policy"));
                var page = await response.Content.ReadAsStringAsync();
                var nonce = Regex.Match(header, "'nonce-([^']+)'").Groups[1].Value;
                Assert.Equal(new[] { nonce, nonce }, Regex.Matches(page, "<script nonce=\"([^\"]*)\"").Select(m => m.Groups[1].Value));
            }
        }

        private class ResultGate : Microsoft.AspNetCore.Mvc.Filters.IAsyncResultFilter
        {
            private readonly Func<Task> _gate;
            public ResultGate(Func<Task> gate) => _gate = gate;

            public async Task OnResultExecutionAsync(Microsoft.AspNetCore.Mvc.Filters.ResultExecutingContext context, Microsoft.AspNetCore.Mvc.Filters.ResultExecutionDelegate next)
            {
                // The gate runs before next(), so the view result executes only once the gate's
                // task completes.
                await _gate();
                await next();
            }
        }

        [Fact]
        public async Task Content_request_without_a_model_source_answers_the_error_page_naming_it()
        {
            var client = _host.CreateClient();
            var page = await client.GetStringAsync("/");
            // The anti-forgery token is taken from the page's meta tag and sent back as the
            // RequestVerificationToken header.
            var token = Regex.Match(page, "request-verification-token\" content=\"([^\"]+)\"").Groups[1].Value;

            var request = new HttpRequestMessage(HttpMethod.Post, "/Briritor/CreateContent")
            {
                Content = new StringContent("{\"url\":\"http://localhost/\"}", Encoding.UTF8, "application/json")
            };
            request.Headers.Add("RequestVerificationToken", token);
            var response = await client.SendAsync(request);

            // The request gets past the anti-forgery check, but with no model source for the alias
            // the answer is a 500. Its error page names the missing alias.
            Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
            var errorPage = await response.Content.ReadAsStringAsync();
            Assert.Contains("briritor-error-message", errorPage);
            Assert.Contains("NOSUCHALIAS", errorPage);
        }

        [Fact]
        public void The_control_views_of_the_web_client_are_found_by_their_paths()
        {
            var viewEngine = _host.Services.GetRequiredService<Microsoft.AspNetCore.Mvc.Razor.IRazorViewEngine>();

            // With a null executing file path, only app-relative paths starting with ~/ resolve.
            // The boolean marks the error view as a main page.
            Assert.True(viewEngine.GetView(null, "~/ControlViews/HtmlInputControlView.cshtml", false).Success);
            Assert.True(viewEngine.GetView(null, "~/Views/Shared/Error.cshtml", true).Success);
            Assert.True(viewEngine.GetView(null, "~/Views/Shared/Login.cshtml", false).Success);
        }

        [Fact]
        public async Task Login_page_model_becomes_its_client_controls()
        {
            using var scope = _host.Services.CreateScope();
            var converter = scope.ServiceProvider.GetRequiredService<IPresentationModelToClientModelConverter<LoginPageModel>>();
            var login = new LoginPageModel
            {
                EncryptionData = "key",
                UserName = new TextInputControlModel { Id = "user", Data = "admin" },
                Password = new TextInputControlModel { Id = "password" },
                LoginButton = new ButtonModel { Id = "login", Caption = "Log in" }
            };

            // Convert yields an async sequence, which must hold exactly one item, a login client
            // model.
            var page = Assert.IsType<AlfaLoginPageClientModel>(Assert.Single(await converter.Convert(login).ToListAsync()));

            Assert.Equal("login", page.Type);
            Assert.Equal("key", page.eData);
            // The controls follow UserName, Password and LoginButton in that order, and each
            // container id is the id of its model.
            Assert.Equal(new[] { "user", "password", "login" }, page.controls.Select(c => c.ContainerId));
            Assert.Equal("Button", page.controls[2].Type);
        }
    }
}
