#nullable enable

using QuanoLix;
using TorlafenCore;
using ObdaLix.Enums;
using PrideRen.ChatBot;
using PrideRen.DataWorkbench;
using PrideRen.DeviceClient;
using PrideRen.FeedbackBot;
using PrideRen.FeedbackSameObjectBot;
using PrideRen.Guideme;
using PrideRen.Guideme.SpeechRecognition;
using PrideRen.GuidedNavigation;
using PrideRen.HelpBot;
using PrideRen.Helpers;
using PrideRen.Model;
using PrideRen.Properties;
using PrideRen.VisibleResponseBot;
using MibeNor.Model.Configuration;
using MibeNor.Model.Deserialized;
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

public partial class TorlafenPresentationApp : IPresentationObject, IDisposable
{ 
  public const string ExplorerViewPrefix = "Tmp_Explorer_";

  protected string id = "";

  protected bool bInitialized;
  protected TorlafenModelSource ms;
  protected UrlSecurityMode urlSecurityMode;
  protected bool bDebugMode = false;
  protected TorlafenWebAppMode webAppMode = TorlafenWebAppMode.Service;
  protected AppViewMode viewMode;
  protected AppClientType appClientType = AppClientType.Standard;
  protected TorlafenViewTestMode testMode;
  protected IPresentationObject activator;
  protected TorlafenStrArray helpEntries = new TorlafenStrArray();
  protected TorlafenCore.AppBookMark externalBookmark;
  protected TorlafenCore.AppBookMark bookmark;  
  protected QuanoLix.TorlafenButton mainToolBar;
  protected int dataCulture = TorlafenMultiCultureManager.Invariant;
  protected ulong runTimeId = 0;
  protected bool isObjectView = false;
  protected BroadcastMsg? broadcastMessage;
  protected DateTime serverStopTime = DateTime.MinValue;
  protected TorlafenServerStatus serverStatus = TorlafenServerStatus.Running;
  protected TorlafenCore.GPStartPageBase startGuidePage;
  protected int gpVersion = 310;
  protected string solutionStartPage = "SolutionStartPage";
  protected string curViewScheme = "";
  protected Hashtable broadcastStore = new Hashtable();
  protected DateTime profileLastUpdate = DateTime.MinValue;
  protected int profileUpdateTime = 600;
  protected TorlafenCore.TorlafenDataSet dsProfiles;
  protected TorlafenGlobalVars globals = new TorlafenGlobalVars("Application");
  protected Hashtable settingsHash = new Hashtable();
  protected Hashtable globalsHash = new Hashtable();
  protected int globalsId = 0;
  protected TorlafenStrArray tmpFiles = new TorlafenStrArray();
  protected string userButtonPicture = "";
  private GPPersonalInfoTopic? persInfoTopic;
  private ChatBotClient? chatBot;
  private HelpBotClient? helpBot;
  private FeedbackBotClient? feedbackBot;
  private VisibleResponseClient? visibleResponseBot;
  private CheckFeedbackObjectBotClient? checkFeedbackObjectBot;
  private GuidedNavigationClient? guidedNavClient;
  private TorlafenMastheadClient? mastheadClient;
  private IServiceProvider _serviceProvider => ms.ServiceProvider;
  internal SubViewsArray SubViews => this._subViews;

  public DeviceClientType DeviceClient { get; set; } = DeviceClientType.Browser;

  internal Breadcrumb Breadcrumb { get; private set; } = new Breadcrumb();

  private SubViewsArray _subViews = new SubViewsArray();
  protected ContentAreaBase? _currentContentArea;

  public TorlafenPresentationApp(TorlafenModelSource aMS)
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

    this.mastheadClient = TorlafenMastheadClient.Create(this.ms);

    runTimeId = TorlafenViewManager.GetNextRuntimeID();
  }

  public void CreateVisibleResponseBot()
  {
    visibleResponseBot = VisibleResponseClient.Create(ms, this.WebAppMode, DebugMode);
  }

  /// <summary>
  /// Views are released before temporary files and bot clients.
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
  
  public TorlafenView? CurrentView { get; private set; }

  public void ClearSubViews()
  {
    this._subViews.Reset();
  }

  /// <summary>
  /// Sub-views are cleared along with the current view.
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

  protected void DisposeFunction()
  {
    this.Reset();
    this.ms.Solution.CurrentFunction = null;
  }

  public void SaveSettings()
  {
    if (this.CurrentView == null)
      return;
    
    var anArray = new PresentationObjectArray();
     
    this.CurrentView.GetChildObjects(anArray);
     
    for (int i = 0; i < anArray.Count; i++)
    {
      if (anArray[i] is TorlafenView)
        ((TorlafenView)anArray[i]).SaveSettings();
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

  public TorlafenViewTestMode TestMode
  {
    get { return this.testMode; }
    set { this.testMode = value; }
   }

  public TorlafenWebAppMode WebAppMode
  {
    get { return this.webAppMode; }
    set { this.webAppMode = value; }
  }

  public bool DebugMode
  {
    get { return this.bDebugMode; }
    set { this.bDebugMode = value; }
  }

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

  public TorlafenReference BaseReference
  {
    get { return TorlafenReference.Empty; }
    set { }
  }

  public TorlafenReference ContextReference
  {
    get { return TorlafenReference.Empty; }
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

  public TorlafenModelSource ModelSource
  {
    get { return this.ms; }
    set { this.ms = value; }
   }

  public string Id
  {
    get { return this.id; }
    set { this.id = value; }
  }

  public TorlafenGlobalVars Globals { get { return this.globals; } }

  public IPresentationObject? Parent
  {
    get { return null; }
    set { }
  }

  public TorlafenCore.AppBookMark ExternalBookmark
  {
    get { return externalBookmark; }
    set { externalBookmark = value; }
  }

  public bool IsInitialized
  {
    get { return this.bInitialized; }
  }

  public TorlafenButton MainToolBar
  {
    get { return this.mainToolBar; }
  }

  public TorlafenStrArray HelpEntries
  {
    get { return this.helpEntries; }
  }

  public bool IsObjectView
  {
    get { return isObjectView; }
  }

  public TorlafenServerStatus ServerStatus
  {
    get { return serverStatus; }
  }

  public TorlafenCore.GPStartPageBase StartGuidePage
  {
    get { return this.startGuidePage; }
  }

  /// <summary>
  /// An external bookmark marks the session as an express view.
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

  public TorlafenCore.UrlSecurityMode UrlSecurityMode
  {
    get { return this.urlSecurityMode; }
    set { this.urlSecurityMode = value; }
  }

  public string UserButtonPicture { get { return this.userButtonPicture; } }

  public string SaveGlobals()
  {
    // Keys cycle through "0" to "51". When the counter passes 50 it starts again at 0, so older
    // entries in globalsHash are overwritten instead of piling up.
    if (this.globalsId > 50)
      this.globalsId = 0;

      if (this.CurrentView != null)
      {
        TorlafenGlobalVars aGlobals = this.CurrentView.Globals;

        if (aGlobals.HasKeys)
        {
          // The key is the counter's value before it is increased. For example, globalsId 7 gives
          // key "7" and leaves the counter at 8.
          string sKey = (this.globalsId++).ToString();
          TorlafenGlobalVars aNewGlobals = new TorlafenGlobalVars(sKey);
          aNewGlobals.Time = DateTime.Now;
          aNewGlobals.Set(aGlobals);
          this.globalsHash[sKey] = aNewGlobals;
            
          return sKey;
        }
      }

      return null;
  }

  public string SaveGlobals(TorlafenView aView)
  {
    if (this.globalsId > 50)
      this.globalsId = 0;

    if ( aView == null )
      return null;

    TorlafenGlobalVars aGlobals = aView.Globals;
    if (aGlobals.HasKeys)
    {
      string sKey = (this.globalsId++).ToString();
      TorlafenGlobalVars aNewGlobals = new TorlafenGlobalVars(sKey);
      aNewGlobals.Time = DateTime.Now;
      aNewGlobals.Set(aGlobals);
      this.globalsHash[sKey] = aNewGlobals;

      return sKey;
    }

    return null;
  }

  public TorlafenGlobalVars GetGlobals(string aKey)
  {
    return (TorlafenGlobalVars)this.globalsHash[aKey];
  }

  public void RemoveGlobals(string aKey)
  {
    this.globalsHash.Remove(aKey);
  }

  public void ClearUser()
  {
    this.Reset();
    this.ms.Solution.CurrentViewScheme = null;
    this.ms.Solution.CurrentFunction = null;
  }
  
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

    public TorlafenMastheadClient MastheadClient { get { return this.mastheadClient; } }

  public TorlafenPresentationApp? MainApp { get; internal set; }

  TorlafenActionInfo IPresentationObject.ActivatorAction { get; set; }

  public void SetCurrentView(TorlafenView aView)
  {
    this.Reset();
    this.CurrentView = aView;
  }

  public bool AllowRelogin()
  {
    return true;
  }

  // IPresentationObject
  public void GetParentObjects(PresentationObjectArray anArray)
  {
    anArray.Add(this);
  }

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

  public IPresentationObject? FindObjectById(string anId)
  {
    PresentationObjectArray pObjects = new PresentationObjectArray();
    // The search covers the current view and the bots, but not the sub-views.
    this.GetChildObjects(pObjects);
    return pObjects.FindByID(anId);
  }

  public bool IsEqual(object anObj)
  {
    return false;
  }

  public void SetId(string anId)
  {
  }

  public virtual string WriteId(string aStr, int level)
  {
    // Each level is indented by four spaces.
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

  public void ExecuteNavigationEvent(PrideRen.PresentationEvent e)
  {
    var before = DateTime.UtcNow;

    this.SaveSettings();
    this.Reset();

    var before2 = DateTime.UtcNow.Subtract(before);    
    LogHelper.WriteDebug(LogSubjects.MpxOutputResult, $"ExecuteNavigationEvent (1) {before2.TotalSeconds} seconds");

    this.ms.CacheInstancesTmp = true;
    TorlafenView aView = null;
    
    try
    {
      if (e.HtmlOperation != null)
      {
        // The profile check runs before any view is built. Without access, an error view takes the
        // place of the requested one. With access, the profile may be switched first so that the
        // requested view opens under it.
        var (bCheckResult, bChanegeProfile, sProfile) = TorlafenHtmlOperation.CheckProfileAccess(this.ms, e.HtmlOperation);

        if (!bCheckResult)
        {
          string sError = string.Format(Tr.Translate("You do not have access to the requested user profile \"{0}\". Please contact your system administrator if you have issues with access to a user profile."), sProfile);
          aView = this.CreateErrorView(sError);
        }
        else if(bChanegeProfile)
        {
          this.ChangeUserProfile(sProfile);
        }
      }

      // aView is set only by the profile check. When it holds the error view, none of the
      // navigation cases below run.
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
              TorlafenReference refStr = new TorlafenReference(e.HtmlOperation.Target);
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
              this.ms.Solution.SetCurrentViewScheme(this.curViewScheme);
              TorlafenHtmlOperation anOper = e.HtmlOperation;

              var target = new TorlafenReference(anOper.Target);
              if (e.Type == PresentationEventType.Navigate_OpenObjectView && TorlafenReference.IsNullOrEmpty(target))
                target = TorlafenObjectView.TryGetBaseReferenceByQuery(this.ms, anOper.View);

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
                // ExternalValueHash is cleared even when view creation throws, so the values from
                // an external link are used for one build only.
                if (this.CurrentView != null)
                  this.CurrentView.ExternalValueHash = null;
              }
            }
            break;
          case PresentationEventType.Navigate_Explorer:
            {
              this.ms.RightsManager.ClearShortTermHash();
              this.ms.Solution.SetCurrentViewScheme(this.curViewScheme);
              TorlafenHtmlOperation anOper = e.HtmlOperation;
              TorlafenExplorerDef anExplDef = this.ms.ViewManager.GetExplorerDef(anOper.Target);

              if (anExplDef == null)
                throw new TorlafenException(TorlafenError.COMMAND_DIRECTOR_VIEW_NOT_EXISTS, Tr.Translate("The explorer does no longer exist."));

              this.CreateViewFromDefinition(anExplDef, anOper.ContextArgs, TorlafenReference.Empty);
            }
            break;
          case PresentationEventType.Navigate_BusinessFunction:
            {
              this.ms.RightsManager.ClearShortTermHash();
              this.ms.Solution.SetCurrentViewScheme(this.curViewScheme);

              TorlafenHtmlOperation anOper = e.HtmlOperation;
              TorlafenBFunction aFun = this.ms.ViewManager.GetBusinessFunctionDef(anOper.Target);

              if (aFun == null)
                throw new TorlafenException(string.Format(Tr.Translate(TorlafenError.COMMAND_DIRECTOR_FUNCTION_NOT_EXISTS), anOper.Target));

              if (aFun.RestrictToAdminProfiles && this.ms.User != null && this.ms.User.CurrentProfile != null && !this.ms.User.CurrentProfile.IsAdmin)
                throw new TorlafenException(Tr.Translate("Your current user profile does not permit navigating to the selected business function."));

              if (aFun.ValidateAccess && this.ms.User != null && !this.ms.User.ExecutableFunctions.Contains(aFun.Name))
                throw new TorlafenLoginException(TorlafenError.ACCESS_FORBIDDEN);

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
      LogHelper.WriteDebug(LogSubjects.MpxOutputResult, $"ExecuteNavigationEvent (2) {before2.TotalSeconds} seconds");
       
      before = DateTime.UtcNow;
      // The instance cache flag is reset in finally because the try turned it on. Leaving it on
      // would keep caching instances into later requests.
      this.ms.CacheInstancesTmp = false;

      var urlManager = this.ms.ServiceProvider.GetRequiredService<TorlafenCore.TorlafenUrlManager>();
      TorlafenReference? selectedBookmark = null;
      if (e != null && e.Arg != null)
      {
        selectedBookmark = PrideRen.Helpers.BookmarksHelper.GetBookmarkRef(e.Arg.ToString(), urlManager);
        selectedBookmark = selectedBookmark.IsEmpty ? null : selectedBookmark;
      }
      
      // The menu selection follows the view that is now current, which may be the error view. An
      // empty bookmark reference is turned into null so no bookmark item gets selected.
      this.SetNavMenuSelection(ms.User.CurrentProfile.Menu, selectedBookmark);
      
      before2 = DateTime.UtcNow.Subtract(before);
      LogHelper.WriteDebug(LogSubjects.MpxOutputResult, $"ExecuteNavigationEvent (3) {before2.TotalSeconds} seconds");
      
      // A bookmark URL or a pending navigation makes the client navigate. The current view's
      // globals are saved under a key so the target view can pick them up.
      if ( !string.IsNullOrEmpty(e.BookmarkUrl) || e.PendingNavigation == true )
      {
        string globalsKey = this.SaveGlobals();

        var navigateUrl = "";

        if (!string.IsNullOrEmpty(e.BookmarkUrl))
        {
          navigateUrl = e.BookmarkUrl;
          // A bookmark URL with no navigation target set opens in the same window.
          if (e.NavigationTarget == NavigationTargetOptions.Undefined)
            e.NavigationTarget = NavigationTargetOptions.SameWindow;
        }
        else
          navigateUrl = ApplicationLinkFactory.CreateViewNavigationLink(ms, e.ActionInfo, globalsKey);

        var navResponseModel = PrideRen.NextGen.NavigateUrlModelFactory.Create(null, e.NavigationTarget, navigateUrl);
        e.ResponseParts.Add(navResponseModel);
      }
    }
  }

  public (bool, TorlafenCore.AppBookMark) CheckBookmarkExists(TorlafenReference refStr)
  {
    bool bCheckResult = false;

    TorlafenCore.TorlafenClass aClass = ModelSource.FindClassById(refStr.ClassId);

    if(aClass == null)
      return (bCheckResult, bookmark);

    // Collaboration bookmarks are read from the instance's ObjectBookmark XML. All others come
    // from the bookmark store. The result is also kept in the bookmark field.
    if (aClass.Name.Equals("Collaboration") || aClass.Name.Equals("TeamsCollaboration"))
      bookmark = GetCollaborationBookmark(refStr);
    else
      bookmark = AppBookMarkManager.ReadBookmark(this.ms, refStr);
    
    bCheckResult = this.CheckBookmarkExist(bookmark);

    return (bCheckResult, bookmark);
  }

  private TorlafenView CreateErrorView(string error)
  {
    var viewDef = new TorlafenViewDef();
    viewDef.Type = TorlafenViewDef.Types.Standard;
    viewDef.Name = "ErrorView";
    viewDef.Caption = Tr.Translate("Error");

    var control = new TorlafenControlDef();
    control.Type = "StaticText";
    control.Caption = error;
    control.Name = "StaticTextErrorMessage";
    control.Width = 1000;
    viewDef.Controls.Add(control);

    TorlafenView errView = new TorlafenView(this.ms, "err_v");
    errView.SetViewDef(viewDef);

    this.CurrentView = errView;
    errView.InitWithoutGetData();
    errView.CompleteInit();
    return errView;
  }

  private TorlafenCore.AppBookMark GetCollaborationBookmark(TorlafenReference aRef)
  {    
    var aInst = ms.GetActualInstance(aRef);

    if (aInst == null)
      return null;

    var v = ms.Context.GetStrValue(aInst, "ObjectBookmark");

    if (string.IsNullOrEmpty(v))
      return null;

    try
    {
      TorlafenCore.AppBookMark bm = new TorlafenCore.AppBookMark();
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
  /// This returns false instead of throwing when the target of the bookmark cannot be resolved.
  /// Bookmark types not listed here also count as missing.
  /// </summary>
  public bool CheckBookmarkExist(TorlafenCore.AppBookMark bm)
  {
    TorlafenBFunction aFun = null;

    bool bCheckResult = true;

    if (bm.Function != "")
    {
      aFun = this.ms.ViewManager.GetBusinessFunctionDef(bm.Function);
    }

    switch (bm.BookmarkType)
    {
      case BookmarkType.Explorer:
      case BookmarkType.CustomFunction:
        {
          TorlafenExplorerDef aExplDef = null;

          if (aFun != null && aFun.FunctionType == BusinessFunctionType.Custom)
          {
            aExplDef = (TorlafenExplorerDef)this.GetCustomFunctionObjectDef(aFun);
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
          TorlafenReport aReport = this.ms.ReportManager.GetReport(bm.ReportReference);

          if (aReport == null)
          {
            bCheckResult = false;
          }
        }
        break;
      
      case BookmarkType.ObjectView:
        TorlafenObjectViewDef objViewDef = this.ms.ViewManager.GetObjectViewDef(bm.View);

        if (objViewDef == null)
        {
          bCheckResult = false;
        }
        break;
      
      case BookmarkType.GraphicView:
        // Only the view name is used for the lookup. Any configuration part added to the
        // bookmarked view name is stripped first.
        string sViewname = TorlafenObjectView.ParseViewNameForConfiguration(bm.View, TorlafenViewType.Graphic).Item1;
        if(GetGraphicViewDefForNavigation(this.ms, sViewname)==null)
          bCheckResult = false;
        break;
      
      case BookmarkType.DataWorkbench:
        if (this.ms.DataWorkbenchManager.GetDataWorkbench(bm.View) == null)
        {
          bCheckResult = false;
        };
        break;
      
      case BookmarkType.Workflow:
        TorlafenHtmlOperation anOper = new TorlafenHtmlOperation();
        anOper.Type = PresentationEventType.Navigate_BusinessFunction;
        anOper.View = aFun.Name;
        anOper.SubType = TorlafenViewType.Workflow;
        anOper.ContextArgs = bm.ContextArgs;
        this.CreateViewFromFunction(aFun, anOper);

        bm.BookmarkUrl = ApplicationLinkFactory.CreateViewNavigationLink(ms, anOper);
        break;

      case BookmarkType.GuidedData:
        if (this.ms.ViewManager.GetGuidedDataViewDef(bm.View) == null) 
        {
          bCheckResult = false;
        };
        break;
      default:
        bCheckResult = false;
        break;
    }

    return bCheckResult;
  }

  public void CheckBookmark(TorlafenReference aRef)
  {
    TorlafenCore.AppBookMark bm = AppBookMarkManager.ReadBookmark(this.ms, aRef);

    if (bm == null)
      throw new InvalidBookmarkException(Tr.Translate("Invalid bookmark."));

    // Old bookmarks are upgraded before checking, because CheckBookmark_50 reads only the version
    // 5 fields.
    if (bm.Version < 5)
      bm.UpgradeBookmarkTo50(this.ms);

    CheckBookmark_50(bm);
  }

  public void CheckBookmark_50(TorlafenCore.AppBookMark bm)
  {
    TorlafenBFunction aFun = null;

    if (bm.Function != "")
    {
      aFun = this.ms.ViewManager.GetBusinessFunctionDef(bm.Function);
    }

    string invBookmark = Tr.Translate("Invalid bookmark."); 

    switch (bm.BookmarkType)
    {
      case BookmarkType.Explorer:
      case BookmarkType.CustomFunction:
        {
          TorlafenExplorerDef aExplDef = null;

          if (aFun != null && aFun.FunctionType == BusinessFunctionType.Custom)
          {
            aExplDef = (TorlafenExplorerDef)this.GetCustomFunctionObjectDef(aFun);
          }
          else
          {
            aExplDef = this.ms.ViewManager.GetExplorerDef(bm.Explorer);
          }

          if (aExplDef == null)
            throw new InvalidBookmarkException(TorlafenError.INVALID_BOOKMARK_001, invBookmark + " " + Tr.Translate("The explorer does no longer exist."));
        }
        break;


      case BookmarkType.Report:
        {
          TorlafenReference rptRef = new TorlafenReference(bm.ReportReference);
          TorlafenReport aReport = this.ms.ReportManager.GetReport(rptRef);

          if (aReport == null)
            throw new InvalidBookmarkException(TorlafenError.INVALID_BOOKMARK_001, invBookmark + " " + Tr.Translate("The report no longer exists."));
            
          this.CheckBookmarkBaseReference(bm.BaseReference, invBookmark);
        }
        break;

      case BookmarkType.DataWorkbench:
        if (this.ms.DataWorkbenchManager.GetDataWorkbench(bm.View) == null)
          throw new InvalidBookmarkException(TorlafenError.INVALID_BOOKMARK_001, invBookmark + " " + Tr.Translate("The workbench no longer exists."));
        this.CheckBookmarkBaseReference(bm.BaseReference, invBookmark);
        break;

      case BookmarkType.ObjectView:
        TorlafenObjectViewDef objViewDef = this.ms.ViewManager.GetObjectViewDef(bm.View);

        if (objViewDef == null)
          throw new InvalidBookmarkException(TorlafenError.INVALID_BOOKMARK_001, invBookmark + " " + Tr.Translate("The object view no longer exists."));

        this.CheckBookmarkBaseReference(bm.BaseReference, invBookmark);
        break;
      
      case BookmarkType.GraphicView:
        string sViewname = bm.View;
        if (GetGraphicViewDefForNavigation(this.ms, sViewname) == null)
          throw new InvalidBookmarkException(TorlafenError.INVALID_BOOKMARK_001, invBookmark + " " + Tr.Translate("View does not exist any longer."));        
        this.CheckBookmarkBaseReference(bm.BaseReference, invBookmark);
        break;
      default:
        throw new InvalidBookmarkException(TorlafenError.INVALID_BOOKMARK_002, invBookmark + " " + Tr.Translate("Unknown report type."));
    }
  }
  
  /// <summary>
  /// An empty reference passes. A missing class or a missing row throws an InvalidBookmarkException
  /// with its own error code.
  /// </summary>
  private void CheckBookmarkBaseReference(string aRefStr, string invBookmark)
  {
    TorlafenReference aRef = new TorlafenReference(aRefStr);

    if (aRef.IsEmpty)
      return;

    TorlafenCore.TorlafenClass aClass = this.ms.FindClassById(aRef.ClassId);

    if (aClass == null)
      throw new InvalidBookmarkException(TorlafenError.INVALID_BOOKMARK_003, invBookmark + " " + Tr.Translate("Base object class no longer exists."));

    // Negative instance ids and classes with no table have no row that could be checked, so they
    // pass.
    if(aRef.InstanceId < 0 || !aClass.HasTable)
      return;

    TorlafenSelectSql sql = new TorlafenSelectSql(aClass.Name, aRef, "");
    
    if (TorlafenCore.TorlafenDataSet.IsNullOrEmpty(this.ms.GetDataSet(sql)))
      throw new InvalidBookmarkException(TorlafenError.INVALID_BOOKMARK, invBookmark + " " + Tr.Translate("Base object no longer exists."));      
  }
  
  public virtual bool CreateFromProfile(string aProfileName, bool bCreateGuidePageView)
  {
    this.startGuidePage = null;
    this.bInitialized = true;
    id = TorlafenViewManager.GetNextRuntimeID().ToString();

    this.Reset();
    
    this.ms.Solution.CurrentViewScheme = null;
    this.ms.Solution.CurrentFunction = null;

    TorlafenViewManager aViewMgr = this.ms.ViewManager;
    TorlafenUserProfile aProfile = ms.User.CurrentProfile;
    
    if (!this.ms.User.IsExpert)
    {
      // Non-expert users load the requested profile by name when it is not the current one. Expert
      // users always keep their current profile.
      if (this.ms.User.CurrentProfile.Name != aProfileName)
        aProfile = this.ms.UserManager.ReadProfile(aProfileName);
    }

    if (aProfile == null)
      throw new PrideRenException(String.Format(Tr.Translate("The user profile {0} does not exist."), aProfileName));
    
    this.ms.UserManager.SetUserCurrentProfile(this.ms.User, aProfile);

    this.ms.Solution.SetCurrentViewScheme(aProfile.ViewScheme);
    this.curViewScheme = aProfile.ViewScheme;
      
    string sStartPage = "";
      
    if (string.IsNullOrEmpty(aProfile.GuidePage))
    {
      sStartPage = this.solutionStartPage;
      // Version 310 start pages use the .html file name.
      if (this.gpVersion == 310)
        sStartPage += ".html";
    }
      
    // Get start page
    TorlafenCore.GPProject mainProject = this.ms.GPManager.MainRuntimeProject;
    this.startGuidePage = TorlafenCore.GPProject.GetStartPageByProfile(this.ms, aProfile, mainProject);

    if (this.startGuidePage != null)
    {
      ((GPDesignerNode)this.startGuidePage).Project.SecMode = urlSecurityMode;
    }
      
    // This always returns true. A missing profile throws an exception instead.
    return true;
  }

  public void CreateGudePageMenuFromProfile()
  {
    TorlafenUserProfile aProfile = ms.User.CurrentProfile;
            
    // Get start page
    TorlafenCore.GPProject mainProject = this.ms.GPManager.MainRuntimeProject;
    this.startGuidePage = TorlafenCore.GPProject.GetStartPageByProfile(this.ms, aProfile, mainProject);
  }

  public bool RequestProfile(PresentationEvent ev, TorlafenReference aProfileRef)
  {
    if (this.ms.User.Reference.IsEmpty)
      throw new TorlafenSolutionException(Tr.Translate("User not found"));

    // The cache is reset so that the request is checked against fresh data. A profile granted or
    // requested a moment ago will not pass as still available.
    this.profileLastUpdate = DateTime.MinValue;
    TorlafenDataSet ds = this.GetProfilesForRequest();
    
    if (TorlafenDataSet.IsNullOrEmpty(ds))
      throw new TorlafenSolutionException(Tr.Translate("Request for user profile for the selected user profile is no longer possible."));
    
    int iRow = ds.Rows.IndexOf(aProfileRef);

    if (iRow == -1)
      throw new TorlafenSolutionException(Tr.Translate("Request for user profile for the selected user profile is no longer possible."));

    // This is reset again so that the next menu build reloads the list and no longer shows the
    // profile just requested.
    this.profileLastUpdate = DateTime.MinValue;
    bool bSelfAdmin = ds.GetBool(iRow,"SELFADMIN");
    string sProfileName = ds.GetString(iRow,"NAME");

    bool bRes = false;

    if (bSelfAdmin)
    {
      // With self-admin, the relation is written at once in an in-memory transaction. It is
      // committed only if AddRelation returned, because bRes is set after it.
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
        // The profile is added to the user's executable profiles in finally, so it is added even
        // when the transaction was rolled back.
        TorlafenCore.TorlafenUserProfileInfo aProfileInfo = new TorlafenCore.TorlafenUserProfileInfo();
        aProfileInfo.Name = sProfileName;
        aProfileInfo.Reference = ds[iRow].Reference;
        this.ms.User.ExecutableProfiles.Add(aProfileInfo);
      }
    }
    else
    {
      TorlafenCore.TorlafenClass aClass = this.ms.FindClassByName("PROFILE_REQUEST");
      if (aClass == null)
        throw new PrideRenException(Tr.Translate("Not supported functionality."));
      
      string sWorkflowTemplate = ds.GetString(iRow, "WORKFLOW");
      if (string.IsNullOrEmpty(sWorkflowTemplate))
        throw new TorlafenSolutionException(Tr.Translate("The workflow template is not defined."));
      
      TorlafenCore.TorlafenWorkflowTemplate aTemplate = TorlafenCore.TorlafenWorkflowManager.ReadFromDatabase(this.ms, sWorkflowTemplate);
      if (aTemplate == null)
        throw new TorlafenSolutionException(Tr.Translate("Workflow template has not been found."));

      // Without self-admin, this builds a request instance and a RunWorkflow action that the
      // caller runs as a follow-up event. The method returns false so the caller knows no profile
      // was assigned yet.
      this.ms.StartInMemoryTransaction(true);
      bRes = false;
      try
      {
        TorlafenCore.TorlafenInstance instance = this.ms.CreateInstance(aClass);
        instance.PutValue("Name", string.Format(Tr.Translate("User {0} requests assignment to the user profile '{1}'"), this.ms.GetUserTrackingName(), ds.GetString(iRow, "NAME")));
        instance.PutValue("PROFILE", aProfileRef);
        instance.PutValue("USER", this.ms.User.Reference);

        TorlafenButton btn = new TorlafenButton();
        btn.Operation = ButtonOperation.RunWorkflow;
        TorlafenWorkflowInfo aInfo = new TorlafenWorkflowInfo(aTemplate);
        aInfo.DeleteArtifact = true;
        aInfo.DeleteWorkflow = true;
        aInfo.Internal = true;
        btn.Tag = aInfo;
        
        ev.Sender = this;
        ev.Type = PresentationEventType.Action;
        ev.SubType = btn.Operation;
        ev.ButtonId = btn.Id;
        ev.ActionInfo = new TorlafenActionInfo(btn);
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
    // The return value is true only on the self-admin path, where the profile is assigned at once.
    return bSelfAdmin;
  }
  
  public void CreateViewFromFunction(TorlafenBFunction aFun, TorlafenHtmlOperation anOper)
  {
    this.ms.Solution.CurrentFunction = aFun;
    string contextArgs = anOper.ContextArgs;

    object oDef = null;
    string vPrefix = "BusinessFunction:";

    // Function names that already start with the prefix get no second prefix.
    if (aFun.Name.StartsWith(vPrefix))
    {
      vPrefix = "";
    }

    if (aFun.FunctionType == BusinessFunctionType.Standard || aFun.FunctionType == BusinessFunctionType.Object ||
      aFun.FunctionType == BusinessFunctionType.Member)
    {
      if (aFun.Items.Count == 0)
        throw new PrideRenException(string.Format(Tr.Translate("The function {0} is invalid."), aFun.Name));
      
      string viewName = aFun.Items[0] as string;

      // When the explorer requested differs from the function's first item, the function's item
      // for that explorer is used if it exists. Otherwise the first item stays.
      if (anOper.SubType == TorlafenViewType.Explorer && anOper.Target != anOper.Argument)
      {
        var itemIndex = aFun.Items.IndexOf("Explorer:" + anOper.Argument);

        if (itemIndex != -1)
          viewName = aFun.Items[itemIndex] as string;
      }

      var aViewDefType = TorlafenViewType.Undefined;

      // A view link that fails to parse leaves the type Undefined. That reaches the default case
      // and is reported as an unknown function type.
      try
      {
        aViewDefType = TorlafenObjectDef.ParseViewLink(ref viewName);
      }
      catch (Exception ex)
      {
        LogHelper.WriteDebug(LogSubjects.All, ex.Message, ex);
      }

      anOper.View = viewName;
      switch (aViewDefType)
      {
        case TorlafenViewType.Graphic:
          TorlafenViewDef aViewDef = this.ms.ViewManager.GetGraphicViewDef(viewName);

          if (aViewDef == null || this.ms.Solution.IsViewExcluded(aViewDef))
          {
            throw new TorlafenException(TorlafenError.ACCESS_FORBIDDEN, string.Format(Tr.Translate("Access to graphic view '{0}' is denied."), aViewDef == null ? viewName: aViewDef.Name));
          }

          anOper.Type = PresentationEventType.Navigate_OpenGraphicView;
          this.CreateCurrentViewFromString(anOper, aViewDef.RunTimeIdStr);
          break;
        case TorlafenViewType.Report:
          TorlafenReport aReport = this.ms.ReportManager.GetReport(viewName);

          if (aReport == null)
          {
            throw new TorlafenException(TorlafenError.ACCESS_FORBIDDEN, string.Format(Tr.Translate("Report '{0}' not found."), aReport == null ? viewName : aReport.Name));
          }

          anOper.Type = PresentationEventType.Navigate_OpenReportView;
          this.CreateCurrentViewFromString(anOper, aReport.ViewDef.RunTimeIdStr);
          break;

        case TorlafenViewType.DataWorkbench:
          anOper.Type = PresentationEventType.Navigate_OpenDataWorkbench;
          this.CreateCurrentViewFromString(anOper, "RunTimeIdStr_" + TorlafenGuid.New());
          break;

        case TorlafenViewType.ExpandDesigner:
          anOper.Type = PresentationEventType.Navigate_ExpandDesigner;
          this.CreateCurrentViewFromString(anOper, "RunTimeIdStr_" + TorlafenGuid.New());
          break;

        case TorlafenViewType.Object:
          TorlafenObjectViewDef aObjDef = this.ms.ViewManager.GetObjectViewDef(viewName);
          
          if (aObjDef == null || this.ms.Solution.IsViewExcluded(aObjDef))
          {
            throw new TorlafenException(TorlafenError.ACCESS_FORBIDDEN, string.Format(Tr.Translate("Access to object view '{0}' is denied."), aObjDef == null ? viewName : aObjDef.Name));
          }

          TorlafenReference aBaseRef = TorlafenObjectView.TryGetBaseReferenceByQuery(this.ms, anOper.View);

          anOper.Type = PresentationEventType.Navigate_OpenObjectView;
          this.CreateCurrentViewFromString(anOper, aObjDef.RunTimeIdStr, aBaseRef);
          // Object and guided data views return here, so they skip the activity tracking and
          // caption handling at the end of the method.
          return;
        case TorlafenViewType.Application:
          TorlafenAppDef aAppDef = this.ms.ViewManager.GetApplicationDef(viewName);
          
          if (aAppDef == null || this.ms.Solution.IsViewExcluded(aAppDef))
          {
            throw new TorlafenException(TorlafenError.ACCESS_FORBIDDEN, string.Format(Tr.Translate("Access to application '{0}' is denied."),aAppDef==null ? viewName : aAppDef.Name));
          }
          oDef = aAppDef;
          vPrefix = "Application:";
          break;
        case TorlafenViewType.Explorer:
          TorlafenExplorerDef aExplDef = this.ms.ViewManager.GetExplorerDef(viewName);

          if (aExplDef == null || this.ms.Solution.IsViewExcluded(aExplDef))
          {
            throw new TorlafenException(TorlafenError.ACCESS_FORBIDDEN, string.Format(Tr.Translate("Access to explorer '{0}' is denied."), aExplDef == null ? viewName : aExplDef.Name));
          }

          oDef = aExplDef;          
          vPrefix = "Explorer:";
          break;
        case TorlafenViewType.GuidedData:

          GuidedDataViewDef aGuidedDataDef = this.ms.ViewManager.GetGuidedDataViewDef(viewName);
          
          if (aGuidedDataDef == null || this.ms.Solution.IsViewExcluded(aGuidedDataDef))
          {
            throw new TorlafenException(TorlafenError.ACCESS_FORBIDDEN, string.Format(Tr.Translate("Access to guided data view '{0}' is denied."), aGuidedDataDef == null ? viewName : aGuidedDataDef.Name));
          }

          anOper.Type = PresentationEventType.Navigate_OpenGuidedDataView;
          this.CreateCurrentViewFromString(anOper, aGuidedDataDef.RunTimeIdStr);
          return;
        default:
          throw new TorlafenException(TorlafenError.ACCESS_FORBIDDEN, String.Format(Tr.Translate("Unknown function type '{0}'."), viewName));
      }
    }
    else
    {
      oDef = this.GetCustomFunctionObjectDef(aFun);
    }

    if (aFun != null)
    {
      this.ms.UserActivityTracking.RegisterFunction(aFun, this.ms.User, DateTime.Today);
    }

    this.CreateViewFromDefinition(oDef, contextArgs, TorlafenReference.Empty);

    // A data workbench keeps its own caption when it has one. Every other view always takes the
    // function caption.
    if (this.CurrentView.IsDataWorkbench)
    {
      if (string.IsNullOrEmpty(this.CurrentView.Caption))
        this.CurrentView.Caption = Tr.TranslateMM(aFun.Caption);
    }
    else
      this.CurrentView.Caption = Tr.TranslateMM(aFun.Caption);
    
  }

  /// <summary>
  /// A custom function is shown as a generated explorer with a fixed context class and a runtime id
  /// taken from the function. Its node tree comes from the function XML. Bad XML is only logged and
  /// leaves the explorer with no nodes.
  /// </summary>
  private object GetCustomFunctionObjectDef(TorlafenBFunction aFun)
  {
    if (aFun.FunctionType == BusinessFunctionType.Custom)
    {
      TorlafenExplorerDef aExplDef = new TorlafenExplorerDef();

      aExplDef.ContextClass = "CntxExplorerRoot";
      aExplDef.Guid = TorlafenGuid.New();
      aExplDef.RunTimeId = "CustomExplorer_" + aFun.RunTimeId;

      TorlafenReportManager repMgr = new TorlafenReportManager(this.ms);
      repMgr.ReadFromDatabaseForRuntime();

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
      aExplDef.ExplorerType = ExplorerType.Custom;
      aExplDef.Name = aFun.Name;
      
      TorlafenMethod beforeGenMeth = new TorlafenMethod("GetExplorerNodes", "OnGetSubNodes");
      aExplDef.Methods.Add(beforeGenMeth);
      return aExplDef;
    }
    
    throw new PrideRenException(Tr.Translate("Invalid custom function type"));
  }
  
  protected void CreateViewFromDefinition(object aDef, string aContextArgs, TorlafenReference aBaseRef)
  {
    TorlafenViewDef aViewDef = null;
    TorlafenViewType aViewType = TorlafenViewType.Undefined;

    if (aDef is TorlafenViewDef)
    {
      aViewDef = (TorlafenViewDef)aDef;
      aViewType = TorlafenViewType.Graphic;
    }

    if (aDef is TorlafenAppDef)
    {
      aViewDef = this.CreateAppViewDef((TorlafenAppDef)aDef);
      aViewType = TorlafenViewType.Application;
    }
      
    if (aDef is TorlafenExplorerDef)
    {
      var aExplDef = aDef as TorlafenExplorerDef;
      aViewDef = this.CreateExplorerViewDef(aExplDef);
      aViewType = TorlafenViewType.Explorer;
    }
    
    // Definition types not handled above produce no view, and the current view stays as it is.
    if (aViewDef == null)
      return;

    TorlafenView alView = new TorlafenView(this.ms, aViewDef, aViewDef.RunTimeIdStr);
    alView.SetBaseReference(aBaseRef);
    alView.OriginalBaseReference = aBaseRef;
    alView.ContextArgs = aContextArgs;
    alView.Parent = this;
    // Each view gets its own globals, derived from the application globals.
    alView.Globals = this.globals.CreateNext("GraphicView");
    alView.Init();
    alView.ViewChanged = true;
    alView.ViewType = aViewType;
    

    if (alView != null)
    {
      alView.Caption = Tr.TranslateMM(aViewDef.Caption);
      alView.SubCaption = "";

      if (alView.Caption != "")
        alView.HasHeader = true;

      // Application and explorer views never show the header, even when they have a caption.
      if(alView.ViewType == TorlafenViewType.Application || alView.ViewType == TorlafenViewType.Explorer)
        alView.HasHeader = false;

      // views that show content in the header (bookmarkdesktop)
      var subObjects = new PresentationObjectArray();
      alView.GetChildObjects(subObjects);
      // A bookmark desktop shows its content in the header area, so the view header is turned off.
      if (subObjects.FindFirstByType(typeof(TorlafenBookmarkDesktop).ToString()) != null)
        alView.HasHeader = false;
    }

    this.SetCurrentView(alView);
  }

  protected TorlafenViewDef CreateAppViewDef(TorlafenAppDef anAppDef)
  {
    TorlafenViewDef aViewDef = new TorlafenViewDef();
    aViewDef.Name = "Tmp_Application_" + anAppDef.Name;
    // The runtime id is the definition's id followed by the generated view name, so it is unique
    // for each application.
    aViewDef.RunTimeId = anAppDef.RunTimeId + aViewDef.Name;
    aViewDef.HelpFile = anAppDef.HelpFile;
    aViewDef.HelpIndex = anAppDef.HelpIndex;
    aViewDef.Caption = anAppDef.Caption;

    var control = new TorlafenControlDef();
    control.Name = "Tmp_App_Control";
    control.Type = "Presentation";
    control.SubType = "Application";
    control.Source = anAppDef.Name;
    control.Dock = "Fill";

    aViewDef.Controls.Add(control);

    return aViewDef;
  }

  protected TorlafenViewDef CreateExplorerViewDef(TorlafenExplorerDef anExplDef)
  {
    TorlafenViewDef aViewDef = new TorlafenViewDef();
    aViewDef.Name = this.GetRuntimeExplorerViewName(anExplDef.Name);
    aViewDef.RunTimeId = anExplDef.RunTimeId + aViewDef.Name;
    aViewDef.OwnerTag = anExplDef;    
    
    aViewDef.CanCreateBookmark = anExplDef.CanCreateBookmark;
    aViewDef.CanCreateExpressView = anExplDef.CanCreateExpressView;

    aViewDef.HelpFile = anExplDef.HelpFile;
    aViewDef.HelpIndex = anExplDef.HelpIndex;
    aViewDef.Caption = anExplDef.Caption;

    if (anExplDef.ExplorerType == ExplorerType.Custom)
    {
      TorlafenControlDef control = new TorlafenControlDef();
      control.Name = "Tmp_Explorer_Control";
      control.Type = "Presentation";
      control.SubType = "Explorer";
      control.Source = anExplDef.Name;
      control.Dock = "Fill";
      control.TagObject = anExplDef;
      aViewDef.Controls.Add(control);
    }

    if (anExplDef.ExplorerType == ExplorerType.SelectorBased)
    {
      TorlafenControlDef control = new TorlafenControlDef();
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
    // Runtime explorer views get this prefix. IsRuntimExplorerView and GetExplorerNameFromViewName
    // depend on it to map the view back to its explorer in the menu.
    return ExplorerViewPrefix +  explDefName;
  }

  private string GetExplorerNameFromViewName(string aViewName)
  {
    return aViewName.Replace(ExplorerViewPrefix, "");
  }

  private bool IsRuntimExplorerView(string aViewName)
  {    
    return aViewName.StartsWith(ExplorerViewPrefix);
  }

  public void CreateBookmarkDesktopView()
  {
    TorlafenViewDef aViewDef = new TorlafenViewDef();
    aViewDef.Name = "Tmp_BookmarkDesktopView";
    aViewDef.RunTimeId = TorlafenViewManager.GetNextRuntimeID().ToString();
    aViewDef.Caption = Tr.Translate("Bookmark Desktop");
    aViewDef.HelpIndex = "BookmarkDesktop.html";
    aViewDef.CanCreateBookmark = false;
    aViewDef.CanCreateExpressView = false;


    TorlafenControlDef control = new TorlafenControlDef();
    control.Name = "BookmarkDesktop";
    control.Type = "Presentation";
    control.SubType = "BookmarkDesktop";
    control.Dock = "Fill";
    control.Style.BorderBottom = new TorlafenBorderStyle(1, this.ms.GuiScheme.DataSetBorderColor);
    control.Style.BorderTop = new TorlafenBorderStyle(1, this.ms.GuiScheme.DataSetBorderColor);
    control.Style.BorderLeft = new TorlafenBorderStyle(1, this.ms.GuiScheme.DataSetBorderColor);
    control.Style.BorderRight = new TorlafenBorderStyle(1, this.ms.GuiScheme.DataSetBorderColor);
    control.Style.Padding = new TorlafenPadding(1);
    aViewDef.Controls.Add(control);
    
    this.CreateViewFromDefinition(aViewDef, "", TorlafenReference.Empty);

    if(aViewDef.StandardHelpVisible)
      this.CurrentView.HelpFile = TorlafenHelpManager.GetHelpFile(this.ms, aViewDef.HelpFile, aViewDef.HelpIndex);
    else
      this.CurrentView.HelpFile = "";

    string customHelpFile = aViewDef.CustomHelpIndex;
    customHelpFile = TorlafenHelpManager.CreateUrlFromUserCustomHelpLink(this.ms, customHelpFile);
    // A custom help link is kept only when it is an absolute, well-formed URI. Anything else
    // clears it.
    if (!string.IsNullOrEmpty(customHelpFile) && Uri.IsWellFormedUriString(customHelpFile, UriKind.Absolute))
    {
      this.CurrentView.CustomHelpFile = customHelpFile;
    }
    else
      this.CurrentView.CustomHelpFile = "";

    string automatedHelpFile = aViewDef.AutomatedHelpIndex;
    automatedHelpFile = TorlafenHelpManager.CreateUrlFromUserCustomHelpLink(this.ms, automatedHelpFile);
    automatedHelpFile = AutomatedHelp.GetAutomatedHelpFile(this.ms, automatedHelpFile);
    if (!string.IsNullOrEmpty(automatedHelpFile))
    {
      this.CurrentView.AutomatedHelpFile = automatedHelpFile;
    }
    else
      this.CurrentView.AutomatedHelpFile = "";
  }

  public BroadcastMsg GetBroadcastMessage()
  {
    if (!this.ms.Alias.Broadcasting)
      return null;

    // No broadcasts are shown to an unknown user, a user with an empty name, or an expert user.
    if (this.ms.User == null || this.ms.User.Name == "" || this.ms.User.Type == UserType.Expert)
      return null;

    TorlafenDataSet ds = this.ms.GetBroadcastMessages(false);
    if (TorlafenDataSet.IsNullOrEmpty(ds))
      return null;

    // The loop runs backwards so that rows removed for messages already shown or dismissed in this
    // session do not shift rows that are still to be checked.
    for (int i = ds.Count - 1; i >= 0; i--)
    {
      if (this.broadcastStore.ContainsKey(ds[i].Reference))
        ds.Rows.RemoveAt(i);
    }

    if (ds.Count == 0)
    {
      this.broadcastMessage = null;
      return null;
    }
      
    string msg = ds.GetString(0, "MESSAGE");
    bool bIsHtml = ds.GetBool(0, "IS_HTML");
    // HTML messages are passed through the sanitizer before display. Plain text messages are left
    // as they are.
    msg = bIsHtml ? Microsoft.Security.Application.Sanitizer.GetSafeHtmlFragment(msg) : msg;
    BroadcastMsg aMsg = new BroadcastMsg(msg, ds[0].Reference, ds.GetDate(0, "CREATION_DATE"), bIsHtml);
    // Count is the number of messages still unseen after filtering, so the client can show how
    // many remain.
    aMsg.Count = ds.Count;
    this.broadcastMessage = aMsg;
    return aMsg;
  }

  public void DisableBroadcastMessage(TorlafenReference aRef)
  {
    TorlafenCore.TorlafenClass aClass = ms.FindClassByName("TORLAFEN_BROADCAST_DISABLED");

    if (aClass != null)
    {
      string strSql = "SELECT 1 FROM TORLAFEN_BROADCAST_DISABLED WHERE A_USER = '" + ms.User.Reference + "' AND A_REF = '" + aRef + "'";
      var dsAux = ms.GetDataSetSql(strSql);
      // A row already in the table means the message is disabled for this user, so no second row
      // is written.
      if(dsAux != null && dsAux.Count > 0)
        return;

      ms.StartInMemoryTransaction(true);
      bool bRes = false;

      try
      {
        TorlafenCore.TorlafenInstance aInst = ms.CreateInstance(aClass);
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

  public void CommitBroadcastMessage(TorlafenReference aRef)
  {
    // Storing the reference hides this message for the rest of the session, because
    // GetBroadcastMessage skips every reference in broadcastStore.
    this.broadcastStore[aRef] = aRef;
    this.broadcastMessage = null;
  }

  public void ReloadBroadcastMessage(TorlafenReference aRef, BroadcastMsg newMessage)
  {
    // The old message is marked as seen and newMessage takes its place without a new query.
    this.broadcastStore[aRef] = aRef;
    this.broadcastMessage = newMessage;
  }

  public string GetDefaultGuidePageFileName()
  {
    return TorlafenRunTimeEnv.TmpRelativePath + this.solutionStartPage + ".html";
  }

  public void CreateGuidePageView(TorlafenCore.GPNavigatorItem anItem)
  {
    try
    {
      if (anItem == null)
        return;

      this.Reset();
      TorlafenViewDef aViewDef = new TorlafenViewDef();
      
      List<TorlafenCore.GPTopic> aTopics = new List<GPTopic>();

      // Topics that are not GPTopic are skipped. Only graphic and report links among the included
      // objects become controls.
      for (int i = 0; i < anItem.Topics.Count; i++)
      {
        GPTopicBase topicBase = anItem.Topics[i];
        
        if(topicBase is TorlafenCore.GPTopic)
        {
          List<GPTopic> topicList = (topicBase as TorlafenCore.GPTopic).GetAllTopicsWithIncludedObects();
          if(topicList.Count > 0)
            aTopics.AddRange(topicList);                        
        }
      }

      for (int i = 0; i < aTopics.Count; i++)
      {
        TorlafenCore.GPTopic aTopic = aTopics[i];
        string sObjName = aTopic.GetIncludedObjectString();
        string auxObjName = sObjName;
        TorlafenViewType aObjType = TorlafenObjectDef.ParseViewLink(ref auxObjName);

        if (aObjType == TorlafenViewType.Graphic || aObjType == TorlafenViewType.Report)
        {
          TorlafenControlDef control = new TorlafenControlDef();
          control.Source = sObjName;
          control.Name = "gp_ctrl_" + i.ToString(CultureInfo.InvariantCulture);
          control.Type = "Presentation";
          control.SubType = "View";
          control.TagObject = aTopic;

          aViewDef.Controls.Add(control);
        }
      }

      if (aViewDef.Controls.Count > 0)
      {
        TorlafenView alView = new TorlafenView(this.ms, aViewDef, "GP_View");
        // When no topic yields a control, no view is set. Reset above has already cleared the
        // previous view, so none is shown.
        alView.Init();
        this.SetCurrentView(alView);
      }
    }
    catch (Exception ex)
    {
      LogHelper.WriteDebug(LogSubjects.All, ex.Message, ex);
    }  
  }

  public TorlafenCore.AppBookMark GetBookmarkByReference(TorlafenReference aRef)
  {
    string guid = null;
    string xmlDef = AppBookMarkManager.GetBookmarkContent(this.ms, aRef, out guid);

    TorlafenCore.AppBookMark bm = new TorlafenCore.AppBookMark();
    bm.BookmarkRef = aRef;
    bm.Guid = guid;
    bm.ReadXml(this.ms, xmlDef);

    return bm;
  }

  public TorlafenCore.AppBookMark GetWebMessageByReference(TorlafenReference aRef)
  {
    string guid = null;
    string xmlDef = AppBookMarkManager.GetWebMessageContent(this.ms, aRef,out guid);

    TorlafenCore.AppBookMark bm = new TorlafenCore.AppBookMark();
    bm.BookmarkRef = aRef;
    bm.Guid = guid;
    bm.ReadXml(this.ms, xmlDef);

    return bm;
  }

  public TorlafenCore.AppBookMark GetWebMessageByGuid(string aGuid)
  {
    TorlafenReference aRef;
    string xmlDef = AppBookMarkManager.GetWebMessageContent(this.ms, aGuid, out aRef);

    TorlafenCore.AppBookMark bm = new TorlafenCore.AppBookMark();
    bm.BookmarkRef = aRef;
    bm.ReadXml(this.ms, xmlDef);
    // The Guid is set after ReadXml, so the value passed in wins over any Guid stored in the XML.
    bm.Guid = aGuid;

    return bm;
  }
  
  public TorlafenCore.AppBookMark CreateExpressViewBookmark()
  {
    if (this.CurrentView == null)
      return null;

    PresentationObjectArray pObjects = new PresentationObjectArray();
    this.GetChildObjects(pObjects);

    for (int i = 0; i < pObjects.Count; i++)
    {
      if (pObjects[i] is TorlafenView)
      {
        TorlafenView alView = (TorlafenView)pObjects[i];
        if (alView.ViewDef.OwnerTag is TorlafenReport)
        {
          return this.CreateBookmark(alView);
        }
      }
    }

    for (int i = 0; i < pObjects.Count; i++)
    {
      if (pObjects[i] is TorlafenPresentationSelector)
      {
        TorlafenView alView = ((TorlafenPresentationSelector)pObjects[i]).View;
        return this.CreateBookmark(alView);
      }
    }
    
    for (int i = pObjects.Count - 1; i >= 0; i--)
    {
      if (pObjects[i] is TorlafenView)
      {
        TorlafenView alView = (TorlafenView)pObjects[i];
        return this.CreateBookmark(alView);
      }
    }

    return null;
  }

  public TorlafenCore.AppBookMark CreateSplashScreenBookmark()
  {
    TorlafenCore.AppBookMark aRes = null;

    if (this.CurrentView == null)
      return aRes;

    PresentationObjectArray pObjects = new PresentationObjectArray();
    this.GetChildObjects(pObjects);

    for (int i = 0; i < pObjects.Count; i++)
    {
      if (pObjects[i] is TorlafenView)
      {
        TorlafenView alView = (TorlafenView)pObjects[i];
        if (alView.ViewDef.OwnerTag is TorlafenReport)
        {
          // Reports that do not allow bookmarks are skipped. The search then goes on to graphic
          // views that are not splash screens.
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
        if (pObjects[i] is TorlafenView)
        {
          TorlafenView alView = (TorlafenView)pObjects[i];
          if (alView.ViewType == TorlafenViewType.Graphic &&
            !TorlafenPresentationSplashScreenBuilder.IsSplashScreenView(alView.Name))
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

  public AppBookMarkArray CreateBookmark(Size? aWindowSize = default, bool bGenerateDataOnlyInMemory = false)
  {
    AppBookMarkArray aRes = new AppBookMarkArray();

    void addToResult(TorlafenCore.AppBookMark aBm)
    {
      if (aBm != null)
      {
        // The window size is stored only when one is given. Null bookmarks are dropped.
        if (aWindowSize != null)
        {
          var aSize = aWindowSize.Value;
          aBm.PreferredViewHeight = aSize.Height;
          aBm.PreferredViewWidth = aSize.Width;
        }

        aRes.Add(aBm);
      }
    }

    TorlafenCore.TorlafenClass aClassDef = this.ModelSource.FindClassByName("CntxExplorerRoot");

    bool bHasBookmarkForExplView = false;

    PresentationObjectArray pObjects = new PresentationObjectArray();
    this.GetChildObjects(pObjects);

    TorlafenView alView = null;
    TorlafenPresentationObject aObjFromExpl = null;
    // Bookmark for currently selected report (and corresponding explorer).
    // Highest prioriry
    for (int i = 0; i < pObjects.Count; i++)
    {
      TorlafenView aAV = pObjects[i] as TorlafenView;
      if (aAV != null && !aAV.IsSecondaryView)
      {
        if (((TorlafenView)pObjects[i]).ViewType == TorlafenViewType.SplashScreen)
        {
          // A splash screen view ends the report search. Views listed after it are not considered
          // for the report bookmark.
          break;
        }

        alView = (TorlafenView)pObjects[i];
        if (alView.ViewDef.OwnerTag is TorlafenReport)
        {
          addToResult(this.CreateBookmark(alView, bGenerateDataOnlyInMemory));

          if (alView.Parent is TorlafenPresentationExplorer && !TorlafenReference.IsNullOrEmpty(alView.BaseReference) && alView.ViewDef.OwnerTag is TorlafenReport)
          {
            if (alView.BaseReference.InstanceId >= 0 || alView.BaseReference.ClassId == aClassDef.Id)
            {
              bHasBookmarkForExplView = true;
              break;
            }
          }
          // Once a report view that is not secondary is found, the method returns with only that
          // report bookmark. The only exception is a report inside an explorer whose base object
          // is a real instance (InstanceId >= 0) or the explorer root class. That case sets
          // bHasBookmarkForExplView and breaks, so the explorer bookmark can still be added below.
          return aRes;
        }
      }
    }

    // Bookmark for object view
    if (!bHasBookmarkForExplView)
    {
      for (int i = 0; i < pObjects.Count; i++)
      {
        if (pObjects[i] is TorlafenPresentationSelector)
        {
          alView = ((TorlafenPresentationSelector)pObjects[i]).View;
          addToResult(this.CreateBookmark(alView, bGenerateDataOnlyInMemory));
          return aRes;
        }
      }
    }

    // Last case: Explorer
    for (int i = pObjects.Count - 1; i >= 0; i--)
    {
      // alView is set here only if the report loop above found no view. The walk runs backwards,
      // so the deepest view is used as the fallback.
      if (pObjects[i] is TorlafenView && alView == null)
        alView = (TorlafenView)pObjects[i];

      // Object from where the user has navigated. Really an explorer
      if (pObjects[i] is TorlafenPresentationExplorer)
      {
        TorlafenPresentationExplorer aExpl = (TorlafenPresentationExplorer)pObjects[i];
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

    // When an explorer bookmark was already decided, no extra view bookmark is added. Only the
    // explorer object found in the loop above is bookmarked.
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
  
  public TorlafenCore.AppBookMark CreateBookmark(TorlafenPresentationObject anObject, bool bGenerateDataOnlyInMemory = false)
  {
    TorlafenCore.AppBookMark aRes = new TorlafenCore.AppBookMark();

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

      if (anObject is TorlafenPresentationExplorer)
      {
        aRes.BookmarkType = BookmarkType.Explorer;
        TorlafenPresentationExplorer aExpl = (TorlafenPresentationExplorer)anObject;
        aRes.Explorer = aExpl.ExplorerDef.Name;
        aRes.Path = aExpl.GetSelectedNodeReferencePath();
        aRes.ViewCaption = Tr.TranslateMM(aExpl.ExplorerDef.Caption);
        aRes.Caption = aRes.ViewCaption;
        TorlafenView rightView = aExpl.RightView;
        if (rightView != null && rightView.ObjectView != null)
        {
          TorlafenButton aBtn = rightView.ObjectView.TabRoot.GetSelectedButton();
          if (aBtn != null && aBtn.View != "Profile")
            aRes.Cockpit = aBtn.Name;
        }

        aRes.CreateCaption = Tr.Translate("Create Bookmark to Target Explorer");

        return aRes;
      }

      if (anObject is SelectorBasedObjectView)
      {
        aRes.BookmarkType = BookmarkType.CustomFunction;
        SelectorBasedObjectView aExpl = (SelectorBasedObjectView)anObject;
        aRes.Explorer = aExpl.ExplorerDef.Name;

        if (aExpl.ObjectView != null)
        {
          aRes.BaseReference = aExpl.ObjectView.BaseReference.ToString();
        }
        
        aRes.ViewCaption = Tr.TranslateMM(aExpl.ExplorerDef.Caption);
        aRes.Caption = aRes.ViewCaption;
        TorlafenView rightView = aExpl.RightView;
        if (rightView != null && rightView.ObjectView != null)
        {
          TorlafenButton aBtn = rightView.ObjectView.TabRoot.GetSelectedButton();
          if (aBtn != null && aBtn.View != "Profile")
            aRes.Cockpit = aBtn.Name;
        }
        return aRes;
      }

      if (anObject is TorlafenView)
      {
        TorlafenView aView = (TorlafenView)anObject;

        if (aView.ViewDef.OwnerTag is TorlafenReport)
        {
          aRes.BookmarkType = BookmarkType.Report;
          aRes.ReportReference = ((TorlafenReport)aView.ViewDef.OwnerTag).Reference.ToString();
          aRes.View = aView.Name;
          aRes.BaseReference = aView.BaseReference.ToString();
          aRes.ViewCaption = Tr.TranslateMM(((TorlafenReport)aView.ViewDef.OwnerTag).Caption);
          aRes.Caption = aRes.ViewCaption;
          
          PresentationObjectArray aPOs = new PresentationObjectArray();
          aView.GetChildObjects(aPOs);
          
          // Index 0 is aView itself. Removing it makes the search below find the first nested
          // view, whose caption and base reference take the place of the report's own.
          aPOs.RemoveAt(0);
          
          TorlafenView theView = (TorlafenView)aPOs.FindFirstByType(typeof(TorlafenView).ToString());
          
          if (theView != null)
          {
            if (theView.Caption != "")
              aRes.Caption = aRes.Caption + " >> " + theView.Caption;
            // The nested view's base reference replaces the report's base reference that was set
            // above.
            aRes.BaseReference = theView.BaseReference.ToString();
          }
          
          aRes.CreateCaption = Tr.Translate("Create Bookmark to Target View");
          return aRes;
        }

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
              // The object view bookmark returns here only when a tab is selected. Without a
              // selected tab, it falls through and uses the outer view's caption below.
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

        if (aView.ViewType == TorlafenViewType.Graphic || aView.ViewType == TorlafenViewType.DataWorkbench)
        {
          aRes.IsDataWorkbench = aView.ViewType == TorlafenViewType.DataWorkbench;
          // Graphic views and data workbenches share this branch. IsDataWorkbench and BookmarkType
          // are set from the same view type.
          aRes.BookmarkType = aView.ViewType == TorlafenViewType.Graphic ? BookmarkType.GraphicView : BookmarkType.DataWorkbench;
          aRes.BaseReference = aView.BaseReference.ToString();
          aRes.ViewCaption = Tr.TranslateMM(aView.Caption);
          aRes.Caption = aRes.ViewCaption;
          aRes.Page = aView.GetCurrentPageIndex();

          if (aView.SubCaption != "")
            aRes.Caption = aRes.Caption + " / " + aView.SubCaption;
          // For a data workbench the bookmark stores the workbench definition name, not the
          // runtime view name. Navigation looks the workbench up by that definition name.
          aRes.View = aView.IsDataWorkbench ? TorlafenDataWorkbench.GetWorkbench(aView).Def.Name : aView.Name;
          aRes.ViewObject = aView;
          aRes.CreateCaption = Tr.Translate("Create Bookmark to Target View");

          return aRes;
        }
      }
    }
    finally
    {
      PresentationObjectArray pOs = new PresentationObjectArray();
      anObject.GetParentObjects(pOs);

      for (int i = pOs.Count - 1; i >= 0; i--)
      {
        IPresentationObject aObj = pOs[i];
        if (aObj is TorlafenView)
        {
          TorlafenView aView = (TorlafenView)aObj;
          if(aView.ContextInstance != null)
            aRes.ContextInstances.Adjoin(aView.ContextInstance);

          aRes.ContextValueHash = aView.ContextValueHash;
        }

        if (aObj is TorlafenPresentationObject)
        {
          TorlafenPresentationObject aPObj = (TorlafenPresentationObject)aObj;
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

      // The walk starts at 1 because GetChildObjects puts the object itself at index 0. Its own
      // creator context was already gathered in the parent walk above.
      for (int i = 1; i < pOs2.Count; i++)
      {
        IPresentationObject aObj = pOs2[i];
        
        if (aObj is TorlafenPresentationObject)
        {
          TorlafenPresentationObject aPObj = (TorlafenPresentationObject)aObj;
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

  public List<AppBookmarkLink> CreateBookmarkLinks(AppBookMarkArray bms, bool bGenerateDataOnlyInMemory = false)
  {
    List<AppBookmarkLink> links = new List<AppBookmarkLink>();

    foreach (TorlafenCore.AppBookMark bm in bms)
    {
      AppBookmarkLink link = new AppBookmarkLink(bm);
      // Without the in-memory flag, each bookmark is stored as a web message and gets a link built
      // from its Guid.
      if (!bGenerateDataOnlyInMemory)
      {
        link.MsgGuid = TorlafenCore.AppBookMarkManager.CreateWebMessage(this.ms, bm.Caption, bm.WriteXml(), "ExpressView");
        link.Link = this.ms.CreateExpressViewLink("WebMessage", link.MsgGuid);
      }
      links.Add(link);
    }
    return links;
  }

  public void NavigateToPersistentBookMark(TorlafenReference aBookMarkRef)
  {
    TorlafenCore.AppBookMark bm = AppBookMarkManager.ReadBookmark(this.ms, aBookMarkRef);

    if (bm == null)
      throw new InvalidBookmarkException(Tr.Translate("Invalid bookmark."));

    this.NavigateToPersistentBookMark(bm);
  }

  public void NavigateToPersistentBookMark(TorlafenCore.AppBookMark bm)
  {
    // Bookmarks older than version 5 are upgraded in memory before navigation, because the
    // navigation code only reads the version 5 layout.
    if (bm.Version < 5)
      bm.UpgradeBookmarkTo50(this.ms);

    NavigateToBookmark_50(bm);
  }

  // Bookmark version 5.0
  public void NavigateToBookmark_50(TorlafenCore.AppBookMark bm)
  {
    TorlafenBFunction aFun = null;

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

    // Express views set the UI and data culture from the bookmark. A bad culture name is logged
    // and ignored, so the link still opens in the current culture.
    if (this.IsExpressView)
    {
      try
      {
        CultureInfo aCulture = new CultureInfo(bm.Culture);
        int aCultureId = this.ms.SetMMCulture(bm.Culture);
        this.ms.SetDataCulture(aCultureId);
        this.ms.PresUsageManager.SetCurrentEntryPoint(TorlafenCore.PresentationUsageManager.EntryPoints.ServerLinkMessage, bm.Name);
      }
      catch (Exception ex) 
      { 
       LogHelper.WriteDebug(LogSubjects.All, ex.Message, ex); 
      }
    }
    else
    {
      this.ms.PresUsageManager.SetCurrentEntryPoint(TorlafenCore.PresentationUsageManager.EntryPoints.Bookmark, bm.Name);
    }    
    
    if (bm.ViewScheme != "")
    {
      this.ms.Solution.SetCurrentViewScheme(bm.ViewScheme);
    }

    // Instances are cached while the bookmark is resolved. The finally block below turns this off
    // again.
    this.ms.CacheInstancesTmp = true;
    this.ms.Solution.CurrentBookMark = bm;

    var bReadContext = this.ms.Solution.ReadContext;
    var tmpArray = new TorlafenInstArray();
    string invBookmark = Tr.Translate("Invalid bookmark.");

    bool bKeepContextOnError = true;

    try
    {      
      // This must run before ReadContext is turned off. It places the bookmark's context instances
      // into memory, or copies their properties onto instances already loaded. The views built
      // below then see the bookmarked context.
      CreateBookMarkContextInstances(this.ms, bm, tmpArray);
      this.ms.Solution.ReadContext = false;

      var aActionInfo = new TorlafenActionInfo();
      aActionInfo.SelectedBookmark = bm.BookmarkRef;

      switch (bm.BookmarkType)
      {
        case BookmarkType.Explorer:
        case BookmarkType.CustomFunction:
          {
            TorlafenExplorerDef aExplDef = null;
            TorlafenHtmlOperation anOper = new TorlafenHtmlOperation();

            if (aFun != null && aFun.FunctionType == BusinessFunctionType.Custom)
            {
              aExplDef = (TorlafenExplorerDef)this.GetCustomFunctionObjectDef(aFun);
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

            if (bm.IsExternalAccess())
            {
              anOper.ExternalValueHash = bm.ContextValueHash;
            }

            if (aExplDef == null)
              throw new InvalidBookmarkException(TorlafenError.INVALID_BOOKMARK_001, invBookmark + " " + Tr.Translate("The explorer does no longer exist."));

            this.CreateViewFromDefinition(aExplDef, bm.ContextArgs, TorlafenReference.Empty);
            PresentationObjectArray pObjects = new  PresentationObjectArray();
            CurrentView.GetChildObjects(pObjects);

            TorlafenPresentationExplorer aExpl = pObjects.FindFirstByType(typeof(TorlafenPresentationExplorer).ToString()) as TorlafenPresentationExplorer;
            if(aExpl != null)
            {
              // The explorer is moved to the bookmarked node path. The URL then carries that
              // node's parameters and not the bookmark's original ContextArgs.
              aExpl.NavigateToNodeByRefPath(bm.Path);
              aExpl.SaveSettings();
              anOper.ContextArgs = aExpl.GetSelectedNodeUrlParam();
            }

            bm.BookmarkUrl = ApplicationLinkFactory.CreateViewNavigationLink(this.ms, anOper, aActionInfo);
          }
          break;


        case BookmarkType.Report:
          {
            TorlafenReport aReport = this.ms.ReportManager.GetReport(bm.ReportReference);

            if (aReport == null)
              throw new InvalidBookmarkException(TorlafenError.INVALID_BOOKMARK_001, invBookmark + " " + Tr.Translate("The report no longer exists."));
            
            TorlafenReference aRef = new TorlafenReference(bm.BaseReference);
            SetUserMandatesForBookMark(this.ms, aRef);

            TorlafenHtmlOperation anOper = new TorlafenHtmlOperation();
            anOper.Type = PresentationEventType.Navigate_OpenReportView;
            anOper.View = string.IsNullOrEmpty(bm.View) ? TorlafenObjectDef.CreateViewLink(TorlafenViewType.Report, aReport.Name) : AdjustBmkViewForConfiguration(bm);
            anOper.ContextArgs = bm.ContextArgs;
            anOper.Target = aRef.ToString();

            if (bm.IsExternalAccess())
            {
              anOper.ExternalValueHash = bm.ContextValueHash;
            }

            bm.BookmarkUrl = ApplicationLinkFactory.CreateViewNavigationLink(this.ms, anOper, aActionInfo);
            bKeepContextOnError = false;
          }
          break;
        
        case BookmarkType.ObjectView:
          {
            TorlafenObjectViewDef aViewDef = this.ms.ViewManager.GetObjectViewDef(bm.View);

            if (aViewDef == null)
              throw new InvalidBookmarkException(TorlafenError.INVALID_BOOKMARK_001, invBookmark + " " + Tr.Translate("The object view no longer exists."));

            TorlafenReference aRef = new TorlafenReference(bm.BaseReference);
            SetUserMandatesForBookMark(this.ms, aRef);

            // Modify the view name if the object view contains entries.
            string viewName = aViewDef.Name;
            // A cockpit name is added to the view name only when the object view still has an
            // entry with that name. Otherwise the default entry opens.
            if (!string.IsNullOrEmpty(bm.Cockpit))
            {
              var entry = aViewDef.Entries.Find(x => x.Name.Equals(bm.Cockpit));
              if (entry != null)
              {
                viewName = viewName + ':' + entry.Name;
              }
            }

            TorlafenHtmlOperation anOper = new TorlafenHtmlOperation();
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
            string sViewname = TorlafenObjectView.ParseViewNameForConfiguration(bm.View, TorlafenViewType.Graphic).Item1;
            
            TorlafenViewDef aViewDef = GetGraphicViewDefForNavigation(this.ms, sViewname);

            if (aViewDef == null)
              throw new InvalidBookmarkException(TorlafenError.INVALID_BOOKMARK_001, invBookmark + " " + Tr.Translate("View does not exist any longer."));

            TorlafenReference aRef = new TorlafenReference(bm.BaseReference);
            SetUserMandatesForBookMark(this.ms, aRef);

            TorlafenHtmlOperation anOper = new TorlafenHtmlOperation();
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
            string aWorkbenchName = TorlafenObjectDef.CreateViewLink(TorlafenViewType.DataWorkbench, bm.View);
            TorlafenReference aRef = new TorlafenReference(bm.BaseReference);
            SetUserMandatesForBookMark(this.ms, aRef);
            string cfg = TorlafenCore.AppBookMark.GetViewConfigName(this.ms, bm.BookmarkRef);
            // Remove existing DWB bookmark configuration when running this bookmark
            // to ensure that the latest workbench layout, results etc. is used.
            if (!string.IsNullOrEmpty(cfg))
            {
              var table = new TorlafenCore.ContentAreaRepository.ViewConfigurationTable(this.ms);
              table.CleanUpDWBBookmarkConfig(bm.View, this.ms.User.Reference, cfg);
            }
            TorlafenHtmlOperation anOper = new TorlafenHtmlOperation();
            anOper.Type = PresentationEventType.Navigate_OpenDataWorkbench;
            anOper.View = this.AdjustBmkViewForConfiguration(bm);
            anOper.ContextArgs = bm.ContextArgs;
            anOper.Target = aRef.ToString();

            bm.BookmarkUrl = ApplicationLinkFactory.CreateViewNavigationLink(this.ms, anOper, aActionInfo);
            bKeepContextOnError = false;
          }
          break;

        case BookmarkType.Workflow:
          {
            TorlafenHtmlOperation anOper = new TorlafenHtmlOperation();
            anOper.Type = PresentationEventType.Navigate_BusinessFunction;
            anOper.View = aFun.Name;
            anOper.SubType = TorlafenViewType.Workflow;
            anOper.ContextArgs = bm.ContextArgs;

            // A workflow bookmark builds its view on the server before the URL is made, unlike the
            // other types that only produce a URL.
            this.CreateViewFromFunction(aFun, anOper);
            bm.BookmarkUrl = ApplicationLinkFactory.CreateViewNavigationLink(this.ms, anOper, aActionInfo);
          }
          break;

        case BookmarkType.GuidedData:
          {
            GuidedDataViewDef grdViewDef = this.ms.ViewManager.GetGuidedDataViewDef(bm.View);

            if (grdViewDef == null)
              throw new InvalidBookmarkException(TorlafenError.INVALID_BOOKMARK_001, invBookmark + " " + Tr.Translate("The guided data view no longer exists."));

            TorlafenReference grdRef = new TorlafenReference(bm.BaseReference);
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

            TorlafenHtmlOperation aGrdOper = new TorlafenHtmlOperation();
            aGrdOper.Type = PresentationEventType.Navigate_OpenGuidedDataView;
            aGrdOper.View = vName;
            aGrdOper.ContextArgs = bm.ContextArgs;
            aGrdOper.Target = grdRef.ToString();

            bm.BookmarkUrl = ApplicationLinkFactory.CreateViewNavigationLink(this.ms, aGrdOper, aActionInfo);
            bKeepContextOnError = false;
          }
          break;

        default:
          throw new InvalidBookmarkException(TorlafenError.INVALID_BOOKMARK_002, invBookmark + " " + Tr.Translate("Unknown report type."));
      }
    }
    finally
    {
      this.ms.CacheInstancesTmp = false;
      // bKeepContextOnError stays true for Explorer, CustomFunction and Workflow bookmarks and for
      // any throw. In those cases CurrentBookMark is cleared here. For Report, ObjectView,
      // GraphicView, DataWorkbench and GuidedData it is set to false after the URL is built, so
      // the bookmark stays set for the follow-up navigation to that URL.
      if(bKeepContextOnError)
        this.ms.Solution.CurrentBookMark = null;
      // ReadContext is put back to its value from before the call even when navigation throws. It
      // is turned off during navigation so the context instances placed into memory are not read
      // again.
      this.ms.Solution.ReadContext = bReadContext;
      tmpArray.Clear();
    }
  }

  private string AdjustBmkViewForConfiguration(TorlafenCore.AppBookMark bm)
  {
    var vName = bm.View;

    var viewConfigName = TorlafenCore.AppBookMark.GetViewConfigName(this.ms, bm.BookmarkRef);

    // When the bookmark has a stored view configuration, its name is folded into the view name.
    // Data workbenches use their own naming form for this.
    if (!string.IsNullOrEmpty(viewConfigName))
    {
      vName = TorlafenViewDef.AdjustViewNameToConfiguration(bm.View, viewConfigName, bm.BookmarkType == BookmarkType.DataWorkbench);      
    }

    return vName;
  }

  public static TorlafenViewDef GetGraphicViewDefForNavigation(TorlafenModelSource ms, string aViewName)
  {
    TorlafenViewDef aViewDef = ms.ViewManager.GetGraphicViewDef(aViewName);

    // When the name is not a graphic view definition, a start view with that name is tried, so
    // bookmarks to guide start views still resolve.
    if (aViewDef == null)
    {
      GPStartView sView = TorlafenView.GetStarViewForNavigation(ms, aViewName);

      if (sView != null)
      {
        aViewDef = sView.ViewDef;
      }
    }

    return aViewDef;
  }

  public static void SetUserMandatesForBookMark(TorlafenModelSource ms, TorlafenReference aRef)
  {
    if (!aRef.IsEmpty)
    {
      TorlafenInstance aInst = ms.GetInstance(aRef);
      if (aInst != null)
      {
        // Mandate masters keep their current mandate. Other users move to the first mandate they
        // share with the bookmarked object.
        if (!ms.User.MandateMaster)
        {
          TorlafenIntArray aMandateArray = ms.MandateManager.GetMandatesIntersection(ms.User, aInst.Mandates);
          if (aMandateArray.Count > 0)
          {
            ms.User.CurrentMandate = aMandateArray[0];
          }
        }
      }
    }
  }

  public static void CreateBookMarkContextInstances(TorlafenModelSource ms, TorlafenCore.AppBookMark bm, TorlafenInstArray tmpArray)
  {
    for (int i = 0; i < bm.ContextInstances.Count; i++)
    {
      TorlafenCore.TorlafenInstance aInst = bm.ContextInstances[i];
      TorlafenCore.TorlafenInstArray aInstArray = new TorlafenCore.TorlafenInstArray();
      ms.GetClassInstances(aInst.Class, aInstArray);
      // When no instance of the class is loaded, the bookmark's own instance is added to memory.
      // Otherwise the first loaded instance receives its values. In both cases the instance that
      // ends up in use is recorded in tmpArray.
      if (aInstArray.Count == 0)
      {
        ms.AddInstanceIntoMemory(aInst, true);
        tmpArray.Add(aInst);
      }
      else
      {
        // This compares object identity, not values. Properties are copied only when the loaded
        // instance is a different object from the one stored in the bookmark.
        if (aInst != aInstArray[0])
          aInstArray[0].Properties.Set(aInst.Properties);

        tmpArray.Add(aInstArray[0]);
      }
    }
  }
  
  private TorlafenCore.TorlafenUserProfile GetDefaultExpressViewProfile()
  {
    TorlafenCore.TorlafenSql asql = new TorlafenCore.TorlafenSql("TORLAFEN_USERPROFILE", "NAME");
    asql.Where = "ANONYMOUS = 1";
    TorlafenCore.TorlafenDataSet ads = this.ms.GetDataSet(asql);
    
    // The first profile flagged ANONYMOUS is used as the fallback for express views.
    if (ads.Count != 0)
    {
      string aProfileName = ads.GetString(0, "NAME");
      return this.ModelSource.UserManager.ReadProfile(aProfileName);
    }

    return null;
  }

  private TorlafenCore.TorlafenUserProfile GetUserPreferredProfile()
  {
    // The user's saved default profile is tried first. After that, the first linked profile of
    // Standard type is used, and only then the first linked profile of any type.
    if (ms.User.UserSettings.DefaultProfile != "")
    {
      TorlafenCore.TorlafenUserProfile profile = this.ModelSource.UserManager.ReadProfile(ms.User.UserSettings.DefaultProfile);
      if (profile != null)
        return profile;
    }

    TorlafenCore.TorlafenSql asql = new TorlafenCore.TorlafenSql("TORLAFEN_USERPROFILE", "TORLAFEN_USERPROFILE.NAME,TORLAFEN_USERPROFILE.TYPE");
    asql.Join = "INNERJOIN Person ON Person.PROFILES = TORLAFEN_USERPROFILE.REFSTR";
    asql.Where = "Person.REFSTR CONTAINS '" + this.ms.User.Reference + "'";
    TorlafenCore.TorlafenDataSet ads = this.ms.GetDataSet(asql);

    for (int i = 0; i < ads.Count; i++)
    {
      if (ads.GetInt(i, "TORLAFEN_USERPROFILE.TYPE") == (int)TorlafenCore.TorlafenUserProfile.Types.Standard)
      {
        string aProfileName = ads.GetString(i, "TORLAFEN_USERPROFILE.NAME");
        TorlafenCore.TorlafenUserProfile profile = this.ModelSource.UserManager.ReadProfile(aProfileName);
        if (profile != null)
          return profile;
      }
    }

    if (ads.Count > 0)
    {
      string aProfileName = ads.GetString(0, "TORLAFEN_USERPROFILE.NAME");
      return this.ModelSource.UserManager.ReadProfile(aProfileName);
    }
        
    return null;
  }
  
  public void InitExternalAccess(TorlafenCore.AppBookMark bm)
  {
    if (bm.Version < 5)
      bm.UpgradeBookmarkTo50(this.ms);

    bInitialized = true;
    this.externalBookmark = bm;
    
    // When external access is NotAllowed, only bookmarks with a Guid may pass. A Guid marks a link
    // created as a stored web message.
    if (this.ms.Alias.ExternalAccess == TorlafenCore.ExternalAccess.NotAllowed && bm.Guid == "")
    {
      throw new PrideRenException(Tr.Translate("External access to the application has been denied."));      
    }

    string sViewScheme = "";
    
    // Work messages never use the recipient's profile. The Profile stored in the bookmark is then
    // checked against the user's executable profiles below.
    if (bm.AccessType == "WorkMessage")
      bm.UseRecipientProfile = false;

    // Clearing Profile makes the fallback chain below choose the profile: the user's preferred one
    // first, then the anonymous default.
    if (this.ms.Alias.UseRecipientsProfileForExpressViews && bm.UseRecipientProfile)
      bm.Profile = "";

    TorlafenCore.TorlafenUserProfile profile = null;
    if (bm.Profile != "")
    {
       profile = this.ModelSource.UserManager.ReadProfile(bm.Profile);

      if (bm.AccessType == "WorkMessage" && !string.IsNullOrEmpty(bm.Profile) && this.ModelSource.User != null)
      {
        if(ModelSource.User.Type == UserType.Person || ModelSource.User.Type == UserType.Expert || ModelSource.User.Type == UserType.SuperUser )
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

    // Visitor bookmarks skip CreateFromProfile, so no start page or guide page is built for them.
    // The view scheme is still set below.
    if (!bm.IsVisitor())
      this.CreateFromProfile(profile.Name, true);

    this.ms.Solution.SetCurrentViewScheme(sViewScheme);
    this.curViewScheme = sViewScheme;

    if (bm.BookmarkType == BookmarkType.Workflow)
    {
      TorlafenBFunction aFun = this.ms.ViewManager.GetBusinessFunctionDef(bm.Function);
      // A workflow bookmark that points to a custom function is opened as an explorer, because
      // custom functions are shown through a generated explorer definition.
      if (aFun != null && aFun.FunctionType == BusinessFunctionType.Custom)
      {
        bm.BookmarkType = BookmarkType.Explorer;
      }
    }

    this.SetExternalAccessBaseReference(bm);
    TorlafenReference aRef = new TorlafenReference(bm.BaseReference);

    if (bm.BookmarkType == BookmarkType.ObjectView && bm.View == "")
    {
      bm.View = this.GetDefaultExpressObjectView(sViewScheme, aRef);
    }

    this.ms.CacheInstancesTmp = true;
    try
    {
      TorlafenCore.TorlafenClass cntxExplRootClass = this.ModelSource.FindClassByName("CntxExplorerRoot");
      // The explorer root class stands for "no real object", so it gets no existence, mandate or
      // rights check.
      if (!aRef.IsEmpty &&  aRef.ClassId != cntxExplRootClass.Id)
      {
        TorlafenCore.TorlafenInstance aInst = this.ms.GetInstance(aRef);
        if (aInst == null)
          throw new TorlafenCore.TorlafenException(TorlafenError.INVALID_BOOKMARK, Tr.Translate("The base object of the express view does not exist."));

        // A user who is not mandate master is moved to the first mandate shared with the object,
        // so the object can be seen. With no shared mandate, the current mandate stays.
        if (!this.ms.User.MandateMaster)
        {
          TorlafenCore.TorlafenIntArray aMandateArray = this.ms.MandateManager.GetMandatesIntersection(this.ms.User, aInst.Mandates);
          if (aMandateArray.Count > 0)
          {
            this.ms.User.CurrentMandate = aMandateArray[0];
          }
        }

        if (this.ms.ExpandManager != null && this.ms.ExpandManager.IsDeveloper && this.ms.RightsManager.GetInstanceRights(aRef) == TorlafenCore.AccessRights.Deny)
        {
          throw new QuanoLix.TorlafenSolutionException(Tr.Translate("Your current mandate does not permit access to this object."));
        }        
      }
      this.NavigateToBookmark_50(bm);

    }
    finally
    {
      this.ms.CacheInstancesTmp = false;
    }
  }

  private string GetDefaultExpressObjectView(string aProfileName, TorlafenReference aRef)
  {
    if (aRef.IsEmpty)
      return "";

    string classStereotypeName = this.ms.GetClassAndStereotypeName(aRef);

    TorlafenCore.TorlafenClassSettings aSettings = null;

    TorlafenCore.TorlafenViewManager aViewMgr = this.ms.ViewManager;
    // The parameter holds a view scheme name, given by the caller. Class settings in that scheme
    // win over the solution defaults.
    if (aProfileName != "")
    {
      QuanoLix.TorlafenViewScheme aScheme = aViewMgr.GetViewScheme(aProfileName);
      if (aScheme != null)
      {
        var strArray = new TorlafenStrArray(classStereotypeName, ':');
        var className = classStereotypeName;
        var stereotypeName = "";

        // classStereotypeName may be "Class:Stereotype". A value with no colon is treated as a
        // class name with an empty stereotype.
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
    
  private void SetExternalAccessBaseReference(TorlafenCore.AppBookMark bm)
  {
    TorlafenReference aRef = new TorlafenReference(bm.BaseReference);
  
    // A base reference already set wins. The object is looked up from BaseClassName and
    // BaseObjectData only when none is given.
    if (!aRef.IsEmpty)
      return;

    if (string.IsNullOrEmpty(bm.BaseClassName) || bm.BaseObjectData == null || bm.BaseObjectData.Count == 0)
      return;

    TorlafenCore.TorlafenClass aClass = this.ms.FindClassByName(bm.BaseClassName);
    if (aClass == null)
      throw new QuanoLix.TorlafenSolutionException(TorlafenError.INVALID_BOOKMARK_003, String.Format(Tr.Translate("External Access is not possible. Base class '{0}' not found"), bm.BaseClassName));

    string strSql = TorlafenCore.TorlafenNativeSql.CreateObjectSql(this.ms, bm.BaseClassName, bm.BaseObjectData);
    // An empty SQL string from CreateObjectSql leaves the base reference empty without an error.
    if (strSql == "")
        return;

    TorlafenCore.TorlafenDataSet ds = this.ms.GetDataSetSql(strSql);
    if (TorlafenCore.TorlafenDataSet.IsNullOrEmpty(ds))
      throw new TorlafenCore.TorlafenException(TorlafenError.INVALID_BOOKMARK, Tr.Translate("The base object of the express view does not exist."));

    aRef = ds.GetReference(0, "REFSTR");
    if (!aRef.IsEmpty)
      bm.BaseReference = aRef.ToRefString();
  }
  
  public void ChangeUserProfile(string aProfileName)
  {
    var licenseManager = TorlafenRunTimeEnv.LicenseManager;
    if (licenseManager != null)
        licenseManager.ChangeUserProfile(this.ms, this.ms.User, aProfileName);

    // The switch goes ahead when no license state exists, or the state is Ok, NotProvided or
    // TokenError. Any other result silently leaves the profile unchanged.
    if (this.ms.User.LicenseValidationState == null || 
      this.ms.User.LicenseValidationState.Result == TorlafenLicenseValidationState.Results.Ok 
      || this.ms.User.LicenseValidationState.Result == TorlafenLicenseValidationState.Results.NotProvided
      || this.ms.User.LicenseValidationState.Result == TorlafenLicenseValidationState.Results.TokenError)
    {
      // Expand capability is read before the profile switch, so the code below can compare the old
      // state with the new one.
      bool isAdminOrExpandCapable = this.ms.User.CurrentProfile.HasExpandCapabilities() || this.ms.User.CurrentProfile.IsExpand;
      this.ms.UserManager.SetUserCurrentProfile(this.ms.User, aProfileName);
      // SetUserCurrentProfile may refuse the change. The rest of the switch then stops, leaving
      // the old profile and its expand manager in place.
      if (this.ms.User.CurrentProfile.Name != aProfileName)
        return;

      if (this.ModelSource is TorlafenWebModelSource ws)
      {
        bool isAdminOrExpandCapableUpdated = this.ms.User.CurrentProfile.HasExpandCapabilities() || this.ms.User.CurrentProfile.IsExpand;

        // An expand manager is created only when the switch gains expand capability, and removed
        // only when it loses it. A switch between two profiles of the same kind leaves it alone.
        if (!isAdminOrExpandCapable && isAdminOrExpandCapableUpdated)
          ws.CreateExpandManager(TorlafenCore.Design.DeveloperMode.Passive);
        else if (isAdminOrExpandCapable && !isAdminOrExpandCapableUpdated)
          ws.ClearExpandManager();
      }

      this.ms.UserActivityTracking.RegisterProfile(this.ms.User.CurrentProfile, this.ms.User, DateTime.Today);
      if (this.ms.Alias.TrackUserLogin)
        this.ms.WriteUserLoginTracking(ms.User);

      this.ms.UserManager.UpdateUserLoginDetail_LassAccess(ms.User);

      this.ms.RightsManager.ClearShortTermHash();

      // Switching profile ends express view mode, so IsExpressView becomes false for later
      // navigation.
      this.externalBookmark = null;

      this.CreateFromProfile(aProfileName, true);
    }
  }
  
  public void SetUser(TorlafenCore.TorlafenUser aUser)
  {
    bInitialized = true;
    this.profileLastUpdate = DateTime.MinValue;
    // A user who must change the password gets no license check, login tracking or profile setup
    // until that is done. Only bInitialized and the profile cache reset have happened.
    if (aUser.ChangePassword)
      return;

    var licenseManager = TorlafenRunTimeEnv.LicenseManager;
    if (licenseManager != null)
      licenseManager.LoginUser(this.ms, aUser);

    // A declined license still records the login attempt before the exception is thrown.
    if(aUser.LicenseValidationState != null && aUser.LicenseValidationState.Result == TorlafenLicenseValidationState.Results.Declined)
    {
      this.ms.UserManager.UpdateUserLoginDetail_LassAccess(aUser);
      throw new TorlafenLicenseException(TorlafenError.LICENSE_DENIED);
    }
    

    this.ms.UserManager.UpdateUserLoginDetail_LassAccess(aUser);

    if (this.ms.Alias.TrackUserLogin)
      this.ms.WriteUserLoginTracking(aUser);

    // Temporary instances from before the login are dropped before the profile's start page and
    // views are built.
    this.ms.FlushAllTempInstances();

    if (this.ms.User.CurrentProfile.HasExpandCapabilities() || this.ms.User.CurrentProfile.IsExpand)
      this.ms.CreateExpandManager(TorlafenCore.Design.DeveloperMode.Passive);

    this.CreateFromProfile(this.ms.User.CurrentProfile.Name, true);

    this.ms.Solution.ObjectViewMode = this.ms.User.UserSettings.ObjectViewMode;
  }

  public (bool isPasswordReset, string message) ResetPasswordUser(string aUserName)
  {
    // isPasswordReset stays true on the early returns. It turns false only when sending the
    // activation mail fails or throws.
    bool isPasswordReset = true;
    string message = string.Empty;

    TorlafenCore.TorlafenUser aUser = this.ms.UserManager.ReadUser(aUserName);
    LogHelper.WriteInfo(LogSubjects.Authentication, Tr.Translate("---------------  Forgot Password Action Started."));
    string passwordResetMessage = Tr.Translate("The password has been successfully regenerated and sent to your Email.");
        
    if (aUser == null)
    {
      LogHelper.WriteError(LogSubjects.Authentication, Tr.Translate("The user name you entered is not valid"));
      LogHelper.WriteInfo(LogSubjects.Authentication, Tr.Translate("---------------  Forgot Password Action Finished."));
      // An unknown user name gets the same success message as a real reset, so the reply does not
      // reveal which names exist. Only the log records the difference.
      return (isPasswordReset, passwordResetMessage);
    }

    if (!aUser.IsBriritor)
    {
      LogHelper.WriteError(LogSubjects.Authentication, Tr.Translate("The Forgot Password functionality is only available for Briritor users."));
      LogHelper.WriteInfo(LogSubjects.Authentication, Tr.Translate("---------------  Forgot Password Action Finished."));
      message = Tr.Translate("The Forgot Password functionality is only available for Briritor users.");
      return (isPasswordReset, message);
    }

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

  public void SetExpandUser(TorlafenCore.TorlafenUser aUser)
  {
    bInitialized = true;
    this.profileLastUpdate = DateTime.MinValue;

    // The expand access check comes before the password-change check, so a user without access is
    // refused even while a password change is pending.
    if (!aUser.HasExpandAccess)
    {
      throw new PrideRenException(Tr.Translate("You do not have the access permissions to use Briritor Expand."));
    }

    if (aUser.ChangePassword)
      return;

    if (aUser.LicenseValidationState != null && aUser.LicenseValidationState.Result == TorlafenLicenseValidationState.Results.Declined)
    {
      this.ms.UserManager.UpdateUserLoginDetail_LassAccess(aUser);
      throw new TorlafenLicenseException(TorlafenError.LICENSE_DENIED);
    }

    this.ms.UserManager.UpdateUserLoginDetail_LassAccess(aUser);


    this.ms.FlushAllTempInstances();
  }

  public void SetExpressViewUser(TorlafenCore.TorlafenUser aUser)
  {
    bInitialized = true;
    this.profileLastUpdate = DateTime.MinValue;
    if (aUser.ChangePassword)
      return;

    // The anonymous login detail is created before the license check and updated after it, so the
    // record exists even when the license is declined.
    TorlafenReference aLogDetail = this.ms.UserManager.CreateAnonymousLoginDetail(aUser);

    var licenseManager = TorlafenRunTimeEnv.LicenseManager;
    if (licenseManager != null)
      licenseManager.LoginUser(this.ms, aUser);

    if (aUser.LicenseValidationState != null && aUser.LicenseValidationState.Result == TorlafenLicenseValidationState.Results.Declined)
      throw new TorlafenLicenseException(TorlafenError.LICENSE_DENIED);

    this.ms.UserManager.UpdateAnonymousLogicDetail(aLogDetail, aUser);

    this.ms.FlushAllTempInstances();

    this.ms.SetUserDefaultCulture();

    if (this.ms.Alias.TrackUserLogin)
      this.ms.WriteUserLoginTracking(aUser);
  }
  
  public void ChangeUserMandate(int aNewMandate)
  {
    if (this.ms.User.CurrentMandate == aNewMandate)
      return;

    // Mandate 0 from the menu means "All Mandates" and is stored as -1. That is the value
    // GetCurrentMandateName and the menu check for.
    if( aNewMandate == 0)
      this.ms.User.CurrentMandate = -1;
    else
      this.ms.User.CurrentMandate = aNewMandate;

    // Rights are refreshed before the profile is rebuilt, so the start page and menus follow the
    // new mandate's rights.
    this.ms.RightsManager.Refresh();
    this.CreateFromProfile(this.ms.User.CurrentProfile.Name, true);
  }
  
  public TorlafenCore.TorlafenDataSet GetProfilesForRequest()
  {
    if (this.ms.User.Reference.IsEmpty)
      return null;

    try
    {
      // The profile list is cached for profileUpdateTime seconds (600, so ten minutes). Setting
      // profileLastUpdate to DateTime.MinValue forces a reload on the next call.
      if (this.profileLastUpdate != DateTime.MinValue)
      {
        TimeSpan aAux = DateTime.Now - this.profileLastUpdate;

        if (aAux.TotalSeconds < this.profileUpdateTime)
          return this.dsProfiles;
      }
      // The timestamp is set before the queries run. If they throw, the error is only logged, and
      // the cache returns whatever was loaded until the timeout ends.
      this.dsProfiles = null;
      this.profileLastUpdate = DateTime.Now;


      TorlafenCore.TorlafenSql asql = new TorlafenCore.TorlafenSql("TORLAFEN_USERPROFILE", "NAME,SELFADMIN,WORKFLOW");
      asql.Where = "(AND ACTIVE = 1 (OR SELFADMIN = 1 WORKFLOW IS NOT NULL))";
      this.dsProfiles = this.ms.GetDataSet(asql);

      asql = new TorlafenCore.TorlafenSql("TORLAFEN_USERPROFILE", "");
      asql.Join = "INNERJOIN PROFILE_REQUEST ON PROFILE_REQUEST.PROFILE = TORLAFEN_USERPROFILE.REFSTR\r\nINNERJOIN Workflow ON Workflow.Artifact = PROFILE_REQUEST.REFSTR";
      asql.Where = "(AND PROFILE_REQUEST.USER = '" + this.ms.User.Reference + "' Workflow.State NOT LIKE 'Finished')";
      TorlafenCore.TorlafenDataSet dsOwnWF = this.ms.GetDataSet(asql);
    
      // The loop runs backwards so that RemoveAt does not shift rows that are still to be checked.
      // It removes profiles the user already has and profiles with a request whose workflow has
      // not finished.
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
  
  public TorlafenButton CreateNavigationToolBar()
  {
    TorlafenButton mainButton = new TorlafenButton();
    // The Home menu is left out for express views. Its submenu appears only when more than one
    // kind of start page exists (splash screen, start dashboard, guide page or guide view).
    mainButton.RescanAfterExecution = false;

    TorlafenButton aChildBtn;
    TorlafenButton aBtn=null;

    if (externalBookmark == null)
    {
      TorlafenButton btn = mainButton.CreateChildButton();
      btn.RescanAfterExecution = false;
      btn.Id = "1_0";
      btn.Name = "Home";
      btn.Hint = Tr.Translate("Start Page");
      btn.Picture = this.ModelSource.GuiScheme.AppHeaderBtnImgHome;
      btn.Enabled = true;

      int iStartPageType = 0;
      
      if(SplashScreen.IsShown(this.ModelSource))
        iStartPageType++;

      if (this.HasStartDashboard())
        iStartPageType++;

      if (this.StartGuidePage != null )
      {
        if(this.StartGuidePage is TorlafenCore.GPStartView || !this.StartGuidePage.Empty)
          iStartPageType++;
      }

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
          if (this.StartGuidePage is TorlafenCore.GPStartView || !this.StartGuidePage.Empty)
          {
            aBtn = btn.CreateChildButton();
            aBtn.Id = btn.Id + "_2";
            if (this.StartGuidePage is TorlafenCore.GPStartView)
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

    // Assistance requests need the option enabled, a current view and a named non-expert user. The
    // button is enabled only for views with a real base object.
    if (TorlafenCore.SolutionOptionsManager.GetOptions(ms.Context).EnableRequestSuperUserAssistance && this.CurrentView != null && ms.User.Name != "")
    {
      PresentationObjectArray aPObjects = new PresentationObjectArray();
      this.CurrentView.GetChildObjects(aPObjects);
      TorlafenView aView = null;
      for (int i = aPObjects.Count - 1; i >= 0; i--)
      {
        if (aPObjects[i] is TorlafenView && ((TorlafenView)aPObjects[i]).ViewType != TorlafenViewType.SplashScreen)
        {
          aView = (TorlafenView)aPObjects[i];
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
        if (ms.User.Type != UserType.Expert)
        {
          if (aView.ViewType == TorlafenViewType.Report || aView.ViewType == TorlafenViewType.Graphic || aView.ViewType == TorlafenViewType.Object)
          {
            if (aView.ViewDef.OwnerTag is TorlafenReport)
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

  private void CreateUserMenu(QuanoLix.TorlafenButton aParentBtn, string anId)
  {
    if (this.IsObjectView)
      return;

    if (this.ms.User == null)
      return;

    bool isExpandInPassiveMode = false;
    if (this.appClientType == AppClientType.Expand && this.ms.ExpandManager != null)
      isExpandInPassiveMode = this.ms.ExpandManager.Changed;

    QuanoLix.TorlafenButton aChildBtn = aParentBtn.CreateChildButton();
    // For Background in Expand
    aChildBtn.RescanAfterExecution = this.appClientType == AppClientType.Expand;
    aChildBtn.Name = "User";
    aChildBtn.Id = anId + "1";

    string sUserCaption = this.ms.GuiScheme.UserMenuCaptionFromClassSetting ? this.ms.GetRefImage(this.ms.User.Reference).Image : this.ms.User.Name;

    aChildBtn.Caption = sUserCaption;
    aChildBtn.Picture = this.ModelSource.GuiScheme.AppHeaderBtnImgUser;
    if (this.webAppMode == TorlafenWebAppMode.Expand || this.ms.ExpandManager != null)
      aChildBtn.Hint = (ms.GuiScheme.MainToolbarReducedHeight ? GetMainToolbarInfo(ms) + " / " : "") + this.ms.GetRefImage(this.ms.User.Reference).Image + " / " + this.ms.GuiScheme.Name;
    

    TorlafenButton aChildBtn2 = null;
    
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
      
      if (mmCultures.Count > 1)
      {
        TorlafenButton aLangBtnFather = aChildBtn.CreateChildButton();
        aLangBtnFather.RescanAfterExecution = false;
        aLangBtnFather.Name = "Language";
        aLangBtnFather.Id = anId + "1_9";
        var  aMmc = mmCultures.Find(this.ms.MMCulture);
        if (aMmc == null)
          aMmc = new TorlafenMMCulture(this.ms.MMCulture);
        aLangBtnFather.Caption = Tr.Translate("Language");
        aLangBtnFather.Enabled = !isExpandInPassiveMode;

        for (int i = 0; i < mmCultures.Count; i++)
        {
          aChildBtn2 = aLangBtnFather.CreateChildButton();
          aChildBtn2.RescanAfterExecution = false;

          aMmc = mmCultures[i];
          string aNativeName = aMmc.NativeName;
          // The first letter of the native name is made upper case. An empty NativeName would
          // throw here.
          aNativeName = aNativeName.Substring(0, 1).ToUpper() + aNativeName.Substring(1);
          aChildBtn2.Id = aLangBtnFather.Id + "_" + i.ToString();
          aChildBtn2.Name = "SelectLanguage_" + aMmc.BaseCulture.ToString(CultureInfo.InvariantCulture);
          aChildBtn2.Caption = aNativeName;
          aChildBtn2.Selected = aMmc.BaseCulture == this.ms.MMCulture;
          aChildBtn2.Enabled = !isExpandInPassiveMode;
        }
      }      
    }        

    if (this.appClientType == AppClientType.Standard && ms.User.ExecutableProfiles.Count >= 1 &&
        ms.Solution.PlatformConfiguration.ShowProfileMenu)
    {
      TorlafenButton aPrbtn = aChildBtn.CreateChildButton();
      aPrbtn.RescanAfterExecution = false;
      aPrbtn.Name = "Profiles";
      aPrbtn.Id = anId + "1_2";
      aPrbtn.Caption = Tr.Translate("Change User Profile");
      
      // Profiles show only when they fit the device: Browser or App, or All for both. Other device
      // types show no profiles.
      for (int i = 0; i < ms.User.ExecutableProfiles.Count; i++)
      {
        var userProfile = this.ms.User.ExecutableProfiles[i];
        bool bShow = false; 
        switch (DeviceClient)
        {
          case DeviceClientType.Browser:
            bShow = userProfile.ApplicableType == TorlafenUserProfile.ApplicableTypes.All || userProfile.ApplicableType == TorlafenUserProfile.ApplicableTypes.Browser;
            break;
          case DeviceClientType.App:
            bShow = userProfile.ApplicableType == TorlafenUserProfile.ApplicableTypes.All || userProfile.ApplicableType == TorlafenUserProfile.ApplicableTypes.App;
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
        int imandates = this.ms.User.Mandates.Count;

        // A mandate master gets an extra "All Mandates" entry, so that entry counts toward the
        // menu limit of more than one.
        if (this.ms.User.MandateMaster)
          imandates++;

        if (imandates > 1 && this.ms.RightsManager.ManagerDef.MandateMode)
        {
          TorlafenButton aMandateBtnFather = aChildBtn.CreateChildButton();
          aMandateBtnFather.RescanAfterExecution = false;
          aMandateBtnFather.Name = "ChangeMandate";
          aMandateBtnFather.Id = anId + "1_4";
          aMandateBtnFather.Caption = Tr.Translate("Change User Mandate");
         TorlafenCore.TorlafenMandateArray mandates = this.ms.MandateManager.GetUserMandates(this.ms.User);
          
          // With no mandates, the method returns from here. The later entries and the guided
          // navigation and Teams buttons are then not added.
          if (mandates.Count == 0)
            return;
          
          if (this.ms.User.MandateMaster)
          {
            aChildBtn2 = aMandateBtnFather.CreateChildButton();
            aChildBtn2.RescanAfterExecution = false;
            // The double underscore gives id 0, which ChangeUserMandate turns into -1 for all
            // mandates.
            aChildBtn2.Name = "ChangeMandate__0";
            aChildBtn2.Id = anId + "1_4_0";
            aChildBtn2.Caption = Tr.Translate("All Mandates");
            if (this.ms.User.CurrentMandate == -1)
              aChildBtn2.Selected = true;
          }
          for (int j = 0; j < mandates.Count; j++)
          {
            TorlafenCore.TorlafenMandate aMandate = mandates[j];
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
        aChildBtn2.Caption = Tr.Translate(TorlafenUIControlTexts.MyContentItems.GetDescription());
      }
      if (ms.Solution.PlatformConfiguration.ShowPersonalInfoMenu && ms.User != null && ms.User.Type != UserType.Expert)
      {
        aChildBtn2 = aChildBtn.CreateChildButton();
        aChildBtn2.RescanAfterExecution = false;
        aChildBtn2.Name = "UserPersonalInfo";
        aChildBtn2.Id = anId + "1_6";
        aChildBtn2.Caption = Tr.Translate("Personal Info...");
        aChildBtn2.Enabled = !isExpandInPassiveMode;
      }
    }
    
    if (appClientType == AppClientType.Standard)
    {
      // Errors while building the profile request list are logged only, so the rest of the user
      // menu still appears.
      try
      {
        if (this.ms.Solution.PlatformConfiguration.ShowProfileSelfAdminMenu)
        {
          TorlafenCore.TorlafenDataSet ds = this.GetProfilesForRequest();
          if (!TorlafenCore.TorlafenDataSet.IsNullOrEmpty(ds))
          {
            aChildBtn2 = aChildBtn.CreateChildButton();
            aChildBtn2.RescanAfterExecution = false;
            aChildBtn2.Name = "ProfileRequests";
            aChildBtn2.Id = anId + "1_8";
            aChildBtn2.Caption = Tr.Translate("Assign User Profile");
            for (int i = 0; i < ds.Count; i++)
            {
              TorlafenButton aProfileBtn = aChildBtn2.CreateChildButton();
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

    this.CreateRecordNavButton(aChildBtn2, aChildBtn, anId);

    this.CreateTeamsAuthorizationButton(aChildBtn, anId);
  }

  private void CreateTeamsAuthorizationButton(QuanoLix.TorlafenButton aUserBtn, string anId)
  {
      try
      {
          if (appClientType != AppClientType.Standard)
              return;

          if (this.ms.User != null && !string.IsNullOrEmpty(this.ms.User.teamsInfo.TeamsUserId))
          {
              if (this.ms.User.Type == UserType.Person || ms.User.Type == UserType.SuperUser)
              {
                  var WebServer = ModelSource.GetWebServer();
                  if (!string.IsNullOrEmpty(WebServer))
                  {
                      // A web server address made only of slashes becomes empty after trimming,
                      // and the Teams button is not shown.
                      WebServer = WebServer.TrimEnd("/");
                      if (string.IsNullOrEmpty(WebServer))
                          return;
                  }
                  
                  TorlafenCore.TorlafenMSTeamsSharedConfiguration dbConfigs = TorlafenCore.TorlafenMSTeamsConfigurationManager.GetMSTeamsConfig(this.ms);
                  if (dbConfigs.TeamsEnabled)
                  {                      
                      QuanoLix.TorlafenButton aChildBtn2 = aUserBtn.CreateChildButton();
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

  public static string GetMainToolbarInfo(TorlafenModelSource ms)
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

  public static string GetCurrentMandateName(TorlafenModelSource ms)
  {
    string aMandateName = "";
    // Values of 1 and above are real mandate ids. -1 means all mandates, and only for a mandate
    // master. Any other value gives an empty name.
    if (ms.User.CurrentMandate >= 1)
    {
      TorlafenCore.TorlafenMandate mandate = ms.MandateManager.GetMandateByID(ms.User.CurrentMandate);
      if (mandate != null)
        aMandateName += mandate.Name;
    }
    else if (ms.User.CurrentMandate == -1 && ms.User.MandateMaster)
    {
      aMandateName += Tr.Translate("All Mandates");
    }
    return aMandateName;
  }

  public static string AddDbInfoToPageTitle(TorlafenModelSource? ms, string? aTitle)
  {
    // The database info is added to the page title only in ARIA mode.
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

  private void CreateRecordNavButton(TorlafenButton aBtn, TorlafenButton aUserBtn, string anId)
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

  public TorlafenButton CreateAddToBookmarkButton()
  {
      return new TorlafenButton()
      {
          ApplyTo = "System",
          IsStandard = true,
          DisableInShowMode = false,
          Operation = ButtonOperation.AppLinkCreate,
          Name = "addBookmark",
          Caption = Tr.Translate("Add to Favorites"),
          Hint = "",
          Type = TorlafenButtonType.Button,
          Picture = "FavoritesTeal"
      };
  }

  public void CreateBookMarkMenu(TorlafenButton aParentBtn, string anId)
  {
    // General favorites    
    TorlafenButton aSubBtn = aParentBtn.CreateChildButton();
    aSubBtn.RescanAfterExecution = true;
    aSubBtn.Name = "Bookmarks";
    aSubBtn.Id = "_bmk_top";
    aSubBtn.Caption = Tr.Translate("Bookmark");
    aSubBtn.Picture = this.ModelSource.GuiScheme.AppHeaderBtnImgBookmark;

    if (this.ModelSource.GuiScheme.ShowBmkTreeInMenu)
    {
      this.CreateBookmarksTree(aSubBtn);
    }

    TorlafenButton aCurrentViewBtn = aSubBtn.CreateChildButton();

    aCurrentViewBtn.RescanAfterExecution = false;
    aCurrentViewBtn.Name = "ShowCurrentViewBookmarks";
    aCurrentViewBtn.Id = anId + "0";
    aCurrentViewBtn.Caption = Tr.Translate("Bookmarks for Current View");
    aCurrentViewBtn.Picture = this.ModelSource.GuiScheme.AppHeaderBtnImgBookmarkCurrentView;
    aCurrentViewBtn.Enabled = false;

    TorlafenButton aChildBtn = aSubBtn.CreateChildButton();
    aChildBtn.RescanAfterExecution = false;
    aChildBtn.Name = "ShowBookmarkView";
    aChildBtn.Id = anId + "1";
    aChildBtn.Caption = Tr.Translate("Show Bookmarks Desktop");
    aChildBtn.Picture = this.ModelSource.GuiScheme.AppHeaderMnuImgShowBookmark;

    // The last view in the child list that is not a splash screen decides whether bookmarks and
    // express views can be created.
    if (this.CurrentView != null && ms.User.Name != "")
    {
      PresentationObjectArray aPObjects = new PresentationObjectArray();
      this.CurrentView.GetChildObjects(aPObjects);
      TorlafenView aView = null;
      for (int i = aPObjects.Count - 1; i >= 0; i--)
      {
        if (aPObjects[i] is TorlafenView && ((TorlafenView)aPObjects[i]).ViewType != TorlafenViewType.SplashScreen)
        {
          aView = (TorlafenView)aPObjects[i];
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

        if (aView.ViewType == TorlafenViewType.Object || aView.ViewType == TorlafenViewType.Graphic || aView.ViewType == TorlafenViewType.Report || aView.ViewType == TorlafenViewType.DataWorkbench)
        {
          // An explorer that forbids bookmarks disables creation for every view inside it,
          // whatever the inner view allows.
          if (this.CurrentView.ViewType == TorlafenViewType.Explorer && !this.CurrentView.ViewDef.CanCreateBookmark)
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
              bool createAdmBtn = true;
              if (this.ms.User.CurrentProfile != null && this.ms.User.CurrentProfile.IsAdmin)
                  createAdmBtn = TorlafenCore.SolutionOptionsManager.GetOptions(ModelSource.Context).EnableExpressViewForAdminProfiles;

              if (createAdmBtn)
              {
                  aChildBtn = aSubBtn.CreateChildButton();
                  aChildBtn.Name = "MailExpressView";
                  aChildBtn.Id = anId + "3";
                  aChildBtn.Caption = Tr.Translate("Mail Express View...");
                  aChildBtn.Picture = this.ModelSource.GuiScheme.AppHeaderMnuImgSendExprView;
                  aChildBtn.Enabled = false;

                  if (ms.User.Type != UserType.Expert)
                  {
                      if (aView.ViewType == TorlafenViewType.Report || aView.ViewType == TorlafenViewType.Graphic || aView.ViewType == TorlafenViewType.Object)
                      {
                          TorlafenCore.TorlafenClass aClass = this.ModelSource.FindClassByName("CntxExplorerRoot");

                          if (this.CurrentView.ViewType == TorlafenViewType.Explorer && !this.CurrentView.ViewDef.CanCreateExpressView)
                          {
                              aChildBtn.Enabled = false;
                          }
                          else if (aView.ViewDef.OwnerTag is TorlafenReport)
                          {
                              aChildBtn.Enabled = ((TorlafenReport)aView.ViewDef.OwnerTag).CanCreateExpressView && aView.ViewDef.CanCreateExpressView &&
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
    // Splash screen editing is not offered in ARIA mode.
    if (!this.ModelSource.UseAria && TorlafenCore.SplashScreen.IsFunctionalityEnabled(this.ModelSource))
    {
      aChildBtn = aSubBtn.CreateChildButton();
      aChildBtn.Name = "SplashScreen";
      aChildBtn.Id = anId + "4";
      aChildBtn.Caption = Tr.Translate("Edit Splash-Screen...");
      aChildBtn.Picture = this.ModelSource.GuiScheme.AppHeaderMnuImgEditSplashScreen;
    }
  }

  private void CreateBookmarksTree(TorlafenButton aRootBtn)
  {
    TorlafenReference aCurUserRef = ModelSource.Context.GetCurrentUser().Reference;
    
    if (!aCurUserRef.IsEmpty)
    {
      var sql = new TorlafenSql(TorlafenCore.AppBookMark.BookmarkClass, "NAME", "NAME");
      sql.Where = "USER CONTAINS '" + aCurUserRef + "'";

      if (ModelSource.Context.GetDataSet(sql).Count > 0)
      {
        TorlafenButton btn = new TorlafenButton();
        if (CreateBmkSubtree(btn, TorlafenBookmarkDesktop.EmptyFolderRef))
        {
          btn.Name = "BmkTreeMenu";
          btn.Caption = Tr.Translate("Bookmarks");
          btn.Id = TorlafenBookmarkDesktop.EmptyFolderRef.ToString();
          btn.Picture = ModelSource.GuiScheme.AppHeaderMnuImgBmkTreeRoot;
          aRootBtn.MenuItems.Add(btn);
        }
      }
    }
  }

  private void CreateBookmarksCurrentViewTree(TorlafenButton aBtn, TorlafenView currentView)
  {
    TorlafenReference aCurUserRef = ModelSource.Context.GetCurrentUser().Reference;

    if (!aCurUserRef.IsEmpty)
    {
      TorlafenDataSet allBookmarksCV = TorlafenBookmarkDesktop.CurrentViewBookmarks(this.ModelSource, currentView);
      if (allBookmarksCV != null && allBookmarksCV.Count > 0)
      {
        aBtn.Enabled = true;
        if (currentView.Parent != null && currentView.Parent is TorlafenPresentationExplorer)
          aBtn.Caption = Tr.Translate("Bookmarks for Current Object");
        else if (currentView.ViewType == TorlafenViewType.Report)
          aBtn.Caption = Tr.Translate("Bookmarks for Current Report");
        else if (currentView.ViewType == TorlafenViewType.Object)
        {
          if (currentView.ObjectView != null)
          {
            TorlafenButton tabBtn = currentView.ObjectView.GetSelectedTabButton();
            if (tabBtn != null && tabBtn.Name == "Profile")
              aBtn.Caption = Tr.Translate("Bookmarks for Current Object Profile");
            else
              aBtn.Caption = Tr.Translate("Bookmarks for Current Object Cockpit");
          }
        }
        else if (currentView.ViewType == TorlafenViewType.Graphic)
          aBtn.Caption = Tr.Translate("Bookmarks for Current Page View");
        TorlafenDataSet allBookmarksCVFolders = TorlafenBookmarkDesktop.GetDataSetUserFoldersCurrentViewTree(this.ms, allBookmarksCV);
        TorlafenDataSet aBmkCVDataset = TorlafenBookmarkDesktop.CreateBookmarkDataSetCurrentView(this.ms, allBookmarksCVFolders);
        CreateBmkSubtreeCurrentView(aBtn, TorlafenBookmarkDesktop.EmptyFolderRef, aBmkCVDataset);
      }
    }
  }

  private bool CreateBmkSubtreeCurrentView(TorlafenButton aParentBtn, TorlafenReference parentFolderRef, TorlafenDataSet allBookmarks)
  {
    TorlafenDataSet aBmkDataset = TorlafenBookmarkDesktop.FilterBookmarkDataSetCurrentView(this.ms, parentFolderRef, BookmarkDesktopTab.FolderBookmarks, allBookmarks);
    bool bHasChild = false;

    for (int i = 0; i < aBmkDataset.Count; i++)
    {
      TorlafenDataSetRow aRow = aBmkDataset[i];
      TorlafenButton aChildBtn = new TorlafenButton();
      
      if (TorlafenBookmarkDesktop.IsFolder(this.ms, aRow.Reference))
      {
        // A folder with no visible children is left out, so empty folders never appear in the
        // menu.
        if (!CreateBmkSubtreeCurrentView(aChildBtn, aRow.Reference, allBookmarks))
          aChildBtn = null;
      }
      
      if (aChildBtn != null)
      {
        bHasChild = true;
        // The suffix keeps ids in the current-view tree separate from the same bookmarks in the
        // main tree.
        aChildBtn.Id = aRow.Reference.ToString() + "_cv";
        this.SetBmkButtonFromDsrow(aChildBtn, aBmkDataset, i);
        aParentBtn.MenuItems.Add(aChildBtn);
      }
    }
    return bHasChild;
  }

  private bool CreateBmkSubtree(TorlafenButton aParentBtn, TorlafenReference parentFolderRef)
  {
    TorlafenReference aCurUserRef = ModelSource.Context.GetCurrentUser().Reference;
    TorlafenDataSet aBmkDataset = TorlafenBookmarkDesktop.CreateBookmarkDataSet(this.ms, aCurUserRef, parentFolderRef, BookmarkDesktopTab.FolderBookmarks);
    bool bHasChild = false;

    for (int i = 0; i < aBmkDataset.Count; i++)
    {
      TorlafenDataSetRow aRow = aBmkDataset[i];
      TorlafenButton aChildBtn = new TorlafenButton();

      if (TorlafenBookmarkDesktop.IsFolder(this.ms, aRow.Reference))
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

  private void SetBmkButtonFromDsrow(TorlafenButton aBtn, TorlafenDataSet ds, int iRow)
  {
    aBtn.Name = "BmkTreeMenu";
    string caption = ds.GetString(iRow, "NAME");

    // Captions longer than 73 characters are cut to 70 plus "...". For example, 80 characters
    // become 73.
    if (caption.Length > 73)
    {
      caption = caption.Substring(0, 70) + "...";
    }

    aBtn.Caption = caption;
  }

  private void SetBmkButtonFromDsrowCurrentView(TorlafenButton aBtn, TorlafenDataSet ds, int iRow)
  {
    aBtn.Name = "ShowCurrentViewBookmarks";
    string caption = ds.GetString(iRow, "NAME");

    if (caption.Length > 73)
    {
      caption = caption.Substring(0, 70) + "...";
    }

    aBtn.Caption = caption;
  }

  private void CreateCollaborationMenu(TorlafenButton aParentBtn, string anId)
  {
    if (!this.ms.Alias.Collaboration)
      return;

    TorlafenButton aSubBtn = aParentBtn.CreateChildButton();
    aSubBtn.RescanAfterExecution = false;
    aSubBtn.Name = "Collaboration";
    aSubBtn.Id = anId + "1";
    aSubBtn.Caption = Tr.Translate("Collaboration");

    TorlafenButton aChildBtn = aSubBtn.CreateChildButton();

    aChildBtn.Name = "CollaborationExplorer";
    aChildBtn.Caption = Tr.Translate("Collaborations Desktop");
    aChildBtn.Id = aSubBtn.Id + "_1";
  }
  
  public TorlafenNavigationStepArray GetNavigationSteps()
  {
    TorlafenNavigationStepArray aSteps = new TorlafenNavigationStepArray();

    PresentationObjectArray aChildren = new PresentationObjectArray();
    this.GetChildObjects(aChildren);

    for (int i = 0; i < aChildren.Count; i++)
    {
      IPresentationObject aObjAux = aChildren[i];

      if (aObjAux is TorlafenView)
      {
        TorlafenView aAux = (TorlafenView)aObjAux;

        if (aAux.ViewType != TorlafenCore.TorlafenViewType.SplashScreen)
        {
          TorlafenNavigationStepArray aStepRes = aAux.GetNavigationSteps();

          for (int j = 0; j < aStepRes.Count; j++)
          {
            aSteps.Add(aStepRes[j]);
          }
        }
      }
    }

    // Indexes are given after all steps are collected, so they run from 0 across every view.
    for (int i = 0; i < aSteps.Count; i++)
    {
      aSteps[i].Index = i;
    }

    return aSteps;
  }

  public virtual void CreateHelpEntries()
  {
    this.helpEntries.Clear();
    string anEntry = Tr.Translate("Solution Help") + "|" +
      TorlafenHelpManager.GetHelpFile(this.ms,"SolutionHelp", "");
    this.helpEntries.Add(anEntry);

    anEntry = Tr.Translate("Solution Help Search") + "|" + "SearchOnHelp";
    this.helpEntries.Add(anEntry);

      // GuidePage automated help:
      if (this.startGuidePage != null)
      {
        TorlafenCore.GPStartPageBase gp = this.startGuidePage;
        //Automated Help for Guided View/Page will be called using this key
        string automatedHelpFile = gp.AutomatedHelpIndex;
        if (!string.IsNullOrEmpty(automatedHelpFile))
        {
          string name = gp.Name;
          string key = "";
          if (gp is TorlafenCore.GPStartView)
          {
            key = "GuideView:" + gp.Name;
            anEntry = Tr.Translate("Automated Assistant on ") + name + "|" 
              + TorlafenCore.AutomatedHelp.AUTOMATED_HELP_PREFIX + automatedHelpFile +"|" + key;
          }
          else
          {
            key = "GuidePage:" + gp.Name;
            anEntry = Tr.Translate("Automated Assistant on ") + name + "|"
              + TorlafenCore.AutomatedHelp.AUTOMATED_HELP_PREFIX + automatedHelpFile + "|" + key;
          }
          helpEntries.Adjoin(anEntry);
        }
      }


      TorlafenCore.TorlafenUserProfile aPr = this.ms.User.CurrentProfile;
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
           + TorlafenCore.AutomatedHelp.AUTOMATED_HELP_PREFIX + helpFile + "|"
           + helpKey;
        helpEntries.Adjoin(anEntry);
      }

      if (ms.Solution.CurrentFunction != null)
    {
      TorlafenBFunction aFun = ms.Solution.CurrentFunction;

      string sHelpFile = aFun.HelpFile;
      string sHelpIndex = aFun.HelpIndex;

      if (aFun.StandardHelpVisible)
      {
        if (sHelpFile.Trim() != "" || sHelpIndex.Trim() != "")
        {
          sHelpFile = TorlafenHelpManager.GetHelpFile(ms, sHelpFile.Trim(), sHelpIndex.Trim());
          anEntry = Tr.Translate("Help on ") + Tr.TranslateMM(aFun.Caption) + "|" + sHelpFile;
          this.helpEntries.Add(anEntry);
        }
      }

      sHelpFile = "";
      
      string customHelpFile = aFun.CustomHelpIndex.Trim();
      customHelpFile = TorlafenHelpManager.CreateUrlFromUserCustomHelpLink(ms, customHelpFile);
      if (!string.IsNullOrEmpty(customHelpFile) && Uri.IsWellFormedUriString(customHelpFile, UriKind.Absolute))
      {
        sHelpFile = customHelpFile;
        anEntry = Tr.Translate("Custom Help on ") + Tr.TranslateMM(aFun.Caption) + "|" + sHelpFile;
        this.helpEntries.Add(anEntry);
      }

      string automatedHelpFile = aFun.AutomatedHelpIndex.Trim();
      automatedHelpFile = TorlafenHelpManager.CreateUrlFromUserCustomHelpLink(ms, automatedHelpFile);
      automatedHelpFile = TorlafenCore.AutomatedHelp.GetAutomatedHelpFile(ms, automatedHelpFile);
      if (!string.IsNullOrEmpty(automatedHelpFile))
      {
        sHelpFile = automatedHelpFile;
        string key = "BusinessFunction:" + aFun.Name;

        anEntry = Tr.Translate("Automated Help on ") + Tr.TranslateMM(aFun.Caption) + "|" 
          + TorlafenCore.AutomatedHelp.AUTOMATED_HELP_PREFIX + sHelpFile +"|" + key;
        this.helpEntries.Add(anEntry);
      }
    } // CurrentFunction != null

    PresentationObjectArray aChildObjs = new PresentationObjectArray();
    this.GetChildObjects(aChildObjs);

    for (int i = 0; i < aChildObjs.Count; i++)
    {
      if (aChildObjs[i] is TorlafenPresentationApplication)
      {
        TorlafenPresentationApplication aApp = (TorlafenPresentationApplication)aChildObjs[i];

          string sHelpFile = aApp.AppDef.HelpFile;
          string sHelpIndex = aApp.AppDef.HelpIndex;

          if (sHelpFile.Trim() != "" || sHelpIndex.Trim() != "")
          {
          sHelpFile = TorlafenHelpManager.GetHelpFile(ms, sHelpFile, sHelpIndex);
        }

          if (sHelpFile == "")
            continue;

        anEntry = Tr.Translate("Help on ") + Tr.TranslateMM(aApp.AppDef.Caption) + "|" +sHelpFile;
        this.helpEntries.Adjoin(anEntry);
      }

      if (aChildObjs[i] is TorlafenPresentationExplorer)
      {
        TorlafenPresentationExplorer aExpl = (TorlafenPresentationExplorer)aChildObjs[i];

          string sHelpFile = aExpl.ExplorerDef.HelpFile;
          string sHelpIndex = aExpl.ExplorerDef.HelpIndex;

          if (sHelpFile.Trim() != "" || sHelpIndex.Trim() != "")
          {
          sHelpFile = TorlafenHelpManager.GetHelpFile(ms, sHelpFile, sHelpIndex);
        }

          if (sHelpFile == "")
            continue;

        anEntry = Tr.Translate("Help on ") + Tr.TranslateMM(aExpl.ExplorerDef.Caption) +" "+Tr.Translate("Explorer")+"|" + sHelpFile;
        this.helpEntries.Adjoin(anEntry);
      }

      if (aChildObjs[i] is TorlafenView)
      {
        TorlafenView aView = (TorlafenView)aChildObjs[i];
              
        if (aView.ViewType != TorlafenViewType.SplashScreen)
        {          
          //Automated assistant help for Composite View
          if (TorlafenView.IsGuidePageViewDef(aView.ViewDef) && aView.HasTabs)
          {
            // For a composite guide page, only the first help entry of a page control on the
            // selected tab is added.
            string currentPageId = aView.Controls[0].CurrentPageId;
            TorlafenControlArray aChildren = new TorlafenControlArray();
            aView.Controls[0].GetAllChildControls(aChildren);
            for (int j = 0; j < aChildren.Count; j++)
            {
              if (aChildren[j].Id == currentPageId)
              {
                TorlafenControl childControl = aChildren[j];
                TorlafenControlArray child = new TorlafenControlArray();
                childControl.GetAllChildControls(child);
                for (int k = 0; k < child.Count; k++)
                {
                  QuanoLix.TorlafenControlDef defControl = aView.ViewDef.FindParentControl(child[k].ControlDef);
                  if (defControl != null && defControl.Type == ControlType.Page.ToString())
                  {
                    string automatedHelpFile = child[k].ControlDef.AutomatedHelpIndex;
                    if (!string.IsNullOrEmpty(automatedHelpFile))
                    {
                      automatedHelpFile = TorlafenCore.AutomatedHelp.GetAutomatedHelpFile(ms, automatedHelpFile);
                      string key = AutomatedHelpOwner.IncludedComposite.ToString() + ":" + aView.Name + "__" + child[k].Id;
                      string helpCaption = "";

                      if (!string.IsNullOrEmpty(defControl.Caption))
                        helpCaption += TorlafenCore.Tr.TranslateMM(defControl.Caption);
                      else
                        helpCaption += defControl.Name;

                      anEntry = Tr.Translate("Automated Help on ")
                        +helpCaption+ "|"                        
                        + TorlafenCore.AutomatedHelp.AUTOMATED_HELP_PREFIX + automatedHelpFile + "|" + key;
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
          if (aView.ViewType == TorlafenViewType.Object)
          { 
            if (aView.HelpFile != "" || !string.IsNullOrEmpty(aView.CustomHelpFile) || !string.IsNullOrEmpty(aView.AutomatedHelpFile))
            { 
              TorlafenCore.TorlafenClass aClass = this.ms.FindClassById(aView.BaseReference.ClassId);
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
                    + TorlafenCore.AutomatedHelp.AUTOMATED_HELP_PREFIX + aView.AutomatedHelpFile + "|" + key;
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
                    + TorlafenCore.AutomatedHelp.AUTOMATED_HELP_PREFIX + aView.AutomatedHelpFile + "|" + key;
                  this.helpEntries.Adjoin(anEntry);
                }
              }              
            }
            else if (aView.ObjectView != null)
            {
              if (aView.ObjectView.HelpFile != "")
              {
                TorlafenCore.TorlafenClass aClass = this.ms.FindClassById(aView.ObjectView.BaseReference.ClassId);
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
                TorlafenCore.TorlafenClass aClass = this.ms.FindClassById(aView.ObjectView.BaseReference.ClassId);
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
                TorlafenCore.TorlafenClass aClass = this.ms.FindClassById(aView.ObjectView.BaseReference.ClassId);
                if (aClass != null && aClass.HasTable)
                {
                  string key = "ObjectViewClass:" + aView.ObjectView.Name;

                  anEntry = Tr.Translate("Automated Help on ") + aClass.Caption + "|" 
                    + TorlafenCore.AutomatedHelp.AUTOMATED_HELP_PREFIX + aView.ObjectView.AutomatedHelpFile + "|" + key;
                  this.helpEntries.Adjoin(anEntry);
                }
                else if (!string.IsNullOrEmpty(aView.AutomatedHelpFile))
                {
                  string key = "ObjectView:" + aView.Name;

                  anEntry = Tr.Translate("Automated Help on ") + aView.ObjectView.Caption + "|" 
                    + TorlafenCore.AutomatedHelp.AUTOMATED_HELP_PREFIX + aView.AutomatedHelpFile + "|" + key;
                  this.helpEntries.Adjoin(anEntry);
                }
              }
              //Cockpit help: Legacy and Automated
              //Currently only one cockpit helpFile can be used for each cockpit, the one that corresponds with the selected item's Name (legacy and automated)
              if (aView.ObjectView.ObjectViewDef != null && aView.ObjectView.ObjectViewDef.Cockpits.Count > 0)
              {
                TorlafenButton btn = aView.ObjectView.GetSelectedTabButton();
                string name = "";
                if(btn != null)
                  name = btn.Name;
                // Only the cockpit matching the selected tab adds help. Its first automated help
                // ends the loop.
                for (int i1 = 0; i1 < aView.ObjectView.ObjectViewDef.Cockpits.Count; i1++)
                {
                  if (name == aView.ObjectView.ObjectViewDef.Cockpits[i1].Name)
                  {
                    string cockpitHelpFile = "";
                    string standardHelpIndex = aView.ObjectView.ObjectViewDef.Cockpits[i1].HelpIndex;
                    string customHelpIndex = aView.ObjectView.ObjectViewDef.Cockpits[i1].CustomHelpIndex;

                    if (aView.ObjectView.ObjectViewDef.Cockpits[i1].StandardHelpVisible && standardHelpIndex.Trim() != "")
                    {
                      cockpitHelpFile = TorlafenHelpManager.GetHelpFile(ms, cockpitHelpFile.Trim(), standardHelpIndex.Trim());
                      if (cockpitHelpFile != "")
                      {
                        string aCaption = Tr.TranslateMM(aView.ObjectView.ObjectViewDef.Cockpits[i1].Caption);
                        anEntry = Tr.Translate("Help on ") + aCaption + "|" + cockpitHelpFile;
                        this.helpEntries.Add(anEntry);
                      }
                    }
                    cockpitHelpFile = "";
                    customHelpIndex = TorlafenHelpManager.CreateUrlFromUserCustomHelpLink(ms, customHelpIndex);
                    if (!string.IsNullOrEmpty(customHelpIndex) && Uri.IsWellFormedUriString(customHelpIndex, UriKind.Absolute))
                    {
                      cockpitHelpFile = customHelpIndex;
                      string aCaption = Tr.TranslateMM(aView.ObjectView.ObjectViewDef.Cockpits[i1].Caption);
                      anEntry = Tr.Translate("Custom Help on ") + aCaption + "|" + cockpitHelpFile;
                      this.helpEntries.Add(anEntry);
                    }

                    string automatedHelpFile = aView.ObjectView.ObjectViewDef.Cockpits[i1].AutomatedHelpIndex;
                    automatedHelpFile = TorlafenHelpManager.CreateUrlFromUserCustomHelpLink(ms, automatedHelpFile);
                    automatedHelpFile = TorlafenCore.AutomatedHelp.GetAutomatedHelpFile(ms, automatedHelpFile);
                    if (string.IsNullOrEmpty(automatedHelpFile))
                      break;

                    cockpitHelpFile = automatedHelpFile;
                    string helpCaption = Tr.TranslateMM(aView.ObjectView.ObjectViewDef.Cockpits[i1].Caption);
                    string key = "Cockpit:" + aView.ObjectView.ObjectViewDef.Cockpits[i1].Name;

                    anEntry = Tr.Translate("Automated Help on ") + helpCaption + "|"
                      + TorlafenCore.AutomatedHelp.AUTOMATED_HELP_PREFIX + cockpitHelpFile + "|" + key;

                    this.helpEntries.Add(anEntry);
                    break;
                  }
                }

              }
            }
          }
          else
          {
            TorlafenViewState aViewState = aView.GetObjectViewFromStack();
            
            if (aViewState != null && aViewState.HelpFile != "")
            {
              TorlafenCore.TorlafenClass aClass = this.ms.FindClassById(aViewState.BaseReference.ClassId);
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
              string key = "ViewDef:" + ((TorlafenObjectDef)aView.ViewDef).Name;

              anEntry = Tr.Translate("Automated Help on ") + Tr.TranslateMM(aView.ViewDef.Caption) + "|" 
                + TorlafenCore.AutomatedHelp.AUTOMATED_HELP_PREFIX + aView.AutomatedHelpFile + "|" + key;
              this.helpEntries.Adjoin(anEntry);
            }
          }
        }
      }
    }
  }

  private TorlafenView FindViewByStepPos(int iPos, ref int aViewStackPos)
  {
    // aPos counts stack entries of each view, plus the view itself unless it is an explorer,
    // application or report. The first view whose count passes iPos is returned, and aViewStackPos
    // gives the position in its stack. For example, stacks of 2 and 1 with iPos 3 give the second
    // view.
    int aPos = 0;
    PresentationObjectArray aChildren = new PresentationObjectArray();
    this.GetChildObjects(aChildren);

    for (int i = 0; i < aChildren.Count; i++)
    {
      if (aChildren[i] is TorlafenView)
      {
        TorlafenView aAux = (TorlafenView)aChildren[i];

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

        if (aAux.ViewType != TorlafenViewType.Explorer && aAux.ViewType != TorlafenViewType.Application && aAux.ViewType != TorlafenViewType.Report)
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

  public void DeletePersistentBookMark(TorlafenReference aBookMarkRef)
  {
    this.ms.StartInMemoryTransaction(true);
    bool bRes = false;

    try
    {
      // Delete runs in an in-memory transaction that commits only if the cascade delete returned.
      // The view is rescanned afterwards so that deleted bookmarks disappear.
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

  public bool HasStartDashboard()
  {
    TorlafenReference aCurUserRef = this.ms.User.Reference;
    var sql = new TorlafenSql("BookmarkDiagram", "NAME", "NAME");
    sql.Where = "UseForStart Contains " + aCurUserRef.ToSqlString();
    return !TorlafenDataSet.IsNullOrEmpty(this.ms.GetDataSet(sql));
  }
  
  private void DeleteTmpFiles()
  {
    for (int i = 0; i < this.tmpFiles.Count; i++)
    {
      string aFileName = this.tmpFiles[i];
      
      try
      {
        // Files that cannot be deleted are logged and skipped. The list is cleared anyway.
        File.Delete(aFileName);
      }
      catch (Exception ex)
      {
        LogHelper.WriteDebug(LogSubjects.All, ex.Message, ex);
      }
      
    }
    
    this.tmpFiles.Clear();
  }
  
  public void CreateUserButtonPicture()
  {
    this.userButtonPicture = "";
    
    if (this.ms != null && this.ms.User != null)
    {
      TorlafenCore.TorlafenInstance aInst = this.ms.GetActualInstance(this.ms.User.Reference);

      if (aInst != null)
      {
        TorlafenCore.TorlafenValue aVal = this.ms.GetValue(aInst, "Picture");

        if (aVal != null)
        {
          if (aVal.Type == QuanoLix.TorlafenValueType.PictureDefinition)
          {
            // WriteTmpFile returns the relative path first and the file path second. The file path
            // is kept so Dispose can delete it.
            List<string> res = TorlafenCore.PictureFactory.WriteTmpFile((TorlafenCore.TorlafenPicValue)aVal);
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

  public void InitPersInfoTopic()
  {
    TorlafenCore.SolutionHandler aSolHandler = new TorlafenCore.SolutionHandler(this.ms);

    // The topic is created once. Later calls only load the personal info again for the current
    // user.
    if (this.persInfoTopic == null)
    {
      var aProj = new TorlafenCore.GPProject();
      aProj.SecMode = this.urlSecurityMode;
      this.persInfoTopic = aProj.PersonalInfoTopic;
    }

    aSolHandler.InitPersonalInfo(this.persInfoTopic, this.ms.User.Reference);
  }
  
  public void SetAncestorContext(TorlafenPresentationApp aDescendant, string aGlobalsId)
  {
    if (!string.IsNullOrEmpty(aGlobalsId))
    {
      TorlafenGlobalVars aSourceGlobals = this.globalsHash[aGlobalsId] as TorlafenGlobalVars;
      if (aSourceGlobals != null)
      {
        // The copy is a new TorlafenGlobalVars with the same name, so changes in the descendant do
        // not reach the ancestor's entry.
        TorlafenGlobalVars aNewGlobals = new TorlafenGlobalVars(aSourceGlobals.Name);
        aNewGlobals.Set(aSourceGlobals);
        aDescendant.globalsHash[aGlobalsId] = aNewGlobals;

        int aVal = 0;

        // The descendant's counter is set one past the copied key, so its next SaveGlobals does
        // not overwrite that entry. For example, key "12" sets globalsId to 13. A key that is not
        // a number copies the globals but leaves the counter unchanged.
        if (int.TryParse(aGlobalsId, out aVal))
        {
          aDescendant.globalsId = aVal + 1;
        }
      }
    }
  }

  public AutoSuggestList GetSuggestor(PresentationEvent ev)
  {
    return null;
  }

  public void InitFeedbackSameObjectBot()
  {
    // Not started in Expand clients.
    if (this.appClientType != AppClientType.Expand)
    {
      this.checkFeedbackObjectBot.Init();
      var b = this.checkFeedbackObjectBot.IsInitialized;
    }
  }

  private void CreateCurrentViewFromString(TorlafenHtmlOperation anOper, string anId, TorlafenReference aBaseRef = null, TorlafenViewTestMode aTestMode = TorlafenViewTestMode.None, TorlafenActionInfo actionInfo = null)
  {
    try
    {
      TorlafenView alView = new TorlafenView(this.ms, anId);
      alView.TestMode = aTestMode;
      alView.Parent = this;
      alView.Activator = this;
      // A null base reference becomes Empty.
      alView.SetBaseReference(aBaseRef ?? TorlafenReference.Empty);
      alView.ExternalValueHash = anOper.ExternalValueHash;

      if (anOper.ReadOnly)
      {
        alView.IsShowMode = true;
      }

      if (!string.IsNullOrEmpty(anOper.GlobalsKey))
      {
        QuanoLix.TorlafenGlobalVars aGlobals = this.GetGlobals(anOper.GlobalsKey);

        if (aGlobals != null)
        {
          alView.Globals.Set(aGlobals);
        }
      }

      alView.ContextArgs = anOper.ContextArgs;

      if (actionInfo != null && actionInfo.LocalVars != null)
      {
        foreach (var aKey in actionInfo.LocalVars.AllKeys)
        {
          var aValue = actionInfo.LocalVars[aKey];
          alView.LocalVars[aKey] = aValue;
        }
      }
      var before = DateTime.UtcNow;

      alView.CreateFromString(anOper.GetNameForObjectView());

      var before2 = DateTime.UtcNow.Subtract(before);
      LogHelper.WriteDebug(LogSubjects.MpxOutputResult, $"CreateCurrentViewFromString (1) {before2.TotalSeconds} seconds");
      
      this.SetCurrentView(alView);
    }
    finally
    {
      // CurrentBookMark is cleared after each view build, even on failure, so the bookmark context
      // applies to one view only.
      this.ms.Solution.CurrentBookMark = null;
    }
  }

  private void CreateContentAreaFromView(TorlafenView aView)
  {
    if (aView != null)
    {

      var factory = this._serviceProvider.GetRequiredService<ContentAreaFactory>();
      factory.CreateFromView(aView);
    }
  }

  public void RecreateBookmarkMenu(TorlafenCore.ProfileMenu aMenu)
  {
    ProfileMenuItem bookmarksMenu = aMenu.Items
      .Where(it => it.Type == ProfileMenuItem.Types.Bookmarks)
      .FirstOrDefault();

    if (bookmarksMenu != null)
    {
      ProfileMenuItem tempBookmarksMenu = new ProfileMenuItem();
      tempBookmarksMenu.Items.AddRange(bookmarksMenu.Items);
      this.ms.UserManager.CreateBookmarkSubMenu(aMenu, this.ms.User.Reference);
      (TorlafenReference newFavoriteBaseRef, TorlafenRefArray newItemsBaseRef) = tempBookmarksMenu.GetBookmarkReferences();
      TorlafenRefArray oldItemsBaseRef = bookmarksMenu.GetBookmarkReferences().Item2;

      if (oldItemsBaseRef.Count != newItemsBaseRef.Count)
      {
        // More old items than new ones means one was added. The tempBookmarksMenu copy is taken
        // before CreateBookmarkSubMenu rebuilds the menu, so the two "old" and "new" names refer
        // to those snapshots.
        if (oldItemsBaseRef.Count > newItemsBaseRef.Count) // on favorite added
        {
          TorlafenRefArray newDifferences = oldItemsBaseRef.Difference(newItemsBaseRef); 
          if (newDifferences.Count > 0) // there is an item added
          {
            newFavoriteBaseRef = newDifferences[0]; // the newly added favorite
          }
        }
        else // on favorite deleted
        {
          // When a bookmark is deleted because the BaseReference has been removed.
          // The (bm) will display the view menu without any entry selected.
          newFavoriteBaseRef = TorlafenReference.Empty;
          aMenu.UnselectAllItem();
          bookmarksMenu.Selected = true;
          if (bookmarksMenu.Items.Count > 0)
            aMenu.ExpandParents(bookmarksMenu.Items[0]);
          else
            aMenu.ExpandParents(bookmarksMenu);
        }
      }

      if (!TorlafenReference.IsNullOrEmpty(newFavoriteBaseRef))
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

  private void SetNavMenuSelection(TorlafenCore.ProfileMenu aMenu, TorlafenReference anBookmarkRef)
  {
    if (this.CurrentView != null)
    {
      TorlafenViewType aViewType = TorlafenViewType.Undefined;
      string aViewDefTargetName = string.Empty;
      string aConfigName = string.Empty;
      TorlafenReference aBaseReference = this.CurrentView.BaseReference;

      // An object view in the content area takes priority. Otherwise the view name tells apart
      // explorer, report, workbench and graphic view for the menu match.
      if (this.CurrentView.ObjectViewForContenArea != null)
      {
        if (this.CurrentView.ObjectViewForContenArea.ObjectViewDef != null)
        {
          aViewType = TorlafenViewType.Object;
          aViewDefTargetName = this.CurrentView.ObjectViewForContenArea.ObjectViewDef.Name;
        }
      }
      else
      {
        aConfigName = this.CurrentView.ConfigName;
        if (this.IsRuntimExplorerView(this.CurrentView.Name))
        {
          aViewType = TorlafenViewType.Explorer;
          aViewDefTargetName = this.GetExplorerNameFromViewName(this.CurrentView.Name);
        }
        else if (this.CurrentView.IsReportView)
        {
          aViewType = TorlafenViewType.Report;
          aViewDefTargetName = TorlafenReport.GetReportNameFromViewName(this.CurrentView.ViewDef.Name);
        }
        else if (this.CurrentView.IsDataWorkbench)
        {
          aViewType = TorlafenViewType.DataWorkbench;
          aViewDefTargetName = TorlafenDataWorkbench.GetDefName(this.CurrentView.ViewDef.Name);
        }
        else
        {
          aViewType = TorlafenViewType.Graphic;
          aViewDefTargetName = this.CurrentView.ViewDef.Name;
        }
      }

      aMenu.TrySelectItem(ms, aViewType, aViewDefTargetName, aConfigName, aBaseReference, anBookmarkRef);
    }
    else
    {
      // With no current view, every menu item is cleared.
      aMenu.UnselectAllItem();
    }
  }
}
