/*
 * Builds the application's HTML page for a request and handles events posted from the page.
 * CreateContent first checks the metamodel and the database connection. It then resolves the
 * request url in one of three ways: an external or test bookmark, which starts external access; a
 * navigation operation parsed from the query, which runs on its sender before the page is
 * rendered; or neither, which renders the page directly. CreatePageHtml assembles the root div
 * from the masthead, the view panel, helper controls and init scripts, while
 * ExecuteNavigationEvent derives automated help urls from the current view. CheckModelSourceStatus
 * runs around content creation and event handling, reopening the connection and rereading the
 * model source when the connection failed or the metamodel guid changed.
 */
using System;
using System.Collections.Specialized;
using System.Globalization;
using QuanoLix;
using AlfaCore;
using Microsoft.Extensions.DependencyInjection;
using PrideRen;
using TelbeVo;
using PrideRen.Html;
using System.Net;
using System.IO;
using DevExpress.Web.ASPxPivotGrid;
using DevExpress.XtraCharts.Web;
using DevExpress.Web;
using System.Drawing;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Runtime.InteropServices.ComTypes;

namespace SolnoLor
{
  ///<summary>
  /// Contains all business logic to create a Briritor Application
  ///</summary>
  /// 
  public partial class ApplicationContentProvider : Common.ContentProvider
  {
    const string DevExpressHideTableCustomizerCommand = "HideTableCustomizer";
    const string DevExpressSelectorCommand = "DevExpressSelector";

    public ApplicationContentProvider(IAlfaRequestContext aContext, IAlfaSessionState aSessionState) : base(aContext, aSessionState)
    {
    }

    public ApplicationContentProvider(Common.ContentProvider aProvider) : base(aProvider)
    {
    }

    public override void CreateContent ()
    {
      try
      {
        // The metamodel and the connection are validated before anything below reads
        // App.ModelSource.
        EnsureMetamodel();
        CheckModelSourceStatus();

        GPStartView.CreateObjectConstants.CheckReference (App.Globals);

        // Clearing the presentation manager would also drop the pending event, so it is saved
        // first and restored afterwards.
        PresentationEvent pe = PresentationManager.PendingEvent;
        PresentationManager.Clear ();
        PresentationManager.PendingEvent = pe;
        string url = args.GetAttribute ("url");
        // The Uri constructor throws for a null or relative url, so the "url" attribute must hold
        // an absolute address.
        Uri uri = new Uri(url);

        // An external bookmark built from the url takes precedence; when none results, a bookmark
        // named by the "bm" query parameter is tried instead.
        AppBookMark bm = PrideRen.Helpers.BookmarksHelper.TryCreatingExternalBookmarkFromUrl(url, PresentationManager.ModelSource.Alias);
        if (bm == null)
        {
          bm = GetTestBookMark (url);
        }
        else
        {
          // External bookmarks are refused when the application alias denies external access. If
          // no user type is given and the alias allows access only as an authenticated user, the
          // type defaults to the upper-case NamedUser name.
          if (AlfaWebApplication.Alias.ExternalAccess == AlfaCore.ExternalAccess.NotAllowed) throw new Exception (Tr.Translate ("External access to the application has been denied."));
          if (String.IsNullOrWhiteSpace(bm.UserType) && PresentationManager.ModelSource.Alias.ExternalAccess == AlfaCore.ExternalAccess.AllowedAsAuthenticatedUser) bm.UserType = UserType.NamedUser.ToString().ToUpper();
        }

        // LoginRequired can end the request here, before any bookmark or operation is processed.
        if (LoginRequired (bm)) return;
        if (bm != null)
        {
          CreateContentForExternalAccess (bm);
          return;
        }

        // Without a bookmark, the query string is parsed as an operation. Its sender is looked up
        // by SenderID and falls back to App when the id is empty or unknown.
        AlfaHtmlOperation op = new AlfaHtmlOperation();
        op.Parse (uri.Query, App.ModelSource);
        IPresentationObject sender = null;
        if (!String.IsNullOrEmpty (op.SenderID)) sender = FindSenderByID (op.SenderID);
        if (sender == null) sender = App;

        // The success url is recorded only after ExecuteNavigationEvent returns without throwing,
        // and the service elements are added after the page has been rendered.
        if (op.Type != PresentationEventType.None)
        {
          subSession.FirstAccess = false;
          ExecuteNavigationEvent (sender , op);
          subSession.LastSuccessUrl = url;
          ShowHideBroadcastMessage();
          AddAutomatedHelpToClent();
          CheckForSecondaryViews (int.MinValue, int.MinValue);
          CheckFeedbackForSameObject (true);
          CheckHelpBot (true);
          CheckGuidedNavRecordTool();
          CheckGuidedNavPlayTool();
        }
        else CreatePageHtml ();

        // Pending popup messages are handled on both paths, after the page content exists.
        CheckPopupMessages();
      }
      finally
      {
        // The connection check runs again in finally, so it also runs when content creation threw.
        CheckModelSourceStatus();
      }
    }

    protected void CheckPopupMessages()
    {
      // The current view's pending submit message becomes a Message_Show event. Clearing it before
      // the form is created means the same message is not turned into a popup on a later call.
      AlfaControlSubmitMessage popupMessage = App.CurrentView?.CurrentSubmitMessage;
      if (popupMessage != null && !popupMessage.IsEmpty)
      {
        PresentationEvent e = new PresentationEvent() { Type = PresentationEventType.Message_Show, EventMessages = popupMessage.ToEventMessages() };
        popupMessage.Clear();

        CreateMessageFormFromEvent(e);
      }
    }

    protected void ReplaceUrl (string aPrefix , string aQuery)
    {
      // Trim is called on aQuery directly, so a null query throws. For example, prefix
      // "Application.aspx" and query " ?a=1 " give "Application.aspx?a=1".
      aQuery = aQuery.Trim ();
      string url = aPrefix + aQuery;

      // In high url security mode, a non-blank query is replaced by its encrypted form while the
      // prefix stays in plain text. The resulting url is then sent to the client as a replace-url
      // script.
      if (!String.IsNullOrWhiteSpace(aQuery) && App.UrlSecurityMode == UrlSecurityMode.High) url = aPrefix + AlfaRunTimeEnv.HostServiceProvider.GetRequiredService<AlfaUrlManager>().EncryptUrlDataString(aQuery);

      ControlRenderingHelper.AddReplaceUrlScriptScrip(this, url);
    }

    protected void ExecuteNavigationEvent (IPresentationObject aSender , AlfaHtmlOperation anOp)
    {
      // A NewTab value of zero requires profile access for the operation and otherwise raises a
      // login exception. Any other value rewrites the browser url without its "tab" parameter.
      if (anOp.NewTab == 0) 
      {
        if (!subSession.HasProfileAccess(anOp))
        {
          throw new AlfaLoginException(AlfaError.USER_NO_PROFILES_ASSIGNED);
        }
      } else
      {
        RecreateNewTabUrl("Application.aspx", args.GetAttribute("url"));
      }

      PresentationEvent argEvent = new PresentationEvent (aSender, anOp.Type);
      argEvent.HtmlOperation = anOp;

      App.ExecuteNavigationEvent (argEvent);

      if (argEvent.Type == PresentationEventType.Navigate)
      {
        try
        {
          // After App executes the event, the operation is read back from argEvent rather than
          // taken from anOp.
          AlfaHtmlOperation op = argEvent.HtmlOperation;

          AlfaBFunction    bf    = App.ModelSource.ViewManager.GetBusinessFunctionDef(op.Target);

          if (bf != null) 
          {
            // For example, a business function named "Orders" gets the title
            // "BusinessFunction:Orders", while a name already starting with "BusinessFunction:" is
            // kept as is.
            string prefix = "BusinessFunction:";
            if (bf.Name.StartsWith(prefix)) prefix = "";
            string title = prefix + bf.Name;
            string url   = AutomatedHelp.GetAutomatedHelpFile(App.ModelSource, bf.AutomatedHelpIndex);
            PresentationManager.SetAutomatedHelpUrl(title, url, AutomatedHelpOwner.BusinessFunction);
          }
        } catch (Exception ex) {}
      }

      //Set automated help target url if necessary

      try
      {
        // For an explorer view, help is taken from the right-hand view of its first
        // AlfaPresentationExplorer child. An object view supplies its own help, and only a
        // non-empty url is passed to the presentation manager.
        if (App.CurrentView != null && App.CurrentView.ViewType == AlfaViewType.Explorer)
        {
          PresentationObjectArray children = new PresentationObjectArray();
          App.CurrentView.GetChildObjects(children);
          IPresentationObject explorer = children.FindFirstByType(typeof(AlfaPresentationExplorer).ToString());
          if (explorer != null)
          {
            AlfaView ctrl = ((AlfaPresentationExplorer)explorer).RightView;

            if (ctrl != null)
            {
              Tuple<string, string, AutomatedHelpOwner> ah = new Tuple<string, string, AutomatedHelpOwner>("", "", AutomatedHelpOwner.Default);

              string title = "";
              string url   = "";
              AutomatedHelpOwner aho = AutomatedHelpOwner.Default;

              ctrl.GetAutomatedContentUrl(out title, out url, out aho);
              if (!String.IsNullOrEmpty(url))
              {
                ah = new Tuple<string, string, AutomatedHelpOwner>(title, url, aho);
                PresentationManager.SetAutomatedHelpUrl(title , url , aho);
              }
            }

          }
        }

        if (App.CurrentView != null && App.CurrentView.ViewType == AlfaViewType.ObjectView)
        {
          Tuple<string, string, AutomatedHelpOwner> ah = new Tuple<string, string, AutomatedHelpOwner>("", "", AutomatedHelpOwner.Default);

          string title = "";
          string url   = "";
          AutomatedHelpOwner aho = AutomatedHelpOwner.Default;

          App.CurrentView.GetAutomatedContentUrl(out title , out url , out aho);
          if (!String.IsNullOrEmpty(url))
          {
            ah = new Tuple<string, string, AutomatedHelpOwner>(title, url, aho);
            PresentationManager.SetAutomatedHelpUrl(title , url , aho);
          }
        }

      }
      catch (Exception e)
      {
      }

      // The page is rendered only after the help urls have been set.
      CreatePageHtml();

      // When the executed event produced a bookmark url, the browser url is replaced by it, with
      // the link profile parameter appended.
      if (!String.IsNullOrEmpty(argEvent.BookmarkUrl))
      {
        ReplaceUrl("Application.aspx" , argEvent.BookmarkUrl + ControlRenderingHelper.GetLinkProfileParam(this));
      }
     }

    /// <summary>
    /// Rebuilds the query without the "tab" parameter. For example,
    /// "Application.aspx?x=1&amp;tab=2&amp;y=3" becomes "?x=1&amp;y=3", with values joined as
    /// GetUrlParams returned them.
    /// </summary>
    protected void RecreateNewTabUrl (string aPrefix, string anUrl)
    {
      if (!String.IsNullOrEmpty(anUrl))
      {
        NameValueCollection urlParams = WebUtils.GetUrlParams(anUrl);
        // With no parameters, neither the url nor the client subsession id is touched.
        if (urlParams.Count == 0) return;

        urlParams.Remove("tab");
        string query = "";
        foreach (string key in urlParams.AllKeys)
        {
          if (query.Length > 0) query += "&";
          query += key + "=" + urlParams[key];
        }
        query = "?" + query;

        ReplaceUrl(aPrefix, query);
        SetClientSubsessionId(subSession);

      }
    }

    /// <summary>
    /// Works like RecreateNewTabUrl, but removes every name in the comma-separated removedParams,
    /// for example "tab,bm".
    /// </summary>
    protected void RecreateUrl (string aPrefix, string anUrl, string removedParams)
    {
      if (!String.IsNullOrEmpty(anUrl))
      {
        NameValueCollection urlParams = WebUtils.GetUrlParams(anUrl);
        if (urlParams.Count == 0) return;

        AlfaStrArray removes = new AlfaStrArray(removedParams, ',');
        foreach (string par in removes)  urlParams.Remove(par);

        string query = "";
        foreach (string key in urlParams.AllKeys)
        {
          if (query.Length > 0) query += "&";
          query += key + "=" + urlParams[key];
        }
        query = "?" + query;
        ReplaceUrl(aPrefix, query);
        SetClientSubsessionId(subSession);
      }
    }

    /// <summary>
    /// Adds the client-side service elements that follow an external-access page, including the
    /// performance test script.
    /// </summary>
    protected virtual void CreateServiceElementsContentForExternalAccess()
    {
      AddAutomatedHelpToClent();
      CheckForSecondaryViews(int.MinValue, int.MinValue);
      CheckFeedbackForSameObject(true);
      CheckHelpBot(true);
      AddPerformanceTestScript();
    }

    private void CreateContentForExternalAccess (AppBookMark bm)
    {
      // The application is reset before the bookmark is applied.
      App.Reset();

      // A bookmark with an empty reference but a guid is resolved to a stored web message. The
      // message takes over the url bookmark's access type, user type, user name and profile flag,
      // and gets the model culture only when this is not the first access.
      if (bm.BookmarkRef.IsEmpty && !String.IsNullOrEmpty(bm.Guid))
      {
        // EMail aufgerufen:
        AppBookMark bookMark = App.GetWebMessageByGuid(bm.Guid);
        bookMark.AccessType = bm.AccessType;
        bookMark.UserType = bm.UserType;
        bookMark.UserName = bm.UserName;
        bookMark.UseRecipientProfile = bm.UseRecipientProfile;
        if (!SubSession.FirstAccess) bookMark.Culture = App.ModelSource.MMCulture;
        bm = bookMark;
      }
      // FirstAccess is cleared only after it has been read above.
      subSession.FirstAccess = false;

      try
      {
        // If initialization fails, the user is logged out before the exception propagates. On
        // success, the login locale is taken from the current thread culture.
        App.InitExternalAccess(bm);
        subSession.LoginInfo.Locale = System.Threading.Thread.CurrentThread.CurrentCulture.Name;
      }
      catch (Exception e)
      {
        subSession.LogoutUser(false);
        throw e;
      }
      CreatePageHtml();
      CreateServiceElementsContentForExternalAccess();
    }

    /// <summary>
    /// Resolves the "bm" query parameter to a bookmark and returns null when the parameter is
    /// missing or the reference resolves to nothing. An optional "user" parameter overrides the
    /// user name.
    /// </summary>
    private AppBookMark GetTestBookMark (string anUrl)
    {
      NameValueCollection urlParams = WebUtils.GetUrlParams(anUrl);
      Uri uri = new Uri (anUrl);
      string str = urlParams["bm"];
      if (String.IsNullOrEmpty(str)) return null;

      AlfaReference bmRef = new AlfaReference(str);

      AppBookMark bm = App.GetBookmarkByReference(bmRef);
      if (bm == null) return null;

      str = urlParams["user"];
      if (!String.IsNullOrEmpty(str))
      {
        bm.UserName = str;
      }
      // Performance Test flag
      subSession["IsPerformanceTest"] = "true";
      
      return bm;
    }

    /// <summary>
    /// The tab indexes order keyboard focus as follows: top menu 500, guide page 700, view panel
    /// 1000.
    /// </summary>
    protected virtual void CreateGuidePageMenu (GenericControl aRoot, bool bHasGuidePage)
    {
      GPRenderer renderer = new GPRenderer(App.StartGuidePage, this , false);

      if (HasTopMenu())
      {
        GenericControl menuDiv = aRoot.CreateControl("div");
        menuDiv.AddClass("gpSectionDiv");
        menuDiv.AddClass("_tm");
        // The menu sits directly below the main toolbar, and its height equals GetTopMenuHeight.
        menuDiv.Style["top"] = MainToolbar.GetHeight(this).ToString(CultureInfo.InvariantCulture)+"px";
        menuDiv.Style["height"] = (GetTopMenuHeight()).ToString(CultureInfo.InvariantCulture) + "px";

        ClientKeyNavHelper.EnableKeyNavigation(menuDiv, "ckn_gpmenu", Tr.Translate("Navigation Menu"));

        renderer.TabIndex = 500;
        renderer.RenderTopMenu(menuDiv, App.StartGuidePage.TopMenu);
        menuDiv.Style["background-color"] = System.Drawing.ColorTranslator.ToHtml(GuiScheme.NavigationMenuBackColor);
        menuDiv.Style["color"] = System.Drawing.ColorTranslator.ToHtml(GuiScheme.NavigationMenuForeColor);

      }

      // The page init script is always added, while the restore-state script is appended only when
      // bHasGuidePage is true.
      string script = renderer.GetPageInitScript();
      if (bHasGuidePage)
      {
        script += GetRestoreNavStateScript();
      }
      AddContentObject("", null, script);
  }

    /// <summary>
    /// Reads "gpstate" from the previous page url, passes it through CheckForScript and embeds it
    /// in a double-quoted argument. For example, "abc" yields
    /// window.guidePage.RestoreNavState("abc"); and a missing value yields an empty argument.
    /// </summary>
    protected string GetRestoreNavStateScript()
    {
      string script = "";

      string guidePageUrlParams = "";
      string prevPageUrl = PageUrl;
      if (!string.IsNullOrEmpty(prevPageUrl))
      {
        NameValueCollection prevUrlParams = WebUtils.GetUrlParams(prevPageUrl);
        string gpstate = prevUrlParams["gpstate"];
        if (!string.IsNullOrEmpty(gpstate)) guidePageUrlParams = gpstate;
      }

      guidePageUrlParams = WebUtils.CheckForScript(guidePageUrlParams);

      script = "window.guidePage.RestoreNavState(\"" + guidePageUrlParams + "\");" + System.Environment.NewLine;

      return script;
    }

    public virtual GenericControl CreateGuidePage (GenericControl aRoot)
    {

      // App.StartGuidePage must be non-null, because its name and help index are read here.
      PresentationManager.SetAutomatedHelpUrl("GuidePage:" + App.StartGuidePage.Name, AutomatedHelp.GetAutomatedHelpFile(App.ModelSource, App.StartGuidePage.AutomatedHelpIndex), AutomatedHelpOwner.GuidePage);
   
      GenericControl pageDiv = aRoot.CreateControl("div");
      pageDiv.Style["position"] = "absolute";
      // The container starts below the toolbar and the top menu and reserves the slide-in
      // toolbar's width on the side opposite the page direction's left.
      int top = MainToolbar.GetHeight(this) + GetTopMenuHeight();
      pageDiv.Style["top"] = top.ToString (CultureInfo.InvariantCulture) + "px";
      pageDiv.Style[PageDirectionSupport.LeftStyleProperty(this)] = "0px";
      pageDiv.Style[PageDirectionSupport.RightStyleProperty(this)] = MainSlideInToolbarControl.GetWidthAsStringPx(GuiScheme.SlideInMode);
      pageDiv.Style["bottom"] = "0px";
      pageDiv.ID = "_GP_container";

      // A notch is created only in Outside slide-in mode, at the same top offset as the container.
      if (GuiScheme.SlideInMode == QuanoLix.SlideInToolbarMode.Outside)
        MainSlideInToolbarControl.CreateNotch(this, aRoot, top);

      ClientKeyNavHelper.EnableKeyNavigation(pageDiv, "", Tr.Translate("Guide Page"));

      GPRenderer renderer = new GPRenderer(App.StartGuidePage, this , false);
      renderer.TabIndex = 700;
      renderer.RenderPage(pageDiv);
      return pageDiv;
    }

    /// <summary>
    /// The guide page menu is rendered without the restore script. For example, a toolbar of 40 and
    /// a top menu of 30 give 80 for an object view and 70 for an explorer view.
    /// </summary>
    public virtual int CreateMastheadAndGetContentOffset (GenericControl aRoot)
    {
      CreateMainToolBar(aRoot, true);
      if (App.StartGuidePage != null) CreateGuidePageMenu(aRoot, false);

      int offset = MainToolbar.GetHeight(this) + GetTopMenuHeight();

      AlfaView view = App.CurrentView;
      if (view == null || view.ViewType != AlfaViewType.Explorer)
        offset += 10;
      return offset;
    }

    public virtual void CreatePageHtml ()
    {
      AddUserDependentInfo();

      GenericControl aRoot = CreatePageRootDiv();
      aRoot.Style["position"] = "absolute";
      aRoot.Style["width"] = "100%";
      aRoot.Style["height"] = "100%";
      aRoot.Style["overflow"] = "hidden";
      AddAriaControlDescriptions(aRoot);
      
      // The database's SQL count is exposed as a "sqlcount" attribute on the root div.
      if (App.ModelSource.DB != null) aRoot.Attributes["sqlcount"] = App.ModelSource.DB.SqlCount.ToString();

      try
      {
        // The masthead and view are built inside the try, so a failure in either is replaced by an
        // error div.
        int nContentOffset = CreateMastheadAndGetContentOffset(aRoot);

        AlfaView view = App.CurrentView;
        if (view == null)
        {
          GenericControl oh1 = new GenericControl(this, "div");
          aRoot.Controls.Add(oh1);
          oh1.Style["width"] = "100%";
          oh1.Style["overflow-y"] = "auto";
          oh1.InnerText = WebUtility.HtmlEncode("No View/ObjectView");
        }
        else
        {
          ViewPanel viewPanel = new ViewPanel(this, view);
          viewPanel.TabIndex = 1000;
          aRoot.Controls.Add(viewPanel);
          viewPanel.CreateContent(true);
          viewPanel.Style["position"] = "absolute";
          viewPanel.Style["top"] = nContentOffset.ToString(CultureInfo.InvariantCulture) +"px";
          viewPanel.Style["bottom"] = "0px";

          // A fixed-width guide view is centered with auto margins. Its notch top includes the top
          // menu height only when a start guide page exists.
          if (ViewPanel.IsFixedWidthGuideView(this, view))
          {
            viewPanel.Style["margin-left"] = "auto";
            viewPanel.Style["margin-right"] = "auto";
            viewPanel.Style["width"] = view.Width.ToString(CultureInfo.InvariantCulture) + "px";
            int top = MainToolbar.GetHeight(this) + ((App.StartGuidePage != null)? GetTopMenuHeight():0);

            if (ViewPanel.HasNotch(this, view))
              MainSlideInToolbarControl.CreateNotch(this, aRoot, top);
          }
          else
          {
            viewPanel.Style["left"] = "0px";
            // Otherwise the panel spans the full width and reserves the fixed slide-in width on
            // the right when the view has one.
            viewPanel.Style["right"] = ViewPanel.HasFixedSlideIn(this, view)?MainSlideInToolbarControl.GetWidthAsStringPx(SlideInToolbarMode.Fixed):"0px";
          }

          CreatePageTitle(view);

          // Offline execution results are shown as a message form, which closes with Message_Close
          // unless the result names another close event.
          EventMessage offlineResults = OfflineExecutionStateManager.CheckOfflineExecutionResults(view);

          if (offlineResults != null)
          {
            MessageForm form = new MessageForm(this, offlineResults, null);
            form.CloseEvent = offlineResults.MessageCloseEventType ?? PresentationEventType.Message_Close;
            form.CreateContent(true);
            aRoot.Controls.Add(form);
          }
        }
      }
      catch (Exception e)
      {
        ErrorState errorState = new ErrorState(e);

        AlfaErrorManager.LogError(errorState);
        string   sErr = e.Message;
        string   sErrStack = e.StackTrace;
        // When the logged error has a guid, the error manager's text is shown and the stack trace
        // is left out.
        if (!String.IsNullOrEmpty(errorState.Guid))
        {
          sErr = AlfaErrorManager.GetErrorText(errorState);
          sErrStack = "";
        }

        // Content objects queued before the failure are discarded, so only the error div and the
        // content added after it are sent.
        contentObjects.Clear();

        GenericControl.AddErrorDiv(aRoot, sErr, sErrStack, AlfaWebApplication.DebugMode);
      }

      // These helper controls are added whether or not building the view failed.
      ObjectNavigator navigator = new ObjectNavigator(this);
      aRoot.Controls.Add(navigator);

      StereotypeSelector sts = new StereotypeSelector(this);
      aRoot.Controls.Add(sts);

      LeadLanguageSelector langSel = new LeadLanguageSelector(this);
      aRoot.Controls.Add(langSel);

      ShieldControl shield = new ShieldControl(this);
      aRoot.Controls.Add(shield);

      GenericControl linkHelper = new LinkHelper(this);
      aRoot.Controls.Add(linkHelper);

      TimeoutWarningOverlay timeoutOverlay = new TimeoutWarningOverlay();
      aRoot.Controls.Add(timeoutOverlay);

      AddRootDiv(aRoot, true);

      SetMobileAppClienFlags();

      AddGlobalInitScript();
      string menuHandlerScript = "window._ctxmnhnd = new ContextMenuHandler(\"_ctxmnhnd\");"+ System.Environment.NewLine ;
      menuHandlerScript += "window._ctxmnhnd.ntMenu = \"" + Tr.Translate("Open Link in New Tab...") + "\"" + System.Environment.NewLine;
      menuHandlerScript += "window._ctxmnhnd.nwMenu = \"" + Tr.Translate("Open Link in New Window...") + "\"" + System.Environment.NewLine;
      AddContentObject("", null, menuHandlerScript);
      // The global scripts are moved to the top, ahead of the menu handler script that was added
      // before them.
      ContentObject scriptObject = AddContentObject("", null, ControlRenderingHelper.GetGlobalScripts());
      MoveContentObjectTop(scriptObject);

      // A view error is shown as a message form and then cleared on the view.
      if (App.CurrentView?.ErrorState != null && App.CurrentView?.ErrorState.Error != AppError.None)
      {
        MessageType mt = MessageType.None;
        switch (App.CurrentView.ErrorState.Error)
        {
          case AppError.None: break;
          case AppError.Exception: mt = MessageType.Error; break;
          case AppError.Error: mt = MessageType.Exception; break;
        }
        EventMessage em = new EventMessage(App.CurrentView.ErrorState.Message , mt, 0);
        MessageForm f = MessageForm.Create (this, em, null);
        f.CloseEvent = PresentationEventType.ExceptionMessage_Close;
        App.CurrentView.ErrorState.Clear();
      }

      Common.WebPolling.OnPageReload(this);
    }

    /// <summary>
    /// Every path that completes returns true; failing to reopen the connection ends in an
    /// exception instead.
    /// </summary>
    public virtual bool CheckModelSourceStatus ()
    {
      if (App == null) return true;

      AlfaModelSource ams = App.ModelSource;
      if (ams.IsRemote()) return true;

      AlfaDatabase db = ams.DB;
      if (db == null) return true;

      AlfaDBException e = db.LastException as AlfaDBException;

      // In restricted access mode with no recorded exception, access is probed so that any
      // resulting AlfaDBException is captured.
      bool bConStateBad = (db.AccessMode == DatabaseAccessMode.Restricted) && (e == null);

      if (bConStateBad)
      {
        try 
        { 
          db.CheckDatabaseAccess();
        }
        catch (AlfaDBException ex)
        {
          e = ex;
        }
      }

      // The error flag is set for an exception carrying an error code, or for a closed connection.
      bool bLogErr = ((e != null) && (e.Error != AlfaError.NO_ERROR)) || !db.IsConnectionOpen();

      // The connection is reopened when the database's metamodel guid differs from the
      // application's or when the error flag is set. Warnings and errors are logged only in the
      // error case.
      if ((db.MMGuid != AlfaWebApplication.MMGuid) || bLogErr)
      {
        try
        {
          db.Close();
        }
        catch { }


        try
        {
          db.OpenBriritorConnection(false);
          if (bLogErr) LogHelper.WriteWarning(LogSubjects.System, "The database connection for UI interactions is unavailable. Successfully recreated the database connection.");

        }
        catch
        {
          if (bLogErr) LogHelper.WriteError(LogSubjects.System, "The database connection for UI interactions is unavailable. Recreating the database connection failed.", e);

          throw;
        }

        // When the guid differs, the main model source is reread, and the application is restarted
        // if that fails.
        if (db.MMGuid != AlfaWebApplication.MMGuid)
        {
          try
          {
            AlfaWebApplication.RereadMainModelSource(db.MMGuid);
          }
          catch
          {
            AlfaWebApplication.RestartApplication();
          }
        }

        try
        {
          // After reconnecting, the connection is closed again and the subsession rereads its
          // model source.
          db.Close();
        }
        catch { }

        subSession.RereadModelSource();
        return true;
      }
      else
        return true;
    }

    public virtual void HandleEvent ()
    {
      if (!CheckModelSourceStatus()) return;

      // A new subsession means the previous one is gone, so the expiry handling runs instead of
      // the event.
      if (subSession.IsNew)
      {
        HandleSessionExpired();
        return;
      }

      // LiveData-Handling: Checkt Metamodell-Version des ModelSources,
      // dabei werden die Daten einer erneuten MM-Version nachgeladen
      bool metaModelReread = EnsureMetamodel();

      bool bSessionKilled = false;

      try
      {
        // A null event returns from inside the try, which skips the closing connection check and
        // the reread warning.
        PresentationEvent pEvent = CreateEventFromRequest();
        if (pEvent == null) return;

        // The kill is deferred until after the try, so it also happens after a handled exception
        // elsewhere is impossible and no further event code runs.
        if (pEvent.Type == PresentationEventType.SystemAction_KillSession)
        {
          // Session verwerfen
          bSessionKilled = true;
        }
        else HandleEventInternal (pEvent);
      }
      catch (Exception e)
      {
        HandleException(e);
      }

      if (bSessionKilled)
      {
        // A killed session skips the closing connection check.
        HandleKillSession();
      }
      else CheckModelSourceStatus();

      // The warning about a reread metamodel is shown only when EnsureMetamodel reported a reread.
      if (metaModelReread) ShowMMRereadWarning();
    }
  }
}
