using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Newtonsoft.Json.Linq;
using Xunit;

// The hosts of this project set the core's static state (the run-time environment, the token
// settings), so their test classes run one after the other.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WebServices.Tests
{
    /// <summary>
    /// 032 against the local repository (the shipped alias file beside the tests): a token for the
    /// user ADMIN of the schema script, with its API secret, and a SCIM call with that token.
    /// </summary>
    public class TalriVioTokenTests
    {
        [Fact]
        public async Task ADMIN_gets_a_token_and_a_SCIM_call_with_it_succeeds()
        {
            var app = TalriVio.Program.CreateApp(new[]
            {
                "--urls", "http://127.0.0.1:0",
                "--JsonWebTokenKeys:IssuerSigningKey", "test-signing-key-of-at-least-32-bytes",
                "--JsonWebTokenKeys:ValidIssuer", "Briritor",
                "--JsonWebTokenKeys:ValidAudience", "Briritor",
                "--BriritorPresentationSessionServiceConfig:msfile", Path.Combine(AppContext.BaseDirectory, "briritorms.xml"),
                "--BriritorPresentationSessionServiceConfig:alias", "LocalPostgreSQL",
            });
            await app.StartAsync();
            try
            {
                string address = app.Services.GetService(typeof(IServer)) is IServer server
                    ? server.Features.Get<IServerAddressesFeature>().Addresses.First() : null;
                using var client = new HttpClient { BaseAddress = new Uri(address) };
                for (int i = 0; i < 120 && (await client.GetAsync("health")).StatusCode != HttpStatusCode.OK; i++)
                    await Task.Delay(500);

                var tokenAnswer = await client.PostAsync("api/token", new FormUrlEncodedContent(new Dictionary<string, string>
                {
                    ["username"] = "ADMIN",
                    ["password"] = "ccd9227ca8136d9280bf541f3f2b379d26ca41c57c823c825506473726e318b5",
                    ["grant_type"] = "password",
                }));
                Assert.Equal(HttpStatusCode.OK, tokenAnswer.StatusCode);
                string token = (string)JObject.Parse(await tokenAnswer.Content.ReadAsStringAsync())["access_token"];

                var request = new HttpRequestMessage(HttpMethod.Post, "api/scim/cleanimporttable");
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
                var scim = await client.SendAsync(request);

                // the alias file and ADMIN's permissions (ALFA_USER_PERMISSIONS) grant the SCIM methods:
                // the external users' table is emptied
                Assert.Equal(HttpStatusCode.OK, scim.StatusCode);
                Assert.Equal("OK", await scim.Content.ReadAsStringAsync());
            }
            finally
            {
                await app.StopAsync();
            }
        }
    }
}
