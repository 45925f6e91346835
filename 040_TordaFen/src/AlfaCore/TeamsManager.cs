/*
 * Converts MimeKit messages into Microsoft Graph sendMail requests, and maps Graph calendar events
 * onto internal meeting and attendee instances held by the `ms` store. SendMailViaMSGraph gets a
 * token if none is given, builds a Graph Message from the MIME headers and body, and POSTs it as
 * JSON through CallREST_Endpoint_POST. Every error is logged and rethrown as AlfaCoreException.
 * SynchronizeCalendarEvent finds or takes the internal meeting, copies event fields onto it, and
 * sorts attendee rows into new, updated and stale sets. It writes them itself when bCommit is set,
 * and otherwise only returns them through its out arrays. GenerateDateRange returns one calendar
 * month that is offset from a given date.
 */
using Microsoft.Graph;
using Microsoft.Graph.Models;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MimeKit;
using System.Security;
using System.Web;
using Microsoft.Bot.Schema;
using AlfaCore.Rest.v2;
using QuanoLix;
using System.Net.Http;
using System.Security.Principal;
using System.Net;
using System.Net.Http.Headers;

namespace AlfaCore
{
    /// <summary>	Microsoft teams manager. </summary>
    public partial class TeamsManager
    {
        /// <summary>
        /// Sends a email overload using MS GRAPH API</summary>
        ///
        /// <param name="aMessage">	The message. </param>
        ///
        /// <exception cref="TordaFenException">	Thrown when an application error condition occurs. </exception>
        public void SendMailViaMSGraph(MimeKit.MimeMessage aMessage, string token = "")
        {
            try
            {
                // The send timeout comes from server options and is passed to the REST call below;
                // it is read before token acquisition so both paths use the same value.
                var emTimeout = ms.Alias.ServerOptions.SendEMailTimeout;
                if (string.IsNullOrEmpty(token))
                {
                    // With no token supplied, the SendMail endpoint's delegated setting decides
                    // which kind of token GetNewToken requests.
                    var delegated = this.IsDelegated(TeamsIntegrationEndpointNames.SendMail);
                    token = this.GetNewToken(delegated);
                }

                string from = "";

                // Only the last From mailbox is kept. With no From mailbox the address stays empty
                // and the URL becomes ".../users//sendMail".
                foreach (var mint in aMessage.From.Mailboxes)
                {
                    from = mint.Address;
                }

                string serviceUrl_SendMail = teamsInternalConfig.GetEndPointUrl(TeamsIntegrationEndpointNames.SendMail);

                // An empty configured endpoint falls back to the Graph v1.0 user sendMail URL. Its
                // {0} slot is filled with the sender address on the next step.
                if (string.IsNullOrEmpty(serviceUrl_SendMail))
                {
                    serviceUrl_SendMail = "https://graph.microsoft.com/v1.0/users/{0}/sendMail";
                }

                string UrlSendMail = string.Format(serviceUrl_SendMail, from);

                var mail = new Microsoft.Graph.Models.Message
                {
                    Subject = aMessage.Subject,
                    Body = new Microsoft.Graph.Models.ItemBody()
                };

                // Text is the starting content type. It stays Text unless the MIME body is an HTML
                // TextPart.
                mail.Body.ContentType = Microsoft.Graph.Models.BodyType.Text;
                bool bHtml = false;
                string bodyText = "";

                // Only a single-part text body is carried over. A multipart body is not a
                // TextPart, so it leaves an empty Text body.
                TextPart abp = aMessage.Body as TextPart;
                if (abp != null)
                {
                    bHtml = abp.Format == MimeKit.Text.TextFormat.Html;
                    bodyText = abp.Text;
                }

                mail.Body.ContentType = (!bHtml) ? Microsoft.Graph.Models.BodyType.Text : Microsoft.Graph.Models.BodyType.Html;
                mail.Body.Content = bodyText;


                // Receivers
                var toRecipients = new List<Microsoft.Graph.Models.Recipient>();
                // MimeKit's Count counts address entries, while Mailboxes is materialised on every
                // pass and indexed by i, so entry i maps to the i-th mailbox. Only the address is
                // set and display names are dropped.
                if ((aMessage.To != null) && (aMessage.To.Count > 0))
                {
                    for (int i = 0; i < aMessage.To.Count; i++)
                    {
                        var recipient = new Microsoft.Graph.Models.Recipient
                        {
                            EmailAddress = new Microsoft.Graph.Models.EmailAddress()
                        };

                        // Each pass rebuilds the mailbox list with ToList before indexing. For n
                        // recipients this builds the list n times.
                        var address = aMessage.To.Mailboxes.ToList()[i].Address;
                        recipient.EmailAddress.Address = address;

                        toRecipients.Add(recipient);
                    }
                }

                // An empty list is assigned when there are no To addresses, so ToRecipients is
                // serialized as an empty array rather than omitted.
                mail.ToRecipients = toRecipients;

                var ccrecipients = new List<Microsoft.Graph.Models.Recipient>();
                // Cc follows the same index-into-Mailboxes pattern as To.
                if ((aMessage.Cc != null) && (aMessage.Cc.Count > 0))
                {
                    for (int i = 0; i < aMessage.Cc.Count; i++)
                    {
                        var recipient = new Microsoft.Graph.Models.Recipient
                        {
                            EmailAddress = new Microsoft.Graph.Models.EmailAddress()
                        };

                        var address = aMessage.Cc.Mailboxes.ToList()[i].Address;
                        recipient.EmailAddress.Address = address;

                        ccrecipients.Add(recipient);
                    }
                }

                mail.CcRecipients = ccrecipients;

                var bccrecipients = new List<Microsoft.Graph.Models.Recipient>();
                // Bcc is built the same way, and its addresses go into the Graph message body like
                // the visible lists.
                if ((aMessage.Bcc != null) && (aMessage.Bcc.Count > 0))
                {
                    for (int i = 0; i < aMessage.Bcc.Count; i++)
                    {
                        var recipient = new Microsoft.Graph.Models.Recipient
                        {
                            EmailAddress = new Microsoft.Graph.Models.EmailAddress()
                        };

                        var address = aMessage.Bcc.Mailboxes.ToList()[i].Address;
                        recipient.EmailAddress.Address = address;

                        bccrecipients.Add(recipient);
                    }
                }

                mail.BccRecipients = bccrecipients;

                // Clearing OdataType leaves it null, so the Ignore setting below drops it from the
                // JSON payload.
                mail.OdataType = null;

                // Build the post object.
                var messagePostobj = new Microsoft.Graph.Users.Item.SendMail.SendMailPostRequestBody
                {
                    Message = mail,
                };

                // NullValueHandling.Ignore keeps every unset Graph model property out of the
                // request. StringEnumConverter writes enums such as BodyType by name rather than
                // as numbers.
                Newtonsoft.Json.JsonSerializerSettings lSerializerSettings = new Newtonsoft.Json.JsonSerializerSettings();
                lSerializerSettings.NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore;
                lSerializerSettings.Converters.Add(new Newtonsoft.Json.Converters.StringEnumConverter());

                // The body is wrapped in a SendMailPostRequestBody and POSTed with the resolved
                // token, the proxy field and the configured timeout. This method returns no
                // result, so success means only that no exception was raised.
                CallREST_Endpoint_POST(token, UrlSendMail, Newtonsoft.Json.JsonConvert.SerializeObject(messagePostobj,Newtonsoft.Json.Formatting.None,lSerializerSettings), proxy, emTimeout, "application/json",AlfaCore.Rest.v2.RestMethodTypes.POST);
            }
            catch (System.Net.WebException webEx)
            {
                string postInfo = "";
                // The innermost exception is inspected so that status details come from the
                // underlying WebException rather than from a wrapper.
                Exception ex = AlfaExceptionHelper.GetInnerException(webEx);

                if (ex is System.Net.WebException)
                {
                    System.Net.WebException we = (System.Net.WebException)ex;
                    // A response status is appended only when an HttpWebResponse is present. The
                    // result looks like "Exception Status: ProtocolError - Response Status:
                    // BadRequest".
                    postInfo = string.Format(Tr.Translate("Exception Status: {0}"), we.Status.ToString());

                    if (we.Response != null && (we.Response is System.Net.HttpWebResponse))
                    {
                        postInfo = postInfo + " - " + string.Format(Tr.Translate("Response Status: {0}"), ((System.Net.HttpWebResponse)we.Response).StatusCode.ToString());
                    }
                }

                if (!string.IsNullOrEmpty(postInfo))
                    postInfo = "(" + postInfo + ")";

                // After postInfo is substituted, the template keeps a trailing " {0}" placeholder
                // for GetTeamsErrorMessage. The Graph error parsed from the exception message is
                // passed along with it.
                string msg = TeamsRootError.GetTeamsErrorMessage(TeamsRootError.DeserializeError(webEx.Message), string.Format(Tr.Translate("An error occurred sending the email via MS Graph API: {0}"), postInfo) + " {0}", webEx);

                QuanoLix.LogHelper.WriteError(Loggers.RestClientLogger, msg);
                // Every failure is logged and rethrown as TordaFenException, so callers only need
                // to handle that one type.
                throw new AlfaCoreException(msg);
            }
            catch (Exception e)
            {
                // Failures that are not WebExceptions skip the status details and use the template
                // without the postInfo part.
                string msg = TeamsRootError.GetTeamsErrorMessage(TeamsRootError.DeserializeError(e.Message), Tr.Translate("An error occurred sending the email via MS Graph API: {0}"), e);

                QuanoLix.LogHelper.WriteError(Loggers.RestClientLogger, msg);
                throw new AlfaCoreException(msg);
            }
        }
        /// <summary>	Synchronise calendar event. </summary>
        ///
        /// <param name="eventData">			Information describing the event. </param>
        /// <param name="aInternalMeetingRef">	The internal meeting reference. </param>
        /// <param name="bCommit">				True to commit. </param>
        /// <param name="bIsCreator">			True if is creator, false if not. </param>
        /// <param name="objectRef">			The object reference. </param>
        /// <param name="instsNew">				[out] The instances new. </param>
        /// <param name="instsUpdate">			[out] The instances update. </param>
        /// <param name="toDelete">				[out] to delete. </param>
        /// <param name="bEdit">				True to edit. </param>
        ///
        /// <returns>	. </returns>
        public AlfaInstance SynchronizeCalendarEvent(Microsoft.Graph.Models.Event eventData, AlfaReference aInternalMeetingRef, bool bCommit, bool bIsCreator, AlfaReference objectRef, out AlfaInstArray instsNew, out AlfaInstArray instsUpdate, out AlfaRefArray toDelete, bool bEdit = false)
        {
            // The out arrays are created before any early return, so callers always receive
            // non-null, possibly empty, arrays.
            instsUpdate = new AlfaInstArray();
            instsNew = new AlfaInstArray();
            toDelete = new AlfaRefArray();

            try
            {
                // A null result means nothing was synchronised: no event, no matching internal
                // meeting, no event Id, a missing instance, or a caught exception.
                if (eventData == null)
                    return null;

                int defCultCode = ms.MultiCultureManager.DefaultOrConfigCultureCode;

                if (AlfaReference.IsNullOrEmpty(aInternalMeetingRef))
                {
                    AlfaReference linkRef = null;

                    // With no meeting reference given, the meeting is looked up by the event's
                    // iCalendar UID under objectRef. The link reference returned through the out
                    // parameter is not used here.
                    AlfaReference aref = InternalMeeting(eventData.ICalUId, objectRef, out linkRef);

                    if (AlfaReference.IsNullOrEmpty(aref))
                        return null;


                    aInternalMeetingRef = aref;
                }


                if (string.IsNullOrEmpty(eventData.Id))
                    return null;

                if (AlfaReference.IsNullOrEmpty(aInternalMeetingRef))
                    return null;



                // A cancelled event deletes the internal meeting only when committing, and this
                // happens before the instance is fetched on the next step.
                if (bCommit)
                {
                    if (eventData.IsCancelled.GetValueOrDefault(false))
                    {
                        ms.DeleteInstance(aInternalMeetingRef);
                    }
                }

                var internalMeeting = ms.GetInstance(aInternalMeetingRef);

                if (internalMeeting == null)
                    return internalMeeting;


                if (eventData.OnlineMeeting != null)
                {
                    // JoinUrl is written only when Graph returns online-meeting data.
                    internalMeeting.PutValue("JOINURL", eventData.OnlineMeeting.JoinUrl);
                }


                // Sensitivity and the attendee list are synchronised only for the creator. Other
                // callers update just the meeting fields further down.
                if (bIsCreator)
                {
                    // The enum name (for example "Private") is stored as a string.
                    if (eventData.Sensitivity.HasValue)
                        internalMeeting.PutValue("Sensitivity", eventData.Sensitivity.GetValueOrDefault(Sensitivity.Normal).ToString());

                    if (eventData.Attendees != null)
                    {
                        AlfaClass cat = ms.FindClassByName(TEAMSMEETINGATTENDEES_CLASSNAME);

                        Hashtable existingLinks = new Hashtable();

                        if (eventData.Attendees != null)
                        {
                            // Existing attendee rows for this meeting are keyed by lower-cased
                            // email. Any single quotes in the reference text are doubled before it
                            // is placed in the SQL literal.
                            string sqlString = "SELECT REFSTR, EMAIL FROM " + TEAMSMEETINGATTENDEES_TABLENAME + " WHERE A_REF = '" + aInternalMeetingRef.ToString().Replace("'", "''") + "' ";

                            AlfaDataSet dsAdd = ms.GetDataSetSql(sqlString);
                            for (int i = 0; i < dsAdd.Count; i++)
                            {
                                string strEmail = dsAdd.GetString(i, "EMAIL");
                                if (!string.IsNullOrEmpty(strEmail))
                                {
                                    strEmail = strEmail.ToLower();
                                }
                                // A later row with the same email overwrites an earlier one, so
                                // only the last link per address is updated. The earlier row is
                                // never put on the delete list.
                                existingLinks[strEmail] = dsAdd.GetReference(i, "REFSTR");

                            }
                        }

                        AlfaStrArray currentAtt = new AlfaStrArray();

                        foreach (Attendee attendee in eventData.Attendees)
                        {
                            // Only Required and Optional attendees are kept. Other types, such as
                            // resources, are left out of currentAtt, so their existing rows end up
                            // in toDelete.
                            if (attendee.Type != AttendeeType.Required && attendee.Type != AttendeeType.Optional)
                                continue;

                            currentAtt.Add(attendee.EmailAddress.Address.ToLower());

                            // Lookup uses the lower-cased address, matching how the existing-link
                            // keys were built.
                            AlfaReference refLink = (AlfaReference)existingLinks[attendee.EmailAddress.Address.ToLower()];

                            if (!AlfaReference.IsNullOrEmpty(refLink))
                            {
                                AlfaInstance aiEx = ms.GetInstance(refLink);
                                aiEx.PutValue("FullName", attendee.EmailAddress.Name);
                                aiEx.PutValue("AttendanceType", attendee.Type.ToString().ToLower());
                                try
                                {
                                    // A missing Status, Time or Response throws on .Value. The
                                    // empty catch then skips only the response fields, and the
                                    // attendee is still updated. A year of 1 marks an unset
                                    // response time.
                                    if (attendee.Status.Time.Value.Year > 1)
                                    {
                                        // The response time is passed to ConvertToLocal as a UTC
                                        // value, and a default result is not stored.
                                        var intizedDate = ConvertToLocal(attendee.Status.Time.GetValueOrDefault().UtcDateTime, "UTC");
                                        if (intizedDate != default(DateTime))
                                            aiEx.PutValue("ResponseDate", intizedDate);
                                    }

                                    aiEx.PutValue("ResponseStatus", attendee.Status.Response.Value.ToString());
                                }
                                catch (Exception)
                                {

                                }

                                // Matched attendees go to the update set and skip creation.
                                instsUpdate.Add(aiEx);
                                continue;
                            }


                            // In edit mode unmatched attendees are not created, and only existing
                            // rows are refreshed.
                            if (!bEdit)
                            {

                                // One id is reserved per new attendee instance in the attendee
                                // class. The new row links back to the meeting through A_REF.
                                int p = ms.ReserveInstanceId(cat, 1);
                                AlfaInstance ai = ms.CreateInstance(cat, p);
                                ai.PutValue("FullName", attendee.EmailAddress.Name);
                                ai.PutValue("EMail", attendee.EmailAddress.Address);

                                ai.PutValue("A_REF", internalMeeting.Reference);
                                ai.PutValue("AttendanceType", attendee.Type.ToString().ToLower());

                                try
                                {
                                    if (attendee.Status.Time.Value.Year > 1)
                                    {
                                        var intizedDate = ConvertToLocal(attendee.Status.Time.GetValueOrDefault().UtcDateTime, "UTC");
                                        if (intizedDate != default(DateTime))
                                            ai.PutValue("ResponseDate", intizedDate);
                                    }

                                    ai.PutValue("ResponseStatus", attendee.Status.Response.Value.ToString());
                                }
                                catch (Exception)
                                {

                                }

                                instsNew.Add(ai);
                            }
                        }



                        // Any stored email that is not among the current Required or Optional
                        // attendees has its link reference queued for deletion.
                        foreach (DictionaryEntry dnt in existingLinks)
                        {
                            string inLink = ((string)dnt.Key).ToLower();
                            if (!currentAtt.Contains(inLink))
                            {
                                //Guests usually or Not valid Attendee-Types
                                toDelete.Add(dnt.Value);
                            }

                        }

                    }
                }

                if (!string.IsNullOrEmpty(eventData.Subject))
                {
                    internalMeeting.PutValue("MeetingSubject", eventData.Subject);
                }

                // HTML bodies store BodyPreview as the plain datum and keep the HTML as rich text
                // under the default culture, passed as both culture arguments. Other bodies store
                // the content directly.
                if (eventData.Body != null)
                {
                    AlfaTextValue atv = new AlfaTextValue();
                    atv.Datum = eventData.Body.Content;
                    if (eventData.Body.ContentType == Microsoft.Graph.Models.BodyType.Html)
                    {
                        atv.Datum = eventData.BodyPreview;
                        atv.PutRichTextTrValue(eventData.Body.Content, defCultCode, defCultCode);
                    }
                    else
                    {
                        atv.Datum = eventData.Body.Content;
                    }

                    internalMeeting.PutValue("MeetingDetails", atv);
                }

                // A null IsAllDay is stored as false.
                internalMeeting.PutValue("IsAllDay", eventData.IsAllDay.GetValueOrDefault(false));

                if (eventData.Start != null)
                {
                    var startTimeZone = eventData.Start.TimeZone;

                    var startDate = default(DateTime);
                    // Graph sends start and end as strings paired with a time-zone name. A value
                    // that does not parse leaves the stored date unchanged, and a parsed value is
                    // converted with ConvertToLocal using that zone.
                    if (DateTime.TryParse(eventData.Start.DateTime, out startDate))
                    {
                        startDate = ConvertToLocal(startDate, startTimeZone);
                        internalMeeting.PutValue("StartDate", startDate);
                    }
                }

                if (eventData.End != null)
                {
                    var endTimeZone = eventData.End.TimeZone;

                    var endDate = default(DateTime);
                    if (DateTime.TryParse(eventData.End.DateTime, out endDate))
                    {
                        endDate = ConvertToLocal(endDate, endTimeZone);
                        internalMeeting.PutValue("EndDate", endDate);
                    }
                }

                // The commit order is fixed: first update the changed attendees plus the meeting,
                // then insert the new attendees, then delete the stale links. Without bCommit the
                // caller receives these sets to persist itself.
                if (bCommit)
                {

                    if (!bEdit)
                    {
                        instsUpdate.Add(internalMeeting);
                        ms.UpdateInstancesDirect(instsUpdate, true, true);
                        ms.InsertInstancesIntoDatabase(instsNew);

                        ms.DeleteInstances(toDelete);

                    }
                    else
                    {
                        // The edit branch builds aia with the meeting, but only instsUpdate is
                        // passed on. The meeting itself is not added to that array here.
                        AlfaInstArray aia = new AlfaInstArray();
                        aia.Add(internalMeeting);
                        ms.UpdateInstancesDirect(instsUpdate, true, true);
                    }

                }

                return internalMeeting;
            }
            catch (Exception e)
            {
                // Exceptions are logged at debug level and not rethrown. The out arrays keep
                // whatever was collected before the failure.
                LogHelper.WriteDebug(Loggers.RestClientLogger, e.Message, e);
            }

            return null;
        }

        /// <summary>
        /// Get a start end date from current date to +N-months period
        /// </summary>
        /// <param name="aDate">	The date. </param>
        /// <param name="months">	The months. </param>
        ///
        /// <returns>	. </returns>
        public Tuple<DateTime, DateTime> GenerateDateRange(DateTime aDate, int months)
        {
            // The time of day and day are dropped, and the range starts at midnight on the first
            // of aDate's month. For example, mid-March with months = 2 gives 1 May to 1 June of
            // that year.
            var startDate = new DateTime(aDate.Year, aDate.Month, 1, 0, 0, 0);
            startDate = startDate.AddMonths(months);
            // The end is exclusive: the first of the following month. A negative months value
            // moves the range backwards.
            var endDate = startDate.AddMonths(1);

            return new Tuple<DateTime, DateTime>(startDate, endDate);
        }

    }

}
