using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using AlfaCore;
using QuanoLix;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using PrideRen.Infrastructure;
using Newtonsoft.Json.Linq;
using Xunit;

// The hosts of this project take their alias from environment settings (read before the host is
// built), so their test classes run one after the other.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WebClient.Tests
{
    /// <summary>
    /// 034 against the local repository (the shipped alias file), driven with the requests its
    /// client sends: the login content, the login event with the user ADMIN of the schema script,
    /// then a content request of the new user session.
    /// </summary>
    public class LoginFlowTests : IClassFixture<LoginFlowTests.RepositoryHost>
    {
        public class RepositoryHost : WebApplicationFactory<ZalvaLix.Program>
        {
            public RepositoryHost()
            {
                Environment.SetEnvironmentVariable("BriritorPresentationSessionServiceConfig__alias", "LocalPostgreSQL");
                Environment.SetEnvironmentVariable("BriritorPresentationSessionServiceConfig__msfile", Path.Combine(AppContext.BaseDirectory, "briritorms.xml"));
                // the solution assembly ITPlan stands in 034's solutions/ (as SolutionAssemblyTests finds it)
                AlfaAssemblyManager.SolutionAssemblyPath = SolutionAssemblyTests.FindWebClientSolutionsFolder();
            }

            // a step on a user session's model source, held as the session's own requests hold it
            internal async Task<T> WithModelSourceAsync<T>(string session, Func<AlfaModelSource, T> step)
            {
                var accessor = await Services.GetRequiredService<ISessionsCache>().GetUserSessionAsync(session);
                var state = await accessor.AcquireUserSessionStateAsync(true);
                try
                {
                    return step(state.UserModelSource);
                }
                finally
                {
                    await accessor.ReleaseUserSessionStateAsync();
                }
            }

            internal Task WithModelSourceAsync(string session, Action<AlfaModelSource> step) => WithModelSourceAsync(session, ms => { step(ms); return true; });
        }

        private readonly RepositoryHost _host;

        public LoginFlowTests(RepositoryHost host) => _host = host;

        internal static async Task<HttpResponseMessage> PostAsync(HttpClient client, string action, string token, string sessionId, JObject body)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, "/Briritor/" + action) { Content = new StringContent(body.ToString(), Encoding.UTF8, "application/json") };
            request.Headers.Add("RequestVerificationToken", token);
            if (sessionId != null)
                request.Headers.Add("X-briritor-sessionid", sessionId);
            return await client.SendAsync(request);
        }

        // as the login script sends a field: each character after ten others (EncryptedLoginData.DecryptString)
        internal static string Encode(string text) => string.Concat(text.Select(c => new string('x', 10) + c));

        // the page's request token, then its login content: the login session and the login fields' names (eData)
        internal static async Task<(string token, string session, string[] eData)> OpenLoginAsync(HttpClient client)
        {
            var token = Regex.Match(await client.GetStringAsync("/"), "request-verification-token\" content=\"([^\"]+)\"").Groups[1].Value;
            var login = await PostAsync(client, "CreateContent", token, null, new JObject { ["url"] = "http://localhost/" });
            string[] eData = ((string)JObject.Parse(await login.Content.ReadAsStringAsync())["script"].First(s => (string)s["scriptType"] == "login")["content"]["eData"]).Split(';');
            return (token, login.Headers.GetValues("X-briritor-sessionid").Single(), eData);
        }

        [Fact]
        public async Task ADMIN_logs_in_and_the_new_session_answers_content()
        {
            var client = _host.CreateClient();
            var page = await client.GetStringAsync("/");
            var token = Regex.Match(page, "request-verification-token\" content=\"([^\"]+)\"").Groups[1].Value;

            var login = await PostAsync(client, "CreateContent", token, null, new JObject { ["url"] = "http://localhost/" });
            Assert.True(login.IsSuccessStatusCode, await login.Content.ReadAsStringAsync());
            string loginSession = login.Headers.GetValues("X-briritor-sessionid").Single();
            var loginScript = JObject.Parse(await login.Content.ReadAsStringAsync())["script"].First(s => (string)s["scriptType"] == "login");
            string[] eData = ((string)loginScript["content"]["eData"]).Split(';');
            // the login session asked again for content: the login content, not a user session's
            var again = await PostAsync(client, "CreateContent", token, loginSession, new JObject { ["url"] = "http://localhost/" });
            Assert.Equal(loginSession, again.Headers.GetValues("X-briritor-sessionid").Single());

            var answer = await PostAsync(client, "HandleEvent", token, loginSession,
                new JObject { ["type"] = "Login", [eData[0]] = Encode("ADMIN"), [eData[1]] = Encode("admin"), ["url"] = "http://localhost/" });
            Assert.Equal(HttpStatusCode.OK, answer.StatusCode);
            Assert.DoesNotContain("briritor-error-message", await answer.Content.ReadAsStringAsync());
            string userSession = answer.Headers.GetValues("X-briritor-sessionid").Single();
            Assert.NotEqual(loginSession, userSession);

            var content = await PostAsync(client, "CreateContent", token, userSession, new JObject { ["url"] = "http://localhost/" });
            Assert.Equal(HttpStatusCode.OK, content.StatusCode);
            Assert.DoesNotContain("\"login\"", await content.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task A_login_without_user_name_answers_the_message_not_its_key()
        {
            var client = _host.CreateClient();
            var (token, loginSession, eData) = await OpenLoginAsync(client);

            var answer = await PostAsync(client, "HandleEvent", token, loginSession,
                new JObject { ["type"] = "Login", [eData[0]] = "", [eData[1]] = Encode("admin"), ["url"] = "http://localhost/" });
            string text = await answer.Content.ReadAsStringAsync();
            Assert.Contains("The login has failed. Please enter a user name.", text);
            Assert.DoesNotContain("LOGINFAILED", text);
        }

        [Fact]
        public async Task After_the_login_the_start_page_lists_the_persons()
        {
            var client = _host.CreateClient();
            var (token, loginSession, eData) = await OpenLoginAsync(client);
            var answer = await PostAsync(client, "HandleEvent", token, loginSession,
                new JObject { ["type"] = "Login", [eData[0]] = Encode("ADMIN"), [eData[1]] = Encode("admin"), ["url"] = "http://localhost/" });
            string userSession = answer.Headers.GetValues("X-briritor-sessionid").Single();

            // the start page's content request (the page's content type, NavigateAppLink, without a query):
            // the profile menu's first view, PersonList, whose data set lists the users of the schema script
            var start = await PostAsync(client, "CreateContent", token, userSession, new JObject { ["type"] = "NavigateAppLink", ["urlQuery"] = "", ["url"] = "http://localhost/" });
            string content = await start.Content.ReadAsStringAsync();
            Assert.Equal(HttpStatusCode.OK, start.StatusCode);
            Assert.DoesNotContain("message-dialog", content);
            Assert.Contains("\"BATCH\"", content);

            // the list's app link (the answer's navigation), as the client sends a menu link
            string link = (string)JObject.Parse(content)["navigation"][0]["href"];
            var list = await PostAsync(client, "HandleEvent", token, userSession, new JObject { ["type"] = "NavigateAppLink", ["arg"] = link, ["url"] = "http://localhost/" });
            string listContent = await list.Content.ReadAsStringAsync();
            Assert.DoesNotContain("message-dialog", listContent);
            Assert.Contains("\"BATCH\"", listContent);
            Assert.Contains("\"ADMIN\"", listContent);
        }
    }
}
