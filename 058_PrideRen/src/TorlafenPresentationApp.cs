/*
 * Runs one user session's presentation layer. It holds the current view and sub-views, saved view
 * globals, the bot clients and bookmark state, and it turns navigation events, stored bookmarks
 * and express-view links into views or navigation URLs. ExecuteNavigationEvent and
 * NavigateToBookmark_50 are the main paths; both switch the model source's instance cache on and
 * back off in finally blocks. Views normally replace each other through SetCurrentView, which
 * disposes the old view first. SetUser, ChangeUserProfile, ChangeUserMandate and, except for
 * visitors, InitExternalAccess finish by calling CreateFromProfile, which applies the profile, its
 * view scheme and its start page. Header menus, help entries and bookmarks are all derived from
 * the object tree that GetChildObjects collects from the current view.
 */
#nullable enable

using QuanoLix;
using AlfaCore;
using PrideRen.ChatBot;
using PrideRen.DataWorkbench;
using PrideRen.FeedbackBot;
using PrideRen.FeedbackSameObjectBot;
using PrideRen.GuidedNavigation;
using PrideRen.HelpBot;
using PrideRen.Helpers;
using PrideRen.Model;
using PrideRen.VisibleResponseBot;
using MibeNor.Model.Configuration;
using MibeNor.Model.Request;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Primitives;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;

namespace PrideRen;

public partial class AlfaPresentationApp : IPresentationObject, IDisposable
{ 
  /// <summary>
  /// Runtime explorer views are named with this prefix plus the explorer definition name, which
  /// lets SetNavMenuSelection recognize an explorer view and recover its definition name; for
  /// example, explorer "Orders" becomes view "Tmp_Explorer_Orders" and maps back to "Orders".
  /// </summary>
  public const string ExplorerViewPrefix = "Tmp_Explorer_";

  /// <summary>
  /// Runtime id of the app. Each CreateFromProfile call replaces it with a fresh value from
  /// AlfaViewManager.GetNextRuntimeID, and WriteId prints it.
  /// </summary>
  protected string id = "";

  /// <summary>
  /// Set to true by CreateFromProfile, InitExternalAccess and the SetUser, SetExpandUser and
  /// SetExpressViewUser login methods; nothing in this class sets it back to false, so
  /// IsInitialized stays true after the first login or profile build.
  /// </summary>
  protected bool bInitialized;
  protected AlfaModelSource ms;
  protected UrlSecurityMode urlSecurityMode;
  protected bool bDebugMode = false;
  protected AlfaWebAppMode webAppMode = AlfaWebAppMode.Service;
  protected AppViewMode viewMode;
  protected AppClientType appClientType = AppClientType.Standard;
  protected AlfaViewTestMode testMode;
  protected IPresentationObject activator;
  protected AlfaStrArray helpEntries = new AlfaStrArray();
  /// <summary>
  /// Bookmark behind an express-view session. InitExternalAccess stores it, IsExpressView reports
  /// true while it is non-null, NavigateToBookmark_50 then applies its culture, ChangeUserProfile
  /// clears it, and CreateNavigationToolBar leaves out the Home button while it is set.
  /// </summary>
  protected AlfaCore.AppBookMark externalBookmark;
  /// <summary>
  /// Last bookmark resolved by CheckBookmarkExists. The Navigate_OpenBookmark branch of
  /// ExecuteNavigationEvent navigates to this field, so CheckBookmarkExists has to run first for
  /// that event to open the intended bookmark.
  /// </summary>
  protected AlfaCore.AppBookMark bookmark;  
  protected QuanoLix.AlfaButton mainToolBar;
  protected int dataCulture = AlfaMultiCultureManager.Invariant;
  /// <summary>
  /// Taken from the global runtime id counter in the constructor; it is separate from id, which
  /// CreateFromProfile refreshes.
  /// </summary>
  protected ulong runTimeId = 0;
  protected bool isObjectView = false;
  /// <summary>
  /// Broadcast message currently on display: GetBroadcastMessage fills it with the first
  /// unacknowledged message, CommitBroadcastMessage clears it and ReloadBroadcastMessage replaces
  /// it.
  /// </summary>
  protected BroadcastMsg? broadcastMessage;
  protected DateTime serverStopTime = DateTime.MinValue;
  protected AlfaServerStatus serverStatus = AlfaServerStatus.Running;
  /// <summary>
  /// Start guide page or guide view for the current profile, resolved by CreateFromProfile and
  /// CreateGudePageMenuFromProfile; the toolbar and the help entries branch on whether it is a
  /// GPStartView and whether it is empty.
  /// </summary>
  protected AlfaCore.GPStartPageBase startGuidePage;
  /// <summary>
  /// With the value 310, CreateFromProfile appends ".html" to the solution start page name when the
  /// profile has no guide page.
  /// </summary>
  protected int gpVersion = 310;
  protected string solutionStartPage = "SolutionStartPage";
  /// <summary>
  /// View scheme name of the current profile. ExecuteNavigationEvent re-applies it with
  /// SetCurrentViewScheme before building views, so the profile's scheme is in force even if a
  /// bookmark switched the scheme in between.
  /// </summary>
  protected string curViewScheme = "";
  /// <summary>
  /// Set of broadcast message references the user has already acknowledged in this session. Key and
  /// value are the same reference, and GetBroadcastMessage drops rows whose reference is a key
  /// here.
  /// </summary>
  protected Hashtable broadcastStore = new Hashtable();
  /// <summary>
  /// Time of the last profile-request query. DateTime.MinValue forces GetProfilesForRequest to
  /// query again; RequestProfile and the login methods use this to invalidate the cache.
  /// </summary>
  protected DateTime profileLastUpdate = DateTime.MinValue;
  /// <summary>
  /// Cache lifetime in seconds for dsProfiles; with 600, a second GetProfilesForRequest call within
  /// ten minutes returns the cached set.
  /// </summary>
  protected int profileUpdateTime = 600;
  protected AlfaCore.AlfaDataSet dsProfiles;
  /// <summary>
  /// Root globals of the app; CreateViewFromDefinition gives each view it builds the next globals
  /// via CreateNext("GraphicView").
  /// </summary>
  protected AlfaGlobalVars globals = new AlfaGlobalVars("Application");
  protected Hashtable settingsHash = new Hashtable();
  /// <summary>
  /// Snapshots of view globals keyed by a short numeric string. SaveGlobals writes them, GetGlobals
  /// reads them back when a follow-up operation carries the key, and SetAncestorContext copies one
  /// entry into another app.
  /// </summary>
  protected Hashtable globalsHash = new Hashtable();
  /// <summary>
  /// Next key number for globalsHash. SaveGlobals wraps it to 0 once it exceeds 50, so at most 51
  /// keys ("0" to "50") are in use and older snapshots are overwritten in turn.
  /// </summary>
  protected int globalsId = 0;
  /// <summary>
  /// Full paths of temporary files written by this app, deleted by DeleteTmpFiles during Dispose.
  /// </summary>
  protected AlfaStrArray tmpFiles = new AlfaStrArray();
  protected string userButtonPicture = "";
  private GPPersonalInfoTopic? persInfoTopic;
  private ChatBotClient? chatBot;
  private HelpBotClient? helpBot;
  private FeedbackBotClient? feedbackBot;
  private VisibleResponseClient? visibleResponseBot;
  private CheckFeedbackObjectBotClient? checkFeedbackObjectBot;
  private GuidedNavigationClient? guidedNavClient;
  private AlfaMastheadClient? mastheadClient;
  /// <summary>
  /// Resolved through ms on every access, so it follows a ModelSource replaced through the setter.
  /// </summary>
  private IServiceProvider _serviceProvider => ms.ServiceProvider;
  internal SubViewsArray SubViews => this._subViews;

  public DeviceClientType DeviceClient { get; set; } = DeviceClientType.Browser;

  internal Breadcrumb Breadcrumb { get; private set; } = new Breadcrumb();

  /// <summary>
  /// Secondary views outside CurrentView. Reset clears them together with the current view;
  /// TraverseChildObjects includes their objects, while GetChildObjects does not.
  /// </summary>
  private SubViewsArray _subViews = new SubViewsArray();
  protected ContentAreaBase? _currentContentArea;

  /// <summary>
  /// Turns on the general view map and registers this app as ms.PresentationApp before initializing
  /// the solution, so code run by Solution.Init can already find the app. The help, feedback,
  /// same-object feedback, guided navigation and masthead clients are then created against the same
  /// model source. The visible-response bot is created later by CreateVisibleResponseBot.
  /// </summary>
  public AlfaPresentationApp(AlfaModelSource aMS)
  {
    this.ms = aMS;
    this.ms.ViewManager.UseViewMap = true;
    this.ms.ViewManager.CreateGeneralViewMap();
    this.ms.PresentationApp = this;
    this.ms.Solution.Init();

    this.helpBot = HelpBotClient.Create(this.ms);

    this.feedbackBot = FeedbackBotClient.Create(this.ms);

    this.checkFeedbackObjectBot = CheckFeedbackObjectBotClient.Create(this.ms);

    this.guidedNavClient = GuidedNavigationClient.Create(this.ms);

    this.mastheadClient = AlfaMastheadClient.Create(this.ms);

    runTimeId = AlfaViewManager.GetNextRuntimeID();
  }

  /// <summary>
  /// Creates the visible-response client with the current WebAppMode and DebugMode values, so it
  /// has to be called after those properties are set.
  /// </summary>
  public void CreateVisibleResponseBot()
  {
    visibleResponseBot = VisibleResponseClient.Create(ms, this.WebAppMode, DebugMode);
  }

  /// <summary>
  /// Disposes the current view and sub-views via Reset, deletes temporary files, then disposes the
  /// feedback, visible-response and help clients; the other clients held by the app are not
  /// disposed here.
  /// </summary>
  public virtual void Dispose()
  {
    this.Reset();
    this.DeleteTmpFiles();

    if (this.feedbackBot != null)
      this.feedbackBot.Dispose();

    if (this.visibleResponseBot != null)
      this.visibleResponseBot.Dispose();

    if (this.helpBot != null)
      this.helpBot.Dispose();
  }
  
  /// <summary>
  /// Root view currently shown. It is replaced through SetCurrentView, which disposes the old view,
  /// or set directly by CreateErrorView.
  /// </summary>
  public AlfaView? CurrentView { get; private set; }

  public void ClearSubViews()
  {
    this._subViews.Reset();
  }

  /// <summary>
  /// Disposes the current view before dropping it and clears the sub-views; every view switch made
  /// through SetCurrentView passes through here.
  /// </summary>
  public virtual void Reset()
  {
    if (this.CurrentView != null)
    {
      this.CurrentView.Dispose();
      this.CurrentView = null;
    }
    ClearSubViews();
  }

  /// <summary>
  /// Besides Reset, clears the solution's current business function, which CreateBookmark and
  /// CreateHelpEntries would otherwise still read.
  /// </summary>
  protected void DisposeFunction()
  {
    this.Reset();
    this.ms.Solution.CurrentFunction = null;
  }

  /// <summary>
  /// Collects every presentation object under the current view and asks each AlfaView among them to
  /// save its settings; does nothing when no view is shown.
  /// </summary>
  public void SaveSettings()
  {
    if (this.CurrentView == null)
      return;
    
    var anArray = new PresentationObjectArray();
     
    this.CurrentView.GetChildObjects(anArray);
     
    for (int i = 0; i < anArray.Count; i++)
    {
      if (anArray[i] is AlfaView)
        ((AlfaView)anArray[i]).SaveSettings();
    }
  }

  public Hashtable SettingsHash
  {
    get { return this.settingsHash; }
  }

  public AppViewMode ViewMode
  {
    get { return this.viewMode; }
    set { this.viewMode = value; }
   }

  public AppClientType AppClientType
  {
    get { return this.appClientType; }
    set { this.appClientType = value; }
  }

  public AlfaViewTestMode TestMode
  {
    get { return this.testMode; }
    set { this.testMode = value; }
   }

  public AlfaWebAppMode WebAppMode
  {
    get { return this.webAppMode; }
    set { this.webAppMode = value; }
  }

  public bool DebugMode
  {
    get { return this.bDebugMode; }
    set { this.bDebugMode = value; }
  }

  /// <summary>
  /// IsIncludedView, IsSecondaryView and RestoreSettings always read false, and BaseReference and
  /// ContextReference below always read empty; their setters discard the value.
  /// </summary>
  public bool IsIncludedView
  {
    get { return false; }
    set { }
  }

  public bool IsSecondaryView
  {
    get { return false; }
    set { }
  }

  public bool RestoreSettings
  {
    get { return false; }
    set { }
  }

  public AlfaReference BaseReference
  {
    get { return AlfaReference.Empty; }
    set { }
  }

  public AlfaReference ContextReference
  {
    get { return AlfaReference.Empty; }
    set { }
  }

  public IPresentationObject Activator
  {
    get { return activator; }
    set { activator = value; }
  }

  public int DataCulture
  {
    get { return this.dataCulture; }
    set { this.dataCulture = value; }
  }

  public AlfaModelSource ModelSource
  {
    get { return this.ms; }
    set { this.ms = value; }
   }

  public string Id
  {
    get { return this.id; }
    set { this.id = value; }
  }

  public AlfaGlobalVars Globals { get { return this.globals; } }

  /// <summary>
  /// The app is the root of the presentation tree, so Parent always reads null and the setter
  /// discards the value.
  /// </summary>
  public IPresentationObject? Parent
  {
    get { return null; }
    set { }
  }

  public AlfaCore.AppBookMark ExternalBookmark
  {
    get { return externalBookmark; }
    set { externalBookmark = value; }
  }

  public bool IsInitialized
  {
    get { return this.bInitialized; }
  }

  public AlfaButton MainToolBar
  {
    get { return this.mainToolBar; }
  }

  public AlfaStrArray HelpEntries
  {
    get { return this.helpEntries; }
  }

  public bool IsObjectView
  {
    get { return isObjectView; }
  }

  public AlfaServerStatus ServerStatus
  {
    get { return serverStatus; }
  }

  public AlfaCore.GPStartPageBase StartGuidePage
  {
    get { return this.startGuidePage; }
  }

  /// <summary>
  /// True while an express-view bookmark is set, that is from InitExternalAccess until a
  /// ChangeUserProfile clears it.
  /// </summary>
  public bool IsExpressView
  {
    get
    {
      if (this.externalBookmark != null)
        return true;      
      return false;
    }
  }

  public BroadcastMsg? BroadcastMessage
  {
    get { return this.broadcastMessage; }
    set { this.broadcastMessage = value; }
  }

  public AlfaCore.UrlSecurityMode UrlSecurityMode
  {
    get { return this.urlSecurityMode; }
    set { this.urlSecurityMode = value; }
  }

  /// <summary>
  /// Relative path written by CreateUserButtonPicture; empty when the user has no picture.
  /// </summary>
  public string UserButtonPicture { get { return this.userButtonPicture; } }

  /// <summary>
  /// Copies the current view's globals into a new snapshot stamped with the current time, stores it
  /// under the next globals key and returns that key; returns null when there is no view or the
  /// globals have no keys. Keys cycle: with globalsId at 50 the snapshot gets "50" and the counter
  /// becomes 51, and the next call resets it to 0 and reuses "0".
  /// </summary>
  public string SaveGlobals()
  {
    if (this.globalsId > 50)
      this.globalsId = 0;

      if (this.CurrentView != null)
      {
        AlfaGlobalVars aGlobals = this.CurrentView.Globals;

        // A snapshot is only stored when there is something to restore; otherwise
        // ExecuteNavigationEvent builds its navigation link with a null key.
        if (aGlobals.HasKeys)
        {
          string sKey = (this.globalsId++).ToString();
          AlfaGlobalVars aNewGlobals = new AlfaGlobalVars(sKey);
          aNewGlobals.Time = DateTime.Now;
          aNewGlobals.Set(aGlobals);
          this.globalsHash[sKey] = aNewGlobals;
            
          return sKey;
        }
      }

      return null;
  }

  /// <summary>
  /// Same snapshot logic for an explicit view; the counter is wrapped before the null check, so a
  /// null view can still reset it to 0.
  /// </summary>
  public string SaveGlobals(AlfaView aView)
  {
    if (this.globalsId > 50)
      this.globalsId = 0;

    if ( aView == null )
      return null;

    AlfaGlobalVars aGlobals = aView.Globals;
    if (aGlobals.HasKeys)
    {
      string sKey = (this.globalsId++).ToString();
      AlfaGlobalVars aNewGlobals = new AlfaGlobalVars(sKey);
      aNewGlobals.Time = DateTime.Now;
      aNewGlobals.Set(aGlobals);
      this.globalsHash[sKey] = aNewGlobals;

      return sKey;
    }

    return null;
  }

  /// <summary>
  /// Hashtable returns null for an unknown key, so this returns null for a key that was never saved
  /// or was removed; a key reused after the counter wraps returns the newer snapshot.
  /// </summary>
  public AlfaGlobalVars GetGlobals(string aKey)
  {
    return (AlfaGlobalVars)this.globalsHash[aKey];
  }

  public void RemoveGlobals(string aKey)
  {
    this.globalsHash.Remove(aKey);
  }

  /// <summary>
  /// Drops the views and clears the solution's view scheme and current function, leaving app fields
  /// such as curViewScheme and globals untouched.
  /// </summary>
  public void ClearUser()
  {
    this.Reset();
    this.ms.Solution.CurrentViewScheme = null;
    this.ms.Solution.CurrentFunction = null;
  }
  
  /// <summary>
  /// Stores the culture id returned by the multi-culture manager's check rather than the requested
  /// one, so a requested id that the manager maps differently is replaced by its result.
  /// </summary>
  public void SetDataCulture(int newCulture)
  {
    this.dataCulture = this.ms.MultiCultureManager.CheckDataCulture(newCulture);
  }

  public GPPersonalInfoTopic PersInfoTopic { get { return this.persInfoTopic; } }

  public ChatBotClient ChatBot { get { return this.chatBot; } }

  public HelpBotClient HelpBot { get { return this.helpBot; } }

  public FeedbackBotClient FeedbackBot { get { return this.feedbackBot; } }

  public CheckFeedbackObjectBotClient CheckFeedbackObjectBot { get { return this.checkFeedbackObjectBot; } }

  public VisibleResponseClient VisibleResponseBot { get { return this.visibleResponseBot; } }

    public GuidedNavigationClient GuidedNavClient { get { return this.guidedNavClient; } }

    public AlfaMastheadClient MastheadClient { get { return this.mastheadClient; } }

  public AlfaPresentationApp? MainApp { get; internal set; }

  AlfaActionInfo IPresentationObject.ActivatorAction { get; set; }

  /// <summary>
  /// Reset disposes the previous view and clears the sub-views before the new view becomes current,
  /// so a caller must not keep using the old view afterwards.
  /// </summary>
  public void SetCurrentView(AlfaView aView)
  {
    this.Reset();
    this.CurrentView = aView;
  }

  /// <summary>
  /// Always allows relogin, so CreateUserMenu adds a Logout entry for every non-expert user.
  /// </summary>
  public bool AllowRelogin()
  {
    return true;
  }

  // IPresentationObject
  public void GetParentObjects(PresentationObjectArray anArray)
  {
    anArray.Add(this);
  }

  /// <summary>
  /// Lists the app itself first, then whichever of the chat, help, feedback and visible-response
  /// clients exist, then everything under the current view. Sub-views and the same-object feedback,
  /// guided navigation and masthead clients are not listed, so searches and menus built on this
  /// list do not see them.
  /// </summary>
  public void GetChildObjects(PresentationObjectArray anArray)
  {
    anArray.Add(this);
    if (this.chatBot != null)
      anArray.Add(this.chatBot);

    if (this.helpBot != null)
      anArray.Add(this.helpBot);

    if (this.feedbackBot != null)
      anArray.Add(this.feedbackBot);

    if (this.visibleResponseBot != null)
      anArray.Add(this.visibleResponseBot);

    if (this.CurrentView != null)
      this.CurrentView.GetChildObjects(anArray);
  }

  // IPresentationObject
  public IEnumerable<IPresentationObject> TraverseChildObjects()
  {
    yield return this;

    if (this.chatBot != null)
      yield return this.chatBot;

    if (this.helpBot != null)
      yield return this.helpBot;

    if (this.feedbackBot != null)
      yield return this.feedbackBot;
    
    if (this.visibleResponseBot != null)
      yield return this.visibleResponseBot;

    if (this.CurrentView != null)
    {
      foreach (var childPO in this.CurrentView.TraverseChildObjects())
        yield return childPO;
    }

    if (this.SubViews != null)
    {
      var subViewList = this.SubViews.GetAllViews(false);

      foreach (var subView in subViewList)
      {
        foreach (var childPO in subView.TraverseChildObjects())
          yield return childPO;
      }
    }
  }

  /// <summary>
  /// Searches only the GetChildObjects list, so objects that live only in sub-views are not found
  /// and null is returned.
  /// </summary>
  public IPresentationObject? FindObjectById(string anId)
  {
    PresentationObjectArray pObjects = new PresentationObjectArray();
    this.GetChildObjects(pObjects);
    return pObjects.FindByID(anId);
  }

  /// <summary>
  /// Never reports equality, not even with itself.
  /// </summary>
  public bool IsEqual(object anObj)
  {
    return false;
  }

  public void SetId(string anId)
  {
  }

  /// <summary>
  /// Appends this app's id on its own line, indented four spaces per level, then lets the current
  /// view append its tree one level deeper. For level 0 and id "12", the text gains "12\r\n" and
  /// the view's lines start with four spaces.
  /// </summary>
  public virtual string WriteId(string aStr, int level)
  {
    aStr += new string(' ', level * 4) + this.id + "\r\n";

    if (this.CurrentView != null)
      aStr = this.CurrentView.WriteId(aStr, level + 1);

    return aStr;
  }

  public void RescanObject()
  {
    this.CurrentView?.RescanObject();
  }

  public void PreprocessEvent(PrideRen.PresentationEvent e)
  {
    _ = e.ActionInfo;
  }

  public virtual void ExecuteEvent(PrideRen.PresentationEvent e)
  {
  }

  public virtual void ExecuteTreeEvent(PrideRen.PresentationEvent e)
  {
  }

  public virtual void ExecuteAfterEditEvent(PrideRen.PresentationEvent e, bool bRes)
  {
  }

  /// <summary>
  /// Turns a navigation event into a new current view. Settings of the outgoing view are saved
  /// before Reset disposes it, and a requested profile change is checked first: a denied profile
  /// produces an error view instead of the target. Otherwise the event type chooses how the view is
  /// built. The finally block runs even when building throws: it updates the profile menu selection
  /// and, when the event carries a bookmark URL or a pending navigation, saves the view globals and
  /// adds a navigate-URL response part.
  /// </summary>
  public void ExecuteNavigationEvent(PrideRen.PresentationEvent e)
  {
    // Timings around each phase are written to the debug log.
    var before = DateTime.UtcNow;

    this.SaveSettings();
    this.Reset();

    var before2 = DateTime.UtcNow.Subtract(before);    
    LogHelper.WriteDebug(LogSubjects.Report, $"ExecuteNavigationEvent (1) {before2.TotalSeconds} seconds");

    // Instance caching is switched on for the whole build and switched off again in the finally
    // block.
    this.ms.CacheInstancesTmp = true;
    AlfaView aView = null;
    
    try
    {
      if (e.HtmlOperation != null)
      {
        // Returns whether access is allowed, whether the operation asks for a different profile,
        // and that profile's name.
        var (bCheckResult, bChanegeProfile, sProfile) = AlfaHtmlOperation.CheckProfileAccess(this.ms, e.HtmlOperation);

        if (!bCheckResult)
        {
          string sError = string.Format(Tr.Translate("You do not have access to the requested user profile \"{0}\". Please contact your system administrator if you have issues with access to a user profile."), sProfile);
          // The error view becomes CurrentView, and because aView is no longer null the switch
          // below is skipped.
          aView = this.CreateErrorView(sError);
        }
        else if(bChanegeProfile)
        {
          // ChangeUserProfile rebuilds the app from the new profile before the target view is
          // created.
          this.ChangeUserProfile(sProfile);
        }
      }

      if (aView == null)
      {
        before = DateTime.UtcNow;
        switch (e.Type)
        {
          case PresentationEventType.Navigate_BookmarkDesktop:
            {
              this.Reset();
              this.CreateBookmarkDesktopView();
              break;
            }
          case PresentationEventType.Navigate_OpenBookmark:
            {
              AlfaReference refStr = new AlfaReference(e.HtmlOperation.Target);
              // Navigates to the bookmark held in the bookmark field, which CheckBookmarkExists
              // set earlier, and copies its URL to the event so that the finally block issues a
              // navigation to it.
              this.NavigateToPersistentBookMark(this.bookmark);
              e.BookmarkUrl = bookmark.BookmarkUrl;
              break;
            }
          case PresentationEventType.Navigate_OpenWorkSpace:
          case PresentationEventType.Navigate_OpenGraphicView:
          case PresentationEventType.Navigate_OpenObjectView:
          case PresentationEventType.Navigate_OpenReportView:
          case PresentationEventType.Navigate_OpenGuidedDataView:
          case PresentationEventType.Navigate_OpenDataWorkbench:
          case PresentationEventType.Navigate_ExpandDesigner:
          case PresentationEventType.Design_CustomizeReport:
          case PresentationEventType.Design_RunApplication:
            {
              // All direct view types share one path: the profile's view scheme is re-applied and
              // the operation string is turned into a view by CreateCurrentViewFromString, using
              // the fixed objView id.
              this.ms.Solution.SetCurrentViewScheme(this.curViewScheme);
              AlfaHtmlOperation anOper = e.HtmlOperation;

              var target = new AlfaReference(anOper.Target);
              // An object view with no target reference gets its base reference from a query that
              // AlfaObjectView derives from the view string.
              if (e.Type == PresentationEventType.Navigate_OpenObjectView && AlfaReference.IsNullOrEmpty(target))
                target = AlfaObjectView.TryGetBaseReferenceByQuery(this.ms, anOper.View);

              try
              {
                this.CreateCurrentViewFromString(
                  anOper: anOper,
                  anId: OperationIdKey.objView.ToString(),
                  aBaseRef: target,
                  aTestMode: e.TestMode,
                  actionInfo: e.ActionInfo
                );
              }
              finally
              {
                // The external value hash is only needed while the view is built, so it is cleared
                // from the new view whether or not creation succeeded.
                if (this.CurrentView != null)
                  this.CurrentView.ExternalValueHash = null;
              }
            }
            break;
          case PresentationEventType.Navigate_Explorer:
            {
              // Short-term rights are cleared before an explorer or a business function is opened,
              // so access is evaluated afresh.
              this.ms.RightsManager.ClearShortTermHash();
              this.ms.Solution.SetCurrentViewScheme(this.curViewScheme);
              AlfaHtmlOperation anOper = e.HtmlOperation;
              AlfaExplorerDef anExplDef = this.ms.ViewManager.GetExplorerDef(anOper.Target);

              // An explorer name that no longer resolves aborts with an AlfaException; the finally
              // block still runs.
              if (anExplDef == null)
                throw new AlfaException(AlfaError.COMMAND_DIRECTOR_VIEW_NOT_EXISTS, Tr.Translate("The explorer does no longer exist."));

              this.CreateViewFromDefinition(anExplDef, anOper.ContextArgs, AlfaReference.Empty);
            }
            break;
          case PresentationEventType.Navigate_BusinessFunction:
            {
              this.ms.RightsManager.ClearShortTermHash();
              this.ms.Solution.SetCurrentViewScheme(this.curViewScheme);

              AlfaHtmlOperation anOper = e.HtmlOperation;
              AlfaBFunction aFun = this.ms.ViewManager.GetBusinessFunctionDef(anOper.Target);

              if (aFun == null)
                throw new AlfaException(string.Format(Tr.Translate(AlfaError.COMMAND_DIRECTOR_FUNCTION_NOT_EXISTS), anOper.Target));

              // Admin-only functions are refused when the current profile is not an admin profile;
              // with no user or no profile this check is skipped.
              if (aFun.RestrictToAdminProfiles && this.ms.User != null && this.ms.User.CurrentProfile != null && !this.ms.User.CurrentProfile.IsAdmin)
                throw new AlfaException(Tr.Translate("Your current user profile does not permit navigating to the selected business function."));

              // With ValidateAccess set, the function must be among the user's executable
              // functions, otherwise a login exception with ACCESS_FORBIDDEN is raised.
              if (aFun.ValidateAccess && this.ms.User != null && !this.ms.User.ExecutableFunctions.Contains(aFun.Name))
                throw new AlfaLoginException(AlfaError.ACCESS_FORBIDDEN);

              // Usage is recorded before the view is created, so a function whose view fails to
              // build is still counted.
              this.ms.PresUsageManager.RegisterBFunction(aFun.Name);
              this.CreateViewFromFunction(aFun, anOper);
            }
            break;
        }
      }
    }
    finally
    {
      before2 = DateTime.UtcNow.Subtract(before);
      LogHelper.WriteDebug(LogSubjects.Report, $"ExecuteNavigationEvent (2) {before2.TotalSeconds} seconds");
       
      before = DateTime.UtcNow;
      this.ms.CacheInstancesTmp = false;

      var urlManager = this.ms.ServiceProvider.GetRequiredService<AlfaCore.AlfaUrlManager>();
      AlfaReference? selectedBookmark = null;
      // The event argument, when present, is read as a bookmark link; an empty reference becomes
      // null, so the menu selection does not look for a bookmark.
      if (e != null && e.Arg != null)
      {
        selectedBookmark = PrideRen.Helpers.BookmarksHelper.GetBookmarkRef(e.Arg.ToString(), urlManager);
        selectedBookmark = selectedBookmark.IsEmpty ? null : selectedBookmark;
      }
      
      // Marks the profile menu entry that matches the new current view, or clears the selection
      // when no view was created.
      this.SetNavMenuSelection(ms.User.CurrentProfile.Menu, selectedBookmark);
      
      before2 = DateTime.UtcNow.Subtract(before);
      LogHelper.WriteDebug(LogSubjects.Report, $"ExecuteNavigationEvent (3) {before2.TotalSeconds} seconds");
      
      // Only events that carry a bookmark URL or request a pending navigation produce a navigate
      // response; all others just leave the new CurrentView in place.
      if ( !string.IsNullOrEmpty(e.BookmarkUrl) || e.PendingNavigation == true )
      {
        // The globals of the new view are saved so that the link built when there is no bookmark
        // URL can hand them to the target view; the key is null when there are none.
        string globalsKey = this.SaveGlobals();

        var navigateUrl = "";

        if (!string.IsNullOrEmpty(e.BookmarkUrl))
        {
          navigateUrl = e.BookmarkUrl;
          // A bookmark URL with no navigation target set (Partial, the default) opens in the same window.
          if (e.NavigationTarget == NavigationTargetOptions.Partial)
            e.NavigationTarget = NavigationTargetOptions.SameWindow;
        }
        else
          navigateUrl = ApplicationLinkFactory.CreateViewNavigationLink(ms, e.ActionInfo, globalsKey);

        // The navigate model is added to the event's response parts with the event's navigation
        // target.
        var navResponseModel = PrideRen.NextGen.NavigateUrlModelFactory.Create(null, e.NavigationTarget, navigateUrl);
        e.ResponseParts.Add(navResponseModel);
      }
    }
  }

  /// <summary>
  /// Resolves the bookmark for a reference into the bookmark field and reports whether its target
  /// still exists; an unknown class returns false together with whatever bookmark the field already
  /// held.
  /// </summary>
  public (bool, AlfaCore.AppBookMark) CheckBookmarkExists(AlfaReference refStr)
  {
    bool bCheckResult = false;

    AlfaCore.AlfaClass aClass = ModelSource.FindClassById(refStr.ClassId);

    if(aClass == null)
      return (bCheckResult, bookmark);

    // Collaboration and TeamsCollaboration objects carry their bookmark as XML in their
    // ObjectBookmark value; other references are read as stored bookmarks.
    if (aClass.Name.Equals("Collaboration") || aClass.Name.Equals("TeamsCollaboration"))
      bookmark = GetCollaborationBookmark(refStr);
    else
      bookmark = AppBookMarkManager.ReadBookmark(this.ms, refStr);
    
    bCheckResult = this.CheckBookmarkExist(bookmark);

    return (bCheckResult, bookmark);
  }

  /// <summary>
  /// Builds a one-control graphic view that shows the message as static text 1000 wide. It becomes
  /// CurrentView directly, without Reset, and is initialized without loading data.
  /// </summary>
  private AlfaView CreateErrorView(string error)
  {
    var viewDef = new AlfaViewDef();
    viewDef.Type = AlfaViewDef.Types.GraphicView;
    viewDef.Name = "ErrorView";
    viewDef.Caption = Tr.Translate("Error");

    var control = new AlfaControlDef();
    control.Type = "StaticText";
    control.Caption = error;
    control.Name = "StaticTextErrorMessage";
    control.Width = 1000;
    viewDef.Controls.Add(control);

    AlfaView errView = new AlfaView(this.ms, "err_v");
    errView.SetViewDef(viewDef);

    this.CurrentView = errView;
    errView.InitWithoutGetData();
    errView.CompleteInit();
    return errView;
  }

  /// <summary>
  /// Returns null when the instance is missing, has no ObjectBookmark text, or the text cannot be
  /// read as bookmark XML; read errors are only written to the debug log.
  /// </summary>
  private AlfaCore.AppBookMark GetCollaborationBookmark(AlfaReference aRef)
  {    
    var aInst = ms.GetActualInstance(aRef);

    if (aInst == null)
      return null;

    var v = ms.Context.GetStrValue(aInst, "ObjectBookmark");

    if (string.IsNullOrEmpty(v))
      return null;

    try
    {
      AlfaCore.AppBookMark bm = new AlfaCore.AppBookMark();
      bm.ReadXml(this.ms, v);

      return bm;
    }
    catch (Exception ex)
    {
      LogHelper.WriteDebug(LogSubjects.All, ex.Message, ex);
      return null;
    }
  }

  /// <summary>
  /// Non-throwing check used by CheckBookmarkExists: returns false when the bookmark's target
  /// definition is gone or its type is unknown. Explorer bookmarks whose function is a custom
  /// explorer are checked against the generated definition rather than a stored explorer.
  /// </summary>
  public bool CheckBookmarkExist(AlfaCore.AppBookMark bm)
  {
    AlfaBFunction aFun = null;

    bool bCheckResult = true;

    // An empty function name leaves aFun null; only the explorer and business function cases use
    // it.
    if (bm.Function != "")
    {
      aFun = this.ms.ViewManager.GetBusinessFunctionDef(bm.Function);
    }

    switch (bm.BookmarkType)
    {
      case BookmarkType.Explorer:
      case BookmarkType.SelectorBasedObjectView:
        {
          AlfaExplorerDef aExplDef = null;

          if (aFun != null && aFun.FunctionType == BusinessFunctionType.CustomExplorer)
          {
            aExplDef = (AlfaExplorerDef)this.GetCustomFunctionObjectDef(aFun);
          }
          else
          {
            aExplDef = this.ms.ViewManager.GetExplorerDef(bm.Explorer);
          }

          if (aExplDef == null)
          {
            bCheckResult = false;
          }
        }
        break;


      case BookmarkType.Report:
        {
          AlfaReport aReport = this.ms.ReportManager.GetReport(bm.ReportReference);

          if (aReport == null)
          {
            bCheckResult = false;
          }
        }
        break;
      
      case BookmarkType.ObjectView:
        AlfaObjectViewDef objViewDef = this.ms.ViewManager.GetObjectViewDef(bm.View);

        if (objViewDef == null)
        {
          bCheckResult = false;
        }
        break;
      
      case BookmarkType.GraphicView:
        // Graphic view names may carry a configuration suffix; only the plain view name from the
        // parse result is looked up, with a fallback to start views.
        string sViewname = AlfaObjectView.ParseViewNameForConfiguration(bm.View, AlfaViewType.GraphicView).Item1;
        if(GetGraphicViewDefForNavigation(this.ms, sViewname)==null)
          bCheckResult = false;
        break;
      
      case BookmarkType.DataWorkbench:
        if (this.ms.DataWorkbenchManager.GetDataWorkbench(bm.View) == null)
        {
          bCheckResult = false;
        };
        break;
      
      // A business function bookmark is not merely checked: the function's view is created as
      // CurrentView, a navigation link is stored in BookmarkUrl, and the result stays true.
      case BookmarkType.BusinessFunction:
        AlfaHtmlOperation anOper = new AlfaHtmlOperation();
        anOper.Type = PresentationEventType.Navigate_BusinessFunction;
        anOper.View = aFun.Name;
        anOper.SubType = AlfaViewType.Workflow;
        anOper.ContextArgs = bm.ContextArgs;
        this.CreateViewFromFunction(aFun, anOper);

        bm.BookmarkUrl = ApplicationLinkFactory.CreateViewNavigationLink(ms, anOper);
        break;

      case BookmarkType.GuidedDataView:
        if (this.ms.ViewManager.GetGuidedDataViewDef(bm.View) == null) 
        {
          bCheckResult = false;
        };
        break;
      // Any other bookmark type counts as missing.
      default:
        bCheckResult = false;
        break;
    }

    return bCheckResult;
  }

  /// <summary>
  /// Throwing counterpart used before opening a stored bookmark: a missing bookmark raises
  /// InvalidBookmarkException, and a bookmark older than version 5 is upgraded in place first.
  /// </summary>
  public void CheckBookmark(AlfaReference aRef)
  {
    AlfaCore.AppBookMark bm = AppBookMarkManager.ReadBookmark(this.ms, aRef);

    if (bm == null)
      throw new InvalidBookmarkException(Tr.Translate("Invalid bookmark."));

    if (bm.Version < 5)
      bm.UpgradeBookmarkTo50(this.ms);

    CheckBookmark_50(bm);
  }

  /// <summary>
  /// Each known type checks its target definition and, except for explorers, that the base object
  /// still exists; failures throw InvalidBookmarkException with a translated reason. Business
  /// function and guided data view bookmarks are not among the accepted types here and fail with
  /// INVALID_BOOKMARK_002.
  /// </summary>
  public void CheckBookmark_50(AlfaCore.AppBookMark bm)
  {
    AlfaBFunction aFun = null;

    if (bm.Function != "")
    {
      aFun = this.ms.ViewManager.GetBusinessFunctionDef(bm.Function);
    }

    string invBookmark = Tr.Translate("Invalid bookmark."); 

    switch (bm.BookmarkType)
    {
      case BookmarkType.Explorer:
      case BookmarkType.SelectorBasedObjectView:
        {
          AlfaExplorerDef aExplDef = null;

          if (aFun != null && aFun.FunctionType == BusinessFunctionType.CustomExplorer)
          {
            aExplDef = (AlfaExplorerDef)this.GetCustomFunctionObjectDef(aFun);
          }
          else
          {
            aExplDef = this.ms.ViewManager.GetExplorerDef(bm.Explorer);
          }

          if (aExplDef == null)
            throw new InvalidBookmarkException(AlfaError.INVALID_BOOKMARK_001, invBookmark + " " + Tr.Translate("The explorer does no longer exist."));
        }
        break;


      case BookmarkType.Report:
        {
          AlfaReference rptRef = new AlfaReference(bm.ReportReference);
          AlfaReport aReport = this.ms.ReportManager.GetReport(rptRef);

          if (aReport == null)
            throw new InvalidBookmarkException(AlfaError.INVALID_BOOKMARK_001, invBookmark + " " + Tr.Translate("The report no longer exists."));
            
          this.CheckBookmarkBaseReference(bm.BaseReference, invBookmark);
        }
        break;

      case BookmarkType.DataWorkbench:
        if (this.ms.DataWorkbenchManager.GetDataWorkbench(bm.View) == null)
          throw new InvalidBookmarkException(AlfaError.INVALID_BOOKMARK_001, invBookmark + " " + Tr.Translate("The workbench no longer exists."));
        this.CheckBookmarkBaseReference(bm.BaseReference, invBookmark);
        break;

      case BookmarkType.ObjectView:
        AlfaObjectViewDef objViewDef = this.ms.ViewManager.GetObjectViewDef(bm.View);

        if (objViewDef == null)
          throw new InvalidBookmarkException(AlfaError.INVALID_BOOKMARK_001, invBookmark + " " + Tr.Translate("The object view no longer exists."));

        this.CheckBookmarkBaseReference(bm.BaseReference, invBookmark);
        break;
      
      case BookmarkType.GraphicView:
        // The view name is used as stored, without stripping a configuration suffix.
        string sViewname = bm.View;
        if (GetGraphicViewDefForNavigation(this.ms, sViewname) == null)
          throw new InvalidBookmarkException(AlfaError.INVALID_BOOKMARK_001, invBookmark + " " + Tr.Translate("View does not exist any longer."));        
        this.CheckBookmarkBaseReference(bm.BaseReference, invBookmark);
        break;
      default:
        throw new InvalidBookmarkException(AlfaError.INVALID_BOOKMARK_002, invBookmark + " " + Tr.Translate("Unknown report type."));
    }
  }
  
  /// <summary>
  /// Validates a bookmark base reference string. An empty reference passes, and an unknown class
  /// throws INVALID_BOOKMARK_003. For a class with a table and a non-negative instance id, the
  /// object is selected from the database and INVALID_BOOKMARK is thrown when no row comes back.
  /// </summary>
  private void CheckBookmarkBaseReference(string aRefStr, string invBookmark)
  {
    AlfaReference aRef = new AlfaReference(aRefStr);

    if (aRef.IsEmpty)
      return;

    AlfaCore.AlfaClass aClass = this.ms.FindClassById(aRef.ClassId);

    if (aClass == null)
      throw new InvalidBookmarkException(AlfaError.INVALID_BOOKMARK_003, invBookmark + " " + Tr.Translate("Base object class no longer exists."));

    // Negative instance ids and classes without a table are accepted without a database lookup.
    if(aRef.InstanceId < 0 || !aClass.HasTable)
      return;

    AlfaSelectSql sql = new AlfaSelectSql(aClass.Name, aRef, "");
    
    if (AlfaCore.AlfaDataSet.IsNullOrEmpty(this.ms.GetDataSet(sql)))
      throw new InvalidBookmarkException(AlfaError.INVALID_BOOKMARK, invBookmark + " " + Tr.Translate("Base object no longer exists."));      
  }
  
  /// <summary>
  /// Rebuilds the app for a profile. It resets the views, clears the current view scheme and
  /// function, gives the app a new runtime id, makes the profile current and applies its view
  /// scheme, then resolves the start guide page from the main runtime project. Returns true, or
  /// throws PrideRenException when the profile cannot be found.
  /// </summary>
  public virtual bool CreateFromProfile(string aProfileName, bool bCreateGuidePageView)
  {
    this.startGuidePage = null;
    this.bInitialized = true;
    id = AlfaViewManager.GetNextRuntimeID().ToString();

    this.Reset();
    
    this.ms.Solution.CurrentViewScheme = null;
    this.ms.Solution.CurrentFunction = null;

    AlfaViewManager aViewMgr = this.ms.ViewManager;
    AlfaUserProfile aProfile = ms.User.CurrentProfile;
    
    // Expert users keep their current profile whatever name is passed; other users load the named
    // profile when it differs from the current one.
    if (!this.ms.User.IsExpert)
    {
      if (this.ms.User.CurrentProfile.Name != aProfileName)
        aProfile = this.ms.UserManager.ReadProfile(aProfileName);
    }

    if (aProfile == null)
      throw new PrideRenException(String.Format(Tr.Translate("The user profile {0} does not exist."), aProfileName));
    
    // The profile becomes the user's current profile before the view scheme and start page are
    // derived from it.
    this.ms.UserManager.SetUserCurrentProfile(this.ms.User, aProfile);

    this.ms.Solution.SetCurrentViewScheme(aProfile.ViewScheme);
    this.curViewScheme = aProfile.ViewScheme;
      
    string sStartPage = "";
      
    if (string.IsNullOrEmpty(aProfile.GuidePage))
    {
      sStartPage = this.solutionStartPage;
      if (this.gpVersion == 310)
        sStartPage += ".html";
    }
      
    // Get start page
    AlfaCore.GPProject mainProject = this.ms.GPManager.MainRuntimeProject;
    // The start page may be null; only a non-null page gets the app's URL security mode copied to
    // its project.
    this.startGuidePage = AlfaCore.GPProject.GetStartPageByProfile(this.ms, aProfile, mainProject);

    if (this.startGuidePage != null)
    {
      ((GPDesignerNode)this.startGuidePage).Project.SecMode = urlSecurityMode;
    }
      
    return true;
  }

  /// <summary>
  /// Re-resolves only the start guide page for the user's current profile, without the reset and
  /// profile switch that CreateFromProfile performs.
  /// </summary>
  public void CreateGudePageMenuFromProfile()
  {
    AlfaUserProfile aProfile = ms.User.CurrentProfile;
            
    // Get start page
    AlfaCore.GPProject mainProject = this.ms.GPManager.MainRuntimeProject;
    this.startGuidePage = AlfaCore.GPProject.GetStartPageByProfile(this.ms, aProfile, mainProject);
  }

  /// <summary>
  /// Handles a request to join a profile listed by GetProfilesForRequest. A self-administered
  /// profile is assigned at once and the event is turned into an info message. Any other profile
  /// gets a PROFILE_REQUEST instance, and the event is turned into a Workflow_Create action using
  /// the profile's workflow template. Returns whether the profile was self-administered, not
  /// whether the assignment succeeded.
  /// </summary>
  public bool RequestProfile(PresentationEvent ev, AlfaReference aProfileRef)
  {
    if (this.ms.User.Reference.IsEmpty)
      throw new AlfaSolutionException(Tr.Translate("User not found"));

    // Invalidates the profile cache so the check below runs against fresh data; a profile that is
    // no longer requestable, or that the user already has, is rejected.
    this.profileLastUpdate = DateTime.MinValue;
    AlfaDataSet ds = this.GetProfilesForRequest();
    
    if (AlfaDataSet.IsNullOrEmpty(ds))
      throw new AlfaSolutionException(Tr.Translate("Request for user profile for the selected user profile is no longer possible."));
    
    // The row is found by the profile reference; -1 means the profile was filtered out or is not
    // active.
    int iRow = ds.Rows.IndexOf(aProfileRef);

    if (iRow == -1)
      throw new AlfaSolutionException(Tr.Translate("Request for user profile for the selected user profile is no longer possible."));

    this.profileLastUpdate = DateTime.MinValue;
    bool bSelfAdmin = ds.GetBool(iRow,"SELFADMIN");
    string sProfileName = ds.GetString(iRow,"NAME");

    bool bRes = false;

    if (bSelfAdmin)
    {
      // The relation is added inside an in-memory transaction that is committed only when bRes
      // reached true.
      this.ms.StartInMemoryTransaction(true);
      try
      {
        this.ms.AddRelation(this.ms.User.Reference, "PROFILES", aProfileRef);
        bRes = true;
        ev.Sender = this;
        ev.Type = PresentationEventType.Message_Show;
        string sMsg = string.Format(Tr.Translate("You have been assigned to the user profile {0}."), sProfileName);
        ev.EventMessage = new EventMessage(sMsg, MessageType.Info, QuanoLix.MessageBoxButtons.OK);
      }
      finally
      {
        this.ms.EndInMemoryTransaction(bRes);
        // The profile is added to ExecutableProfiles; GetProfilesForRequest filters executable
        // profiles out, so it no longer appears in later request lists.
        AlfaCore.AlfaUserProfileInfo aProfileInfo = new AlfaCore.AlfaUserProfileInfo();
        aProfileInfo.Name = sProfileName;
        aProfileInfo.Reference = ds[iRow].Reference;
        this.ms.User.ExecutableProfiles.Add(aProfileInfo);
      }
    }
    else
    {
      // The request path needs the PROFILE_REQUEST class, a workflow template name on the profile
      // row and a template that can be read; any missing piece throws before a transaction is
      // opened.
      AlfaCore.AlfaClass aClass = this.ms.FindClassByName("PROFILE_REQUEST");
      if (aClass == null)
        throw new PrideRenException(Tr.Translate("Not supported functionality."));
      
      string sWorkflowTemplate = ds.GetString(iRow, "WORKFLOW");
      if (string.IsNullOrEmpty(sWorkflowTemplate))
        throw new AlfaSolutionException(Tr.Translate("The workflow template is not defined."));
      
      AlfaCore.AlfaWorkflowTemplate aTemplate = AlfaCore.AlfaWorkflowManager.ReadFromDatabase(this.ms, sWorkflowTemplate);
      if (aTemplate == null)
        throw new AlfaSolutionException(Tr.Translate("Workflow template has not been found."));

      this.ms.StartInMemoryTransaction(true);
      bRes = false;
      try
      {
        AlfaCore.AlfaInstance instance = this.ms.CreateInstance(aClass);
        instance.PutValue("Name", string.Format(Tr.Translate("User {0} requests assignment to the user profile '{1}'"), this.ms.GetUserTrackingName(), ds.GetString(iRow, "NAME")));
        instance.PutValue("PROFILE", aProfileRef);
        instance.PutValue("USER", this.ms.User.Reference);

        AlfaButton btn = new AlfaButton();
        btn.Operation = ButtonOperation.Workflow_Create;
        // The workflow info marks the workflow as internal and asks for both the workflow and the
        // artifact to be deleted; it is attached to the button tag and to the action info.
        AlfaWorkflowInfo aInfo = new AlfaWorkflowInfo(aTemplate, true);
        aInfo.DeleteArtifact = true;
        aInfo.DeleteWorkflow = true;
        aInfo.Internal = true;
        btn.Tag = aInfo;
        
        // The event is rewritten into a single-selection Workflow_Create action on the request
        // instance, with the profile as the selection, and a rescan is requested.
        ev.Sender = this;
        ev.Type = PresentationEventType.Action;
        ev.SubType = btn.Operation;
        ev.ButtonId = btn.Id;
        ev.ActionInfo = new AlfaActionInfo(btn);
        ev.ActionInfo.Instance = instance;
        ev.ActionInfo.Button.ApplyTo = "SingleSelection";
        ev.ActionInfo.Button.Tag = aTemplate;
        ev.ActionInfo.WorkflowInfo = aInfo;
        ev.ActionInfo.SelectorInfo.Selection.Add(aProfileRef);
        ev.NeedRescan = true;
        bRes = true;
      }
      finally
      {
        this.ms.EndInMemoryTransaction(bRes);
      }    
    }    
    return bSelfAdmin;
  }
  
  /// <summary>
  /// Opens the view behind a business function. Standard, Object and Member functions take their
  /// first item as a view link, or the matching Explorer item when the operation names another
  /// explorer, and branch on the link's view type; custom functions get a generated explorer
  /// definition. Graphic, report, workbench and expand designer views are built from the operation
  /// string, and object and guided data views return right after that. The remaining paths create
  /// the view from a definition and set its caption from the function.
  /// </summary>
  public void CreateViewFromFunction(AlfaBFunction aFun, AlfaHtmlOperation anOper)
  {
    // The function becomes the solution's current function first, so bookmarks and help entries
    // created for the new view refer to it.
    this.ms.Solution.CurrentFunction = aFun;
    string contextArgs = anOper.ContextArgs;

    object oDef = null;
    string vPrefix = "BusinessFunction:";

    if (aFun.Name.StartsWith(vPrefix))
    {
      vPrefix = "";
    }

    if (aFun.FunctionType == BusinessFunctionType.Standard || aFun.FunctionType == BusinessFunctionType.Object ||
      aFun.FunctionType == BusinessFunctionType.Member)
    {
      // A function without items has no view to open and is rejected.
      if (aFun.Items.Count == 0)
        throw new PrideRenException(string.Format(Tr.Translate("The function {0} is invalid."), aFun.Name));
      
      string viewName = aFun.Items[0] as string;

      // For an explorer operation whose argument differs from its target, the item "Explorer:"
      // plus the argument is used when the function lists it; otherwise the first item stays.
      if (anOper.SubType == AlfaViewType.Explorer && anOper.Target != anOper.Argument)
      {
        var itemIndex = aFun.Items.IndexOf("Explorer:" + anOper.Argument);

        if (itemIndex != -1)
          viewName = aFun.Items[itemIndex] as string;
      }

      var aViewDefType = AlfaViewType.None;

      // ParseViewLink returns the view type and may rewrite viewName by reference. A link that
      // fails to parse is only logged and leaves the type None, which ends in the unknown-function
      // exception below.
      try
      {
        aViewDefType = AlfaObjectDef.ParseViewLink(ref viewName);
      }
      catch (Exception ex)
      {
        LogHelper.WriteDebug(LogSubjects.All, ex.Message, ex);
      }

      // The operation's view is set to the resolved name because CreateCurrentViewFromString
      // builds the view from the operation.
      anOper.View = viewName;
      switch (aViewDefType)
      {
        case AlfaViewType.GraphicView:
          AlfaViewDef aViewDef = this.ms.ViewManager.GetGraphicViewDef(viewName);

          // A missing or excluded definition is reported as ACCESS_FORBIDDEN with the name that
          // was asked for.
          if (aViewDef == null || this.ms.Solution.IsViewExcluded(aViewDef))
          {
            throw new AlfaException(AlfaError.ACCESS_FORBIDDEN, string.Format(Tr.Translate("Access to graphic view '{0}' is denied."), aViewDef == null ? viewName: aViewDef.Name));
          }

          anOper.Type = PresentationEventType.Navigate_OpenGraphicView;
          // After this break oDef is still null, so CreateViewFromDefinition below returns without
          // change and only the caption rule is applied to the view created here; the same holds
          // for the report, workbench and expand designer cases.
          this.CreateCurrentViewFromString(anOper, aViewDef.RunTimeIdStr);
          break;
        case AlfaViewType.Report:
          AlfaReport aReport = this.ms.ReportManager.GetReport(viewName);

          if (aReport == null)
          {
            throw new AlfaException(AlfaError.ACCESS_FORBIDDEN, string.Format(Tr.Translate("Report '{0}' not found."), aReport == null ? viewName : aReport.Name));
          }

          anOper.Type = PresentationEventType.Navigate_OpenReportView;
          this.CreateCurrentViewFromString(anOper, aReport.ViewDef.RunTimeIdStr);
          break;

        case AlfaViewType.DataWorkbench:
          anOper.Type = PresentationEventType.Navigate_OpenDataWorkbench;
          // Workbench and expand designer views get a unique id from a new guid, since no
          // definition runtime id is at hand here.
          this.CreateCurrentViewFromString(anOper, "RunTimeIdStr_" + AlfaGuid.New());
          break;

        case AlfaViewType.ExpandDesigner:
          anOper.Type = PresentationEventType.Navigate_ExpandDesigner;
          this.CreateCurrentViewFromString(anOper, "RunTimeIdStr_" + AlfaGuid.New());
          break;

        case AlfaViewType.ObjectView:
          AlfaObjectViewDef aObjDef = this.ms.ViewManager.GetObjectViewDef(viewName);
          
          if (aObjDef == null || this.ms.Solution.IsViewExcluded(aObjDef))
          {
            throw new AlfaException(AlfaError.ACCESS_FORBIDDEN, string.Format(Tr.Translate("Access to object view '{0}' is denied."), aObjDef == null ? viewName : aObjDef.Name));
          }

          // The base reference comes from a query encoded in the view string and may be empty.
          AlfaReference aBaseRef = AlfaObjectView.TryGetBaseReferenceByQuery(this.ms, anOper.View);

          anOper.Type = PresentationEventType.Navigate_OpenObjectView;
          this.CreateCurrentViewFromString(anOper, aObjDef.RunTimeIdStr, aBaseRef);
          // Returns before function usage is registered and before the caption is set, so an
          // object view keeps its own caption; the guided data view case does the same.
          return;
        case AlfaViewType.Application:
          AlfaAppDef aAppDef = this.ms.ViewManager.GetApplicationDef(viewName);
          
          if (aAppDef == null || this.ms.Solution.IsViewExcluded(aAppDef))
          {
            throw new AlfaException(AlfaError.ACCESS_FORBIDDEN, string.Format(Tr.Translate("Access to application '{0}' is denied."),aAppDef==null ? viewName : aAppDef.Name));
          }
          // Application and explorer definitions are wrapped in a generated view definition by
          // CreateViewFromDefinition below.
          oDef = aAppDef;
          vPrefix = "Application:";
          break;
        case AlfaViewType.Explorer:
          AlfaExplorerDef aExplDef = this.ms.ViewManager.GetExplorerDef(viewName);

          if (aExplDef == null || this.ms.Solution.IsViewExcluded(aExplDef))
          {
            throw new AlfaException(AlfaError.ACCESS_FORBIDDEN, string.Format(Tr.Translate("Access to explorer '{0}' is denied."), aExplDef == null ? viewName : aExplDef.Name));
          }

          oDef = aExplDef;          
          vPrefix = "Explorer:";
          break;
        case AlfaViewType.GuidedDataView:

          GuidedDataViewDef aGuidedDataDef = this.ms.ViewManager.GetGuidedDataViewDef(viewName);
          
          if (aGuidedDataDef == null || this.ms.Solution.IsViewExcluded(aGuidedDataDef))
          {
            throw new AlfaException(AlfaError.ACCESS_FORBIDDEN, string.Format(Tr.Translate("Access to guided data view '{0}' is denied."), aGuidedDataDef == null ? viewName : aGuidedDataDef.Name));
          }

          anOper.Type = PresentationEventType.Navigate_OpenGuidedDataView;
          this.CreateCurrentViewFromString(anOper, aGuidedDataDef.RunTimeIdStr);
          return;
        default:
          throw new AlfaException(AlfaError.ACCESS_FORBIDDEN, String.Format(Tr.Translate("Unknown function type '{0}'."), viewName));
      }
    }
    else
    {
      // Every other function type goes through GetCustomFunctionObjectDef, which throws unless the
      // function is a custom explorer.
      oDef = this.GetCustomFunctionObjectDef(aFun);
    }

    if (aFun != null)
    {
      // Usage is tracked per user for today's date.
      this.ms.UserActivityTracking.RegisterFunction(aFun, this.ms.User, DateTime.Today);
    }

    this.CreateViewFromDefinition(oDef, contextArgs, AlfaReference.Empty);

    // A data workbench keeps its own caption and only receives the function caption when it has
    // none; every other view is captioned with the translated function caption.
    if (this.CurrentView.IsDataWorkbench)
    {
      if (string.IsNullOrEmpty(this.CurrentView.Caption))
        this.CurrentView.Caption = Tr.TranslateMM(aFun.Caption);
    }
    else
      this.CurrentView.Caption = Tr.TranslateMM(aFun.Caption);
    
  }

  /// <summary>
  /// Builds an explorer definition at runtime from a custom explorer function. Nodes come from the
  /// function's XML, and the report assembly and class from a freshly loaded report manager; a
  /// GetExplorerNodes method bound to OnGetSubNodes is attached. The runtime id "CustomExplorer_"
  /// plus the function's runtime id ties the generated view ids to the function.
  /// </summary>
  private object GetCustomFunctionObjectDef(AlfaBFunction aFun)
  {
    if (aFun.FunctionType == BusinessFunctionType.CustomExplorer)
    {
      AlfaExplorerDef aExplDef = new AlfaExplorerDef();

      aExplDef.ContextClass = "CntxExplorerRoot";
      aExplDef.Guid = AlfaGuid.New();
      aExplDef.RunTimeId = "CustomExplorer_" + aFun.RunTimeId;

      // A new report manager is read from the database on each call to supply the assembly name
      // and the explorer report class.
      AlfaReportManager repMgr = new AlfaReportManager(this.ms);
      repMgr.ReadFromDatabaseForRuntime();

      // Unreadable XML is logged and leaves the definition without nodes rather than failing.
      try
      {
        ExplorerDef expDef = new ExplorerDef();
        expDef.ReadXml(aFun.XmlDef);
        aExplDef.Nodes.Set(expDef.Nodes);
      }
      catch (Exception ex)
      {
        LogHelper.WriteDebug(LogSubjects.All, ex.Message, ex);
      }

      aExplDef.AssemblyName = repMgr.Assembly;
      aExplDef.AssemblyClass = repMgr.ExplorerReportAssemblyClass;
      aExplDef.XmlDef = aFun.XmlDef;
      aExplDef.HasObjectView = true;
      aExplDef.HasRescanButton = true;

      aExplDef.HelpIndex = aFun.HelpIndex;
      aExplDef.Caption = Tr.TranslateMM(aFun.Caption);
      aExplDef.ExplorerType = ExplorerType.Explorer;
      aExplDef.Name = aFun.Name;
      
      AlfaMethod beforeGenMeth = new AlfaMethod("GetExplorerNodes", "OnGetSubNodes");
      aExplDef.Methods.Add(beforeGenMeth);
      return aExplDef;
    }
    
    throw new PrideRenException(Tr.Translate("Invalid custom function type"));
  }
  
  /// <summary>
  /// Turns a graphic view, application or explorer definition into the current view; any other
  /// object, including null, leaves the app unchanged. Application and explorer definitions are
  /// first wrapped into a view definition with a single fill-docked control.
  /// </summary>
  protected void CreateViewFromDefinition(object aDef, string aContextArgs, AlfaReference aBaseRef)
  {
    AlfaViewDef aViewDef = null;
    AlfaViewType aViewType = AlfaViewType.None;

    if (aDef is AlfaViewDef)
    {
      aViewDef = (AlfaViewDef)aDef;
      aViewType = AlfaViewType.GraphicView;
    }

    if (aDef is AlfaAppDef)
    {
      aViewDef = this.CreateAppViewDef((AlfaAppDef)aDef);
      aViewType = AlfaViewType.Application;
    }
      
    if (aDef is AlfaExplorerDef)
    {
      var aExplDef = aDef as AlfaExplorerDef;
      aViewDef = this.CreateExplorerViewDef(aExplDef);
      aViewType = AlfaViewType.Explorer;
    }
    
    if (aViewDef == null)
      return;

    AlfaView alView = new AlfaView(this.ms, aViewDef, aViewDef.RunTimeIdStr);
    alView.SetBaseReference(aBaseRef);
    alView.OriginalBaseReference = aBaseRef;
    alView.ContextArgs = aContextArgs;
    alView.Parent = this;
    // Each new view gets the next globals derived from the app's root globals.
    alView.Globals = this.globals.CreateNext("GraphicView");
    alView.Init();
    alView.ViewChanged = true;
    alView.ViewType = aViewType;
    

    if (alView != null)
    {
      alView.Caption = Tr.TranslateMM(aViewDef.Caption);
      alView.SubCaption = "";

      // A header is shown only for a non-empty caption. Application and explorer views never get
      // one, and neither does a view containing a bookmark desktop, which shows its content in the
      // header.
      if (alView.Caption != "")
        alView.HasHeader = true;

      if(alView.ViewType == AlfaViewType.Application || alView.ViewType == AlfaViewType.Explorer)
        alView.HasHeader = false;

      // views that show content in the header (bookmarkdesktop)
      var subObjects = new PresentationObjectArray();
      alView.GetChildObjects(subObjects);
      if (subObjects.FindFirstByType(typeof(AlfaBookmarkDesktop).ToString()) != null)
        alView.HasHeader = false;
    }

    // SetCurrentView disposes the previous view only now, after the new view is fully initialized.
    this.SetCurrentView(alView);
  }

  /// <summary>
  /// Wraps an application in a temporary view definition named "Tmp_Application_" plus the
  /// application name. The runtime id is the application's runtime id followed by that name, so
  /// runtime id "A1" and application "Sales" give "A1Tmp_Application_Sales".
  /// </summary>
  protected AlfaViewDef CreateAppViewDef(AlfaAppDef anAppDef)
  {
    AlfaViewDef aViewDef = new AlfaViewDef();
    aViewDef.Name = "Tmp_Application_" + anAppDef.Name;
    aViewDef.RunTimeId = anAppDef.RunTimeId + aViewDef.Name;
    aViewDef.HelpFile = anAppDef.HelpFile;
    aViewDef.HelpIndex = anAppDef.HelpIndex;
    aViewDef.Caption = anAppDef.Caption;

    var control = new AlfaControlDef();
    control.Name = "Tmp_App_Control";
    control.Type = "Presentation";
    control.SubType = "Application";
    control.Source = anAppDef.Name;
    control.Dock = "Fill";

    aViewDef.Controls.Add(control);

    return aViewDef;
  }

  /// <summary>
  /// Wraps an explorer definition in a temporary view definition named with ExplorerViewPrefix,
  /// copying the bookmark and express-view permissions, help and caption, and keeps the explorer
  /// definition as OwnerTag. The single control is an Explorer or a SelectorBasedObjectView
  /// presentation depending on the explorer type; any other type yields a view definition without
  /// controls.
  /// </summary>
  protected AlfaViewDef CreateExplorerViewDef(AlfaExplorerDef anExplDef)
  {
    AlfaViewDef aViewDef = new AlfaViewDef();
    aViewDef.Name = this.GetRuntimeExplorerViewName(anExplDef.Name);
    aViewDef.RunTimeId = anExplDef.RunTimeId + aViewDef.Name;
    aViewDef.OwnerTag = anExplDef;    
    
    aViewDef.CanCreateBookmark = anExplDef.CanCreateBookmark;
    aViewDef.CanCreateExpressView = anExplDef.CanCreateExpressView;

    aViewDef.HelpFile = anExplDef.HelpFile;
    aViewDef.HelpIndex = anExplDef.HelpIndex;
    aViewDef.Caption = anExplDef.Caption;

    if (anExplDef.ExplorerType == ExplorerType.Explorer)
    {
      AlfaControlDef control = new AlfaControlDef();
      control.Name = "Tmp_Explorer_Control";
      control.Type = "Presentation";
      control.SubType = "Explorer";
      control.Source = anExplDef.Name;
      control.Dock = "Fill";
      control.TagObject = anExplDef;
      aViewDef.Controls.Add(control);
    }

    if (anExplDef.ExplorerType == ExplorerType.SelectorBasedObjectView)
    {
      AlfaControlDef control = new AlfaControlDef();
      control.Name = "Tmp_Selector_Control";
      control.Type = "Presentation";
      control.SubType = "SelectorBasedObjectView";
      control.Source = anExplDef.Name;
      control.Dock = "Fill";
      aViewDef.Controls.Add(control);
    }

    return aViewDef;
  }

  private string GetRuntimeExplorerViewName(string explDefName)
  {
    return ExplorerViewPrefix +  explDefName;
  }

  /// <summary>
  /// Replace removes every occurrence of the prefix, not only a leading one.
  /// </summary>
  private string GetExplorerNameFromViewName(string aViewName)
  {
    return aViewName.Replace(ExplorerViewPrefix, "");
  }

  private bool IsRuntimExplorerView(string aViewName)
  {    
    return aViewName.StartsWith(ExplorerViewPrefix);
  }

  /// <summary>
  /// Builds the bookmark desktop as a one-control view with a one-pixel border in the scheme's
  /// dataset border color, makes it current, and then resolves its standard, custom and automated
  /// help.
  /// </summary>
  public void CreateBookmarkDesktopView()
  {
    AlfaViewDef aViewDef = new AlfaViewDef();
    aViewDef.Name = "Tmp_BookmarkDesktopView";
    aViewDef.RunTimeId = AlfaViewManager.GetNextRuntimeID().ToString();
    aViewDef.Caption = Tr.Translate("Bookmark Desktop");
    aViewDef.HelpIndex = "BookmarkDesktop.html";
    aViewDef.CanCreateBookmark = false;
    aViewDef.CanCreateExpressView = false;


    AlfaControlDef control = new AlfaControlDef();
    control.Name = "BookmarkDesktop";
    control.Type = "Presentation";
    control.SubType = "BookmarkDesktop";
    control.Dock = "Fill";
    control.Style.BorderBottom = new AlfaBorderStyle(1, this.ms.GuiScheme.DataSetBorderColor);
    control.Style.BorderTop = new AlfaBorderStyle(1, this.ms.GuiScheme.DataSetBorderColor);
    control.Style.BorderLeft = new AlfaBorderStyle(1, this.ms.GuiScheme.DataSetBorderColor);
    control.Style.BorderRight = new AlfaBorderStyle(1, this.ms.GuiScheme.DataSetBorderColor);
    control.Style.Padding = new AlfaPadding(1);
    aViewDef.Controls.Add(control);
    
    this.CreateViewFromDefinition(aViewDef, "", AlfaReference.Empty);

    // Standard help is resolved from help file and index only when the definition shows standard
    // help; otherwise the view gets an empty help file.
    if(aViewDef.StandardHelpVisible)
      this.CurrentView.HelpFile = AlfaHelpManager.GetHelpFile(this.ms, aViewDef.HelpFile, aViewDef.HelpIndex);
    else
      this.CurrentView.HelpFile = "";

    // A custom help link is kept only when it resolves to a well-formed absolute URI; anything
    // else leaves the custom help empty.
    string customHelpFile = aViewDef.CustomHelpIndex;
    customHelpFile = AlfaHelpManager.CreateUrlFromUserCustomHelpLink(this.ms, customHelpFile);
    if (!string.IsNullOrEmpty(customHelpFile) && Uri.IsWellFormedUriString(customHelpFile, UriKind.Absolute))
    {
      this.CurrentView.CustomHelpFile = customHelpFile;
    }
    else
      this.CurrentView.CustomHelpFile = "";

    // Automated help passes through the same link resolution and then through the automated help
    // lookup; an empty result means no automated help.
    string automatedHelpFile = aViewDef.AutomatedHelpIndex;
    automatedHelpFile = AlfaHelpManager.CreateUrlFromUserCustomHelpLink(this.ms, automatedHelpFile);
    automatedHelpFile = AutomatedHelp.GetAutomatedHelpFile(this.ms, automatedHelpFile);
    if (!string.IsNullOrEmpty(automatedHelpFile))
    {
      this.CurrentView.AutomatedHelpFile = automatedHelpFile;
    }
    else
      this.CurrentView.AutomatedHelpFile = "";
  }

  /// <summary>
  /// Returns the next broadcast message the user has not acknowledged in this session. Returns null
  /// when broadcasting is off, when there is no named non-master user, or when nothing is left.
  /// Acknowledged references are removed from the data set before the first remaining row is taken,
  /// and Count tells how many remain, the returned one included.
  /// </summary>
  public BroadcastMsg GetBroadcastMessage()
  {
    if (!this.ms.Alias.Broadcasting)
      return null;

    if (this.ms.User == null || this.ms.User.Name == "" || this.ms.User.Type == UserType.Master)
      return null;

    AlfaDataSet ds = this.ms.GetBroadcastMessages(false);
    if (AlfaDataSet.IsNullOrEmpty(ds))
      return null;

    // Rows are removed from the end backwards so that removals do not shift indexes still to be
    // visited. For example, with rows 0 to 3 and row 1 acknowledged, rows 3, 2, 1 and 0 are
    // visited and only row 1 is removed.
    for (int i = ds.Count - 1; i >= 0; i--)
    {
      if (this.broadcastStore.ContainsKey(ds[i].Reference))
        ds.Rows.RemoveAt(i);
    }

    // With everything acknowledged, the displayed message is cleared as well.
    if (ds.Count == 0)
    {
      this.broadcastMessage = null;
      return null;
    }
      
    string msg = ds.GetString(0, "MESSAGE");
    bool bIsHtml = ds.GetBool(0, "IS_HTML");
    // HTML messages go through the sanitizer before display; plain text is kept as it is.
    msg = bIsHtml ? Microsoft.Security.Application.Sanitizer.GetSafeHtmlFragment(msg) : msg;
    BroadcastMsg aMsg = new BroadcastMsg(msg, ds[0].Reference, ds.GetDate(0, "CREATION_DATE"), bIsHtml);
    aMsg.Count = ds.Count;
    this.broadcastMessage = aMsg;
    return aMsg;
  }

  /// <summary>
  /// Records that the user disabled a broadcast message by creating an ALFA_BROADCAST_DISABLED
  /// instance. Nothing happens when that class does not exist or a row for this user and message
  /// already exists. Creation errors are logged and the in-memory transaction is ended without
  /// commit.
  /// </summary>
  public void DisableBroadcastMessage(AlfaReference aRef)
  {
    AlfaCore.AlfaClass aClass = ms.FindClassByName("ALFA_BROADCAST_DISABLED");

    if (aClass != null)
    {
      string strSql = "SELECT 1 FROM ALFA_BROADCAST_DISABLED WHERE A_USER = '" + ms.User.Reference + "' AND A_REF = '" + aRef + "'";
      var dsAux = ms.GetDataSetSql(strSql);
      if(dsAux != null && dsAux.Count > 0)
        return;

      ms.StartInMemoryTransaction(true);
      bool bRes = false;

      try
      {
        AlfaCore.AlfaInstance aInst = ms.CreateInstance(aClass);
        aInst.PutValue("DISABLED_DATE", DateTime.Now);
        aInst.PutValue("A_USER", ms.User.Reference);
        aInst.PutValue("A_REF", aRef);
        bRes = true;
      }
      catch (Exception ex)
      {
        LogHelper.WriteDebug(LogSubjects.All, ex.Message, ex);
      }
      finally
      {
        ms.EndInMemoryTransaction(bRes);
      }
    }
  }

  /// <summary>
  /// Acknowledges a message for this session, so GetBroadcastMessage skips it, and clears the
  /// displayed message.
  /// </summary>
  public void CommitBroadcastMessage(AlfaReference aRef)
  {
    this.broadcastStore[aRef] = aRef;
    this.broadcastMessage = null;
  }

  /// <summary>
  /// Acknowledges a message and displays a replacement in its place.
  /// </summary>
  public void ReloadBroadcastMessage(AlfaReference aRef, BroadcastMsg newMessage)
  {
    this.broadcastStore[aRef] = aRef;
    this.broadcastMessage = newMessage;
  }

  /// <summary>
  /// Temporary relative path of the default start page; with solutionStartPage "SolutionStartPage"
  /// it is the temporary path followed by "SolutionStartPage.html".
  /// </summary>
  public string GetDefaultGuidePageFileName()
  {
    return AlfaRunTimeEnv.TmpRelativePath + this.solutionStartPage + ".html";
  }

  /// <summary>
  /// Builds a view for a guide page navigator item: every GPTopic, with its included topics,
  /// contributes a "View" presentation control when its included object is a graphic view or a
  /// report. Views are reset first, so an item without such objects leaves no current view; any
  /// error is only logged.
  /// </summary>
  public void CreateGuidePageView(AlfaCore.GPNavigatorItem anItem)
  {
    try
    {
      if (anItem == null)
        return;

      this.Reset();
      AlfaViewDef aViewDef = new AlfaViewDef();
      
      List<AlfaCore.GPTopic> aTopics = new List<GPTopic>();

      for (int i = 0; i < anItem.Topics.Count; i++)
      {
        GPTopicBase topicBase = anItem.Topics[i];
        
        if(topicBase is AlfaCore.GPTopic)
        {
          // Included topics are flattened into one list; other topic kinds are ignored.
          List<GPTopic> topicList = (topicBase as AlfaCore.GPTopic).GetAllTopicsWithIncludedObects();
          if(topicList.Count > 0)
            aTopics.AddRange(topicList);                        
        }
      }

      for (int i = 0; i < aTopics.Count; i++)
      {
        AlfaCore.GPTopic aTopic = aTopics[i];
        string sObjName = aTopic.GetIncludedObjectString();
        string auxObjName = sObjName;
        // ParseViewLink works on a copy so that the control keeps the full link as its source.
        AlfaViewType aObjType = AlfaObjectDef.ParseViewLink(ref auxObjName);

        if (aObjType == AlfaViewType.GraphicView || aObjType == AlfaViewType.Report)
        {
          AlfaControlDef control = new AlfaControlDef();
          control.Source = sObjName;
          // Controls are numbered by topic index, so skipped topics leave gaps; for example,
          // topics 0 and 2 as views give gp_ctrl_0 and gp_ctrl_2.
          control.Name = "gp_ctrl_" + i.ToString(CultureInfo.InvariantCulture);
          control.Type = "Presentation";
          control.SubType = "View";
          control.TagObject = aTopic;

          aViewDef.Controls.Add(control);
        }
      }

      if (aViewDef.Controls.Count > 0)
      {
        AlfaView alView = new AlfaView(this.ms, aViewDef, "GP_View");
        alView.Init();
        this.SetCurrentView(alView);
      }
    }
    catch (Exception ex)
    {
      LogHelper.WriteDebug(LogSubjects.All, ex.Message, ex);
    }  
  }

  /// <summary>
  /// Reads the stored bookmark XML and its guid for a reference; the reference and guid are
  /// assigned before ReadXml runs.
  /// </summary>
  public AlfaCore.AppBookMark GetBookmarkByReference(AlfaReference aRef)
  {
    string guid = null;
    string xmlDef = AppBookMarkManager.GetBookmarkContent(this.ms, aRef, out guid);

    AlfaCore.AppBookMark bm = new AlfaCore.AppBookMark();
    bm.BookmarkRef = aRef;
    bm.Guid = guid;
    bm.ReadXml(this.ms, xmlDef);

    return bm;
  }

  public AlfaCore.AppBookMark GetWebMessageByReference(AlfaReference aRef)
  {
    string guid = null;
    string xmlDef = AppBookMarkManager.GetWebMessageContent(this.ms, aRef,out guid);

    AlfaCore.AppBookMark bm = new AlfaCore.AppBookMark();
    bm.BookmarkRef = aRef;
    bm.Guid = guid;
    bm.ReadXml(this.ms, xmlDef);

    return bm;
  }

  /// <summary>
  /// Looks a web message up by guid; the guid is assigned after ReadXml, so the bookmark ends with
  /// the guid that was asked for.
  /// </summary>
  public AlfaCore.AppBookMark GetWebMessageByGuid(string aGuid)
  {
    AlfaReference aRef;
    string xmlDef = AppBookMarkManager.GetWebMessageContent(this.ms, aGuid, out aRef);

    AlfaCore.AppBookMark bm = new AlfaCore.AppBookMark();
    bm.BookmarkRef = aRef;
    bm.ReadXml(this.ms, xmlDef);
    bm.Guid = aGuid;

    return bm;
  }
  
  /// <summary>
  /// Picks the object for an express view bookmark from the current tree: first a view owned by a
  /// report, then the view of the first presentation selector, then the last AlfaView in the list.
  /// Returns null when there is no current view.
  /// </summary>
  public AlfaCore.AppBookMark CreateExpressViewBookmark()
  {
    if (this.CurrentView == null)
      return null;

    PresentationObjectArray pObjects = new PresentationObjectArray();
    this.GetChildObjects(pObjects);

    for (int i = 0; i < pObjects.Count; i++)
    {
      if (pObjects[i] is AlfaView)
      {
        AlfaView alView = (AlfaView)pObjects[i];
        if (alView.ViewDef.OwnerTag is AlfaReport)
        {
          return this.CreateBookmark(alView);
        }
      }
    }

    for (int i = 0; i < pObjects.Count; i++)
    {
      if (pObjects[i] is AlfaPresentationSelector)
      {
        AlfaView alView = ((AlfaPresentationSelector)pObjects[i]).View;
        return this.CreateBookmark(alView);
      }
    }
    
    for (int i = pObjects.Count - 1; i >= 0; i--)
    {
      if (pObjects[i] is AlfaView)
      {
        AlfaView alView = (AlfaView)pObjects[i];
        return this.CreateBookmark(alView);
      }
    }

    return null;
  }

  /// <summary>
  /// Picks the bookmark for the splash screen: the first report view that allows bookmarks,
  /// otherwise the last graphic view that is not itself a splash screen view and allows bookmarks;
  /// null when none qualifies.
  /// </summary>
  public AlfaCore.AppBookMark CreateSplashScreenBookmark()
  {
    AlfaCore.AppBookMark aRes = null;

    if (this.CurrentView == null)
      return aRes;

    PresentationObjectArray pObjects = new PresentationObjectArray();
    this.GetChildObjects(pObjects);

    for (int i = 0; i < pObjects.Count; i++)
    {
      if (pObjects[i] is AlfaView)
      {
        AlfaView alView = (AlfaView)pObjects[i];
        if (alView.ViewDef.OwnerTag is AlfaReport)
        {
          if (!alView.ViewDef.CanCreateBookmark)
            continue;

          aRes = this.CreateBookmark(alView);
          break;
        }
      }
    }

    if (aRes == null)
    {
      for (int i = pObjects.Count - 1; i >= 0; i--)
      {
        if (pObjects[i] is AlfaView)
        {
          AlfaView alView = (AlfaView)pObjects[i];
          if (alView.ViewType == AlfaViewType.GraphicView &&
            !AlfaPresentationSplashScreenBuilder.IsSplashScreenView(alView.Name))
          {
            if (alView.ViewDef == null || !alView.ViewDef.CanCreateBookmark)
              continue;

            aRes = this.CreateBookmark(alView);
            break;
          }
        }
      }
    }

    return aRes;
  }

  /// <summary>
  /// Creates the bookmarks for what is shown now, in priority order. A report view wins and is
  /// returned alone, unless it sits in an explorer on a stored object or on CntxExplorerRoot, in
  /// which case the explorer is bookmarked too. Without a report view, the first presentation
  /// selector's view is returned alone. Otherwise the last non-secondary view seen before any
  /// splash screen and the visible explorer or selector-based object view each give one bookmark. A
  /// given window size is copied into every bookmark.
  /// </summary>
  public AppBookMarkArray CreateBookmark(Size? aWindowSize = default, bool bGenerateDataOnlyInMemory = false)
  {
    AppBookMarkArray aRes = new AppBookMarkArray();

    // Null bookmarks are skipped, so the array only holds real results.
    void addToResult(AlfaCore.AppBookMark aBm)
    {
      if (aBm != null)
      {
        if (aWindowSize != null)
        {
          var aSize = aWindowSize.Value;
          aBm.PreferredViewHeight = aSize.Height;
          aBm.PreferredViewWidth = aSize.Width;
        }

        aRes.Add(aBm);
      }
    }

    AlfaCore.AlfaClass aClassDef = this.ModelSource.FindClassByName("CntxExplorerRoot");

    bool bHasBookmarkForExplView = false;

    PresentationObjectArray pObjects = new PresentationObjectArray();
    this.GetChildObjects(pObjects);

    AlfaView alView = null;
    AlfaPresentationObject aObjFromExpl = null;
    // Bookmark for currently selected report (and corresponding explorer).
    // Highest prioriry
    for (int i = 0; i < pObjects.Count; i++)
    {
      AlfaView aAV = pObjects[i] as AlfaView;
      if (aAV != null && !aAV.IsSecondaryView)
      {
        // A splash screen view stops the scan, so views listed after it are ignored.
        if (((AlfaView)pObjects[i]).ViewType == AlfaViewType.SplashScreen)
        {
          break;
        }

        alView = (AlfaView)pObjects[i];
        if (alView.ViewDef.OwnerTag is AlfaReport)
        {
          addToResult(this.CreateBookmark(alView, bGenerateDataOnlyInMemory));

          // The explorer case applies only when the report view's parent is an explorer and its
          // base reference points to a stored object or to the CntxExplorerRoot class; then the
          // loop stops and the explorer is bookmarked after the report.
          if (alView.Parent is AlfaPresentationExplorer && !AlfaReference.IsNullOrEmpty(alView.BaseReference) && alView.ViewDef.OwnerTag is AlfaReport)
          {
            if (alView.BaseReference.InstanceId >= 0 || alView.BaseReference.ClassId == aClassDef.Id)
            {
              bHasBookmarkForExplView = true;
              break;
            }
          }
          return aRes;
        }
      }
    }

    // Bookmark for object view
    if (!bHasBookmarkForExplView)
    {
      // The first presentation selector's view is bookmarked on its own and ends the method.
      for (int i = 0; i < pObjects.Count; i++)
      {
        if (pObjects[i] is AlfaPresentationSelector)
        {
          alView = ((AlfaPresentationSelector)pObjects[i]).View;
          addToResult(this.CreateBookmark(alView, bGenerateDataOnlyInMemory));
          return aRes;
        }
      }
    }

    // Last case: Explorer
    for (int i = pObjects.Count - 1; i >= 0; i--)
    {
      // Scanning from the end takes a view only if none was found before. It stops at the last
      // visible explorer with a right view, or at the last selector-based object view that shows
      // an object view.
      if (pObjects[i] is AlfaView && alView == null)
        alView = (AlfaView)pObjects[i];

      // Object from where the user has navigated. Really an explorer
      if (pObjects[i] is AlfaPresentationExplorer)
      {
        AlfaPresentationExplorer aExpl = (AlfaPresentationExplorer)pObjects[i];
        if (aExpl.RightView != null && aExpl.Visible)
        {
          aObjFromExpl = aExpl;
          break;
        }
      }

      if (pObjects[i] is SelectorBasedObjectView)
      {
        SelectorBasedObjectView aExpl = (SelectorBasedObjectView)pObjects[i];
        if (aExpl.ObjectView != null)
        {
          aObjFromExpl = aExpl;
          break;
        }
      }
    }

    // The view's bookmark is skipped when the view is secondary or the report case already
    // bookmarked it; an object view bookmark is added only when its object view definition still
    // exists.
    if (alView != null && !alView.IsSecondaryView && !bHasBookmarkForExplView)
    {
      var aBm = this.CreateBookmark(alView, bGenerateDataOnlyInMemory);
      if (aBm != null)
      {
        bool bAdd = true;
        if (aBm.BookmarkType == BookmarkType.ObjectView)
        {
          // Only add this bookmark if the object view definition exists
          bAdd = ms.ViewManager.GetObjectViewDef(aBm.View) != null;
        }
        if (bAdd)
          addToResult(aBm);
      }
    }

    if (aObjFromExpl != null)
    {
      addToResult(this.CreateBookmark(aObjFromExpl, bGenerateDataOnlyInMemory));
    }

    return aRes;
  }
  
  /// <summary>
  /// Fills a version 5 bookmark for one presentation object: culture, profile, view scheme, user
  /// and current function first, then type-specific fields for an explorer, a selector-based object
  /// view, a report view, an object view in a content area, or a graphic or workbench view. The
  /// finally block runs after every return: it adds the context instances, context value hash and
  /// context settings collected from the parent chain and from the objects below, then lets the
  /// object add its own data unless only in-memory data is wanted.
  /// </summary>
  public AlfaCore.AppBookMark CreateBookmark(AlfaPresentationObject anObject, bool bGenerateDataOnlyInMemory = false)
  {
    AlfaCore.AppBookMark aRes = new AlfaCore.AppBookMark();

    try
    {
      aRes.Version = 5;
      aRes.Culture = this.ms.MMCulture;
      aRes.Profile = this.ms.User.CurrentProfile.Name;

      if (this.ms.Solution.CurrentViewScheme != null)
        aRes.ViewScheme = this.ms.Solution.CurrentViewScheme.Name;

      aRes.User = this.ms.User.Reference;

      if (this.ms.Solution.CurrentFunction != null)
        aRes.Function = this.ms.Solution.CurrentFunction.Name;

      // For an explorer, the path of the selected node and the selected cockpit of its right-hand
      // object view are stored; a selected Profile tab is not stored as a cockpit.
      if (anObject is AlfaPresentationExplorer)
      {
        aRes.BookmarkType = BookmarkType.Explorer;
        AlfaPresentationExplorer aExpl = (AlfaPresentationExplorer)anObject;
        aRes.Explorer = aExpl.ExplorerDef.Name;
        aRes.Path = aExpl.GetSelectedNodeReferencePath();
        aRes.ViewCaption = Tr.TranslateMM(aExpl.ExplorerDef.Caption);
        aRes.Caption = aRes.ViewCaption;
        AlfaView rightView = aExpl.RightView;
        if (rightView != null && rightView.ObjectView != null)
        {
          AlfaButton aBtn = rightView.ObjectView.TabRoot.GetSelectedButton();
          if (aBtn != null && aBtn.View != "Profile")
            aRes.Cockpit = aBtn.Name;
        }

        aRes.CreateCaption = Tr.Translate("Create Bookmark to Target Explorer");

        return aRes;
      }

      // Selector-based object views also store the base reference of the object being shown.
      if (anObject is SelectorBasedObjectView)
      {
        aRes.BookmarkType = BookmarkType.SelectorBasedObjectView;
        SelectorBasedObjectView aExpl = (SelectorBasedObjectView)anObject;
        aRes.Explorer = aExpl.ExplorerDef.Name;

        if (aExpl.ObjectView != null)
        {
          aRes.BaseReference = aExpl.ObjectView.BaseReference.ToString();
        }
        
        aRes.ViewCaption = Tr.TranslateMM(aExpl.ExplorerDef.Caption);
        aRes.Caption = aRes.ViewCaption;
        AlfaView rightView = aExpl.RightView;
        if (rightView != null && rightView.ObjectView != null)
        {
          AlfaButton aBtn = rightView.ObjectView.TabRoot.GetSelectedButton();
          if (aBtn != null && aBtn.View != "Profile")
            aRes.Cockpit = aBtn.Name;
        }
        return aRes;
      }

      if (anObject is AlfaView)
      {
        AlfaView aView = (AlfaView)anObject;

        // Report bookmarks store the report reference, the view name, the base reference and the
        // translated report caption.
        if (aView.ViewDef.OwnerTag is AlfaReport)
        {
          aRes.BookmarkType = BookmarkType.Report;
          aRes.ReportReference = ((AlfaReport)aView.ViewDef.OwnerTag).Reference.ToString();
          aRes.View = aView.Name;
          aRes.BaseReference = aView.BaseReference.ToString();
          aRes.ViewCaption = Tr.TranslateMM(((AlfaReport)aView.ViewDef.OwnerTag).Caption);
          aRes.Caption = aRes.ViewCaption;
          
          PresentationObjectArray aPOs = new PresentationObjectArray();
          aView.GetChildObjects(aPOs);
          
          // The first collected entry is dropped before searching, so the search skips it. The
          // caption of the AlfaView found is appended after " >> ", and its base reference
          // replaces the report view's.
          aPOs.RemoveAt(0);
          
          AlfaView theView = (AlfaView)aPOs.FindFirstByType(typeof(AlfaView).ToString());
          
          if (theView != null)
          {
            if (theView.Caption != "")
              aRes.Caption = aRes.Caption + " >> " + theView.Caption;
            aRes.BaseReference = theView.BaseReference.ToString();
          }
          
          aRes.CreateCaption = Tr.Translate("Create Bookmark to Target View");
          return aRes;
        }

        // An object view shown in a content area is bookmarked under that object view's name. With
        // a selected tab it takes the object view's caption and the Create Favorite caption;
        // otherwise it takes the view's caption.
        if (aView.ObjectViewForContenArea != null)
        {
          aRes.BookmarkType = BookmarkType.ObjectView;
          aRes.BaseReference = aView.BaseReference.ToString();
          
          if (aView.ObjectViewForContenArea != null)
          {
            aRes.View = aView.ObjectViewForContenArea.Name;

            if (aView.ObjectViewForContenArea.TabRoot.GetSelectedButton() != null)
            {
              aRes.View = aView.ObjectViewForContenArea.Name;
              aRes.ViewCaption = Tr.TranslateMM(aView.ObjectViewForContenArea.Caption);
              aRes.Caption = aRes.ViewCaption;
              aRes.CreateCaption = Tr.Translate("Create Favorite");
              return aRes;
            }
          }
          else
            aRes.View = aView.Name;

          aRes.ViewCaption = Tr.TranslateMM(aView.Caption);
          aRes.Caption = aRes.ViewCaption;
          aRes.CreateCaption = Tr.Translate("Create Bookmark to Target View");
          return aRes;
        }

        // Graphic and workbench views also store the current page index and append the sub-caption
        // after " / ". A workbench stores the workbench definition name instead of the view name,
        // and both kinds keep the view itself in ViewObject.
        if (aView.ViewType == AlfaViewType.GraphicView || aView.ViewType == AlfaViewType.DataWorkbench)
        {
          aRes.IsDataWorkbench = aView.ViewType == AlfaViewType.DataWorkbench;
          aRes.BookmarkType = aView.ViewType == AlfaViewType.GraphicView ? BookmarkType.GraphicView : BookmarkType.DataWorkbench;
          aRes.BaseReference = aView.BaseReference.ToString();
          aRes.ViewCaption = Tr.TranslateMM(aView.Caption);
          aRes.Caption = aRes.ViewCaption;
          aRes.Page = aView.GetCurrentPageIndex();

          if (aView.SubCaption != "")
            aRes.Caption = aRes.Caption + " / " + aView.SubCaption;
          aRes.View = aView.IsDataWorkbench ? AlfaDataWorkbench.GetWorkbench(aView).Def.Name : aView.Name;
          aRes.ViewObject = aView;
          aRes.CreateCaption = Tr.Translate("Create Bookmark to Target View");

          return aRes;
        }
      }
    }
    finally
    {
      // Parents are visited from the last entry back to the first. Each AlfaView adds its context
      // instance and overwrites the context value hash, so the view at index 0 supplies the final
      // hash.
      PresentationObjectArray pOs = new PresentationObjectArray();
      anObject.GetParentObjects(pOs);

      for (int i = pOs.Count - 1; i >= 0; i--)
      {
        IPresentationObject aObj = pOs[i];
        if (aObj is AlfaView)
        {
          AlfaView aView = (AlfaView)aObj;
          if(aView.ContextInstance != null)
            aRes.ContextInstances.Adjoin(aView.ContextInstance);

          aRes.ContextValueHash = aView.ContextValueHash;
        }

        if (aObj is AlfaPresentationObject)
        {
          AlfaPresentationObject aPObj = (AlfaPresentationObject)aObj;
          // Context settings of each creator view are stored by key; later entries replace earlier
          // ones with the same key.
          if (aPObj.CreatorView != null)
          {
            var aCtx = aPObj.CreatorView.GetContextSettingsForBookmark();
            if(aCtx != null)
              aRes.Contexts[aCtx.Key] = aCtx.Value;
          }
        }
      }

      PresentationObjectArray pOs2 = new PresentationObjectArray();
      anObject.GetChildObjects(pOs2);

      // Starting at index 1 skips the first collected entry; for every other object, its creator
      // view adds context settings and its context instance.
      for (int i = 1; i < pOs2.Count; i++)
      {
        IPresentationObject aObj = pOs2[i];
        
        if (aObj is AlfaPresentationObject)
        {
          AlfaPresentationObject aPObj = (AlfaPresentationObject)aObj;
          if (aPObj.CreatorView != null)
          {
            var aCtx = aPObj.CreatorView.GetContextSettingsForBookmark();
            if (aCtx != null)
              aRes.Contexts[aCtx.Key] = aCtx.Value;

            if (aPObj.CreatorView.ContextInstance != null)
              aRes.ContextInstances.Adjoin(aPObj.CreatorView.ContextInstance);
          }
        }
      }

      // Note that this should happen AFTER storing the context instances, because this will affect the context instances!
      if (!bGenerateDataOnlyInMemory)
        anObject.OnCreateBookmark(aRes);
    }

    return aRes;
  }

  /// <summary>
  /// Turns bookmarks into links. Unless only in-memory data is wanted, each bookmark is stored as
  /// an "ExpressView" web message and the link is built from the message guid.
  /// </summary>
  public List<AppBookmarkLink> CreateBookmarkLinks(AppBookMarkArray bms, bool bGenerateDataOnlyInMemory = false)
  {
    List<AppBookmarkLink> links = new List<AppBookmarkLink>();

    foreach (AlfaCore.AppBookMark bm in bms)
    {
      AppBookmarkLink link = new AppBookmarkLink(bm);
      if (!bGenerateDataOnlyInMemory)
      {
        link.MsgGuid = AlfaCore.AppBookMarkManager.CreateWebMessage(this.ms, bm.Caption, bm.WriteXml(), "ExpressView");
        link.Link = this.ms.CreateExpressViewLink("WebMessage", link.MsgGuid);
      }
      links.Add(link);
    }
    return links;
  }

  /// <summary>
  /// Reads a stored bookmark and navigates to it, throwing InvalidBookmarkException when it cannot
  /// be read.
  /// </summary>
  public void NavigateToPersistentBookMark(AlfaReference aBookMarkRef)
  {
    AlfaCore.AppBookMark bm = AppBookMarkManager.ReadBookmark(this.ms, aBookMarkRef);

    if (bm == null)
      throw new InvalidBookmarkException(Tr.Translate("Invalid bookmark."));

    this.NavigateToPersistentBookMark(bm);
  }

  /// <summary>
  /// Bookmarks older than version 5 are upgraded in place before navigating.
  /// </summary>
  public void NavigateToPersistentBookMark(AlfaCore.AppBookMark bm)
  {
    if (bm.Version < 5)
      bm.UpgradeBookmarkTo50(this.ms);

    NavigateToBookmark_50(bm);
  }

  // Bookmark version 5.0
  public void NavigateToBookmark_50(AlfaCore.AppBookMark bm)
  {
    // Resolves a version 5 bookmark into a navigation. The bookmark's function becomes current and
    // is tracked, the entry point is recorded as web message or bookmark, and the view scheme is
    // applied. Explorer and business function bookmarks build their view here; the other types
    // only build a navigation URL into bm.BookmarkUrl for a later request. Context instances from
    // the bookmark are placed in memory while ReadContext is off, and ReadContext is restored
    // afterwards.
    AlfaBFunction aFun = null;

    if (bm.Function != "")
    {
      aFun = this.ms.ViewManager.GetBusinessFunctionDef(bm.Function);
      if (aFun != null)
      {
        this.ms.UserActivityTracking.RegisterFunction(aFun, this.ms.User, DateTime.Today);
      }
      if (aFun != null)
      {
        this.ms.Solution.CurrentFunction = aFun;
      }
    }

    // Express views switch the UI and data culture to the bookmark's culture; an invalid culture
    // name is logged and the current culture stays.
    if (this.IsExpressView)
    {
      try
      {
        // Constructing CultureInfo first makes an unknown culture name throw before any culture is
        // changed.
        CultureInfo aCulture = new CultureInfo(bm.Culture);
        int aCultureId = this.ms.SetMMCulture(bm.Culture);
        this.ms.SetDataCulture(aCultureId);
        this.ms.PresUsageManager.SetCurrentEntryPoint(AlfaCore.PresentationUsageManager.EntryPoints.WebMessage, bm.Name);
      }
      catch (Exception ex) 
      { 
       LogHelper.WriteDebug(LogSubjects.All, ex.Message, ex); 
      }
    }
    else
    {
      this.ms.PresUsageManager.SetCurrentEntryPoint(AlfaCore.PresentationUsageManager.EntryPoints.Bookmark, bm.Name);
    }    
    
    if (bm.ViewScheme != "")
    {
      this.ms.Solution.SetCurrentViewScheme(bm.ViewScheme);
    }

    // Instance caching and the current bookmark are set for the whole method; the finally block
    // turns caching off and decides whether the bookmark stays current.
    this.ms.CacheInstancesTmp = true;
    this.ms.Solution.CurrentBookMark = bm;

    // The previous ReadContext value is saved here and restored in the finally block.
    var bReadContext = this.ms.Solution.ReadContext;
    var tmpArray = new AlfaInstArray();
    string invBookmark = Tr.Translate("Invalid bookmark.");

    bool bKeepContextOnError = true;

    try
    {      
      // Context instances are put into memory before ReadContext is switched off for the rest of
      // the method.
      CreateBookMarkContextInstances(this.ms, bm, tmpArray);
      this.ms.Solution.ReadContext = false;

      // The action info carries the bookmark reference into every navigation link built below.
      var aActionInfo = new AlfaActionInfo();
      aActionInfo.SelectedBookmark = bm.BookmarkRef;

      switch (bm.BookmarkType)
      {
        case BookmarkType.Explorer:
        case BookmarkType.SelectorBasedObjectView:
          {
            AlfaExplorerDef aExplDef = null;
            AlfaHtmlOperation anOper = new AlfaHtmlOperation();

            // A custom explorer function is opened through its generated definition and linked as
            // a business function; otherwise the stored explorer is linked by name.
            if (aFun != null && aFun.FunctionType == BusinessFunctionType.CustomExplorer)
            {
              aExplDef = (AlfaExplorerDef)this.GetCustomFunctionObjectDef(aFun);
              anOper.Type = PresentationEventType.Navigate_BusinessFunction;
              anOper.View = aFun.Name;
            }
            else
            {
              aExplDef = this.ms.ViewManager.GetExplorerDef(bm.Explorer);
              anOper.Type = PresentationEventType.Navigate_Explorer;
              anOper.View = bm.Explorer;
            }
            anOper.ContextArgs = bm.ContextArgs;

            // For externally accessed bookmarks, the stored context value hash travels with the
            // operation.
            if (bm.IsExternalAccess())
            {
              anOper.ExternalValueHash = bm.ContextValueHash;
            }

            if (aExplDef == null)
              throw new InvalidBookmarkException(AlfaError.INVALID_BOOKMARK_001, invBookmark + " " + Tr.Translate("The explorer does no longer exist."));

            // The explorer view is built now so that the stored node path can be selected and
            // saved; the link then carries the selected node's URL parameter instead of the stored
            // context args.
            this.CreateViewFromDefinition(aExplDef, bm.ContextArgs, AlfaReference.Empty);
            PresentationObjectArray pObjects = new  PresentationObjectArray();
            CurrentView.GetChildObjects(pObjects);

            AlfaPresentationExplorer aExpl = pObjects.FindFirstByType(typeof(AlfaPresentationExplorer).ToString()) as AlfaPresentationExplorer;
            if(aExpl != null)
            {
              aExpl.NavigateToNodeByRefPath(bm.Path);
              aExpl.SaveSettings();
              anOper.ContextArgs = aExpl.GetSelectedNodeUrlParam();
            }

            bm.BookmarkUrl = ApplicationLinkFactory.CreateViewNavigationLink(this.ms, anOper, aActionInfo);
          }
          break;


        case BookmarkType.Report:
          {
            AlfaReport aReport = this.ms.ReportManager.GetReport(bm.ReportReference);

            if (aReport == null)
              throw new InvalidBookmarkException(AlfaError.INVALID_BOOKMARK_001, invBookmark + " " + Tr.Translate("The report no longer exists."));
            
            AlfaReference aRef = new AlfaReference(bm.BaseReference);
            // A base object may switch the user to the first mandate it shares with the object
            // before the link is built.
            SetUserMandatesForBookMark(this.ms, aRef);

            AlfaHtmlOperation anOper = new AlfaHtmlOperation();
            anOper.Type = PresentationEventType.Navigate_OpenReportView;
            // Without a stored view name, the report link is built from the report name; otherwise
            // the stored name is adjusted to any view configuration saved with the bookmark.
            anOper.View = string.IsNullOrEmpty(bm.View) ? AlfaObjectDef.CreateViewLink(AlfaViewType.Report, aReport.Name) : AdjustBmkViewForConfiguration(bm);
            anOper.ContextArgs = bm.ContextArgs;
            anOper.Target = aRef.ToString();

            if (bm.IsExternalAccess())
            {
              anOper.ExternalValueHash = bm.ContextValueHash;
            }

            bm.BookmarkUrl = ApplicationLinkFactory.CreateViewNavigationLink(this.ms, anOper, aActionInfo);
            // Clearing the flag keeps CurrentBookMark set after the finally block, for the
            // navigation that follows the URL.
            bKeepContextOnError = false;
          }
          break;
        
        case BookmarkType.ObjectView:
          {
            AlfaObjectViewDef aViewDef = this.ms.ViewManager.GetObjectViewDef(bm.View);

            if (aViewDef == null)
              throw new InvalidBookmarkException(AlfaError.INVALID_BOOKMARK_001, invBookmark + " " + Tr.Translate("The object view no longer exists."));

            AlfaReference aRef = new AlfaReference(bm.BaseReference);
            SetUserMandatesForBookMark(this.ms, aRef);

            // Modify the view name if the object view contains entries.
            string viewName = aViewDef.Name;
            // A stored cockpit selects the entry of the same name, giving "View:Entry"; for
            // example, view "Customer" and cockpit "Orders" give "Customer:Orders". An unknown
            // cockpit leaves the plain view name.
            if (!string.IsNullOrEmpty(bm.Cockpit))
            {
              var entry = aViewDef.Entries.Find(x => x.Name.Equals(bm.Cockpit));
              if (entry != null)
              {
                viewName = viewName + ':' + entry.Name;
              }
            }

            AlfaHtmlOperation anOper = new AlfaHtmlOperation();
            anOper.Type = PresentationEventType.Navigate_OpenObjectView;
            anOper.View = viewName;
            anOper.ContextArgs = bm.ContextArgs;
            anOper.Target = aRef.ToString();

            bm.BookmarkUrl = ApplicationLinkFactory.CreateViewNavigationLink(this.ms, anOper, aActionInfo);
            bKeepContextOnError = false;
          }
          break;
        
        case BookmarkType.GraphicView:
          {
            // The configuration suffix is stripped only for the existence check; the link uses the
            // stored name as adjusted by AdjustBmkViewForConfiguration.
            string sViewname = AlfaObjectView.ParseViewNameForConfiguration(bm.View, AlfaViewType.GraphicView).Item1;
            
            AlfaViewDef aViewDef = GetGraphicViewDefForNavigation(this.ms, sViewname);

            if (aViewDef == null)
              throw new InvalidBookmarkException(AlfaError.INVALID_BOOKMARK_001, invBookmark + " " + Tr.Translate("View does not exist any longer."));

            AlfaReference aRef = new AlfaReference(bm.BaseReference);
            SetUserMandatesForBookMark(this.ms, aRef);

            AlfaHtmlOperation anOper = new AlfaHtmlOperation();
            anOper.Type = PresentationEventType.Navigate_OpenGraphicView;
            anOper.View = this.AdjustBmkViewForConfiguration(bm);
            anOper.ContextArgs = bm.ContextArgs;
            anOper.Target = aRef.ToString();

            bm.BookmarkUrl = ApplicationLinkFactory.CreateViewNavigationLink(this.ms, anOper, aActionInfo);
            bKeepContextOnError = false;
          }
          break;

        case BookmarkType.DataWorkbench:
          {
            string aWorkbenchName = AlfaObjectDef.CreateViewLink(AlfaViewType.DataWorkbench, bm.View);
            AlfaReference aRef = new AlfaReference(bm.BaseReference);
            SetUserMandatesForBookMark(this.ms, aRef);
            // GetViewConfigName finds the configuration name stored for this bookmark reference;
            // an empty name means there is nothing to clean up.
            string cfg = AlfaCore.AppBookMark.GetViewConfigName(this.ms, bm.BookmarkRef);
            // Remove existing DWB bookmark configuration when running this bookmark
            // to ensure that the latest workbench layout, results etc. is used.
            if (!string.IsNullOrEmpty(cfg))
            {
              var table = new AlfaCore.ContentAreaRepository.ViewConfigurationTable(this.ms);
              table.CleanUpDWBBookmarkConfig(bm.View, this.ms.User.Reference, cfg);
            }
            AlfaHtmlOperation anOper = new AlfaHtmlOperation();
            anOper.Type = PresentationEventType.Navigate_OpenDataWorkbench;
            anOper.View = this.AdjustBmkViewForConfiguration(bm);
            anOper.ContextArgs = bm.ContextArgs;
            anOper.Target = aRef.ToString();

            bm.BookmarkUrl = ApplicationLinkFactory.CreateViewNavigationLink(this.ms, anOper, aActionInfo);
            bKeepContextOnError = false;
          }
          break;

        case BookmarkType.BusinessFunction:
          {
            AlfaHtmlOperation anOper = new AlfaHtmlOperation();
            anOper.Type = PresentationEventType.Navigate_BusinessFunction;
            anOper.View = aFun.Name;
            anOper.SubType = AlfaViewType.Workflow;
            anOper.ContextArgs = bm.ContextArgs;

            // Business function bookmarks open the function's view immediately and also link to
            // it.
            this.CreateViewFromFunction(aFun, anOper);
            bm.BookmarkUrl = ApplicationLinkFactory.CreateViewNavigationLink(this.ms, anOper, aActionInfo);
          }
          break;

        case BookmarkType.GuidedDataView:
          {
            GuidedDataViewDef grdViewDef = this.ms.ViewManager.GetGuidedDataViewDef(bm.View);

            if (grdViewDef == null)
              throw new InvalidBookmarkException(AlfaError.INVALID_BOOKMARK_001, invBookmark + " " + Tr.Translate("The guided data view no longer exists."));

            AlfaReference grdRef = new AlfaReference(bm.BaseReference);
            SetUserMandatesForBookMark(this.ms, grdRef);


            // Modify the view name if the guided data view contains entries.
            string vName = grdViewDef.Name;
            if (!string.IsNullOrEmpty(bm.Cockpit))
            {
              var entry = grdViewDef.Entries.Find(x => x.Name.Equals(bm.Cockpit));
              if (entry != null)
              {
                vName = vName + ':' + entry.Name;
              }
            }

            AlfaHtmlOperation aGrdOper = new AlfaHtmlOperation();
            aGrdOper.Type = PresentationEventType.Navigate_OpenGuidedDataView;
            aGrdOper.View = vName;
            aGrdOper.ContextArgs = bm.ContextArgs;
            aGrdOper.Target = grdRef.ToString();

            bm.BookmarkUrl = ApplicationLinkFactory.CreateViewNavigationLink(this.ms, aGrdOper, aActionInfo);
            bKeepContextOnError = false;
          }
          break;

        default:
          throw new InvalidBookmarkException(AlfaError.INVALID_BOOKMARK_002, invBookmark + " " + Tr.Translate("Unknown report type."));
      }
    }
    finally
    {
      this.ms.CacheInstancesTmp = false;
      // bKeepContextOnError stays true for Explorer, SelectorBasedObjectView and BusinessFunction bookmarks and for
      // any throw. In those cases CurrentBookMark is cleared here. For Report, ObjectView,
      // GraphicView, DataWorkbench and GuidedData it is set to false after the URL is built, so
      // the bookmark stays set for the follow-up navigation to that URL.
      if(bKeepContextOnError)
        this.ms.Solution.CurrentBookMark = null;
      this.ms.Solution.ReadContext = bReadContext;
      tmpArray.Clear();
    }
  }

  /// <summary>
  /// Returns the bookmark's view name, or that name adjusted to the view configuration stored for
  /// the bookmark; workbench bookmarks are flagged so the adjustment treats them as workbenches.
  /// </summary>
  private string AdjustBmkViewForConfiguration(AlfaCore.AppBookMark bm)
  {
    var vName = bm.View;

    var viewConfigName = AlfaCore.AppBookMark.GetViewConfigName(this.ms, bm.BookmarkRef);

    if (!string.IsNullOrEmpty(viewConfigName))
    {
      vName = AlfaViewDef.AdjustViewNameToConfiguration(bm.View, viewConfigName, bm.BookmarkType == BookmarkType.DataWorkbench);      
    }

    return vName;
  }

  /// <summary>
  /// Looks up a graphic view definition and falls back to the definition of a start view with that
  /// name; returns null when neither exists.
  /// </summary>
  public static AlfaViewDef GetGraphicViewDefForNavigation(AlfaModelSource ms, string aViewName)
  {
    AlfaViewDef aViewDef = ms.ViewManager.GetGraphicViewDef(aViewName);

    if (aViewDef == null)
    {
      GPStartView sView = AlfaView.GetStarViewForNavigation(ms, aViewName);

      if (sView != null)
      {
        aViewDef = sView.ViewDef;
      }
    }

    return aViewDef;
  }

  /// <summary>
  /// For a non-empty reference to an existing instance, sets the current mandate of a non-master
  /// user to the first mandate that user and instance share. Users without a shared mandate,
  /// mandate masters, and empty or missing references are left as they are.
  /// </summary>
  public static void SetUserMandatesForBookMark(AlfaModelSource ms, AlfaReference aRef)
  {
    if (!aRef.IsEmpty)
    {
      AlfaInstance aInst = ms.GetInstance(aRef);
      if (aInst != null)
      {
        if (!ms.User.MandateMaster)
        {
          AlfaIntArray aMandateArray = ms.MandateManager.GetMandatesIntersection(ms.User, aInst.Mandates);
          if (aMandateArray.Count > 0)
          {
            ms.User.CurrentMandate = aMandateArray[0];
          }
        }
      }
    }
  }

  /// <summary>
  /// For each context instance in the bookmark, if its class already has an instance in memory,
  /// that first instance takes the bookmark instance's properties and is listed in tmpArray. When
  /// the class has none in memory, the bookmark instance itself is added to memory and listed.
  /// </summary>
  public static void CreateBookMarkContextInstances(AlfaModelSource ms, AlfaCore.AppBookMark bm, AlfaInstArray tmpArray)
  {
    for (int i = 0; i < bm.ContextInstances.Count; i++)
    {
      AlfaCore.AlfaInstance aInst = bm.ContextInstances[i];
      AlfaCore.AlfaInstArray aInstArray = new AlfaCore.AlfaInstArray();
      ms.GetClassInstances(aInst.Class, aInstArray);
      if (aInstArray.Count == 0)
      {
        ms.AddInstanceIntoMemory(aInst, true);
        tmpArray.Add(aInst);
      }
      else
      {
        if (aInst != aInstArray[0])
          aInstArray[0].Properties.Set(aInst.Properties);

        tmpArray.Add(aInstArray[0]);
      }
    }
  }
  
  /// <summary>
  /// Returns the first profile marked ANONYMOUS = 1, or null when there is none.
  /// </summary>
  private AlfaCore.AlfaUserProfile GetDefaultExpressViewProfile()
  {
    AlfaCore.AlfaSql asql = new AlfaCore.AlfaSql("ALFA_USERPROFILE", "NAME");
    asql.Where = "ANONYMOUS = 1";
    AlfaCore.AlfaDataSet ads = this.ms.GetDataSet(asql);
    
    if (ads.Count != 0)
    {
      string aProfileName = ads.GetString(0, "NAME");
      return this.ModelSource.UserManager.ReadProfile(aProfileName);
    }

    return null;
  }

  /// <summary>
  /// Profile choice for an external-access user: the default profile from the user settings if it
  /// can be read, else the first Standard-type profile linked to the user, else the first linked
  /// profile of any type; null when the user has none.
  /// </summary>
  private AlfaCore.AlfaUserProfile GetUserPreferredProfile()
  {
    if (ms.User.UserSettings.DefaultProfile != "")
    {
      AlfaCore.AlfaUserProfile profile = this.ModelSource.UserManager.ReadProfile(ms.User.UserSettings.DefaultProfile);
      if (profile != null)
        return profile;
    }

    AlfaCore.AlfaSql asql = new AlfaCore.AlfaSql("ALFA_USERPROFILE", "ALFA_USERPROFILE.NAME,ALFA_USERPROFILE.TYPE");
    asql.Join = "INNERJOIN Person ON Person.PROFILES = ALFA_USERPROFILE.REFSTR";
    asql.Where = "Person.REFSTR CONTAINS '" + this.ms.User.Reference + "'";
    AlfaCore.AlfaDataSet ads = this.ms.GetDataSet(asql);

    for (int i = 0; i < ads.Count; i++)
    {
      if (ads.GetInt(i, "ALFA_USERPROFILE.TYPE") == (int)AlfaCore.AlfaUserProfile.Types.Standard)
      {
        string aProfileName = ads.GetString(i, "ALFA_USERPROFILE.NAME");
        AlfaCore.AlfaUserProfile profile = this.ModelSource.UserManager.ReadProfile(aProfileName);
        if (profile != null)
          return profile;
      }
    }

    // Reached when no linked profile is of Standard type or none of those could be read; the first
    // row is read whatever its type.
    if (ads.Count > 0)
    {
      string aProfileName = ads.GetString(0, "ALFA_USERPROFILE.NAME");
      return this.ModelSource.UserManager.ReadProfile(aProfileName);
    }
        
    return null;
  }
  
  /// <summary>
  /// Prepares an express-view session for an external bookmark and navigates to it. It marks the
  /// app initialized, stores the bookmark, and picks a profile: the bookmark's, then the user's
  /// preferred, then the anonymous default. Unless the bookmark is for a visitor, it rebuilds the
  /// app from that profile. It then resolves the base object and default object view, checks the
  /// object and mandate, and ends in NavigateToBookmark_50.
  /// </summary>
  public void InitExternalAccess(AlfaCore.AppBookMark bm)
  {
    if (bm.Version < 5)
      bm.UpgradeBookmarkTo50(this.ms);

    bInitialized = true;
    this.externalBookmark = bm;
    
    // When the alias forbids external access, only bookmarks that carry a guid are let through.
    if (this.ms.Alias.ExternalAccess == AlfaCore.ExternalAccess.NotAllowed && bm.Guid == "")
    {
      throw new PrideRenException(Tr.Translate("External access to the application has been denied."));      
    }

    string sViewScheme = "";
    
    // Work messages always use the profile stored in the bookmark; for other access types the
    // alias can ask for the recipient's own profile, which clears the stored profile name.
    if (bm.AccessType == "WorkMessage")
      bm.UseRecipientProfile = false;

    if (this.ms.Alias.UseRecipientsProfileForExpressViews && bm.UseRecipientProfile)
      bm.Profile = "";

    AlfaCore.AlfaUserProfile profile = null;
    if (bm.Profile != "")
    {
       profile = this.ModelSource.UserManager.ReadProfile(bm.Profile);

      // A work message for a named or master user requires that user to be allowed the bookmark's
      // profile.
      if (bm.AccessType == "WorkMessage" && !string.IsNullOrEmpty(bm.Profile) && this.ModelSource.User != null)
      {
        if(ModelSource.User.Type == UserType.NamedUser || ModelSource.User.Type == UserType.Master || ModelSource.User.Type == UserType.Master )
        {
          if(!ModelSource.User.ExecutableProfiles.Contains(bm.Profile))
            throw new PrideRenException(
              Tr.Translate("External access to the application has been denied.") + "\r\n" +
              String.Format(Tr.Translate("You don't have access to the user profile '{0}'."), Tr.TranslateMM(bm.Profile)) + "\r\n" +
              Tr.Translate("Contact your system administrator for more information."));
        }
      }
    }
    
    if (profile == null)
      profile = this.GetUserPreferredProfile();

    if (profile == null)
      profile = this.GetDefaultExpressViewProfile();
    
    if (profile == null)
    {
      throw new PrideRenException(
        Tr.Translate("External access to the application has been denied.") + "\r\n" +
        Tr.Translate("You have not been assigned a user profile.") + "\r\n" +
        Tr.Translate("Contact your system administrator for more information."));
    }

    bm.Profile = profile.Name;
    sViewScheme = profile.ViewScheme;
    this.ms.UserManager.SetUserCurrentProfile(this.ms.User, profile);

    // Visitor bookmarks skip CreateFromProfile, so the app is not rebuilt and no new start page is
    // resolved.
    if (!bm.IsVisitor())
      this.CreateFromProfile(profile.Name, true);

    this.ms.Solution.SetCurrentViewScheme(sViewScheme);
    this.curViewScheme = sViewScheme;

    if (bm.BookmarkType == BookmarkType.BusinessFunction)
    {
      AlfaBFunction aFun = this.ms.ViewManager.GetBusinessFunctionDef(bm.Function);
      // A business function bookmark that points to a custom function is opened as an explorer, because
      // custom functions are shown through a generated explorer definition.
      if (aFun != null && aFun.FunctionType == BusinessFunctionType.CustomExplorer)
      {
        bm.BookmarkType = BookmarkType.Explorer;
      }
    }

    // A bookmark without a base reference may identify its object by class name and key data,
    // which is resolved to a reference here.
    this.SetExternalAccessBaseReference(bm);
    AlfaReference aRef = new AlfaReference(bm.BaseReference);

    if (bm.BookmarkType == BookmarkType.ObjectView && bm.View == "")
    {
      bm.View = this.GetDefaultExpressObjectView(sViewScheme, aRef);
    }

    this.ms.CacheInstancesTmp = true;
    try
    {
      AlfaCore.AlfaClass cntxExplRootClass = this.ModelSource.FindClassByName("CntxExplorerRoot");
      // The existence and mandate checks apply to any base reference other than one of the
      // CntxExplorerRoot class.
      if (!aRef.IsEmpty &&  aRef.ClassId != cntxExplRootClass.Id)
      {
        AlfaCore.AlfaInstance aInst = this.ms.GetInstance(aRef);
        if (aInst == null)
          throw new AlfaCore.AlfaException(AlfaError.INVALID_BOOKMARK, Tr.Translate("The base object of the express view does not exist."));

        if (!this.ms.User.MandateMaster)
        {
          AlfaIntArray aMandateArray = this.ms.MandateManager.GetMandatesIntersection(this.ms.User, aInst.Mandates);
          if (aMandateArray.Count > 0)
          {
            this.ms.User.CurrentMandate = aMandateArray[0];
          }
        }

        // In developer mode of the expand manager, an object that the current mandate gives no
        // access to stops the session.
        if (this.ms.ExpandManager != null && this.ms.ExpandManager.IsDeveloper && this.ms.RightsManager.GetInstanceRights(aRef) == AlfaCore.AccessRights.NoAccess)
        {
          throw new QuanoLix.AlfaSolutionException(Tr.Translate("Your current mandate does not permit access to this object."));
        }        
      }
      this.NavigateToBookmark_50(bm);

    }
    finally
    {
      this.ms.CacheInstancesTmp = false;
    }
  }

  /// <summary>
  /// Finds the object view to show for the base object. The class settings of the named view scheme
  /// for the object's class and stereotype are tried first, then the default class settings; an
  /// empty reference or missing settings give an empty name. The first argument is used as a view
  /// scheme name.
  /// </summary>
  private string GetDefaultExpressObjectView(string aProfileName, AlfaReference aRef)
  {
    if (aRef.IsEmpty)
      return "";

    string classStereotypeName = this.ms.GetClassAndStereotypeName(aRef);

    AlfaClassSettings aSettings = null;

    AlfaCore.AlfaViewManager aViewMgr = this.ms.ViewManager;
    if (aProfileName != "")
    {
      QuanoLix.AlfaViewScheme aScheme = aViewMgr.GetViewScheme(aProfileName);
      if (aScheme != null)
      {
        // A combined name that splits into two parts at ':' gives class and stereotype; otherwise
        // the whole name is the class and the stereotype stays empty.
        var strArray = new AlfaStrArray(classStereotypeName, ':');
        var className = classStereotypeName;
        var stereotypeName = "";

        if (strArray.Count == 2)
        {
          className = strArray[0];
          stereotypeName = strArray[1];
        }

        aSettings = aViewMgr.GetClassSettingsArray(aScheme).FindByClass(className, stereotypeName);
        
        if (aSettings != null)
        {
          return aSettings.ObjectView;
        }
      }
    }

    aSettings = this.ms.ViewManager.GetDefaultClassSettings(classStereotypeName);
    
    if (aSettings != null)
    {
      return aSettings.ObjectView;
    }
    
    return "";
  }
    
  /// <summary>
  /// Fills an empty base reference from a class name and key values. Nothing happens if a reference
  /// already exists or the data is incomplete; an unknown class throws INVALID_BOOKMARK_003, and a
  /// query that finds no object throws INVALID_BOOKMARK. The first row's REFSTR becomes the base
  /// reference.
  /// </summary>
  private void SetExternalAccessBaseReference(AlfaCore.AppBookMark bm)
  {
    AlfaReference aRef = new AlfaReference(bm.BaseReference);
  
    if (!aRef.IsEmpty)
      return;

    if (string.IsNullOrEmpty(bm.BaseClassName) || bm.BaseObjectData == null || bm.BaseObjectData.Count == 0)
      return;

    AlfaCore.AlfaClass aClass = this.ms.FindClassByName(bm.BaseClassName);
    if (aClass == null)
      throw new QuanoLix.AlfaSolutionException(AlfaError.INVALID_BOOKMARK_003, String.Format(Tr.Translate("External Access is not possible. Base class '{0}' not found"), bm.BaseClassName));

    string strSql = AlfaCore.AlfaNativeSql.CreateObjectSql(this.ms, bm.BaseClassName, bm.BaseObjectData);
    // An empty SQL text means no query could be built, and the reference stays empty.
    if (strSql == "")
        return;

    AlfaCore.AlfaDataSet ds = this.ms.GetDataSetSql(strSql);
    if (AlfaCore.AlfaDataSet.IsNullOrEmpty(ds))
      throw new AlfaCore.AlfaException(AlfaError.INVALID_BOOKMARK, Tr.Translate("The base object of the express view does not exist."));

    aRef = ds.GetReference(0, "REFSTR");
    if (!aRef.IsEmpty)
      bm.BaseReference = aRef.ToRefString();
  }
  
  /// <summary>
  /// Switches the user to another profile. The license manager is told first, and the switch
  /// proceeds only when license validation is absent, OK, not provided or a token error. After the
  /// switch, the expand manager is created or cleared when expand capability changed, usage and
  /// login are tracked, and short-term rights are cleared. The express-view bookmark is then
  /// dropped and the app is rebuilt from the profile.
  /// </summary>
  public void ChangeUserProfile(string aProfileName)
  {
    var licenseManager = AlfaRunTimeEnv.LicenseManager;
    if (licenseManager != null)
        licenseManager.ChangeUserProfile(this.ms, this.ms.User, aProfileName);

    if (this.ms.User.LicenseValidationState == null || 
      this.ms.User.LicenseValidationState.Result == AlfaLicenseValidationState.Results.OK 
      || this.ms.User.LicenseValidationState.Result == AlfaLicenseValidationState.Results.NotProvided
      || this.ms.User.LicenseValidationState.Result == AlfaLicenseValidationState.Results.TokenError)
    {
      // Capability is captured before the switch so that it can be compared with the new
      // profile's.
      bool isAdminOrExpandCapable = this.ms.User.CurrentProfile.HasExpandCapabilities() || this.ms.User.CurrentProfile.IsExpand;
      this.ms.UserManager.SetUserCurrentProfile(this.ms.User, aProfileName);
      // If the requested profile did not become current, nothing else changes.
      if (this.ms.User.CurrentProfile.Name != aProfileName)
        return;

      if (this.ModelSource is AlfaWebModelSource ws)
      {
        bool isAdminOrExpandCapableUpdated = this.ms.User.CurrentProfile.HasExpandCapabilities() || this.ms.User.CurrentProfile.IsExpand;

        // Gaining capability creates a passive expand manager and losing it clears the manager;
        // unchanged capability leaves it as it is.
        if (!isAdminOrExpandCapable && isAdminOrExpandCapableUpdated)
          ws.CreateExpandManager(AlfaCore.Design.DeveloperMode.Passive);
        else if (isAdminOrExpandCapable && !isAdminOrExpandCapableUpdated)
          ws.ClearExpandManager();
      }

      this.ms.UserActivityTracking.RegisterProfile(this.ms.User.CurrentProfile, this.ms.User, DateTime.Today);
      if (this.ms.Alias.TrackUserLogin)
        this.ms.WriteUserLoginTracking(ms.User);

      this.ms.UserManager.UpdateUserLoginDetail_LassAccess(ms.User);

      this.ms.RightsManager.ClearShortTermHash();

      // Dropping the external bookmark ends the express-view state, so IsExpressView turns false.
      this.externalBookmark = null;

      this.CreateFromProfile(aProfileName, true);
    }
  }
  
  /// <summary>
  /// Completes a named login. A user who must change the password stops right after being marked
  /// initialized. Otherwise the license manager logs the user in; a declined license records the
  /// login detail and throws. Then the login is tracked, temporary instances are flushed, an expand
  /// manager is created for expand-capable profiles, the app is built from the current profile, and
  /// the user's object view mode is applied.
  /// </summary>
  public void SetUser(AlfaCore.AlfaUser aUser)
  {
    bInitialized = true;
    this.profileLastUpdate = DateTime.MinValue;
    if (aUser.ChangePassword)
      return;

    var licenseManager = AlfaRunTimeEnv.LicenseManager;
    if (licenseManager != null)
      licenseManager.LoginUser(this.ms, aUser);

    // A declined license still updates the last-access login detail before the exception.
    if(aUser.LicenseValidationState != null && aUser.LicenseValidationState.Result == AlfaLicenseValidationState.Results.Declined)
    {
      this.ms.UserManager.UpdateUserLoginDetail_LassAccess(aUser);
      throw new AlfaLicenseException(AlfaError.LICENSE_DENIED);
    }
    

    this.ms.UserManager.UpdateUserLoginDetail_LassAccess(aUser);

    if (this.ms.Alias.TrackUserLogin)
      this.ms.WriteUserLoginTracking(aUser);

    this.ms.FlushAllTempInstances();

    if (this.ms.User.CurrentProfile.HasExpandCapabilities() || this.ms.User.CurrentProfile.IsExpand)
      this.ms.CreateExpandManager(AlfaCore.Design.DeveloperMode.Passive);

    this.CreateFromProfile(this.ms.User.CurrentProfile.Name, true);

    // Applied after CreateFromProfile, so the user's setting is in place for later views.
    this.ms.Solution.ObjectViewMode = this.ms.User.UserSettings.ObjectViewMode;
  }

  /// <summary>
  /// Starts a forgot-password reset for a user name and returns a success flag with the message to
  /// show. An unknown user name gets the normal success message and true. A user who is not a
  /// Briritor user or is locked out gets an explanatory message, still with true. Otherwise
  /// CreateActivationMail decides the flag, and an exception from it yields false with the
  /// exception text.
  /// </summary>
  public (bool isPasswordReset, string message) ResetPasswordUser(string aUserName)
  {
    bool isPasswordReset = true;
    string message = string.Empty;

    AlfaCore.AlfaUser aUser = this.ms.UserManager.ReadUser(aUserName);
    LogHelper.WriteInfo(LogSubjects.Authentication, Tr.Translate("---------------  Forgot Password Action Started."));
    string passwordResetMessage = Tr.Translate("The password has been successfully regenerated and sent to your Email.");
        
    if (aUser == null)
    {
      LogHelper.WriteError(LogSubjects.Authentication, Tr.Translate("The user name you entered is not valid"));
      LogHelper.WriteInfo(LogSubjects.Authentication, Tr.Translate("---------------  Forgot Password Action Finished."));
      return (isPasswordReset, passwordResetMessage);
    }

    if (!aUser.IsBriritor)
    {
      LogHelper.WriteError(LogSubjects.Authentication, Tr.Translate("The Forgot Password functionality is only available for Briritor users."));
      LogHelper.WriteInfo(LogSubjects.Authentication, Tr.Translate("---------------  Forgot Password Action Finished."));
      message = Tr.Translate("The Forgot Password functionality is only available for Briritor users.");
      return (isPasswordReset, message);
    }

    // Lockout applies only when MaxFailedLogins is positive: with a limit of 3, a count of 3 or
    // more is locked, and a limit of 0 disables the check.
    if (ms.Alias.ServerOptions.MaxFailedLogins > 0 && aUser.FailedLoginCount >= ms.Alias.ServerOptions.MaxFailedLogins)
    {
      LogHelper.WriteError(LogSubjects.Authentication, Tr.Translate("The user account has been locked. Please contact your system administrator."));
      LogHelper.WriteInfo(LogSubjects.Authentication, Tr.Translate("---------------  Forgot Password Action Finished."));
      message = Tr.Translate("The user account has been locked. Please contact your system administrator.");
      return (isPasswordReset, message);
    }

    try
    {
      isPasswordReset = this.ms.UserManager.CreateActivationMail(aUser.Reference);
      // If no mail was created, the message stays empty.
      message = isPasswordReset ? passwordResetMessage : message;
    }
    catch (Exception ex)
    {
      LogHelper.WriteDebug(LogSubjects.Authentication, ex.Message, ex);
      message = string.Format(Tr.Translate("{0}"), ex.Message);
      isPasswordReset = false;
    }
    finally
    {
      LogHelper.WriteInfo(LogSubjects.Authentication, Tr.Translate("---------------  Forgot Password Action Finished."));
    }
    return (isPasswordReset, message);
  }

  /// <summary>
  /// Login for the expand designer. A user without expand access is rejected even before the
  /// password-change check, and a declined license records the login detail and throws. Temporary
  /// instances are flushed, and no profile is built here.
  /// </summary>
  public void SetExpandUser(AlfaCore.AlfaUser aUser)
  {
    bInitialized = true;
    this.profileLastUpdate = DateTime.MinValue;

    if (!aUser.HasExpandAccess)
    {
      throw new PrideRenException(Tr.Translate("You do not have the access permissions to use Briritor Expand."));
    }

    if (aUser.ChangePassword)
      return;

    if (aUser.LicenseValidationState != null && aUser.LicenseValidationState.Result == AlfaLicenseValidationState.Results.Declined)
    {
      this.ms.UserManager.UpdateUserLoginDetail_LassAccess(aUser);
      throw new AlfaLicenseException(AlfaError.LICENSE_DENIED);
    }

    this.ms.UserManager.UpdateUserLoginDetail_LassAccess(aUser);


    this.ms.FlushAllTempInstances();
  }

  /// <summary>
  /// Login for an express-view user. An anonymous login detail is created before the license check
  /// and updated afterwards; then temporary instances are flushed, the user's default culture is
  /// applied and the login is tracked. A declined license throws without updating the detail.
  /// </summary>
  public void SetExpressViewUser(AlfaCore.AlfaUser aUser)
  {
    bInitialized = true;
    this.profileLastUpdate = DateTime.MinValue;
    if (aUser.ChangePassword)
      return;

    AlfaReference aLogDetail = this.ms.UserManager.CreateAnonymousLoginDetail(aUser);

    var licenseManager = AlfaRunTimeEnv.LicenseManager;
    if (licenseManager != null)
      licenseManager.LoginUser(this.ms, aUser);

    if (aUser.LicenseValidationState != null && aUser.LicenseValidationState.Result == AlfaLicenseValidationState.Results.Declined)
      throw new AlfaLicenseException(AlfaError.LICENSE_DENIED);

    this.ms.UserManager.UpdateAnonymousLogicDetail(aLogDetail, aUser);

    this.ms.FlushAllTempInstances();

    this.ms.SetUserDefaultCulture();

    if (this.ms.Alias.TrackUserLogin)
      this.ms.WriteUserLoginTracking(aUser);
  }
  
  /// <summary>
  /// Switches the current mandate and rebuilds the app. 0 stands for all mandates and is stored as
  /// -1, matching the ChangeMandate__0 menu entry; selecting the current mandate again does
  /// nothing.
  /// </summary>
  public void ChangeUserMandate(int aNewMandate)
  {
    if (this.ms.User.CurrentMandate == aNewMandate)
      return;

    if( aNewMandate == 0)
      this.ms.User.CurrentMandate = -1;
    else
      this.ms.User.CurrentMandate = aNewMandate;

    this.ms.RightsManager.Refresh();
    this.CreateFromProfile(this.ms.User.CurrentProfile.Name, true);
  }
  
  /// <summary>
  /// Returns the active profiles the user can join, either self-administered or with a workflow,
  /// minus the profiles the user already has and those with an unfinished request workflow by this
  /// user. The result is cached for profileUpdateTime seconds, and an empty user reference gives
  /// null. A query error is logged and dsProfiles is returned as far as it got: null if the first
  /// query failed, unfiltered if the second did.
  /// </summary>
  public AlfaCore.AlfaDataSet GetProfilesForRequest()
  {
    if (this.ms.User.Reference.IsEmpty)
      return null;

    try
    {
      // Example: if the set was updated 300 seconds ago and the lifetime is 600 seconds, the
      // cached set is returned without querying.
      if (this.profileLastUpdate != DateTime.MinValue)
      {
        TimeSpan aAux = DateTime.Now - this.profileLastUpdate;

        if (aAux.TotalSeconds < this.profileUpdateTime)
          return this.dsProfiles;
      }
      this.dsProfiles = null;
      // The timestamp is taken before querying, so a failed query is not repeated until the
      // lifetime has passed.
      this.profileLastUpdate = DateTime.Now;


      AlfaCore.AlfaSql asql = new AlfaCore.AlfaSql("ALFA_USERPROFILE", "NAME,SELFADMIN,WORKFLOW");
      asql.Where = "(AND ACTIVE = 1 (OR SELFADMIN = 1 WORKFLOW IS NOT NULL))";
      this.dsProfiles = this.ms.GetDataSet(asql);

      asql = new AlfaCore.AlfaSql("ALFA_USERPROFILE", "");
      // Second query: profiles for which this user has a PROFILE_REQUEST whose workflow state is
      // not Finished.
      asql.Join = "INNERJOIN PROFILE_REQUEST ON PROFILE_REQUEST.PROFILE = ALFA_USERPROFILE.REFSTR\r\nINNERJOIN Workflow ON Workflow.Artifact = PROFILE_REQUEST.REFSTR";
      asql.Where = "(AND PROFILE_REQUEST.USER = '" + this.ms.User.Reference + "' Workflow.State NOT LIKE 'Finished')";
      AlfaCore.AlfaDataSet dsOwnWF = this.ms.GetDataSet(asql);
    
      // Rows are removed from the end backwards, so the indexes of rows still to be checked stay
      // valid.
      for (int i = this.dsProfiles.Count - 1; i >= 0; i--)
      {
        if (this.ms.User.ExecutableProfiles.Contains(this.dsProfiles.GetString(i,"NAME")))
          this.dsProfiles.Rows.RemoveAt(i);
        else if (dsOwnWF.Rows.IndexOf(this.dsProfiles[i].Reference) != -1)
          this.dsProfiles.Rows.RemoveAt(i);
      }
    }
    catch (Exception ex)
    {
      LogHelper.WriteDebug(LogSubjects.All, ex.Message, ex);
    }

    return this.dsProfiles;
  }
  
  /// <summary>
  /// Builds the header toolbar. It holds a Home button, which gets a submenu when more than one
  /// start target exists (splash screen, start dashboard, guide page or guide view), then the user
  /// menu, then a Help menu whose entries depend on the client type and on super user assistance.
  /// The result is kept as MainToolBar.
  /// </summary>
  public AlfaButton CreateNavigationToolBar()
  {
    AlfaButton mainButton = new AlfaButton();
    mainButton.RescanAfterExecution = false;

    AlfaButton aChildBtn;
    AlfaButton aBtn=null;

    // Express-view sessions get no Home button.
    if (externalBookmark == null)
    {
      AlfaButton btn = mainButton.CreateChildButton();
      btn.RescanAfterExecution = false;
      btn.Id = "1_0";
      btn.Name = "Home";
      btn.Hint = Tr.Translate("Start Page");
      btn.Picture = this.ModelSource.GuiScheme.AppHeaderBtnImgHome;
      btn.Enabled = true;

      // Counts the available start targets; a guide page counts only when it is a guide view or
      // not empty. With a splash screen and a start dashboard the count is 2, so the submenu
      // offers both.
      int iStartPageType = 0;
      
      if(SplashScreen.IsShown(this.ModelSource))
        iStartPageType++;

      if (this.HasStartDashboard())
        iStartPageType++;

      if (this.StartGuidePage != null )
      {
        if(this.StartGuidePage is AlfaCore.GPStartView || !this.StartGuidePage.Empty)
          iStartPageType++;
      }

      // With one target or none, Home gets no submenu.
      if(iStartPageType > 1)
      {
        if (SplashScreen.IsShown(this.ModelSource))
        {
          aBtn = btn.CreateChildButton();
          aBtn.Id = btn.Id + "_1";
          aBtn.Name = "HomeToSplach";
          aBtn.Caption = Tr.Translate("Navigate to Splash Screen");
        }
        if (this.StartGuidePage != null)
        {
          if (this.StartGuidePage is AlfaCore.GPStartView || !this.StartGuidePage.Empty)
          {
            aBtn = btn.CreateChildButton();
            aBtn.Id = btn.Id + "_2";
            if (this.StartGuidePage is AlfaCore.GPStartView)
            {
              aBtn.Name = "HomeToGV";
              aBtn.Caption = Tr.Translate("Navigate to Guide View");
            }
            else
            {
              aBtn.Name = "HomeToGP";
              aBtn.Caption = Tr.Translate("Navigate to Guide Page");
            }            
          }            
        }
        if (this.HasStartDashboard())
        {
          aBtn = btn.CreateChildButton();
          aBtn.Id = btn.Id + "_3";
          aBtn.Name = "HomeToDash";
          aBtn.Caption = Tr.Translate("Navigate to Start Dashboard");
        }
      }
    }

    this.CreateUserMenu(mainButton, "2_2_");

    aChildBtn = mainButton.CreateChildButton();
    aChildBtn.RescanAfterExecution = false;
    aChildBtn.Name = "Help";
    aChildBtn.Id = "2_3";
    aChildBtn.Caption = Tr.Translate("Help");
    aChildBtn.Picture = this.ModelSource.GuiScheme.AppHeaderBtnImgHelp;

    // Expand clients get expand help and standard clients get context help, both under the id
    // 2_3_1; other client types get neither.
    if (this.appClientType == AppClientType.Expand)
    {
      aBtn = aChildBtn.CreateChildButton();
      aBtn.RescanAfterExecution = false;
      aBtn.Name = "ExpandHelp";
      aBtn.Id = "2_3_1";
      aBtn.Caption = Tr.Translate("Open online Help for Expand");
    }
    else if (this.appClientType == AppClientType.Standard)
    {
      aBtn = aChildBtn.CreateChildButton();
      aBtn.RescanAfterExecution = false;
      aBtn.Name = "ContextHelp";
      aBtn.Id = "2_3_1";
      aBtn.Caption = Tr.Translate("Open online Help for the current view");
    }

    // The assistance entry needs the solution option, a current view and a named user; the last
    // non-splash-screen view in the list decides whether it is enabled.
    if (AlfaCore.SolutionOptionsManager.GetOptions(ms.Context).EnableRequestSuperUserAssistance && this.CurrentView != null && ms.User.Name != "")
    {
      PresentationObjectArray aPObjects = new PresentationObjectArray();
      this.CurrentView.GetChildObjects(aPObjects);
      AlfaView aView = null;
      for (int i = aPObjects.Count - 1; i >= 0; i--)
      {
        if (aPObjects[i] is AlfaView && ((AlfaView)aPObjects[i]).ViewType != AlfaViewType.SplashScreen)
        {
          aView = (AlfaView)aPObjects[i];
          break;
        }
      }

      if (aView != null && aView.ViewDef != null && !ms.User.IsExpert)
      {
        aBtn = aChildBtn.CreateChildButton();
        aBtn.RescanAfterExecution = false;
        aBtn.Name = "SuperUserAssistance";
        aBtn.Id = "2_3_4";
        aBtn.Caption = Tr.Translate("Request User Assistance");
        aBtn.Enabled = false;
        // It stays disabled for master users and is enabled for report, graphic and object views
        // whose base reference points to a stored object, that is an instance id of 0 or higher.
        if (ms.User.Type != UserType.Master)
        {
          if (aView.ViewType == AlfaViewType.Report || aView.ViewType == AlfaViewType.GraphicView || aView.ViewType == AlfaViewType.ObjectView)
          {
            if (aView.ViewDef.OwnerTag is AlfaReport)
            {
              aBtn.Enabled = aView.BaseReference.InstanceId >= 0;
            }
            else
            {
              aBtn.Enabled = aView.BaseReference.InstanceId >= 0;
            }
          }
        }
      }
    }

    this.mainToolBar = mainButton;
    return mainButton;
  }

  /// <summary>
  /// Adds the User menu under the parent, with ids built from anId. Entries depend on the user, the
  /// client type, the platform configuration and the expand state; when the expand manager reports
  /// changes, entries that would leave or alter the session are disabled.
  /// </summary>
  private void CreateUserMenu(QuanoLix.AlfaButton aParentBtn, string anId)
  {
    // Object-view apps and sessions without a user get no user menu.
    if (this.IsObjectView)
      return;

    if (this.ms.User == null)
      return;

    bool isExpandInPassiveMode = false;
    if (this.appClientType == AppClientType.Expand && this.ms.ExpandManager != null)
      isExpandInPassiveMode = this.ms.ExpandManager.Changed;

    QuanoLix.AlfaButton aChildBtn = aParentBtn.CreateChildButton();
    // For Background in Expand
    aChildBtn.RescanAfterExecution = this.appClientType == AppClientType.Expand;
    aChildBtn.Name = "User";
    aChildBtn.Id = anId + "1";

    // The caption is the user's reference image when the scheme asks for it, otherwise the user
    // name.
    string sUserCaption = this.ms.GuiScheme.UserMenuCaptionFromClassSetting ? this.ms.GetRefImage(this.ms.User.Reference).Image : this.ms.User.Name;

    aChildBtn.Caption = sUserCaption;
    aChildBtn.Picture = this.ModelSource.GuiScheme.AppHeaderBtnImgUser;
    // In expand mode the hint shows the toolbar info (only with a reduced toolbar height), the
    // user image and the scheme name, separated by " / ".
    if (this.webAppMode == AlfaWebAppMode.Expand || this.ms.ExpandManager != null)
      aChildBtn.Hint = (ms.GuiScheme.MainToolbarReducedHeight ? GetMainToolbarInfo(ms) + " / " : "") + this.ms.GetRefImage(this.ms.User.Reference).Image + " / " + this.ms.GuiScheme.Name;
    

    AlfaButton aChildBtn2 = null;
    
    // Logout is offered to non-expert users; AllowRelogin always allows it here.
    if (!ms.User.IsExpert && this.AllowRelogin())
    {
      aChildBtn2 = aChildBtn.CreateChildButton();
      aChildBtn2.Name = "Logout";
      aChildBtn2.Id = anId + "1_1";
      aChildBtn2.Caption = Tr.Translate("Log out...");
      aChildBtn2.Enabled = !isExpandInPassiveMode;
    }
    
    if (!this.IsObjectView)
    {
      var mmCultures = this.ms.MultiCultureManager.MMCultures;
      
      // A language menu appears only with more than one culture; each entry's name carries the
      // base culture id, and the current culture is marked selected.
      if (mmCultures.Count > 1)
      {
        AlfaButton aLangBtnFather = aChildBtn.CreateChildButton();
        aLangBtnFather.RescanAfterExecution = false;
        aLangBtnFather.Name = "Language";
        aLangBtnFather.Id = anId + "1_9";
        var  aMmc = mmCultures.Find(this.ms.MMCulture);
        if (aMmc == null)
          aMmc = new AlfaMMCulture(this.ms.MMCulture);
        aLangBtnFather.Caption = Tr.Translate("Language");
        aLangBtnFather.Enabled = !isExpandInPassiveMode;

        for (int i = 0; i < mmCultures.Count; i++)
        {
          aChildBtn2 = aLangBtnFather.CreateChildButton();
          aChildBtn2.RescanAfterExecution = false;

          aMmc = mmCultures[i];
          string aNativeName = aMmc.NativeName;
          // The native name gets an upper-case first letter, so "deutsch" becomes "Deutsch".
          aNativeName = aNativeName.Substring(0, 1).ToUpper() + aNativeName.Substring(1);
          aChildBtn2.Id = aLangBtnFather.Id + "_" + i.ToString();
          aChildBtn2.Name = "SelectLanguage_" + aMmc.BaseCulture.ToString(CultureInfo.InvariantCulture);
          aChildBtn2.Caption = aNativeName;
          aChildBtn2.Selected = aMmc.BaseCulture == this.ms.MMCulture;
          aChildBtn2.Enabled = !isExpandInPassiveMode;
        }
      }      
    }        

    // The profile menu lists only profiles applicable to the device client: browsers see All and
    // Browser profiles, apps see All and App profiles. Ids keep the profile index, so hidden
    // profiles leave gaps.
    if (this.appClientType == AppClientType.Standard && ms.User.ExecutableProfiles.Count >= 1 &&
        ms.Solution.PlatformConfiguration.ShowProfileMenu)
    {
      AlfaButton aPrbtn = aChildBtn.CreateChildButton();
      aPrbtn.RescanAfterExecution = false;
      aPrbtn.Name = "Profiles";
      aPrbtn.Id = anId + "1_2";
      aPrbtn.Caption = Tr.Translate("Change User Profile");
      
      for (int i = 0; i < ms.User.ExecutableProfiles.Count; i++)
      {
        var userProfile = this.ms.User.ExecutableProfiles[i];
        bool bShow = false; 
        switch (DeviceClient)
        {
          case DeviceClientType.Browser:
            bShow = userProfile.ApplicableType == AlfaUserProfile.ApplicableTypes.All || userProfile.ApplicableType == AlfaUserProfile.ApplicableTypes.Browser;
            break;
          case DeviceClientType.App:
            bShow = userProfile.ApplicableType == AlfaUserProfile.ApplicableTypes.All || userProfile.ApplicableType == AlfaUserProfile.ApplicableTypes.App;
            break;
        }

        if (bShow)
        {
          aChildBtn2 = aPrbtn.CreateChildButton();
          aChildBtn2.RescanAfterExecution = false;
          aChildBtn2.Name = "SetProfile_" + this.ms.User.ExecutableProfiles[i].Name;
          aChildBtn2.Id = anId + "1_2_" + i.ToString();
          aChildBtn2.Caption = Tr.TranslateMM(userProfile.Name);
          aChildBtn2.Hint = Tr.TranslateMM(userProfile.Description);
          if (userProfile.Name == this.ms.User.CurrentProfile.Name)
            aChildBtn2.Selected = true;
        }
      }      
    }
    
    // Password change is offered only in standard authentication mode, to named users who are not
    // anonymous.
    if (ms.Alias.AuthConfiguration.AuthenticationMode == AuthenticationModes.Standard && ms.User.Name != "" && ms.User.Type != UserType.Anonymous)
    {
      aChildBtn2 = aChildBtn.CreateChildButton();
      aChildBtn2.RescanAfterExecution = false;
      aChildBtn2.Name = "ChangePassword";
      aChildBtn2.Id = anId + "1_3";
      aChildBtn2.Caption = Tr.Translate("Change Password...");
      aChildBtn2.Enabled = !isExpandInPassiveMode;
    }
    
    if (ms.User.Name != "" && ms.User.Type != UserType.Anonymous)
    {
      if (appClientType == AppClientType.Standard)
      {
        // A mandate master counts one extra choice for All Mandates. So two real mandates, or one
        // mandate plus master rights, make the menu appear when the rights manager uses mandate
        // mode.
        int imandates = this.ms.User.Mandates.Count;

        if (this.ms.User.MandateMaster)
          imandates++;

        if (imandates > 1 && this.ms.RightsManager.ManagerDef.MandateMode)
        {
          AlfaButton aMandateBtnFather = aChildBtn.CreateChildButton();
          aMandateBtnFather.RescanAfterExecution = false;
          aMandateBtnFather.Name = "ChangeMandate";
          aMandateBtnFather.Id = anId + "1_4";
          aMandateBtnFather.Caption = Tr.Translate("Change User Mandate");
         AlfaCore.AlfaMandateArray mandates = this.ms.MandateManager.GetUserMandates(this.ms.User);
          
          if (mandates.Count == 0)
            return;
          
          // The All Mandates entry uses mandate id 0, which ChangeUserMandate stores as -1.
          if (this.ms.User.MandateMaster)
          {
            aChildBtn2 = aMandateBtnFather.CreateChildButton();
            aChildBtn2.RescanAfterExecution = false;
            aChildBtn2.Name = "ChangeMandate__0";
            aChildBtn2.Id = anId + "1_4_0";
            aChildBtn2.Caption = Tr.Translate("All Mandates");
            if (this.ms.User.CurrentMandate == -1)
              aChildBtn2.Selected = true;
          }
          for (int j = 0; j < mandates.Count; j++)
          {
            AlfaCore.AlfaMandate aMandate = mandates[j];
            aChildBtn2 = aMandateBtnFather.CreateChildButton();
            aChildBtn2.RescanAfterExecution = false;
            aChildBtn2.Name = "ChangeMandate_" + aMandate.Id.ToString();
            aChildBtn2.Id = anId + "1_4_" + aMandate.Id.ToString();
            aChildBtn2.Caption = aMandate.Name;
            if (this.ms.User.CurrentMandate == aMandate.Id)
              aChildBtn2.Selected = true;
          }
        }
      }
      if (ms.Solution.PlatformConfiguration.ShowUserSettingsMenu && appClientType == AppClientType.Standard)
      {
        aChildBtn2 = aChildBtn.CreateChildButton();
        aChildBtn2.RescanAfterExecution = false;
        aChildBtn2.Name = "UserSettings";
        aChildBtn2.Id = anId + "1_5";
        aChildBtn2.Caption = Tr.Translate("User Settings...");
      }
      if (appClientType == AppClientType.Standard)
      {
        aChildBtn2 = aChildBtn.CreateChildButton();
        aChildBtn2.RescanAfterExecution = false;
        aChildBtn2.Name = "MyContentItems";
        aChildBtn2.Id = anId + "1_5a";
        aChildBtn2.Caption = Tr.Translate(AlfaUIControlTexts.MyContentItems.GetDescription());
      }
      if (ms.Solution.PlatformConfiguration.ShowPersonalInfoMenu && ms.User != null && ms.User.Type != UserType.Master)
      {
        aChildBtn2 = aChildBtn.CreateChildButton();
        aChildBtn2.RescanAfterExecution = false;
        aChildBtn2.Name = "UserPersonalInfo";
        aChildBtn2.Id = anId + "1_6";
        aChildBtn2.Caption = Tr.Translate("Personal Info...");
        aChildBtn2.Enabled = !isExpandInPassiveMode;
      }
    }
    
    // Profile requests come from the cached GetProfilesForRequest result; each entry's tag holds
    // the profile reference, and errors are only logged.
    if (appClientType == AppClientType.Standard)
    {
      try
      {
        if (this.ms.Solution.PlatformConfiguration.ShowProfileSelfAdminMenu)
        {
          AlfaCore.AlfaDataSet ds = this.GetProfilesForRequest();
          if (!AlfaCore.AlfaDataSet.IsNullOrEmpty(ds))
          {
            aChildBtn2 = aChildBtn.CreateChildButton();
            aChildBtn2.RescanAfterExecution = false;
            aChildBtn2.Name = "ProfileRequests";
            aChildBtn2.Id = anId + "1_8";
            aChildBtn2.Caption = Tr.Translate("Assign User Profile");
            for (int i = 0; i < ds.Count; i++)
            {
              AlfaButton aProfileBtn = aChildBtn2.CreateChildButton();
              aProfileBtn.Name = "RequestProfile_" + ds[i].Reference;
              aProfileBtn.RescanAfterExecution = false;
              aProfileBtn.Id = anId + "1_8_" + i.ToString();
              aProfileBtn.Caption = Tr.Translate(ds.GetString(i, "NAME"));
              aProfileBtn.Tag = ds[i].Reference;
            }
          }
        }
      }
      catch (Exception ex)
      {
        LogHelper.WriteDebug(LogSubjects.All, ex.Message, ex);
      }
    }

    // The recording buttons go under the user button.
    this.CreateRecordNavButton(aChildBtn2, aChildBtn, anId);

    this.CreateTeamsAuthorizationButton(aChildBtn, anId);
  }

  /// <summary>
  /// Adds a button to request a Teams authorization code. It appears for standard clients whose
  /// named or master user has a Teams user id, when Teams is enabled in the stored configuration;
  /// errors are logged and the button is left out.
  /// </summary>
  private void CreateTeamsAuthorizationButton(QuanoLix.AlfaButton aUserBtn, string anId)
  {
      try
      {
          if (appClientType != AppClientType.Standard)
              return;

          if (this.ms.User != null && !string.IsNullOrEmpty(this.ms.User.teamsInfo.TeamsUserId))
          {
              if (this.ms.User.Type == UserType.NamedUser || ms.User.Type == UserType.Master)
              {
                  // A web server address that consists only of slashes ends the method; an empty
                  // address does not.
                  var WebServer = ModelSource.GetWebServer();
                  if (!string.IsNullOrEmpty(WebServer))
                  {
                      WebServer = WebServer.TrimEnd("/");
                      if (string.IsNullOrEmpty(WebServer))
                          return;
                  }
                  
                  AlfaCore.AlfaMSTeamsSharedConfiguration dbConfigs = AlfaCore.AlfaMSTeamsConfigurationManager.GetMSTeamsConfig(this.ms);
                  if (dbConfigs.TeamsEnabled)
                  {                      
                      QuanoLix.AlfaButton aChildBtn2 = aUserBtn.CreateChildButton();
                      aChildBtn2.RescanAfterExecution = false;
                      aChildBtn2.Name = "RequestTeamsAuthorizationCode";
                      aChildBtn2.Id = anId + "1_12";
                      aChildBtn2.Caption = Tr.Translate("Request MS Teams Authorization Code");
                      aChildBtn2.Picture = dbConfigs.Teamsinternalconfig.MenuAuthCodePicture;
                      aChildBtn2.Hint = Tr.Translate("Please, use this button to request a MS Teams authorization code.");
                  }
              }
          }
      }
      catch (Exception ex)
      {
          LogHelper.WriteDebug(LogSubjects.All, ex.Message, ex);
      }

  }

  /// <summary>
  /// Builds "alias / profile / mandate" for the toolbar; alias "Prod", profile "Sales" and mandate
  /// "North" give "Prod / Sales / North". The mandate part is only added together with a profile,
  /// and any error returns what was built so far.
  /// </summary>
  public static string GetMainToolbarInfo(AlfaModelSource ms)
  {
    string toolBarString = "";

    try
    {
      toolBarString = ms.Alias.Name;
      // Profile information
      if (ms.User.CurrentProfile != null && !string.IsNullOrEmpty(ms.User.CurrentProfile.Name))
      {
        toolBarString += " / "+Tr.TranslateMM(ms.User.CurrentProfile.Name);

        // Mandate name (if you have changed it)
        string aMandateName = GetCurrentMandateName(ms);
        if (aMandateName != "")
          toolBarString += " / " + aMandateName;
      }
    }
    catch { }

    return toolBarString;
  }

  /// <summary>
  /// Returns the mandate name for ids 1 and above, "All Mandates" for -1 when the user is a mandate
  /// master, and otherwise an empty string; an unknown id also gives an empty string.
  /// </summary>
  public static string GetCurrentMandateName(AlfaModelSource ms)
  {
    string aMandateName = "";
    if (ms.User.CurrentMandate >= 1)
    {
      AlfaCore.AlfaMandate mandate = ms.MandateManager.GetMandateByID(ms.User.CurrentMandate);
      if (mandate != null)
        aMandateName += mandate.Name;
    }
    else if (ms.User.CurrentMandate == -1 && ms.User.MandateMaster)
    {
      aMandateName += Tr.Translate("All Mandates");
    }
    return aMandateName;
  }

  /// <summary>
  /// Appends toolbar info to a page title only when ARIA is used, separating a non-empty title with
  /// ". "; for example, "Orders" becomes "Orders. Database info: Prod / Sales". Without ARIA or
  /// without a model source the title is returned unchanged, null included.
  /// </summary>
  public static string AddDbInfoToPageTitle(AlfaModelSource? ms, string? aTitle)
  {
    if ((ms != null) && ms.UseAria)
    {
      var dbInfo = GetMainToolbarInfo(ms);

      if (!string.IsNullOrEmpty(dbInfo))
      {
        if(!string.IsNullOrEmpty(aTitle))
        {
          aTitle += ". ";
        }

        aTitle += Tr.Translate("Database info: ") + dbInfo;
      }
    }

    return aTitle;
  }

  /// <summary>
  /// Adds the record and show guided navigation buttons for standard clients, when the user may
  /// create recordings and the profile menu is shown; the aBtn argument is only used as a local
  /// variable.
  /// </summary>
  private void CreateRecordNavButton(AlfaButton aBtn, AlfaButton aUserBtn, string anId)
  {
    if (!ms.User.CanCreateNavRecordings || !ms.Solution.PlatformConfiguration.ShowProfileMenu ||
        appClientType != AppClientType.Standard)
      return;
    aBtn = aUserBtn.CreateChildButton();
    aBtn.RescanAfterExecution = false;
    aBtn.Name = "RecGuidedNavFlow";
    aBtn.Id = anId + "1_10";
    aBtn.Caption = Tr.Translate("Record Guided Navigation Flow");
    aBtn = aUserBtn.CreateChildButton();
    aBtn.RescanAfterExecution = false;
    aBtn.Name = "PlayGuidedNavFlow";
    aBtn.Id = anId + "1_11";
    aBtn.Caption = Tr.Translate("Show Guided Navigation Flow");
  }

  /// <summary>
  /// Standard system action for adding the current view to favorites; it stays enabled in show
  /// mode.
  /// </summary>
  public AlfaButton CreateAddToBookmarkButton()
  {
      return new AlfaButton()
      {
          ApplyTo = "System",
          IsStandard = true,
          DisableInShowMode = false,
          Operation = ButtonOperation.CreateBookmark,
          Name = "addBookmark",
          Caption = Tr.Translate("Add to Favorites"),
          Hint = "",
          Type = AlfaButtonType.Action,
          Picture = "FavoritesTeal"
      };
  }

  /// <summary>
  /// Builds the Bookmark menu: the optional full bookmark tree, a current-view bookmarks entry that
  /// starts disabled, and the bookmark desktop. For a current view with a definition, it adds
  /// create-bookmark and mail-express-view entries, enabled according to view type and permissions.
  /// </summary>
  public void CreateBookMarkMenu(AlfaButton aParentBtn, string anId)
  {
    // General favorites    
    AlfaButton aSubBtn = aParentBtn.CreateChildButton();
    aSubBtn.RescanAfterExecution = true;
    aSubBtn.Name = "Bookmarks";
    aSubBtn.Id = "_bmk_top";
    aSubBtn.Caption = Tr.Translate("Bookmark");
    aSubBtn.Picture = this.ModelSource.GuiScheme.AppHeaderBtnImgBookmark;

    if (this.ModelSource.GuiScheme.ShowBmkTreeInMenu)
    {
      this.CreateBookmarksTree(aSubBtn);
    }

    AlfaButton aCurrentViewBtn = aSubBtn.CreateChildButton();

    aCurrentViewBtn.RescanAfterExecution = false;
    aCurrentViewBtn.Name = "ShowCurrentViewBookmarks";
    aCurrentViewBtn.Id = anId + "0";
    aCurrentViewBtn.Caption = Tr.Translate("Bookmarks for Current View");
    aCurrentViewBtn.Picture = this.ModelSource.GuiScheme.AppHeaderBtnImgBookmarkCurrentView;
    aCurrentViewBtn.Enabled = false;

    AlfaButton aChildBtn = aSubBtn.CreateChildButton();
    aChildBtn.RescanAfterExecution = false;
    aChildBtn.Name = "ShowBookmarkView";
    aChildBtn.Id = anId + "1";
    aChildBtn.Caption = Tr.Translate("Show Bookmarks Desktop");
    aChildBtn.Picture = this.ModelSource.GuiScheme.AppHeaderMnuImgShowBookmark;

    if (this.CurrentView != null && ms.User.Name != "")
    {
      PresentationObjectArray aPObjects = new PresentationObjectArray();
      this.CurrentView.GetChildObjects(aPObjects);
      AlfaView aView = null;
      // The last non-splash-screen view under the current view decides which entries are enabled.
      for (int i = aPObjects.Count - 1; i >= 0; i--)
      {
        if (aPObjects[i] is AlfaView && ((AlfaView)aPObjects[i]).ViewType != AlfaViewType.SplashScreen)
        {
          aView = (AlfaView)aPObjects[i];
          break;
        }
      }

      if (aView != null && aView.ViewDef != null)
      {
        aChildBtn = aSubBtn.CreateChildButton();
        aChildBtn.Name = "CreateBookmark";
        aChildBtn.Id = anId + "2";
        aChildBtn.Caption = Tr.Translate("Create Bookmark...");
        aChildBtn.Picture = this.ModelSource.GuiScheme.AppHeaderMnuImgCreateBookmark;
        aChildBtn.Enabled = false;

        if (aView.ViewType == AlfaViewType.ObjectView || aView.ViewType == AlfaViewType.GraphicView || aView.ViewType == AlfaViewType.Report || aView.ViewType == AlfaViewType.DataWorkbench)
        {
          // An explorer that disallows bookmarks disables the entry even when an inner view allows
          // them.
          if (this.CurrentView.ViewType == AlfaViewType.Explorer && !this.CurrentView.ViewDef.CanCreateBookmark)
          {
            aChildBtn.Enabled = false;
          }
          else if (aView.ViewDef.CanCreateBookmark)
          {
            aChildBtn.Enabled = true;
          }

          if (this.ModelSource.GuiScheme.ShowCurrentViewBmkTreeInMenu)
          {
            try
            {
              this.CreateBookmarksCurrentViewTree(aCurrentViewBtn, aView);
            }
            catch (Exception ex)
            {
              LogHelper.WriteDebug(LogSubjects.All, ex.Message);
            }
          }
        }
  
          //Create Expressview button
          
          if (!ms.User.IsExpert)
          {
              // Admin profiles only get the express view entry when the solution option enables it
              // for them; expert users never get it.
              bool createAdmBtn = true;
              if (this.ms.User.CurrentProfile != null && this.ms.User.CurrentProfile.IsAdmin)
                  createAdmBtn = AlfaCore.SolutionOptionsManager.GetOptions(ModelSource.Context).EnableExpressViewForAdminProfiles;

              if (createAdmBtn)
              {
                  aChildBtn = aSubBtn.CreateChildButton();
                  aChildBtn.Name = "MailExpressView";
                  aChildBtn.Id = anId + "3";
                  aChildBtn.Caption = Tr.Translate("Mail Express View...");
                  aChildBtn.Picture = this.ModelSource.GuiScheme.AppHeaderMnuImgSendExprView;
                  aChildBtn.Enabled = false;

                  if (ms.User.Type != UserType.Master)
                  {
                      if (aView.ViewType == AlfaViewType.Report || aView.ViewType == AlfaViewType.GraphicView || aView.ViewType == AlfaViewType.ObjectView)
                      {
                          AlfaCore.AlfaClass aClass = this.ModelSource.FindClassByName("CntxExplorerRoot");

                          if (this.CurrentView.ViewType == AlfaViewType.Explorer && !this.CurrentView.ViewDef.CanCreateExpressView)
                          {
                              aChildBtn.Enabled = false;
                          }
                          else if (aView.ViewDef.OwnerTag is AlfaReport)
                          {
                              // For reports, both the report and the view must allow express
                              // views, and the base reference must point to a stored object or to
                              // the CntxExplorerRoot class.
                              aChildBtn.Enabled = ((AlfaReport)aView.ViewDef.OwnerTag).CanCreateExpressView && aView.ViewDef.CanCreateExpressView &&
                                                  (aView.BaseReference.InstanceId >= 0 || aView.BaseReference.ClassId == aClass.Id);
                          }
                          else
                          {
                              aChildBtn.Enabled = aView.ViewDef.CanCreateExpressView
                                  && (aView.BaseReference.InstanceId >= 0 || aView.BaseReference.ClassId == aClass.Id);
                          }
                      }
                  }
              }
  
          }
      }
    }
    // The splash screen editor is offered only without ARIA and when the splash screen feature is
    // enabled.
    if (!this.ModelSource.UseAria && AlfaCore.SplashScreen.IsFunctionalityEnabled(this.ModelSource))
    {
      aChildBtn = aSubBtn.CreateChildButton();
      aChildBtn.Name = "SplashScreen";
      aChildBtn.Id = anId + "4";
      aChildBtn.Caption = Tr.Translate("Edit Splash-Screen...");
      aChildBtn.Picture = this.ModelSource.GuiScheme.AppHeaderMnuImgEditSplashScreen;
    }
  }

  /// <summary>
  /// Adds the bookmark folder tree under the menu root when the current user has any bookmarks and
  /// the tree has at least one entry.
  /// </summary>
  private void CreateBookmarksTree(AlfaButton aRootBtn)
  {
    AlfaReference aCurUserRef = ModelSource.Context.GetCurrentUser().Reference;
    
    if (!aCurUserRef.IsEmpty)
    {
      var sql = new AlfaSql(AlfaCore.AppBookMark.BookmarkClass, "NAME", "NAME");
      sql.Where = "USER CONTAINS '" + aCurUserRef + "'";

      if (ModelSource.Context.GetDataSet(sql).Count > 0)
      {
        AlfaButton btn = new AlfaButton();
        if (CreateBmkSubtree(btn, AlfaBookmarkDesktop.EmptyFolderRef))
        {
          btn.Name = "BmkTreeMenu";
          btn.Caption = Tr.Translate("Bookmarks");
          btn.Id = AlfaBookmarkDesktop.EmptyFolderRef.ToString();
          btn.Picture = ModelSource.GuiScheme.AppHeaderMnuImgBmkTreeRoot;
          aRootBtn.MenuItems.Add(btn);
        }
      }
    }
  }

  /// <summary>
  /// Enables and fills the current-view bookmarks entry when bookmarks for the view exist. Its
  /// caption names what they belong to: the object in an explorer, the report, the object's profile
  /// or cockpit, or the page view.
  /// </summary>
  private void CreateBookmarksCurrentViewTree(AlfaButton aBtn, AlfaView currentView)
  {
    AlfaReference aCurUserRef = ModelSource.Context.GetCurrentUser().Reference;

    if (!aCurUserRef.IsEmpty)
    {
      AlfaDataSet allBookmarksCV = AlfaBookmarkDesktop.CurrentViewBookmarks(this.ModelSource, currentView);
      if (allBookmarksCV != null && allBookmarksCV.Count > 0)
      {
        aBtn.Enabled = true;
        if (currentView.Parent != null && currentView.Parent is AlfaPresentationExplorer)
          aBtn.Caption = Tr.Translate("Bookmarks for Current Object");
        else if (currentView.ViewType == AlfaViewType.Report)
          aBtn.Caption = Tr.Translate("Bookmarks for Current Report");
        else if (currentView.ViewType == AlfaViewType.ObjectView)
        {
          if (currentView.ObjectView != null)
          {
            AlfaButton tabBtn = currentView.ObjectView.GetSelectedTabButton();
            if (tabBtn != null && tabBtn.Name == "Profile")
              aBtn.Caption = Tr.Translate("Bookmarks for Current Object Profile");
            else
              aBtn.Caption = Tr.Translate("Bookmarks for Current Object Cockpit");
          }
        }
        else if (currentView.ViewType == AlfaViewType.GraphicView)
          aBtn.Caption = Tr.Translate("Bookmarks for Current Page View");
        AlfaDataSet allBookmarksCVFolders = AlfaBookmarkDesktop.GetDataSetUserFoldersCurrentViewTree(this.ms, allBookmarksCV);
        AlfaDataSet aBmkCVDataset = AlfaBookmarkDesktop.CreateBookmarkDataSetCurrentView(this.ms, allBookmarksCVFolders);
        CreateBmkSubtreeCurrentView(aBtn, AlfaBookmarkDesktop.EmptyFolderRef, aBmkCVDataset);
      }
    }
  }

  /// <summary>
  /// Recursively adds the bookmarks and folders of one folder of the current-view set. A folder
  /// without any descendant bookmark is dropped, and the return value tells the caller whether
  /// anything was added.
  /// </summary>
  private bool CreateBmkSubtreeCurrentView(AlfaButton aParentBtn, AlfaReference parentFolderRef, AlfaDataSet allBookmarks)
  {
    AlfaDataSet aBmkDataset = AlfaBookmarkDesktop.FilterBookmarkDataSetCurrentView(this.ms, parentFolderRef, BookmarkDesktopTab.FolderBookmarks, allBookmarks);
    bool bHasChild = false;

    for (int i = 0; i < aBmkDataset.Count; i++)
    {
      AlfaDataSetRow aRow = aBmkDataset[i];
      AlfaButton aChildBtn = new AlfaButton();
      
      if (AlfaBookmarkDesktop.IsFolder(this.ms, aRow.Reference))
      {
        if (!CreateBmkSubtreeCurrentView(aChildBtn, aRow.Reference, allBookmarks))
          aChildBtn = null;
      }
      
      if (aChildBtn != null)
      {
        bHasChild = true;
        // The "_cv" suffix makes these ids differ from those of the same bookmarks in the full
        // tree.
        aChildBtn.Id = aRow.Reference.ToString() + "_cv";
        this.SetBmkButtonFromDsrow(aChildBtn, aBmkDataset, i);
        aParentBtn.MenuItems.Add(aChildBtn);
      }
    }
    return bHasChild;
  }

  /// <summary>
  /// Same recursion over the user's full bookmark folders, querying the content of each folder
  /// separately.
  /// </summary>
  private bool CreateBmkSubtree(AlfaButton aParentBtn, AlfaReference parentFolderRef)
  {
    AlfaReference aCurUserRef = ModelSource.Context.GetCurrentUser().Reference;
    AlfaDataSet aBmkDataset = AlfaBookmarkDesktop.CreateBookmarkDataSet(this.ms, aCurUserRef, parentFolderRef, BookmarkDesktopTab.FolderBookmarks);
    bool bHasChild = false;

    for (int i = 0; i < aBmkDataset.Count; i++)
    {
      AlfaDataSetRow aRow = aBmkDataset[i];
      AlfaButton aChildBtn = new AlfaButton();

      if (AlfaBookmarkDesktop.IsFolder(this.ms, aRow.Reference))
      {
        if (!CreateBmkSubtree(aChildBtn, aRow.Reference))
          aChildBtn = null;
      }

      if (aChildBtn != null)
      {
        bHasChild = true;
        aChildBtn.Id = aRow.Reference.ToString();
        this.SetBmkButtonFromDsrow(aChildBtn, aBmkDataset, i);
        aParentBtn.MenuItems.Add(aChildBtn);
      }
    }
    return bHasChild;
  }

  /// <summary>
  /// Names longer than 73 characters are cut to 70 plus "...", so the caption is at most 73
  /// characters long; an 80-character name shows its first 70 characters and the dots.
  /// </summary>
  private void SetBmkButtonFromDsrow(AlfaButton aBtn, AlfaDataSet ds, int iRow)
  {
    aBtn.Name = "BmkTreeMenu";
    string caption = ds.GetString(iRow, "NAME");

    if (caption.Length > 73)
    {
      caption = caption.Substring(0, 70) + "...";
    }

    aBtn.Caption = caption;
  }

  private void SetBmkButtonFromDsrowCurrentView(AlfaButton aBtn, AlfaDataSet ds, int iRow)
  {
    aBtn.Name = "ShowCurrentViewBookmarks";
    string caption = ds.GetString(iRow, "NAME");

    if (caption.Length > 73)
    {
      caption = caption.Substring(0, 70) + "...";
    }

    aBtn.Caption = caption;
  }

  /// <summary>
  /// Adds a Collaboration menu with a desktop entry when the alias enables collaboration.
  /// </summary>
  private void CreateCollaborationMenu(AlfaButton aParentBtn, string anId)
  {
    if (!this.ms.Alias.Collaboration)
      return;

    AlfaButton aSubBtn = aParentBtn.CreateChildButton();
    aSubBtn.RescanAfterExecution = false;
    aSubBtn.Name = "Collaboration";
    aSubBtn.Id = anId + "1";
    aSubBtn.Caption = Tr.Translate("Collaboration");

    AlfaButton aChildBtn = aSubBtn.CreateChildButton();

    aChildBtn.Name = "CollaborationExplorer";
    aChildBtn.Caption = Tr.Translate("Collaborations Desktop");
    aChildBtn.Id = aSubBtn.Id + "_1";
  }
  
  /// <summary>
  /// Collects the navigation steps of every non-splash-screen view in GetChildObjects order and
  /// numbers them 0, 1, 2 and so on across all views.
  /// </summary>
  public AlfaNavigationStepArray GetNavigationSteps()
  {
    AlfaNavigationStepArray aSteps = new AlfaNavigationStepArray();

    PresentationObjectArray aChildren = new PresentationObjectArray();
    this.GetChildObjects(aChildren);

    for (int i = 0; i < aChildren.Count; i++)
    {
      IPresentationObject aObjAux = aChildren[i];

      if (aObjAux is AlfaView)
      {
        AlfaView aAux = (AlfaView)aObjAux;

        if (aAux.ViewType != AlfaViewType.SplashScreen)
        {
          AlfaNavigationStepArray aStepRes = aAux.GetNavigationSteps();

          for (int j = 0; j < aStepRes.Count; j++)
          {
            aSteps.Add(aStepRes[j]);
          }
        }
      }
    }

    for (int i = 0; i < aSteps.Count; i++)
    {
      aSteps[i].Index = i;
    }

    return aSteps;
  }

  /// <summary>
  /// Rebuilds the help entry list. Each entry is "caption|file"; automated help entries add the
  /// automated-help prefix to the file and a third "|key" part that names the owner, for example
  /// "Profile:Sales". Entries come from the solution, the start guide page, the profile, the
  /// current business function and the objects under the current view.
  /// </summary>
  public virtual void CreateHelpEntries()
  {
    this.helpEntries.Clear();
    string anEntry = Tr.Translate("Solution Help") + "|" +
      AlfaHelpManager.GetHelpFile(this.ms,"SolutionHelp", "");
    this.helpEntries.Add(anEntry);

    // The search entry uses the fixed token "SearchOnHelp" in place of a file.
    anEntry = Tr.Translate("Solution Help Search") + "|" + "SearchOnHelp";
    this.helpEntries.Add(anEntry);

      // GuidePage automated help:
      if (this.startGuidePage != null)
      {
        AlfaCore.GPStartPageBase gp = this.startGuidePage;
        //Automated Help for Guided View/Page will be called using this key
        string automatedHelpFile = gp.AutomatedHelpIndex;
        // Guide views and guide pages get keys made of "GuideView:" or "GuidePage:" plus the page
        // name.
        if (!string.IsNullOrEmpty(automatedHelpFile))
        {
          string name = gp.Name;
          string key = "";
          if (gp is AlfaCore.GPStartView)
          {
            key = "GuideView:" + gp.Name;
            anEntry = Tr.Translate("Automated Assistant on ") + name + "|" 
              + AlfaCore.AutomatedHelp.AUTOMATED_HELP_PREFIX + automatedHelpFile +"|" + key;
          }
          else
          {
            key = "GuidePage:" + gp.Name;
            anEntry = Tr.Translate("Automated Assistant on ") + name + "|"
              + AlfaCore.AutomatedHelp.AUTOMATED_HELP_PREFIX + automatedHelpFile + "|" + key;
          }
          helpEntries.Adjoin(anEntry);
        }
      }


      // The current profile must be present here; profile help, custom help and automated help
      // each add an entry when their file resolves.
      AlfaCore.AlfaUserProfile aPr = this.ms.User.CurrentProfile;
      string helpFile = aPr.GetHelpFile(this.ms);
      if (!string.IsNullOrEmpty(helpFile))
      {
        string name = aPr.Name;
        anEntry = Tr.Translate("Help on ") + name + "|" + helpFile;
        this.helpEntries.Adjoin(anEntry);
      }

      // custom help:
      helpFile = aPr.GetCustomHelpFile(this.ms);
      if (!string.IsNullOrEmpty(helpFile))
      {
        string name = aPr.Name;
        anEntry = Tr.Translate("Custom Help on ") + name + "|" + helpFile;
        this.helpEntries.Adjoin(anEntry);
      }
      //Profile Automated Help:
      helpFile = aPr.GetAutomatedHelpFile(this.ms);
      if (!string.IsNullOrEmpty(helpFile))
      {
        string profileName = aPr.Name;
        string helpKey = "Profile:" + aPr.Name;
        anEntry = Tr.Translate("Automated Help on ") + profileName + "|"
           + AlfaCore.AutomatedHelp.AUTOMATED_HELP_PREFIX + helpFile + "|"
           + helpKey;
        helpEntries.Adjoin(anEntry);
      }

      if (ms.Solution.CurrentFunction != null)
    {
      AlfaBFunction aFun = ms.Solution.CurrentFunction;

      string sHelpFile = aFun.HelpFile;
      string sHelpIndex = aFun.HelpIndex;

      // Function help is added when standard help is visible and file or index is non-blank;
      // custom help needs a well-formed absolute URI, and automated help a non-empty resolved
      // file.
      if (aFun.StandardHelpVisible)
      {
        if (sHelpFile.Trim() != "" || sHelpIndex.Trim() != "")
        {
          sHelpFile = AlfaHelpManager.GetHelpFile(ms, sHelpFile.Trim(), sHelpIndex.Trim());
          anEntry = Tr.Translate("Help on ") + Tr.TranslateMM(aFun.Caption) + "|" + sHelpFile;
          this.helpEntries.Add(anEntry);
        }
      }

      sHelpFile = "";
      
      string customHelpFile = aFun.CustomHelpIndex.Trim();
      customHelpFile = AlfaHelpManager.CreateUrlFromUserCustomHelpLink(ms, customHelpFile);
      if (!string.IsNullOrEmpty(customHelpFile) && Uri.IsWellFormedUriString(customHelpFile, UriKind.Absolute))
      {
        sHelpFile = customHelpFile;
        anEntry = Tr.Translate("Custom Help on ") + Tr.TranslateMM(aFun.Caption) + "|" + sHelpFile;
        this.helpEntries.Add(anEntry);
      }

      string automatedHelpFile = aFun.AutomatedHelpIndex.Trim();
      automatedHelpFile = AlfaHelpManager.CreateUrlFromUserCustomHelpLink(ms, automatedHelpFile);
      automatedHelpFile = AlfaCore.AutomatedHelp.GetAutomatedHelpFile(ms, automatedHelpFile);
      if (!string.IsNullOrEmpty(automatedHelpFile))
      {
        sHelpFile = automatedHelpFile;
        string key = "BusinessFunction:" + aFun.Name;

        anEntry = Tr.Translate("Automated Help on ") + Tr.TranslateMM(aFun.Caption) + "|" 
          + AlfaCore.AutomatedHelp.AUTOMATED_HELP_PREFIX + sHelpFile +"|" + key;
        this.helpEntries.Add(anEntry);
      }
    } // CurrentFunction != null

    // Applications and explorers add help from their definitions when file or index resolves to a
    // non-empty file; views add help according to their type.
    PresentationObjectArray aChildObjs = new PresentationObjectArray();
    this.GetChildObjects(aChildObjs);

    for (int i = 0; i < aChildObjs.Count; i++)
    {
      if (aChildObjs[i] is AlfaPresentationApplication)
      {
        AlfaPresentationApplication aApp = (AlfaPresentationApplication)aChildObjs[i];

          string sHelpFile = aApp.AppDef.HelpFile;
          string sHelpIndex = aApp.AppDef.HelpIndex;

          // Help file and index are only resolved when one of them is non-blank; a blank pair
          // skips the object.
          if (sHelpFile.Trim() != "" || sHelpIndex.Trim() != "")
          {
          sHelpFile = AlfaHelpManager.GetHelpFile(ms, sHelpFile, sHelpIndex);
        }

          if (sHelpFile == "")
            continue;

        anEntry = Tr.Translate("Help on ") + Tr.TranslateMM(aApp.AppDef.Caption) + "|" +sHelpFile;
        this.helpEntries.Adjoin(anEntry);
      }

      if (aChildObjs[i] is AlfaPresentationExplorer)
      {
        AlfaPresentationExplorer aExpl = (AlfaPresentationExplorer)aChildObjs[i];

          string sHelpFile = aExpl.ExplorerDef.HelpFile;
          string sHelpIndex = aExpl.ExplorerDef.HelpIndex;

          if (sHelpFile.Trim() != "" || sHelpIndex.Trim() != "")
          {
          sHelpFile = AlfaHelpManager.GetHelpFile(ms, sHelpFile, sHelpIndex);
        }

          if (sHelpFile == "")
            continue;

        anEntry = Tr.Translate("Help on ") + Tr.TranslateMM(aExpl.ExplorerDef.Caption) +" "+Tr.Translate("Explorer")+"|" + sHelpFile;
        this.helpEntries.Adjoin(anEntry);
      }

      if (aChildObjs[i] is AlfaView)
      {
        AlfaView aView = (AlfaView)aChildObjs[i];
              
        if (aView.ViewType != AlfaViewType.SplashScreen)
        {          
          //Automated assistant help for Composite View
          if (AlfaView.IsGuidePageViewDef(aView.ViewDef) && aView.HasTabs)
          {
            // For a guide page view with tabs, the first page control of the current tab whose
            // child has automated help adds one entry, keyed "GuidePage:" plus view name, "__" and
            // control id.
            string currentPageId = aView.Controls[0].CurrentPageId;
            AlfaControlArray aChildren = new AlfaControlArray();
            aView.Controls[0].GetAllChildControls(aChildren);
            for (int j = 0; j < aChildren.Count; j++)
            {
              if (aChildren[j].Id == currentPageId)
              {
                AlfaControl childControl = aChildren[j];
                AlfaControlArray child = new AlfaControlArray();
                childControl.GetAllChildControls(child);
                for (int k = 0; k < child.Count; k++)
                {
                  QuanoLix.AlfaControlDef defControl = aView.ViewDef.FindParentControl(child[k].ControlDef);
                  if (defControl != null && defControl.Type == ControlType.Page.ToString())
                  {
                    string automatedHelpFile = child[k].ControlDef.AutomatedHelpIndex;
                    if (!string.IsNullOrEmpty(automatedHelpFile))
                    {
                      automatedHelpFile = AlfaCore.AutomatedHelp.GetAutomatedHelpFile(ms, automatedHelpFile);
                      string key = AutomatedHelpOwner.GuidePage.ToString() + ":" + aView.Name + "__" + child[k].Id;
                      string helpCaption = "";

                      if (!string.IsNullOrEmpty(defControl.Caption))
                        helpCaption += AlfaCore.Tr.TranslateMM(defControl.Caption);
                      else
                        helpCaption += defControl.Name;

                      anEntry = Tr.Translate("Automated Help on ")
                        +helpCaption+ "|"                        
                        + AlfaCore.AutomatedHelp.AUTOMATED_HELP_PREFIX + automatedHelpFile + "|" + key;
                      helpEntries.Adjoin(anEntry);
                      break;
                    }
                  }
                }
                break;
              }
            }
          }
          //Object view
          if (aView.ViewType == AlfaViewType.ObjectView)
          { 
            // Object views use the class caption when the base class has a table, otherwise the
            // view caption; automated keys are "ViewClass:" plus the class name or "View:" plus
            // the view name.
            if (aView.HelpFile != "" || !string.IsNullOrEmpty(aView.CustomHelpFile) || !string.IsNullOrEmpty(aView.AutomatedHelpFile))
            { 
              AlfaCore.AlfaClass aClass = this.ms.FindClassById(aView.BaseReference.ClassId);
              if (aClass != null && aClass.HasTable)
              {
                if (!string.IsNullOrEmpty(aView.HelpFile))
                {
                  anEntry = Tr.Translate("Help on ") + aClass.Caption + "|" + aView.HelpFile;
                  this.helpEntries.Adjoin(anEntry);
                }
                if (!string.IsNullOrEmpty(aView.CustomHelpFile))
                {
                  anEntry = Tr.Translate("Custom Help on ") + aClass.Caption + "|" + aView.CustomHelpFile;
                  this.helpEntries.Adjoin(anEntry);
                }
                if (!string.IsNullOrEmpty(aView.AutomatedHelpFile))
                {
                  string key = "ViewClass:" + aClass.Name;

                  anEntry = Tr.Translate("Automated Help on ") 
                    +aClass.Caption + "|"
                    + AlfaCore.AutomatedHelp.AUTOMATED_HELP_PREFIX + aView.AutomatedHelpFile + "|" + key;
                  this.helpEntries.Adjoin(anEntry);
                }
              }
              else
              {
                if (!string.IsNullOrEmpty(aView.HelpFile))
                {
                  anEntry = Tr.Translate("Help on ") + aView.Caption + "|" + aView.HelpFile;
                  this.helpEntries.Adjoin(anEntry);
                }
                if (!string.IsNullOrEmpty(aView.CustomHelpFile))
                {
                  anEntry = Tr.Translate("Custom Help on ") + aView.Caption + "|" + aView.CustomHelpFile;
                  this.helpEntries.Adjoin(anEntry);
                }
                if (!string.IsNullOrEmpty(aView.AutomatedHelpFile))
                {
                  string key = "View:" + aView.Name;

                  anEntry = Tr.Translate("Automated Help on ") 
                    + aView.Caption + "|" 
                    + AlfaCore.AutomatedHelp.AUTOMATED_HELP_PREFIX + aView.AutomatedHelpFile + "|" + key;
                  this.helpEntries.Adjoin(anEntry);
                }
              }              
            }
            else if (aView.ObjectView != null)
            {
              // A view that holds an object view but has no help of its own uses the object view's
              // help; without a class table it falls back to the view's own files and the object
              // view's caption.
              if (aView.ObjectView.HelpFile != "")
              {
                AlfaCore.AlfaClass aClass = this.ms.FindClassById(aView.ObjectView.BaseReference.ClassId);
                if (aClass != null && aClass.HasTable)
                {
                  anEntry = Tr.Translate("Help on ") + aClass.Caption + "|" + aView.ObjectView.HelpFile;
                  this.helpEntries.Adjoin(anEntry);
                }
                else if (!string.IsNullOrEmpty(aView.HelpFile))
                {
                  anEntry = Tr.Translate("Help on ") + aView.ObjectView.Caption + "|" + aView.HelpFile;
                  this.helpEntries.Adjoin(anEntry);
                }
              }
              if (!string.IsNullOrEmpty(aView.ObjectView.CustomHelpFile))
              {
                AlfaCore.AlfaClass aClass = this.ms.FindClassById(aView.ObjectView.BaseReference.ClassId);
                if (aClass != null && aClass.HasTable)
                {
                  anEntry = Tr.Translate("Custom Help on ") + aClass.Caption + "|" + aView.ObjectView.CustomHelpFile;
                  this.helpEntries.Adjoin(anEntry);
                }
                else if (!string.IsNullOrEmpty(aView.CustomHelpFile))
                {
                  anEntry = Tr.Translate("Custom Help on ") + aView.ObjectView.Caption + "|" + aView.CustomHelpFile;
                  this.helpEntries.Adjoin(anEntry);
                }
              }
              if (!string.IsNullOrEmpty(aView.ObjectView.AutomatedHelpFile))
              {
                AlfaCore.AlfaClass aClass = this.ms.FindClassById(aView.ObjectView.BaseReference.ClassId);
                if (aClass != null && aClass.HasTable)
                {
                  string key = "ObjectViewClass:" + aView.ObjectView.Name;

                  anEntry = Tr.Translate("Automated Help on ") + aClass.Caption + "|" 
                    + AlfaCore.AutomatedHelp.AUTOMATED_HELP_PREFIX + aView.ObjectView.AutomatedHelpFile + "|" + key;
                  this.helpEntries.Adjoin(anEntry);
                }
                else if (!string.IsNullOrEmpty(aView.AutomatedHelpFile))
                {
                  string key = "ObjectView:" + aView.Name;

                  anEntry = Tr.Translate("Automated Help on ") + aView.ObjectView.Caption + "|" 
                    + AlfaCore.AutomatedHelp.AUTOMATED_HELP_PREFIX + aView.AutomatedHelpFile + "|" + key;
                  this.helpEntries.Adjoin(anEntry);
                }
              }
              //Cockpit help: Legacy and Automated
              //Currently only one cockpit helpFile can be used for each cockpit, the one that corresponds with the selected item's Name (legacy and automated)
              if (aView.ObjectView.ObjectViewDef != null && aView.ObjectView.ObjectViewDef.Cockpits.Count > 0)
              {
                // Only the cockpit matching the selected tab contributes help, at most one entry
                // of each kind, with the automated key "Cockpit:" plus its name.
                AlfaButton btn = aView.ObjectView.GetSelectedTabButton();
                string name = "";
                if(btn != null)
                  name = btn.Name;
                for (int i1 = 0; i1 < aView.ObjectView.ObjectViewDef.Cockpits.Count; i1++)
                {
                  if (name == aView.ObjectView.ObjectViewDef.Cockpits[i1].Name)
                  {
                    string cockpitHelpFile = "";
                    string standardHelpIndex = aView.ObjectView.ObjectViewDef.Cockpits[i1].HelpIndex;
                    string customHelpIndex = aView.ObjectView.ObjectViewDef.Cockpits[i1].CustomHelpIndex;

                    if (aView.ObjectView.ObjectViewDef.Cockpits[i1].StandardHelpVisible && standardHelpIndex.Trim() != "")
                    {
                      // The help file is resolved from the standard help index alone, since
                      // cockpitHelpFile is empty at this point.
                      cockpitHelpFile = AlfaHelpManager.GetHelpFile(ms, cockpitHelpFile.Trim(), standardHelpIndex.Trim());
                      if (cockpitHelpFile != "")
                      {
                        string aCaption = Tr.TranslateMM(aView.ObjectView.ObjectViewDef.Cockpits[i1].Caption);
                        anEntry = Tr.Translate("Help on ") + aCaption + "|" + cockpitHelpFile;
                        this.helpEntries.Add(anEntry);
                      }
                    }
                    cockpitHelpFile = "";
                    customHelpIndex = AlfaHelpManager.CreateUrlFromUserCustomHelpLink(ms, customHelpIndex);
                    if (!string.IsNullOrEmpty(customHelpIndex) && Uri.IsWellFormedUriString(customHelpIndex, UriKind.Absolute))
                    {
                      cockpitHelpFile = customHelpIndex;
                      string aCaption = Tr.TranslateMM(aView.ObjectView.ObjectViewDef.Cockpits[i1].Caption);
                      anEntry = Tr.Translate("Custom Help on ") + aCaption + "|" + cockpitHelpFile;
                      this.helpEntries.Add(anEntry);
                    }

                    string automatedHelpFile = aView.ObjectView.ObjectViewDef.Cockpits[i1].AutomatedHelpIndex;
                    automatedHelpFile = AlfaHelpManager.CreateUrlFromUserCustomHelpLink(ms, automatedHelpFile);
                    automatedHelpFile = AlfaCore.AutomatedHelp.GetAutomatedHelpFile(ms, automatedHelpFile);
                    // Without automated help, the cockpit loop ends here, after standard and
                    // custom help were added.
                    if (string.IsNullOrEmpty(automatedHelpFile))
                      break;

                    cockpitHelpFile = automatedHelpFile;
                    string helpCaption = Tr.TranslateMM(aView.ObjectView.ObjectViewDef.Cockpits[i1].Caption);
                    string key = "Cockpit:" + aView.ObjectView.ObjectViewDef.Cockpits[i1].Name;

                    anEntry = Tr.Translate("Automated Help on ") + helpCaption + "|"
                      + AlfaCore.AutomatedHelp.AUTOMATED_HELP_PREFIX + cockpitHelpFile + "|" + key;

                    this.helpEntries.Add(anEntry);
                    break;
                  }
                }

              }
            }
          }
          else
          {
            // Other view types first add help from an object view state on the view's stack, then
            // their own standard, custom and automated help, the last keyed "ViewDef:" plus the
            // definition name.
            AlfaViewState aViewState = aView.GetObjectViewFromStack();
            
            if (aViewState != null && aViewState.HelpFile != "")
            {
              AlfaCore.AlfaClass aClass = this.ms.FindClassById(aViewState.BaseReference.ClassId);
              if (aClass != null && aClass.HasTable)
              {
                anEntry = Tr.Translate("Help on ") + aClass.Caption + "|" + aViewState.HelpFile;
                this.helpEntries.Adjoin(anEntry);
              }
              else
              {
                anEntry = Tr.Translate("Help on ") + aView.Caption + "|" + aView.HelpFile;
                this.helpEntries.Adjoin(anEntry);
              }
            }
            if (aView.HelpFile != "")
            {
              anEntry = Tr.Translate("Help on ") + Tr.TranslateMM(aView.ViewDef.Caption) + "|" + aView.HelpFile;
              this.helpEntries.Adjoin(anEntry);
            }
            if (!string.IsNullOrEmpty(aView.CustomHelpFile))
            {
              anEntry = Tr.Translate("Custom Help on ") + Tr.TranslateMM(aView.ViewDef.Caption) + "|" + aView.CustomHelpFile;
              this.helpEntries.Adjoin(anEntry);
            }
            if (!string.IsNullOrEmpty(aView.AutomatedHelpFile))
            {
              string key = "ViewDef:" + ((AlfaObjectDef)aView.ViewDef).Name;

              anEntry = Tr.Translate("Automated Help on ") + Tr.TranslateMM(aView.ViewDef.Caption) + "|" 
                + AlfaCore.AutomatedHelp.AUTOMATED_HELP_PREFIX + aView.AutomatedHelpFile + "|" + key;
              this.helpEntries.Adjoin(anEntry);
            }
          }
        }
      }
    }
  }

  /// <summary>
  /// Maps a global step position to the view that holds it. Each stack object of a view counts as a
  /// position, followed by the view itself unless it is an explorer, application or report.
  /// aViewStackPos is the 1-based position within that view's stack, or 0 when the view itself
  /// matched. Example: a graphic view with two stack objects maps positions 0 and 1 to its stack
  /// (aViewStackPos 1 and 2) and position 2 to itself (aViewStackPos 0). Returns null past the last
  /// position.
  /// </summary>
  private AlfaView FindViewByStepPos(int iPos, ref int aViewStackPos)
  {
    int aPos = 0;
    PresentationObjectArray aChildren = new PresentationObjectArray();
    this.GetChildObjects(aChildren);

    for (int i = 0; i < aChildren.Count; i++)
    {
      if (aChildren[i] is AlfaView)
      {
        AlfaView aAux = (AlfaView)aChildren[i];

        aViewStackPos = 0;
        System.Collections.ArrayList aArray = aAux.GetStackObjects();
        for (int j = 0; j < aArray.Count; j++)
        {
          aPos++;
          aViewStackPos++;
          if (aPos > iPos)
          {
            return aAux;
          }

        }
        aViewStackPos = 0;

        if (aAux.ViewType != AlfaViewType.Explorer && aAux.ViewType != AlfaViewType.Application && aAux.ViewType != AlfaViewType.Report)
        {
          aPos++;
        }

        if (aPos > iPos)
        {
          return aAux;
        }

      }
    }
    return null;
  }

  /// <summary>
  /// Deletes a stored bookmark and its dependent objects inside an in-memory transaction that
  /// commits only on success, then deep-rescans the current view.
  /// </summary>
  public void DeletePersistentBookMark(AlfaReference aBookMarkRef)
  {
    this.ms.StartInMemoryTransaction(true);
    bool bRes = false;

    try
    {
      this.ms.DeleteInstanceCascade(aBookMarkRef);
      bRes = true;
    }
    finally
    {
      this.ms.EndInMemoryTransaction(bRes);
    }    

    if (this.CurrentView != null)
      this.CurrentView.DeepRescan();
  }

  /// <summary>
  /// True when a BookmarkDiagram has this user in its UseForStart value; the toolbar uses it to
  /// offer the start dashboard.
  /// </summary>
  public bool HasStartDashboard()
  {
    AlfaReference aCurUserRef = this.ms.User.Reference;
    var sql = new AlfaSql("BookmarkDiagram", "NAME", "NAME");
    sql.Where = "UseForStart Contains " + aCurUserRef.ToSqlString();
    return !AlfaDataSet.IsNullOrEmpty(this.ms.GetDataSet(sql));
  }
  
  /// <summary>
  /// Deletes each recorded temporary file, logging failures, and clears the list even when some
  /// deletions failed.
  /// </summary>
  private void DeleteTmpFiles()
  {
    for (int i = 0; i < this.tmpFiles.Count; i++)
    {
      string aFileName = this.tmpFiles[i];
      
      try
      {
        File.Delete(aFileName);
      }
      catch (Exception ex)
      {
        LogHelper.WriteDebug(LogSubjects.All, ex.Message, ex);
      }
      
    }
    
    this.tmpFiles.Clear();
  }
  
  /// <summary>
  /// Writes the user's Picture value to a temporary file and uses its relative path as the user
  /// button picture; the second returned entry is recorded in tmpFiles so that Dispose deletes it.
  /// Without a user, an instance or a picture value, the picture stays empty.
  /// </summary>
  public void CreateUserButtonPicture()
  {
    this.userButtonPicture = "";
    
    if (this.ms != null && this.ms.User != null)
    {
      AlfaCore.AlfaInstance aInst = this.ms.GetActualInstance(this.ms.User.Reference);

      if (aInst != null)
      {
        AlfaCore.AlfaValue aVal = this.ms.GetValue(aInst, "Picture");

        if (aVal != null)
        {
          if (aVal.Type == QuanoLix.AlfaValueType.Picture)
          {
            List<string> res = AlfaCore.PictureFactory.WriteTmpFile((AlfaCore.AlfaPicValue)aVal);
            string relPath = res[0];

            if (relPath != "")
            {
              this.userButtonPicture = relPath;
              string aAux = res[1];

              this.tmpFiles.Add(aAux);
            }
          }
        }
      }
    }

  }

  /// <summary>
  /// Creates the personal info topic once, from a new project carrying the URL security mode, and
  /// initializes it for the current user on every call.
  /// </summary>
  public void InitPersInfoTopic()
  {
    AlfaCore.SolutionHandler aSolHandler = new AlfaCore.SolutionHandler(this.ms);

    if (this.persInfoTopic == null)
    {
      var aProj = new AlfaCore.GPProject();
      aProj.SecMode = this.urlSecurityMode;
      this.persInfoTopic = aProj.PersonalInfoTopic;
    }

    aSolHandler.InitPersonalInfo(this.persInfoTopic, this.ms.User.Reference);
  }
  
  /// <summary>
  /// Copies one saved globals snapshot into a descendant app under the same key and moves the
  /// descendant's counter one past a numeric key; key "7" sets its globalsId to 8, so its next
  /// SaveGlobals does not reuse "7" at once. Nothing happens for an empty or unknown key.
  /// </summary>
  public void SetAncestorContext(AlfaPresentationApp aDescendant, string aGlobalsId)
  {
    if (!string.IsNullOrEmpty(aGlobalsId))
    {
      AlfaGlobalVars aSourceGlobals = this.globalsHash[aGlobalsId] as AlfaGlobalVars;
      if (aSourceGlobals != null)
      {
        // The copy is a new TorlafenGlobalVars with the same name, so changes in the descendant do
        // not reach the ancestor's entry.
        AlfaGlobalVars aNewGlobals = new AlfaGlobalVars(aSourceGlobals.Name);
        aNewGlobals.Set(aSourceGlobals);
        aDescendant.globalsHash[aGlobalsId] = aNewGlobals;

        int aVal = 0;

        if (int.TryParse(aGlobalsId, out aVal))
        {
          aDescendant.globalsId = aVal + 1;
        }
      }
    }
  }

  /// <summary>
  /// No suggestions are offered at the app level.
  /// </summary>
  public AutoSuggestList GetSuggestor(PresentationEvent ev)
  {
    return null;
  }

  /// <summary>
  /// Initializes the same-object feedback client, except in expand clients.
  /// </summary>
  public void InitFeedbackSameObjectBot()
  {
    if (this.appClientType != AppClientType.Expand)
    {
      this.checkFeedbackObjectBot.Init();
      var b = this.checkFeedbackObjectBot.IsInitialized;
    }
  }

  /// <summary>
  /// Builds a view from an operation string under the given id. It sets test mode, parent,
  /// activator, base reference (empty for null), external value hash, read-only mode, restored
  /// globals and context args, copies the action's local variables, then creates the view and makes
  /// it current. The solution's current bookmark is cleared in every case, ending the bookmark
  /// context that NavigateToBookmark_50 left set.
  /// </summary>
  private void CreateCurrentViewFromString(AlfaHtmlOperation anOper, string anId, AlfaReference aBaseRef = null, AlfaViewTestMode aTestMode = AlfaViewTestMode.None, AlfaActionInfo actionInfo = null)
  {
    try
    {
      AlfaView alView = new AlfaView(this.ms, anId);
      alView.TestMode = aTestMode;
      alView.Parent = this;
      alView.Activator = this;
      alView.SetBaseReference(aBaseRef ?? AlfaReference.Empty);
      alView.ExternalValueHash = anOper.ExternalValueHash;

      if (anOper.ReadOnly)
      {
        alView.IsShowMode = true;
      }

      // A globals key from SaveGlobals restores the saved snapshot into the new view; an unknown
      // key is ignored.
      if (!string.IsNullOrEmpty(anOper.GlobalsKey))
      {
        QuanoLix.AlfaGlobalVars aGlobals = this.GetGlobals(anOper.GlobalsKey);

        if (aGlobals != null)
        {
          alView.Globals.Set(aGlobals);
        }
      }

      alView.ContextArgs = anOper.ContextArgs;

      // Local variables are copied one by one, so keys the view already has are overwritten.
      if (actionInfo != null && actionInfo.LocalVars != null)
      {
        foreach (var aKey in actionInfo.LocalVars.AllKeys)
        {
          var aValue = actionInfo.LocalVars[aKey];
          alView.LocalVars[aKey] = aValue;
        }
      }
      var before = DateTime.UtcNow;

      // The view is only made current after it was created, so a failed creation keeps the
      // previous view.
      alView.CreateFromString(anOper.GetNameForObjectView());

      var before2 = DateTime.UtcNow.Subtract(before);
      LogHelper.WriteDebug(LogSubjects.Report, $"CreateCurrentViewFromString (1) {before2.TotalSeconds} seconds");
      
      this.SetCurrentView(alView);
    }
    finally
    {
      this.ms.Solution.CurrentBookMark = null;
    }
  }

  /// <summary>
  /// Creates a content area for a view through the ContentAreaFactory taken from the service
  /// provider; null views are ignored.
  /// </summary>
  private void CreateContentAreaFromView(AlfaView aView)
  {
    if (aView != null)
    {

      var factory = this._serviceProvider.GetRequiredService<ContentAreaFactory>();
      factory.CreateFromView(aView);
    }
  }

  /// <summary>
  /// Rebuilds the bookmark submenu of a profile menu. It selects the bookmark that appeared, or
  /// resets the selection to the bookmark menu when one disappeared.
  /// </summary>
  public void RecreateBookmarkMenu(AlfaCore.ProfileMenu aMenu)
  {
    ProfileMenuItem bookmarksMenu = aMenu.Items
      .Where(it => it.Type == ProfileMenuItem.Types.Bookmarks)
      .FirstOrDefault();

    if (bookmarksMenu != null)
    {
      // tempBookmarksMenu keeps the bookmark items from before CreateBookmarkSubMenu runs; despite
      // their names, newItemsBaseRef comes from that earlier copy and oldItemsBaseRef from
      // bookmarksMenu after the rebuild.
      ProfileMenuItem tempBookmarksMenu = new ProfileMenuItem();
      tempBookmarksMenu.Items.AddRange(bookmarksMenu.Items);
      this.ms.UserManager.CreateBookmarkSubMenu(aMenu, this.ms.User.Reference);
      (AlfaReference newFavoriteBaseRef, AlfaRefArray newItemsBaseRef) = tempBookmarksMenu.GetBookmarkReferences();
      AlfaRefArray oldItemsBaseRef = bookmarksMenu.GetBookmarkReferences().Item2;

      // With 3 references before the rebuild and 4 after, the first reference present only after
      // the rebuild is selected. With 4 before and 3 after, the selection falls back to the
      // bookmark menu and the parents of its first item are expanded.
      if (oldItemsBaseRef.Count != newItemsBaseRef.Count)
      {
        if (oldItemsBaseRef.Count > newItemsBaseRef.Count) // on favorite added
        {
          AlfaRefArray newDifferences = oldItemsBaseRef.Difference(newItemsBaseRef); 
          if (newDifferences.Count > 0) // there is an item added
          {
            newFavoriteBaseRef = newDifferences[0]; // the newly added favorite
          }
        }
        else // on favorite deleted
        {
          // When a bookmark is deleted because the BaseReference has been removed.
          // The (bm) will display the view menu without any entry selected.
          newFavoriteBaseRef = AlfaReference.Empty;
          aMenu.UnselectAllItem();
          bookmarksMenu.Selected = true;
          if (bookmarksMenu.Items.Count > 0)
            aMenu.ExpandParents(bookmarksMenu.Items[0]);
          else
            aMenu.ExpandParents(bookmarksMenu);
        }
      }

      if (!AlfaReference.IsNullOrEmpty(newFavoriteBaseRef))
      {
        // Select the new favorite if it is found in the bookmark menu tree
        ProfileMenuItem newItemMenu = bookmarksMenu.GetItemByBaseRef(newFavoriteBaseRef);
        if (newItemMenu != null)
        {
          aMenu.UnselectAllItem();
          newItemMenu.Selected = true;
          aMenu.ExpandParents(newItemMenu);
        }
      }
    }
  }

  /// <summary>
  /// Works out the type and definition name of the current view (object view in a content area,
  /// runtime explorer, report, workbench or graphic view). It then asks the menu to select the
  /// matching item, also passing the configuration name, base reference and bookmark; without a
  /// current view the selection is cleared.
  /// </summary>
  private void SetNavMenuSelection(AlfaCore.ProfileMenu aMenu, AlfaReference anBookmarkRef)
  {
    if (this.CurrentView != null)
    {
      AlfaViewType aViewType = AlfaViewType.None;
      string aViewDefTargetName = string.Empty;
      string aConfigName = string.Empty;
      AlfaReference aBaseReference = this.CurrentView.BaseReference;

      // For an object view in a content area the configuration name stays empty and the object
      // view definition name is used; if that definition is missing, type None and an empty name
      // are passed.
      if (this.CurrentView.ObjectViewForContenArea != null)
      {
        if (this.CurrentView.ObjectViewForContenArea.ObjectViewDef != null)
        {
          aViewType = AlfaViewType.ObjectView;
          aViewDefTargetName = this.CurrentView.ObjectViewForContenArea.ObjectViewDef.Name;
        }
      }
      else
      {
        aConfigName = this.CurrentView.ConfigName;
        if (this.IsRuntimExplorerView(this.CurrentView.Name))
        {
          aViewType = AlfaViewType.Explorer;
          aViewDefTargetName = this.GetExplorerNameFromViewName(this.CurrentView.Name);
        }
        else if (this.CurrentView.IsReportView)
        {
          aViewType = AlfaViewType.Report;
          aViewDefTargetName = AlfaReport.GetReportNameFromViewName(this.CurrentView.ViewDef.Name);
        }
        else if (this.CurrentView.IsDataWorkbench)
        {
          aViewType = AlfaViewType.DataWorkbench;
          aViewDefTargetName = AlfaDataWorkbench.GetDefName(this.CurrentView.ViewDef.Name);
        }
        else
        {
          aViewType = AlfaViewType.GraphicView;
          aViewDefTargetName = this.CurrentView.ViewDef.Name;
        }
      }

      aMenu.TrySelectItem(ms, aViewType, aViewDefTargetName, aConfigName, aBaseReference, anBookmarkRef);
    }
    else
    {
      aMenu.UnselectAllItem();
    }
  }
}
