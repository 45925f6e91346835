/*
 * Turns browser requests, URLs and bookmarks into presentation events and routes some of them. It
 * also adds response parts such as page, masthead, logout and navigation models to those events.
 * CreatePresentationEvent first returns any stored pending event, then builds an event from the
 * request and fills it in order: sender, button or default navigation action, matrix data, then an
 * operation parsed from the URL query. Handlers for view controls, ADIF import/export, workflow
 * links and solution links rewrite the event's type, action or response parts in place.
 * PendingEvent is shared state: the ADIF import and special-button paths set it, and the next
 * ExecutePendingEvent request consumes it.
 */
using PrideRen.Model;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using QuanoLix;
using AlfaCore;
using PrideRen.AlfaViewRelatedClasses;
using PrideRen.Infrastructure;
using PrideRen.SubViews;
using MibeNor.Model;
using MibeNor.Model.Request;
using MibeNor.Model.Response;
using MibeNor.Model.Response.Masthead;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using static QuanoLix.AlfaControlDef;

namespace PrideRen;
public partial class AlfaPresentationManager
{
     /// <summary>
     /// Both cases rewrite the incoming event rather than returning a new one. Export expects a
     /// result shaped "reference:schemeKey[:suffix]". Any segment after the third is ignored, so
     /// "&lt;ref&gt;:Scheme:Sub:Extra" gives the key "Scheme:Sub".
     /// </summary>
     private void HandleADIFImportExportEvent(PresentationEvent ev)
     {
          var curType = ev.Type;
          string strResult;
          AlfaStrArray strParts;
          AlfaReference reference;
          string strSchKey;
          string fileName;
          string strName;
          AlfaButton bt;
          switch (curType)
          {
               // Any missing piece (empty result, fewer than two parts, empty reference, or no
               // generated file) ends the export silently with the event left unchanged.
               case PresentationEventType.ADIF_StandardExport:
                    strResult = (string)ev.EventPayload["result"];
                    if (string.IsNullOrEmpty(strResult))
                         return;
                    strParts = new AlfaStrArray(strResult, ':');
                    if (strParts.Count < 2)
                         return;
                    reference = new AlfaReference(strParts[0]);
                    if (reference.IsEmpty)
                         return;
                    strSchKey = strParts[1];
                    if (strParts.Count > 2)
                         strSchKey = strSchKey + ":" + strParts[2];
                    fileName = ADIF_SchemeManager.GenerateDataTemplate(App.ModelSource, reference, strSchKey);
                    strName = App.ModelSource.Context.GetStrValue(reference, "NAME");
                    if (string.IsNullOrEmpty(fileName))
                         return;
                    AlfaPresentationObject curObject = ev.Sender as AlfaPresentationObject;
                    bt = new AlfaButton() { Name = PresentationEventType.ADIF_StandardExport.ToString(), Type = AlfaButtonType.Action, Operation = ButtonOperation.Export };
                    // The export becomes a file download. The download name uses the instance's
                    // NAME value plus the current UTC file-time number, with dots turned into
                    // underscores before ".zip" is added, so "Proj.A" gives "Proj_A_<number>.zip".
                    ev.Type = PresentationEventType.Download_File;
                    ev.ActionInfo = new AlfaActionInfo(bt);
                    ev.ActionInfo.ResultFile = fileName;
                    ev.ActionInfo.ItemImage = (strName + "_" + DateTime.Now.ToFileTimeUtc().ToString()).Replace(".", "_") + ".zip";
                    // The generated file is registered on the sender so it is tracked as one of
                    // that object's temporary files.
                    curObject.TmpFiles.Add(fileName);
                    ev.NeedRescan = false;
                    return;
               case PresentationEventType.ADIF_StandardImport:
                    // Import runs in two requests. The ADIF operation is stored as PendingEvent,
                    // and this event is neutralised to None. A later ExecutePendingEvent request
                    // gets it back through TryGetPendingEvent.
                    AlfaPresentationObject curObject1 = ev.Sender as AlfaPresentationObject;
                    AlfaButton bt1 = new AlfaButton() { Name = PresentationEventType.ADIF_StandardImport.ToString(), Type = AlfaButtonType.Action, Operation = ButtonOperation.ADIF_Operation };
                    PendingEvent = new PresentationEvent(curObject1, bt1);
                    PendingEvent.FileExt = "";
                    ev.Type = PresentationEventType.None;
                    ev.NeedRescan = false;
                    return;
          }
     }

     /// <summary>
     /// Expects a result shaped "EventType:targetId:arg...". An "Open_Attachment:reference" result
     /// instead becomes an Edit action on that reference, sent from the application.
     /// </summary>
     private void NavigateSolutionHtmlLink(PresentationEvent ev)
     {
          string lCurrTextParam = (string)ev.EventPayload["result"];
          if (string.IsNullOrEmpty(lCurrTextParam))
               return;
          string[] sActionSchemeParams = lCurrTextParam.Split(':');
          string sActionSchemeParam = sActionSchemeParams[0];

          if (sActionSchemeParam == "Open_Attachment")
          {
               if (sActionSchemeParams.Length < 2)
                    return;
               ev.Type = PresentationEventType.Action;
               ev.SubType = ButtonOperation.Edit;
               ev.ActionInfo = new AlfaActionInfo();
               ev.ActionInfo.SetOperation(ButtonOperation.Edit);
               ev.ActionInfo.Reference = new AlfaReference(sActionSchemeParams[1]);
               ev.Sender = App;
               return;
          }
          else if (sActionSchemeParams.Length < 3)
               return;

          if (!Enum.TryParse(sActionSchemeParam, out PresentationEventType eventType))
               return;

          string sTargetId = sActionSchemeParams[1];
          // Arguments may themselves contain colons, so every segment after the target is rejoined
          // with empty segments dropped. For example, "NavigateAppLink:null:x::y" gives the
          // argument "x:y" and no target reference.
          string sArg = string.Join(':', sActionSchemeParams.Skip(2).Where(str => !string.IsNullOrEmpty(str)));

          AlfaReference actionInfo = (string.IsNullOrEmpty(sTargetId) || sTargetId == "null") ? null : new AlfaReference(sTargetId);
          ResponseModelPart navigateUrlModel = NextGen.NavigateUrlModelFactory.Create(
                               Model.ApplicationLinkFactory.GetSolutionHtmlLink(eventType, ms, sArg, actionInfo), 
                               NavigationTargetOptions.SameWindow);
          ev.ResponseParts.Add(navigateUrlModel);
               
     }

     /// <summary>
     /// Turns a workflow link result such as "WF_StepPerform=&lt;reference&gt;" into a button
     /// action on that reference. Splitting on '=' must yield exactly two parts, so a result with
     /// no '=' or with more than one is ignored.
     /// </summary>
     private void PreprocessHtmlWorkflowEvent(PresentationEvent ev)
     {
          string lCurrTextParam = (string)ev.EventPayload["result"];
          if (string.IsNullOrEmpty(lCurrTextParam))
               return;
          string[] sActionSchemeParams = lCurrTextParam.Split('=');
          if (sActionSchemeParams.Length != 2)
               return;
          // Workflow step buttons apply to the base instance and do not open a transaction.
          AlfaButton alfaButton = new AlfaButton
          {
               Transaction = false,
               ApplyTo = "BaseInstance"
          };
          switch (sActionSchemeParams[0])
          {
               // Perform and Confirm share the confirm-step editor view. Complete has no editor
               // view, while Delegate and Refuse each use their own editor.
               case "WF_StepPerform":
                    {
                         alfaButton.Operation = ButtonOperation.WorkflowStepPerform;
                         alfaButton.View = "WF_ConfirmStepEditor";
                         break;
                    }
               case "WF_StepConfirm":
                    {
                         alfaButton.Operation = ButtonOperation.WorkflowStepConfirm;
                         alfaButton.View = "WF_ConfirmStepEditor";
                         break;
                    }
               case "WF_StepComplete":
                    {
                         alfaButton.Operation = ButtonOperation.WorkflowStepComplete;
                         break;
                    }
               case "WF_StepDelegate":
                    {
                         alfaButton.Operation = ButtonOperation.WorkflowStepDelegate;
                         alfaButton.View = "WF_DelegateStepEditor";
                         break;
                    }
               case "WF_StepRefuse":
                    {
                         alfaButton.Operation = ButtonOperation.WorkflowStepRefuse;
                         alfaButton.View = "WF_RefuseStepEditor";
                         break;
                    }
          }

          ev.Type = PresentationEventType.Action;
          ev.SetButton(alfaButton);
          ev.ActionInfo.Reference = new AlfaReference(sActionSchemeParams[1]);
     }
     
     /// <summary>
     /// The event's sender is replaced by the view it resolves to before either case runs. Any
     /// event type other than the two handled here throws.
     /// </summary>
     private PresentationEvent HandleViewControlEvents(PresentationEvent ev)
     {
          var aView = SetSenderAsView(ev);

          switch (ev.Type)
          {
               case PresentationEventType.SimpleTab_SetSelectedIndex:
                    {
                         // Submitted control values must be stored before the handler runs, and
                         // the tab control's model is rebuilt only afterwards, so the response
                         // reflects the new selection.
                         var simpleTabControl = (AlfaSimpleTabControl)aView.FindControlById(ev.ButtonId);
                         PutControlValues(aView, ev);
                         ExecuteCurrentHandler(ev);
                         UpdateControlModel(ev, simpleTabControl);
                         return ev;
                    }
               case PresentationEventType.Control_Submit:
                    {
                         AlfaControl senderControl = aView?.FindControlById(ev.ButtonId);
                         // If the submitting control is not found in the view, the event is turned
                         // into a no-op.
                         if (senderControl == null)
                         {
                              ev.Type = PresentationEventType.None;
                              return ev;
                         }

                         // The global filter's clear button only resets control values and
                         // rebuilds every control model. No handler is executed.
                         if (senderControl.Name.Equals(ContentAreaGlobalFilterSubview.ClearFilterButtonName))
                         {
                              ClearControlValues(aView, ev);
                              UpdateAllControlModel(ev, aView);
                              return ev;
                         }
                         
                         PutControlValues(aView, ev);
                         if (senderControl.Type == "Button" && senderControl.ControlDef.IsSpecialButton)
                         {
                              ev.SenderControl = senderControl;
                              // Special buttons may return a different event object, such as the
                              // ADIF export event. If handling them left a pending event, the
                              // returned event is passed through HandleEvent again.
                              ev = this.HandleSpecialButtonEvent(ev, aView, senderControl);
                              if (PendingEvent != null)
                                   HandleEvent(ev);
                         }
                         else
                              HandleRegularButtonSubmit(ev, senderControl);

                         return ev;
                    }
          }

          throw new InvalidOperationException($"Unexpected event of type '{ev.Type}' is passed to {nameof(HandleViewControlEvents)}.");
     }

     /// <summary>
     /// Runs the current handler for a plain submit. Buttons whose definition asks for a tree
     /// rescan also flag the event so the tree is rescanned.
     /// </summary>
     public void HandleRegularButtonSubmit(PresentationEvent ev, AlfaControl aCtrl)
     {
          ExecuteCurrentHandler(ev);
          if ((aCtrl.Type == "Button") && aCtrl.ControlDef.TreeRescan)
               ev.NeedRescan = true;
     }

     /// <summary>
     /// Previous and Next move the view one page in the given direction. The model of the moved
     /// page's parent control is then rebuilt and added to the response.
     /// </summary>
     private PresentationEvent HandleSpecialButtonEvent(PresentationEvent ev, AlfaView aView, AlfaControl aBtnCtrl)
     {
          switch (aBtnCtrl.SubType_Button)
          {
               case AlfaControlDef.ButtonSubTypes.Previous:
               case AlfaControlDef.ButtonSubTypes.Next:
                    AlfaControl parent = null;
                    // The direction comes from the control's SubType string, not the enum: only
                    // "Next" moves forward.
                    bool isNext = aBtnCtrl.SubType == "Next";
                    parent = (AlfaControl)(isNext ? aView.MoveToPage(aBtnCtrl, +1) : aView.MoveToPage(aBtnCtrl, -1)).Parent;
                    var model = BriritorServicesProvider.GetRequiredService<AlfaControlModelFactoryCreator>().CreateFactory(parent).Create(parent);
                    ev.ResponseParts.Add(model);
                    return ev;
                case ButtonSubTypes.ADIF_Button:
                {
                    // An ADIF button is handled as an export-to-file action on the base instance
                    // with single selection. The original event is kept as PreviousEvent on the
                    // new event, whose result is returned to the caller.
                    AlfaButton alfaBt = new AlfaButton() { Operation = ButtonOperation.ExportToFile, XmlDef = aBtnCtrl.XmlDef, ApplyTo = "BaseInstance", MultiSelect = false };
                    var prevEv = ev; 
                    ev = new PresentationEvent(aView, PresentationEventType.Action, ButtonOperation.ExportToFile) { ActionInfo = new AlfaActionInfo(alfaBt), SenderControl = aBtnCtrl, PreviousEvent = prevEv };
                    return HandleADIFOperation(ev);
                }
          }
          
          // Any other special button subtype returns the event untouched.
          return ev;
     }
     private static AlfaView SetSenderAsView(PresentationEvent ev)
     {
          var aView = GetViewFromSender(ev);
          ev.Sender = aView;
          return aView;
     }
     /// <summary>
     /// Resolves the view behind a sender: a wizard yields its current view, and a control or
     /// presentation object yields its owning view. Any other sender, including null, yields null.
     /// </summary>
     private static AlfaView GetViewFromSender(PresentationEvent ev)
     {
          AlfaView aView;

          switch (ev.Sender)
          {
               case AlfaView alfaView:
                    aView = alfaView;
                    break;
               case AlfaWizard alfaWizard:
                    aView = alfaWizard.CurrentView;
                    break;
               case AlfaControl alfaControl:
                    aView = alfaControl.View;
                    break;
               case AlfaPresentationObject presentationObject:
                    aView = presentationObject.View;
                    break;

               default:
                    aView = null;
                    break;
          }

          return aView;
     }
     /// <summary>
     /// Copies submitted control values into the view through the shared submit helper taken from
     /// the service provider.
     /// </summary>
     internal void PutControlValues(AlfaView aView, PresentationEvent ev)
     {
          var datasubmitHelper = BriritorServicesProvider.GetRequiredService<ControlDataSubmitHelper>();
          datasubmitHelper.PutControlValues(aView, ev, false);
     }
     internal void ClearControlValues(AlfaView aView, PresentationEvent ev)
     {
          var datasubmitHelper = BriritorServicesProvider.GetRequiredService<ControlDataSubmitHelper>();
          datasubmitHelper.ClearControlValues(aView, ev);
     }
     
     /// <summary>
     /// Keeps at most one masthead update model per response, so repeated calls during one event
     /// are harmless.
     /// </summary>
     private void AddUpdateMastheadModel(PresentationEvent ev)
     {
          if (ev.ResponseParts.OfType<MastheadUpdateModel>().Any())
               return; // Already exists. No need to double that

          var mastHeadFactory = BriritorServicesProvider.GetRequiredService<Model.MastHeadModelFactory>();
          var model = mastHeadFactory.CreateMastheadUpdateCommands();
          ev.ResponseParts.Add(model);
     }

     /// <summary>
     /// Does nothing unless the payload has a "state" entry. The entry's drag reference is recorded
     /// as a menu click, and the whole state is saved as JSON under the user's name.
     /// RemoveLeftNavConfiguration deletes the same entry.
     /// </summary>
     private void SaveMainNavigationSectionState(PresentationEvent ev)
     {
          var eventPayload = ev.EventPayload;
          if (!eventPayload.ContainsKey("state"))
               return;
          var state = eventPayload["state"].ToObject<MainNavigationSectionClientSideState>();
          
          ms.User.CurrentProfile.Menu.ItemClicked(state.DragReference);
          ms.POConfigurationManager.WriteToDB(ms.User.Name, "LeftNavMenuDiv", "MainNavigationSectionClientSideState", JsonConvert.SerializeObject(state));
     }

     public System.IServiceProvider BriritorServicesProvider => this.ModelSource.ServiceProvider;

    /// <summary>
    /// Counter behind the server skin version. CreatePageModel sends the GUI skin again whenever
    /// the client's version string differs from this one.
    /// </summary>
    private int _serverViewSkinVersionCounter { get; set; } = 0;
    public string ServerViewSkinVersion => _serverViewSkinVersionCounter.ToString(CultureInfo.InvariantCulture);

    /// <summary>
    /// Bumping the counter makes every client's stored version stale, so each client gets the skin
    /// with its next page model. For example, counter 0 gives "0", and after an upgrade a client
    /// still sending "0" is sent the skin.
    /// </summary>
    private void UpgradeSkinVersion() => _serverViewSkinVersionCounter++;
     
     public PresentationEvent CreatePresentationEvent(BrowserRequestEvent browserEvent, string sessionId)
     {
          // A stored pending event takes priority over whatever the request describes.
          var pendingEvent = TryGetPendingEvent(browserEvent);
          if (pendingEvent != null)
               return pendingEvent;
          
          PresentationEvent pEvent = new PresentationEvent()
          {
               Type = browserEvent.GetPresentationEventType(),
               SubType = browserEvent.GetPresentationEventSubType(),
               ButtonId = browserEvent.GetEventAttribute("buttonId"),
               UrlQuery = browserEvent.GetEventAttribute("urlQuery"),
               Arg = (object)browserEvent.RequestSpecificData ?? browserEvent.GetEventAttribute("arg"),
               SubSession = browserEvent.SessionId,
               BrowserSpecificID = browserEvent.BrowserSpecificID,
               EventPayload = browserEvent.RequestBody,
               ClientViewSkinVersion = browserEvent.ClientViewSkinVersion,
               Result = browserEvent.GetEventAttribute("result"),
               FileIDs = browserEvent.UploadedFileIDs,
               ClientMedia = browserEvent.Media,
          };

          // Exceptions raised while filling the event, including a disabled button or a missing
          // event type, are not rethrown. They are stored on the event, which is returned partly
          // filled.
          try
          {
               if (pEvent.Type == PresentationEventType.None)
               {
                    // Only an event created from a URL with no query may lack a type. Its query is
                    // then taken from the "url" attribute, and it is later resolved by parsing
                    // that query.
                    if (browserEvent.IsCreatedFromURL && string.IsNullOrEmpty(pEvent.UrlQuery))
                    {
                         Uri aUri;
                         if (Uri.TryCreate(browserEvent.GetEventAttribute("url"), UriKind.RelativeOrAbsolute, out aUri))
                              pEvent.UrlQuery = aUri.Query ?? string.Empty;
                    }
                    else
                         throw new InvalidOperationException("Browser Event without event type cannot be handled.");
               }

               // File view validation requests skip sender resolution and the other filling steps.
               if (pEvent.Type == PresentationEventType.ValidateFileViewRequest)
                    return pEvent;

               // Application link navigation falls back to the URL query when no argument (or an
               // empty string) was sent.
               if (pEvent.Type == PresentationEventType.NavigateAppLink && (pEvent.Arg == null || (pEvent.Arg is string argString && string.IsNullOrEmpty(argString))))
                    pEvent.Arg = pEvent.UrlQuery;

               string argSender = "sender";
               string senderName = browserEvent.GetEventAttribute(argSender);
               // Filter view ids are mapped back to the id of the view they filter, so the sender
               // search finds the view itself.
               if (ViewFilterHelper.IsFilterViewId(senderName))
                    senderName = ViewFilterHelper.GetViewId(senderName);

               pEvent = FillPresentationEvent(pEvent, senderName, browserEvent.IsStateTransferredFromOtherSession);
               pEvent.CurrentObject = curHandler.PresentationObject;
               pEvent.ModuleFileExt = curHandler.CurrentEvent?.ModuleFileExt;
               pEvent.SubSession = sessionId;
          }
          catch (Exception ex)
          {
               pEvent.Exception = ex;
          }

          return pEvent;
     }
     
     /// <summary>
     /// Only an ExecutePendingEvent request can retrieve the pending event.
     /// </summary>
     private PresentationEvent TryGetPendingEvent(BrowserRequestEvent browserEvent)
     {
          if (browserEvent.GetPresentationEventType() != PresentationEventType.ExecutePendingEvent)
               return null;
          if (PendingEvent == null)
               return null;

          return GetPendingEventIfValid();
     }
     /// <summary>
     /// The pending event is consumed on first retrieval. One without a sender is discarded and
     /// null is returned.
     /// </summary>
     private PresentationEvent GetPendingEventIfValid()
     {
          if (PendingEvent == null)
               return null;
          if (PendingEvent.Sender == null)
          {
               PendingEvent = null;
               return null;
          }
          
          var ev = PendingEvent;
          PendingEvent = null;
          return ev;
     }
    
    /// <summary>
    /// Determines the default navigation event depending on the user's profile
    /// </summary>
    public PresentationEvent CreateDefaultNavigationEvent()
    {
         // Picks the first usable first-level menu item, meaning one that is not a folder and has
         // a non-blank target. If a first-level item is a folder or has no target, its first
         // usable child is tried instead, and the search stops when one is found.
         AlfaCore.ProfileMenu profileMenu = ModelSource.User.CurrentProfile.Menu;
         
         ProfileMenuItem first_item = null;
         foreach (ProfileMenuItem item in profileMenu.Items)
             if (item.Type == ProfileMenuItem.Types.FirstLevelItem)
                 if (item.TargetType != AlfaViewType.Folder && !string.IsNullOrWhiteSpace(item.Target))
                 {
                     first_item = item;
                     break;
                 }
                 else
                 {
                     // When no child is usable, first_item becomes null again and the search moves
                     // on to the next first-level item.
                     if (item.Items.Any())
                     {
                         first_item = item.Items.FirstOrDefault(item1 => item1.TargetType != AlfaViewType.Folder && !string.IsNullOrWhiteSpace(item1.Target));
                         if (first_item != null)
                             if (first_item.TargetType != AlfaViewType.Folder && !string.IsNullOrWhiteSpace(first_item.Target))
                                 break;
                     }
                 }

         string url = first_item != null && !string.IsNullOrEmpty(first_item.Target) ? Model.ApplicationLinkFactory.GetLink(ModelSource, first_item.TargetType, first_item.Target) : string.Empty;
         // Having no usable menu entry counts as a login failure.
         if (string.IsNullOrWhiteSpace(url))
         {
              LogHelper.WriteDebug(LogSubjects.Authentication, "No valid profile found to load home page.");
              throw new AlfaLoginException(AlfaError.INVALIDMENUTHROWNEXCEPTION);
         }
         // The saved left navigation state is dropped so the new session starts from the default
         // navigation.
         RemoveLeftNavConfiguration(ModelSource.User.Name);

         return new PresentationEvent()
         {
              Type = PresentationEventType.NavigateAppLink,
              Arg = url,
              EventPayload = new JObject(),
         };
    }

     private void RemoveLeftNavConfiguration(string userName)
     {
          ModelSource.POConfigurationManager.Remove(userName, "LeftNavMenuDiv", "MainNavigationSectionClientSideState");
     }

     /// <summary>
     /// Wraps an external access bookmark as a startup navigation event. The bookmark itself is
     /// carried in Arg.
     /// </summary>
     public PresentationEvent CreatePresentationEventFromExternalAccessBookmark(AppBookMark extAccBookmark)
    {
         PresentationEvent pEvent = new PresentationEvent()
         {
              Type = PresentationEventType.StartupNavigationForExternalAccess,
              Arg = extAccBookmark
         };

         return pEvent;
    }

    /// <summary>
    /// A null or unparsable URL yields an empty event through the query-string path.
    /// </summary>
    public PresentationEvent CreatePresentationEventFromUrl(string anUrl)
    {
         string queryString = null;
         if (anUrl != null && Uri.TryCreate(anUrl, UriKind.RelativeOrAbsolute, out Uri aUri))
              queryString = aUri.Query;
         return CreatePresentationEventFromQueryString(queryString);
    }

    /// <summary>
    /// An empty query gives a default event. Otherwise the query is used as both UrlQuery and Arg
    /// of an application link navigation, filled with no sender id and no transferred state.
    /// </summary>
    private PresentationEvent CreatePresentationEventFromQueryString(string queryString)
    {
         if (string.IsNullOrEmpty(queryString))
              return new PresentationEvent();

         PresentationEvent pEvent = new PresentationEvent()
         {
              Type = PresentationEventType.NavigateAppLink,
              UrlQuery = queryString,
              Arg = queryString,
              EventPayload = new JObject()
         };

         pEvent = FillPresentationEvent(pEvent, null, false);
         return pEvent;
    }

    /// <summary>
    /// The order matters: the sender must be known before a button or matrix can fill the event.
    /// Query parsing only runs if no earlier step set a type.
    /// </summary>
    private PresentationEvent FillPresentationEvent(PresentationEvent anEvent, string senderID, bool bTransferredState)
    {
         anEvent.SenderId = senderID;

         TryFillEventSender(anEvent);
         if (anEvent.Sender != null)
         {
              // A "Navigate" action counts as handled even when it has no references or no default
              // button, so the sender's button lookup is then skipped.
              if (!TryFillingDefaultNavigationEvent(anEvent))
                   anEvent = TryFillingPresentationObjectPresentationEvent(anEvent);
              TryFillingAlfaMatrix(anEvent);
         }

         if (anEvent.Type == PresentationEventType.None)
         {
              TryFillingEventByParsingQueryToOperation(anEvent);
              if (anEvent.Type != PresentationEventType.None)
              {
                   // A parsed query operation also tells the client to navigate to that query, in
                   // the same window or on the transferred state.
                   var options = bTransferredState ? NavigationTargetOptions.ExecuteOnTransferedState : NavigationTargetOptions.SameWindow;
                   ResponseModelPart navigateUrlModel = NextGen.NavigateUrlModelFactory.Create(anEvent.UrlQuery, options);
                   anEvent.ResponseParts.Add(navigateUrlModel);
              }
         }

         // For result-handling event types, Arg is replaced by the boolean IsResultPositive.
         if (_resultHandlingEventTypes.Contains(anEvent.Type))
            anEvent.Arg = anEvent.IsResultPositive;

         return anEvent;
    }

    /// <summary>
    /// With a sender id, the current presentation object's tree is searched first, then the trees
    /// of objects on the handlers stack. Without an id, the current event's sender or the current
    /// presentation object is used. The sub-views are the last fallback.
    /// </summary>
    private void TryFillEventSender(PresentationEvent anEvent)
    {
         // Main navigation menu events do not belong to the module-specific main manager. 
         if (anEvent.Type is PresentationEventType.MainNavigationMenu_OpenItemInNewTab)
              return;

         string senderID = anEvent.SenderId;
         
		 IPresentationObject curPresObj = GetCurrentPresentationObject();
         if (!string.IsNullOrEmpty(senderID) && curPresObj != null)
         {
         	anEvent.Sender = curPresObj.TraverseChildObjects().FirstOrDefault(po => senderID == po.Id) ??
                              GetCurrentPresentationObjectsFromHandlersStack().SelectMany(po => po.TraverseChildObjects())
                              	.FirstOrDefault(po => senderID == po.Id);
         }
         else
              anEvent.Sender = CurrentEvent?.Sender ?? GetCurrentPresentationObject();
         
         if (anEvent.Sender == null)
              anEvent.Sender = App.SubViews.GetSenderView(senderID);
    }
    
    /// <summary>
    /// Applies only to Action events with ButtonId "Navigate". The first selected reference gets
    /// the default navigation button of its instance, along with the JavaScript result and the
    /// instance.
    /// </summary>
    private bool TryFillingDefaultNavigationEvent(PresentationEvent ev)
    {
         if (ev.Type != PresentationEventType.Action || ev.ButtonId != "Navigate")
              return false;
         
         if (ev.Refs.Count > 0)
         {
              // If we have an instance selected in a Panel, but there is no specified type of button,
              // the default navigation action is executed on the selected instance.
              // E.g. in Start Panel
              AlfaInstance inst = App.ModelSource.GetActualInstance(ev.Refs[0]);
              if (inst != null)
              {
                   AlfaButton bt = AlfaPresentationObject.CreateDefaultNavigationButton(App.ModelSource, inst);
                   if (bt != null)
                   {
                        ev.ActionInfo = new AlfaActionInfo(bt);
                        ev.SubType = ev.ActionInfo.Operation;
                        ev.ActionInfo.JavaScriptResult = ev.JSResult;
                        ev.ActionInfo.Instance = inst;
                   }
              } 
         }

         return true;
    }
    
    /// <summary>
    /// Looks up the pressed button on a presentation object sender and copies it into the event's
    /// action info. The event is returned unchanged when the sender, button id or button is
    /// missing.
    /// </summary>
    private PresentationEvent TryFillingPresentationObjectPresentationEvent(PresentationEvent ev)
    {
         if (!(ev.Sender is AlfaPresentationObject presObj))
              return ev;

         if (string.IsNullOrEmpty(ev.ButtonId))
              return ev;

         AlfaButton bt = presObj.FindButtonById(ev.ButtonId);
         if (bt == null)
              return ev;

         // Closing a message from the clipboard selector or the view filter skips the enabled
         // check and keeps the event as it is.
         if (bt.Name == "_alfaSelectorToolsClipboard" || ev.ActionInfo?.Operation == ButtonOperation.ShowViewFilter)
         {
	         if (ev.Type == PresentationEventType.Message_Close)
	           return ev;
         }

        // A disabled button throws a translated solution exception. When called from
        // CreatePresentationEvent, this ends up on the event's Exception.
        if (!presObj.IsButtonEnabled(bt))
			throw new AlfaSolutionException(Tr.Translate("Action disabled"));

		ev.ActionInfo = new AlfaActionInfo(bt);
		ev.SubType = ev.ActionInfo.Operation;
		ev.ActionInfo.JavaScriptResult = ev.JSResult;

         return ev;
    }
    
    private void TryFillingAlfaMatrix(PresentationEvent ev)
    {
         if (ev.Sender is AlfaMatrix aMatrix)
              aMatrix.FillEvent(ev);
    }
    
    /// <summary>
    /// Only untyped events with a query are parsed. The event takes the parsed operation and its
    /// type only when parsing found one.
    /// </summary>
    private void TryFillingEventByParsingQueryToOperation(PresentationEvent ev)
    {
         if (ev.Type != PresentationEventType.None || string.IsNullOrEmpty(ev.UrlQuery))
              return;
         AlfaHtmlOperation anOp = new AlfaHtmlOperation();
         anOp.Parse(ev.UrlQuery, ModelSource);
         if (anOp.Type != PresentationEventType.None)
         {
              ev.Type = anOp.Type;
              ev.HtmlOperation = anOp;
         }
    }
    
    public void CreateLogoutModel(PresentationEvent anEvent)
    {
		 ResponseModelPart logoutData = new LogoutResponseModelPart();
		 anEvent.ResponseParts.Add(logoutData);

    }
    
    /// <summary>
    /// The GUI skin is included when requested or when the client's skin version differs from
    /// ServerViewSkinVersion.
    /// </summary>
    public void CreatePageModel(PresentationEvent anEvent, bool bWithGuiSkin = false)
    {
	    IApplicationPageModelFactory pageModelFactory = BriritorServicesProvider.GetRequiredService<IApplicationPageModelFactory>();

	    bWithGuiSkin = bWithGuiSkin || !string.Equals(anEvent.ClientViewSkinVersion, ServerViewSkinVersion);
	    ResponseModelPart pageModel = pageModelFactory.Create(bWithGuiSkin);

	    anEvent.ResponseParts.Add(pageModel);

	    // The server monitor is told to start or stop polling according to the user's setting,
	    // except in test mode, where no command is sent.
	    if (App.TestMode == AlfaViewTestMode.None)
            {
                string result = ModelSource.User.UserSettings.UseWebUIPolling ? "start" : "stop";
                var monitorModel = new ServerMonitorCommandModel()
                {
                     Command = result
                };
                
                anEvent.ResponseParts.Add(monitorModel);
            }

        AlfaReport report; 
		// For a report view that is not executed on entry and whose view id carries a filter, the
		// view filter is shown along with the page model.
		if (App.CurrentView.IsReportView && (report = ((AlfaPresentationDef)App.CurrentView.ViewDef).OwnerTag as AlfaReport) != null
		                                 && !AlfaView.ShallExecuteReportOnEnter(App.CurrentView, report)
		                                 && new ViewFilterHelper(App.CurrentView).TrySplitOffFilter().Item1 ==
		                                 ViewFilterHelper.ViewSplitResult.HasFilter)
	    {
		    DoShowViewFilter(App.CurrentView, anEvent);
	    }
    }
}
