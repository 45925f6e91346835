/*
 * Answers Microsoft Teams outgoing-webhook posts with a bot Activity. Both endpoints read the raw
 * body and pass it to GetOutgoingWebhookResponseActivity, which waits the requested delay,
 * deserializes the incoming activity and hands it to GetResponseActivity. That method takes the
 * first href link in the message text and turns it into a bookmark. For a visitor bookmark it
 * loads a view snapshot through a Teams model source and returns it as an inline image attachment
 * with a link. Endpoint errors are logged and surfaced as RestException with code 999 for denied
 * access, 941 for an empty body and 900 otherwise.
 */
using AlfaCore;
using AlfaCore.Rest;
using AlfaCore.Rest.v2;
using SolnoLor.Code;
using CyriZa.Rest;
using Microsoft.Bot.Schema;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Web.Http;
using QuanoLix;
using TelbeVo;

namespace SolnoLor.Controllers {
    /// <summary>
    /// Microsoft Teams outgoing webhook controller
    /// </summary>
    public class TeamsController : ApiControllerBase {
        #region Public-API Anonymous
        /// <summary>
        /// Teams outgoing webhook bot request example
        /// </summary>
        /// <param name="delay">delay in seconds before the answer is sent</param>
        [HttpPost]
        [Route("api/teams/outgoingwebhook")]
        [ValidateRequestContentTypeActionFilter()]
        [UnsupportedMediaTypeExceptionFilter()]
        public async Task<Activity> GetData(int delay = 0) {
            Activity sampleCustomBotResponseActivity;
            try {
                // The anonymous endpoint is open only when the main alias has TeamsWebhookNoAuth
                // set; otherwise it fails with code 999 before the body is read.
                if (AlfaWebApplication.MainMS.Alias.TeamsWebhookNoAuth == false) {
                    LogHelper.WriteDebug(LogSubjects.REST, "outgoingwebhook access denied");
                    throw new RestException((AlfaCore.Rest.v1.RestErrorCode)999, "", Tr.Translate("No access to the outgoing webhook REST API endpoint."));
                }

                var msgContent = await Request.Content.ReadAsStringAsync();
                sampleCustomBotResponseActivity = await GetOutgoingWebhookResponseActivity(msgContent, delay);
            }
            catch (RestException ex) {
                LogHelper.WriteError(LogSubjects.REST, ex.Message, ex);
                throw;
            }
            catch (Exception ex) {
                LogHelper.WriteError(LogSubjects.REST, ex.Message, ex);
                throw new RestException((AlfaCore.Rest.v1.RestErrorCode)900, "", ex.Message);
            }

            return sampleCustomBotResponseActivity;
        }

        /// <summary>
        /// Teams outgoing webhook bot authenticated request example
        /// </summary>
        /// <param name="id">the Teams id from the message</param>
        /// <param name="delay">delay in seconds before the answer is sent</param>
        [HttpPost]
        [Route("api/teams/authenticatedoutgoingwebhook")]
        [ValidateRequestContentTypeActionFilter()]
        [UnsupportedMediaTypeExceptionFilter()]
        public async Task<Activity> GetDataAfterAuth(string id = null, int delay = 0) {
            LogSubjects subject = LogSubjects.REST;
            LogHelper.WriteDebug(subject, "authenticatedoutgoingwebhook start " + DateTime.Now.ToUniversalTime());
            // The body is read before validation because TeamsAuthProvider.Validate takes it
            // together with the Authorization header and the id.
            var msgContent = await Request.Content.ReadAsStringAsync();
            try {
                var authResponse = TeamsAuthProvider.Validate(Request.Headers.Authorization, msgContent, id);
                if (!authResponse.AuthSuccessful) {
                    throw new RestException((AlfaCore.Rest.v1.RestErrorCode)999, "", authResponse.ErrorMessage);
                }

                var sampleCustomBotResponseActivity = await GetOutgoingWebhookResponseActivity(msgContent, delay);
                return sampleCustomBotResponseActivity;
            }
            catch (RestException ex) {
                LogHelper.WriteError(LogSubjects.REST, ex.Message, ex);
                throw;
            }
            catch (Exception ex) {
                LogHelper.WriteError(LogSubjects.REST, ex.Message, ex);
                throw new RestException((AlfaCore.Rest.v1.RestErrorCode)900, "", ex.Message);
            }
        }
        #endregion Public-API Anonymous

        #region Private Helper methods
        private async Task<Activity> GetOutgoingWebhookResponseActivity(string messageContent, int delay) {
            // An empty body fails with code 941 before the delay starts. The delay is in seconds,
            // so any negative value gives -1000 ms or less, which Task.Delay rejects and the
            // endpoints report as code 900.
            if (string.IsNullOrEmpty(messageContent)) {
                throw new RestException((AlfaCore.Rest.v1.RestErrorCode)941, "", Tr.Translate("Empty message bodies are not supported."));
            }

            //wait the requested number of seconds before answering
            await Task.Delay(delay * 1000);

            Activity incomingActivity = JsonConvert.DeserializeObject<Activity>(messageContent);

            Activity sampleResponseActivity = GetResponseActivity(incomingActivity);

            return sampleResponseActivity;
        }

        /// <summary>
        /// Builds a hero card whose Open bookmark button targets the bookmark's own URL, or
        /// bookmarkUrl when that is empty. An image is added only for a non-empty imageUrl. Any
        /// exception is logged and null is returned.
        /// </summary>
        private Attachment GetContentAsHeroCard(AppBookMark bm, string imageUrl, string bookmarkUrl = "", string fileUrlSharepoint = "") {
            Attachment thumbCardAttachment = null;
            try
            {
                string buttonTargetUrl = bm.BookmarkUrl;
                if (string.IsNullOrEmpty(buttonTargetUrl))
                    buttonTargetUrl = bookmarkUrl;
                string titleText = bm.Caption;
                string subTitleText = "";
                string textText = "";
                var cardImages = new List<CardImage>();
                if (!String.IsNullOrEmpty(imageUrl))
                {
                    var cardImage = new CardImage()
                    {
                        Url = imageUrl,
                        Alt = String.Format(Tr.Translate("Bookmark {0} snapshot"), bm.Guid)
                    };
                    cardImages.Add(cardImage);
                }

                var cardButtons = new List<CardAction>();
                var addbtn = new CardAction()
                {
                    Value = buttonTargetUrl,
                    Type = "openUrl",
                    Title = Tr.Translate("Open bookmark"),
                    DisplayText = Tr.Translate("Open bookmark")
                };
                cardButtons.Add(addbtn);

                CardAction attachmentTap = null;
                if (!string.IsNullOrEmpty(fileUrlSharepoint))
                {
                    // The action is created with imageUrl, then its Value is overwritten with
                    // fileUrlSharepoint, so both the extra button and the card tap open that file.
                    attachmentTap = new CardAction()
                    {
                        Value = imageUrl,
                        Type = "openUrl",
                        Title = Tr.Translate("Open image"),
                        DisplayText = Tr.Translate("Open image"),
                    };
                    attachmentTap.Value = fileUrlSharepoint;
                    cardButtons.Add(attachmentTap);
                }

                HeroCard plCard = new HeroCard(titleText, subTitleText, textText, cardImages, cardButtons, null);
                if (attachmentTap != null)
                    plCard.Tap = attachmentTap;

                thumbCardAttachment = plCard.ToAttachment();
            }
            catch (Exception ex)
            {
                LogHelper.WriteError(LogSubjects.REST, "TeamsController.GetContentAsHeroCard - " + ex.Message, ex);
            }

            return thumbCardAttachment;
        }

        public Activity GetResponseActivity(Activity incomingActivity) {
            #region Response Body
            // The reply always starts with a greeting containing the sender's HTML-encoded name;
            // later steps append HTML to this text.
            Activity sampleResponseActivity = new Activity {
                Text = Tr.Translate("Here's your response: ") + System.Net.WebUtility.HtmlEncode(incomingActivity.From.Name)
            };
            #endregion Response Body
 
            #region Get requested bookmark content by REST API
            string errMsg = "";
            string txt = incomingActivity.Text;
            var attachList = new List<Attachment>();
            // Empty message text skips the lookup and leaves Attachments unassigned, so the reply
            // falls through to the invalid-input line.
            if (!string.IsNullOrEmpty(txt)) {
                string decodedtext = txt;
                RestModelSource ms = null;
                try {
                    string link = "";

                    //decode first
                    decodedtext = System.Net.WebUtility.HtmlDecode(incomingActivity.Text);
                    // Matches an href attribute whose value is either double-quoted or runs up to
                    // the next whitespace.
                    Regex regex = new Regex(@"href\s*=\s*(?:""(?<1>[^""]*)""|(?<1>\S+))", RegexOptions.IgnoreCase);
                    var match = regex.Match(decodedtext);
                    while (match.Success) {
                        foreach (Group group in match.Groups) {
                            // Group 0 holds the whole attribute, so it is split on '=' and every
                            // part after the first is joined back with '='. This keeps equals
                            // signs inside the link: href="a?b=c" splits into href, "a?b and c",
                            // which rejoin as "a?b=c" and lose their quotes after trimming.
                            var parts = group.Value.Split('=');
                            if (parts.Length > 1) {
                                for (int i = 1; i < parts.Length; i++) {
                                    if (i > 1) link += "=";
                                    link += parts[i];
                                }
                                link = link.TrimStart('\"');
                                link = link.TrimEnd('\"');
                            }

                            // The first non-empty link ends both loops, so only the first href in
                            // the message is ever used.
                            if (!string.IsNullOrEmpty(link)) {
                                break;
                            }
                        }

                        if (!string.IsNullOrEmpty(link)) {
                            break;
                        }

                        match = match.NextMatch();
                    }

                    AppBookMark bookmark = PrideRen.Helpers.BookmarksHelper.TryCreatingExternalBookmarkFromUrl(link, AlfaWebApplication.Alias);
                    // Only a non-null visitor bookmark with a Guid goes on to the snapshot lookup;
                    // anything else leaves the attachment list empty.
                    if (bookmark != null && bookmark.IsVisitor() && !string.IsNullOrEmpty(bookmark.Guid) ) {
                        try {
                            LogHelper.WriteDebug(LogSubjects.REST, "Creating Visitor MS for Teams user " + incomingActivity.From.Id);
                            ms = CreateModelSource(RestEndPoints.Teams);
                            // The user of the new Teams model source is granted GetObjectsByFilter
                            // before any bookmark data is fetched.
                            ms.User.RestUsage.SetAccess(RestEndPointMethods.GetObjectsByFilter, true);
                        }
                        catch (Exception ex) {
                            // errMsg is set before the throw, and the outer catch only logs the
                            // exception, so the reply ends with Access denied instead of the
                            // generic invalid-input text.
                            LogHelper.WriteError(LogSubjects.REST, "TeamsController.GetResponseActivity - " + ex.Message, ex);
                            errMsg = Tr.Translate("Access denied");
                            throw new RestException((AlfaCore.Rest.v1.RestErrorCode)999, "", errMsg);
                        }

                        //Get the bookmark attributes and bookmark snapshot
                        string guid = bookmark.Guid;

                        AlfaImage bmViewSnap;
                        #region Get bookmark snapshot
                        // The snapshot is requested at 3840 by 2160; a null snapshot adds no
                        // attachment and no link.
                        bmViewSnap = ms.Rest_GetViewSnapshotForBookmark(guid, new Size(3840, 2160));
                        #endregion Get bookmark snapshot

                        string attachmenttype = "HostedContents";

                        #region Add response body
                        if (bmViewSnap != null) {
                            //create external bookmark and set values
                            AlfaReference bmReference;
                            // The stored bookmark XML and its reference are loaded into the
                            // bookmark built from the link, and the Guid taken from the link is
                            // assigned again after ReadXml.
                            var bookmarkXml = AppBookMarkManager.GetWebMessageContent(ms, guid, out bmReference);

                            bookmark.Reference = bmReference;
                            bookmark.ReadXml(ms, bookmarkXml);
                            bookmark.Guid = guid;

                            string buttonTargetUrl = bookmark.BookmarkUrl;
                            if (string.IsNullOrEmpty(buttonTargetUrl))
                                buttonTargetUrl = link;

                            string titleText = bookmark.Caption;

                            if (attachmenttype == "HostedContents") {
                                // The snapshot bytes become a base64 data URI used as the
                                // attachment's ContentUrl. The file is named bookmark_<guid>.png,
                                // while ContentType keeps the snapshot's own MIME type.
                                string base64 = Convert.ToBase64String(bmViewSnap.Bytes);
                                string filename = "bookmark_" + bookmark.Guid + ".png";
                                string filedata = "data:" + bmViewSnap.MimeType + ";base64," + base64;
                                sampleResponseActivity.Text += "<br /><br /><div>";

                                string areaCaption = bookmark.Caption;
                                if (string.IsNullOrEmpty(areaCaption))
                                    areaCaption = Tr.Translate("Open bookmark");
                                // The target URL and caption are HTML-encoded before going into
                                // the anchor, because the reply text is HTML.
                                string encodedTargetUrl = System.Net.WebUtility.HtmlEncode(buttonTargetUrl);
                                sampleResponseActivity.Text += "<b><a href=\"" + encodedTargetUrl + "\"" +
                                                               " rel=\"noreferrer noopener\" target=\"_blank\"" +
                                                               " title=\"" + encodedTargetUrl + "\">" +
                                                               System.Net.WebUtility.HtmlEncode(areaCaption) + "</a></b>";
                                sampleResponseActivity.Text += "</div>";
                                Attachment att = new Attachment {
                                    Name = filename,
                                    ContentType = bmViewSnap.MimeType,
                                    ContentUrl = filedata
                                };
                                attachList.Add(att);
                            }
                        }
                        #endregion Add response body
                    }
                }
                catch (Exception ex) {
                    // Errors from the whole lookup are logged and swallowed, so the caller still
                    // gets a reply built from whatever was gathered.
                    LogHelper.WriteError(LogSubjects.General, "REST call Exception: " + ex.Message);
                }
                finally {
                    // Clearing runs on every path, including the access-denied throw, and the
                    // reference is dropped afterwards.
                    if (ms != null) ms.Clear();
                    ms = null;
                }

                sampleResponseActivity.Attachments = attachList;
            }

            // Without attachments the reply gets either the recorded error or a generic
            // invalid-input line; string.Join over a single string returns it unchanged.
            if (sampleResponseActivity.Attachments == null ||
                !sampleResponseActivity.Attachments.Any()) {
                if (!string.IsNullOrEmpty(errMsg)) {
                    sampleResponseActivity.Text += "<br />" + errMsg;
                }
                else {
                    string errorMessageTeam = string.Join("<br />",
                        Tr.Translate("Input not valid. Please try again"));
                    sampleResponseActivity.Text += "<br />" + errorMessageTeam;
                }
            }
            #endregion Get requested bookmark content by REST API

            return sampleResponseActivity;
        }
        #endregion Private Helper methods
    }
}
