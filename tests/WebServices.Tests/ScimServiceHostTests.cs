/*
 * Starts the management site through its own program entry on a loopback port, with both SQLite
 * databases in a fresh temp folder. It then asks for the management page without signing in. The
 * client does not follow redirects, so the test sees the redirect itself and checks where it
 * points. The site is stopped in a finally block, and Dispose removes the folder.
 */
using System;
using System.IO;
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
    /// 077's SCIM management site as its Program starts it, on a loopback port, with its SQLite
    /// files in a temp folder: the management controller sends a caller who has not signed in to
    /// the sign-in page.
    /// </summary>
    public class ScimServiceHostTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "scim-service-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(_dir))
                Directory.Delete(_dir, true);
        }

        [Fact]
        public async Task Management_sends_a_caller_without_sign_in_to_the_login()
        {
            Directory.CreateDirectory(_dir);
            // Port 0 lets the system pick a free port; Pooling=False means no pooled SQLite
            // connection keeps the files open when Dispose deletes the folder.
            var app = Briritor.SCIM.Service.Program.CreateApp(new[]
            {
                "--urls", "http://127.0.0.1:0",
                "--ConnectionStrings:ScimData", "Data Source=" + Path.Combine(_dir, "scim.db") + ";Pooling=False",
                "--ConnectionStrings:ScimIdentity", "Data Source=" + Path.Combine(_dir, "scim-identity.db") + ";Pooling=False",
            });
            await app.StartAsync();
            try
            {
                // The bound address, with the port actually chosen, exists only after StartAsync
                // and is read from the server's address feature.
                string address = ((IServer)app.Services.GetService(typeof(IServer))).Features.Get<IServerAddressesFeature>().Addresses.First();
                using var client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }) { BaseAddress = new Uri(address) };

                var index = await client.GetAsync("Management/Index");
                Assert.Equal(HttpStatusCode.Redirect, index.StatusCode);
                // Only the start of PathAndQuery is matched, so any query after the login path
                // still passes.
                Assert.StartsWith("/Account/Login", index.Headers.Location.PathAndQuery);
            }
            finally
            {
                await app.StopAsync();
            }
        }
    }
}
