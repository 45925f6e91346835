using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace WebClient.Tests
{
    /// <summary>
    /// The start page's PersonList grid and an Expand designer, driven as 034's client sends its
    /// events (HandleEvent with the user session): data shaping, a row click and the MetaModel designer.
    /// </summary>
    public class StartPageListAndDesignerTests : IClassFixture<LoginFlowTests.RepositoryHost>
    {
        private readonly LoginFlowTests.RepositoryHost _host;
        private HttpClient _client;
        private string _token;
        private string _session;

        public StartPageListAndDesignerTests(LoginFlowTests.RepositoryHost host) => _host = host;

        private async Task<HttpResponseMessage> PostAsync(string action, JObject body)
        {
            body["url"] = "http://localhost/";
            var answer = await LoginFlowTests.PostAsync(_client, action, _token, _session, body);
            if (answer.Headers.TryGetValues("X-briritor-sessionid", out var ids))
                _session = ids.Single();
            return answer;
        }

        // ADMIN logs in; the answer is the start page (PersonList, its grid's presentation object objView_0_PO)
        private async Task<string> LoginAndStartAsync()
        {
            _client = _host.CreateClient();
            (_token, _session, var eData) = await LoginFlowTests.OpenLoginAsync(_client);
            await PostAsync("HandleEvent", new JObject { ["type"] = "Login", [eData[0]] = LoginFlowTests.Encode("ADMIN"), [eData[1]] = LoginFlowTests.Encode("admin") });
            return await (await PostAsync("CreateContent", new JObject { ["type"] = "NavigateAppLink", ["urlQuery"] = "" })).Content.ReadAsStringAsync();
        }

        private static string[] UserNames(string answer) =>
            Regex.Matches(answer, "\"c_0\":\\{[^}]*?\"value\":\"([^\"]*)\"").Select(m => m.Groups[1].Value).ToArray();

        [Fact]
        public async Task The_user_menu_of_a_user_without_names_has_an_empty_caption()
        {
            // ADMIN has neither first name nor name: its initials are none, not two NUL characters
            Assert.DoesNotContain("\\u0000", await LoginAndStartAsync());
        }

        [Fact]
        public async Task The_list_sorts_and_filters_by_its_text_columns()
        {
            string[] all = UserNames(await LoginAndStartAsync());
            Assert.Contains("ADMIN", all);

            var sorted = await (await PostAsync("HandleEvent", new JObject { ["type"] = "DS_ShapeData", ["sender"] = "objView_0_PO", ["sort"] = "[{\"selector\":\"c_0\",\"desc\":true}]" })).Content.ReadAsStringAsync();
            Assert.DoesNotContain("message-dialog", sorted);
            Assert.Equal(all.OrderByDescending(n => n.ToLowerInvariant()), UserNames(sorted));

            var filtered = await (await PostAsync("HandleEvent", new JObject { ["type"] = "DS_ShapeData", ["sender"] = "objView_0_PO", ["filter"] = "[\"c_0\",\"contains\",\"dmi\"]" })).Content.ReadAsStringAsync();
            Assert.Equal(new[] { "ADMIN" }, UserNames(filtered));
        }

        [Fact]
        public async Task A_row_click_on_the_list_answers_without_an_error()
        {
            await LoginAndStartAsync();
            // the row of ADMIN (row ids count from 1 in the order of the list)
            var answer = await PostAsync("HandleEvent", new JObject { ["type"] = "DS_CellNavigation", ["sender"] = "objView_0_PO", ["row"] = "2", ["col"] = "" });
            Assert.Equal(HttpStatusCode.OK, answer.StatusCode);
            string clicked = await answer.Content.ReadAsStringAsync();
            Assert.DoesNotContain("message-dialog", clicked);

            // the click's navigation is held for the client to send for, as 034's page does; its answer is the
            // view the Persons item names for the class Person, with ADMIN as its base: Person, listing ADMIN only
            Assert.Contains("\"scriptType\":\"ExecutePendingEvent\"", clicked);
            string item = await (await PostAsync("HandleEvent", new JObject { ["type"] = "ExecutePendingEvent" })).Content.ReadAsStringAsync();
            Assert.DoesNotContain("message-dialog", item);
            string href = (string)JObject.Parse(item)["navigation"][0]["href"];
            string link = Encoding.UTF8.GetString(Convert.FromBase64String(Uri.UnescapeDataString(href.Substring(href.IndexOf("alfa_param=") + 11))));
            Assert.Contains("=23-2-0&View=Person&", link);
            Assert.Equal(new[] { "ADMIN" }, UserNames(item));
        }

        [Fact]
        public async Task The_MetaModel_designer_opens_its_design_tree()
        {
            await LoginAndStartAsync();
            string link = "?alfa_param=" + Uri.EscapeDataString(Convert.ToBase64String(Encoding.UTF8.GetBytes("?Navigate_ExpandDesigner=0-0-0&View=MetaModel")));
            // the explorer view, its tree's context menu button drawn by 034's icon view
            var opened = await PostAsync("HandleEvent", new JObject { ["type"] = "NavigateAppLink", ["arg"] = link });
            Assert.Equal(HttpStatusCode.OK, opened.StatusCode);

            // the tree's root, as the client asks for it (the empty node id)
            var nodes = await (await PostAsync("HandleEvent", new JObject { ["type"] = "Explorer_ExpandNodeInfo", ["sender"] = "objView_0_PO", ["nodes"] = new JArray("") })).Content.ReadAsStringAsync();
            Assert.DoesNotContain("message-dialog", nodes);
            Assert.Contains("\"text\":\"Presentation Model\"", nodes);
        }
    }
}
