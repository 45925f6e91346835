/*
 * Logs in as ADMIN through the shared RepositoryHost fixture, navigates to the MetaModel designer
 * with an encoded app link, expands the tree root, then clicks a node. The test checks that the
 * answer carries the designer's property grid. The PostAsync wrapper adds the url to every body
 * and updates _session from each answer's session header, so calls after the login run in the user
 * session that the login returned.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace WebClient.Tests
{
    /// <summary>
    /// The MetaModel designer's tree after it opened, driven as 034's client sends its explorer
    /// events: its root clicked (Explorer_SelectNode).
    /// </summary>
    public class MetaModelDesignerTreeTests : IClassFixture<LoginFlowTests.RepositoryHost>
    {
        private readonly LoginFlowTests.RepositoryHost _host;
        /// <summary>
        /// These stay null until OpenDesignerAsync sets them, so each test calls it first.
        /// </summary>
        private HttpClient _client;
        private string _token;
        private string _session;

        public MetaModelDesignerTreeTests(LoginFlowTests.RepositoryHost host) => _host = host;

        private async Task<HttpResponseMessage> PostAsync(string action, JObject body)
        {
            body["url"] = "http://localhost/";
            var answer = await LoginFlowTests.PostAsync(_client, action, _token, _session, body);
            // An answer without the header leaves the current session in place.
            if (answer.Headers.TryGetValues("X-briritor-sessionid", out var ids))
                _session = ids.Single();
            return answer;
        }

        private Task<HttpResponseMessage> TreeEventAsync(string type, JObject body)
        {
            body["type"] = type;
            // Tree events name objView_0_PO as sender. The detail view asserted below has this id
            // with _rvh appended.
            body["sender"] = "objView_0_PO";
            return PostAsync("HandleEvent", body);
        }

        // ADMIN logs in, opens the MetaModel designer and its tree's root (the empty node id)
        private async Task OpenDesignerAsync()
        {
            _client = _host.CreateClient();
            (_token, _session, var eData) = await LoginFlowTests.OpenLoginAsync(_client);
            await PostAsync("HandleEvent", new JObject { ["type"] = "Login", [eData[0]] = LoginFlowTests.Encode("ADMIN"), [eData[1]] = LoginFlowTests.Encode("admin") });
            await PostAsync("CreateContent", new JObject { ["type"] = "NavigateAppLink", ["urlQuery"] = "" });
            // The designer query is UTF-8 encoded, base64-encoded, then URL-escaped as the
            // alfa_param value.
            string link = "?alfa_param=" + Uri.EscapeDataString(Convert.ToBase64String(Encoding.UTF8.GetBytes("?Navigate_ExpandDesigner=0-0-0&View=MetaModel")));
            Assert.Equal(HttpStatusCode.OK, (await PostAsync("HandleEvent", new JObject { ["type"] = "NavigateAppLink", ["arg"] = link })).StatusCode);
            // The root's empty id is expanded first so its nodes are loaded before the click.
            await TreeEventAsync("Explorer_ExpandNodeInfo", new JObject { ["nodes"] = new JArray("") });
        }

        [Fact]
        public async Task A_click_on_a_tree_node_answers_the_designers_property_grid()
        {
            await OpenDesignerAsync();
            // The clicked node id travels in the result field.
            var answer = await TreeEventAsync("Explorer_SelectNode", new JObject { ["result"] = "0" });
            Assert.Equal(HttpStatusCode.OK, answer.StatusCode);
            var content = JObject.Parse(await answer.Content.ReadAsStringAsync());
            // the detail view, hosted in the explorer's right part, with the designer's property grid
            Assert.Equal("objView_0_PO_rvh", (string)content["html"][0]["sourceid"]);
            Assert.Contains("\"clientPresentationType\": \"property-grid\"", content["script"].ToString());
        }
    }
}
