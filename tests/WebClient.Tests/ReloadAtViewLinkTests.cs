/*
 * Logs in and asks for the start page, reading the list's view link from the answer's navigation.
 * It then sends a content request with no session id and that link as both urlQuery and url
 * suffix, the way a page reload would. The answer must render the list, shown by BATCH appearing
 * in it, and must not tell the client to navigate the same window again.
 */
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace WebClient.Tests
{
    /// <summary>
    /// A reload of 034's page at the address its start page's partial navigation set (the list's view
    /// link): the page's content request, sent as its start script sends it (no session, the address's query).
    /// </summary>
    public class ReloadAtViewLinkTests : IClassFixture<LoginFlowTests.RepositoryHost>
    {
        private readonly LoginFlowTests.RepositoryHost _host;

        public ReloadAtViewLinkTests(LoginFlowTests.RepositoryHost host) => _host = host;

        [Fact]
        public async Task A_reload_at_the_lists_view_link_answers_the_list_not_a_reload_of_its_own_address()
        {
            var client = _host.CreateClient();
            var (token, loginSession, eData) = await LoginFlowTests.OpenLoginAsync(client);
            var answer = await LoginFlowTests.PostAsync(client, "HandleEvent", token, loginSession,
                new JObject { ["type"] = "Login", [eData[0]] = LoginFlowTests.Encode("ADMIN"), [eData[1]] = LoginFlowTests.Encode("admin"), ["url"] = "http://localhost/" });
            var start = await LoginFlowTests.PostAsync(client, "CreateContent", token, answer.Headers.GetValues("X-briritor-sessionid").Single(),
                new JObject { ["type"] = "NavigateAppLink", ["urlQuery"] = "", ["url"] = "http://localhost/" });
            // The first navigation entry's href is the list's view link.
            string link = (string)JObject.Parse(await start.Content.ReadAsStringAsync())["navigation"][0]["href"];

            // A null session id means the request goes out without the session header, like a
            // fresh page load.
            var reload = await LoginFlowTests.PostAsync(client, "CreateContent", token, null, new JObject { ["type"] = "NavigateAppLink", ["urlQuery"] = link, ["url"] = "http://localhost/" + link });
            var content = JObject.Parse(await reload.Content.ReadAsStringAsync());
            // When navigation is absent, the null-conditional reads give null, which also passes
            // this check.
            Assert.NotEqual("same-window", (string)content["navigation"]?[0]?["navigateTo"]);
            Assert.Contains("\"BATCH\"", content.ToString(Newtonsoft.Json.Formatting.None));
        }
    }
}
