/*
 * Wraps Microsoft Graph calendar, Teams channel, long-running operation and hosted-content REST
 * calls for the partial TeamsManager class. Most endpoint methods follow one path: IsDelegated
 * picks delegated or application auth for a named endpoint, GetNewToken supplies the bearer token,
 * teamsInternalConfig resolves the URL template, a JSON body is built by string concatenation,
 * CallREST_Endpoint_GET or CallREST_Endpoint_POST sends it, and Newtonsoft parses the reply. User
 * text is escaped with JsonConvert.ToString before being spliced into bodies. Paging is exposed
 * through @odata.nextLink, which is returned to the caller or kept in hashDeltaLink and passed
 * back in as nextLink. Failure handling differs per method: some log and return null, empty or
 * false, others rethrow as AlfaCoreException.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Drawing.Imaging;
using System.Drawing;
using System.Threading.Tasks;
using QuanoLix;
using AlfaCore.Rest.v2;
using Newtonsoft.Json;
using Microsoft.Graph.Models;
using Newtonsoft.Json.Linq;
using System.Net.Http;
using System.Web;

namespace AlfaCore
{
  public partial class TeamsManager
  {
    /// <summary>
    /// Returns (nextLink, events) for one page of the caller's calendar view; nextLink is "" on the
    /// last page, so a caller loops passing it back until it comes back empty. Any exception is
    /// logged and null is returned instead of a tuple.
    /// </summary>
    public Tuple<string, List<Event>> MyTeamsCalendarView(string title, DateTime startDateTime, DateTime endDateTime, bool bConvertToUTC = true, string nextLink = "")
    {
      try
      {
        string nextLinkResp = "";
        bool isDelegated = IsDelegated(TeamsIntegrationEndpointNames.MeCalendarView);
        string token = GetNewToken(isDelegated);

        string strStartTime = "";
        string strEndTime = "";
        // Both bounds are cut to midnight, so the window runs from the start of startDateTime's
        // day to the start of endDateTime's day; a start of 10:30 on any day becomes 00:00 of that
        // same day.
        startDateTime = startDateTime.Date;
        endDateTime = endDateTime.Date;
        // "o" is the round-trip format; after ToUniversalTime it ends in Z, while the unconverted
        // branch keeps whatever Kind the truncated dates carry.
        if (bConvertToUTC)
        {
          strStartTime = startDateTime.ToUniversalTime().ToString("o");
          strEndTime = endDateTime.ToUniversalTime().ToString("o");
        }
        else
        {
          strStartTime = startDateTime.ToString("o");
          strEndTime = endDateTime.ToString("o");
        }


        string url = "";
        // A follow-up link already carries the dates, page size and filter, so title and the
        // computed times are ignored on later pages.
        if (!string.IsNullOrEmpty(nextLink))
        {
          url = nextLink;
        }
        else
        {
          url = teamsInternalConfig.GetEndPointUrl(TeamsIntegrationEndpointNames.MeCalendarView);

          url += $"?startDateTime={strStartTime}&endDateTime={strEndTime}&top=300";

          if (!string.IsNullOrEmpty(title))
          {
            // Single quotes are doubled for the OData string literal, so a title of O'Brien yields
            // contains(subject,'O''Brien').
            string filter = @"&$filter=contains(subject,'" + title.Replace("'", "''") + "')";
            url += filter;
          }
        }


        string response = CallREST_Endpoint_GET(token, url, this.proxy, this.timeout);

        JObject oResult = JObject.Parse(response);

        if (oResult["@odata.nextLink"] != null)
        {

          nextLinkResp = oResult["@odata.nextLink"].ToString();
        }

        // If "value" is missing or not an array the cast throws, which lands in the catch and
        // yields null.
        var aRes = JsonConvert.DeserializeObject<List<Event>>(((JArray)oResult["value"]).ToString());


        return new Tuple<string, List<Event>>(nextLinkResp, aRes);
      }
      catch (Exception ex)
      {
        LogHelper.WriteError(LogSubjects.Data, "MyTeamsCalendarView error " + ex.Message);
      }
      return null;
    }


    /// <summary>
    /// Sends one of four Graph event actions. The default newStart and newEnd are
    /// default(DateTime), meaning no proposed time. The invalid-operation exception is raised
    /// inside the try, so like a failed POST it is logged and gives false unless bthrowEx is set,
    /// in which case it is rethrown as an AlfaCoreException.
    /// </summary>
    public bool ChangeStateCalendarEvent(string id, string operation, string aComment = "", DateTime newStart = new DateTime(), DateTime newEnd = new DateTime(), bool bthrowEx = false, bool bIsAllDay = false)
    {
      try
      {
        AlfaStrArray aOperations = new AlfaStrArray("cancel,accept,decline,tentativelyAccept");
        if (!aOperations.Contains(operation))
        {
          throw new AlfaCoreException(string.Format(Tr.Translate("'{0}' operation '{1}' is not valid."), "ChangeStateCalendarEvent", operation));
        }

        bool isDelegated = IsDelegated(TeamsIntegrationEndpointNames.MeCalendarEventsChangeState);
        string token = GetNewToken(isDelegated);

        // The template takes the event id as {0} and the action name as {1}.
        string url = string.Format(teamsInternalConfig.GetEndPointUrl(TeamsIntegrationEndpointNames.MeCalendarEventsChangeState), id, operation);

        string strStartTime = "";
        string strEndTime = "";
        // All-day times are whole days with an exclusive end: a start and end both on the 5th at
        // 14:00 become the 5th 00:00 to the 6th 00:00, and they are not shifted to UTC.
        if (bIsAllDay)
        {
          newStart = newStart.Date;
          newEnd = newEnd.Date;
          newEnd = newEnd.AddDays(1);
          strStartTime = newStart.ToString("o");
          strEndTime = newEnd.ToString("o");
        }
        else
        {
          strStartTime = newStart.ToUniversalTime().ToString("o");
          strEndTime = newEnd.ToUniversalTime().ToString("o");
        }

        // JsonConvert.ToString returns a complete quoted and escaped JSON literal, so it is
        // appended without surrounding quotes; He said "hi" becomes "He said \"hi\"".
        aComment = JsonConvert.ToString(aComment);

        string body = "{\"Comment\": " + aComment;
        // Cancel sends only the comment; accept, decline and tentativelyAccept also ask for a
        // response to be sent to the organizer.
        if (operation != "cancel")
        {
          body = body + ", \"sendResponse\":true";
        }
        if (operation == "tentativelyAccept")
        {
          // Compared after the all-day adjustment above, so the check sees the adjusted values; a
          // proposed time is only sent for tentativelyAccept.
          if (newEnd != new DateTime() && newStart != new DateTime())
          {
            body = body + ",\"proposedNewTime\":{";
            body = body + "\"start\":{";
            body = body + "\"dateTime\":\"" + strStartTime + "\"";
            body = body + ",\"timeZone\":\"UTC\"";
            body = body + "}";
            body = body + ",\"end\":{";
            body = body + "\"dateTime\":\"" + strEndTime + "\"";
            body = body + ",\"timeZone\":\"UTC\"";
            body = body + "}";
            body = body + "}";
          }
        }
        body = body + "}";

        CallREST_Endpoint_POST(token, url, body, this.proxy, this.timeout, "application/json", RestMethodTypes.POST);

        return true;
      }
      catch (Exception ex)
      {
        // The exception message is parsed as a Graph error payload and merged into the translated
        // text, which is what gets logged and, with bthrowEx, rethrown.
        var teamsError = TeamsRootError.GetTeamsErrorMessage(TeamsRootError.DeserializeError(ex.Message), Tr.Translate("An error occurred handling the calendar event  in MS Teams: {0}"), ex);

        LogHelper.WriteError(LogSubjects.Data, teamsError, ex);

        if (bthrowEx)
        {
          throw new AlfaCoreException(teamsError);
        }
      }
      return false;
    }

    /// <summary>
    /// Asks Graph for candidate slots and returns the parsed suggestions, or null after logging any
    /// failure. endDateTime only sets the meeting length; the search window is always the week
    /// after startDateTime.
    /// </summary>
    public TeamsMeetingSuggestions FindMeetingTimes(DateTime startDateTime, DateTime endDateTime, Dictionary<string, string> requiredUsers, Dictionary<string, string> optionalUsers = null, int minAttendeePerc = 100, string activityDomain = "work", bool isOrganizerOptional = false, int maxCandidates = 10)
    {
      TeamsMeetingSuggestions ret = null;
      try
      {
        bool isDelegated = IsDelegated(TeamsIntegrationEndpointNames.MeFindMeetingTimes);
        string token = GetNewToken(isDelegated);

        string endPointUrl = teamsInternalConfig.GetEndPointUrl(TeamsIntegrationEndpointNames.MeFindMeetingTimes);

        string startTime = startDateTime.ToUniversalTime().ToString("o");
        // The window end is startDateTime plus seven days, independent of endDateTime.
        string endTime = startDateTime.AddDays(7).ToUniversalTime().ToString("o");
        string timeZone = "UTC";

        // Builds an ISO 8601 duration from the day, hour and minute parts: a 90-minute span gives
        // Hours 1 and Minutes 30, so "PT1H30M"; seconds are dropped, and a zero or negative span
        // leaves the duration empty.
        TimeSpan time = endDateTime.ToUniversalTime() - startDateTime.ToUniversalTime();
        string meetingDuration = "";
        if (time.TotalMinutes > 0)
        {
          int hours = time.Hours;
          int minutes = time.Minutes;
          int days = time.Days;
          meetingDuration = "PT";
          if (days > 0)
          {
            meetingDuration = meetingDuration + $"{days}D";
          }
          if (hours > 0)
          {
            meetingDuration = meetingDuration + $"{hours}H";
          }
          if (minutes > 0)
          {
            meetingDuration = meetingDuration + $"{minutes}M";
          }
        }

        string body = "{ ";
        // Location is not constrained; the booleans here are sent as JSON strings.
        body = body + " \"locationConstraint\": {  \"isRequired\": \"false\",  \"suggestLocation\": \"false\", \"locations\":[]}, ";
        if (isOrganizerOptional)
        {
          body = body + " \"isOrganizerOptional\": \"true\", ";
        }
        else
        {
          body = body + " \"isOrganizerOptional\": \"false\", ";
        }

        body = body + " \"meetingDuration\": \"" + meetingDuration + "\", ";
        body = body + " \"returnSuggestionReasons\": \"true\",\t ";

        // A non-positive maxCandidates leaves the field out of the body.
        if (maxCandidates > 0)
        {
          body = body + " \"maxCandidates\": " + maxCandidates.ToString() + ",\t ";
        }
        body = body + "\"minimumAttendeePercentage\": \"" + minAttendeePerc.ToString() + "\",   ";
        body = body + "\"timeConstraint\": {   ";
        body = body + "\"activityDomain\": \"" + activityDomain + "\",   ";
        body = body + "\"timeSlots\": [   ";
        body = body + "{  ";
        body = body + " \"start\": { \"dateTime\":\"" + startTime + "\", \"timeZone\":\"" + timeZone + "\"}, ";
        body = body + " \"end\": { \"dateTime\":\"" + endTime + "\", \"timeZone\":\"" + timeZone + "\"} ";
        body = body + "}  ";
        body = body + "]  ";
        body = body + "},  ";
        body = body + "\t  \"attendees\": [    ";
        // i counts attendees across both loops, so a comma goes before every entry after the
        // first, whether it is required or optional.
        int i = 0;
        // Keys are email addresses and values display names; a null requiredUsers throws here and
        // the method returns null.
        foreach (var user in requiredUsers)
        {
          string email = user.Key;
          string name = user.Value;
          email = JsonConvert.ToString(email);
          name = JsonConvert.ToString(name);

          if (i > 0)
          {
            body = body + ", ";
          }
          body = body + " { ";
          body = body + "\t\t\t\t\t\t\"emailAddress\": {\t  ";
          body = body + "\t\t\t\t\t\t\t\"address\":" + email + ",\t  ";
          body = body + "\t\t\t\"name\": " + name + "   ";
          body = body + "\t\t  },   ";
          body = body + "\t\t  \"type\": \"required\" ";
          body = body + " } ";
          i++;
        }
        if (optionalUsers != null)
        {
          foreach (var user in optionalUsers)
          {
            string email = user.Key;
            string name = user.Value;
            email = JsonConvert.ToString(email);
            name = JsonConvert.ToString(name);

            if (i > 0)
            {
              body = body + ", ";
            }
            body = body + " { ";
            body = body + " \t\t\t\t\t\t\"emailAddress\": {\t  ";
            body = body + "\t\t\t\t\t\t\t\"address\":" + email + ",\t  ";
            body = body + "\t\t\t\"name\": " + name + "   ";
            body = body + "\t\t  },   ";
            body = body + "\t\t  \"type\": \"optional\" ";
            body = body + " } ";
            i++;
          }
        }
        body = body + "\t  ]  ";
        body = body + "\t}";

        // The raw POST reply is handed to TeamsMeetingSuggestions.Deserialize.
        ret = TeamsMeetingSuggestions.Deserialize(CallREST_Endpoint_POST(token, endPointUrl, body, this.proxy, this.timeout, "application/json", RestMethodTypes.POST));
      }
      catch (Exception ex)
      {
        LogHelper.WriteError(LogSubjects.Data, "FindMeetingTimes error " + ex.Message);
      }
      return ret;
    }


    /// <summary>
    /// Creates an online Teams meeting event, or PATCHes the existing one when meetingId is
    /// non-empty, and returns its "id", "icaluid" and, if present, "joinurl". Errors are logged and
    /// rethrown unchanged.
    /// </summary>
    public Dictionary<string, string> CreateOrUpdateCalendarEvent(string subject, string location, string shortMessage, DateTime startDateTime, DateTime endDateTime, Dictionary<string, string> requiredUsers, Dictionary<string, string> optionalUsers = null, bool bAllowNewTimeProposals = true, string timeZone = "UTC", string meetingId = "", bool bConvertDetailsToHTML = false, AlfaReference aTeamsMeetingRef = null, string sensitivity = "Normal", bool bIsAllDay = false)
    {
      var ret = new Dictionary<string, string>();
      try
      {
        bool isUpdate = !string.IsNullOrEmpty(meetingId);

        string shortMessageHtml = "";
        // Only when bConvertDetailsToHTML is set is the text HTML-encoded and wrapped, so "a<b"
        // becomes "<div>a&lt;b</div>"; otherwise it is sent as is while contentType is still HTML.
        if (!string.IsNullOrEmpty(shortMessage) && bConvertDetailsToHTML)
        {
          shortMessageHtml = "<div>" + HttpUtility.HtmlEncode(shortMessage) + "</div>";
        }
        else
        {
          shortMessageHtml = shortMessage;
        }

        subject = JsonConvert.ToString(subject);
        location = JsonConvert.ToString(location);
        shortMessage = JsonConvert.ToString(shortMessageHtml);

        // With "UTC" the local times are converted; any other zone name sends the DateTime's own
        // clock time labelled with that zone.
        bool bIsUTC = timeZone == "UTC";

        string strStartTime = "";
        string strEndTime = "";
        // Same whole-day rule as ChangeStateCalendarEvent: both dates go to midnight and the end
        // moves to the following midnight, without UTC conversion.
        if (bIsAllDay)
        {
          startDateTime = startDateTime.Date;
          endDateTime = endDateTime.Date;
          endDateTime =  endDateTime.AddDays(1);
          strStartTime = startDateTime.ToString("o");
          strEndTime = endDateTime.ToString("o");
        }
        else if (bIsUTC)
        {
          strStartTime = startDateTime.ToUniversalTime().ToString("o");
          strEndTime = endDateTime.ToUniversalTime().ToString("o");
        }
        else
        {
          strStartTime = startDateTime.ToString("o");
          strEndTime = endDateTime.ToString("o");
        }

        string body = "{ ";
        body = body + "\"subject\": " + subject +",";
        // Sensitivity is written only when it is not "Normal" and parses as the Graph Sensitivity
        // enum; the default Enum.TryParse is case-sensitive, so "private" is dropped while
        // "Private" is sent.
        if (sensitivity != Sensitivity.Normal.ToString() && Enum.TryParse(sensitivity, out Sensitivity parsedSensitivity))
        {
          body = body + "\"sensitivity\": \"" + sensitivity + "\",";
        }
        body = body + "\"body\": { ";
        body = body + "\t\t\t\t\"contentType\": \"HTML\", ";
        body = body + "\t\t\"content\": " + shortMessage + " ";
        body = body + "\t  }, ";
        if(bIsAllDay)
        {
          body = body + "\"isAllDay\":true,";
        }
        else
        {
          body = body + "\"isAllDay\":false,";
        }
        body = body + "\t  \"start\": { ";
        body = body + "\t\t\t\t\t\t\"dateTime\": \"" + strStartTime + "\", ";
        body = body + "\t\t  \"timeZone\": \"" + timeZone + "\" ";
        body = body + "\t  }, ";
        body = body + "\t  \"end\": {  ";
        body = body + "\t\t\t\t\t\t\"dateTime\": \"" + strEndTime + "\",\t  ";
        body = body + "\t\t  \"timeZone\": \"" + timeZone + "\"   ";
        body = body + "\t  },    ";
        body = body + "\t  \"location\":{\t  ";
        body = body + "\t\t\t\t\t\t\"displayName\":" + location + "      ";
        body = body + "\t  },  ";
        body = body + "\t  \"attendees\": [    ";
        // Unlike FindMeetingTimes, a null requiredUsers is allowed here and simply adds no
        // required attendees.
        int i = 0;
        if (requiredUsers != null)
        {
          foreach (KeyValuePair<string, string> requiredUser in requiredUsers)
          {
            string key = requiredUser.Key;
            string value = requiredUser.Value;
            key = JsonConvert.ToString(key);
            value = JsonConvert.ToString(value);
            if (i > 0)
            {
              body += ", ";
            }
            body += " { ";
            body += "\t\t\t\t\t\t\"emailAddress\": {\t  ";
            body = body + "\t\t\t\t\t\t\t\"address\":" + key + ",\t  ";
            body = body + "\t\t\t\"name\": " + value + "   ";
            body += "\t\t  },   ";
            body += "\t\t  \"type\": \"required\" ";
            body += " } ";
            i++;
          }
        }
        if (optionalUsers != null)
        {
          foreach (KeyValuePair<string, string> optionalUser in optionalUsers)
          {
            string optionalKey = optionalUser.Key;
            string optionalValue = optionalUser.Value;
            optionalKey = JsonConvert.ToString(optionalKey);
            optionalValue = JsonConvert.ToString(optionalValue);
            if (i > 0)
            {
              body += ", ";
            }
            body += " { ";
            body += " \t\t\t\t\t\t\"emailAddress\": {\t  ";
            body = body + "\t\t\t\t\t\t\t\"address\":" + optionalKey + ",\t  ";
            body = body + "\t\t\t\"name\": " + optionalValue + "   ";
            body += "\t\t  },   ";
            body += "\t\t  \"type\": \"optional\" ";
            body += " } ";
            i++;
          }
        }
        body += "\t  ],  ";
        if (bAllowNewTimeProposals)
        {
          body += "\t  \"allowNewTimeProposals\": true,   ";
        }
        else
        {
          body += "\t  \"allowNewTimeProposals\": false,   ";
        }
        // Every event built here requests a Teams online meeting, which is what makes a join URL
        // appear in the reply.
        body += "\t  \"isOnlineMeeting\":true, ";
        body += "\t  \"onlineMeetingProvider\":\"teamsForBusiness\" ";
        body += "\t}";

        string eventData = "";
        // Updates go to the update template with meetingId as {0}, using PATCH through the same
        // POST helper.
        if (isUpdate)
        {
          bool isDelegatedUpdate = IsDelegated(TeamsIntegrationEndpointNames.MeCalendarEventsUpdate);
          string tokenUpdate = GetNewToken(isDelegatedUpdate);

          string urlUpdate = string.Format(teamsInternalConfig.GetEndPointUrl(TeamsIntegrationEndpointNames.MeCalendarEventsUpdate), meetingId);

          eventData = CallREST_Endpoint_POST(tokenUpdate, urlUpdate, body, this.proxy, this.timeout, "application/json", RestMethodTypes.PATCH);
        }
        else
        {
          bool isDelegatedCreate = IsDelegated(TeamsIntegrationEndpointNames.MeCalendarEventsCreate);
          string tokenCreate = GetNewToken(isDelegatedCreate);

          string urlCreate = teamsInternalConfig.GetEndPointUrl(TeamsIntegrationEndpointNames.MeCalendarEventsCreate);

          eventData = CallREST_Endpoint_POST(tokenCreate, urlCreate, body, this.proxy, this.timeout, "application/json", RestMethodTypes.POST);
        }

        // Dictionary.Add is used for id and icaluid even if the parsed values are null; joinurl is
        // added only when the event has an onlineMeeting object.
        Event teamsMeeting = JsonConvert.DeserializeObject<Event>(eventData);
        ret.Add("id", teamsMeeting.Id);
        ret.Add("icaluid", teamsMeeting.ICalUId);

        if (teamsMeeting.OnlineMeeting != null)
        {
          ret.Add("joinurl", teamsMeeting.OnlineMeeting.JoinUrl);
        }
      }
      catch (Exception ex)
      {
        LogHelper.WriteError(LogSubjects.Data, "CreateOrUpdateCalendarEvent error " + ex.Message);
        throw;
      }
      return ret;
    }

    /// <summary>
    /// Lists the channels of a team; an empty teamId returns null without any call, and any
    /// exception is logged and also yields null.
    /// </summary>
    public ArrayList GetTeamChannels(string teamId)
    {
      ArrayList aChannels = null;

      if (!string.IsNullOrEmpty(teamId))
      {
        try
        {
          bool isDelegated = IsDelegated(TeamsIntegrationEndpointNames.GetChannels);
          string token = GetNewToken(isDelegated);

          string endPointUrl = string.Format(teamsInternalConfig.GetEndPointUrl(TeamsIntegrationEndpointNames.GetChannels), teamId);

          string response = CallREST_Endpoint_GET(token, endPointUrl, this.proxy, this.timeout);

          var oRetAll = JsonConvert.DeserializeObject<Dictionary<string, object>>(response);

          object value;
          if (oRetAll != null && oRetAll.TryGetValue("value", out value) && value != null)
          {
            aChannels = (ArrayList)value;
          }
        }
        catch (Exception ex)
        {
          LogHelper.WriteError(LogSubjects.Data, "GetTeamChannels error " + ex.Message);
        }
      }

      return aChannels;
    }

    /// <summary>
    /// Blocks the calling thread for the given time by waiting synchronously on Task.Delay.
    /// </summary>
    public static void AddDelay(int milliseconds)
    {
      Task.Delay(milliseconds).GetAwaiter().GetResult();
    }

    /// <summary>
    /// Polls a long-running Graph operation until it reports "succeeded", returning true, or until
    /// the retries run out, returning false. It throws on "invalid" or "failed", rethrows any
    /// polling error after a debug log, and throws when neither a team id nor a status was ever
    /// read. With 5 retries and a 3-second delay it waits 2000 ms, then makes up to 5 polls with 4
    /// pauses of 3000 ms between them.
    /// </summary>
    public bool IsTeamAvailable(string operationId, out string teamId, out string status)
    {
      bool available = false;
      teamId = "";
      status = "";

      if (string.IsNullOrEmpty(operationId))
      {
        throw new AlfaCoreException(Tr.Translate("MS Teams operation not found."));
      }

      int maxRetries = this.GetTeamsConfig().ActiveConfig.TeamsGroupSettingsConfig.CreateTeamRetries;
      int retryDelay = this.GetTeamsConfig().ActiveConfig.TeamsGroupSettingsConfig.CreateTeamRetriesDelay * 1000; // in milliseconds

      int retry = 0;

      // A fixed initial wait before the first poll.
      AddDelay(2000);

      bool bThrowException = false;
      // With maxRetries 0 the loop never runs, teamId and status stay empty, and the not-found
      // exception below is thrown.
      while (!available && (retry < maxRetries) && !bThrowException)
      {
        try
        {
          var oRet = GetOperationData(operationId);

          if (oRet != null)
          {
            object value = null;

            // Each TryGetValue resets value to null when the key is absent, so a missing status
            // cannot reuse the team id read just before.
            oRet.TryGetValue("targetResourceId", out value);
            if (value != null)
            {
              teamId = (string)value;
            }

            oRet.TryGetValue("status", out value);
            if (value != null)
            {
              status = (string)value;
              if (status == "invalid" || status == "failed")
              {
                string error = "";
                // A malformed error object is ignored here, so the code falls back to the generic
                // invalid or failed messages instead of a cast exception.
                try
                {
                  oRet.TryGetValue("error", out value);
                  if (value != null)
                  {
                    object message = null;
                    ((Dictionary<string, object>)value).TryGetValue("message", out message);
                    if (message != null)
                    {
                      error = (string)message;
                    }
                  }
                }
                catch (Exception)
                {
                }
                if (string.IsNullOrEmpty(error))
                {
                  if (status == "invalid")
                  {
                    throw new AlfaCoreException(Tr.Translate("MS Teams operation is invalid."));
                  }
                  else if (status == "failed")
                  {
                    throw new AlfaCoreException(Tr.Translate("MS Teams operation failed."));
                  }
                }
                else
                {
                  throw new AlfaCoreException(error);
                }
              }
            }
          }
          // Any other status, such as one still in progress, leaves available false and the loop
          // polls again.
          available = status == "succeeded";
        }
        catch (Exception ex)
        {
          LogHelper.WriteDebug(LogSubjects.Data, ex.Message);
          bThrowException = true;
          available = false;
          throw;
        }
        finally
        {
          // Runs after every poll; the pause is skipped after success, after the last attempt, and
          // when an exception is propagating.
          retry++;
          if (!available && (retry < maxRetries) && !bThrowException)
          {
            AddDelay(retryDelay);
          }
        }
      }

      if (string.IsNullOrEmpty(teamId) && string.IsNullOrEmpty(status))
      {
        throw new AlfaCoreException(Tr.Translate("The team was not found in MS Teams."));
      }

      return available;
    }

    /// <summary>
    /// Posts an HTML message to a channel, or a reply when the reference carries a
    /// TeamsReplyToMessageId, and returns the new message id or "". Any failure is logged and
    /// rethrown as an AlfaCoreException with the parsed Graph error text.
    /// </summary>
    public string PostMessage(string teamId, string channelId, string text, AlfaReference aPostCollaborationRef = null, bool bHtmlEncode = true)
    {
      string ret = "";
      try
      {
        if (bHtmlEncode)
        {
          text = HttpUtility.HtmlEncode(text);
        }

        // Line endings are first folded to a single \r so each break yields exactly one <br>:
        // "a\r\nb\nc" becomes "a<br>\r\nb<br>\r\nc".
        text = text.Replace("\r\n", "\r");
        text = text.Replace("\n", "\r");
        text = text.Replace("\r", "<br>\r\n");
        // Double spaces become space plus &nbsp; so runs of spaces survive HTML whitespace
        // collapsing.
        text = text.Replace("  ", " &nbsp;");

        string message = JsonConvert.ToString(text);

        string idReplyTo = "";
        string body = "";

        string endPointUrl = "";
        string token = "";

        string globalAttachments = "";

        if (!AlfaReference.IsNullOrEmpty(aPostCollaborationRef))
        {
          // The reply target is read from the reference; an empty result sends a new top-level
          // post instead.
          idReplyTo = ms.Context.GetStrValue(aPostCollaborationRef, "TeamsReplyToMessageId");
        }

        string strLocale = "";
        try
        {
          // When the data culture is the invariant one, the default culture's base culture is
          // used; any failure leaves the locale empty and it is left out of the body.
          var nCultureId = (ms.DataCulture == CultureInfo.InvariantCulture.LCID) ? ms.MultiCultureManager.DefaultCulture.BaseCulture : ms.DataCulture;
          strLocale = CultureInfo.GetCultureInfo(nCultureId).Name;
        }
        catch (Exception)
        {
        }

        body = "{\"summary\":\"\"";
        if (!string.IsNullOrEmpty(strLocale))
        {
          body = body + ",\"locale\":\"" + strLocale + "\" ";
        }
        body = body + ",\"body\": { \"contentType\": \"html\", \"content\": " + message + "}";
        if (!string.IsNullOrEmpty(globalAttachments))
        {
          body = body + ", \"attachments\":[";
          body = body + globalAttachments;
          body = body + " ]}";
        }
        body = body + " }";

        // A new post formats the template with team and channel; a reply adds the parent message
        // id as {2}.
        if (string.IsNullOrEmpty(idReplyTo))
        {
          bool isDelegated = IsDelegated(TeamsIntegrationEndpointNames.PostMessage);
          token = GetNewToken(isDelegated);

          endPointUrl = string.Format(teamsInternalConfig.GetEndPointUrl(TeamsIntegrationEndpointNames.PostMessage), teamId, channelId);
        }
        else
        {
          bool isDelegated = IsDelegated(TeamsIntegrationEndpointNames.ReplyToMessage);
          token = GetNewToken(isDelegated);
          endPointUrl = string.Format(teamsInternalConfig.GetEndPointUrl(TeamsIntegrationEndpointNames.ReplyToMessage), teamId, channelId, idReplyTo);
        }

        var resp = JsonConvert.DeserializeObject<Dictionary<string, object>>(CallREST_Endpoint_POST(token, endPointUrl, body, this.proxy, this.timeout, "application/json", RestMethodTypes.POST));

        object value = null;

        // Only the "id" of the created message is kept from the reply.
        resp.TryGetValue("id", out value);
        if (value != null)
        {
          ret = (string)value;
        }
      }
      catch (Exception ex)
      {
        var teamsError = TeamsRootError.GetTeamsErrorMessage(TeamsRootError.DeserializeError(ex.Message), Tr.Translate("An error occurred posting a message in MS Teams: {0}"), ex);

        LogHelper.WriteDebug(LogSubjects.Data, teamsError);
        throw new AlfaCoreException(teamsError);
      }

      return ret;
    }
    /// <summary>
    /// Returns only the access token string from the cached or refreshed token object.
    /// </summary>
    private string GetToken()
    {
      return GetTokenObject().access_token;
    }

    /// <summary>
    /// Reuses LastToken while IsValid holds and refreshes it otherwise; with no cached token it
    /// needs the user's stored refresh token. The exception raised for a missing refresh token is
    /// caught by the same catch, so its text ends up nested inside the outer message.
    /// </summary>
    private TeamsToken GetTokenObject()
    {
      try
      {
        if (LastToken != null)
        {
          if (!LastToken.IsValid())
          {
            LastToken = GetUserTokenRefresh();
          }
          return LastToken;
        }
        else if (ms.User.teamsInfo.TeamsRefreshToken != null)
        {
          LastToken = GetUserTokenRefresh();
          return LastToken;
        }

        throw new AlfaCoreException(string.Format(Tr.Translate("Cannot get an MS Teams integration token '{1}'. Please check the XML object '{0}'"), "MicrosoftTeamsIntegrationConfig", "Empty TeamsRefreshToken"));
      }
      catch (Exception ex)
      {
        throw new AlfaCoreException(string.Format(Tr.Translate("Cannot get an MS Teams integration token '{1}'. Please check the XML object '{0}'"), "MicrosoftTeamsIntegrationConfig", ex.Message));
      }
    }

    /// <summary>
    /// Returns the team's displayName, or the raw JSON when bReturnJson is set; errors are only
    /// logged at debug level and "" is returned.
    /// </summary>
    public string GetTeamDisplayName(string teamId, bool bReturnJson = false)
    {
      var ret = "";
      try
      {
        bool isDelegated = IsDelegated(TeamsIntegrationEndpointNames.GetTeam);
        string token = GetNewToken(isDelegated);

        string url = string.Format(teamsInternalConfig.GetEndPointUrl(TeamsIntegrationEndpointNames.GetTeam), teamId);

        var jsonResponse = CallREST_Endpoint_GET(token, url, this.proxy, this.timeout);

        if (bReturnJson)
        {
          return jsonResponse;
        }

        var response = JsonConvert.DeserializeObject<Dictionary<string, object>>(jsonResponse);
        object value;
        if (response.TryGetValue("displayName", out value) && value != null)
        {
          ret = (string)value;
        }
      }
      catch (Exception ex)
      {
        var teamsError = TeamsRootError.GetTeamsErrorMessage(TeamsRootError.DeserializeError(ex.Message), Tr.Translate("An error occurred getting the name of the MS Team: {0}"), ex);

        LogHelper.WriteDebug(LogSubjects.Data, teamsError);
      }

      return ret;
    }

    /// <summary>
    /// Returns one page of channel messages as raw JSON and throws on failure. The first page is
    /// sized by MaxMessagesReadInRequest; a value of zero or less returns "" without calling Graph.
    /// </summary>
    public string GetChannelMessagesJSON(string teamId, string channelId, string nextLink = "")
    {
      string ret = "";
      try
      {
        bool isDelegated = IsDelegated(TeamsIntegrationEndpointNames.ListChannelMessages);
        string token = GetNewToken(isDelegated);

        string url = "";
        if (string.IsNullOrEmpty(nextLink))
        {
          url = string.Format(teamsInternalConfig.GetEndPointUrl(TeamsIntegrationEndpointNames.ListChannelMessages), teamId, channelId);

          int maxMessagesRead = this.GetTeamsConfig().Teamsconfig.MaxMessagesReadInRequest;
          if (maxMessagesRead <= 0)
          {
            return "";
          }
          url = url + "?$top=" + maxMessagesRead.ToString();
        }
        else
        {
          url = nextLink;
        }
        ret = CallREST_Endpoint_GET(token, url, this.proxy, this.timeout);

        var oRetAll = JsonConvert.DeserializeObject<Dictionary<string, object>>(ret);
        object value = null;

        oRetAll.TryGetValue("@odata.nextLink", out value);
        if (value != null)
        {
          var nextLinkGraph = (string)value;

          // The key is teamId and channelId joined with no separator, so team "T1" and channel
          // "C1" give "T1C1"; a later call can pass the stored link back as nextLink.
          hashDeltaLink[teamId + channelId] = nextLinkGraph;
        }
      }
      catch (Exception ex)
      {
        var teamsError = TeamsRootError.GetTeamsErrorMessage(TeamsRootError.DeserializeError(ex.Message), Tr.Translate("An error occurred getting the messages in the MS Teams channel: {0}"), ex);

        LogHelper.WriteDebug(LogSubjects.Data, teamsError);
        throw new AlfaCoreException(teamsError);
      }
      return ret;
    }

    /// <summary>
    /// Returns the raw JSON of up to MaxRepliesReadInRequest replies; a non-positive setting
    /// returns "" without a call, and errors are logged and also give "".
    /// </summary>
    public string GetRepliesToAMessage(string teamId, string channelId, string messageId)
    {
      string ret = "";
      try
      {
        bool isDelegated = IsDelegated(TeamsIntegrationEndpointNames.GetChannelMessageReplies);
        string token = GetNewToken(isDelegated);

        string url = string.Format(teamsInternalConfig.GetEndPointUrl(TeamsIntegrationEndpointNames.GetChannelMessageReplies), teamId, channelId, messageId);

        int maxRepliesRead = this.GetTeamsConfig().Teamsconfig.MaxRepliesReadInRequest;
        if (maxRepliesRead <= 0)
        {
          return "";
        }
        url = url + "?$top=" + maxRepliesRead.ToString();

        ret = CallREST_Endpoint_GET(token, url, this.proxy, this.timeout);

      }
      catch (Exception ex)
      {
        LogHelper.WriteError(LogSubjects.Data, "GetRepliesToAMessage error " + ex.Message);
      }
      return ret;
    }

    #region SubformTeam

    /// <summary>
    /// Graph hosted-content URLs are downloaded and returned as a PNG data URI with contentType
    /// "image/png"; any other URL comes back unchanged with contentType "", and null gives "".
    /// </summary>
    public string GetImageUrlForCard(string url, out string contentType)
    {
      contentType = "";
      if (url == null)
      {
        return "";
      }
      
      if (url.ToLower().Contains("/hostedcontent") && url.ToLower().EndsWith("/$value") && IsGraphHostUrl(url))
      {
        return GetHostedContent(url, out contentType);
      }
      else
      {
        return url;
      }
    }

    /// <summary>
    /// GetHostedContent attaches a bearer token, so the download is limited to absolute https URLs
    /// without user info whose host (compared case-insensitively) and port equal those of the
    /// configured channel-messages endpoint.
    /// </summary>
    private bool IsGraphHostUrl(string url)
    {
      if (!Uri.TryCreate(url, UriKind.Absolute, out Uri target) || target.Scheme != Uri.UriSchemeHttps || !string.IsNullOrEmpty(target.UserInfo))
      {
        return false;
      }
      if (!Uri.TryCreate(teamsInternalConfig.GetEndPointUrl(TeamsIntegrationEndpointNames.ListChannelMessages), UriKind.Absolute, out Uri graph))
      {
        return false;
      }
      return string.Equals(target.Host, graph.Host, StringComparison.OrdinalIgnoreCase) && target.Port == graph.Port;
    }

    private string GetHostedContent(string url, out string contentType)
    {
      string ret = "";
      contentType = "unknown";
      try
      {
        // Hosted content is always fetched with a delegated token.
        string token = GetNewToken(true);

        AlfaCore.Rest.v2.RestClientMethodInfo methodInfo = new AlfaCore.Rest.v2.RestClientMethodInfo();
        methodInfo.MethodType = AlfaCore.Rest.v2.RestMethodTypes.GET;

        methodInfo.Service = "https://" + url.Split('/')[2];
        methodInfo.Url = url;
        methodInfo.Authorization = "Bearer " + token;

        object consultaRespuesta = AlfaTranslationServicesHttpClient.MakeRequestForData(this.proxy, methodInfo, "", this.timeout, "", false);
        byte[] bytes = (byte[])consultaRespuesta;

        System.Drawing.Image image = null;
        using (var ms = new MemoryStream(bytes))
        {
          image = System.Drawing.Image.FromStream(ms);
        }

        using (MemoryStream ms = new MemoryStream())
        {
          // A format that does not decode to a Bitmap fails this cast and ends in the catch; the
          // image is stored at 200 dpi and re-encoded as PNG.
          Bitmap newImage = (Bitmap)image;
          newImage.SetResolution(200, 200);
          newImage.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
          AlfaImage simage = new AlfaImage("snapshot", ms.ToArray()) { SubType = PicType.PNG };

          var base64 = Convert.ToBase64String(simage.Bytes);
          ret = "data:" + simage.MimeType + ";base64," + base64;
          contentType = "image/png";
        }

        if (image != null)
        {
          image.Dispose();
        }
      }
      catch (Exception ex)
      {
        // On any failure the original URL is returned with contentType "unknown", so the card
        // still gets a usable reference.
        LogHelper.WriteDebug(LogSubjects.System, "Teams GetHostedContent " + ex.Message);
        contentType = "unknown";
        ret = url;
      }
      return ret;
    }
    #endregion
  }
}
