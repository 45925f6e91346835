using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Xunit;

namespace WebServices.Tests
{
    /// <summary>
    /// 032's REST/SCIM host as its Program starts it, on a loopback port, without a repository: the
    /// SCIM end points refuse a call without a bearer token, and the other routes are held by the
    /// start gate, which names the missing alias.
    /// </summary>
    public class TalriVioHostTests
    {
        [Fact]
        public async Task Scim_refuses_without_token_and_the_gate_names_the_missing_alias()
        {
            var app = TalriVio.Program.CreateApp(new[]
            {
                "--urls", "http://127.0.0.1:0",
                "--JsonWebTokenKeys:IssuerSigningKey", "test-signing-key-of-at-least-32-bytes",
                "--BriritorPresentationSessionServiceConfig:alias", "",
            });
            await app.StartAsync();
            try
            {
                string address = app.Services.GetService(typeof(IServer)) is IServer server
                    ? server.Features.Get<IServerAddressesFeature>().Addresses.First() : null;
                using var client = new HttpClient { BaseAddress = new Uri(address) };

                var scim = await client.PostAsync("api/scim/cleanimporttable", new StringContent(""));
                Assert.Equal(HttpStatusCode.Unauthorized, scim.StatusCode);

                var token = await client.PostAsync("api/token", new FormUrlEncodedContent(new Dictionary<string, string> { ["Username"] = "x" }));
                Assert.Equal(HttpStatusCode.ServiceUnavailable, token.StatusCode);
                Assert.Contains("alias", await token.Content.ReadAsStringAsync());
            }
            finally
            {
                await app.StopAsync();
            }
        }
    }
}
