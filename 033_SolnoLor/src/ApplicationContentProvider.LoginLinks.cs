/*
 * Handles client requests by queuing ContentObject entries (markup, JSON or script) through
 * AddContentObject or the contentObjects list. The requests covered are re-rendering and
 * refocusing a sender, guide page topic markup, suggestion lists, role edit search values, login
 * and password change, guide page and solution links, and opening documents. The methods share
 * App, subSession, session and the queued content. Several of them rewrite the event so the caller
 * can process it further, or hand it to HandleNavigationEvent or PresentationManager.HandleEvent.
 * RescanSender always calls FocusSender last, so the focus script is queued after the re-rendered
 * markup.
 */
using System;
using System.Web;
using QuanoLix.Utilities;
using QuanoLix;
using PrideRen;
using TelbeVo;
using AlfaCore;
using Microsoft.Extensions.DependencyInjection;
using ZendeLin;
using System.Web.Security;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using PrideRen.Html;
using System.Web.UI;


namespace SolnoLor
{
  public partial class ApplicationContentProvider : SolnoLor.Common.ContentProvider
  {
    // this function should be called after critical Focus changes 
    // to allow setting back the focus on the Web client
    // the list of objects is copied from WPF
    public void FocusSender(PresentationEvent ev)
    {
      // A null sender queues nothing.
      if (ev.Sender == null)
        return;
      // The more specific sender types are tested before AlfaPresentationObject, so a sender that
      // matches one of them never reaches the generic branch; the presentation app branch queues
      // nothing.
      if (ev.Sender is PrideRen.AlfaPresentationApp)
      {
      }

      else if (ev.Sender is AlfaView)
      {
        AlfaView view = ev.Sender as AlfaView;
        string sJsVarName = GetObjectJsVarName(view);

        // The content object has an empty ID and no control, so it carries only script; for
        // example, a JS variable name "v1" gives "ViewUtil.SetFocusByJsObject('v1');".
        string scriptSetFocus = String.Format("ViewUtil.SetFocusByJsObject('{0}');", sJsVarName);
        ContentObject content = AddContentObject("", null, scriptSetFocus);
      }
      else if (ev.Sender is PrideRen.AlfaProfileToolBar)
      {
        AlfaProfileToolBar toolBar = ev.Sender as AlfaProfileToolBar;

        // Focus goes to the view's first "ObjectProfile" object by its Id, not its JS variable
        // name; if there is no such object, no script is queued.
        AlfaPresentationObject profileObject = toolBar.View.GetFirstPresentationObject("ObjectProfile");
        if (profileObject != null)
        {
          string sId = profileObject.Id;
          string scriptSetFocus = String.Format("ViewUtil.SetFocusByJsObject('{0}');", sId);
          ContentObject content = AddContentObject("", null, scriptSetFocus);
        }
      }
      else if (ev.Sender is AlfaPresentationObject) 
      {
        string sJsVarName = GetObjectJsVarName(ev.Sender);
        string scriptSetFocus = String.Format("ViewUtil.SetFocusByJsObject('{0}');", sJsVarName);
        ContentObject content = AddContentObject("", null, scriptSetFocus);
      }
    }

    /// <summary>
    /// Rebuilds the sender's HTML and queues it to replace the client element, then queues the
    /// focus script.
    /// </summary>
    protected void RescanSender(PrideRen.PresentationEvent ev)
    {
      
      if (ev.Sender is PrideRen.AlfaView)
      {
        // view panel   
        ViewPanel viewPanel = new ViewPanel(this, (AlfaView)ev.Sender);
        // The panel takes the view's runtime tab index so the tab order stays the same after
        // rendering.
        viewPanel.TabIndex = ((AlfaView)ev.Sender).RuntimeTabIndex;
        viewPanel.CreateContent(true);
        // Outer source and outer insert mean the whole view element is swapped, not just its
        // children.
        ContentObject content = AddContentObject(viewPanel.ID, viewPanel, "");
        content.HtmlSourceType = HtmlSourceType.OuterHtml;
        content.HtmlInsertType = HtmlInsertType.OuterHtml;

        MoveContentObjectTop(content);
      }
      else if (ev.Sender is PrideRen.AlfaPresentationPropertyGrid)
      {
        AlfaPresentationPropertyGrid grid = ev.Sender as PrideRen.AlfaPresentationPropertyGrid;

        // fix for object relations when the grid si expanded. can only happen via selecting from context menu
        // otherwise app opens with new subview opened and selected, so no expand is needed
        AlfaPresentationObject theObject = (grid.GridOwner != null) ? grid.GridOwner as AlfaPresentationObject : grid;
        POControl htmlControl = POControl.CreatePOControl(this, theObject.Control, true, theObject.Control.RunTimeTabIndex);
        
        ContentObject content = AddContentObject(htmlControl.ID, htmlControl, "");
        content.HtmlSourceType = HtmlSourceType.OuterHtml;

      }
      else if (ev.Sender is PrideRen.AlfaPresentationObject)
      {
        AlfaPresentationObject presentationControl = (AlfaPresentationObject)ev.Sender;
        POControl htmlControl = POControl.CreatePOControl(this, presentationControl.Control, true, presentationControl.Control.RunTimeTabIndex);

        
        // Data set controls also queue their editable-flag script, ahead of the markup; an empty
        // script is skipped.
        if (htmlControl is DataSetControlBase)
        {
          DataSetControlBase dsControl = htmlControl as DataSetControlBase;
          string sEditableUpdadeScript = dsControl.GetUpdateEditableFlagScript();
          if (!string.IsNullOrEmpty(sEditableUpdadeScript))
            AddContentObject("", null, sEditableUpdadeScript);
        }

        ContentObject content = AddContentObject(htmlControl.ID, htmlControl, "");
        content.HtmlSourceType = HtmlSourceType.OuterHtml;

        // Only an action bar whose control definition is marked Submit triggers
        // UpdateViewAfterSubmit, after its own markup is queued.
        if (presentationControl is AlfaPresentationActionBar && presentationControl.Control.ControlDef.Submit)
        {
          // after submit - the view will be scanned from the scratch
          UpdateViewAfterSubmit(presentationControl.Control);          
        }
      }
      
      
        

      // Runs for every sender, including one that matched no branch above, because FocusSender
      // itself ignores a null sender.
      FocusSender(ev);

      
    }

    /// <summary>
    /// Renders the topics page for the navigator item whose ID is in ev.Arg, then renders the
    /// item's guide page view into each topic container.
    /// </summary>
    private void GPGetTopicsPageMarkup(PresentationEvent ev, GPStartPage aPage)
    {

      // The type is set to JavaScript first, so it stays JavaScript even when the item is not
      // found.
      ev.Type = PresentationEventType.JavaScript;

      string sNavItemId = (string)ev.Arg;
      // An unknown item ID queues nothing.
      GPNavigatorItem navTopic = aPage.Navigator.FindItemById(sNavItemId);
      if (navTopic != null)
      {
        GenericControl tree = new GenericControl("div");
        

        GPRenderer renderer = new GPRenderer(aPage, this, false);
         renderer.TabIndex = 900;
        renderer.RenderTopicsPageContent(navTopic, tree);

        // The rendered tree replaces the whole element that has the navigator item's ID.
        ContentObject content = AddContentObject(sNavItemId, tree, "");
        content.HtmlInsertType = HtmlInsertType.OuterHtml;
        content.HtmlSourceType = HtmlSourceType.OuterHtml;

       
        
       

        // The selection callback is queued after the markup and uses the same ID.
        AddContentObject(sNavItemId, null, "window.guidePage.NavItemAfterSelect('" + sNavItemId + "');");
        

        
        // CurrentView is read only after CreateGuidePageView, so the loop walks the view just
        // built for this topic.
        App.CreateGuidePageView(navTopic);
        if (App.CurrentView != null)
        {
          for (int i = 0; i < App.CurrentView.Controls.Count; i++)
          {
            AlfaControl rootControl = App.CurrentView.Controls[i];
            // Only root controls whose definition is tagged with a GPTopic are rendered.
            GPTopic topic = rootControl.ControlDef.TagObject as GPTopic;
            if (topic != null)
            {
              // The tab order starts 100 below the topic's; for example, a topic TabIndex of 500
              // starts at 400, and it is passed by ref so CreateControl can move it on.
              int rootTabOrder = topic.TabIndex - 100;
              GenericControl generic = ViewPanel.CreateControl(this, rootControl, true, ref rootTabOrder);

              if (generic != null)
              {

                // The control is stretched to fill its topic container on all four sides.
                generic.Style["position"] = "absolute";
                generic.Style["left"] = "0px";
                generic.Style["top"] = "0px";
                generic.Style["right"] = "0px";
                generic.Style["bottom"] = "0px";


                string viewId = GPTopic.GetViewContaitnerId(topic);
                AddContentObject(viewId, generic, null);
                
              }

            }
          }
        }
      }

      
  
    }

    /// <summary>
    /// Builds the suggestion JSON for an edit search, lookahead or global search control, then
    /// queues the client callback chosen by the control type.
    /// </summary>
    private void EditSearchGetDDData(PresentationEvent ev)
    {


      // Stays "[]" when the sender gives no list or ev.Arg is null.
      string json = "[]";

      //
      // This is called as a result of a typing something inside itself (if "incremental" property is set for this edit) 
      //

      if (ev.Sender != null)
      {
        // The sender supplies its own suggestor for the typed text.
        AutoSuggestList list = ev.Sender.GetSuggestor(ev);

        if (list != null && ev.Arg != null)
        {
          // A view sender passes its base and context references so the list is built in that
          // scope.
          AlfaView view = ev.Sender as AlfaView;
          if (view != null)
          {
            list.BaseReference = view.BaseReference;
            list.ContextReference = view.ContextReference;
          }
          list.CreateNewContent((string)ev.Arg);
          // Only AlfaRefImage items are kept, each as an image text and reference string pair.
          ValuePairArray values = new ValuePairArray(list.OfType<AlfaRefImage>().Select(ri => new ValuePair(ri.Image, ri.Reference.ToString())));
          json = values.GetJSON();
        }
      }
    // typing into edit search inside the GP
      else if (GlobalSearch.IsGlobalSearchEvent(ev))
      {
        string param = (string)ev.Arg;

        // Only trailing whitespace is removed, and a null argument stays null.
        param = param?.TrimEnd();

        ValuePairArray values = new ValuePairArray();

        // At least three characters are needed; for example, "ab " trims to "ab", which has length
        // 2, so no query runs and the list stays empty.
        if (!string.IsNullOrEmpty(param) && param.Length > 2)
        {
          
          

          // The search report and its argument name both come from the start guide page's search
          // field.
          AlfaReport report = App.ModelSource.ReportManager.GetReport(App.StartGuidePage.SearchField.Report);
          
          GeneralQueryExecutor exec = new GeneralQueryExecutor(App.ModelSource,  AlfaDbRestrictedUserType.Report, report);

          NameValueCollection queryParamCol = new NameValueCollection();
          if (!string.IsNullOrEmpty(param))
          {
            // The typed text is turned into an SQL parameter value before it is stored under the
            // search field's argument name.
            param = CustomReportExecutor.GetStringSQLParamValue(param, true, false);
          }
          else
            param = "'" + param + "'";

          

          queryParamCol[App.StartGuidePage.SearchField.Arguments] = param;
          
          AlfaDataSet set = exec.ExecuteQuery(report.Query, "", AlfaReference.Empty, AlfaReference.Empty, queryParamCol);


          if (!AlfaDataSet.IsNullOrEmpty(set))
          {
            List<int> lookAheadColumns = App.StartGuidePage.SearchField.GetLookAheaadColumns();
            // At most 13 rows are sent; for example, a 40-row result yields rows 0 to 12.
            for (int i = 0; i < Math.Min(set.Count, 13); i++)
            {
              AlfaDataSetRow row = set[i];
              string imageText = "";
              // When lookahead columns are configured, only those columns form the image, joined
              // by spaces; otherwise the whole row's image is used.
              if (lookAheadColumns.Count > 0)
                imageText = row.GetImage(lookAheadColumns, " ", true);
              else
                imageText = row.GetImage(" ");
                AlfaReference imageReference = row.Reference;
                ValuePair vp = new ValuePair(imageText, imageReference.ToString());
                // A picture URL is attached only when the instance exists and the URL is not
                // empty.
                AlfaInstance instance = App.ModelSource.GetInstance(imageReference);
                if (instance != null)
                {
                  string pictureUrl = ViewPanel.GetInstancePicture(App.ModelSource, instance);
                  if (!string.IsNullOrEmpty(pictureUrl))
                    vp.Picture = pictureUrl;
                }
                values.Add(vp);
            }
          }

          
        }
        json = values.GetJSON();
      }

      // The target is the srcid attribute, or the script ID derived from ctrlid when srcid is
      // empty.
      string sDropDownListObjectId = ev.XmlAttributes["srcid"];
      if (sDropDownListObjectId.IsEmptyOrNull())
        sDropDownListObjectId = GenericControl.GetScriptControlId(ev.XmlAttributes["ctrlid"]);

      ContentObject content = new ContentObject(sDropDownListObjectId);
      content.Json = json;

      // The JSON content is added straight to the list, not through AddContentObject.
      contentObjects.Add(content);

      string callbackId = ev.XmlAttributes["clientcall"];
      string clientCtrlType = ev.XmlAttributes["ctrltype"];
      string controlId = ev.XmlAttributes["ctrlid"];

      string callbackJScript = "";
      // An unknown control type leaves the callback script empty, so only the JSON is sent.
      switch (clientCtrlType)
      {
        case "edtsrc":
          callbackJScript = EditSearch.GetCallbackScript(controlId, callbackId);
          break;

        case "edtlkh":
          callbackJScript = EditLookahead.GetCallbackScript(controlId, callbackId);
          break;

        case "glsrc":
          callbackJScript = GlobalSearch.GetCallbackScript(controlId, callbackId);
          break;
      }

      if (!string.IsNullOrEmpty(callbackJScript))
      {
        AddContentObject("", null, callbackJScript);
      }


    }

    /// <summary>
    /// Sets or clears a role edit search value from the reference string in ev.Arg, then queues the
    /// client's value-changed script.
    /// </summary>
    private void Control_RoleEditSearchSetDDData(PresentationEvent ev)
    {
      if (ev.Sender != null)
      {
        if (ev.Sender is PrideRen.AlfaView)
        {
          AlfaView view = (PrideRen.AlfaView)ev.Sender;
          AlfaControl control = view.GetColeEditSearchControl(ev);
          // Only controls of type "RoleEditSearch" are handled.
          if (control.Type == "RoleEditSearch")
          {
            string param = (string)ev.Arg;
            AlfaRefArray refList = new AlfaRefArray();
            if (!string.IsNullOrEmpty(param))
            {
              // An exception from building or setting the reference is swallowed, and the
              // value-changed script is still queued.
              try
              {
                refList.Add(new AlfaReference(param));
                view.SetRoleEditSearchValue(control.Id, refList[0]);
              }
              catch (Exception E)
              {
              }
            }
            else
              view.SetRoleEditSearchValue(control.Id, AlfaReference.Empty);

            // The attribute names a client object; for example, "c1" gives
            // "c1.RunOnValueChangedGeneric();".
            string onValueChanged = ev.XmlAttributes["on-value-changed"];
            if (!string.IsNullOrEmpty(onValueChanged))
            {
              ContentObject content = new ContentObject("");
              content.Script = onValueChanged + ".RunOnValueChangedGeneric();";
              contentObjects.Add(content);
            }            
          }
        }
      }
    }

    protected void DoChangePassword(PresentationEvent ev)
    {
      // The session login data supplies the attribute names needed to decrypt; without it, the
      // method throws a translated error.
      EncryptedLoginData data = GetEncryptedLoginDataFromSession();
      if (data == null)
      {
        throw new Exception(Tr.Translate("Problems have occurred with the change password action. Please try again."));
      }

      string user = EncryptedLoginData.DecryptString(ev.XmlAttributes[data.UserAttr]);
      // A user name that does not decrypt ends the call with no message.
      if (user == null)
      {
        return;
      }

      try
      {
        App.ExternalBookmark = null;
        
        // The first login info is used only for its Alias, and is then replaced by a system-admin
        // login info with profile checks turned off.
        AlfaLoginInfo loginInfo = new AlfaLoginInfo(user, "");
        loginInfo = AlfaLoginInfo.CreateSysAdminLoginInfo(loginInfo.Alias);
        loginInfo.CheckProfiles = false;

        // The `as` cast leaves the visitor flag unchanged when the session entry is not a
        // bookmark.
        AppBookMark bookMark = subSession.Session["external_access"] as AppBookMark;
        if (bookMark != null)
          loginInfo.IsVisitor = bookMark.IsVisitor();

        bool result = subSession.ChangePassordUser(loginInfo, user);

        // The sub-session UID is changed and sent to the client after the password change, and the
        // new UID is returned in ev.Arg.
        SolnoLor.Common.SubSessionManager manager = SolnoLor.Common.SubSessionManager.GetFromSession(session);
        manager.ChangeSubSessionUid(subSession);
        SetClientSubsessionId(subSession);

        ev.Arg = subSession.Uid;

        // A false result leaves the event type and message untouched.
        if(result)
        {
          ev.Type = PresentationEventType.Message_Show;
          ev.Message = Tr.Translate("The new password has been sent to the user email account.");
          ev.Result = "true";
        }
      }
      catch(Exception E)
      {
        // Any failure is shown to the user as a message with result "false".
        ev.Type = PresentationEventType.Message_Show;
        ev.Message = E.Message;
        ev.Result = "false";
      }

    }

    protected void UsageTermsAknowledged(PresentationEvent ev)
    {
      // The flag is set in memory, and the confirmation time is stored for the current user.
      App.ModelSource.UsageTermsAknowledged = true;
      App.ModelSource.UserManager.UpdateUserTermsConfirmationTime(App.ModelSource.User);
    }

    protected void DoLogin(PresentationEvent ev)
    {
      // Needs the session login data to decrypt the user and password attributes; without it, the
      // method throws.
      EncryptedLoginData data = GetEncryptedLoginDataFromSession();
      if (data == null)
      {
        throw new Exception(Tr.Translate("Problems with login encountered. Please try again."));
      }
      

      string user = EncryptedLoginData.DecryptString(ev.XmlAttributes[data.UserAttr]);
      string pwd = EncryptedLoginData.DecryptString(ev.XmlAttributes[data.PwdAttr]);

      // A missing user ends the call silently, while a missing password becomes an empty string.
      if (user == null)
      {
        return;
      }
      if (pwd == null)
      {
        pwd = "";
      }
      try
      {
        App.ExternalBookmark = null;
        AlfaLoginInfo loginInfo = new AlfaLoginInfo(user, pwd);        
        loginInfo.LoginIp = SolnoLor.Common.ResponseHelper.GetUserIPAddress(context);
        AppBookMark bookMark = (AppBookMark)subSession.Session["external_access"];
        if (bookMark != null)
        {
          loginInfo.IsVisitor = bookMark.IsVisitor();         
        }
        // Login failures throw and are turned into a Login_Error event below.
        AlfaUser alfaUser = subSession.LoginUser(loginInfo);
        
        // The sub-session gets a new UID after a successful login, which is pushed to the client
        // and returned in ev.Arg.
        SolnoLor.Common.SubSessionManager manager = SolnoLor.Common.SubSessionManager.GetFromSession(session);
        manager.ChangeSubSessionUid(subSession);
        SetClientSubsessionId(subSession);

        
        // A user who must change their password gets the forced change-password form, and the
        // result is "none".
        if (alfaUser.ChangePassword)
        {
          // shoudl redirect to the change password page
          // pass an extra parame for indicating th eforced change password operation

          CreateChangePasswordForm(true);
          ev.Result = "none";

        }
        else
        {
          // The result is "true" unless the culture warning replaces it with "none".
          ev.Result = "true"; 
          ShowWarningMessageForExpandCulture(ev, true);
        }
        
        

        ev.Arg = subSession.Uid;

        // Runs for both branches, after the new sub-session UID is set.
        Global.ChangeSessionId();

      }
      catch(Exception E)
      {
        ev.Type = PresentationEventType.Login_Error;
        ev.Message = E.Message;
        ev.Result = "false";
      }
    }


    /// <summary>
    /// Shows the expand-culture warning form when an expand configuration is active; otherwise,
    /// after a login, reloads the page.
    /// </summary>
    private void ShowWarningMessageForExpandCulture(PresentationEvent ev, bool bAfterLogin)
    {
      AlfaUser user = App.ModelSource.User;
      bool bSmthShown = false;

      if ((App.ModelSource.ExpandManager != null) && App.ModelSource.ExpandManager.IsExpand)
      {
        // The warning is skipped when the user turned it off or when the default configuration
        // culture equals the user's last expand login culture.
        if(((!user.DisableExpandCultureWarning) && (!(App.ModelSource.MultiCultureManager.DefaultCulture.ConfigCulture == user.LastExpandLoginCulture))))
        {
          CreateCheckboxWarningForm(Tr.Translate("Expand Configuration Culture"), Tr.Translate("Please note, that the configuration language is different from the language you are currently logged in with."), Tr.Translate("Don't show this message again"), true);
          ev.Result = "none";
          bSmthShown = true;
        }
      }

      
      // A reload happens only after a login and only when no warning form was queued.
      if (bAfterLogin && !bSmthShown) Reload();
    }

    /// <summary>
    /// Handles guide page link clicks and returns the event the caller should process further, or
    /// null.
    /// </summary>
    private PresentationEvent NavigateGPAppLink(PresentationEvent ev)
    {
      // The type starts as JavaScript, and only the plain-link branch changes it to Navigate.
      ev.Type = PresentationEventType.JavaScript;

      PresentationEvent toProcess = null;

      string arg = (string)ev.Arg;
      if (ev.ButtonId == "search")
      {
        GPSearch searchField = App.StartGuidePage.SearchField;
        AlfaActionInfo actionInfo = new AlfaActionInfo();
        // The view string is the link kind plus the configured name; for example, a Report named
        // "R1" gives "Report:R1".
        switch (searchField.AppLinkType)
        {
          case GPAppLinkType.BusinessFunction:
            actionInfo.View = "BusinessFunction:" + searchField.BusinessFunction;
            break;
          case GPAppLinkType.Report:
            actionInfo.View = "Report:" + searchField.Report;
            break;
          case GPAppLinkType.GraphicView:
            actionInfo.View = "GraphicView:" + searchField.GraphicView;
            break;
          case GPAppLinkType.ObjectView:
            actionInfo.View = "ObjectView:" + searchField.ObjectView;
            break;
          default:
            throw new Exception(Tr.Translate("Invalid configuration of search field."));
        }

        // The typed search text is passed as the local variable named by the search field's
        // Arguments.
        if (!String.IsNullOrEmpty(searchField.Arguments))
          actionInfo.LocalVars[searchField.Arguments] = (string)ev.Arg;

        string link = ControlRenderingHelper.CreateViewNavigationLink(this, "Application.aspx", actionInfo, 0, null);
        string script = String.Format("document.location.href = \"{0}\"", link);
        ContentObject content = AddContentObject(null, null, script);
        // HideShield is false, so the shield stays while the browser moves to the new page.
        content.HideShield = false;
        toProcess = null;
      }
      else if (ev.ButtonId == "createobject")
      {
        AlfaViewDef viewDef = App.CurrentView.ViewDef;
        // ev.Arg holds the control ID whose link definition describes the object to create.
        AlfaControlDef controlDef = viewDef.FindControl((string)ev.Arg);

        GuideViewLinkDef linkDef = controlDef.LinkDef;
        string className = AlfaActionInfo.CreateClassNameString(linkDef.ObjectClass, linkDef.ObjectStereotype);

        PresentationEvent addEvent = new PresentationEvent(App.CurrentView, PresentationEventType.Navigate, ButtonOperation.Operation_Insert);

        AlfaButton newButton = new AlfaButton(ButtonOperation.Operation_Insert);
        GPStartView.CreateObjectConstants.PutLinkDefIntoButton(newButton, linkDef);
        newButton.Name = "GV_CREATE_INSTANCE";
        newButton.Transaction = true;
        newButton.EditAfterCreate = true;
        newButton.ClassName = className;

        addEvent.ActionInfo = new AlfaActionInfo(newButton);
        addEvent.ActionInfo.ClassName = className;
 
        // The insert event is preprocessed, handled and answered here, so null is returned.
        PreprocessManagerEvent(addEvent);

        PresentationManager.HandleEvent(addEvent);
        HandlePresentationManagerResponse(addEvent);
        toProcess = null;
      }
      else if (ev.ButtonId == "startwf")
      {
        AlfaViewDef viewDef = App.CurrentView.ViewDef;
        AlfaControlDef controlDef = viewDef.FindControl((string)ev.Arg);

        GuideViewLinkDef linkDef = controlDef.LinkDef;
        string templateName = linkDef.WfTemplateName;

        PresentationEvent addEvent = new PresentationEvent(App.CurrentView, PresentationEventType.Navigate,
          ButtonOperation.Workflow_Create);

        AlfaButton newButton = new AlfaButton(ButtonOperation.Workflow_Create);
        GPStartView.CreateObjectConstants.PutLinkDefIntoButton(newButton, linkDef);
        newButton.Name = "GV_CREATE_INSTANCE";
        addEvent.ActionInfo = new AlfaActionInfo(newButton);
        addEvent.ActionInfo.WorkflowInfo = new AlfaWorkflowInfo();
        // The workflow template is read from the database by the link's template name, and the
        // event is returned to the caller.
        addEvent.ActionInfo.WorkflowInfo.Template = AlfaWorkflowManager.ReadFromDatabase(App.ModelSource, templateName);
        addEvent.ActionInfo.WorkflowInfo.StartForNewObject = true;
        addEvent.ActionInfo.WorkflowInfo.GuidePageLink = true;


        PreprocessManagerEvent(addEvent);

        PresentationManager.HandleEvent(addEvent);
        HandlePresentationManagerResponse(addEvent);
        toProcess = addEvent;
      }
      else if (!string.IsNullOrEmpty(arg))
      {

        // The tab is appended to the decrypted data; for example, "?View=Report:R1" with NewTab 1
        // gives "Application.aspx?View=Report:R1&tab=1" when the security mode is not High.
        string target = AlfaRunTimeEnv.HostServiceProvider.GetRequiredService<AlfaUrlManager>().DecryptUrlDataString(arg);
        // decrypt first, then add tab and encrypt again



        ev.SetEventTab(ev.XmlAttributes["keys"]);
        target = target + "&tab=" + ev.NewTab;
        if (subSession.Application.UrlSecurityMode == UrlSecurityMode.High)
          target = AlfaRunTimeEnv.HostServiceProvider.GetRequiredService<AlfaUrlManager>().EncryptUrlDataString(target);
        target = "Application.aspx" + target;

        ev.Arg = target;
        ev.Type = PresentationEventType.Navigate;
        ev.SubType = ButtonOperation.Create;        // this is for the GuidePage - so it can find out the navigation target
        toProcess = ev;

        // The external link is recorded as the current entry point.
        App.ModelSource.PresUsageManager.SetCurrentEntryPoint(PresentationUsageManager.EntryPoints.ExternalLink, "");

      }


      return toProcess;
    }

    

    /// <summary>
    /// ev.Result is read as "type:id:view[:suffix]"; attachments need only the first two parts.
    /// </summary>
    private PresentationEvent NavigateSolutionHtmlLink(PresentationEvent ev)
    {
      string[] splittedArg = ev.Result.Split(new char[] { ':' });
      string target = "";
      string targetType = splittedArg[0];
      string targetId = splittedArg[1];

      PresentationEvent toProcess = null;

      // An attachment ID is opened as a document reference through HandleNavigationEvent, and the
      // event is returned.
      if (targetType == "Open_Attachment")
      {
        ev.Type = PresentationEventType.Navigate;
        ev.SubType = ButtonOperation.OpenDocument;
        ev.ActionInfo = new AlfaActionInfo();
        ev.ActionInfo.SetOperation(ButtonOperation.OpenDocument);
        ev.ActionInfo.Reference = new AlfaReference(targetId);
        ev.Sender = App;
        HandleNavigationEvent(ev);
        toProcess = ev;

      }
      else
      {
        target = splittedArg[2];
        // A fourth part is rejoined with a colon, and any later parts are dropped.
        if (splittedArg.Length > 3)
        {
          if (!String.IsNullOrEmpty(splittedArg[3]))
            target = target + ":" + splittedArg[3];
        }

        // For example, "ref:abc:ObjectView:Main" gives "?ref=abc&View=ObjectView:Main" plus the
        // profile parameter, and an ID of "null" drops "=abc".
        string url = "?" + targetType + (targetId == "null" ? "" : "=" + targetId) + "&View=" + target + ControlRenderingHelper.GetLinkProfileParam(this);

        // The URL is encrypted whatever the security mode, and a redirect script is queued while
        // null is returned.
        string unencryptedNavigation = "Application.aspx" + AlfaRunTimeEnv.HostServiceProvider.GetRequiredService<AlfaUrlManager>().EncryptUrlDataString(url);

        string script = String.Format("document.location.href = \"{0}\"", unencryptedNavigation);
        ContentObject content = AddContentObject(null, null, script);
        content.HideShield = false;
      }

      return toProcess;
    }

    private void OpenDocument(PresentationEvent ev)
    {
      // ev.Arg is an ID; the "ls" attribute value "p" looks it up in the guide page project's
      // document links, and any other value looks it up among the current view's controls.
      string id = (string)ev.Arg;
      string ls = ev.XmlAttributes["ls"];
      string path = "";
      if (ls == "p")
      {
        GPIDocLink iDocLink = ((GPStartPage)App.StartGuidePage).Project.GetIDocLinkById(id);
        path = iDocLink.DocumentPath;
      }
      else
      {
        AlfaControlDef controlDef = App.CurrentView.ViewDef.FindControl(id);
        path = controlDef.LinkDef.DocumentPath;
      }


      // Forward slashes become backslashes; for example, "docs/a.pdf" gives "docs\a.pdf".
      path = path.Replace(@"/", @"\");

      // The event is rewritten as an OpenDocument navigation from App and passed to
      // HandleNavigationEvent, which sets up the document tab.
      ev.Type = PresentationEventType.Navigate;
      ev.SubType = ButtonOperation.OpenDocument;
      ev.ActionInfo = new AlfaActionInfo();
      ev.ActionInfo.SetOperation(ButtonOperation.OpenDocument);
      ev.ActionInfo.ResultFile = path;
      ev.Sender = App;
      HandleNavigationEvent(ev);
    }



  }

}
