using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using AlfaCore;
using AlfaCore.UserNotifications;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using PrideRen.Infrastructure;
using Xunit;

namespace WebClient.Tests
{
    /// <summary>
    /// 034's user menu and masthead against the local repository, driven as its client sends them
    /// (as in LoginFlowTests): ADMIN logs in, then the menu's entries, the notifications, the profile
    /// switch, a reload (a content request without the session) and the sign-out.
    /// </summary>
    public class UserMenuFlowTests : IClassFixture<LoginFlowTests.RepositoryHost>
    {
        private readonly LoginFlowTests.RepositoryHost _host;

        public UserMenuFlowTests(LoginFlowTests.RepositoryHost host) => _host = host;

        private sealed class Browser
        {
            public HttpClient Client;
            public string Token;
            public string Session;
            public JToken Masthead;
        }

        private Task<HttpResponseMessage> PostAsync(Browser browser, string action, string sessionId, JObject body)
        {
            body["url"] = "http://localhost/";
            return LoginFlowTests.PostAsync(browser.Client, action, browser.Token, sessionId, body);
        }

        // a new browser: the page, the login as ADMIN/admin and the start page's content
        private async Task<Browser> LoginAsync()
        {
            var browser = new Browser { Client = _host.CreateClient() };
            (browser.Token, var loginSession, var eData) = await LoginFlowTests.OpenLoginAsync(browser.Client);
            var answer = await PostAsync(browser, "HandleEvent", loginSession,
                new JObject { ["type"] = "Login", [eData[0]] = LoginFlowTests.Encode("ADMIN"), [eData[1]] = LoginFlowTests.Encode("admin") });
            browser.Session = answer.Headers.GetValues("X-briritor-sessionid").Single();
            var start = await PostAsync(browser, "CreateContent", browser.Session, new JObject { ["type"] = "NavigateAppLink", ["urlQuery"] = "" });
            browser.Masthead = JObject.Parse(await start.Content.ReadAsStringAsync())["script"].First(s => (string)s["scriptType"] == "masthead");
            return browser;
        }

        // a masthead item, as the client sends its click (MainAppToolbarClick with the item's id)
        private async Task<string> ClickAsync(Browser browser, string buttonId)
        {
            var answer = await PostAsync(browser, "HandleEvent", browser.Session, new JObject { ["type"] = "MainAppToolbarClick", ["buttonId"] = buttonId });
            Assert.Equal(HttpStatusCode.OK, answer.StatusCode);
            return await answer.Content.ReadAsStringAsync();
        }

        private string ItemId(Browser browser, string idStart) =>
            browser.Masthead.SelectTokens("$..id").Select(t => (string)t).First(id => id != null && id.StartsWith(idStart));

        // the page opened again in the same browser: a content request without a session
        private async Task<(string session, string content)> ReloadAsync(Browser browser)
        {
            var answer = await PostAsync(browser, "CreateContent", null, new JObject { ["type"] = "NavigateAppLink", ["urlQuery"] = "" });
            Assert.Equal(HttpStatusCode.OK, answer.StatusCode);
            return (answer.Headers.GetValues("X-briritor-sessionid").Single(), await answer.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task The_user_settings_are_stored_and_the_next_login_reads_them()
        {
            var first = await LoginAsync();
            // as the user settings' view saves them
            await _host.WithModelSourceAsync(first.Session, ms => ms.ChangeUserSettings(new AlfaUserSettings(ms.User.UserSettings) { ShowActionButton = true }));

            var second = await LoginAsync();
            Assert.True((await _host.Services.GetRequiredService<ISessionsCache>().GetUserSessionAsync(second.Session)).User.UserSettings.ShowActionButton);
        }

        [Fact]
        public async Task Notifications_lists_a_notification_stored_for_the_user()
        {
            var browser = await LoginAsync();
            string text = "Shared with you: " + Guid.NewGuid().ToString("N");
            // as the content repository stores one for its new items
            await _host.WithModelSourceAsync(browser.Session, ms => new DefaultUserEventsStorageManager().NotifyUsersOnNewRepoItems(ms, new AlfaRefArray(ms.User.Reference), text));

            Assert.Contains(text, await ClickAsync(browser, ItemId(browser, "MastHeadNotificationsButton")));
        }

        [Fact]
        public async Task My_content_items_opens_its_view()
        {
            var browser = await LoginAsync();
            string answer = await ClickAsync(browser, ItemId(browser, "MyContentItems"));
            Assert.Contains("ExecutePendingEvent", answer);

            // the navigation's pending event, as the client sends it back
            var pending = await PostAsync(browser, "HandleEvent", browser.Session, new JObject { ["type"] = "ExecutePendingEvent" });
            var content = JObject.Parse(await pending.Content.ReadAsStringAsync());
            Assert.Contains(content["html"], h => ((string)h["content"]).Contains("briritor-view-caption\">My content items<"));
            var view = content["script"].Single(s => (string)s["scriptType"] == "view");
            Assert.Contains(view.SelectTokens("$..presentationObject.options.columns[*].caption"), c => (string)c == "CAPTION");
        }

        [Fact]
        public async Task The_profile_switch_and_a_reload_keep_the_user_signed_in()
        {
            var browser = await LoginAsync();
            string profile = (string)browser.Masthead.SelectTokens("$..items[?(@.name == 'ProfileSwitcher')].options.items[0].id").Single();
            string switched = await ClickAsync(browser, profile);
            Assert.DoesNotContain("message-dialog", switched);
            Assert.Contains("\"BATCH\"", switched);

            var (session, content) = await ReloadAsync(browser);
            Assert.NotEqual(browser.Session, session);
            Assert.DoesNotContain("\"login\"", content);
            Assert.Contains("\"BATCH\"", content);
        }

        [Fact]
        public async Task A_disposed_session_is_not_taken_up_again_by_its_browser()
        {
            var browser = await LoginAsync();
            var (reloaded, _) = await ReloadAsync(browser);
            // the reloaded page's session ends as a session's disposal ends it: with it, the
            // browser's other session is marked for disposal
            await _host.Services.GetRequiredService<ISessionsCache>().DeleteSessionFromCacheAndMarkForDisposal(reloaded);

            var (_, content) = await ReloadAsync(browser);
            Assert.Contains("\"login\"", content);
        }

        [Fact]
        public async Task Sign_out_shows_the_logout_page_and_the_page_then_asks_for_the_password()
        {
            var browser = await LoginAsync();
            string signOut = await ClickAsync(browser, (string)browser.Masthead.SelectTokens("$..[?(@.caption == 'Sign out')].id").Single());
            Assert.Contains("/Briritor/Logout", signOut);

            // the logout page's content request (its content type, logout, without a session)
            await browser.Client.GetStringAsync("/Briritor/Logout");
            var logout = await PostAsync(browser, "CreateContent", null, new JObject { ["type"] = "logout", ["urlQuery"] = "" });
            Assert.Equal(HttpStatusCode.OK, logout.StatusCode);
            Assert.Contains("briritor-logout", await logout.Content.ReadAsStringAsync());

            var (_, content) = await ReloadAsync(browser);
            Assert.Contains("\"login\"", content);
        }
    }
}
