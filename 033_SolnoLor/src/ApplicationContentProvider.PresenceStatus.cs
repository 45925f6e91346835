/*
 * Handles presentation events for guided navigation, the chat bot, wizard side-panel positioning,
 * presentation-object expand state and contact presence, and answers by queuing JavaScript through
 * AddContentObject. The guided navigation and chat bot handlers pass the event to their client's
 * ExecuteCommand, then rewrite that same event according to response.Command and hand it on to the
 * navigation or PresentationManager pipeline. The presence handlers turn user GUIDs into Skype or
 * Teams ids through UserManager and look each id up in the shared AlfaRunTimeEnv cache. On a hit
 * they queue an UpdateImageStatus call for the browser. On a miss they either query the server,
 * store the result in the cache and queue the same call, or ask the browser-side client to fetch
 * the status itself.
 */
using QuanoLix;
using AlfaCore;
using TelbeVo;
using PrideRen;
using PrideRen.ChatBot;
using PrideRen.GuidedNavigation;
using System;
using System.Collections.Generic;
using System.Web;

namespace SolnoLor
{
  public partial class ApplicationContentProvider : SolnoLor.Common.ContentProvider
  {
    #region private event
    /// <summary>
    /// Runs the event through App.GuidedNavClient and acts on the returned command. A command not
    /// matched by any case gets no further handling here. Unlike ChatBotCommand, this returns
    /// nothing, so the caller never sees the rewritten event.
    /// </summary>
    private void GuidedNavCommand(PrideRen.PresentationEvent ev)
    {
      GuidedNavigationClient gnc = App.GuidedNavClient;
      ChatBotResponseForWeb response = gnc.ExecuteCommand(ev);
      switch (response.Command)
      {
        case ChatItemBase.Commands.Edit:
          {
            // A new GuidedNavigationControl is built only to push the refreshed feed from the
            // client to the page.
            global::TelbeVo.GuidedNavigationControl navControl = new global::TelbeVo.GuidedNavigationControl(this);
            navControl.UpdateFeed(this, gnc);
            ev = null;
            break;
          }
        case ChatItemBase.Commands.NavigateArtefact:
          {
            // MakeNavigateReferenceEvent points the event at response.Reference before it goes
            // through normal navigation handling.
            MakeNavigateReferenceEvent(this, ev, response.Reference);

            HandleNavigationEvent(ev);
            break;
          }
        case ChatItemBase.Commands.NavigateGraphicView:
          {
            // Turns the event into an app-link navigation to a GuidedList view named by the
            // response. The Arg string is built from the same ActionInfo, so View and Reference
            // must be set before CreateViewNavigationLink runs.
            AlfaButton button = new AlfaButton(ButtonOperation.Navigate);

            ev.Type = PresentationEventType.GP_AppLinkNavigate;
            ev.ActionInfo = new AlfaActionInfo(button);
            ev.ActionInfo.View = AlfaObjectDef.CreateViewLink(AlfaViewType.GuidedList, response.ViewName);
            ev.ActionInfo.Reference = response.Reference;
            ev.Arg = ControlRenderingHelper.CreateViewNavigationLink(this, "", ev.ActionInfo, 0, null);
            NavigateGPAppLink(ev);
            break;
          }
        case ChatItemBase.Commands.NavigateReport:
          {
            // Sets the event up to open the report in the "_chat_bot_popup" target with
            // App.ChatBot as owner, even though this request came through guided navigation.
            CustomReportExecutor.SetupNavigateReportEvent(ev, App.ChatBot, "_chat_bot_popup", response.Reference, response.BaseReference);

            HandleNavigationEvent(ev);
            break;
          }
        case ChatItemBase.Commands.NavigateBusinessFunction:
          {
            // Like NavigateGraphicView, but the event type stays GuidedNavCommand and no Reference
            // is attached, so only the view name goes into the link.
            AlfaButton button = new AlfaButton(ButtonOperation.Navigate);

            ev.Type = PresentationEventType.GuidedNavCommand;
            ev.ActionInfo = new AlfaActionInfo(button);
            ev.ActionInfo.View = AlfaObjectDef.CreateViewLink(AlfaViewType.GuidedList, response.ViewName);
            ev.Arg = ControlRenderingHelper.CreateViewNavigationLink(this, "", ev.ActionInfo, 0, null);
            NavigateGPAppLink(ev);
            break;
          }
      }
    }

    /// <summary>
    /// Reads left, top and width from the event attributes, strips "px" and works out the anchor
    /// point for secondary views. For example, left "100px" and width "250px" in a left-to-right
    /// culture give iLeft 350, the right edge. In a right-to-left culture the left edge, 100, is
    /// kept. Any exception is only logged at debug level.
    /// </summary>
    private void WindowPosForWizardSecondaryViews(PrideRen.PresentationEvent ev)
    {
      try
      {
        string strRefresh = ev.XmlAttributes["refresh"];
        string sLeft = ev.XmlAttributes["left"];
        if (!string.IsNullOrEmpty(sLeft))
          sLeft = sLeft.Replace("px", "");

        string sTop = ev.XmlAttributes["top"];
        if (!string.IsNullOrEmpty(sTop))
          sTop = sTop.Replace("px", "");

        string sWidth = ev.XmlAttributes["width"];
        if (!string.IsNullOrEmpty(sWidth))
          sWidth = sWidth.Replace("px", "");

        double left = 0;
        double top = 0;
        double width = 0;

        // A value that is missing or fails to parse leaves 0, so an absent attribute places that
        // coordinate at 0 instead of failing.
        double.TryParse(sLeft, out left);
        double.TryParse(sTop, out top);
        double.TryParse(sWidth, out width);

        // Convert.ToInt32 on a double rounds to the nearest integer and sends halves to the even
        // neighbour, so 12.5 becomes 12 and 13.5 becomes 14.
        int iLeft = Convert.ToInt32(left);
        int iTop = Convert.ToInt32(top);
        int iWidth = Convert.ToInt32(width);

        if (!this.App.ModelSource.CurrentCulture.TextInfo.IsRightToLeft)
        {
          iLeft = iLeft + iWidth;
        }

        // Only the exact text "false" takes the reposition-only path. A missing attribute or any
        // other value, including "False", reruns every secondary view and tool check.
        if (strRefresh == "false")
          RefreshWizardPosForSecondaryViews(iTop, iLeft);
        else
        {
          CheckForSecondaryViews(iTop, iLeft);
          CheckFeedbackForSameObject(true);
          CheckHelpBot(true);
          CheckGuidedNavRecordTool();
          CheckGuidedNavPlayTool();
        }
      }

      catch (Exception e)
      {
        LogHelper.WriteDebug(LogSubjects.Exception, e.Message);
      }
    }

    #region SSO Skype
    /// <summary>
    /// Takes a semicolon-separated list of user GUIDs and queues presence updates for each one that
    /// has a SkypeId. An empty attribute becomes one empty entry, which resolves to no user and is
    /// skipped. In SDK mode, any number of cache misses end in a single InitWithLogin call after
    /// the loop. Without SDK, each miss asks the browser for that GUID. The method always returns
    /// null.
    /// </summary>
    private PrideRen.PresentationEvent SkypeClientGetStatus(PrideRen.PresentationEvent ev)
    {
      string strSelectedUsers = ev.XmlAttributes["selectedUsersGUIDs"];
      if (string.IsNullOrEmpty(strSelectedUsers))
        strSelectedUsers = "";

      string[] selectedUsersList = strSelectedUsers.Split(new char[] { ';' });

      AlfaCore.AlfaSkypeIntegrationInfo info = null;
      bool useSDK = false;
      int refreshPresence = 60;

      // The initial values of info, useSDK and refreshPresence are always replaced, because out
      // parameters must be assigned by the call.
      var hasSkypeConfig = AlfaCore.AlfaSkypeRestClient.SkypeAdminDefined(this.App.ModelSource, out info, out useSDK, out refreshPresence);
      // Work continues when an admin configuration exists or SDK mode is on. With neither, nothing
      // is queued.
      if (!hasSkypeConfig && !useSDK)
        return null;

      // A configuration that is present but returns no integration info also ends the request.
      if (hasSkypeConfig && info == null)
        return null;

      bool useGetUserStatus = false;

      var otherUsersConvidered = new List<string>();
      for (int i = 0; i < selectedUsersList.Length; i++)
      {
        string contactGUID = selectedUsersList[i];
        string selectedUser = "";
        try
        {
          // A GUID that fails to parse, or whose read throws, is logged and treated the same as a
          // user without a SkypeId.
          AlfaReference aRef = new AlfaReference(contactGUID);
          AlfaUser contactUser = this.App.ModelSource.UserManager.ReadUser(aRef);
          if (contactUser != null)
          {
            selectedUser = contactUser.SkypeId;
          }
        }
        catch(Exception ex)
        {
          LogHelper.WriteDebug(LogSubjects.Exception, ex.Message);
          selectedUser = "";
        }

        // The GUID is URL-encoded before it appears in logs or script. This happens even for
        // entries that are then skipped.
        contactGUID = AlfaUrlManager.XSSEncodeForURLParam(contactGUID);
        if(string.IsNullOrEmpty(selectedUser))
        {
          continue;
        }

        // Duplicates are detected by SkypeId, not by GUID. If two GUIDs map to the same id, only
        // the first one gets an update from this call.
        if (!otherUsersConvidered.Contains(selectedUser))
          otherUsersConvidered.Add(selectedUser);
        else
          continue;

        //current status - need refresh
        string userStatus = AlfaCore.AlfaRunTimeEnv.SkypeUserCache.GetUserStatus(selectedUser, refreshPresence);
       
        // A cache hit within refreshPresence seconds is sent to the browser directly. The status
        // text is JavaScript-string-encoded because it is placed inside a quoted argument.
        if (!string.IsNullOrEmpty(userStatus))
        {
          LogHelper.WriteDebug(LogSubjects.Exception, String.Format("Call to UpdateImageStatus. Skype image status will be updated {0} = {1}", contactGUID, userStatus));
          AddContentObject("", null, "window._skypeClient.UpdateImageStatus(\"" + HttpUtility.JavaScriptStringEncode(userStatus) + "\", \"" + contactGUID + "\");");
        }
        else
        {
          // Without SDK, the three-argument overload only queues _skypeClient.GetUserStatus for
          // this GUID and makes no server request itself.
          if (!useSDK)
            GetUserStatusFromServer(selectedUser, contactGUID, useSDK);
          else
            useGetUserStatus = true;
        }
      }

      // The flag collects every SDK-mode miss, so one InitWithLogin with empty arguments serves
      // all of them.
      if(useGetUserStatus)
      {
        GetUserStatusFromServer("", "", useSDK);
      }

      return null;
    }
    #endregion

    #region Teams Presence
    /// <summary>
    /// Teams version of the bulk status request. It is gated on TeamsPresenceEnabled and resolves
    /// each GUID to teamsInfo.TeamsUserId. It skips empty and duplicate Teams ids, and sends cache
    /// hits straight to _teamsClient. A miss queues _teamsClient.GetUserStatus for that GUID, since
    /// there is no SDK branch. The method always returns null.
    /// </summary>
    private PrideRen.PresentationEvent TeamsClientGetStatus(PrideRen.PresentationEvent ev)
    {
      string strSelectedUsers = ev.XmlAttributes["selectedUsersGUIDs"];
      if (string.IsNullOrEmpty(strSelectedUsers))
        strSelectedUsers = "";

      string[] selectedUsersList = strSelectedUsers.Split(new char[] { ';' });

      var aMSTeamsSharedConfiguration = AlfaCore.AlfaMSTeamsConfigurationManager.GetMSTeamsConfig(this.App.ModelSource);
      if (!aMSTeamsSharedConfiguration.TeamsPresenceEnabled)
        return null;

      // Duplicates are detected by Teams id, so a second GUID mapping to the same id gets no
      // update from this call.
      var otherUsersConvidered = new List<string>();
      for (int i = 0; i < selectedUsersList.Length; i++)
      {
        string contactGUID = selectedUsersList[i];
        string selectedUser = "";
        try
        {
          AlfaReference aRef = new AlfaReference(contactGUID);
          AlfaUser contactUser = this.App.ModelSource.UserManager.ReadUser(aRef);
          if (contactUser != null)
          {
            selectedUser = contactUser.teamsInfo.TeamsUserId;
          }
        }
        catch (Exception ex)
        {
          LogHelper.WriteDebug(LogSubjects.Exception, ex.Message);
          selectedUser = "";
        }
        contactGUID = AlfaUrlManager.XSSEncodeForURLParam(contactGUID);
        if (string.IsNullOrEmpty(selectedUser))
        {
          continue;
        }
        if (!otherUsersConvidered.Contains(selectedUser))
          otherUsersConvidered.Add(selectedUser);
        else
          continue;

        //current status - need refresh
        string userStatus = AlfaCore.AlfaRunTimeEnv.TeamsUserCache.GetUserStatus(selectedUser, aMSTeamsSharedConfiguration.ActiveConfig.PresenceRefreshSeconds);

        if (!string.IsNullOrEmpty(userStatus))
        {
          LogHelper.WriteDebug(LogSubjects.Exception, String.Format("Call to UpdateImageStatus. Teams image status will be updated {0} = {1}", contactGUID, userStatus));
          AddContentObject("", null, "window._teamsClient.UpdateImageStatus(\"" + HttpUtility.JavaScriptStringEncode(userStatus) + "\", \"" + contactGUID + "\");");
        }
        else
        {
          if (!string.IsNullOrEmpty(selectedUser))
          {
            LogHelper.WriteDebug(LogSubjects.Exception, String.Format("Call to Teams GetUserStatus for {0} ", contactGUID));
            AddContentObject("", null, "window._teamsClient.GetUserStatus( \"" + contactGUID + "\");");
          }
        }
      }

      return null;
    }
    #endregion


    #region SSO - Skype
    /// <summary>
    /// Refreshes the Skype status of one user. Unlike SkypeClientGetStatus, SDK mode alone is not
    /// enough here: the admin configuration and its info must both exist. A cache hit is sent to
    /// the browser. A miss queries the REST service synchronously through RefreshUserStatus. The
    /// method always returns null.
    /// </summary>
    private PrideRen.PresentationEvent SkypeClientRefreshStatus(PrideRen.PresentationEvent ev)
    {
      string selectedUserGUID = ev.XmlAttributes["selectedUserGUID"];//full GUID
      if (string.IsNullOrEmpty(selectedUserGUID))
        selectedUserGUID = "";

      AlfaCore.AlfaSkypeIntegrationInfo info = null;
      bool useSDK = false;
      int refreshPresence = 60;

      if (!AlfaCore.AlfaSkypeRestClient.SkypeAdminDefined(this.App.ModelSource, out info, out useSDK, out refreshPresence))
        return null; //no config

      if (info == null)
        return null;//no config

      // Here the GUID is URL-encoded before it is parsed into an AlfaReference, so the reference
      // is built from the encoded text.
      selectedUserGUID = AlfaUrlManager.XSSEncodeForURLParam(selectedUserGUID);
      string strSelectedUser = "";
      try
      {
        AlfaReference aRef = new AlfaReference(selectedUserGUID);
        AlfaUser contactUser = this.App.ModelSource.UserManager.ReadUser(aRef);
        if (contactUser != null)
        {
          strSelectedUser = contactUser.SkypeId;
        }
      }
      catch (Exception ex)
      {
        LogHelper.WriteDebug(LogSubjects.Exception, ex.Message);
        strSelectedUser = "";
      }

      // A user who cannot be resolved or has no SkypeId produces no output at all.
      if (!string.IsNullOrEmpty(strSelectedUser))
      {


        LogHelper.WriteDebug(LogSubjects.Exception, String.Format("Get Skype Presence for {0}", strSelectedUser));

        string userStatus = AlfaCore.AlfaRunTimeEnv.SkypeUserCache.GetUserStatus(strSelectedUser, refreshPresence);
        if (!string.IsNullOrEmpty(userStatus))
        {
          LogHelper.WriteDebug(LogSubjects.Exception, String.Format("Call to UpdateImageStatus. Skype image status will be updated {0} = {1}", selectedUserGUID, userStatus));
          AddContentObject("", null, "window._skypeClient.UpdateImageStatus(\"" + HttpUtility.JavaScriptStringEncode(userStatus) + "\", \"" + selectedUserGUID + "\");");
        }
        else
        {
          RefreshUserStatus(strSelectedUser, selectedUserGUID, info);
        }
      }

      return null;
    }
    #endregion

    #region SSO - Teams

    /// <summary>
    /// Teams version of the single-user refresh, gated on TeamsPresenceEnabled. A cache miss builds
    /// a TeamsManager for the current model source and fetches the status through
    /// RefreshTeamsUserStatus.
    /// </summary>
    private PrideRen.PresentationEvent TeamsClientRefreshStatus(PrideRen.PresentationEvent ev)
    {
      string selectedUserGUID = ev.XmlAttributes["selectedUserGUID"];//full GUID
      if (string.IsNullOrEmpty(selectedUserGUID))
        selectedUserGUID = "";

      var aMSTeamsSharedConfiguration = AlfaCore.AlfaMSTeamsConfigurationManager.GetMSTeamsConfig(this.App.ModelSource);
      if (!aMSTeamsSharedConfiguration.TeamsPresenceEnabled)
        return null;

      selectedUserGUID = AlfaUrlManager.XSSEncodeForURLParam(selectedUserGUID);
      string strSelectedUser = "";
      try
      {
        AlfaReference aRef = new AlfaReference(selectedUserGUID);
        AlfaUser contactUser = this.App.ModelSource.UserManager.ReadUser(aRef);
        if (contactUser != null)
        {
          strSelectedUser = contactUser.teamsInfo.TeamsUserId;
        }
      }
      catch(Exception ex)
      {
        LogHelper.WriteDebug(LogSubjects.Exception, ex.Message);
        strSelectedUser = "";
      }

      if (!string.IsNullOrEmpty(strSelectedUser))
      {
        LogHelper.WriteDebug(LogSubjects.Exception, String.Format("Get Teams Presence for {0}", strSelectedUser));

        string userStatus = AlfaCore.AlfaRunTimeEnv.TeamsUserCache.GetUserStatus(strSelectedUser, aMSTeamsSharedConfiguration.ActiveConfig.PresenceRefreshSeconds);
        if (!string.IsNullOrEmpty(userStatus))
        {
          LogHelper.WriteDebug(LogSubjects.Exception, String.Format("Call to UpdateImageStatus. Teams image status will be updated {0} = {1}", selectedUserGUID, userStatus));
          AddContentObject("", null, "window._teamsClient.UpdateImageStatus(\"" + HttpUtility.JavaScriptStringEncode(userStatus) + "\", \"" + selectedUserGUID + "\");");
        }
        else
        {
          var tm = new AlfaCore.TeamsManager(this.App.ModelSource);
          RefreshTeamsUserStatus(strSelectedUser, selectedUserGUID, tm);
        }
      }

      return null;
    }

    #endregion

    /// <param name="selectedUser">can be empty when we can use SDK</param>
    private void GetUserStatusFromServer(string selectedUser, string contactGUID, bool useSDK)
    {
      // In SDK mode the browser client is started with the current user's SkypeId and SkypeDomain
      // so it can fetch statuses itself, and selectedUser and contactGUID are not used. Without
      // SDK, only a GetUserStatus call for contactGUID is queued, and only when selectedUser is
      // non-empty.
      if (useSDK)
      {
        //ask client browser to get info
        string userId = this.App.ModelSource.User.SkypeId;
        string pwd = "";
        string domain = this.App.ModelSource.User.SkypeDomain;
        LogHelper.WriteDebug(LogSubjects.Exception, String.Format("Call to SkypeClient SDK - InitWithLogin - to Get Status for user {0} domain {1} ", userId, domain));

        AddContentObject("", null, "window._skypeClient.InitWithLogin(\"" + userId + "\",\"" + pwd + "\",\"" + domain + "\");");
      }
      else
      {
        if (!string.IsNullOrEmpty(selectedUser))
        {
          LogHelper.WriteDebug(LogSubjects.Exception, String.Format("Call to GetUserStatus for {0} (sdk not used) ", contactGUID));

          AddContentObject("", null, "window._skypeClient.GetUserStatus( \"" + contactGUID + "\");");
        }
      }
    }

    /// <summary>
    /// Asks the REST service for the status of selectedUser, using the integration account from
    /// info and the current user's SkypeId. The result is written to the shared cache before the
    /// browser update is queued, so later requests within the refresh window are served from the
    /// cache.
    /// </summary>
    private void RefreshUserStatus(string selectedUser, string contactGUID, AlfaCore.AlfaSkypeIntegrationInfo info)
    {
      LogHelper.WriteDebug(LogSubjects.Exception, String.Format("Skype Presence - RefreshUserStatus (SDK not used)", selectedUser));

      AlfaCore.AlfaSkypeRestClient restClient = new AlfaCore.AlfaSkypeRestClient(info.SkypeDomain, info.Proxy, info.AutoDiscoveryEndpointPrefix);
      string strUserStatus = restClient.GetUserStatus(info.SkypeUserId, info.SkypeUserPwd, this.App.ModelSource.User.SkypeId, selectedUser);

      AlfaCore.AlfaRunTimeEnv.SkypeUserCache.Update(selectedUser, strUserStatus);

      LogHelper.WriteDebug(LogSubjects.Exception, String.Format("Call to UpdateImageStatus. Skype image status will be updated {0} = {1}", contactGUID, strUserStatus));

      AddContentObject("", null, "window._skypeClient.UpdateImageStatus(\"" + HttpUtility.JavaScriptStringEncode(strUserStatus) + "\", \"" + contactGUID + "\");");
    }

    /// <summary>
    /// Fetches Teams presence for selectedUser through TeamsManager and caches it under that id. If
    /// contactGUID does not parse, the lookup still runs with AlfaReference.Empty as the contact
    /// reference.
    /// </summary>
    private void RefreshTeamsUserStatus(string selectedUser, string contactGUID, AlfaCore.TeamsManager tm)
    {
      LogHelper.WriteDebug(LogSubjects.Exception, String.Format("Teams Presence - RefreshUserStatus", selectedUser));
    
      AlfaReference contactRef = AlfaReference.Empty;
      try
      {
        contactRef = new AlfaReference(contactGUID);
      }
      catch(Exception ex)
      {
        LogHelper.WriteDebug(LogSubjects.Exception, ex.Message);
        contactRef = AlfaReference.Empty;
      }
      string strUserStatus = tm.GetUserPresenceFromSignInName(selectedUser, contactRef);
      AlfaCore.AlfaRunTimeEnv.TeamsUserCache.Update(selectedUser, strUserStatus);

      LogHelper.WriteDebug(LogSubjects.Exception, String.Format("Call to UpdateImageStatus. Teams image status will be updated {0} = {1}", contactGUID, strUserStatus));

      AddContentObject("", null, "window._teamsClient.UpdateImageStatus(\"" + HttpUtility.JavaScriptStringEncode(strUserStatus) + "\", \"" + contactGUID + "\");");
    }

    /// <param name="selectedUser">can be empty when we can use SDK</param>
    private void GetUserStatusFromServer(string selectedUser, string contactGUID, AlfaCore.AlfaSkypeIntegrationInfo info, bool useSDK)
    {
      // Same SDK branch as the three-argument overload. Without SDK it queries the REST service
      // directly, updates the cache and queues UpdateImageStatus. That branch dereferences info,
      // so it must be non-null.
      if (useSDK)
      {
        //ask client browser to get info
        string userId = this.App.ModelSource.User.SkypeId;
        string pwd = "";
        string domain = this.App.ModelSource.User.SkypeDomain;
        LogHelper.WriteDebug(LogSubjects.Exception, String.Format("Call to SkypeClient SDK - InitWithLogin - to Get Status for user {0} domain {1} ", userId, domain));

        AddContentObject("", null, "window._skypeClient.InitWithLogin(\"" + userId + "\",\"" + pwd + "\",\"" + domain + "\");");
      }
      else
      {
        string strUserStatus = "";
        AlfaCore.AlfaSkypeRestClient restClient = new AlfaCore.AlfaSkypeRestClient(info.SkypeDomain, info.Proxy, info.AutoDiscoveryEndpointPrefix);
        strUserStatus = restClient.GetUserStatus(info.SkypeUserId, info.SkypeUserPwd, this.App.ModelSource.User.SkypeId, selectedUser);
        AlfaCore.AlfaRunTimeEnv.SkypeUserCache.Update(selectedUser, strUserStatus);

        LogHelper.WriteDebug(LogSubjects.Exception, String.Format("Call to UpdateImageStatus. Skype image status will be updated {0} = {1}", contactGUID, strUserStatus));

        AddContentObject("", null, "window._skypeClient.UpdateImageStatus(\"" + HttpUtility.JavaScriptStringEncode(strUserStatus) + "\", \"" + contactGUID + "\");");
      }
    }

    /// <summary>
    /// Stores a status reported by the page into the shared Skype cache under the given id. Any
    /// exception, including a missing attribute, is silently ignored.
    /// </summary>
    private void SkypeClientAddUserStatus(PrideRen.PresentationEvent ev)
    {
      try
      {
        string selectedUser = ev.XmlAttributes["selectedUser"];
        string status = ev.XmlAttributes["status"];
        AlfaCore.AlfaRunTimeEnv.SkypeUserCache.Update(selectedUser, status);
      }
      catch (System.Exception)
      {
      }
    }

    #endregion

    /// <summary>
    /// Saves the expand or collapse state of the sending presentation object for the current user.
    /// bool.Parse throws on anything other than "true" or "false" in any letter case, so invalid
    /// input stops the method before anything is written.
    /// </summary>
    private void FlowPanelPresObjToggleExpand(PrideRen.PresentationEvent ev)
    {
      // guardar el estado collapsado/expandido de la presentation object
      bool expanded = bool.Parse(((string)ev.Arg).ToLowerInvariant());
      AlfaControl controlPO = (ev.Sender as AlfaControl);
      string poName = FlowPanelControl.GetObjectNameForConfiguration(controlPO);
      // The lowercased Arg text is stored rather than the parsed bool. After a successful parse
      // this is always "true" or "false".
      App.ModelSource.POConfigurationManager.WriteToDB(
        App.ModelSource.User.Name,
        poName,
        "PRESWRAPPEREXPANDCOLLAPSESTATECONF",
        (ev.Arg as string).ToLowerInvariant(),
        false
        );
    }

    #region Chat Bot

    /// <summary>
    /// Runs the event through App.ChatBot and rewrites it according to the returned command. It
    /// returns the rewritten event, or null for Edit. Auxiliary instructions in the response are
    /// applied after the switch for every command, including Edit. Workflow start rules that fail
    /// throw an exception instead of returning.
    /// </summary>
    private PrideRen.PresentationEvent ChatBotCommand(PrideRen.PresentationEvent ev)
    {
      ChatBotClient cbc = App.ChatBot;
      ChatBotResponseForWeb response = cbc.ExecuteCommand(ev);
      AlfaModelSource ms = App.ModelSource;

      switch (response.Command)
      {
        case ChatItemBase.Commands.Edit:
          {
            ChatBotControl.UpdateFeed(this, cbc);
            ev = null;
            break;
          }
        case ChatItemBase.Commands.NavigateArtefact:
          {
            MakeNavigateReferenceEvent(this, ev, response.Reference);

            HandleNavigationEvent(ev);

            // Remembers the requested tab in App.Globals under "_chat_bot_objviewtab", but only
            // after navigation has been started.
            if (!string.IsNullOrEmpty(response.ViewName))
            {
              App.Globals["_chat_bot_objviewtab"] = response.ViewName;
            }
            break;
          }
        case ChatItemBase.Commands.NavigateGraphicView:
          {
            AlfaButton button = new AlfaButton(ButtonOperation.Navigate);

            ev.Type = PresentationEventType.GP_AppLinkNavigate;
            ev.ActionInfo = new AlfaActionInfo(button);
            ev.ActionInfo.View = AlfaObjectDef.CreateViewLink(AlfaViewType.GraphicView, response.ViewName);
            ev.ActionInfo.Reference = response.Reference;
            ev.Arg = ControlRenderingHelper.CreateViewNavigationLink(this, "", ev.ActionInfo, 0, null);
            NavigateGPAppLink(ev);
            break;
          }
        // Handled the same way as in GuidedNavCommand.
        case ChatItemBase.Commands.NavigateReport:
          {
            CustomReportExecutor.SetupNavigateReportEvent(ev, App.ChatBot, "_chat_bot_popup", response.Reference, response.BaseReference);

            HandleNavigationEvent(ev);
            break;
          }
        // Builds a create action from the response's class and stereotype. The new object opens
        // for editing inside a transaction, and the chat bot popup layer is removed before the
        // event enters the pipeline. Preprocess, HandleEvent and HandlePresentationManagerResponse
        // run in that order in every action case.
        case ChatItemBase.Commands.Create:
          {
            string cName = AlfaActionInfo.CreateClassNameString(response.ClassName, response.StereotypeName);
            ev.Type = PresentationEventType.Action;
            ev.SubType = ButtonOperation.Create;
            ev.Sender = App.ChatBot;

            AlfaButton defaultButton = new AlfaButton(ButtonOperation.Create);
            defaultButton.Name = "_chat_bot_popup";
            defaultButton.Transaction = true;
            defaultButton.EditAfterCreate = true;
            defaultButton.ClassName = cName;

            ev.ActionInfo = new AlfaActionInfo(defaultButton);
            ev.ActionInfo.ClassName = cName;
            PopupContent.RemoveLayer(this, ChatBotControl.JsVarName);
            PreprocessManagerEvent(ev);
            PresentationManager.HandleEvent(ev);
            HandlePresentationManagerResponse(ev);
            break;
          }
        // Opens the wizard for the referenced instance, taking the button class name from the
        // instance. response.Reference must resolve to an instance, or reading
        // ClassAndStereotypeName fails.
        case ChatItemBase.Commands.ExecuteInstance:
          {
            ev.Type = PresentationEventType.Action;
            ev.SubType = ButtonOperation.WizardShow;
            ev.Sender = App.ChatBot;

            AlfaButton actionButton = new AlfaButton(ButtonOperation.WizardShow);
            actionButton.Name = "_chat_bot_popup";
            actionButton.Transaction = true;
            AlfaClass cl = ms.FindClassById(response.Reference.ClassId);
            AlfaInstance inst = ms.GetInstance(response.Reference);
            actionButton.ClassName = inst.ClassAndStereotypeName;
            ev.ActionInfo = new AlfaActionInfo(actionButton);
            ev.ActionInfo.Reference = response.Reference;
            ev.ActionInfo.ClassName = actionButton.ClassName;
            PopupContent.RemoveLayer(this, ChatBotControl.JsVarName);
            // The requested wizard step is stored in App.Globals under "_chat_bot_wizardstep"
            // before the event is handled.
            if (!string.IsNullOrEmpty(response.ViewName))
            {
              App.Globals["_chat_bot_wizardstep"] = response.ViewName;
            }
            PreprocessManagerEvent(ev);
            PresentationManager.HandleEvent(ev);
            HandlePresentationManagerResponse(ev);
            break;
          }
        // Starts the workflow whose template name is in response.ViewName. The response must be a
        // dictionary with a bool "WorkflowObject" entry, which says whether the workflow starts
        // for a new object. Otherwise the cast throws.
        case ChatItemBase.Commands.StartWorkflow:
          {
            ev.Type = PresentationEventType.Action;
            ev.SubType = ButtonOperation.Workflow_Create;
            ev.Sender = App.ChatBot;
            bool wforiginisNew = (bool)((Dictionary<string, object>)response)["WorkflowObject"];
            string baseClassName = "";
            string originClassname = "";

            // With an empty BaseReference both names stay empty, so every later class match
            // against them fails.
            if (!response.BaseReference.IsEmpty)
            {
              baseClassName = ms.GetClassAndStereotypeName(response.BaseReference);
              originClassname = ms.GetClassName(response.BaseReference);
            }
            bool hasEditRights = false;
            // If there is no RightsManager, hasEditRights stays false. The next check then throws
            // for any template whose ObjectPermission is not View.
            if (PresentationManager.ModelSource.RightsManager != null)
              hasEditRights = ms.RightsManager.HasEditRights(response.BaseReference);

            AlfaWorkflowTemplate aWTwf = PresentationManager.ModelSource.WorkflowManager.GetWorkflowTemplate(response.ViewName);
            if (!hasEditRights && aWTwf.ObjectPermission != AlfaCore.AlfaWorkflowTemplate.Permissions.View)
              throw new AlfaWorkflowException(AlfaError.WorkflowNoEditPermission);


            //check start rules
            if (wforiginisNew)
            {
              // For a new object, the template must allow it. When SourceBaseClass is set, a base
              // object is required and must match it by full class-and-stereotype name or by plain
              // class name. Otherwise the button class becomes StartBaseClass.
              if (!aWTwf.CanStartForNewObject)
                throw new AlfaSystemException(Tr.Translate("Workflow cannot be started for new object"));

              if (!string.IsNullOrWhiteSpace(aWTwf.SourceBaseClass))
              {
                if (response.BaseReference.IsEmpty)
                  throw new AlfaSystemException(Tr.Translate("Workflow cannot be started because source object required"));

                if (!aWTwf.SourceBaseClass.Equals(baseClassName) && !aWTwf.SourceBaseClass.Equals(originClassname))
                  throw new AlfaSystemException(Tr.Translate("Workflow cannot be started because source object is wrong"));

              }
              else
              {
                baseClassName = aWTwf.StartBaseClass;
                string cNameWithoutTags = "";
                originClassname = AlfaClass.ParseClassName(baseClassName, ref cNameWithoutTags);
              }
            }
            else
            {
              // For an existing object, a base reference is required and must match StartBaseClass
              // by either name form.
              if (!aWTwf.CanStartForExistingObject)
                throw new AlfaSystemException(Tr.Translate("Workflow cannot be started for existing object"));

              if (response.BaseReference.IsEmpty)
                throw new AlfaSystemException(Tr.Translate("Workflow cannot be started because base object required"));

              if (!aWTwf.StartBaseClass.Equals(baseClassName) && !aWTwf.StartBaseClass.Equals(originClassname))
                throw new AlfaSystemException(Tr.Translate("Workflow cannot be started because base object is wrong"));

            }

            // Parameters carries the template name, with ":New" added for a new object; for
            // example, template "Approval" gives "Approval:New". Id is the template reference as
            // an SQL string, and BaseReference becomes the action's reference.
            AlfaButton wfButton = new AlfaButton(ButtonOperation.Workflow_Create);
            wfButton.Tag = new AlfaWorkflowInfo(aWTwf, false);
            wfButton.ApplyTo = "SingleSelection";
            wfButton.Name = aWTwf.Name;
            wfButton.Caption = Tr.TranslateMM(wforiginisNew ? aWTwf.CaptionForNewObject : aWTwf.CaptionForExistingObject);
            wfButton.Id = aWTwf.Reference.ToSqlString();
            wfButton.DisableInShowMode = false;
            wfButton.ClassName = baseClassName;
            wfButton.Parameters = wforiginisNew ? aWTwf.Name + ":New" : aWTwf.Name;
            ev.ActionInfo = new AlfaActionInfo(wfButton);
            ev.ActionInfo.Reference = response.BaseReference;
            ev.ActionInfo.ClassName = wfButton.ClassName;
            PreprocessManagerEvent(ev);
            PresentationManager.HandleEvent(ev);
            HandlePresentationManagerResponse(ev);
            break;
          }
      }

      //if there was an auxiliary instruction to be played
      if (response.AuxInstructions?.Count > 0)
      {
        // Reached only when AuxInstructions is non-null and non-empty, because a null Count makes
        // the comparison false. Only FAQBot instructions are acted on; other types are passed
        // over.
        for (int i = 0; i < response.AuxInstructions.Count; i++)
        {
          AuxiliaryInstruction auxInstruction = response.AuxInstructions[i];
          switch (auxInstruction.Type)
          {
            case AuxiliaryInstruction.InstructionType.FAQBot:
              var fHelpBotInst = auxInstruction as FAQBotInstruction;
              SetHelpBotValues(fHelpBotInst.ViewName, fHelpBotInst.PresentationObjectName, fHelpBotInst.ButtonNames, fHelpBotInst.BaseReference, fHelpBotInst.ViewReference, fHelpBotInst.ViewType);
              break;
          }
        }
      }

      return ev;
    }

    /// <summary>
    /// Passes the values to App.HelpBot when it exists. With no help bot this does nothing.
    /// </summary>
    private void SetHelpBotValues(string viewName, string presentationObjectName, List<string> buttonNames, AlfaReference aBaseRef, AlfaReference aViewRef, string viewType = "")
    {
      if (App.HelpBot != null)
        App.HelpBot.SetHelpBotValues(viewName, presentationObjectName, buttonNames, aBaseRef, aViewRef, viewType);
    }
    /// <summary>
    /// Esta funcion no resulta relevante para web (de hecho el feedback nunca se implementara en web ya que se puede visualizar simplemente por el navegador)
    /// </summary>
    private PrideRen.PresentationEvent HelpBotFilter(PrideRen.PresentationEvent ev)
    {
      // Every event is dropped, because the filter always returns null.
      ev = null;
      return ev;
    }

    /// <summary>
    /// Scans all presentation objects and returns the last qualifying view in array order, or null
    /// if none qualifies. Only non-secondary AlfaViews are considered, and only if they are Wizard
    /// views or have an AlfaWizard parent. A view under a wizard always qualifies.
    /// </summary>
    private AlfaView FeedbackBotCurrentView()
    {
      AlfaView currentView = null;

      PresentationObjectArray poArray = PresentationManager.GetAllPresentationObjects();
      for (int i = 0; i < poArray.Count; i++)
      {
        AlfaView tpView = null;
        if (((IPresentationObject)poArray[i]) is AlfaView)
        {
          string tabName = "";

          tpView = ((AlfaView)(IPresentationObject)poArray[i]);
          if (tpView.IsSecondaryView) continue;

          bool inWizardWithoutExplicitView = false;
          if (tpView.Parent != null)
          {
            if (tpView.Parent is AlfaWizard)
            {
              inWizardWithoutExplicitView = true;
            }
          }

          if ((tpView.ViewType != AlfaViewType.Wizard) && (!inWizardWithoutExplicitView))
          {
            continue;
          }


          if (tpView.ViewType == AlfaViewType.Wizard)
          {
            tabName = tpView.Name;
            // A Wizard view qualifies only when its name does not already contain "Wizard:" (the
            // view type followed by a colon). A view named "Wizard:Setup" is passed over, while
            // "Setup" is chosen.
            if (!tpView.Name.Contains($"{tpView.ViewType.ToString()}:"))
            {
              tabName = $"{tpView.ViewType.ToString()}:{tpView.Name}";
              currentView = tpView;
            }
          }
          else if (inWizardWithoutExplicitView)
          {
            // The parent wizard name is prefixed with "Wizard:" unless it already contains it, and
            // the view itself becomes the current candidate.
            AlfaWizard parentWizard = (AlfaWizard)(IPresentationObject)tpView.Parent;
            string wizardName = parentWizard.Name;
            if (!parentWizard.Name.Contains("Wizard:")) wizardName = "Wizard:" + wizardName;

            tabName = wizardName + " -> " + tabName;
            currentView = ((AlfaView)(IPresentationObject)poArray[i]);
          }

        }

      }

      return currentView;
    }
    #endregion
  }
}
