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
    /// A bearer token that does not validate, sent to the anonymous token end point, leaves that
    /// end point's own answer alone (not forced to 403 "No access").
    /// </summary>
    public class AddJwtTokenServicesExtensionsMendTests
    {
        [Fact]
        public async Task Invalid_bearer_token_on_anonymous_endpoint_keeps_its_answer()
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
                await app.StopAsync();
            }
        }
    }
}
