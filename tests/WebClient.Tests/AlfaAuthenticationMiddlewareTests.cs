/*
 * Starts an in-memory test host whose pipeline is the authentication middleware followed by a
 * terminal handler, sends one GET and reads the response headers. The handler reaches the
 * middleware's feature through context.Features and sets a session id and a 90-second idle
 * timeout. It answers 204 without writing a body, so the headers can only be added when the
 * response starts.
 */
using System;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.Hosting;
using TalleRia.Authentication;
using ZalvaLix.Authentication;
using Xunit;

namespace WebClient.Tests
{
    /// <summary>
    /// A response that writes no body starts only after the middleware has returned; the session
    /// id and idle timeout set by the handler must still be sent.
    /// </summary>
    public class AlfaAuthenticationMiddlewareTests
    {
        [Fact]
        public async Task Session_headers_are_sent_on_a_response_without_a_body()
        {
            using var host = await new HostBuilder()
                .ConfigureWebHost(web => web
                    .UseTestServer()
                    .Configure(app =>
                    {
                        // Registered before app.Run so that it runs first and the feature the
                        // handler reads is already in context.Features.
                        app.UseMiddleware<AlfaAuthenticationMiddleware>();
                        app.Run(context =>
                        {
                            var feature = context.Features.Get<AlfaAuthenticationFeature>();
                            feature.AlfaSessionId = "S1";
                            feature.SessionIdleTimeout = TimeSpan.FromSeconds(90);
                            context.Response.StatusCode = (int)HttpStatusCode.NoContent;
                            return Task.CompletedTask;
                        });
                    }))
                .StartAsync();

            var response = await host.GetTestClient().GetAsync("/");

            Assert.Equal(HttpStatusCode.NoContent, response.StatusCode);
            Assert.Equal("S1", response.Headers.GetValues("X-briritor-sessionid").Single());
            // The timeout header is in milliseconds: TimeSpan.FromSeconds(90) gives 90 × 1000 =
            // 90000.
            Assert.Equal("90000", response.Headers.GetValues("X-briritor-session-timeout").Single());
        }
    }
}
