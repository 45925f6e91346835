/*
 * Runs the whole administrator account flow against the started site. It registers, enables the
 * authenticator with a computed code, signs in with the password and a code, and saves the
 * mappings. Code turns the key scraped from the register page into the six-digit time-based code
 * an authenticator app shows. The content root is the temp folder, so the settings file written by
 * the save lands there and is read back.
 */
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Xunit;

namespace WebServices.Tests
{
    /// <summary>
    /// 077's management site as its Program starts it, with its SQLite files and settings file in a
    /// temp folder: an administrator signs up with a password and an authenticator, signs in with the
    /// password and a code, sees the management page and saves the user mappings.
    /// </summary>
    public class ScimSiteAccountTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "scim-site-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(_dir))
                Directory.Delete(_dir, true);
        }

        [Fact]
        public async Task Administrator_signs_up_signs_in_with_a_code_and_saves_the_mappings()
        {
            Directory.CreateDirectory(_dir);
            var app = Briritor.SCIM.Service.Program.CreateApp(new[]
            {
                "--urls", "http://127.0.0.1:0", "--contentRoot", _dir,
                "--ConnectionStrings:ScimData", "Data Source=" + Path.Combine(_dir, "scim.db") + ";Pooling=False",
                "--ConnectionStrings:ScimIdentity", "Data Source=" + Path.Combine(_dir, "scim-identity.db") + ";Pooling=False",
            });
            await app.StartAsync();
            try
            {
                var address = new Uri(((IServer)app.Services.GetService(typeof(IServer))).Features.Get<IServerAddressesFeature>().Addresses.First());
                // The default handler keeps cookies, so whatever cookie Register sets goes along
                // with the next request from this client.
                using var signUp = new HttpClient { BaseAddress = address };
                var form = new Dictionary<string, string> { ["userName"] = "admin@example.test", ["password"] = "Passw0rd!x" };
                string page = await (await signUp.PostAsync("Account/Register", new FormUrlEncodedContent(form))).Content.ReadAsStringAsync();
                // The key is the base32 text inside the page's code element; the character class
                // is the base32 alphabet, so every character has an index in Code.
                string key = Regex.Match(page, "<code>([A-Z2-7]+)</code>").Groups[1].Value;
                await signUp.PostAsync("Account/EnableAuthenticator", new FormUrlEncodedContent(new Dictionary<string, string> { ["code"] = Code(key) }));

                // A second client starts with no cookies, so signing in must pass both the
                // password step and the code step.
                using var signIn = new HttpClient { BaseAddress = address };
                await signIn.PostAsync("Account/Login", new FormUrlEncodedContent(form));
                // Redirects are followed by default, so after a good code this is the page at
                // ReturnUrl.
                var index = await signIn.PostAsync("Account/LoginWithCode?ReturnUrl=%2FManagement%2FIndex", new FormUrlEncodedContent(new Dictionary<string, string> { ["code"] = Code(key) }));
                Assert.Contains("User mappings", await index.Content.ReadAsStringAsync());

                // Only MfaCode is sent, with a fresh code, and the settings file is still expected
                // to hold "Active" afterwards.
                var save = await signIn.PostAsync("Management/EditMapping", new StringContent("{\"MfaCode\":\"" + Code(key) + "\"}", Encoding.UTF8, "application/json"));
                Assert.True(save.IsSuccessStatusCode, await save.Content.ReadAsStringAsync());
                Assert.Contains("\"Active\"", File.ReadAllText(Path.Combine(_dir, "appsettings.json")));
            }
            finally
            {
                await app.StopAsync();
            }
        }

        /// <summary>The authenticator app's code of the base32 key now (RFC 6238, as Identity checks it).</summary>
        internal static string Code(string key)
        {
            var bytes = new List<byte>();
            int buffer = 0, bits = 0;
            foreach (char c in key)
            {
                // Each character adds five bits at the bottom; pending bits never exceed 12, so
                // the 16-bit mask drops only bits already emitted. Example: "MZ" gives 12 then
                // 12<<5|25 = 409 with 10 bits, and 409 >> 2 = 102 is the first byte.
                buffer = (buffer << 5 | "ABCDEFGHIJKLMNOPQRSTUVWXYZ234567".IndexOf(c)) & 0xFFFF;
                if ((bits += 5) >= 8)
                    bytes.Add((byte)(buffer >> (bits -= 8)));
            }
            byte[] step = new byte[8];
            // The counter is whole 30-second steps since the Unix epoch, written as 8 big-endian
            // bytes, so the code changes every 30 seconds.
            BinaryPrimitives.WriteInt64BigEndian(step, DateTimeOffset.UtcNow.ToUnixTimeSeconds() / 30);
            byte[] hash = new HMACSHA1(bytes.ToArray()).ComputeHash(step);
            // The low 4 bits of the last byte give an offset of 0 to 15. The four bytes read from
            // there have their top bit cleared and are taken mod 1,000,000, then padded to six
            // digits, so 1234 becomes "001234".
            return ((BinaryPrimitives.ReadInt32BigEndian(hash.AsSpan(hash[^1] & 15)) & 0x7fffffff) % 1000000).ToString("D6");
        }
    }
}
