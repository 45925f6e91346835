using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.IdentityModel.Tokens;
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
        private static async Task<(WebApplication app, HttpClient client)> StartWithoutAlias()
        {
            var app = TalriVio.Program.CreateApp(new[]
            {
                "--urls", "http://127.0.0.1:0",
                "--JsonWebTokenKeys:IssuerSigningKey", "test-signing-key-of-at-least-32-bytes",
                "--BriritorPresentationSessionServiceConfig:alias", "",
            });
            await app.StartAsync();
            string address = app.Services.GetService(typeof(IServer)) is IServer server
                ? server.Features.Get<IServerAddressesFeature>().Addresses.First() : null;
            return (app, new HttpClient { BaseAddress = new Uri(address) });
        }

        [Fact]
        public async Task Scim_refuses_without_token_and_the_gate_names_the_missing_alias()
        {
            var (app, client) = await StartWithoutAlias();
            try
            {
                var scim = await client.PostAsync("api/scim/cleanimporttable", new StringContent(""));
                Assert.Equal(HttpStatusCode.Unauthorized, scim.StatusCode);

                var token = await client.PostAsync("api/token", new FormUrlEncodedContent(new Dictionary<string, string> { ["Username"] = "x" }));
                Assert.Equal(HttpStatusCode.ServiceUnavailable, token.StatusCode);
                Assert.Contains("alias", await token.Content.ReadAsStringAsync());
            }
            finally
            {
                client.Dispose();
                await app.StopAsync();
            }
        }

        /// <summary>
        /// A bearer token that does not validate, sent to the anonymous token end point, leaves that
        /// end point's own answer alone (not forced to 403 "No access").
        /// </summary>
        [Fact]
        public async Task Invalid_bearer_token_on_anonymous_endpoint_keeps_its_answer()
        {
            var (app, client) = await StartWithoutAlias();
            try
            {
                var otherKey = new SymmetricSecurityKey(System.Text.Encoding.UTF8.GetBytes("another-signing-key-of-at-least-32-bytes"));
                string invalidToken = new JwtSecurityTokenHandler().WriteToken(new JwtSecurityToken(
                    "x", "x", null, DateTime.UtcNow, DateTime.UtcNow.AddHours(1), new SigningCredentials(otherKey, SecurityAlgorithms.HmacSha256)));
                client.DefaultRequestHeaders.Add("Authorization", "Bearer " + invalidToken);

                var token = await client.PostAsync("api/token", new FormUrlEncodedContent(new Dictionary<string, string> { ["Username"] = "x" }));
                string body = await token.Content.ReadAsStringAsync();
                Assert.Equal(HttpStatusCode.ServiceUnavailable, token.StatusCode);
                Assert.DoesNotContain("No access", body);
            }
            finally
            {
                client.Dispose();
                await app.StopAsync();
            }
        }
    }
}
