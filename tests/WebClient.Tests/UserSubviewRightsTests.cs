using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using AlfaCore;
using Newtonsoft.Json.Linq;
using Xunit;

namespace WebClient.Tests
{
    /// <summary>
    /// 034's user menu entries User settings and Personal info, driven as its client sends them (as
    /// in LoginFlowTests): their sub-views take ADMIN's user as base object, whose rights check asks
    /// the workflow steps (WORKFLOWSTEP) for exclusive edit rights on it; their Saves store on it.
    /// </summary>
    public class UserSubviewRightsTests : IClassFixture<LoginFlowTests.RepositoryHost>
    {
        private readonly LoginFlowTests.RepositoryHost _host;

        public UserSubviewRightsTests(LoginFlowTests.RepositoryHost host) => _host = host;

        private static async Task<JObject> PostAsync(HttpClient client, string token, string action, string sessionId, JObject body, Action<HttpResponseMessage> onAnswer = null)
        {
            body["url"] = "http://localhost/";
            var answer = await LoginFlowTests.PostAsync(client, action, token, sessionId, body);
            Assert.Equal(HttpStatusCode.OK, answer.StatusCode);
            onAnswer?.Invoke(answer);
            return JObject.Parse(await answer.Content.ReadAsStringAsync());
        }

        // the login as ADMIN/admin and the start page: the user session and the masthead's item ids
        private async Task<(HttpClient client, string token, string session, string[] ids)> LoginAsync()
        {
            var client = _host.CreateClient();
            string token = Regex.Match(await client.GetStringAsync("/"), "request-verification-token\" content=\"([^\"]+)\"").Groups[1].Value;
            string session = null;
            var login = await PostAsync(client, token, "CreateContent", null, new JObject(), a => session = a.Headers.GetValues("X-briritor-sessionid").Single());
            string[] eData = ((string)login["script"].First(s => (string)s["scriptType"] == "login")["content"]["eData"]).Split(';');
            await PostAsync(client, token, "HandleEvent", session, new JObject { ["type"] = "Login", [eData[0]] = LoginFlowTests.Encode("ADMIN"), [eData[1]] = LoginFlowTests.Encode("admin") },
                a => session = a.Headers.GetValues("X-briritor-sessionid").Single());
            var start = await PostAsync(client, token, "CreateContent", session, new JObject { ["type"] = "NavigateAppLink", ["urlQuery"] = "" });
            return (client, token, session, start["script"].First(s => (string)s["scriptType"] == "masthead").SelectTokens("$..id").Select(t => (string)t).ToArray());
        }

        /// <summary>The rights of ADMIN's own object, as a presentation object with it as base object asks them (CheckViewRights).</summary>
        [Fact]
        public async Task The_rights_of_the_users_object_are_read()
        {
            var (_, _, session, _) = await LoginAsync();
            Assert.NotEqual(AccessRights.Unknown, await _host.WithModelSourceAsync(session, ms => ms.RightsManager.GetInstanceRights(ms.User.Reference)));
        }

        // ADMIN's API secret as the repository holds it
        private Task<string> ReadApiSecretAsync(string session) => _host.WithModelSourceAsync(session, ms => ms.UserManager.ReadUser("ADMIN").ApiHash);

        // a menu entry's click (MainAppToolbarClick with its id): the sub-view it answers
        private static async Task<JToken> OpenAsync(HttpClient client, string token, string session, string id)
        {
            var answer = await PostAsync(client, token, "HandleEvent", session, new JObject { ["type"] = "MainAppToolbarClick", ["buttonId"] = id });
            return answer["script"].Single(s => (string)s["scriptType"] == "sub-view")["content"];
        }

        // a sub-view's button, as the client sends its click: the view's submit with the button and a
        // control's value (a combo's: the chosen item's index)
        private static Task<JObject> SubmitAsync(HttpClient client, string token, string session, JToken view, JToken button, JToken control, JToken value) =>
            PostAsync(client, token, "HandleEvent", session, new JObject { ["type"] = "Control_Submit", ["sender"] = view["containerId"], ["buttonId"] = button["containerId"],
                ["data"] = new JArray(new JObject { ["id"] = control["containerId"], ["val"] = value }) });

        /// <summary>Each entry answers its sub-view: the popup with its view's content and script.</summary>
        [Fact]
        public async Task User_settings_and_personal_info_open_as_sub_views()
        {
            var (client, token, session, ids) = await LoginAsync();
            string[] entries = ids.Where(i => i != null && (i.StartsWith("UserSettings_") || i.StartsWith("User_"))).ToArray();
            Assert.Equal(2, entries.Length);
            foreach (string id in entries)
            {
                var subView = await OpenAsync(client, token, session, id);
                Assert.Contains("id=\"" + (string)subView["contentScript"]["containerId"] + "\"", (string)subView["contentHtml"]);
            }
        }

        /// <summary>User settings: ADMIN's profile chosen in the profile combo and its group's Save store it as the default profile.</summary>
        [Fact]
        public async Task The_default_profile_chosen_in_user_settings_is_stored()
        {
            var (client, token, session, ids) = await LoginAsync();
            string id = ids.First(i => i != null && i.StartsWith("UserSettings_"));
            JToken view = (await OpenAsync(client, token, session, id))["contentScript"];
            JToken profiles = view["controls"].First(c => (string)c["type"] == "ComboBox"), save = view["controls"].First(c => (string)c["type"] == "Button");
            string admin = (string)profiles["options"]["dataSource"].Single(i => (string)i["value"] == "ADMIN")["key"];
            await SubmitAsync(client, token, session, view, save, profiles, int.Parse(admin));

            // the next login's view shows it chosen; the one chosen before is saved again
            (client, token, session, _) = await LoginAsync();
            view = (await OpenAsync(client, token, session, id))["contentScript"];
            Assert.Equal(admin, (string)view["controls"].First(c => (string)c["type"] == "ComboBox")["options"]["value"]);
            await SubmitAsync(client, token, session, view, save, profiles, profiles["options"]["value"]);
        }

        /// <summary>Personal info: an address typed into the email box and Change Email Address store it on ADMIN's row.</summary>
        [Fact]
        public async Task The_email_changed_in_personal_info_is_stored()
        {
            var (client, token, session, ids) = await LoginAsync();
            string id = ids.First(i => i != null && i.StartsWith("User_"));
            JToken view = (await OpenAsync(client, token, session, id))["contentScript"];
            JToken email = view["controls"].First(c => (string)c["type"] == "TextInput");
            JToken change = view["controls"].First(c => (string)c.SelectToken("options.text") == "Change Email Address");
            string secret = await ReadApiSecretAsync(session);
            await SubmitAsync(client, token, session, view, change, email, "admin@briritor.example");
            // the row keeps the rest, here the API secret that api/token takes (USER_HASH)
            Assert.Equal(secret, await ReadApiSecretAsync(session));

            // the next login's view shows it in the box; the address before is saved again
            (client, token, session, _) = await LoginAsync();
            view = (await OpenAsync(client, token, session, id))["contentScript"];
            Assert.Equal("admin@briritor.example", (string)view["controls"].First(c => (string)c["type"] == "TextInput")["options"]["value"]);
            await SubmitAsync(client, token, session, view, change, email, email["options"]["value"]);
        }
    }
}
