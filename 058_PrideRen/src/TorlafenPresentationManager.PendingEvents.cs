/*
 * Routes presentation events for the application: it builds response parts, picks a handler object
 * for each kind of event, queues follow-up events and rescans views after a change. A create-like
 * action can first be turned into a wizard, stereotype selector or lead-language selector event;
 * the original event is kept as its PendingEvent. Each factory method that returns a handler sets
 * the event's BaseType, switches its Type to Start and saves the solution's CurrentFunction into
 * the handler. CreatePendingEvent and CreateNextEventRestore read a handled event and store the
 * next one in PendingEvent or nextEvent. Clear and Dispose unwind the handler stack, close open
 * transactions and reset per-session collections.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Linq;
using System.Web;
using Aspose.Cells;
using Microsoft.Extensions.DependencyInjection;
using PrideRen.ContentArea;
using PrideRen.DataWorkbench;
using PrideRen.Model;
using PrideRen.PresentationEventHandlers;
using NLog;

namespace PrideRen
{
   public partial class AlfaPresentationManager
   {
      /// <summary>
      /// Handles the DQF event originated from the GQM bar.
      /// </summary>
      /// <param name="e"></param>
      /// <param name="aRef">Briritor key of the base object for the Gui query</param>
      public void HandleDataQualityFindingsEvent(PresentationEvent e, QuanoLix.AlfaReference aRef, string viewName)
      {
         // The factory and the model factory come from the service provider. The subview is built
         // from the reference and view name and then turned into a response model part. That part
         // is appended to the event, so the caller sends it back with the rest of the response.
         ISubViewFactory<AlfaCore.DataQualityRules.DataQualityFindingsParameters> subviewFactory = BriritorServicesProvider.GetRequiredService<ISubViewFactory<AlfaCore.DataQualityRules.DataQualityFindingsParameters>>();
         AlfaCore.DataQualityRules.DataQualityFindingsParameters viewParameters = new AlfaCore.DataQualityRules.DataQualityFindingsParameters();
         viewParameters.BaseObjectRef = aRef;
         viewParameters.ViewName = viewName;
         SubView dqfContentArea = subviewFactory.Create(viewParameters);
         MibeNor.Model.Response.ResponseModelPart dqfContentAreaPart = BriritorServicesProvider.GetRequiredService<PrideRen.Model.SubViewModelFactory>().Create(dqfContentArea);

         e.ResponseParts.Add(dqfContentAreaPart);
      }

      private void HandleBookmarkMenuClick(PresentationEvent e, QuanoLix.AlfaReference anParenRef)
      {
         // Rewrites the incoming click in place into an Add action sent by the masthead.
         // HandleEvent then processes it like any other create-button click, not as a menu event.
         e.Type = PresentationEventType.Action;
         e.SubType = QuanoLix.ButtonOperation.Add;
         e.Sender = App.MastheadClient;

         // Builds a button that creates a folder inside a transaction on the base instance. It
         // opens the folder class editor view and, through EditAfterCreate, goes straight into
         // editing the new folder.
         QuanoLix.AlfaButton btn = new QuanoLix.AlfaButton(QuanoLix.ButtonOperation.Add);
         btn.Name = "CreateFolder";
         btn.Transaction = true;
         btn.ApplyTo = "BaseInstance";
         btn.View = AlfaCore.AppBookMark.FolderClass_Editor;
         btn.EditAfterCreate = true;
         btn.Operation = QuanoLix.ButtonOperation.Add;
         btn.ClassName = AlfaCore.AppBookMark.FolderClass;

         e.ActionInfo = new AlfaActionInfo(btn);
         e.ActionInfo.ClassName = AlfaCore.AppBookMark.FolderClass;

         // The parent reference is passed only when it is set. It becomes the BELONGSTO value of
         // the new folder, so the folder is created under that parent. With an empty reference no
         // values are set and the folder has no preset owner.
         if (!anParenRef.IsEmpty)
         {
            QuanoLix.AlfaNameValueCollection loc_values = new QuanoLix.AlfaNameValueCollection();
            loc_values["BELONGSTO"] = anParenRef.ToString();
            e.ActionInfo.Values = loc_values;
         }
         HandleEvent(e);
      }

      #region PendingEvent Processing

      /// <summary>
      /// This helper comes from the model source's own service provider, not from
      /// BriritorServicesProvider as in the other methods.
      /// </summary>
      private MibeNor.Model.Response.ResponseModelPart RefreshContentArea(AlfaView aView, MibeNor.Model.Response.ViewHostingLocation location)
      {
         ContentAreaPresentationHelper helper = this.ModelSource.ServiceProvider.GetRequiredService<ContentAreaPresentationHelper>();
         return helper.RefreshContentArea(aView, location);
      }
      internal void CreatePendingEvent(PresentationEvent e)
      {
         // There are three outcomes. An explicit PendingEvent on the event is adopted as is. With
         // no ActionInfo there is nothing to follow up. Otherwise a follow-up is built from
         // NextOperation or, failing that, from PostNavigation. If neither is set, PendingEvent is
         // left unchanged.
         if (e.PendingEvent != null)
         {
            PendingEvent = e.PendingEvent;
            if (PendingEvent.Sender != null)
            {
               // The sender's Id is stored next to the sender object, so the pending event can
               // still name its sender by id.
               PendingEvent.SenderId = PendingEvent.Sender.Id;
            }
         }
         else if (e.ActionInfo == null)
         {
            return;
         }
         else
         {
            if (e.ActionInfo.NextOperation != QuanoLix.ButtonOperation.None)
            {
               QuanoLix.ButtonOperation op = e.ActionInfo.NextOperation;
               // NextOperation is reset before the follow-up is built. The stored follow-up event
               // carries the same ActionInfo, and without the reset it would produce the same
               // follow-up again when it is handled.
               e.ActionInfo.NextOperation = QuanoLix.ButtonOperation.None;

               PresentationEvent ev = null;
               if (op == QuanoLix.ButtonOperation.Message)
               {
                  ev = new PresentationEvent(e.Sender, PresentationEventType.Message_Show);
                  ev.NeedRescan = true;
                  // The follow-up message shows the action's own message and caption with a single
                  // OK button as an info box. NeedRescan is set so the views are refreshed after
                  // the message is handled.
                  ev.EventMessage = new EventMessage(e.ActionInfo.Message, MessageType.Info, QuanoLix.MessageBoxButtons.OK, e.ActionInfo.MessageCaption);
               
                  // When the button carries data-capture info and the handled event already has a
                  // message, that message replaces the one built from ActionInfo.
                  if (e.ActionInfo.Button.Tag1 is QuanoLix.AlfaDataCaptureInfo info)
                     if(e.EventMessage != null)
                        ev.EventMessage = e.EventMessage;                 
               }
               else if (op == QuanoLix.ButtonOperation.License_Show)
               {
                  ev = new PresentationEvent(e.Sender, PresentationEventType.Action, op);
                  // The license state is carried over so the license handler, which also receives
                  // LicenseState in CreateActionPresentationHandler, sees the same state.
                  ev.LicenseState = e.LicenseState;
               }
               else if (op == QuanoLix.ButtonOperation.Close)
               {
                  ev = new PresentationEvent(e.Sender, PresentationEventType.Action, op);
                  ev.ActionInfo = e.ActionInfo;
                  if (e.ActionInfo != null)
                  {
                     ev.ActionInfo.Reference = e.ActionInfo.Reference;
                     ev.ActionInfo.View = e.ActionInfo.View;
                  }
               }
               else if (op == QuanoLix.ButtonOperation.ModelDesignerOpenAndShowStatus)
               {
                  // This branch queues no pending event. It adds a design view model holding the
                  // DESIGN_MESSAGE global to the response and returns before the shared setup
                  // below.
                  string message = App.Globals["DESIGN_MESSAGE"] as string;
                  MibeNor.Model.AlfaDesignViewModel design = new MibeNor.Model.AlfaDesignViewModel();
                  design.Message = message;

                  e.ResponseParts.Add(design);
                  return;
               }
               else
               {
                  ev = new PresentationEvent(e.Sender, PresentationEventType.Action, op);
               }
               // The setup shared by the follow-up events starts here. It keeps the window
               // control, payload and skin version, and clears Arg, CurrentObject, editor type and
               // exception so that nothing from the finished event leaks into the next one.
               ev.WindowsControl = e.WindowsControl;
               ev.ActionInfo = e.ActionInfo;
               // SetOperation points the action info at the follow-up operation. For example, an
               // Add whose NextOperation is Close is followed by an Action/Close event.
               ev.ActionInfo.SetOperation(op);
               ev.Arg = null;
               ev.CurrentObject = null;
               ev.EditorType = EditorType.None;
               ev.Exception = null;
               ev.EventPayload = e.EventPayload;
               ev.ClientViewSkinVersion = e.ClientViewSkinVersion;
               this.PendingEvent = ev;
            }
            else if (e.ActionInfo.PostNavigation)
            {
               // With no next operation but PostNavigation set, a Close action is queued instead.
               PresentationEvent ev = new PresentationEvent(e.Sender, PresentationEventType.Action, QuanoLix.ButtonOperation.Close);

               ev.WindowsControl = e.WindowsControl;
               ev.ActionInfo = e.ActionInfo;
               ev.ActionInfo.SetOperation(QuanoLix.ButtonOperation.Close);
               ev.Arg = null;
               ev.CurrentObject = null;
               ev.EditorType = EditorType.None;
               ev.Exception = null;
               ev.ActionInfo.Reference = e.ActionInfo.Reference;
               ev.ActionInfo.SetOperation(QuanoLix.ButtonOperation.Close);
               // PostNavigation, View and ButtonId are cleared so that handling this Close event
               // does not queue another post-navigation close.
               ev.ActionInfo.PostNavigation = false;
               ev.ActionInfo.View = "";
               ev.ButtonId = "";
               this.PendingEvent = ev;
            }
         }
      }

      internal void CreateNextEventRestore(PresentationEvent e)
      {
         // Only a Message_Show event whose subtype is Action produces a follow-up here. Any other
         // event leaves nextEvent untouched.
         if (e.ActionInfo == null) return;

         if (e.Type == PresentationEventType.Message_Show && e.SubType == QuanoLix.ButtonOperation.Action)
         {
            QuanoLix.ButtonOperation op = e.SubType;

            PresentationEvent ev = null;

            ev = new PresentationEvent(e.Sender, PresentationEventType.Action, op);

            ev.WindowsControl = e.WindowsControl;
            // The new event gets an action info built from the message event's action info.
            // ShowConfirmation is switched off so that, when the action is replayed after the
            // message, the confirmation is not asked again.
            ev.ActionInfo = new AlfaActionInfo(e.ActionInfo);
            ev.ActionInfo.ShowConfirmation = false;
            ev.ActionInfo.SetOperation(op);
            ev.Arg = null;
            ev.CurrentObject = null;
            ev.EditorType = EditorType.None;
            ev.Exception = null;
            nextEvent = ev;
         }
      }

      #endregion //PendingEvent Processing

      public void Clear()
      {
         //END ALL THE TRANSACTIONS FROM THE MODELSOURCE
         while (handlerStack.Count != 0)
         {
            // Each pass disposes the current handler and makes the popped one current. The loop
            // stops when the stack is empty, leaving the last popped handler as current.
            curHandler.Dispose();
            curHandler = (PrideRen.PresentationEventHandlers.AlfaPresentationHandler)handlerStack.Pop();
         }
         // Open transactions are ended without keeping their changes before the collections,
         // handler counter and workflow handler are reset.
         CloseAllTransactions(false);
         handlerId = 0;
         objectsToRescan = new QuanoLix.AlfaStrArray();
         webData = new QuanoLix.AlfaNameObjectCollection();
         PendingEvent = null;
         wizardsStack = new Stack();
         workflowHandler = new AlfaWorkflowHandler(this);
      }

      /// <summary>
      /// this method must be called when the application window is closed
      /// </summary>
      /// <param name="bRes">indicates whether all the changes from memory must be saved or not</param>
      public void CloseAllTransactions(bool bRes)
      {
         // EndInMemoryTransaction is called until GetActiveTransaction reports none, so nested
         // transactions are closed one at a time, innermost first.
         while (ms.GetActiveTransaction() != null)
         {
            ms.EndInMemoryTransaction(bRes, false);
         }
      }

      public void Dispose()
      {
         // Clear runs first, so handlers and transactions are finished before the presentation
         // object is disposed.
         Clear();
         if (presObject != null) { presObject.Dispose(); }
      }
      protected string GetDebugOperation(PresentationEvent e)
      {
         // Builds a trace label of the form name:type[:subtype]. For example, a sender named Grid1
         // with an Action/Edit event gives "Grid1:Action:Edit". Without a sender the label starts
         // with ":". If the sender matches neither named type, its ToString text is used instead.
         string res = "";
         if (e.Sender != null)
         {
            if (e.Sender is AlfaPresentationObject)
            {
               res += ((AlfaPresentationObject)e.Sender).Name;
            }
            if (e.Sender is AlfaObjectView)
            {
               res += ((AlfaObjectView)e.Sender).Name;
            }
            if (res == "") { res += e.Sender.ToString(); }
         }

         res += ":" + Enum.GetName(typeof(PresentationEventType), e.Type);
         if (e.SubType != QuanoLix.ButtonOperation.None) { res += ":" + Enum.GetName(typeof(QuanoLix.ButtonOperation), e.SubType); }
         return res;
      }
      protected void SaveHandlerContext(PrideRen.PresentationEventHandlers.AlfaPresentationHandler aHandler)
      {
         // Stores the solution's current function in the handler. RestoreHandlerContext writes it
         // back, so a nested handler cannot leave another function active for the handler below
         // it.
         aHandler.CurrentFunction = ms.Solution.CurrentFunction;
      }
      protected void RestoreHandlerContext(PrideRen.PresentationEventHandlers.AlfaPresentationHandler aHandler)
      {
         ms.Solution.CurrentFunction = aHandler.CurrentFunction;
      }
      /// <summary>
      /// Create a TorlafenPresentationHandler object to process an Action
      /// </summary>
      /// <param name="e">the event that will be process by the handler.</param>
      /// <returns>a specialized TorlafenPresentationHandler object; The events's Type member will be changed 
      /// to PresentationEventType.Start</returns>
      private PrideRen.PresentationEventHandlers.AlfaPresentationHandler CreateActionPresentationHandler(PresentationEvent e)
      {
         PrideRen.PresentationEventHandlers.AlfaPresentationHandler hnd = null;
         // The first switch only decides whether a create-like action needs a selection step
         // first. When it does, the event is rewritten into a selector or wizard event. The
         // original event is cloned into PendingEvent, to be resumed once the user has chosen.
         switch (e.SubType)
         {
            case QuanoLix.ButtonOperation.Add:
            case QuanoLix.ButtonOperation.CreateAsCopy:
            case QuanoLix.ButtonOperation.Duplicate_TwoSteps:
            case QuanoLix.ButtonOperation.CreateFromFile:
            case QuanoLix.ButtonOperation.DataScienceWizard:
               {
                  string msg = "";
                  AlfaCore.AlfaStereotypeArray styps = GetActionStereotypes(e, ref msg);
                  // A selection is offered only when more than one stereotype applies. With zero
                  // or one, the action goes ahead without asking.
                  if (styps.Count > 1)
                  {
                     QuanoLix.DecisionTreeDef dDef = GetDecisionTreeDef(e, styps);
                     // A decision tree, when one exists, takes precedence over the plain
                     // stereotype list. For example, three stereotypes with a decision tree give a
                     // Wizard_Show event with the tree as Arg.
                     if (dDef is not null)
                     {
                        PresentationEvent pendingEvent = new PresentationEvent(e);
                        e.Type = PresentationEventType.Wizard_Show;
                        e.PendingEvent = pendingEvent;
                        e.Arg = dDef;
                        e.Message = msg;

                        hnd = new PrideRen.PresentationEventHandlers.AlfaPresentationHandlerSelectStereotype(this);
                     }
                     else if (e.ActionInfo.ClassOperation is null || e.ActionInfo.ClassOperation.Type != QuanoLix.ButtonOperation.CreateAsCopy)
                     {
                        PresentationEvent pendingEvent = new PresentationEvent(e);
                        e.Type = PresentationEventType.StereotypeSelector_Show;
                        e.PendingEvent = pendingEvent;
                        e.Arg = styps;
                        e.Message = msg;

                        hnd = new PrideRen.PresentationEventHandlers.AlfaPresentationHandlerSelectStereotype(this);
                     }

                     if (hnd is not null)
                     {
                        // The early returns in this switch skip the tail of the method. These
                        // selector events keep the Type set here and are not switched to Start.
                        return hnd;
                     }
                  }
                  AlfaCore.AlfaMMCultureArray langs = GetActionLeadLanguages(e, ref msg);
                  // Like the stereotypes, a lead-language selector appears only when more than one
                  // language applies.
                  if (langs.Count > 1)
                  {
                     PresentationEvent pendingEvent = new PresentationEvent(e);
                     e.Type = PresentationEventType.LeadLanguageSelector_Show;
                     e.PendingEvent = pendingEvent;
                     e.Arg = langs;
                     e.Message = msg;

                     hnd = new PrideRen.PresentationEventHandlers.AlfaPresentationHandlerSelectLeadLanguage(this);
                     return hnd;
                  }
               }
               break;
         }

         // The second switch maps the subtype to its handler class. Several subtypes share a
         // handler, for example Action, DeleteAll_rel, Drillthrough and CA_AddToContentRepository.
         switch (e.SubType)
         {
            case QuanoLix.ButtonOperation.User_ChangePassword:
               hnd = new PrideRen.PresentationEventHandlers.AlfaPresentationHandlerUserChangePassword(this); break;
            case QuanoLix.ButtonOperation.GroupEdit:
               hnd = new PrideRen.PresentationEventHandlers.AlfaPresentationHandlerGroupEdit(this); break;
            case QuanoLix.ButtonOperation.Edit:
               hnd = new PrideRen.PresentationEventHandlers.AlfaPresentationHandlerEdit(this); break;
            case QuanoLix.ButtonOperation.TreeSelect:
            case QuanoLix.ButtonOperation.TabSelect: hnd = new PrideRen.PresentationEventHandlers.AlfaPresentationHandlerAdd(this, BriritorServicesProvider.GetRequiredService<SelectionValidationHelper>()); break;
            case QuanoLix.ButtonOperation.Close:
            case QuanoLix.ButtonOperation.Postback:
            case QuanoLix.ButtonOperation.Find:
            case QuanoLix.ButtonOperation.Navigate:
            case QuanoLix.ButtonOperation.NavigateToExternalUrl:
            case QuanoLix.ButtonOperation.Result:
            case QuanoLix.ButtonOperation.LogOff:
               hnd = new PrideRen.PresentationEventHandlers.NavigationEventHandler(this);
               break;
            case QuanoLix.ButtonOperation.Add:
            case QuanoLix.ButtonOperation.DataScienceWizard:
               hnd = new PrideRen.PresentationEventHandlers.AlfaPresentationHandlerCreate(this);
               // The create handler also receives the event's license state, as the license
               // handler does further down.
               hnd.LicenseState = e.LicenseState; break;
            case QuanoLix.ButtonOperation.CreateAsCopy:
            case QuanoLix.ButtonOperation.Duplicate_TwoSteps:
            case QuanoLix.ButtonOperation.DuplicateVersion:
               hnd = new PrideRen.PresentationEventHandlers.AlfaPresentationHandlerDuplicate(this, BriritorServicesProvider.GetRequiredService<SelectionValidationHelper>()); break;
            case QuanoLix.ButtonOperation.CreateFromFile:
               hnd = new PrideRen.PresentationEventHandlers.AlfaPresentationHandlerCreateFromFile(this); break;
            case QuanoLix.ButtonOperation.EditFromFile:
               hnd = new PrideRen.PresentationEventHandlers.AlfaPresentationHandlerEditFromFile(this); break;
            case QuanoLix.ButtonOperation.Delete:
            case QuanoLix.ButtonOperation.ReverseAssociation:
               hnd = new PrideRen.PresentationEventHandlers.AlfaPresentationHandlerDelete(this); break;
            case QuanoLix.ButtonOperation.Action:
               hnd = new PrideRen.PresentationEventHandlers.AlfaPresentationHandlerAction(this); break;
            case QuanoLix.ButtonOperation.DeleteAll_rel:
               hnd = new PrideRen.PresentationEventHandlers.AlfaPresentationHandlerAction(this); break;
            case QuanoLix.ButtonOperation.Paste:
               hnd = new PrideRen.PresentationEventHandlers.AlfaPresentationHandlerPaste(this); break;
            case QuanoLix.ButtonOperation.Click:
               hnd = new PrideRen.PresentationEventHandlers.AlfaPresentationHandlerClick(this); break;
            case QuanoLix.ButtonOperation.DownloadFile:
               hnd = new PrideRen.PresentationEventHandlers.AlfaPresentationHandlerDownloadFile(this); break;
            case QuanoLix.ButtonOperation.UploadModuleFileAndShowMessage:
            {
               // Only this upload variant limits the accepted module file extensions, here to
               // Excel files. The other two upload subtypes use the same handler without setting
               // ModuleFileExt.
               e.ModuleFileExt = ".xls,.xlsx";
               hnd = new PrideRen.PresentationEventHandlers.AlfaPresentationHandlerUploadFile(this); break;
            }
            case QuanoLix.ButtonOperation.UploadFile:
            case QuanoLix.ButtonOperation.UploadModuleFileAndClose:
            {
               hnd = new PrideRen.PresentationEventHandlers.AlfaPresentationHandlerUploadFile(this); break;
            }
            case QuanoLix.ButtonOperation.OpenDiagram: hnd = new PrideRen.PresentationEventHandlers.AlfaPresentationHandlerOpenDiagram(this); break;
            case QuanoLix.ButtonOperation.SelectObjects: hnd = new PrideRen.PresentationEventHandlers.AlfaPresentationHandlerSelect(this, BriritorServicesProvider.GetRequiredService<SelectionValidationHelper>()); break;
            case QuanoLix.ButtonOperation.Drillthrough: hnd = new PrideRen.PresentationEventHandlers.AlfaPresentationHandlerAction(this); break;
            case QuanoLix.ButtonOperation.YesNo: hnd = new PrideRen.PresentationEventHandlers.AlfaPresentationHandlerYesNoAction(this); break;
            case QuanoLix.ButtonOperation.License_Show: hnd = new PrideRen.PresentationEventHandlers.AlfaPresentationHandlerLicense(this);
               hnd.LicenseState = e.LicenseState; break;
            case QuanoLix.ButtonOperation.Export: hnd = new PrideRen.PresentationEventHandlers.AlfaPresentationHandlerExport(this, e.Sender); break;
            case QuanoLix.ButtonOperation.BookMark_Delete: hnd = new PrideRen.PresentationEventHandlers.AlfaPresentationHandlerBookMarkDelete(this, e.Sender); break;
            case QuanoLix.ButtonOperation.CA_ResetLayout:
            case QuanoLix.ButtonOperation.CA_Restore:
            case QuanoLix.ButtonOperation.CA_SaveExpand:
            case QuanoLix.ButtonOperation.CA_RemovePage:
               hnd = new PrideRen.PresentationEventHandlers.AlfaPresentationHandlerCAChange(this, e.Sender);
               break;
            case QuanoLix.ButtonOperation.CA_AddToContentRepository:
               hnd = new PrideRen.PresentationEventHandlers.AlfaPresentationHandlerAction(this);
               break;
            case QuanoLix.ButtonOperation.RecreateObjectView:
               hnd = new PrideRen.PresentationEventHandlers.AlfaPresentationHandlerRecreateObjectView(this);
               break;
         }

         // A subtype that none of the cases covers leaves hnd null and ends in an exception.
         if (hnd == null)
         {
            throw new PrideRenException(AlfaCore.Tr.Translate("Cannot create the action event handler."));
         }

         hnd.Sender = e.Sender;
         // The original Type is kept in BaseType before Type becomes Start, so the handler can
         // still tell what kind of event started it.
         e.BaseType = e.Type;
         e.Type = PresentationEventType.Start;
         SaveHandlerContext(hnd);
         return hnd;
      }
      /// <summary>
      /// Create a TorlafenPresentationHandler object that will process an edit/search event
      /// </summary>
      /// <param name="e">the event to be process by the handler.</param>
      /// <returns>a specialized TorlafenPresentationHandler object; The events's Type member will be changed 
      /// to PresentationEventType.Start</returns>
      private PrideRen.PresentationEventHandlers.AlfaPresentationHandler CreateEditSearchPresentationHandler(PresentationEvent e)
      {
         PrideRen.PresentationEventHandlers.AlfaPresentationHandler hnd = new PrideRen.PresentationEventHandlers.AlfaPresentationHandlerEditSearch(this, BriritorServicesProvider.GetRequiredService<SelectionValidationHelper>());
         e.BaseType = e.Type;
         e.Type = PresentationEventType.Start;
         SaveHandlerContext(hnd);
         return hnd;
      }
      /// <summary>
      /// Create a TorlafenPresentationHandler object that will process an edit event
      /// </summary>
      /// <param name="e">the event to be process by the handler.</param>
      /// <returns>a specialized TorlafenPresentationHandler object; The events's Type member will be changed 
      /// to PresentationEventType.Start</returns>
      private PrideRen.PresentationEventHandlers.AlfaPresentationHandler CreateEditPresentationHandler(PresentationEvent e)
      {
         PrideRen.PresentationEventHandlers.AlfaPresentationHandler hnd = new PrideRen.PresentationEventHandlers.AlfaPresentationHandlerEdit(this);
         e.BaseType = e.Type;
         e.Type = PresentationEventType.Start;
         SaveHandlerContext(hnd);
         return hnd;
      }
      /// <summary>
      /// Create a TorlafenPresentationHandler object that will process a role relation type edit/search event
      /// </summary>
      /// <param name="e">the event to be process by the handler.</param>
      /// <returns>a specialized TorlafenPresentationHandler object; The events's Type member will be changed 
      /// to PresentationEventType.Start</returns>
      private PrideRen.PresentationEventHandlers.AlfaPresentationHandler CreateRoleEditSearchPresentationHandler(PresentationEvent e)
      {
         PrideRen.PresentationEventHandlers.AlfaPresentationHandler hnd = new PrideRen.PresentationEventHandlers.AlfaPresentationHandlerRoleEditSearch(this, BriritorServicesProvider.GetRequiredService<SelectionValidationHelper>());
         e.BaseType = e.Type;
         e.Type = PresentationEventType.Start;
         SaveHandlerContext(hnd);
         return hnd;
      }
      /// <summary>
      /// Create a TorlafenPresentationHandler object that will process the ungocking of a control
      /// </summary>
      /// <param name="e">the event to be process by the handler.</param>
      /// <returns>an TorlafenPresentationHandler object created as for an action;</returns>
      private PrideRen.PresentationEventHandlers.AlfaPresentationHandler CreateUndockPresentationHandler(PresentationEvent e)
      {
         // Undocking needs no handler of its own. The event goes through the action factory and is
         // dispatched by its SubType.
         return CreateActionPresentationHandler(e);
      }

      /// <summary>
      /// The presentation object for each application
      /// </summary>
      public IPresentationObject PresentationObject { get { return presObject; } }
      /// <summary>
      /// Convinient property to retrive the presentation object as an instance of TorlafenPresentationApp 
      /// </summary>
      public AlfaPresentationApp App { get { return presObject as AlfaPresentationApp; } }
      /// <summary>
      /// The current event, that is actually handled by the current TorlafenPresentationHandler
      /// </summary>
      public PresentationEvent CurrentEvent { get { return curHandler.CurrentEvent; } }
      /// <summary>
      /// When the instance store balances the objects that have been modified
      /// and need to be rescan on the client side are listed here as Briritor Key strings (e.g. H.4000 or M.3.4000 or A.4000_4_4001) 
      /// The string does not include the schema ID and "AXX" object type code has been replaced with generic alias "A"
      /// </summary>
      public QuanoLix.AlfaStrArray ObjectsToRescan { get { return objectsToRescan; } }
      /// <summary>
      /// Note: Each modified object's view is rescan again. After the event is handled the modified objects are given in parameter objModifiedRef
      /// </summary>
      /// <param name="e"></param>
      protected void RescanObjects(PresentationEvent e)
      {
         // Inline quick edits end here before anything else, so the rescan collection is not even
         // cleared for them.
         if (ObjectViewInplaceEditHelper.IsDummyEditEvent(e))
         {
            // quick edit could be embedded in grids that do not have the ability to create ObjectView
            // such grids can be present on various kinds of contentareas such as electronic whiteboard, onboarding scenario, IDEA...
            // therefore creating an ObjectView to utilize the rescan functionality is not an option
            return;
         }
		 	 	 
         // The rescan list is emptied at the start of every rescan that gets past the quick-edit
         // check.
         objectsToRescan.Clear();
         IPresentationObject sender = e.Sender;

         // Events from the masthead are attributed to the current view. The type checks further
         // down still test e.Sender itself.
         if (sender is AlfaMastheadClient)
            sender = App.CurrentView;

         if (sender == null)
            return;

         if (!e.NeedRescan)
            return;
         // Temporary instance caching is switched on only for the rescan. The finally block
         // switches it off again, including after the early returns inside the try.
         ms.CacheInstancesTmp = true;
         try
         {
            if (e.Sender is AlfaPresentationDiagramEditor)
               return;
            else if (e.Sender is AlfaTeamsCollaborationDesktop)
            {
               if (e.Result != "cancel")
               {
                  e.Sender.RescanObject();
               }
               return;
            }
            else if (e.Sender is AlfaCollaborationDesktop)
            {
               e.Sender.RescanObject();
               return;
            }

            bool bMustRescanParentViews = false;

            // A presentation object decides for itself whether parent views need a rescan. Any
            // other sender always asks for it.
            if (e.Sender is AlfaPresentationObject presObj)
               bMustRescanParentViews = presObj.MustRescanParentViews(e);
            else
               bMustRescanParentViews = true;

            AlfaView viewToRescan = null;
            AlfaPresentationExplorer aExplorer = null;
            // The explorer is looked up only when no handler is on the stack (ModalLevel is 0) and
            // parent views need a rescan. Otherwise aExplorer stays null and the fallback branches
            // below are taken.
            if (ModalLevel == 0 && bMustRescanParentViews)
            {

               IPresentationObject senderView;
               if (sender is AlfaView av)
                  senderView = av;
               else if (sender is AlfaPresentationObject pobj)
                  senderView = pobj.View;
               else if (sender is AlfaControl ctrl)
                  senderView = ctrl.View;
               else
                  senderView = sender;
               
               PresentationObjectArray arr = new PresentationObjectArray();
               sender.GetParentObjects(arr);
               // The cheap lookup comes first: the first explorer among the sender's parent
               // objects.
               aExplorer = arr.OfType<AlfaPresentationExplorer>().FirstOrDefault();

               if (aExplorer == null)
               {
                  // in some cases senderView.ParentObject != App.CurrentView.GetFirstExplorer()
                  // therefore we try to locate the parent explorer in a more expensive way but using
                  // some methods that reside in TorlafenView class

                  if (senderView is AlfaView cView)
                  {
                     if (cView.Activator != null && cView.Activator != null)
                     {
                        // If the view was activated by an explorer, that explorer is used. If it
                        // was activated by another view, the current view's first explorer is
                        // used, but only when the sender's view is that explorer's right view.
                        if (cView.Activator is AlfaPresentationExplorer cWrapperExplorer)
                        {
                           aExplorer = cWrapperExplorer;
                        }
                        else if (cView.Activator is AlfaView)
                        {
                           IPresentationObject firstExplorer = this.App.CurrentView.GetFirstExplorer();
                           if (firstExplorer != null)
                           {
                              if (firstExplorer is AlfaPresentationExplorer cRealExplorer)
                              {
                                 // the explorer might be in the parent object hierarchy or visible elsewhere
                                 if (cRealExplorer.RightView == cView)
                                 {
                                    aExplorer = cRealExplorer;
                                 }
                              }
                           }
                        }
                     }
                  }
               }
            }

            if (aExplorer != null)
            {
               if (aExplorer.RightView != null)
               {
                  AlfaPresentationObject firstPresObject = aExplorer.RightView.GetFirstPresentationObject();
                  // New references found on the right view's first presentation object are lifted
                  // onto the right view before the explorer rescans it.
                  if (firstPresObject != null && firstPresObject.NewReferences.Count > 0)
                     aExplorer.RightView.NewReferences = firstPresObject.NewReferences;
                  // A perspective switch in a data workbench marks the right view to be rebuilt
                  // under a new view name, instead of rescanning the sender.
                  if (aExplorer.RightView.IsDataWorkbench && AlfaDataWorkbench.IsSwitchPerspectiveEvent(e))
                  {
                     viewToRescan = aExplorer.RightView;
                  }
               }
               aExplorer.RescanBaseReference(e, aExplorer.RightView);

               // The sender is rescanned only when no view rebuild is pending. The same rule
               // applies in the last branch below.
               if (viewToRescan == null)
                  e.Sender.RescanObject();
            }
            else if (e.Sender is AlfaProfileToolBar)
            {
               ((AlfaProfileToolBar)e.Sender).View.RecreateView();
            }
            else
            {
               // Without an explorer, a perspective switch rebuilds the sender's own view, but
               // only if that view is a data workbench.
               if (AlfaDataWorkbench.IsSwitchPerspectiveEvent(e))
               {
                  if (sender is AlfaPresentationObject aPresentationObj)
                  {
                     if (aPresentationObj.View != null && aPresentationObj.View.IsDataWorkbench)
                     {
                        viewToRescan = aPresentationObj.View;
                     }
                  }
               }

               if(viewToRescan == null)
               {
                  e.Sender.RescanObject();
                  if(e.Sender is AlfaPresentationObject cPresentationObj)
                  {
                     // Data-quality violations are read again only for non-embedded views that
                     // have a base reference.
                     if (cPresentationObj.View != null && (QuanoLix.AlfaReference.IsNullOrEmpty(cPresentationObj.View.BaseReference) == false) &&
                        cPresentationObj.View.HostingContentAreaItemType == AlfaView.HostingContentAreaItemTypes.NotEmbedded
                        /*doesn't make sense for embedded views*/)
                     {
                        cPresentationObj.View.ViolatedDataQualityRules = AlfaCore.DataQualityRules.DataQualityRulesManager.ReadDataQualityFromDB(cPresentationObj.View.BaseReference, cPresentationObj.View.ModelSource);
                     }
                  }

                  // When the sender shows the same object as the node selected in the first
                  // explorer, that explorer is also rescanned, so the right view follows a deleted
                  // or moved object.
                  if (!QuanoLix.AlfaReference.IsNullOrEmpty(e.Sender.BaseReference))
                  {
                     AlfaView aView = App.CurrentView;
                     if(aView != null)
                     {
                        AlfaPresentationExplorer cFirstExplorer = aView.GetFirstExplorer();
                        if (cFirstExplorer != null)
                        {
                           AlfaExplNode selectedNode = cFirstExplorer.Explorer.SelectedNode;
                           if (selectedNode != null && !QuanoLix.AlfaReference.IsNullOrEmpty(selectedNode.Reference))
                           {
                              // This extra rescan is also important if the current explorer had disappeared due to delete or movement
                              // to another Model, in which case we should destroy the right view
                              // meth:BugTracker:3608:see also:bug:SEINFRA-5710
                              if (e.Sender.BaseReference.Equals(cFirstExplorer.Explorer.SelectedNode.Reference))
                              {
                                 cFirstExplorer.RescanBaseReference(e, cFirstExplorer.RightView);
                              }
                           }
                        }
                     }
                  }
               }
            }

            if (viewToRescan != null)
            {
               // The view name is split into its parts and rebuilt. The third part becomes the
               // action name, with "_" and the button's Tag1 appended when Tag1 parses as a
               // business chart report type. For example, an action named Chart whose Tag1 parses
               // gives Chart_ followed by that text.
               var parsedViewName = AlfaObjectView.ParseViewNameForConfiguration(viewToRescan.CreationInfo.ViewName, QuanoLix.AlfaViewType.DataWorkbench);
               parsedViewName.Item3 = e.ActionInfo.Name;

               if(e.ActionInfo.Button != null)
               {
                  string ButtonOperand = e.ActionInfo.Button.Tag1 as string;
                  AlfaCore.DataWorkbench.DataWorkbenchBusinessChartDef.DWBBusinessChartReportType cDWBReportType;
                  if (!string.IsNullOrEmpty(ButtonOperand) && Enum.TryParse(ButtonOperand, out cDWBReportType))
                  {
                     parsedViewName.Item3 += "_" + ButtonOperand;
                  }
               }

               viewToRescan.CreationInfo.ViewName = QuanoLix.AlfaViewDef.AdjustViewNameToConfiguration(parsedViewName.Item1, parsedViewName.Item2, true, parsedViewName.Item3, parsedViewName.Item4); ;
               // The view is recreated only after CreationInfo.ViewName has been updated, so the
               // new perspective is used.
               viewToRescan.RecreateView();
            }
         }
         finally
         {
            ms.CacheInstancesTmp = false;
         }
      }

      /// <summary>
      /// the number of modal events currently called.
      /// </summary>
      public int ModalLevel
      {
         // This counts the handlers on the stack, so 0 means no modal event is running.
         // RescanObjects uses that to decide whether parent views are refreshed.
         get { return this.handlerStack.Count; }
      }
      /// <summary>
      /// The modal event currently processed.
      /// </summary>
      public PresentationEvent ModalEvent
      {
         // Like CurrentEvent, this reads from the current handler.
         get { return this.curHandler.ModalEvent; }
      }

      #region HandleEvents

      private void BeforeDropExternalObjectEvent(PresentationEvent e)
      {
         // Arg has to be a string, or the method stops with an exception before anything else is
         // checked.
         if (e.Arg == null || e.Arg is not string)
            throw new PrideRenException(AlfaCore.Tr.Translate("Invalid event argument for DropExternalObject. Expected is a string 'PresentationObjectID:Reference'"));

         //convert the reference ids into an array of references
         QuanoLix.AlfaStrArray arrRefs = new QuanoLix.AlfaStrArray((string)e.Arg, ',');
         AlfaCore.AlfaRefArray dragSource = new AlfaCore.AlfaRefArray();
         for (int i = 0; i < arrRefs.Count; i++)
         {
            dragSource.Add(new QuanoLix.AlfaReference(arrRefs[i]));
         }

         if (!(e.Sender is AlfaPresentationObject))
            throw new PrideRenException(AlfaCore.Tr.Translate("Sender is not AlfaPresentationObject."));

         // The sender has to be a presentation object with an inplace selector. That selector's
         // current button must exist and apply to the base instance, otherwise an exception is
         // thrown.
         AlfaInplaceSelector selector = ((AlfaPresentationObject)e.Sender).InplaceSelector;

         if (selector == null)
            throw new PrideRenException(AlfaCore.Tr.Translate("Sender does not have inplace selector."));

         if (e.ActionInfo == null)
            throw new PrideRenException(AlfaCore.Tr.Translate("Event must have ActionInfo"));

         QuanoLix.AlfaButton button = selector.CurrentOperation;
         if (button == null)
            throw new PrideRenException(AlfaCore.Tr.Translate("Inplace Selector does not have current button"));

         QuanoLix.AlfaReference baseRef = selector.MasterObject.BaseReference;

         if (button.ApplyTo != "BaseInstance")
            throw new PrideRenException(AlfaCore.Tr.Translate("The selector is not allowed for non-base instance operations."));


         if (selector.CurrentView != null)
         {
            // The selector's current view can add its own dragged objects to the list before it
            // becomes the event argument.
            selector.CurrentView.GetDraggedObjects(dragSource);
         }
         e.ActionInfo.SetButton(button);

         // The drop becomes an ordinary Action with the selector button's operation. Arg now holds
         // the reference array instead of the original string.
         e.Type = PresentationEventType.Action;
         e.SubType = button.Operation;

         e.Arg = dragSource;
      }
      private void AfterDropExternalObjectEvent(PresentationEvent e)
      {
         // Only drops whose button has an object selector are preprocessed by the sender and
         // turned into Selector_Close.
         if (e.ActionInfo.Button.ObjectSelector != null)
         {
            e.Sender.PreprocessEvent(e);
            e.Type = PresentationEventType.Selector_Close;
         }
      }
      private void ShowInplaceSelector(PresentationEvent e)
      {
         if (e.Sender is AlfaPresentationObject)
         {
            AlfaPresentationObject po = (AlfaPresentationObject)e.Sender;

            // A selector is created only when none exists. It is tracked in the solution only when
            // CreateInplaceSelector reports success, so nothing is tracked for a failed creation.
            if (po.InplaceSelector == null)
            {
               if (po.CreateInplaceSelector(true))
               {
                  ms.Solution.TrackInplaceSelector(po.Id, true);
               }
            }
         }
      }
      private void CloseInplaceSelector(PresentationEvent e)
      {
         if (e.Sender is AlfaPresentationObject)
         {
            AlfaPresentationObject po = (AlfaPresentationObject)e.Sender;

            // Closing does nothing when no selector is open. Otherwise the selector is closed and
            // the solution tracking is reset, which undoes ShowInplaceSelector.
            if (po.InplaceSelector != null)
            {
               po.CloseInplaceSelector();
               ms.Solution.TrackInplaceSelector(po.Id, false);
            }
         }
      }

      #endregion //HandleEvents

   }
}
