/*
 * Drives the signed-in management site through SignedIn. SignedIn starts the site, registers an
 * administrator, enables the authenticator, and signs in with the password and a code. It then
 * hands each test body the signed-in client and a code maker. The token test writes a fresh
 * self-signed certificate beside the tests and uses that folder as content root, so the shipped
 * settings apply. It checks the answered token with the certificate's public key alone. The
 * mapping test uses the temp folder as content root, saves twice, and checks both the page and the
 * settings file after each save.
 */
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.IdentityModel.Tokens;
using Xunit;

namespace WebServices.Tests
{
    /// <summary>
    /// 077's management site as its Program starts it, with its SQLite files in a temp folder and an
    /// administrator signed in with a code of the authenticator: GenerateToken with the shipped
    /// settings (the build puts them beside the tests) and a signing certificate as 092 makes it
    /// beside the program; two user mapping saves in a row, each shown on the page.
    /// </summary>
    public class ScimSiteTokenAndMappingTests : IDisposable
    {
        /// <summary>
        /// CreateTempSubdirectory makes the folder at once, so Dispose can delete it without
        /// checking that it exists.
        /// </summary>
        private readonly string _dir = Directory.CreateTempSubdirectory("scim-token-").FullName;

        public void Dispose() => Directory.Delete(_dir, true);

        [Fact]
        public async Task GenerateToken_answers_a_token_signed_with_the_certificate_for_the_settings_issuer_and_audience()
        {
            // Config/Certs under the test output folder is created if absent; the site below runs
            // with that output folder as its content root.
            string certs = Directory.CreateDirectory(Path.Combine(AppContext.BaseDirectory, "Config", "Certs")).FullName;
            using (RSA rsa = RSA.Create(2048))
            using (var made = new CertificateRequest("CN=Test Signing", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1).CreateSelfSigned(DateTimeOffset.UtcNow, DateTimeOffset.UtcNow.AddYears(1)))
                File.WriteAllBytes(Path.Combine(certs, "signing-certificate.pfx"), made.Export(X509ContentType.Pfx, string.Empty));
            // Reloading only the raw certificate bytes leaves out the private key, so the
            // validation below rests on the public key alone.
            using var publicOnly = X509CertificateLoader.LoadCertificate(X509CertificateLoader.LoadPkcs12FromFile(Path.Combine(certs, "signing-certificate.pfx"), string.Empty).RawData);

            await SignedIn(AppContext.BaseDirectory, async (client, code) =>
            {
                var answer = await client.PostAsync("Management/GenerateToken", Json("{\"MfaCode\":\"" + code() + "\"}"));
                string token = JsonDocument.Parse(await answer.Content.ReadAsStringAsync()).RootElement.GetProperty("token").GetString();
                // ValidateToken throws when the signature, issuer, audience or lifetime fails to
                // check, and that fails the test.
                new JwtSecurityTokenHandler().ValidateToken(token, new TokenValidationParameters
                {
                    IssuerSigningKey = new X509SecurityKey(publicOnly), ValidIssuer = "Briritor", ValidAudience = "Briritor"
                }, out SecurityToken validated);
                // Beyond validating, the header must name RSA with SHA-256 as the signing
                // algorithm.
                Assert.Equal(SecurityAlgorithms.RsaSha256, ((JwtSecurityToken)validated).Header.Alg);
            });
        }

        [Fact]
        public async Task Two_user_mapping_saves_in_a_row_each_show_on_the_page()
        {
            await SignedIn(_dir, async (client, code) =>
            {
                foreach (string column in new[] { "FIRST_TITLE", "SECOND_TITLE" })
                {
                    // Each round asks for a fresh code and sends one enabled Title mapping that
                    // points at this round's column.
                    var save = await client.PostAsync("Management/EditMapping", Json("{\"MfaCode\":\"" + code() + "\",\"Title\":{\"Enabled\":true,\"BriritorColumn\":\"" + column + "\",\"Type\":\"String\"}}"));
                    Assert.True(save.IsSuccessStatusCode);
                    // Checking after both rounds shows that a later save reaches the page as well
                    // as the first.
                    Assert.Contains("<td>Title</td><td>True</td><td>" + column + "</td>", await client.GetStringAsync("Management/Index"));
                    Assert.Contains(column, File.ReadAllText(Path.Combine(_dir, "appsettings.json")));
                }
            });
        }

        /// <summary>
        /// Wraps text as a UTF-8 application/json body, the form the management posts here take.
        /// </summary>
        private static StringContent Json(string json) => new StringContent(json, Encoding.UTF8, "application/json");

        /// <summary>Starts the site with its content root in the given folder, signs up an administrator with an authenticator and signs in.</summary>
        private async Task SignedIn(string contentRoot, Func<HttpClient, Func<string>, Task> act)
        {
            // Both SQLite files stay in the temp folder whatever the content root, so each run
            // gets fresh databases even when the root is the test output folder.
            WebApplication app = Briritor.SCIM.Service.Program.CreateApp(new[]
            {
                "--urls", "http://127.0.0.1:0", "--contentRoot", contentRoot,
                "--ConnectionStrings:ScimData", "Data Source=" + Path.Combine(_dir, "scim.db") + ";Pooling=False",
                "--ConnectionStrings:ScimIdentity", "Data Source=" + Path.Combine(_dir, "scim-identity.db") + ";Pooling=False",
            });
            await app.StartAsync();
            try
            {
                // One client, with the default cookie handling, carries the session from
                // registration through both sign-in steps and into the test body.
                using var client = new HttpClient { BaseAddress = new Uri(((IServer)app.Services.GetService(typeof(IServer))).Features.Get<IServerAddressesFeature>().Addresses.First()) };
                var form = new FormUrlEncodedContent(new Dictionary<string, string> { ["userName"] = "admin@example.test", ["password"] = "Passw0rd!x" });
                string key = Regex.Match(await (await client.PostAsync("Account/Register", form)).Content.ReadAsStringAsync(), "<code>([A-Z2-7]+)</code>").Groups[1].Value;
                await client.PostAsync("Account/EnableAuthenticator", new FormUrlEncodedContent(new Dictionary<string, string> { ["code"] = ScimSiteAccountTests.Code(key) }));
                await client.PostAsync("Account/Login", form);
                await client.PostAsync("Account/LoginWithCode", new FormUrlEncodedContent(new Dictionary<string, string> { ["code"] = ScimSiteAccountTests.Code(key) }));
                // The body gets a function rather than a code, so each guarded call computes the
                // code for the moment it is sent.
                await act(client, () => ScimSiteAccountTests.Code(key));
            }
            finally
            {
                // Stopping in finally shuts the site down even when registration, sign-in or the
                // test body throws.
                await app.StopAsync();
            }
        }
    }
}
