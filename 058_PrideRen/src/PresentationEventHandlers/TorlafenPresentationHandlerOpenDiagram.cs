/*
 * Runs the server side of an interactive diagram designer. A Start event loads or creates a
 * diagram and sends the designer dialog, and each later DiagramAction carries a client
 * DiagramDesignerEvent that is handled in two phases. HandleEvent first replays the client graph
 * onto the server diagram. HandleDiagramEvent then either answers at once or has
 * PreparePresentationEvent turn the event into an Action (confirmation, selector, options editor)
 * with a DiagramAction_Complete clone as its pending event. When that clone returns,
 * CompletePresentationDiagramAction reads the shared DiagramDesignerEventState and applies the
 * edit inside one undo group. Start must run first, because it is what sets designerDiagram.
 */
using QuanoLix;
using QuanoLix.Utilities;

using AlfaCore;
using PrideRen.Infrastructure;
using PrideRen.NextGen;
using PrideRen.NextGen.PresentationModelFactories;
using MibeNor.Model.Response;
using MibeNor.Model.Response.AlfaControlModels.Diagram;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;

namespace PrideRen.PresentationEventHandlers
{
    /// <summary>
    /// Handler for OpenDiagram and related diagram designer events.
    /// </summary>
    public class AlfaPresentationHandlerOpenDiagram : AlfaPresentationHandler
    {
        #region Fields
        /// <summary>
        /// The diagram every designer operation works on. It is assigned only at the end of
        /// CreateDiagramModel and replaced by CreateWorkInProgressDiagramModel. Nearly every other
        /// method dereferences it, so they all need a prior Start event that completed without an
        /// error.
        /// </summary>
        private AlfaDiagram designerDiagram;
        /// <summary>
        /// Synthetic view built in CreateDiagramModel to host the designer control. A
        /// work-in-progress diagram loaded later is attached to this same view rather than to a new
        /// one.
        /// </summary>
        private AlfaView designerView;
        /// <summary>
        /// Open mode taken from the request. New diagrams always use DiagramDesign. Plain makes
        /// both CreateDiagramModel and CreateWorkInProgressDiagramModel skip RescanDiagram.
        /// </summary>
        private AlfaDiagramOpenInfo.OpenMode designerMode;
        /// <summary>
        /// User item created lazily by SetDefaultActionObject and reused as the ActionObject of
        /// every options editor. PreparePresentationEventForOptionsEditor overwrites its ObjRef
        /// with the reference of the options instance being edited.
        /// </summary>
        private AlfaDiagramObject actionObjectPlaceHolder;
        /// <summary>
        /// Translates between client graph parts (DNode, DEdge, DPort, DLabel, settings) and server
        /// diagram objects. It also reads options instances back into text, brush, pool and
        /// settings models.
        /// </summary>
        private DiagramDesignerObjectConverter objectConverter;
        /// <summary>
        /// Becomes true after the first SaveDiagram and stays true. From then on, CloseDesigner
        /// requests report an ok result even when the client's own result is not "ok".
        /// </summary>
        private bool updatedDiagramSaved;
        /// <summary>
        /// Sender id written into every action_complete model. It starts as "DV" and is replaced
        /// with the dialog model id once CreateDiagramModel has built the designer.
        /// </summary>
        private string designerViewId = "DV";
        /// <summary>
        /// Set of template names, with key and value both holding the name. Names come from the
        /// dialog graph and from every graph built from command results. The set is passed to
        /// DiagramModelFactory.Create whenever commands are turned into a graph.
        /// </summary>
        private Dictionary<string, string> loadedTemplates = new Dictionary<string, string>();
        /// <summary>
        /// Client device pixel ratio, refreshed on every event that carries client media and kept
        /// otherwise. AddBitmapNode divides image pixel sizes by it. For example, a 400 by 300
        /// image at ratio 2 becomes 200 by 150 before conversion to logical units.
        /// </summary>
        private float devicePixelRatio = 1;
        /// <summary>
        /// Temporary options instances keyed by options class name, each created once per handler.
        /// The prepare phase fills the instance shown in the editor and the complete phase reads
        /// that same instance back, which is why it is cached rather than recreated.
        /// </summary>
        private Dictionary<string, AlfaInstance> actionInstances = new Dictionary<string, AlfaInstance>();
        #endregion

        #region Construction & destruction
        /// <summary>
        /// Passes null as the second base argument and builds the object converter over the
        /// handler's ModelSource. No diagram exists until a Start event runs CreateDiagramModel.
        /// </summary>
        public AlfaPresentationHandlerOpenDiagram(AlfaPresentationManager aMngr)
            : base(aMngr, null)
        {
            objectConverter = new DiagramDesignerObjectConverter(ModelSource);
        }
        #endregion

        #region Events handling
        /// <summary>
        /// Handle accepted event.
        /// </summary>
        /// <param name="e"> Event to handle </param>
        public override void HandleEvent(PresentationEvent e)
        {
            // The pixel ratio is updated before dispatch, so any bitmap created while handling
            // this event is sized for the sending client.
            var cliMedia = e.ClientMedia;
            if (cliMedia != null)
            {
                devicePixelRatio = (float)cliMedia.DevicePixelRatio;
            }

            curEvent = e;
            switch (e.Type)
            {
                // Start opens the designer. Toolbar state for the sender is added first. The event
                // is then renamed to Diagram_Open, registered as modal and filled with the dialog
                // model by CreateDiagramModel.
                case PresentationEventType.Start:
                    {
                        PreprocessEvent(e);
                        if (e.Sender is AlfaPresentationObject)
                        {
                            AlfaPresentationObject presObj = (AlfaPresentationObject)e.Sender;
                            // Include the toolbar state for the view.
                            if (presObj.HasToolBar)
                            {
                                var _modelFactory = manager.GetModelFactory<PresentationObjectToolbarModelFactory>();
                                ResponseModelPart obj = null;
                                // Data sets get a full toolbar model with an unknown icon type;
                                // any other presentation object gets only its toolbar state.
                                if (presObj is AlfaPresentationDataSet)
                                {
                                    obj = _modelFactory.Create(presObj, AlfaIconType.Unknown);
                                }
                                else
                                {
                                    obj = _modelFactory.CreateToolbarState(presObj);
                                }
                                e.ResponseParts.Add(obj);
                            }
                        }
                        // The type is changed before SetModalEvent and CreateDiagramModel run, so
                        // both see Diagram_Open rather than Start.
                        e.Type = PresentationEventType.Diagram_Open;
                        SetModalEvent(e);
                        CreateDiagramModel(e);
                        // CurrentObject is set even when CreateDiagramModel turned the event into
                        // Message_Show after the open control reported an error.
                        e.CurrentObject = presObject;
                        break;
                    }

                // Closing the designer popup. A positive result rescans the sender and asks for
                // the page model to be rebuilt; any other result ends the event with type None.
                // The popup removal model is added and Stop is set in both cases.
                case PresentationEventType.Diagram_Close:
                    {
                        string sId = e.SenderId;
                        e.Set(modalEvent, false);
                        bool isResultPositive = e.IsResultPositive;
                        if (isResultPositive)
                        {
                            RescanObject(e);
                        }
                        e.ResponseParts.Add(new RemovePopupModel { SenderId = sId });
                        e.Stop = true;
                        if (!isResultPositive)
                        {
                            e.Type = PresentationEventType.None;
                        }
                        else
                        {
                            e.Type = PresentationEventType.RecreatePageModel;
                        }
                        break;
                    }

                // The client's designer event arrives as a JObject under "diagramEvent". The event
                // is marked DiagramAction_Complete, the client graph is synchronized, and
                // HandleDiagramEvent decides whether the manager must run the rewritten event
                // further. Any exception, including one from deserialization or synchronization,
                // ends in the catch below as a message popup.
                case PresentationEventType.DiagramAction:
                    try
                    {
                        var evJson = (e.EventPayload["diagramEvent"] as JObject);
                        DiagramDesignerEvent dev = evJson.ToObject(typeof(DiagramDesignerEvent)) as DiagramDesignerEvent;
                        e.Type = PresentationEventType.DiagramAction_Complete;
                        AlfaPresentationDiagramEditor po = GetPresentationObject(designerDiagram);
                        // The presentation object keeps a reference to the same state object that
                        // GetEventState attaches to dev. This lets the Message_Close branch later
                        // see whether this action failed.
                        po.EventState = GetEventState(dev);
                        // Synchronization runs before the action itself, so selections and
                        // positions refer to the diagram exactly as the client currently shows it.
                        SynchronizeDiagram(dev);
                        // AbortHandling means a response has already been built or nothing is left
                        // to do. Otherwise ev was rewritten, for example into an Action showing a
                        // confirmation or a selector, and the manager processes it; Stop is
                        // cleared afterwards.
                        if (HandleDiagramEvent(dev, e) != HandleEventByTypesResult.AbortHandling)
                        {
                            manager.HandleEventInternal(e);
                            e.Stop = false;
                        }
                    }
                    catch (Exception x)
                    {
                        AlfaPresentationDiagramEditor po = GetPresentationObject(designerDiagram);
                        po.EventState.Exception = true;
                        e.ResponseParts.Add(EmptyResponseModel.Default);
                        e.PendingEvent = new PresentationEvent(e.Sender, PresentationEventType.Message_Show);
                        e.PendingEvent.EventMessage = new EventMessage(x);
                        e.PendingEvent.Sender = po;
                        manager.CreatePendingEvent(e);
                    }
                    break;
                // Reached when the DiagramAction_Complete clone injected by
                // InjectPendingCompleteEvent comes back after the confirmation, selector or editor
                // has run. A non-null result is a follow-up event, such as a second confirmation,
                // and is handed to the manager.
                case PresentationEventType.DiagramAction_Complete:
                    try
                    {
                        // Set the result to the designer. The Result of the ev is 
                        // the source of the result to the result event. The Result of 
                        // the designer event is the result of the diagram designer
                        // action.
                        // For removing operations if the result is true the presentation 
                        // event Action is created for the removing action.
                        PresentationEvent pendEv = CompletePresentationDiagramAction(e);
                        if (pendEv != null)
                        {
                            manager.HandleEventInternal(pendEv);
                            e.Stop = false;
                        }
                    }
                    catch (Exception x)
                    {
                        AlfaPresentationDiagramEditor po = GetPresentationObject(designerDiagram);
                        po.EventState.Exception = true;
                        e.ResponseParts.Add(EmptyResponseModel.Default);
                        e.PendingEvent = new PresentationEvent(e.Sender, PresentationEventType.Message_Show);
                        e.PendingEvent.EventMessage = new EventMessage(x);
                        e.PendingEvent.Sender = po;
                        manager.CreatePendingEvent(e);
                    }

                    break;

                // When the closed message belongs to a failed diagram action, the flag is cleared
                // and the designer receives an action_complete of type "Exception" with an ok
                // result. Every other message close goes to the base handler.
                case PresentationEventType.Message_Close:
                    {
                        AlfaPresentationDiagramEditor p_o = GetPresentationObject(designerDiagram);
                        if (p_o.EventState != null)
                        {
                            if (p_o.EventState.Exception)
                            {
                                p_o.EventState.Exception = false;
                                CreateActionResponseModel(e, CreateDesignerEvent("Exception"), true, "");
                            }
                            else
                            {
                                base.HandleEvent(e);
                            }
                        }
                        else
                        {
                            base.HandleEvent(e);
                        }
                        break;
                    }
                default:
                    base.HandleEvent(e);
                    break;
            }
        }

        /// <summary>
        /// Creates confirmation event if duplication is detected.
        /// </summary>
        /// <param name="dev"> Diagram event </param>
        /// <param name="ev"> Presentation event </param>
        /// <param name="dupRefs"> The reference array of the instances which are included in the diagram. </param>
        /// <returns> Confirmation event if the conformation is needed </returns>
        private PresentationEvent CreateConfirmDuplicateObjectsEvent(DiagramDesignerEvent dev, PresentationEvent ev, AlfaRefArray dupRefs)
        {
            // Builds the prompt shown when selected instances are already on the diagram. It also
            // switches the state to ConfirmDuplicate, the step the AddObjects branch of
            // CompletePresentationDiagramAction resumes from.
            DiagramDesignerEventState devState = GetEventState(dev);

            string strMessage = "";
            // For a single duplicate, the text also tells whether the existing node is hidden. Two
            // or more duplicates always get the plural message, without the hidden check.
            if (dupRefs.Count == 1)
            {
                strMessage = AlfaCore.Tr.Translate("The instance is already included in the diagram") + ".";
                AlfaDiagramNode AlfaDiagramNode = (AlfaDiagramNode)designerDiagram.FindNode(dupRefs[0]);
                if ((AlfaDiagramNode != null) && (!AlfaDiagramNode.Visible))
                {
                    strMessage = AlfaCore.Tr.Translate("The object is already in the diagram but it has been hidden by another user") + ".";
                }
                strMessage += "\r\n" + AlfaCore.Tr.Translate("Would you like to add it again?");
            }
            else
            {
                strMessage = AlfaCore.Tr.Translate("The instances have already been included in the diagram.") + "\r\n" + AlfaCore.Tr.Translate("Would you like to add them again?");
            }

            devState.Current = "ConfirmDuplicate";
            return CreateConfirmationEvent(ev, dev, strMessage);
        }

        /// <summary>
        /// Create confirmation event.
        /// </summary>
        /// <param name="ev"> Presentation event </param>
        /// <param name="dev"> Diagram event </param>
        /// <param name="aMsg"> The confirmation message. </param>
        /// <returns> The created event. </returns>
        private PresentationEvent CreateConfirmationEvent(PresentationEvent ev, DiagramDesignerEvent dev, string aMsg)
        {
            // A missing ActionInfo gets a placeholder action with an empty button, because
            // InjectPendingCompleteEvent and the lines below read ev.ActionInfo.Button.
            if (ev.ActionInfo == null)
            {
                ev.ActionInfo = new AlfaActionInfo("None", ButtonOperation.None);
                ev.ActionInfo.Button = new AlfaButton();
            }

            // The pending completion is cloned from ev before ev is turned into a confirmation
            // Action below.
            InjectPendingCompleteEvent(ev, dev, ev.ActionInfo.Button);

            ev.Type = PresentationEventType.Action;
            ev.SubType = ButtonOperation.Action;
            ev.ActionInfo.ShowConfirmation = true;
            ev.ActionInfo.SetOperation(ButtonOperation.Action);
            ev.Message = aMsg;
            DiagramDesignerEventState devState = GetEventState(dev);
            // Confirmed is reset so that a value left from an earlier step cannot pass as this
            // confirmation's answer. The state itself is handed over as the action argument.
            devState.Confirmed = false;
            ev.ActionInfo.Argument = devState;
            return ev;
        }


        /// <summary>
        /// Create the event which creates a copy of one object.
        /// </summary>
        /// <param name="dev"> Diagram event </param>
        /// <param name="ev"> Presentation event </param>
        /// <param name="evObj"> The Diagram object for the action. </param>
        /// <param name="aSrcRef"> The reference to the source object. </param>
        /// <returns> New presentation event for the action. </returns>
        private PresentationEvent CreateEventForCreateAsCopyOneObject(DiagramDesignerEvent dev, PresentationEvent ev, AlfaDiagramObject evObj, AlfaReference aSrcRef)
        {
            // EditAfterDuplicate makes the CreateAsCopy branch of
            // CompletePresentationDiagramAction handle the event that returns after the copy has
            // been created and edited.
            DiagramDesignerEventState devState = GetEventState(dev);
            devState.Current = "EditAfterDuplicate";

            // The new button is a copy of the incoming one, retargeted to a system CreateAsCopy
            // action. The pending completion still receives the original button, because
            // InjectPendingCompleteEvent is called before ActionInfo is replaced.
            var eventButton = new AlfaButton(ev.ActionInfo.Button);
            eventButton.ApplyTo = "System";
            eventButton.Operation = ButtonOperation.CreateAsCopy;
            InjectPendingCompleteEvent(ev, dev, ev.ActionInfo.Button);

            ev.ActionInfo = new AlfaActionInfo(eventButton);

            ev.Type = PresentationEventType.Action;
            ev.SubType = ButtonOperation.CreateAsCopy;
            ev.ActionInfo.Reference = aSrcRef;
            ev.ActionInfo.Argument = evObj;
            return ev;
        }

        /// <summary>
        /// Turns e into the carrier of an interactive step and attaches a DiagramAction_Complete
        /// clone as its pending event. The two are linked both ways: e.PendingEvent is the clone
        /// and the clone's NextEvent is e. This is how CompletePresentationDiagramAction later
        /// finds the event holding the user's answer, selected references or wizard type. The clone
        /// carries dev and actButton in its ActionInfo. Callers in this handler ignore the returned
        /// clone.
        /// </summary>
        private PresentationEvent InjectPendingCompleteEvent(PresentationEvent e, DiagramDesignerEvent dev, AlfaButton actButton)
        {
            PresentationEvent pend = new PresentationEvent(e);
            e.Sender = GetPresentationObject(designerDiagram);
            e.SenderId = e.Sender.Id;
            e.PendingEvent = pend;
            pend.NextEvent = e;
            pend.Sender = e.Sender;
            // Cleared so that SetDiagramEventIntoPresentationEvent builds a new ActionInfo for the
            // clone, instead of writing into whatever ActionInfo the copy constructor gave it.
            pend.ActionInfo = null;
            pend.BaseType = PresentationEventType.DiagramAction_Complete;
            pend.Type = PresentationEventType.DiagramAction_Complete;
            SetDiagramEventIntoPresentationEvent(pend, dev, actButton);
            return pend;

        }

        /// <summary>
        /// Copy custom diagram event information into presentation event.
        /// </summary>
        /// <param name="e"> Target presentation event </param>
        /// <param name="dev"> Diagram event </param>
        private void SetDiagramEventIntoPresentationEvent(PresentationEvent e, DiagramDesignerEvent dev, AlfaButton actButton)
        {
            // Puts dev into ActionInfo.Argument, which CompletePresentationDiagramAction requires;
            // without a DiagramDesignerEvent there, that method returns the event untouched. A
            // null button is replaced by an empty one, so later reads of ActionInfo.Button find an
            // object.
            if (e.ActionInfo == null)
            {
                e.ActionInfo = new AlfaActionInfo();
            }

            if (actButton == null)
            {
                actButton = new AlfaButton();
            }

            e.ActionInfo.Argument = dev;
            e.ActionInfo.Button = actButton;
        }

        /// <summary>
        /// Returns the state attached to dev, creating and attaching one on first use. Because dev
        /// travels inside ActionInfo.Argument between the prepare and complete phases, both phases
        /// see the same Current, Confirmed, Refs and ActionObject values.
        /// </summary>
        private DiagramDesignerEventState GetEventState(DiagramDesignerEvent dev)
        {
            DiagramDesignerEventState devState = dev.State as DiagramDesignerEventState;
            if (devState == null)
            {
                devState = new DiagramDesignerEventState();
                dev.State = devState;
            }
            return devState;
        }
        /// <summary>
        /// Finishes the designer actions in the events.
        /// </summary>
        /// <param name="ev"> The presentation event </param>
        /// <returns> The created event </returns>
        private PresentationEvent CompletePresentationDiagramAction(PresentationEvent ev)
        {
            // Second phase of a designer action. Result is cleared and the type is reset. The
            // method then dispatches on dev.Type and, within a type, on devState.Current, the step
            // name recorded by the first phase.
            ev.Type = PresentationEventType.DiagramAction_Complete;
            ev.Result = "";

            // Without a designer event in the argument there is nothing to complete, so ev itself
            // is returned. Both callers treat any non-null return as a follow-up event.
            DiagramDesignerEvent dev = ev.ActionInfo.Argument as DiagramDesignerEvent;
            if (dev == null)
            {
                return ev;
            }
            DiagramDesignerEventState devState = GetEventState(dev);
            // NextEvent is the event that carried the interactive step: the confirmation result,
            // the references selected in RefBlock, or the wizard type. It is detached here so it
            // is read only once.
            PresentationEvent pendEv = ev.NextEvent;
            ev.NextEvent = null;
            List<DCommand> dCmds = null;
            // GetDiagramEngine throws for an unsupported engine before any step runs.
            DiagramBaseEngine engine = GetDiagramEngine(designerDiagram);
            string st = dev.Type;
            switch (st)
            {
                // Closing the designer. result starts true when the client sent "ok" or the
                // diagram was saved earlier. In the ExitOrSave step, Confirmed triggers a re-check
                // for concurrent changes, which may return a ConfirmSave prompt instead of saving.
                // In the ConfirmSave step, the diagram is saved only when confirmed. Example:
                // ExitOrSave, Confirmed true and no newer stored timestamp, so the diagram is
                // saved and an ok action_complete is added.
                case "CloseDesigner":
                    {
                        bool bSave = false;
                        bool result = false;
                        if ((dev.Result == "ok") || updatedDiagramSaved)
                        {
                            result = true;
                        }
                        // pendEv is reused for the optional concurrency prompt. An action_complete
                        // is created only when no such prompt is returned.
                        pendEv = null;
                        switch (devState.Current)
                        {
                            case "ExitOrSave":
                                if (!devState.Confirmed)
                                {
                                    break;
                                }
                                pendEv = PreparePresentationEventToConfirmSave(ev, dev);
                                if (pendEv != null)
                                {
                                    break;
                                }
                                bSave = true;
                                break;

                            case "ConfirmSave":
                                bSave = devState.Confirmed;
                                break;
                        }
                        if (bSave)
                        {
                            SaveDiagram(ev, dev);
                            result = true;
                        }
                        if (pendEv == null)
                        {
                            CreateActionResponseModel(ev, CreateDesignerEvent(dev.Type), result, "");
                        }
                        return pendEv;
                    }

                // Saving. After a ConfirmSave prompt the answer decides; any other step name saves
                // without asking.
                case "Save":
                    {
                        bool bOk = true;
                        switch (devState.Current)
                        {
                            case "ConfirmSave":
                                bOk = devState.Confirmed;
                                break;
                        }
                        if (bOk)
                        {
                            SaveDiagram(ev, dev);
                        }
                        CreateActionResponseModel(ev, CreateDesignerEvent(dev.Type), bOk, "");
                        return null;
                    }

                // Opens the work-in-progress version after the ConfirmLoad prompt. Success needs
                // both an empty warning and a graph. A missing newer-version reference yields an
                // empty warning and no graph, so the response is a cancel with an empty warning.
                case "OpenWorkInProgress":
                    {
                        DiagramDesignerEvent devResult = null;
                        string strWarn = "";
                        bool statusOk = devState.Confirmed;
                        if (statusOk)
                        {
                            var (warningMessage, graph) = CreateWorkInProgressDiagramModel(designerDiagram);
                            strWarn = warningMessage;
                            if (strWarn == "" && graph != null)
                            {
                                devResult = CreateDesignerEvent(dev.Type);
                                devResult.Diagram = graph;
                            }
                            else
                            {
                                statusOk = false;
                            }
                        }
                        if (devResult == null)
                        {
                            devResult = CreateDesignerEvent(dev.Type);
                        }

                        CreateActionResponseModel(ev, devResult, statusOk, strWarn);
                        return null;
                    }

                // All editing operations share one undo group. Each case sets statusChangesOk when
                // it changed the diagram, dbChanges when stored data changed, and addSelected when
                // the resulting selection must be reported. The finally block keeps or undoes the
                // group and builds the response from these flags.
                default:
                    {
                        bool addSelected = false;
                        bool statusChangesOk = false;
                        bool dbChanges = false;
                        designerDiagram.UndoManager.StartGroup();
                        try
                        {
                            st = dev.Type;
                            switch (st)
                            {
                                case "ExecuteCustomAction":
                                    statusChangesOk = ExecuteCustomActionInternal(dev.SubType);
                                    break;

                                // Link visibility works on the selection that HandleDiagramEvent
                                // rebuilt from the client's ids. An empty selection leaves
                                // statusChangesOk false, so the group is undone and the answer is
                                // cancel.
                                case "HideAssocLinks":
                                    if (designerDiagram.State.Selected.Count == 0)
                                    {
                                        break;
                                    }
                                    statusChangesOk = SetVisibilityOfAssociatedLinks(false);
                                    break;

                                case "ShowAssocLinks":
                                    if (designerDiagram.State.Selected.Count == 0)
                                    {
                                        break;
                                    }
                                    statusChangesOk = SetVisibilityOfAssociatedLinks(true);
                                    break;
                                // Objects hidden by a user are gathered first and then shown
                                // together, followed by a rescan of the designer diagram.
                                case "ShowAllHidden":
                                    {
                                        AlfaDiagramObjectArray restoredObjects = new AlfaDiagramObjectArray();
                                        for (int i = 0; i < designerDiagram.Objects.Count; i++)
                                        {
                                            AlfaDiagramObject el = designerDiagram.Objects[i];
                                            if (el.HiddenByUser)
                                            {
                                                restoredObjects.Add(el);
                                            }
                                        }
                                        // Show objects
                                        restoredObjects.ShowByUserCascade();
                                        engine.RescanDesignerDiagram();
                                        statusChangesOk = true;
                                    }
                                    break;

                                // Hides the selection together with its dependants and marks the
                                // diagram modified; no rescan follows.
                                case "HideSelected":
                                    if (designerDiagram.State.Selected.Count == 0)
                                    {
                                        break;
                                    }
                                    designerDiagram.State.Selected.HideByUserCascade();
                                    designerDiagram.Modified = true;
                                    statusChangesOk = true;
                                    break;

                                // The four options editors apply values only when the user
                                // confirmed the editor. An unconfirmed editor ends as cancel, with
                                // the group undone.
                                case "EditPoolSettings":
                                    if (!devState.Confirmed)
                                    {
                                        break;
                                    }
                                    statusChangesOk = SetPoolSettingsInternal(dev);
                                    break;

                                case "EditFontProperties":
                                    if (!devState.Confirmed)
                                    {
                                        break;
                                    }
                                    statusChangesOk = SetFontPropertiesInternal(dev);
                                    break;

                                case "EditFillColor":
                                    if (!devState.Confirmed)
                                    {
                                        break;
                                    }
                                    statusChangesOk = SetBrushInternal(dev);
                                    break;

                                case "EditOutlineColor":
                                    if (!devState.Confirmed)
                                    {
                                        break;
                                    }
                                    statusChangesOk = SetOutlineColorInternal(dev);
                                    break;

                                // Needs the Select step set by PreparePresentationEvent and at
                                // least one reference picked in the selector. The first picked
                                // reference becomes the navigation diagram of the first selected
                                // object. The command is executed and then added to the undo
                                // group, so it is part of this action's commands.
                                case "AttachNavigationDiagram":
                                    {
                                        if (
                                            (devState.Current != "Select")
                                            || (pendEv == null)
                                            || (pendEv.ActionInfo?.RefBlock?.Count ?? 0) <= 0)
                                        {
                                            break;
                                        }
                                        AlfaRefArray newDiagramRefs = pendEv.ActionInfo.RefBlock;
                                        devState.Refs = newDiagramRefs;
                                        AlfaReference diagramRef = devState.Refs[0];
                                        AlfaDiagramObject aDiagramObj = designerDiagram.State.Selected[0];
                                        AlfaDiagramCommand cmd = new AlfaDiagramCommandNavigationDiagram(designerDiagram, aDiagramObj, diagramRef);
                                        cmd.Execute();
                                        designerDiagram.UndoManager.AddCommand(cmd);
                                        designerDiagram.Modified = true;
                                        statusChangesOk = true;
                                        break;

                                    }
                                // Detaching reuses the navigation command with an empty reference
                                // on the first selected object.
                                case "DetachNavigationDiagram":
                                    {
                                        if (designerDiagram.State.Selected.Count == 0)
                                        {
                                            break;
                                        }
                                        AlfaDiagramObject aDiagramObj = designerDiagram.State.Selected[0];
                                        AlfaDiagramCommand cmd = new AlfaDiagramCommandNavigationDiagram(designerDiagram, aDiagramObj, AlfaReference.Empty);
                                        cmd.Execute();
                                        designerDiagram.UndoManager.AddCommand(cmd);
                                        designerDiagram.Modified = true;
                                        statusChangesOk = true;
                                        break;
                                    }
                                // The ConfirmUpdate prompt comes from HandleDiagramEvent; only its
                                // answer is checked here.
                                case "UpdateAllSubordinatesRec":
                                    {
                                        if (!devState.Confirmed)
                                        {
                                            break;
                                        }
                                        UpdateAllSubordinatesRecursively(dev);
                                        statusChangesOk = true;
                                        break;
                                    }
                                case "UpdateAllSubordinates":
                                    {
                                        if (!devState.Confirmed)
                                        {
                                            break;
                                        }
                                        UpdateAllSubordinates(dev);
                                        statusChangesOk = true;
                                        break;
                                    }
                                case "Rescan":
                                    engine.RescanDesignerDiagram();
                                    statusChangesOk = true;
                                    break;

                                // Two steps. In Select, each picked reference is looked up among
                                // the group items of the first selected node, and any hit produces
                                // a ConfirmSkip prompt; the text changes when a found item is
                                // hidden. In ConfirmSkip, the add proceeds only when the returned
                                // event's Result is "ok" or "yes". Example: three picked
                                // references, one of them already visible in the group, so the
                                // prompt says some objects are already on the diagram.
                                case "AddSubordinates":
                                    {
                                        string current = devState.Current;
                                        switch (current)
                                        {
                                            case "Select":
                                                {
                                                    if (
                                                        (pendEv == null)
                                                        || (pendEv.ActionInfo?.RefBlock?.Count ?? 0) <= 0)
                                                    {
                                                        break;
                                                    }
                                                    AlfaRefArray selRefs = pendEv.ActionInfo.RefBlock;
                                                    devState.Refs = selRefs;
                                                    AlfaDiagramObject jDiagram = designerDiagram.State.Selected[0];
                                                    bool dupFound = false;
                                                    bool critical = true;
                                                    for (int i = 0; i < selRefs.Count; i++)
                                                    {
                                                        AlfaDiagramObject fnd = (AlfaDiagramObject)jDiagram.Group.FindByObjRef(selRefs[i]);
                                                        if (fnd != null)
                                                        {
                                                            dupFound = true;
                                                            if (!fnd.Visible)
                                                            {
                                                                critical = false;
                                                            }
                                                        }
                                                    }
                                                    if (dupFound)
                                                    {
                                                        string strMessage = AlfaCore.Tr.Translate("Some objects are already on diagram") + ".";
                                                        if (!critical)
                                                        {
                                                            strMessage = AlfaCore.Tr.Translate("Some objects are already in the diagram but they have been hidden by another user") + ".";
                                                        }
                                                        strMessage += "\r\n" + AlfaCore.Tr.Translate("Proceed anyway?");
                                                        devState.Current = "ConfirmSkip";
                                                        // Returning from inside the try still runs the
                                                        // finally block. The empty undo group is undone and
                                                        // a cancel action_complete is added to ev next to
                                                        // the prompt. The state is kept, because only a
                                                        // successful run clears it.
                                                        return CreateConfirmationEvent(ev, dev, strMessage);
                                                    }
                                                    statusChangesOk = AddSubordinatesInternal(dev);
                                                    break;
                                                }
                                            case "ConfirmSkip":
                                                if (
                                                    (pendEv == null)
                                                    || string.IsNullOrEmpty(pendEv.Result)
                                                    || ((pendEv.Result != "ok") && (pendEv.Result != "yes")))
                                                {
                                                    break;
                                                }
                                                statusChangesOk = AddSubordinatesInternal(dev);
                                                break;
                                        }
                                        break;
                                    }
                                // Substitution walks through up to three steps. Select takes the
                                // first picked reference. If IsOutsideOfNodeGroup reports true,
                                // the user is asked ConfirmGroup; otherwise an existing node for
                                // the reference leads to ConfirmDuplication; otherwise the node is
                                // substituted at once. ConfirmGroup turns the answer into
                                // RemoveFromGroup and then repeats the duplicate check.
                                // ConfirmDuplication substitutes only when confirmed.
                                case "Substitute":
                                    {
                                        string current2 = devState.Current;
                                        switch (current2)
                                        {
                                            case "Select":
                                                {
                                                    if (
                                                        (pendEv == null)
                                                        || (pendEv.ActionInfo?.RefBlock?.Count ?? 0) <= 0)
                                                    {
                                                        break;
                                                    }
                                                    AlfaRefArray selRefs = pendEv.ActionInfo.RefBlock;
                                                    devState.Refs = selRefs;
                                                    AlfaReference ref1 = devState.Refs[0];
                                                    AlfaDiagramObject jDiagram = designerDiagram.State.Selected[0];
                                                    if (engine.IsOutsideOfNodeGroup(jDiagram, ref1))
                                                    {
                                                        string strMessage = AlfaCore.Tr.Translate("The selected object is not part of a group.") + "\r\n" + AlfaCore.Tr.Translate("Would you like to substitute it?");
                                                        devState.Current = "ConfirmGroup";
                                                        return CreateConfirmationEvent(ev, dev, strMessage);
                                                    }
                                                    AlfaDiagramNode jOther = (AlfaDiagramNode)designerDiagram.FindNode(ref1);
                                                    if (jOther != null)
                                                    {
                                                        string strMessage = AlfaCore.Tr.Translate("The instance is already included in the diagram") + ".";
                                                        if (!jOther.Visible)
                                                        {
                                                            strMessage = AlfaCore.Tr.Translate("The object is already in the diagram but it has been hidden by another user") + ".";
                                                        }
                                                        strMessage += "\r\n" + AlfaCore.Tr.Translate("Would you like to add it again?");
                                                        devState.Current = "ConfirmDuplication";
                                                        return CreateConfirmationEvent(ev, dev, strMessage);
                                                    }
                                                    statusChangesOk = SubstituteNodeInternal(dev);
                                                    break;
                                                }
                                            case "ConfirmGroup":
                                                {
                                                    devState.RemoveFromGroup = false;
                                                    if (devState.Confirmed)
                                                    {
                                                        devState.RemoveFromGroup = true;
                                                    }
                                                    AlfaReference ref2 = devState.Refs[0];
                                                    AlfaDiagramNode jOther2 = (AlfaDiagramNode)designerDiagram.FindNode(ref2);
                                                    if (jOther2 != null)
                                                    {
                                                        string strMessage = AlfaCore.Tr.Translate("The instance is already included in the diagram") + ".";
                                                        if (!jOther2.Visible)
                                                        {
                                                            strMessage = AlfaCore.Tr.Translate("The object is already in the diagram but it has been hidden by another user") + ".";
                                                        }
                                                        strMessage += "\r\n" + AlfaCore.Tr.Translate("Would you like to add it again?");
                                                        devState.Current = "ConfirmDuplication";
                                                        return CreateConfirmationEvent(ev, dev, strMessage);
                                                    }
                                                    statusChangesOk = SubstituteNodeInternal(dev);
                                                    break;
                                                }

                                            case "ConfirmDuplication":
                                                if (!devState.Confirmed)
                                                {
                                                    break;
                                                }
                                                statusChangesOk = SubstituteNodeInternal(dev);
                                                break;
                                        }
                                        break;
                                    }
                                // Confirmed is set either directly by HandleDiagramEvent, when no
                                // semantic warning applies, or by the answer to the ConfirmMove
                                // prompt. EndMoveInternal reports whether stored data changed.
                                case "Move":
                                    if (!devState.Confirmed)
                                    {
                                        break;
                                    }
                                    dbChanges = EndMoveInternal(dev, dev.Commands);
                                    statusChangesOk = true;
                                    break;

                                // Pasting needs no confirmation. The pasted objects become the
                                // selection, which addSelected reports back.
                                case "Paste":
                                    statusChangesOk = CreatePastedObjects(dev);
                                    addSelected = true;
                                    break;

                                // Deletion runs only after the ConfirmDelete prompt and removes
                                // stored data as well as graphics.
                                case "Delete":
                                    if (!devState.Confirmed)
                                    {
                                        break;
                                    }
                                    dbChanges = RemoveObjects(ev, dev, false);
                                    addSelected = true;
                                    statusChangesOk = true;
                                    break;

                                // Cut serializes the selection to the clipboard first, then
                                // removes only the graphics, without calling the engine's
                                // DeleteDesignerObject.
                                case "Cut":
                                    CreateClipInfo(dev);
                                    RemoveObjects(ev, dev, true);
                                    dev.PasteAvailable = IsPasteAvailable();
                                    addSelected = true;
                                    statusChangesOk = true;
                                    break;

                                // Runs only after the edit action actually executed. For a
                                // confirmed change-comment edit, the comment is read from the
                                // context value CHANGE_COMMENT of the diagram reference. In every
                                // executed case the diagram is rescanned unless it is in layout
                                // mode, and the action counts as a stored-data change.
                                case "Edit":
                                    if (!devState.ActionExecuted)
                                    {
                                        break;
                                    }
                                    if (devState.Confirmed)
                                    {
                                        if (devState.Current == "ChangeComment")
                                        {
                                            string comment = ms.Context.GetStrValue(designerDiagram.Reference, "CHANGE_COMMENT");
                                            designerDiagram.ChangeComment = comment;
                                        }
                                    }
                                    if (!designerDiagram.LayoutMode)
                                    {
                                        engine.RescanDesignerDiagram();
                                    }
                                    statusChangesOk = true;
                                    dbChanges = true;
                                    break;

                                case "GenerateDefObjects":
                                    if (!devState.Confirmed)
                                    {
                                        break;
                                    }
                                    statusChangesOk = GenerateDefObjectsInternal(dev);
                                    break;

                                case "GenerateNet":
                                    if (!devState.Confirmed)
                                    {
                                        break;
                                    }
                                    statusChangesOk = GenerateNetInternal(dev);
                                    break;

                                case "UpdateSubordinates":
                                    if (!devState.Confirmed)
                                    {
                                        break;
                                    }
                                    statusChangesOk = UpdateSubordinatesInternal(dev);
                                    break;

                                case "DiagramSettings":
                                    if (!devState.Confirmed)
                                    {
                                        break;
                                    }
                                    statusChangesOk = SetDiagramSettingsInternal(dev);
                                    break;

                                // Create continues according to the button operation that
                                // PreparePresentationEvent recorded in CreateOperation, not by the
                                // step name alone.
                                case "Create":
                                    {
                                        ButtonOperation buttonOperation = devState.CreateOperation;
                                        switch (buttonOperation)
                                        {
                                            // Plain creation after the create action ran. The new
                                            // instance reference comes from the prepared object
                                            // or, when that is empty, from the returned event. An
                                            // unconfirmed result still counts when the returned
                                            // event is a wizard show or close and the instance
                                            // exists in the model source.
                                            case ButtonOperation.Create:
                                                if (devState.ActionExecuted)
                                                {
                                                    bool confirmed = devState.Confirmed;
                                                    AlfaReference objRef = devState.ActionObject.ObjRef;
                                                    if (objRef.IsEmpty)
                                                    {
                                                        objRef = pendEv.ActionInfo.Reference;
                                                    }
                                                    if (!confirmed)
                                                    {
                                                        if (
                                                            (pendEv.Type == PresentationEventType.Wizard_Show)
                                                            || (pendEv.Type == PresentationEventType.Wizard_Close))
                                                        {
                                                            if (ModelSource.GetInstance(objRef) != null)
                                                            {
                                                                confirmed = true;
                                                            }
                                                        }
                                                    }
                                                    if (confirmed)
                                                    {
                                                        string parameters = ev.ActionInfo.Button.Parameters;
                                                        AlfaDiagramObject aDiagramObject = devState.ActionObject;
                                                        // An edge with at least two ports means a link, with
                                                        // port 0 as the source and port 1 as the target.
                                                        // CreateRelation handles the CreateRelation step,
                                                        // which is set for links without a link class;
                                                        // CreateClassConnection handles the others. Without
                                                        // such an edge, a node is created from the first
                                                        // client node.
                                                        if ((dev.Diagram?.Edges?.Count > 0) && (dev.Diagram.Ports.Count > 1))
                                                        {
                                                            DEdge jLink = dev.Diagram?.Edges[0];
                                                            DPort sourcePort = dev.Diagram?.Ports[0];
                                                            DPort targetPort = dev.Diagram?.Ports[1];
                                                            if (devState.Current == "CreateRelation")
                                                            {
                                                                CreateRelation(ev.ActionInfo.Button, jLink, sourcePort, targetPort, parameters, (AlfaDiagramLink)aDiagramObject);
                                                            }
                                                            else
                                                            {
                                                                CreateClassConnection(objRef, jLink, sourcePort, targetPort, parameters, (AlfaDiagramLink)aDiagramObject);
                                                            }
                                                        }
                                                        else
                                                        {
                                                            DNode jNode = dev.Diagram?.Nodes?[0];
                                                            CreateClassNode(jNode, objRef, parameters, pendEv);
                                                        }
                                                        dbChanges = true;
                                                        statusChangesOk = true;
                                                        addSelected = true;
                                                    }
                                                }
                                                break;
                                            // AddObjects reached through a selector. SelectBitmap
                                            // turns the first picked document into a bitmap node
                                            // at the client node's place. SelectObject adds the
                                            // picked instances as nodes and prompts through
                                            // ConfirmDuplicate when some are already shown, except
                                            // for the ChangeLegend source, which adds with
                                            // duplicates allowed. ConfirmDuplicate repeats the add
                                            // using the stored references, keeping duplicates only
                                            // when confirmed.
                                            case ButtonOperation.AddObjects:
                                                {
                                                    AlfaButton button = ev.ActionInfo.Button;
                                                    string parameters = button.Parameters;
                                                    string current3 = devState.Current;
                                                    switch (current3)
                                                    {
                                                        case "SelectBitmap":
                                                            {
                                                                if (
                                                                    (pendEv == null)
                                                                    || (pendEv.ActionInfo?.RefBlock?.Count ?? 0) <= 0)
                                                                {
                                                                    break;
                                                                }
                                                                AlfaRefArray selRefs = pendEv.ActionInfo?.RefBlock;
                                                                devState.Refs = selRefs;
                                                                if ((dev.Diagram is { } && dev.Diagram.Nodes?.Count > 0))
                                                                {
                                                                    DNode jNode = dev.Diagram?.Nodes[0];
                                                                    dbChanges = AddBitmapNode(jNode, selRefs[0]);
                                                                    addSelected = true;
                                                                    statusChangesOk = true;
                                                                }
                                                                break;
                                                            }
                                                        case "SelectObject":
                                                            {
                                                                if (
                                                                    (pendEv == null)
                                                                    || (pendEv.ActionInfo?.RefBlock?.Count ?? 0) <= 0)
                                                                {
                                                                    break;
                                                                }
                                                                AlfaRefArray selRefs = pendEv.ActionInfo?.RefBlock;
                                                                devState.Refs = selRefs;
                                                                if ((dev.Diagram?.Nodes?.Count > 0))
                                                                {
                                                                    if (parameters != "SystemItems:ChangeLegend")
                                                                    {
                                                                        // Duplicates are computed against the whole diagram
                                                                        // through the engine. Any duplicate stops here with
                                                                        // a prompt, and the add runs when the prompt
                                                                        // returns.
                                                                        AlfaRefArray dupRefs = engine.GetDuplicatedReferences(selRefs);
                                                                        if (dupRefs.Count > 0)
                                                                        {
                                                                            return CreateConfirmDuplicateObjectsEvent(dev, ev, dupRefs);
                                                                        }
                                                                        dbChanges = AddClassNodes(dev, button, selRefs, dupRefs, false);
                                                                        if (!designerDiagram.LayoutMode)
                                                                        {
                                                                            engine.RescanDesignerDiagram();
                                                                        }
                                                                    }
                                                                    else
                                                                    {
                                                                        AlfaRefArray dupRefs = new AlfaRefArray();
                                                                        dbChanges = AddClassNodes(dev, button, selRefs, dupRefs, true);
                                                                        if (!designerDiagram.LayoutMode)
                                                                        {
                                                                            engine.RescanDesignerDiagram();
                                                                        }
                                                                    }
                                                                }
                                                                addSelected = true;
                                                                statusChangesOk = true;
                                                                break;
                                                            }
                                                        case "ConfirmDuplicate":
                                                            {
                                                                bool bAddDup = devState.Confirmed;
                                                                AlfaRefArray selRefs = devState.Refs;
                                                                if ((dev.Diagram?.Nodes?.Count > 0))
                                                                {
                                                                    AlfaRefArray dupRefs = engine.GetDuplicatedReferences(selRefs);
                                                                    dbChanges = AddClassNodes(dev, button, selRefs, dupRefs, bAddDup);
                                                                    if (!designerDiagram.LayoutMode)
                                                                    {
                                                                        engine.RescanDesignerDiagram();
                                                                    }
                                                                }
                                                                addSelected = true;
                                                                statusChangesOk = true;
                                                                break;
                                                            }
                                                    }
                                                }
                                                break;
                                            // CreateAsCopy. A single picked reference on a button
                                            // with EditAfterCreate leads to a CreateAsCopy action
                                            // followed by editing, which is handled again in
                                            // EditAfterDuplicate. Otherwise the engine copies all
                                            // picked instances in one go.
                                            case ButtonOperation.CreateAsCopy:
                                                {
                                                    AlfaButton btn = ev.ActionInfo.Button;
                                                    string current3 = devState.Current;
                                                    switch (current3)
                                                    {
                                                        case "SelectObject":
                                                            {
                                                                if (
                                                                    (pendEv == null)
                                                                    || (pendEv.ActionInfo?.RefBlock?.Count ?? 0) <= 0)
                                                                {
                                                                    break;
                                                                }
                                                                AlfaRefArray selRefs = pendEv.ActionInfo?.RefBlock;
                                                                devState.Refs = selRefs;
                                                                if (selRefs.Count == 1 && btn.EditAfterCreate)
                                                                {
                                                                    return CreateEventForCreateAsCopyOneObject(dev, ev, devState.ActionObject, selRefs[0]);
                                                                }
                                                                dbChanges = CreateAsCopyClassNodes(dev, btn, selRefs);
                                                                if (!designerDiagram.LayoutMode)
                                                                {
                                                                    engine.RescanDesignerDiagram();
                                                                }
                                                                statusChangesOk = true;
                                                                break;
                                                            }
                                                        // Same confirmation rules as plain creation; the
                                                        // node's source name comes from the prepared action
                                                        // object. Unlike plain creation, the three flags are
                                                        // set even when the copy was not confirmed.
                                                        case "EditAfterDuplicate":
                                                            if (devState.ActionExecuted)
                                                            {
                                                                bool confirmed = devState.Confirmed;
                                                                AlfaReference objRef = devState.ActionObject.ObjRef;
                                                                if (objRef.IsEmpty)
                                                                {
                                                                    objRef = pendEv.ActionInfo.Reference;
                                                                }
                                                                if (!confirmed)
                                                                {
                                                                    if (
                                                                        (pendEv.Type == PresentationEventType.Wizard_Show)
                                                                        || (pendEv.Type == PresentationEventType.Wizard_Close))
                                                                    {
                                                                        if (ModelSource.GetInstance(objRef) != null)
                                                                        {
                                                                            confirmed = true;
                                                                        }
                                                                    }
                                                                }
                                                                if (confirmed)
                                                                {
                                                                    string sourceName = devState.ActionObject.Source;
                                                                    DNode jNode = dev.Diagram?.Nodes?[0];
                                                                    CreateClassNode(jNode, objRef, sourceName, pendEv);
                                                                }
                                                                dbChanges = true;
                                                                statusChangesOk = true;
                                                                addSelected = true;
                                                            }
                                                            break;
                                                    }
                                                }
                                                break;
                                        }
                                        break;
                                    }
                            }
                        }
                        finally
                        {
                            // Runs for every outcome of the editing switch, including early
                            // returns with a prompt. The group is closed. On failure it is undone;
                            // on success its commands are converted, shrunk and turned into the
                            // response graph, and a stored-data change also clears the undo
                            // manager and rebuilds the id hash. An action_complete with ok or
                            // cancel is always added.
                            List<DCommand> dcmds = new List<DCommand>();
                            AlfaDiagramUndoManager undo = designerDiagram.UndoManager;
                            undo.CloseGroup();
                            DiagramDesignerEvent result = CreateDesignerEvent(dev.Type);
                            if (!statusChangesOk)
                            {
                                undo.Undo();
                            }
                            else
                            {
                                // GetLastCommand is the group just closed; its commands are
                                // expanded into the flat dcmds list.
                                undo.CreateCommands(dcmds, undo.GetLastCommand());
                                if (dCmds != null)
                                {
                                    dcmds.InsertRange(0, dCmds);
                                }
                                undo.ShrinkResultCommandList(dcmds);

                                // Update id-s
                                designerDiagram.UpdateIdHash(dcmds);

                                // Create event with command
                                CreateEventDiagramCommands(result, dcmds, addSelected);
                                result.PasteAvailable = IsPasteAvailable();
                                result.DBChanged = dbChanges;
                                if (dbChanges)
                                {
                                    // The data reset 
                                    undo.Clear();
                                    designerDiagram.RecreateIdHash();
                                }
                                // Clearing the state means a later GetEventState on this event
                                // starts from a fresh state. Failed runs keep their state.
                                dev.State = null;

                                // Save the work in progress version if it is enabled for the diagram.
                                if (designerDiagram.Attributes.SaveWorkInProgress)
                                {
                                    // The work-in-progress copy is saved only after successful
                                    // edits, and only when the diagram attribute enables it.
                                    SaveWorkInProgress(dev);
                                }
                            }
                            CreateActionResponseModel(ev, result, statusChangesOk);
                        }
                        // Returning null tells the caller that no follow-up event is needed.
                        return null;
                    }
            }
        }

        /// <summary>
        /// Create designer event for a type of the event.
        /// </summary>
        /// <param name="devType"> Event type </param>
        /// <returns> Diagram event </returns>
        private DiagramDesignerEvent CreateDesignerEvent(string devType)
        {
            // Fresh designer event carrying only a type, used as the payload of action_complete
            // responses.
            DiagramDesignerEvent dev = new DiagramDesignerEvent();
            dev.Type = devType;
            return dev;
        }

        /// <summary>
        /// Creates response model for status action performed.
        /// </summary>
        /// <param name="dev"> Diagram event or command result </param>
        /// <param name="ev"> The entering event for response creation. </param>
        /// <param name="bResult"> Indicates that operation executed correctly. </param>
        /// <param name="statusMessage"> Additional designer information. </param>
        private void CreateActionResponseModel(PresentationEvent ev, DiagramDesignerEvent dev, bool bResult, string statusMessage = "")
        {
            // Every action answer has the command "action_complete", this designer's view id as
            // sender, a result of "ok" or "cancel", and a freshly computed paste flag that
            // overrides whatever the passed event carried. A null event is replaced by an empty
            // one.
            DiagramDesignerInteractionModel devResult = new DiagramDesignerInteractionModel();
            devResult.Command = "action_complete";
            devResult.Sender = designerViewId;
            devResult.Event = dev != null ? dev : new DiagramDesignerEvent();
            devResult.Event.Result = bResult ? "ok" : "cancel";
            devResult.Event.PasteAvailable = IsPasteAvailable();
            ev.ResponseParts.Add(devResult);
        }

        /// <summary>
        /// Create JSON data.
        /// </summary>
        /// <param name="dev"> Designer event. </param>
        /// <param name="cmds"> List of diagram designer commands. </param>
        /// <param name="bAddSelectedObjects"> Flag which marks that selected objects need to be returned to the designer </param>
        void CreateEventDiagramCommands(DiagramDesignerEvent dev, List<DCommand> cmds, bool bAddSelectedObjects)
        {
            // Fills the response event. With bAddSelectedObjects, the ids of the current selection
            // are attached. Each DCommand is then filtered: created or set objects are collected
            // once into a graph, objects created and removed within this batch are dropped, and
            // the kept commands are copied as DiagramDesignerCommand. Example: create 15 followed
            // by set 15 keeps the create command and one graph entry; the set is skipped because
            // 15 is already collected.
            if (bAddSelectedObjects)
            {
                if ((designerDiagram.State != null) && (designerDiagram.State.Selected.Count > 0))
                {
                    dev.RelativeIds = new List<int>();
                    foreach (AlfaDiagramObject jDiagram in designerDiagram.State.Selected)
                    {
                        dev.RelativeIds.Add(jDiagram.UniqueId);
                    }
                }
            }

            // With no commands, only the selection ids are set; neither Diagram nor Commands is
            // touched.
            if (cmds.Count == 0)
            {
                return;
            }

            // Computed once per batch, so creates and removes that cancel each other out are left
            // out of both the graph and the commands.
            var ignoredObjects = GetIgnoredObjects(cmds);


            // Create graph and its commands
            AlfaDiagramObjectArray objGraph = new AlfaDiagramObjectArray();
            Dictionary<string, string> objHash = new Dictionary<string, string>();
            List<DiagramDesignerCommand> objCmd = new List<DiagramDesignerCommand>();
            bool zOrderMove = false;
            for (int i = 0; i < cmds.Count; i++)
            {
                DCommand dCmd = (DCommand)cmds[i];

                bool skip = false;

                // A continue drops the command completely. Leaving the switch with skip still
                // false also drops it, which is what happens to unknown types and to set commands
                // without an object.
                switch (dCmd.type)
                {
                    case "create":
                        {
                            if (ignoredObjects.ContainsKey(dCmd.obj) || objHash.ContainsKey(dCmd.obj))
                                continue;

                            AlfaDiagramObject obj = dCmd.pObj;
                            objGraph.Add(obj);
                            objHash[dCmd.obj] = dCmd.obj;
                            skip = true;
                            break;
                        }
                    case "set":
                        {
                            if (ignoredObjects.ContainsKey(dCmd.obj) || objHash.ContainsKey(dCmd.obj))
                                continue;

                            AlfaDiagramObject obj = dCmd.pObj;
                            if (obj == null)
                                break;

                            // A set is also skipped when the object's own id string is already
                            // among the collected keys.
                            if (objHash.ContainsKey(obj.UniqueIdStr))
                                continue;

                            objGraph.Add(obj);
                            objHash[dCmd.obj] = dCmd.obj;
                            skip = true;
                            break;
                        }
                    // Attribute commands carry no object but mark a z-order change. That mark
                    // forces a graph to be built even when no object was collected.
                    case "attr":
                        {
                            skip = true;
                            zOrderMove = true;
                            break;
                        }
                    case "remove":
                        {
                            if (ignoredObjects.ContainsKey(dCmd.obj))
                                continue;

                            skip = true;
                            break;
                        }
                    // Port commands are keyed by nv rather than obj, matching how
                    // GetIgnoredObjects records ports.
                    case "rem_port":
                    case "create_port":
                        {
                            if (ignoredObjects.ContainsKey(dCmd.nv))
                                continue;

                            skip = true;
                            break;
                        }
                    case "hu":
                    case "text_attr":
                    case "pool_attr":
                    case "brush_attr":
                        skip = true;
                        break;
                }
                // Create designer command
                if (skip)
                {
                    DiagramDesignerCommand dColCmd = new DiagramDesignerCommand
                    {
                        Type = dCmd.type,
                        Obj = dCmd.obj,
                        OV = dCmd.ov,
                        NV = dCmd.nv,
                        Inv = dCmd.inv
                    };

                    objCmd.Add(dColCmd);
                }
            }
            // Create additional information if diagram is not empty or Z-level is changed
            if (objGraph.Count > 0 | zOrderMove)
            {
                var modelFactory = ms.ServiceProvider.GetRequiredService<DiagramModelFactory>();
                dev.Diagram = modelFactory.Create(designerDiagram, objGraph, loadedTemplates, DiagramModelFactory.BuildMode.DiagramDesignInteraction);
                AddLoadedTemplates(dev.Diagram);
            }
            // Commands is left unset when nothing was kept.
            if (objCmd.Count > 0)
            {
                dev.Commands = objCmd;
            }
        }

        /// <summary>
        /// Returns the ids of objects and ports that are both created and removed in the same
        /// command list. Creates are recorded as they appear, and a later remove or rem_port of a
        /// recorded id marks it ignored; a remove before the matching create does not count.
        /// Example: create 7, remove 7, remove 9 gives {7}; the removal of 9 stays because 9 was
        /// not created in this batch.
        /// </summary>
        Dictionary<string, string> GetIgnoredObjects(List<DCommand> cmds)
        {
            Dictionary<string, string> createdObjects = new Dictionary<string, string>();
            Dictionary<string, string> ignoredObjects = new Dictionary<string, string>();
            for (int i = 0; i < cmds.Count; i++)
            {
                DCommand dCmd = (DCommand)cmds[i];
                switch (dCmd.type)
                {

                    case "create":
                        {
                            if (createdObjects.ContainsKey(dCmd.obj))
                                continue;
                            createdObjects[dCmd.obj] = dCmd.obj;
                            break;
                        }
                    case "create_port":
                        {
                            if(createdObjects.ContainsKey(dCmd.nv))
                                continue;
                            createdObjects[dCmd.nv] = dCmd.nv;
                            break;
                        }
                    case "remove":
                        {
                            if (!createdObjects.ContainsKey(dCmd.obj))
                                continue;
                            ignoredObjects[dCmd.obj] = dCmd.obj;
                            break;
                        }
                    case "rem_port":
                        {
                            if (createdObjects.ContainsKey(dCmd.nv))
                            {
                                ignoredObjects[dCmd.nv] = dCmd.nv;
                            }
                            break;
                        }

                }
                
            }
            return ignoredObjects;
        }

        /// <summary>
        /// Save diagram.
        /// </summary>
        /// <param name="ev"> Presentation event </param>
        /// <param name="dev"> Diagram event </param>
        private void SaveDiagram(PresentationEvent ev, DiagramDesignerEvent dev)
        {
            // Stores the diagram through the diagram manager and records the save for
            // CloseDesigner.
            ms.DiagramManager.SaveRuntimeDiagram(designerDiagram, ms);
            updatedDiagramSaved = true;
        }
        /// <summary>
        /// Saving the diagram as work in progress version
        /// </summary>
        /// <param name="dev"> The diagram event </param>
         public void SaveWorkInProgress(DiagramDesignerEvent dev)
         {
             // Stores the work-in-progress copy and sets the passed event's result to "ok".
             ms.DiagramManager.SaveWorkInProgressDiagram(designerDiagram, ms);
             dev.Result = "ok";
         }

        /// <summary>
        /// Handle diagram events.
        /// </summary>
        /// <param name="dev"> Diagram designer event </param>
        /// <param name="ev"> Confirmation event </param>
        private HandleEventByTypesResult HandleDiagramEvent(DiagramDesignerEvent dev, PresentationEvent ev)
        {
            // First phase for a designer event. Selection-based operations rebuild the selection
            // from the client's ids and abort when none of them exists. Operations that need no
            // interaction call CompletePresentationDiagramAction directly and abort once it
            // returns null. Interactive operations call PreparePresentationEvent, which returns
            // null when nothing has to be asked. Continue leaves the rewritten ev for the manager.
            var ret = HandleEventByTypesResult.Continue;
            // Result is cleared so that an old value is not read as a confirmation answer later.
            ev.Result = "";

            string st = dev.Type;
            switch (st)
            {
                case "SaveWorkInProgress":
                    // Save the work in progress version of the diagram
                    SaveWorkInProgress(dev);
                    CreateActionResponseModel(ev, CreateDesignerEvent(dev.Type), true);
                    ret = HandleEventByTypesResult.AbortHandling;
                    break;

                // PreparePresentationEvent always returns a ConfirmLoad prompt for this type, so
                // handling continues.
                case "OpenWorkInProgress":
                    // Open the work in progress version of the diagram if it exist.
                    if (this.PreparePresentationEvent(ev, dev) == null)
                    {
                        ret = HandleEventByTypesResult.AbortHandling;
                    }

                    break;

                // With no prompt, the designer closes at once and the answer is built here. result
                // is computed before PreparePresentationEvent runs, so a save performed inside
                // that call does not change the answer of this request.
                case "CloseDesigner":
                    bool result = false;
                    if ((dev.Result == "ok") || updatedDiagramSaved)
                    {
                        result = true;
                    }
                    if (this.PreparePresentationEvent(ev, dev) == null)
                    {
                        CreateActionResponseModel(ev, CreateDesignerEvent(dev.Type), result);
                        ret = HandleEventByTypesResult.AbortHandling;
                    }
                    break;
                    
                // Non-interactive operations put dev into ev's ActionInfo and complete within the
                // same request.
                case "ExecuteCustomAction":
                    SetDiagramEventIntoPresentationEvent(ev,dev, null);
                    if (this.CompletePresentationDiagramAction(ev) == null)
                    {
                        ret = HandleEventByTypesResult.AbortHandling;
                    }
                    break;
                // Missing ids make this operation abort quietly, while several others such as
                // AddSubordinates, Copy, Delete and Edit throw and end as a message popup.
                case "HideAssocLinks":
                    if (dev.RelativeIds == null || dev.RelativeIds.Count == 0)
                    {
                        ret = HandleEventByTypesResult.AbortHandling;
                        break;
                    }
                    SetSelectionFromIds(dev.RelativeIds);
                    if (designerDiagram.State.Selected.Count == 0)
                    {
                        ret = HandleEventByTypesResult.AbortHandling;
                        break;
                    }
                    SetDiagramEventIntoPresentationEvent(ev,dev, null);
                    if (this.CompletePresentationDiagramAction(ev) == null)
                    {
                        ret = HandleEventByTypesResult.AbortHandling;
                    }
                    break;
                case "ShowAssocLinks":
                    if (dev.RelativeIds == null || dev.RelativeIds.Count == 0)
                    {
                        ret = HandleEventByTypesResult.AbortHandling;
                        break;
                    }
                    SetSelectionFromIds(dev.RelativeIds);
                    if (designerDiagram.State.Selected.Count == 0)
                    {
                        ret = HandleEventByTypesResult.AbortHandling;
                        break;
                    }

                    SetDiagramEventIntoPresentationEvent(ev,dev, null);
                    if (this.CompletePresentationDiagramAction(ev) == null)
                    {
                        ret = HandleEventByTypesResult.AbortHandling;
                    }
                    break;
                case "ShowAllHidden":
                    SetDiagramEventIntoPresentationEvent(ev, dev, null);
                    if (this.CompletePresentationDiagramAction(ev) == null)
                    {
                        ret = HandleEventByTypesResult.AbortHandling;
                    }
                    break;
                case "HideSelected":
                    if (dev.RelativeIds == null || dev.RelativeIds.Count == 0)
                    {
                        ret = HandleEventByTypesResult.AbortHandling;
                        break;
                    }
                    SetSelectionFromIds(dev.RelativeIds);
                    if (designerDiagram.State.Selected.Count == 0)
                    {
                        ret = HandleEventByTypesResult.AbortHandling;
                        break;
                    }

                    SetDiagramEventIntoPresentationEvent(ev,dev, null);
                    if (this.CompletePresentationDiagramAction(ev) == null)
                    {
                        ret = HandleEventByTypesResult.AbortHandling;
                    }
                    break;
                case "EditFontProperties":
                    if (dev.RelativeIds == null || dev.RelativeIds.Count == 0)
                    {
                        ret = HandleEventByTypesResult.AbortHandling;
                        break;
                    }
                    SetSelectionFromIds(dev.RelativeIds);
                    if (designerDiagram.State.Selected.Count == 0)
                    {
                        ret = HandleEventByTypesResult.AbortHandling;
                        break;
                    }
                    if (this.PreparePresentationEvent(ev, dev) == null)
                    {
                        ret = HandleEventByTypesResult.AbortHandling;
                    }

                    break;
                case "AttachNavigationDiagram":
                    if (dev.RelativeIds == null || dev.RelativeIds.Count == 0)
                    {
                        ret = HandleEventByTypesResult.AbortHandling;
                        break;
                    }
                    SetSelectionFromIds(dev.RelativeIds);
                    if (designerDiagram.State.Selected.Count == 0)
                    {
                        ret = HandleEventByTypesResult.AbortHandling;
                        break;
                    }
                    if (this.PreparePresentationEvent(ev, dev) == null)
                    {
                        ret = HandleEventByTypesResult.AbortHandling;
                    }

                    break;
                case "DetachNavigationDiagram":
                    if (dev.RelativeIds == null || dev.RelativeIds.Count == 0)
                    {
                        ret = HandleEventByTypesResult.AbortHandling;
                        break;
                    }
                    SetSelectionFromIds(dev.RelativeIds);
                    if (designerDiagram.State.Selected.Count == 0)
                    {
                        ret = HandleEventByTypesResult.AbortHandling;
                        break;
                    }
                    SetDiagramEventIntoPresentationEvent(ev,dev, null);
                    if (this.CompletePresentationDiagramAction(ev) == null)
                    {
                        ret = HandleEventByTypesResult.AbortHandling;
                    }

                    break;
                // Both update operations ask the same ConfirmUpdate question.
                // CreateConfirmationEvent returns the event it was given, which is never null
                // here, so handling always continues to the prompt.
                case "UpdateAllSubordinatesRec":
                case "UpdateAllSubordinates":
                {
                    DiagramDesignerEventState devState = GetEventState(dev);
                    devState.Current = "ConfirmUpdate";
                    string strMessage = AlfaCore.Tr.Translate("You are about to update the groups for all objects in the diagram.") + "\r\n" + AlfaCore.Tr.Translate("Would you like to continue?");
                    if (this.CreateConfirmationEvent(ev, dev, strMessage) == null)
                    {
                        ret = HandleEventByTypesResult.AbortHandling;
                    }
                    break;
                }
                case "AddSubordinates":
                    if (dev.RelativeIds == null || dev.RelativeIds.Count == 0)
                    {
                        throw new Exception(string.Format(AlfaCore.Tr.Translate("Invalid diagram event object for operation {0}."), dev.Type));
                    }
                    SetSelectionFromIds(dev.RelativeIds);
                    if (designerDiagram.State.Selected.Count == 0)
                    {
                        ret = HandleEventByTypesResult.AbortHandling;
                        break;
                    }
                    if (this.PreparePresentationEvent(ev, dev) == null)
                    {
                        ret = HandleEventByTypesResult.AbortHandling;
                    }

                    break;

                case "Rescan":
                    SetDiagramEventIntoPresentationEvent(ev,dev, null);
                    if (this.CompletePresentationDiagramAction(ev) == null)
                    {
                        ret = HandleEventByTypesResult.AbortHandling;
                    }
                    break;
                
                // Opens the first selected object in a new tab. The navigation link is authorized
                // through the login processor, and the call waits synchronously for the result. An
                // empty link just yields an empty response. The designer gets an ok
                // action_complete either way.
                case "Details":
                {
                    if (dev.RelativeIds == null || dev.RelativeIds.Count == 0)
                    {
                        ret = HandleEventByTypesResult.AbortHandling;
                        break;
                    }
                    SetSelectionFromIds(dev.RelativeIds);
                    if (designerDiagram.State.Selected.Count == 0)
                    {
                        ret = HandleEventByTypesResult.AbortHandling;
                        break;
                    }

                    string link = CreateObjectNavigationLink();
                    if (link.IsEmptyOrNull())
                    {
                        ev.ResponseParts.Add(EmptyResponseModel.Default);
                    }
                    else
                    {
                        var response = manager.BriritorServicesProvider.GetRequiredService<ILoginLogoutProcessor>().PassAuthorization(ev.SubSession, link).Result;
                        NavigateUrlModel navigationObject = NavigateUrlModelFactory.Create(response,
                            NavigationTargetOptions.NewTab);
                        ev.ResponseParts.Add(navigationObject);
                    }
                    CreateActionResponseModel(ev, CreateDesignerEvent(dev.Type), true);
                    ret = HandleEventByTypesResult.AbortHandling;
                }
                    break;
                case "Substitute":
                    if (dev.RelativeIds == null || dev.RelativeIds.Count == 0)
                    {
                        ret = HandleEventByTypesResult.AbortHandling;
                        break;
                    }
                    SetSelectionFromIds(dev.RelativeIds);
                    if (designerDiagram.State.Selected.Count == 0)
                    {
                        ret = HandleEventByTypesResult.AbortHandling;
                        break;
                    }
                    if (this.PreparePresentationEvent(ev, dev) == null)
                    {
                        ret = HandleEventByTypesResult.AbortHandling;
                    }

                    break;

                // Without a semantic-layout prompt, the move is confirmed automatically and
                // completed now. With one, the answer to the ConfirmMove prompt decides later.
                case "Move":
                {
                    if (this.PreparePresentationEvent(ev, dev) == null)
                    {
                        SetDiagramEventIntoPresentationEvent(ev,dev, null);
                        this.GetEventState(dev).Confirmed = true;
                        if (this.CompletePresentationDiagramAction(ev) == null)
                        {
                            ret = HandleEventByTypesResult.AbortHandling;
                        }
                    }
                }
                    break;
                // Copy only fills the clipboard, so it answers at once, with ok when the engine
                // produced a buffer.
                case "Copy":
                    {
                        if (dev.RelativeIds == null || dev.RelativeIds.Count == 0)
                        {
                            throw new Exception(string.Format(AlfaCore.Tr.Translate("Invalid diagram event object for operation {0}."), dev.Type));
                        }
                        SetSelectionFromIds(dev.RelativeIds);
                        if (designerDiagram.State.Selected.Count == 0)
                        {
                            ret = HandleEventByTypesResult.AbortHandling;
                            break;
                        }
                        bool ok = CreateClipInfo(dev);
                        CreateActionResponseModel(ev, CreateDesignerEvent(dev.Type), ok);
                        ret = HandleEventByTypesResult.AbortHandling;
                    }
                    break;
                case "Paste":
                    SetDiagramEventIntoPresentationEvent(ev,dev, null);
                    if (this.CompletePresentationDiagramAction(ev) == null)
                    {
                        ret = HandleEventByTypesResult.AbortHandling;
                    }
                    break;
                // For Delete, PreparePresentationEvent always returns the ConfirmDelete prompt.
                // For Cut it returns null, so Cut completes in this request without asking.
                case "Delete":
                case "Cut":
                {
                    if (dev.RelativeIds == null || dev.RelativeIds.Count == 0)
                    {
                        throw new Exception(string.Format(AlfaCore.Tr.Translate("Invalid diagram event object for operation {0}."), dev.Type));
                    }
                    SetSelectionFromIds(dev.RelativeIds);
                    if (designerDiagram.State.Selected.Count == 0)
                    {
                        ret = HandleEventByTypesResult.AbortHandling;
                        break;
                    }

                    if (this.PreparePresentationEvent(ev, dev) == null)
                    {
                        SetDiagramEventIntoPresentationEvent(ev,dev, null);
                        if (this.CompletePresentationDiagramAction(ev) == null)
                        {
                            ret = HandleEventByTypesResult.AbortHandling;
                        }
                    }
                }
                    break;

                // Without concurrent changes, the diagram is saved and answered here; otherwise
                // the ConfirmSave prompt continues.
                case "Save":
                    if (this.PreparePresentationEvent(ev, dev) == null)
                    {
                        SaveDiagram(ev, dev);
                        CreateActionResponseModel(ev, CreateDesignerEvent(dev.Type), true, "");
                        ret = HandleEventByTypesResult.AbortHandling;
                    }

                    break;
                // The exception needs both lists to be present and empty. A null Nodes or Edges
                // makes its comparison false, so such a graph passes on to
                // PreparePresentationEvent.
                case "Create":
                    if (dev.Diagram == null || (dev.Diagram.Nodes?.Count == 0 && dev.Diagram.Edges?.Count == 0))
                    {
                        throw new Exception(string.Format(AlfaCore.Tr.Translate("Invalid diagram event object for operation {0}."), dev.Type));
                    }
                    if (this.PreparePresentationEvent(ev, dev) == null)
                    {
                        ret = HandleEventByTypesResult.AbortHandling;
                    }

                    break;
                // Edit ends in an Edit or change-comment action. PreparePresentationEvent returns
                // null for objects without an editable class, and handling then aborts.
                case "Edit":
                    if (dev.RelativeIds == null || dev.RelativeIds.Count == 0)
                    {
                        throw new Exception(string.Format(AlfaCore.Tr.Translate("Invalid diagram event object for operation {0}."), dev.Type));
                    }
                    SetSelectionFromIds(dev.RelativeIds);
                    if (designerDiagram.State.Selected.Count == 0)
                    {
                        ret = HandleEventByTypesResult.AbortHandling;
                        break;
                    }
                    if (PreparePresentationEvent(ev, dev) == null)
                    {
                        ret = HandleEventByTypesResult.AbortHandling;
                    }
                    break;
                case "GenerateDefObjects":
                    if (this.PreparePresentationEvent(ev, dev) == null)
                    {
                        ret = HandleEventByTypesResult.AbortHandling;
                    }
                    break;
                case "GenerateNet":
                    if (dev.RelativeIds == null || dev.RelativeIds.Count == 0)
                    {
                        throw new Exception(string.Format(AlfaCore.Tr.Translate("Invalid diagram event object for operation {0}."), dev.Type));
                    }
                    SetSelectionFromIds(dev.RelativeIds);
                    if (designerDiagram.State.Selected.Count == 0)
                    {
                        ret = HandleEventByTypesResult.AbortHandling;
                        break;
                    }

                    if (this.PreparePresentationEvent(ev, dev) == null)
                    {
                        ret = HandleEventByTypesResult.AbortHandling;
                    }
                    break;
                case "UpdateSubordinates":
                    if (dev.RelativeIds == null || dev.RelativeIds.Count == 0)
                    {
                        throw new Exception(string.Format(AlfaCore.Tr.Translate("Invalid diagram event object for operation {0}."), dev.Type));
                    }
                    SetSelectionFromIds(dev.RelativeIds);
                    if (designerDiagram.State.Selected.Count == 0)
                    {
                        ret = HandleEventByTypesResult.AbortHandling;
                        break;
                    }
                    if (this.PreparePresentationEvent(ev, dev) == null)
                    {
                        ret = HandleEventByTypesResult.AbortHandling;
                    }
                    break;
                case "DiagramSettings":
                    if (this.PreparePresentationEvent(ev, dev) == null)
                    {
                        ret = HandleEventByTypesResult.AbortHandling;
                    }
                    break;
                case "EditFillColor":
                case "EditPoolSettings":
                case "EditOutlineColor":
                    if (dev.RelativeIds == null || dev.RelativeIds.Count == 0)
                    {
                        throw new Exception(string.Format(AlfaCore.Tr.Translate("Invalid diagram event object for operation {0}."), dev.Type));
                    }
                    SetSelectionFromIds(dev.RelativeIds);
                    if (designerDiagram.State.Selected.Count == 0)
                    {
                        ret = HandleEventByTypesResult.AbortHandling;
                        break;
                    }

                    if (PreparePresentationEvent(ev, dev) == null)
                    {
                        ret = HandleEventByTypesResult.AbortHandling;
                    }
                    break;
            }

            return ret;
        }

        /// <summary>
        /// Builds the interactive step for a designer event: a confirmation prompt, a selector, an
        /// editor or a create action. It returns null when nothing has to be asked, and the caller
        /// decides whether that means completing directly or aborting. The selector, editor and
        /// create paths inject the pending completion and record the step name and action object in
        /// the event state.
        /// </summary>
        private PresentationEvent PreparePresentationEvent(PresentationEvent ev, DiagramDesignerEvent dev)
        {
            AlfaPresentationDiagramEditor po = GetPresentationObject(designerDiagram);
            PresentationEvent pev = null;
            string st = dev.Type;
            switch (st)
            {
                case "OpenWorkInProgress":
                    string strMessage = AlfaCore.Tr.Translate("A more recent work-in-progress version of the diagram exists. Would you like to open this version?");
                    GetEventState(dev).Current = "ConfirmLoad";
                    return this.CreateConfirmationEvent(ev, dev, strMessage);

                // An unchanged diagram or a cancelled close needs no prompt. A "close" result asks
                // whether to save, under the ExitOrSave step. Any other result saves right away,
                // unless the concurrency check returns a ConfirmSave prompt.
                case "CloseDesigner":
                    if (dev.Arg == "unchanged")
                    {
                        // The diagram is unchanged.
                        return null;
                    }
                    if (dev.Result == "cancel")
                    {
                        // Close designer action is canceled.
                        return null;
                    }
                    if (dev.Result == "close")
                    {
                        // Create confirmation for save or lose changes
                        strMessage = AlfaCore.Tr.Translate("Diagram has been changed. Would you like to save changes?");
                        GetEventState(dev).Current = "ExitOrSave";
                        return this.CreateConfirmationEvent(ev, dev, strMessage);
                    }
                    pev = PreparePresentationEventToConfirmSave(ev, dev);
                    if (pev != null)
                    {
                        return pev;
                    }
                    SaveDiagram(ev, dev);
                    // Close diagram.
                    return null;

                // Opens a single-selection picker of USERPROJECT instances; the picked reference
                // is read in the Select step of CompletePresentationDiagramAction. When nothing is
                // selected, pev stays null.
                case "AttachNavigationDiagram":
                    {
                        if (designerDiagram.State.Selected.Count <= 0)
                        {
                            break;
                        }
                        pev = ev;
                        InjectPendingCompleteEvent(ev, dev, null);

                        AlfaDiagramNodeBase aDiagramObj = (AlfaDiagramNodeBase)designerDiagram.State.Selected[0];
                        DiagramDesignerEventState devState = GetEventState(dev);
                        devState.Current = "Select";
                        devState.ActionObject = aDiagramObj;
                        pev.Type = PresentationEventType.Action;
                        pev.SubType = ButtonOperation.SelectObjects;
                        pev.Sender = po;
                        AlfaButton button = new AlfaButton();
                        button.Name = "AttachNavigationDiagram";
                        button.Operation = ButtonOperation.SelectObjects;
                        button.Transaction = false;
                        button.ClassName = "USERPROJECT";
                        button.ObjectSelector = "";
                        button.MultiSelect = false;
                        button.ApplyTo = "BaseInstance";
                        pev.ActionInfo = new AlfaActionInfo(button);
                        pev.ActionInfo.Argument = aDiagramObj;
                        break;
                    }
                // Multi-selection picker restricted to the class of the first selected node's
                // definition.
                case "AddSubordinates":
                    {
                        if (designerDiagram.State.Selected.Count <= 0)
                        {
                            break;
                        }

                        pev = ev;
                        InjectPendingCompleteEvent(ev, dev, null);
                        AlfaDiagramNode aDiagramObj = (AlfaDiagramNode)designerDiagram.State.Selected[0];
                        DiagramDesignerEventState devState = GetEventState(dev);
                        devState.Current = "Select";
                        devState.ActionObject = aDiagramObj;
                        pev.Type = PresentationEventType.Action;
                        pev.SubType = ButtonOperation.SelectObjects;
                        pev.Sender = po;
                        AlfaButton button = new AlfaButton();
                        button.Name = "AddSubordinates";
                        button.Operation = ButtonOperation.SelectObjects;
                        button.Transaction = false;
                        button.ClassName = aDiagramObj.NodeDef.ClassName;
                        button.ObjectSelector = "";
                        button.MultiSelect = true;
                        button.ApplyTo = "SingleSelection";
                        pev.ActionInfo = new AlfaActionInfo(button);
                        pev.ActionInfo.Argument = aDiagramObj;
                        break;
                    }
                case "Substitute":
                    {
                        if (designerDiagram.State.Selected.Count <= 0)
                        {
                            break;
                        }

                        pev = ev;
                        InjectPendingCompleteEvent(ev, dev, null);
                        AlfaDiagramNode aDiagramObj = (AlfaDiagramNode)designerDiagram.State.Selected[0];
                        // A node without a definition borrows one from the diagram's substitutable
                        // shapes, looked up by its Source. Without a Source or a matching shape,
                        // the operation fails with an exception after the pending completion has
                        // already been injected.
                        if (aDiagramObj.NodeDef == null)
                        {
                            if (aDiagramObj.Source.IsEmptyOrNull())
                            {
                                throw new AlfaSolutionException(string.Format(AlfaCore.Tr.Translate("Invalid operation for the current node {0}"), ""));
                            }
                            // Find the shape in the description list
                            IAlfaDiagramObjectDescription jDef;
                            if (!designerDiagram.DiagramDef.SubstitutableShapes.TryGetValue(aDiagramObj.Source, out jDef))
                            {
                                throw new AlfaSolutionException(string.Format(AlfaCore.Tr.Translate("Invalid operation for the current node {0}"), "'" + aDiagramObj.Source + "'"));
                            }
                            aDiagramObj.NodeDef = (AlfaNodeDescription)jDef;
                        }
                        DiagramDesignerEventState devState = GetEventState(dev);
                        devState.Current = "Select";
                        devState.ActionObject = aDiagramObj;
                        pev.Type = PresentationEventType.Action;
                        pev.SubType = ButtonOperation.SelectObjects;
                        pev.Sender = po;
                        AlfaButton button = new AlfaButton();
                        button.Operation = ButtonOperation.SelectObjects;
                        button.Transaction = false;
                        button.ClassName = aDiagramObj.NodeDef.ClassName;
                        // The picker uses the definition's AddSelector and accepts one instance.
                        button.ObjectSelector = aDiagramObj.NodeDef.AddSelector;
                        button.MultiSelect = false;
                        button.ApplyTo = "BaseInstance";
                        pev.ActionInfo = new AlfaActionInfo(button);
                        pev.ActionInfo.Argument = aDiagramObj;
                        break;
                    }
                // With semantic-layout warnings on, the engine reports whether the move changes
                // semantics, and null means no change and no prompt. Otherwise the returned
                // message template, or a default text, has the first two tuple items filled in as
                // {0} and {1}. The result is shown as a ConfirmMove prompt.
                case "Move":
                    {
                        bool unattendedSemanticLayout = this.designerDiagram.Attributes.WarnOnSemanticLayoutChanges;
                        // Check movement if warnings on semantic layout changes are active
                        if (unattendedSemanticLayout)
                        {
                            var info = this.GetDiagramEngine(designerDiagram).GetMoveInfoOfSemanticChanges(dev.Commands);
                            if (info == null)
                                return null;


                            this.GetEventState(dev).Current = "ConfirmMove";
                            string strMoveMessage = info.Item3;
                            if(string.IsNullOrEmpty(strMoveMessage))
                            {
                                strMoveMessage = AlfaCore.Tr.Translate("The change in layout you are about to make will result in the '{0}' for the {1} to change.");
                            }
                            strMoveMessage = string.Format(strMoveMessage, info.Item1, info.Item2) +
                                         "\r\n" + AlfaCore.Tr.Translate(" Do you want to proceed?");
                            return this.CreateConfirmationEvent(ev, dev, strMoveMessage);
                        }
                        break;
                    }

                // Deletion always asks first.
                case "Delete":
                {
                    strMessage = AlfaCore.Tr.Translate("Would you like to remove the selected object(s) and applicable related objects?");
                    GetEventState(dev).Current = "ConfirmDelete";
                    return this.CreateConfirmationEvent(ev, dev, strMessage);
                }

                case "Save":
                    return PreparePresentationEventToConfirmSave(ev, dev);

                // The clicked toolbar button is found by the id sent in the payload. The pending
                // completion is injected even when no button matches; in that case the event is
                // returned as a Create action with no step recorded.
                case "Create":
                    {
                        string buttonId = ev.EventPayload["button"].Value<string>();

                        AlfaButton bt = po.FindButtonById(buttonId);
                        pev = ev;
                        InjectPendingCompleteEvent(ev, dev, bt);
                        pev.Type = PresentationEventType.Action;
                        pev.SubType = ButtonOperation.Create;
                        if (bt == null)
                        {
                            break;
                        }

                        DiagramDesignerEventState devState = GetEventState(dev);
                        devState.Current = "AppAction";
                        pev.ActionInfo = new AlfaActionInfo(bt);
                        pev.SubType = bt.Operation;
                        pev.Sender = po;
                        // CreateOperation is the value the Create branch of
                        // CompletePresentationDiagramAction switches on.
                        devState.CreateOperation = pev.SubType;
                        if (dev.Diagram?.Edges?.Count > 0 && dev.Diagram?.Ports?.Count > 1)
                        {
                            DEdge jLink = dev.Diagram?.Edges[0];
                            DPort sourcePort = dev.Diagram?.Ports[0];
                            DPort targetPort = dev.Diagram?.Ports[1];
                            // A false result from the link or node preparation means the action
                            // was already completed or cannot be prepared, so null is returned and
                            // the caller aborts.
                            if (!PreparePresentationEventForCreateLink(pev, devState, jLink, sourcePort, targetPort,
                                    ev.ActionInfo.Button))
                            {
                                return null;
                            }
                        }
                        else
                        {
                            if (dev.Diagram?.Nodes?.Count > 0)
                            {
                                DNode jNode = dev.Diagram?.Nodes[0];
                                if (!PreparePresentationEventForCreateNode(pev, devState, jNode, bt))
                                {
                                    return null;
                                }
                            }
                        }

                    }
                    break;

                // Editing the first selected object needs a reference, a known class, and either
                // engine permission or the change-comment case, and it is refused in show or
                // layout mode. A ChangeLegend user item is edited through the DD_ChangeComment
                // view under the ChangeComment step, which the Edit completion reads back.
                case "Edit":
                    if (designerDiagram.State.Selected.Count == 0)
                    {
                        return null;
                    }
                    AlfaDiagramObject aDiagramObj2 = designerDiagram.State.Selected[0];
                    if (aDiagramObj2.ObjRef.IsEmpty)
                    {
                        break;
                    }
                    AlfaClass jClass = ModelSource.FindClassById(aDiagramObj2.ObjRef.ClassId);
                    if (jClass == null)
                    {
                        break;
                    }
                    bool commentChange = false;
                    /* check for special case of change comment on diagram
                     * instance should be DD_Diagram instance so we check class name of object
                     * class name of object shouldn't be applied to check from diagram because we will run into infinite loop for standard dd diagram */
                    if (aDiagramObj2 is AlfaDiagramUserItem && ((AlfaDiagramUserItem)aDiagramObj2).ItemSource == "SystemItems:ChangeLegend")
                    {
                        commentChange = true;
                    }

                    if ((!commentChange && !GetDiagramEngine(designerDiagram).CanEditObject(jClass))
                        || (designerDiagram.State.ShowMode || designerDiagram.LayoutMode))
                    {
                        break;
                    }
                    pev = ev;
                    InjectPendingCompleteEvent(ev, dev, null);
                    DiagramDesignerEventState devState2 = GetEventState(dev);
                    devState2.Current = "Edit";
                    devState2.ActionObject = aDiagramObj2;
                    pev.Type = PresentationEventType.Action;
                    pev.SubType = ButtonOperation.Edit;
                    pev.Sender = po;
                    AlfaButton button2 = new AlfaButton(jClass.Name);
                    button2.Operation = ButtonOperation.Edit;
                    pev.ActionInfo = new AlfaActionInfo(button2);
                    pev.ActionInfo.Reference = aDiagramObj2.ObjRef;
                    pev.ActionInfo.Argument = aDiagramObj2;
                    if (commentChange)
                    {
                        devState2.Current = "ChangeComment";
                        button2.View = "DD_ChangeComment";
                        pev.ActionInfo.View = button2.View;
                    }
                    break;
                    
                // Each options editor maps to an options class, and the editor view for each class
                // comes from _optionsClassToEditorMap. Generating default objects is refused in
                // show or layout mode.
                case "GenerateDefObjects":
                    if (designerDiagram.State.ShowMode || designerDiagram.LayoutMode)
                    {
                        break;
                    }
                    pev = PreparePresentationEventForOptionsEditor(ev, dev, "CntxGenerateDefaultObjects");
                    break;
                case "GenerateNet":
                    if (designerDiagram.State.Selected.Count == 0)
                    {
                        return null;
                    }
                    if (designerDiagram.State.ShowMode || designerDiagram.LayoutMode)
                    {
                        break;
                    }
                    pev = PreparePresentationEventForOptionsEditor(ev, dev, "CntxGenerateNetOptions");
                    break;
                case "UpdateSubordinates":
                    if (designerDiagram.State.Selected.Count == 0)
                    {
                        return null;
                    }
                    if (designerDiagram.State.ShowMode || designerDiagram.LayoutMode)
                    {
                        break;
                    }
                    pev = PreparePresentationEventForOptionsEditor(ev, dev, "CntxUpdateSubordinates");
                    break;
                case "DiagramSettings":
                    pev = PreparePresentationEventForOptionsEditor(ev, dev, "CntxDiagramSettings");
                    break;
                case "EditFontProperties":
                    if (designerDiagram.State.Selected.Count == 0)
                    {
                        return null;
                    }
                    pev = PreparePresentationEventForOptionsEditor(ev, dev, "CntxFontProperties");
                    break;
                case "EditOutlineColor":
                    if (designerDiagram.State.Selected.Count == 0)
                    {
                        return null;
                    }
                    pev = PreparePresentationEventForOptionsEditor(ev, dev, "CntxDDOutlineColor");
                    break;
                case "EditFillColor":
                    if (designerDiagram.State.Selected.Count == 0)
                    {
                        return null;
                    }
                    pev = PreparePresentationEventForOptionsEditor(ev, dev, "CntxDDFillColor");
                    break;
                case "EditPoolSettings":
                    if (designerDiagram.State.Selected.Count == 0)
                    {
                        return null;
                    }
                    pev = PreparePresentationEventForOptionsEditor(ev, dev, "CntxPoolSettings");
                    break;
            }
            return pev;
        }

        private PresentationEvent PreparePresentationEventToConfirmSave(PresentationEvent ev, DiagramDesignerEvent dev)
        {
            // Compares the diagram's stored timestamp with the one recorded when it was loaded; a
            // stored stamp of DateTime.MinValue skips the check. A difference of one second or
            // more produces a ConfirmSave prompt. Example: a stored stamp 0.7 s after the loaded
            // one saves silently, while 1.3 s after prompts; an earlier stored stamp gives a
            // negative difference and never prompts.
            DateTime dtLast = designerDiagram.DiagramManager.GetDiagramLastTimestamp(designerDiagram);
            if (dtLast != DateTime.MinValue)
            {
                if ((dtLast - designerDiagram.LastTimestamp).TotalSeconds >= 1)
                {
                    string strMessage = AlfaCore.Tr.Translate("You are attempting to save a diagram that another user has concurrently changed. If you save the diagram, the changes that they have made to the diagram may be overwritten.  Do you want to save the diagram?");
                    GetEventState(dev).Current = "ConfirmSave";
                    return CreateConfirmationEvent(ev, dev, strMessage);
                }
            }
            return null;
        }

        /// <summary>
        /// Create pending event for interactive options and properties editor.
        /// </summary>
        /// <param name="optionsClass"> Options model for editing </param>
        private PresentationEvent PreparePresentationEventForOptionsEditor(PresentationEvent ev, DiagramDesignerEvent dev, string optionsClass)
        {
            // Prepares an Edit action on a temporary options instance. The placeholder action
            // object gets the instance's reference, the instance is filled from the current
            // selection, and the completion later reads the same cached instance back. The editor
            // view comes from _optionsClassToEditorMap, whose indexer throws for a class name
            // missing from the map.
            AlfaPresentationDiagramEditor po = GetPresentationObject(designerDiagram);
            PresentationEvent pev = ev;
            InjectPendingCompleteEvent(ev, dev, null);
            po.Globals["DesignerDiagram"] = designerDiagram;
            // Set the ActionObject.
            DiagramDesignerEventState devState = GetEventState(dev);
            SetDefaultActionObject(devState);
            // Set options to the ActionObject
            AlfaInstance anInst = GetOptionsInstance(optionsClass, devState);
            // Set the object of the action to the options instance.
            devState.ActionObject.ObjRef = anInst.Reference;
            // Fill the options instance with the displayed current values.
            FillOptionsInstance(anInst, designerDiagram.State.Selected, dev.SubType);
            devState.Current = "EditOptions";
            pev.Type = PresentationEventType.Action;
            pev.SubType = ButtonOperation.Edit;
            pev.Sender = po;
            AlfaButton button = new AlfaButton(optionsClass);
            button.View = _optionsClassToEditorMap[optionsClass];
            button.Operation = ButtonOperation.Edit;
            pev.ActionInfo = new AlfaActionInfo(button);
            pev.ActionInfo.Reference = devState.ActionObject.ObjRef;
            pev.ActionInfo.Argument = devState.ActionObject;
            return pev;
        }

        /// <summary>
        /// Create pending event for the new node creation.
        /// </summary>
        private bool PreparePresentationEventForCreateNode(PresentationEvent pev, DiagramDesignerEventState devState, DNode jNode, AlfaButton aBtn)
        {
            // Returns true when pev is ready to run as an action. Bitmaps become a document picker
            // with a placeholder bitmap object. The ChangeLegend source completes at once and
            // returns false. Otherwise a node description is found from the button or its
            // parameters, the class and engine constraints are checked and throw on failure, and a
            // new user item placed from the client node becomes the action object.
            AlfaModelSource ms = ModelSource;
            AlfaButton newButton = null;
            if (aBtn.Name == "Bitmap")
            {
                newButton = new AlfaButton(aBtn);
                newButton.ApplyTo = "BaseInstance";
                newButton.ClassName = "ALFA_IDOCUMENT";
                newButton.MultiSelect = false;
                newButton.Operation = ButtonOperation.SelectObjects;
                newButton.Transaction = false;
                pev.SubType = ButtonOperation.SelectObjects;
                pev.ActionInfo = new AlfaActionInfo(newButton);
                // The placeholder bitmap uses owner 0; AddBitmapNode later creates the real bitmap
                // with the client node's id as owner.
                devState.ActionObject = designerDiagram.CreateObjectByName("Bitmap", 0);
                pev.ActionInfo.Argument = devState.ActionObject;
                devState.Current = "SelectBitmap";
                return true;
            }
            string strParams = aBtn.Parameters;
            // ChangeLegend skips the selector. The pending completion is detached and run now,
            // with the diagram's own reference as the only selected reference, under the
            // SelectObject step. Returning false makes PreparePresentationEvent return null.
            if (strParams == "SystemItems:ChangeLegend")
            {
                PresentationEvent pendEv = pev.PendingEvent;
                MibeNor.Model.Response.AlfaControlModels.Diagram.DiagramDesignerEvent dev = (MibeNor.Model.Response.AlfaControlModels.Diagram.DiagramDesignerEvent)pendEv.ActionInfo.Argument;
                pev.PendingEvent = null;

                SetDiagramEventIntoPresentationEvent(pev, dev, aBtn);
                PresentationEvent nextEvent = pendEv;
                // The roles are reversed here: pev itself is completed, and the detached clone
                // serves as its NextEvent, supplying the RefBlock that the SelectObject step
                // reads.
                pev.NextEvent = nextEvent;
                nextEvent.ActionInfo.RefBlock = new AlfaRefArray(designerDiagram.Reference);
                devState.Current = "SelectObject";
                CompletePresentationDiagramAction(pev);
                return false;
            }
            // The description lookup falls back from the button to its parameter string. Failing
            // both, a missing class, or a creation constraint raises an AlfaSolutionException,
            // which HandleEvent shows as a message.
            AlfaNodeDescription jDef = designerDiagram.Engine.GetNodeDescription(aBtn);
            {
                if (jDef == null)
                {
                    jDef = designerDiagram.Engine.GetNodeDescription(strParams);
                    if (jDef == null)
                    {
                        throw new AlfaSolutionException(string.Format(AlfaCore.Tr.Translate("A node '{0}' cannot be created."), strParams));
                    }
                }
                AlfaClass aClass = ms.FindClassByName(jDef.ClassName);
                if (aClass == null)
                {
                    throw new AlfaSolutionException(string.Format(AlfaCore.Tr.Translate("The node class has not been found '{0}'."), jDef.ClassName));
                }
                if (!GetDiagramEngine(designerDiagram).CreateNodeEnabled(aClass.Name))
                {
                    throw new AlfaSolutionException(string.Format(AlfaCore.Tr.Translate("A node '{0}' cannot be created by diagram designer constraints."), jDef.ClassName));
                }
                AlfaDiagramUserItem jNeu = designerDiagram.CreateNewUserItemObject();
                jNeu.NodeDef = jDef;
                jNeu.ItemSource = strParams;
                objectConverter.UpdateNode(jNeu, jNode);
                {
                    AlfaDRect DR = jNeu.OccupiedRectangle();
                    // The group owner is found from the rectangle the node occupies at the client
                    // position, and group-only items are checked against that owner.
                    jNeu.GroupOwner = GetDiagramEngine(designerDiagram).FindGroupOwner(jNeu, DR);
                    if (jDef.GroupItemOnly)
                    {
                        GetDiagramEngine(designerDiagram).CheckGroupItemCreation(aClass, jNeu.GroupOwner);
                    }
                }
                newButton = new AlfaButton(aBtn);
                // The engine may override the button's EditAfterCreate for this class.
                newButton.EditAfterCreate = GetDiagramEngine(designerDiagram).GetEditAfterCreateFlag(aClass.Name, newButton.EditAfterCreate);
                newButton.ApplyTo = "BaseInstance";
                
                    // AddObjects and CreateAsCopy buttons first open a selector, so they are
                    // rewritten to SelectObjects under the SelectObject step. CreateOperation
                    // keeps the original operation, so the completion still enters the AddObjects
                    // or CreateAsCopy branch. Other operations keep their type and the AppAction
                    // step.
                    if(newButton.Operation == ButtonOperation.AddObjects)
                    {
                        devState.Current = "SelectObject";
                        newButton.Operation = ButtonOperation.SelectObjects;
                        newButton.Transaction = false;
                        pev.SubType = ButtonOperation.SelectObjects;
                        if (newButton.ClassName == "")
                        {
                            if (jDef != null)
                            {
                                newButton.ClassName = jDef.ClassName;
                            }
                        }
                      }
                    else if(newButton.Operation == ButtonOperation.CreateAsCopy)
                    {
                        devState.Current = "SelectObject";
                        newButton.Operation = ButtonOperation.SelectObjects;
                        newButton.Transaction = false;
                        pev.SubType = ButtonOperation.SelectObjects;
                        // A CreateAsCopy selector lists SelectedClass when the button names one.
                        if (newButton.SelectedClass != "" && newButton.SelectedClass != null)
                        {
                            newButton.ClassName = newButton.SelectedClass;
                        }
                    }             
               
                pev.ActionInfo = new AlfaActionInfo(newButton);
                devState.ActionObject = jNeu;
                pev.ActionInfo.Argument = jNeu;
            }
            return true;
        }

        /// <summary>
        /// Create the pending event for creation of new relation.
        /// </summary>
        /// <param name="jLink"></param>
        /// <param name="sourcePort"></param>
        /// <param name="targetPort"></param>
        /// <param name="aBtn"></param>
        private bool PreparePresentationEventForCreateLink(PresentationEvent pev, DiagramDesignerEventState devState, DEdge jLink, DPort sourcePort, DPort targetPort, AlfaButton aBtn)
        {
            // Returns true when pev must run as an action. Both port owners must be diagram nodes
            // with known classes, otherwise false is returned. The connection description comes
            // from the button or its parameters, and an exception is thrown when none fits this
            // pair or when a disallowed self connection is attempted. Without a link class the
            // relation is drawn at once and false is returned; with one, a link instance goes
            // through a create or select action.
            string strParams = aBtn.Parameters;
            DiagramBaseEngine jeng = (DiagramBaseEngine)designerDiagram.Engine;
            AlfaModelSource ms = ModelSource;
            var hash = designerDiagram.IdHash;
            AlfaDiagramNode aDiagramObj1 = (AlfaDiagramNode)hash[sourcePort.Owner.ToString()];
            AlfaDiagramNode aDiagramObj2 = (AlfaDiagramNode)designerDiagram.IdHash[targetPort.Owner.ToString()];
            if ((aDiagramObj1 == null) || (aDiagramObj2 == null))
            {
                return false;
            }
            AlfaReference objRef1 = aDiagramObj1.ObjRef;
            AlfaReference objRef2 = aDiagramObj2.ObjRef;
            AlfaClass class1 = ms.FindClassById(objRef1.ClassId);
            AlfaClass class2 = ms.FindClassById(objRef2.ClassId);
            if ((class1 == null) || (class2 == null))
            {
                return false;
            }
            // curLinks is true when the button names no class.
            bool curLinks = string.IsNullOrEmpty(aBtn.ClassName);
            AlfaConnectionDescription className = jeng.GetConnectionDescription(aBtn, curLinks, class1, class2);
            if (className == null)
            {
                className = jeng.GetConnectionDescription(strParams, curLinks, null, class1, class2);
                if (className == null)
                {
                    throw new AlfaSolutionException(string.Format(AlfaCore.Tr.Translate("A selected connection from '{0}' to '{1}' is not possible."), class1.Name, class2.Name));
                }
            }
            if (!className.AllowSelfConnection)
            {
                // A self connection is either the same node twice or two nodes showing the same
                // non-empty instance.
                if ((aDiagramObj1 == aDiagramObj2)
                    || (!aDiagramObj1.ObjRef.IsEmpty && aDiagramObj1.ObjRef.Equals(aDiagramObj2.ObjRef)))
                {
                    throw new AlfaSolutionException(AlfaCore.Tr.Translate("A connection with object itself is not possible."));
                }
            }
            // A pure relation without a link class needs no dialog, so ActionExecuted and
            // Confirmed are set and the pending completion is run directly. Its pendEv is pev
            // through NextEvent. When the recorded CreateOperation is Create, the CreateRelation
            // step draws the link. The completion's response parts are then copied onto pev.
            if (className.LinkClass == "")
            {
                // Create relation
                devState.Current = "CreateRelation";
                AlfaDiagramUserLink evObj = designerDiagram.CreateNewUserLinkObject();
                evObj.LinkSource = strParams;
                evObj.From = aDiagramObj1;
                evObj.To = aDiagramObj2;
                evObj.ConDef = className;
                devState.ActionObject = evObj;
                // Create relevant presentation event 
                devState.ActionExecuted = true;
                devState.Confirmed = true;
                AlfaButton newBtn = new AlfaButton(aBtn);
                pev.ActionInfo = new AlfaActionInfo(newBtn);
                pev.ActionInfo.Argument = className;
                CompletePresentationDiagramAction(pev.PendingEvent);
                // Add the presentation event just created to the response from the pending event
                pev.ResponseParts.AddRange(pev.PendingEvent.ResponseParts);
                pev.PendingEvent = null;
                return false;
            }
            AlfaClass linkClass = ms.FindClassByName(className.LinkClass);
            if (linkClass == null)
            {
                throw new AlfaSolutionException(string.Format(AlfaCore.Tr.Translate("The connection class '{0}' has not been found."), className.LinkClass));
            }
            // An existing reference value on the source's output property, or on the target's
            // input property, blocks a second connection of this kind.
            AlfaValue val = ms.GetValue(objRef1, className.OutputProperty);
            if ((val != null) && val.Defined() && (val is AlfaRefValue))
            {
                throw new AlfaSolutionException(AlfaCore.Tr.Translate("The outgoing connection from the source node already exists."));
            }
            val = ms.GetValue(objRef2, className.InputProperty);
            if ((val != null) && val.Defined() && (val is AlfaRefValue))
            {
                throw new AlfaSolutionException(AlfaCore.Tr.Translate("The incoming connection to the target node already exists."));
            }

            if (!jeng.CreateConnectionEnabled(linkClass.Name))
            {
                throw new AlfaSolutionException(string.Format(AlfaCore.Tr.Translate("The connection object '{0}' cannot be created by diagram designer constraints."), linkClass.Name));
            }
            AlfaDiagramUserLink jNeu2 = designerDiagram.CreateNewUserLinkObject();
            jNeu2.LinkSource = strParams;
            jNeu2.From = aDiagramObj1;
            jNeu2.To = aDiagramObj2;
            jNeu2.ConDef = className;
            // As with nodes, AddObjects and CreateAsCopy become a selector under the SelectObject
            // step.
            AlfaButton newBtn1 = new AlfaButton(aBtn);
            newBtn1.EditAfterCreate = jeng.GetEditAfterCreateFlag(linkClass.Name, newBtn1.EditAfterCreate);
            if(newBtn1.Operation == ButtonOperation.AddObjects)
            {
                devState.Current = "SelectObject";
                newBtn1.Operation = ButtonOperation.SelectObjects;
                newBtn1.Transaction = false;
                pev.SubType = ButtonOperation.SelectObjects;
            }
            else if (newBtn1.Operation == ButtonOperation.CreateAsCopy)
            {
                devState.Current = "SelectObject";
                newBtn1.Operation = ButtonOperation.SelectObjects;
                newBtn1.Transaction = false;
                pev.SubType = ButtonOperation.SelectObjects;
            }
            pev.ActionInfo = new AlfaActionInfo(newBtn1);
            devState.ActionObject = jNeu2;
            pev.ActionInfo.Argument = jNeu2;
            // The action targets the link class and carries the two end references, as strings,
            // under the description's From and To property names.
            pev.ActionInfo.ClassName = className.LinkClass;
            pev.ActionInfo.Values = new AlfaNameValueCollection();
            pev.ActionInfo.Values.Add(className.FromProperty, objRef1.ToString());
            pev.ActionInfo.Values.Add(className.ToProperty, objRef2.ToString());
            return true;
        }

        #endregion

        #region New and Open Diagram
        /// <summary>
        /// Set diagram event selected elements from ID-s list.
        /// </summary>
        /// <param name="ids"> List of ID-s </param>
        private void SetSelectionFromIds(List<int> ids)
        {
            // Rebuilds the selection from client ids, skipping ids missing from the id hash.
            // Example: ids 3 and 99 with only 3 known select one object. A null list leaves the
            // selection empty.
            designerDiagram.State.Selected.Clear();
            if (ids == null)
            {
                return;
            }
            foreach (int idTmp in ids)
            {
                AlfaDiagramObject jDiagram = (AlfaDiagramObject)designerDiagram.IdHash[idTmp.ToString()];
                if (jDiagram != null)
                {
                    designerDiagram.State.Selected.Add(jDiagram);
                }
            }
        }
        /// <summary>
        /// Create diagram model for designer open.
        /// </summary>
        /// <param name="ev"> Presentation event for method finish </param>
        private void CreateDiagramModel(PresentationEvent ev)
        {
            // Opens the designer. The open request comes either from a view control, whose
            // OnOpenDiagram method runs first and whose Data holds the request, or from a
            // presentation object, whose OnOpenPresentationDiagram action fills
            // ActionInfo.Parameters. The XML request either creates a new diagram under the view's
            // base reference or names an existing one and its mode. The loaded diagram is then
            // prepared, hosted in a synthetic view and sent as the dialog model.
            string strData = "";

            AlfaView aView = ev.Sender as AlfaView;
            AlfaControl aControl = null;
            if (aView != null)
            {
                aControl = aView.FindControlById(ev.ButtonId);
                aView.ExecuteControlMethod(aControl, "OnOpenDiagram");
                // A control error turns the event into a message and returns before any diagram is
                // loaded, leaving designerDiagram as it was.
                if (aView.ErrorState.IsError)
                {
                    ev.Type = PresentationEventType.Message_Show;
                    ev.EventMessage = new EventMessage(aView.ErrorState.Message);
                    return;
                }
                strData = aControl.Data;
            }
            else
            {
                // A sender that is neither a view nor a presentation object makes this cast throw.
                AlfaPresentationObject senderPo = (AlfaPresentationObject)ev.Sender;
                aView = senderPo.View;
                senderPo.ExecuteActionEvent("OnOpenPresentationDiagram", ev.ActionInfo);
                strData = ev.ActionInfo.Parameters;
            }
            // Empty request data is an error in both branches.
            if (string.IsNullOrEmpty(strData))
            {
                throw new InvalidOperationException("No open diagram data found for OpenDiagram operation.");
            }

            // Parse request for the diagram open.
            AlfaDiagramOperationInfo opInfo = new AlfaDiagramOperationInfo();
            opInfo.SetXmlString(strData);
            designerMode = AlfaDiagramOpenInfo.OpenMode.DiagramDesign;
            AlfaReference diaRef;
            // A create request keeps DiagramDesign mode and builds a new reference; an open
            // request takes both the reference and the mode from the request.
            if (opInfo.IsCreateOperation)
            {
                AlfaDiagramCreateInfo createInfo = opInfo.CreateInfo;
                createInfo.BaseReference = aView.BaseReference;
                diaRef = ms.DiagramManager.CreateNewDiagramReference(createInfo, ms);
            }
            else
            {
                diaRef = opInfo.OpenInfo.DiagramRef;
                designerMode = opInfo.OpenInfo.Mode;
            }
            // Load diagram 
            AlfaDiagram aDiagram = ms.DiagramManager.LoadRuntimeDiagram(diaRef, ms);
            // Create initial diagram state.
            SetDiagramDrawState(aDiagram);
            // strWarn and propertyTips keep their defaults in Plain mode, so the dialog shows no
            // warning and no newer version.
            string strWarn = "";
            bool propertyTips = false;
            // Rescan (for everything except PLAIN = pure editing mode.)
            if (designerMode != AlfaDiagramOpenInfo.OpenMode.Plain)
            {
                (strWarn, propertyTips) = RescanDiagram(aDiagram, true);
            }
            // Common designer initialization.
            aDiagram.Engine.CreateDiagramButtons();
            aDiagram.Engine.OnStartDesigner();
            aDiagram.RecreateIdHash();
            aDiagram.UndoManager.Activate();
            aDiagram.UndoManager.AddEmptyGroup = true;

            AlfaPresentationDiagramEditor po = GetPresentationObject(aDiagram);
            PresentationObject = po;
            AlfaViewDef jDef = new AlfaViewDef();
            // The designer is hosted in a fresh view named V_DD with one control, C_DD, and the
            // diagram editor object is wired to both.
            designerView = new AlfaView(ModelSource, jDef, "V_DD");
            AlfaControl control = new AlfaControl(designerView, new AlfaControlDef(), "C_DD");
            designerView.Controls.Add(control);
            control.PresentationObject = po;
            po.View = designerView;
            po.Control = control;
            var modelFactory = manager.GetModelFactory<DiagramDesignerDialogFactory>();

            ResponseModelPart rm = modelFactory.Create(aDiagram, designerMode);
            // The dialog model's id becomes the sender id of all later action_complete answers.
            designerViewId = rm.Id;
            if (rm is DiagramDesignerDialogModel)
            {
                var rm1 = (DiagramDesignerDialogModel)rm;
                var g = rm1.DesignerModel?.Diagram;
                AddLoadedTemplates(g);
                if (rm1.DesignerModel is { })
                {
                    rm1.DesignerModel.PasteAvailable = IsPasteAvailable();
                    // HasNewerVersion is true when RescanDiagram found a newer-version reference.
                    // GenNetAvailable is true when the engine offers at least one connection to
                    // generate.
                    rm1.DesignerModel.HasNewerVersion = propertyTips;
                    rm1.DesignerModel.StatusMessage = strWarn;
                    var engine = (DiagramBaseEngine)aDiagram.Engine; 
                    if (engine != null)
                    {
                        AlfaDiagramNetOptions jPar = engine.GetGenerateNetOptions();
                        rm1.DesignerModel.GenNetAvailable = jPar.AvailableConnections != null && jPar.AvailableConnections.Count > 0;
                    }
                }
            }
            ev.ResponseParts.Add(rm);
            // Assigned last, so an exception anywhere above leaves the previous diagram in place.
            designerDiagram = aDiagram;
        }

        /// <summary>
        /// Adds the names of the graph's templates; a null graph or template list adds nothing.
        /// </summary>
        private void AddLoadedTemplates(DGraph graph)
        {
            if (graph != null && graph.Templates != null)
            {
                foreach (var t in graph.Templates)
                {
                    loadedTemplates[t.Name] = t.Name;
                }
            }
        }

        /// <summary>
        /// Set initial diagram state for diagram draw.
        /// </summary>
        /// <param name="aDiagram"> diagram In view </param>
        private void SetDiagramDrawState(AlfaDiagram aDiagram)
        {
            // Fresh draw state with its origin at 0,0, taking the render type, pixel units and
            // smoothing length from the diagram.
            AlfaDiagramDrawState state = new AlfaDiagramDrawState(null, null, ms.GuiScheme);
            state.DefWinOrigin = new Point(0, 0);
            state.DesignRenderType = aDiagram.DesignRenderType;
            state.SetInitialState(aDiagram.PixelUnits);
            state.SmoothingLength = aDiagram.Attributes.SmoothingLength;
            aDiagram.State = state;
        }

        /// <summary>
        /// Load and read diagram from work in progress version
        /// </summary>
        /// <param name="aMainDiagram"> The diagram opend from database</param>
        private (string, DGraph) CreateWorkInProgressDiagramModel(AlfaDiagram aMainDiagram)
        {
            // Loads the work-in-progress version referenced by NewerVersion, which RescanDiagram
            // set on open. An empty reference returns an empty warning and no graph; a load error
            // disposes the loaded diagram and returns a warning and no graph. On success, the
            // diagram is prepared like an opened one, attached to the existing view and control,
            // and converted to a graph. It then replaces designerDiagram and PresentationObject.
            var diagramResultGraph = (DGraph)null;
            AlfaDiagram wipDiagram = null;
            AlfaReference newRef = aMainDiagram.NewerVersion;
            var warning = "";

            if (!newRef.IsEmpty)
            {
                wipDiagram = ms.DiagramManager.LoadWorkInProgressDiagram(newRef, ms);
                if (wipDiagram.ErrorState.IsError)
                {
                    warning = string.Format(AlfaCore.Tr.Translate("An error occurred regarding the Work in Progress functionality in the diagram: {0}. The original diagram was loaded."), wipDiagram.ErrorState.Message);
                    wipDiagram.Dispose();
                    wipDiagram = null;
                }
            }

            if (wipDiagram != null)
            {
                // Create initial diagram state.
                SetDiagramDrawState(wipDiagram);
                // Rescan (for everything except PLAIN = pure editing mode.)
                if (designerMode != AlfaDiagramOpenInfo.OpenMode.Plain)
                {
                    var _ = RescanDiagram(wipDiagram, true);
                }
                // Common designer initialization.
                wipDiagram.Engine.CreateDiagramButtons();
                wipDiagram.Engine.OnStartDesigner();
                wipDiagram.RecreateIdHash();
                wipDiagram.UndoManager.Activate();
                wipDiagram.UndoManager.AddEmptyGroup = true;

                AlfaPresentationDiagramEditor po = GetPresentationObject(wipDiagram);
                po.View = designerView;
                po.Control = ((AlfaPresentationObject)PresentationObject).Control;

                // Create designer model from the diagram
                diagramResultGraph = ms.ServiceProvider.GetRequiredService<DiagramModelFactory>().Create(wipDiagram, DiagramModelFactory.BuildMode.DiagramDesign);
                PresentationObject = po;
                designerDiagram = wipDiagram;
            }

            return (warning, diagramResultGraph);
        }
        #endregion

        #region Diagram engine operations

        /// <summary>
        /// Always true, so RescanDiagram always rescans.
        /// </summary>
        private bool IsRescanNeeded
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Gets wrapper for designer core in application layer.
        /// </summary>
        /// <param name="aDiagram"> Designer diagram. </param>
        /// <returns> The wrapper for designer core. </returns>
        private AlfaPresentationDiagramEditor GetPresentationObject(AlfaDiagram aDiagram)
        {
            // Returns the engine's diagram editor object. When it is missing, GetDiagramEngine is
            // called so that an engine of the wrong type throws its error; if nothing is thrown,
            // null is returned.
            AlfaPresentationDiagramEditor po = (AlfaPresentationDiagramEditor)aDiagram.Engine.PresentationObject;
            if (po == null)
            {
                // Create error from Engine
                GetDiagramEngine(aDiagram);
                return null;
            }
            return po;
        }

        /// <summary>
        /// Get engine of the diagram. If it is unresolved trow the exception.
        /// </summary>
        /// <param name="aDiagram"> Diagram </param>
        /// <returns> Diagram engine </returns>
        private DiagramBaseEngine GetDiagramEngine(AlfaDiagram aDiagram)
        {
            // Accepts only a DiagramBaseEngine. Otherwise the error names the diagram definition
            // when that definition is IsEmpty and IsDefined, and is generic in every other case.
            if (!(aDiagram.Engine is DiagramBaseEngine))
            {
                AlfaDiagramDescription dsc = aDiagram.Engine.DiagramDef;
                if ((dsc != null) && dsc.IsEmpty && dsc.IsDefined)
                {
                    throw new Exception(string.Format(AlfaCore.Tr.Translate("Diagram definition not found '{0}'."), dsc.Name));
                }
                throw new Exception(AlfaCore.Tr.Translate("Diagram doesn't correspond current designer implementation"));
            }
            return (DiagramBaseEngine)aDiagram.Engine;
        }

        /// <summary>
        /// Adds picked instances as nodes through the engine. Without bAddDuplications the
        /// duplicates are removed first, and an empty remainder returns false. A new user item
        /// filled from the first client node supplies only the placement rectangle, and the client
        /// node id, or -1, is passed as owner. ObjectRescanProperties is forced on and restored in
        /// finally. Example: {A, B, C} with duplicate {B} not allowed adds A and C.
        /// </summary>
        private bool AddClassNodes(DiagramDesignerEvent dev, AlfaButton aBtn, AlfaRefArray selRefs, AlfaRefArray dupRefs, bool bAddDuplications)
        {
            DNode jNode = dev.Diagram?.Nodes?[0];
            if (!bAddDuplications)
            {
                selRefs = selRefs.Difference(dupRefs);
            }
            if (selRefs.Count == 0)
            {
                return false;
            }
            AlfaDiagramUserItem jNew = null;
            bool bPropRescan = designerDiagram.ObjectRescanProperties;
            bool bDBChanges = false;

            try
            {
                designerDiagram.ObjectRescanProperties = true;
                jNew = designerDiagram.CreateNewUserItemObject();
                objectConverter.UpdateNode(jNew, jNode);
                AlfaDRect DR = jNew.OccupiedRectangle();
                int jOwner = jNode.Id ?? -1;
                bDBChanges = GetDiagramEngine(designerDiagram).AddClassNodes(aBtn, DR, selRefs, jOwner);
            }
            finally
            {
                designerDiagram.ObjectRescanProperties = bPropRescan;
            }
            return bDBChanges;
        }

        /// <summary>
        /// Same placement steps as AddClassNodes, except that the engine creates copies of the
        /// picked instances and duplicates are not filtered.
        /// </summary>
        private bool CreateAsCopyClassNodes(DiagramDesignerEvent dev, AlfaButton aBtn, AlfaRefArray selRefs)
        {
            DNode jNode = dev.Diagram?.Nodes?[0];
            if (selRefs.Count == 0)
            {
                return false;
            }
            AlfaDiagramUserItem jNew = null;
            bool bDBChanges = false;
            bool bPropRescan = designerDiagram.ObjectRescanProperties;
            try
            {
                designerDiagram.ObjectRescanProperties = true;
                jNew = designerDiagram.CreateNewUserItemObject();
                objectConverter.UpdateNode(jNew, jNode);
                AlfaDRect DR = jNew.OccupiedRectangle();
                int jOwner = jNode.Id ?? -1;
                bDBChanges = GetDiagramEngine(designerDiagram).CreateAsCopyClassNodes(aBtn, DR, selRefs, jOwner);
            }
            finally
            {
                designerDiagram.ObjectRescanProperties = bPropRescan;
            }
            return bDBChanges;
        }
        #endregion

        #region Diagram model from database

        /// <summary>
        /// Rescan diagram and check if there are newer version if need.
        /// </summary>
        /// <param name="aDiagram"> Designer diagram. </param>
        /// <param name="bCheckNewerVersion"> If diagram content has been rescanned check for newer version of the diagram. </param>
        /// <returns> Warning message and set flag for new version available. </returns>
        private (string, bool) RescanDiagram(AlfaDiagram aDiagram, bool bCheckNewerVersion)
        {
            // Updates the diagram's content from stored data. With RescanOnLoad the diagram is
            // rescanned for real. Otherwise a traced rescan detects differences, a warning is
            // produced when it left undoable changes, and the traced changes are undone so the
            // content stays as stored. A rescan error disposes the diagram and throws. Optionally,
            // a newer-version reference is stored in NewerVersion and reported as true.
            bool bChecked = false;
            string strWarn = "";
            AlfaDiagramManager dm = (AlfaDiagramManager)aDiagram.DiagramManager;
            if (IsRescanNeeded)
            {
                aDiagram.Dirty = true;
                if (aDiagram.Attributes.RescanOnLoad)
                {
                    aDiagram.Rescan();
                    if (aDiagram.ErrorState.IsError)
                    {
                        Exception x = aDiagram.ErrorState.Exception;
                        aDiagram.Dispose();
                        throw new Exception(AlfaCore.Tr.Translate("Error on rescan diagram") + ": " + x.Message, x);
                    }
                }
                else
                {
                    // Traced rescan
                    aDiagram.TracedRescan();
                    if (aDiagram.ErrorState.IsError)
                    {
                        Exception x = aDiagram.ErrorState.Exception;
                        aDiagram.Dispose();
                        throw new Exception(AlfaCore.Tr.Translate("Error on rescan diagram") + ": " + x.Message, x);
                    }
                    // Undo traced rescan changes
                    if (aDiagram.UndoManager.CanUndo)
                    {
                        strWarn = AlfaCore.Tr.Translate("The diagram does not represent completely current information. Automated updating has been disabled by the designer of the diagram.");
                    }
                    aDiagram.UndoTracedRescan();
                }
                if (bCheckNewerVersion)
                {
                    AlfaReference newRef = dm.GetNewerVersion(aDiagram.Reference, ms);
                    if (!newRef.IsEmpty)
                    {
                        aDiagram.NewerVersion = newRef;
                        bChecked = true;
                    }
                }
            }
            return (strWarn, bChecked);
        }

        #endregion

        #region Diagram operations

        /// <summary>
        /// Makes the server diagram match a client graph. Ids are mapped on both sides and missing
        /// objects are created. For changed entries, group, link ends, link ports, port owner and
        /// label attachment are rewired, mostly through executed undo commands. Layout of every
        /// listed node, port, edge and label is then applied through set commands. Finally, objects
        /// absent from the graph are disposed and the z-order is updated.
        /// </summary>
        private void UpdateDiagram(DGraph aGraph, AlfaDiagram aDiagram)
        {
            List<string> conflicts = new List<string>();
            var (idGraph, zGraph) = CreateGraphDictionary(aGraph, conflicts);
            var idDiagram = CreateDiagramDictionary(aDiagram, conflicts);

            AlfaDiagram aDi = aDiagram;
            AlfaDiagramCommand cmd;
            // The client's id counter is taken when present. It is assigned again at the end,
            // after object creation, so the client value is what remains.
            aDi.UniqueIdCounter = aGraph.IdCounter ?? aDiagram.UniqueIdCounter;
            // Missing objects are created before rewiring, so the relationships below can find
            // them in the id hash.
            CreateNewDiagramObjects(aDiagram, idDiagram, idGraph);
            Hashtable IdHash = aDiagram.IdHash;
            foreach (var id in idGraph.Keys)
            {
                IAlfaDiagramGraphObject obj = (IAlfaDiagramGraphObject)GetFromIdHash(id, IdHash);

                object gid; // may be a node, a link, a port or a label
                if (obj != null)
                {
                    gid = idGraph[id];

                    // Entries marked Unchanged were stored as null and are skipped here, so only
                    // changed objects are rewired.
                    if (gid != null)
                    {

                        switch (gid)
                        {
                            case DNode nd:
                                AlfaDiagramObject parent = (AlfaDiagramObject)GetFromIdHash(nd.Group, IdHash);
                                AlfaDiagramObject GObj = (AlfaDiagramObject)obj;
                                // Group membership is moved directly, without undo commands: the
                                // old owner drops the item and the new owner adds it.
                                if (parent != GObj.GroupOwner)
                                {
                                    if (GObj.GroupOwner != null)
                                    {
                                        GObj.GroupOwner.RemoveGroupItem(GObj);
                                    }
                                    if (parent != null)
                                    {
                                        parent.AddGroupItem(GObj);
                                    }
                                }
                                break;
                            case DEdge gLnk:
                                AlfaDiagramLink dLnk = (AlfaDiagramLink)obj;
                                var Source = (AlfaDiagramNode)GetFromIdHash(gLnk.SourceNode, IdHash);
                                // A changed link end is detached from the old node and attached to
                                // the new one, each through a command that is added to the undo
                                // group and executed. The first flag is true for the source end
                                // and false for the target end; the second is false for the old
                                // node and true for the new one.
                                if (Source != dLnk.From)
                                {
                                    if (dLnk.From != null)
                                    {
                                        cmd = new AlfaDiagramCommandLinkRelation(aDiagram, dLnk.From, dLnk, true, false);
                                        aDiagram.UndoManager.AddCommand(cmd);
                                        cmd.Execute();
                                    }
                                    if (Source != null)
                                    {
                                        cmd = new AlfaDiagramCommandLinkRelation(aDiagram, Source, dLnk, true, true);
                                        aDiagram.UndoManager.AddCommand(cmd);
                                        cmd.Execute();
                                    }
                                }
                                var Target = (AlfaDiagramNode)GetFromIdHash(gLnk.TargetNode, IdHash);
                                if (Target != dLnk.To)
                                {
                                    if (dLnk.To != null)
                                    {
                                        cmd = new AlfaDiagramCommandLinkRelation(aDiagram, dLnk.To, dLnk, false, false);
                                        aDiagram.UndoManager.AddCommand(cmd);
                                        cmd.Execute();
                                    }
                                    if (Target != null)
                                    {
                                        cmd = new AlfaDiagramCommandLinkRelation(aDiagram, Target, dLnk, false, true);
                                        aDiagram.UndoManager.AddCommand(cmd);
                                        cmd.Execute();
                                    }
                                }

                                AlfaDiagramPort SourcePort = (AlfaDiagramPort)GetFromIdHash(gLnk.SourcePort, IdHash);
                                if (SourcePort != dLnk.FromPort)
                                {
                                    if (dLnk.FromPort != null)
                                    {
                                        cmd = new AlfaDiagramCommandLinkPortRelation(aDiagram, dLnk, dLnk.FromPort, true, false);
                                        aDiagram.UndoManager.AddCommand(cmd);
                                        cmd.Execute();
                                    }
                                    if (SourcePort != null)
                                    {
                                        cmd = new AlfaDiagramCommandLinkPortRelation(aDiagram, dLnk, SourcePort, true, true);
                                        aDiagram.UndoManager.AddCommand(cmd);
                                        cmd.Execute();
                                    }
                                }
                                AlfaDiagramPort TargetPort = (AlfaDiagramPort)GetFromIdHash(gLnk.TargetPort, IdHash);
                                if (TargetPort != dLnk.ToPort)
                                {
                                    if (dLnk.ToPort != null)
                                    {
                                        cmd = new AlfaDiagramCommandLinkPortRelation(aDiagram, dLnk, dLnk.ToPort, false, false);
                                        aDiagram.UndoManager.AddCommand(cmd);
                                        cmd.Execute();
                                    }
                                    if (TargetPort != null)
                                    {
                                        cmd = new AlfaDiagramCommandLinkPortRelation(aDiagram, dLnk, TargetPort, false, true);
                                        aDiagram.UndoManager.AddCommand(cmd);
                                        cmd.Execute();
                                    }
                                }
                                break;
                            case DPort gPort:
                                AlfaDiagramPort dPort = (AlfaDiagramPort)obj;
                                var owner = (AlfaDiagramNode)GetFromIdHash(gPort.Owner, IdHash);
                                // A port with another owner is removed with RemoveCascade and
                                // recreated on the new owner. Newly created ports have no owner
                                // yet, so this is where they get attached.
                                if (dPort.PortOwner != owner)
                                {
                                    if (dPort.PortOwner != null)
                                    {
                                        dPort.RemoveCascade();
                                    }
                                    if (owner != null)
                                    {
                                        cmd = new AlfaDiagramCommandCreatePort(aDiagram, owner, dPort);
                                        aDiagram.UndoManager.AddCommand(cmd);
                                        cmd.Execute();
                                    }
                                }
                                break;
                            case DLabel gLbl:
                                AlfaDiagramObject owner1 = (AlfaDiagramObject)GetFromIdHash(gLbl.Owner, IdHash);
                                AlfaDiagramTextBox dLbl = (AlfaDiagramTextBox)obj;
                                // A label changes attachment through text box relation commands,
                                // detaching first and then attaching.
                                if (owner1 != dLbl.AttachedTo)
                                {
                                    if (dLbl.AttachedTo != null)
                                    {
                                        cmd = new AlfaDiagramCommandTextBoxRelation(aDiagram, dLbl, dLbl.AttachedTo, false);
                                        aDiagram.UndoManager.AddCommand(cmd);
                                        cmd.Execute();
                                    }
                                    if (owner1 != null)
                                    {
                                        cmd = new AlfaDiagramCommandTextBoxRelation(aDiagram, dLbl, owner1, true);
                                        aDiagram.UndoManager.AddCommand(cmd);
                                        cmd.Execute();
                                    }
                                }
                                break;
                        }
                    }
                }
            }
            // Layout is applied to every node listed in the graph, including unchanged ones, by
            // executing a set command with the node's current model and the new client model.
            foreach (var node in aGraph.Nodes)
            {
                AlfaDiagramObject obj = (AlfaDiagramObject)GetFromIdHash(node.Id, IdHash);
                if (obj != null)
                {
                    DNode jOld = objectConverter.GetNode((AlfaDiagramNodeBase)obj);
                    cmd = new AlfaDiagramCommandSet(aDiagram, obj, jOld, node, objectConverter);
                    aDiagram.UndoManager.AddCommand(cmd);
                    cmd.Execute();
                }
            }

            foreach (var port in aGraph.Ports)
            {
                AlfaDiagramPort p = (AlfaDiagramPort)GetFromIdHash(port.Id, IdHash);
                if (p != null)
                {
                    DPort jOld = objectConverter.GetPort(p);
                    cmd = new AlfaDiagramCommandSetPort(aDiagram, p.PortOwner, p, jOld, port, objectConverter);
                    aDiagram.UndoManager.AddCommand(cmd);
                    cmd.Execute();
                    // After the port set command executes, the converter also updates the port
                    // directly from the client model.
                    objectConverter.UpdatePort(p, port);
                }
            }
            // The first pass records the client label for each label present on the server. The
            // last loop passes that recorded label to the set command as its old value, and labels
            // are set only after edges.
            Dictionary<int?, DLabel> explicitLabels = new Dictionary<int?, DLabel>();
            foreach (var lbl in aGraph.Labels)
            {
                AlfaDiagramTextBox p = (AlfaDiagramTextBox)GetFromIdHash(lbl.Id, IdHash);
                if (p != null)
                {
                    DLabel jOld = objectConverter.GetLabel(p);
                    explicitLabels[lbl.Id] = lbl;
                }
            }

            foreach (var link in aGraph.Edges)
            {
                AlfaDiagramLink obj = (AlfaDiagramLink)GetFromIdHash(link.Id, IdHash);
                if (obj != null)
                {
                    DEdge jOld = objectConverter.GetEdge(obj);
                    cmd = new AlfaDiagramCommandSet(aDiagram, obj, jOld, link, objectConverter);
                    aDiagram.UndoManager.AddCommand(cmd);
                    cmd.Execute();
                }
            }
            foreach (var lbl in aGraph.Labels)
            {
                AlfaDiagramTextBox txt = (AlfaDiagramTextBox)GetFromIdHash(lbl.Id, IdHash);
                if (txt != null)
                {
                    DLabel jOld = explicitLabels[lbl.Id];
                    cmd = new AlfaDiagramCommandSet(aDiagram, txt, jOld, lbl, objectConverter);
                    aDiagram.UndoManager.AddCommand(cmd);
                    cmd.Execute();
                }
            }
            // Server objects with no entry in the graph are disposed. Unchanged entries do have
            // keys, so they survive.
            foreach (var key in idDiagram.Keys)
            {
                if (!idGraph.ContainsKey(key))
                {
                    idDiagram[key].Dispose();
                }
            }

            UpdateZOrder(zGraph);
            if (aGraph.IdCounter is { })
            {
                aDi.UniqueIdCounter = (int)aGraph.IdCounter;
            }

            aDiagram.Modified = true;
        }

        /// <summary>
        /// Looks up an object by id in the diagram's hash, whose keys are invariant-culture
        /// strings; a null id returns null.
        /// </summary>
        private object GetFromIdHash(int? anId, Hashtable idHash)
        {
            if (anId == null)
            {
                return null;
            }
            int id = (int)anId;
            return idHash[id.ToString(CultureInfo.InvariantCulture)];
        }

        private void CreateNewDiagramObjects(AlfaDiagram aDiagram, Dictionary<int, IAlfaDiagramGraphObject> idDiagram, Dictionary<int?, object> idGraph)
        {
            // Collects graph entries whose ids are not yet on the diagram and creates them grouped
            // by kind, in the order nodes, links, ports, labels. Null ids and Unchanged entries,
            // which are stored as null, are skipped.
            var nodes = new List<DNode>();
            var edges = new List<DEdge>();
            var ports = new List<DPort>();
            var labels = new List<DLabel>();
            foreach (var id in idGraph.Keys)
            {
                if(id == null)
                    continue;
               var intId = (int)id;
                if (idDiagram.ContainsKey(intId))
                    continue;

                // The object is not in the diagram, it has to be created

                object gid; // may be a node, a link, a port or a label
                gid = idGraph[id];

                if (gid != null)
                {
                    switch (gid)
                    {
                        case DNode nd:
                            nodes.Add(nd);
                            break;
                        case DEdge gLnk:
                            edges.Add(gLnk);
                            break;
                        case DPort gPort:
                            ports.Add(gPort);
                            break;
                        case DLabel gLbl:
                            labels.Add(gLbl);
                            break;
                    }
                }
            }

            // Create nodes
            foreach (var node in nodes)
            {
                CreateNode(aDiagram, node);
            }

            // Create links
            foreach (var link in edges)
            {
                CreateLink(aDiagram, link);
            }

            // Create ports
            foreach (var port in ports)
            {
                CreatePort(aDiagram, port);
            }

            // Create labels
            foreach (var lbl in labels)
            {
                CreateLabel(aDiagram, lbl);
            }
        }

        private AlfaDiagramObject CreateNode(AlfaDiagram aDiagram, DNode dNode)
        {
            // Id is present here because CreateGraphDictionary skips entries without one. OT "UI"
            // creates a user item from Source; any other value creates an object by short name,
            // which is then owned and initialized here. The object is registered in the id hash,
            // and a create command is added to the undo group without being executed.
            int id = dNode.Id.Value;
            AlfaDiagramObject aDiagramObj = dNode.OT == "UI"
                ? aDiagram.CreateUserItem(dNode.Source, id)
                : aDiagram.CreateObjectByShortName(dNode.OT, id);
            if (dNode.OT != "UI")
            {
                aDiagram.SetOwner(aDiagramObj);
                aDiagramObj.State = aDiagram.State;
                aDiagramObj.Initialized = true;
                aDiagramObj.Modified = true;
            }
            aDiagram.SetDefaultDesignTextAttributes(aDiagramObj);
            aDiagramObj.PostCreate();
            aDiagram.IdHash[aDiagramObj.UniqueIdStr] = aDiagramObj;
            AlfaDiagramCommandCreate cmd = new AlfaDiagramCommandCreate(aDiagram, aDiagramObj);
            aDiagram.UndoManager.AddCommand(cmd);
            return aDiagramObj;
        }

        #region Port operations

        private AlfaDiagramPort CreatePort(AlfaDiagram aDiagram, DPort dPort)
        {
            // A new port is only registered in the id hash; UpdateDiagram attaches it to its owner
            // afterwards.
            int id = dPort.Id;
            AlfaDiagramPort port = new AlfaDiagramPort(aDiagram);
            port.UniqueId = id;
            aDiagram.IdHash[port.UniqueIdStr] = port;
            return port;
        }

        #endregion

        #region Label operations

        private AlfaDiagramObject CreateLabel(AlfaDiagram aDiagram, DLabel dLabel)
        {
            // Labels are created by short name and initialized like non-user nodes, then
            // registered with a create command.
            int id = dLabel.Id.Value;
            AlfaDiagramObject aDiagramObj = aDiagram.CreateObjectByShortName(dLabel.OT, id);
            aDiagram.SetDefaultDesignTextAttributes(aDiagramObj);
            aDiagram.SetOwner(aDiagramObj);
            aDiagramObj.State = aDiagram.State;
            aDiagramObj.Initialized = true;
            aDiagramObj.Modified = true;
            aDiagramObj.PostCreate();
            aDiagram.IdHash[aDiagramObj.UniqueIdStr] = aDiagramObj;
            AlfaDiagramCommandCreate cmd = new AlfaDiagramCommandCreate(aDiagram, aDiagramObj);
            aDiagram.UndoManager.AddCommand(cmd);
            return aDiagramObj;
        }

        #endregion


        #region Link operations

        private AlfaDiagramObject CreateLink(AlfaDiagram aDiagram, DEdge dEdge)
        {
            // OT "UL" creates a user link from Source and rescans it; other values create a link
            // by short name and initialize it. Either way, the link is added to the diagram's
            // Objects explicitly.
            int id = dEdge.Id.Value;
            AlfaDiagramLink link = dEdge.OT == "UL"
                ? aDiagram.CreateUserLink(dEdge.Source, id)
                : (AlfaDiagramLink)aDiagram.CreateObjectByShortName(dEdge.OT, id);
            if (dEdge.OT == "UL")
            {
                link.Rescan();
            }
            else
            {
                aDiagram.SetOwner(link);
                link.State = aDiagram.State;
                link.Initialized = true;
                link.Modified = true;
                link.PostCreate();
            }
            aDiagram.SetDefaultDesignTextAttributes(link);
            link.UpdateLinkKindAndShapeConnections();
            aDiagram.IdHash[link.UniqueIdStr] = link;
            aDiagram.Objects.Add(link);
            AlfaDiagramCommandCreate cmd = new AlfaDiagramCommandCreate(aDiagram, link);
            aDiagram.UndoManager.AddCommand(cmd);
            return link;
        }

        #endregion


        /// <summary>
        /// Create diagram objects dictionary from diagram model. The id of objects is the key for the diagram dictionary
        /// </summary>
        /// <param name="aDiagram"></param>
        /// <param name="conflicts"></param>
        /// <returns></returns>
        private Dictionary<int, IAlfaDiagramGraphObject> CreateDiagramDictionary(AlfaDiagram aDiagram, List<string> conflicts)
        {
            // Maps every diagram object and port by UniqueId. A repeated id keeps the first entry
            // and adds a text to conflicts.
            Dictionary<int, IAlfaDiagramGraphObject> idDiagram = new Dictionary<int, IAlfaDiagramGraphObject>();
            void addDiagramObject(int id, IAlfaDiagramGraphObject diagramObj)
            {
                IAlfaDiagramGraphObject gob;
                if (idDiagram.TryGetValue(id, out gob))
                    conflicts.Add(string.Format("for diagram '{0}' '{1}' object '{2}' already exists", diagramObj.GetType().Name, id, gob.GetType().Name));
                else
                    idDiagram[id] = diagramObj;

            }
            foreach (AlfaDiagramObject el in aDiagram.Objects)
            {
                addDiagramObject(el.UniqueId, (IAlfaDiagramGraphObject)el);
            }
            foreach (AlfaDiagramPort port in aDiagram.Ports)
            {
                addDiagramObject(port.UniqueId, port);
            }

            return idDiagram;
        }

        /// <summary>
        /// Create graph id dictionary from graph model. The id of objects is the key for the graph dictionary.
        /// </summary>
        /// <param name="aGraph"></param>
        /// <param name="conflicts"></param>
        /// <returns></returns>
        private (Dictionary<int?, object> idGraph, Dictionary<int?, int?> zGraph) CreateGraphDictionary(DGraph aGraph, List<string> conflicts)
        {
            // Maps graph ids to client entries and to their z numbers. Unchanged entries are
            // stored as null, so they count as present without being rebuilt, and ports have no z
            // number. Entries without an id are skipped, and a repeated id keeps the first entry
            // and adds a conflict text.
            Dictionary<int?, object> idGraph = new Dictionary<int?, object>();
            Dictionary<int?, int?> zGraph = new Dictionary<int?, int?>();
            void addGraphObject(int? id, object graphObj, int? zn)
            {
                if (id == null)
                    return;

                if (!idGraph.TryGetValue(id, out var obj))
                {
                    idGraph[id] = graphObj;

                    if (!zGraph.ContainsKey(id))
                    {
                        zGraph[id] = zn;
                        return;
                    }
                }
                else
                {
                    conflicts.Add(string.Format("for graph '{0}' '{1}' object '{2}' already exists", graphObj.GetType().Name, id, obj.GetType().Name));
                }
            }
            foreach (DNode nd in aGraph.Nodes)
            {
                if (nd.Unchanged == null)
                {
                    addGraphObject(nd.Id, nd, nd.ZN);
                }
                else
                {
                    addGraphObject(nd.Id, null, nd.ZN);// Already in diagram 
                }
            }
            foreach (DEdge lnk in aGraph.Edges)
            {
                if (lnk.Unchanged == null)
                {
                    addGraphObject(lnk.Id, lnk, lnk.ZN);
                }
                else
                {
                    addGraphObject(lnk.Id, null, lnk.ZN);// Already in diagram 
                }
            }
            foreach (DPort port in aGraph.Ports)
            {
                if (port.Unchanged == null)
                {
                    addGraphObject(port.Id, port, null);
                }
                else
                {
                    addGraphObject(port.Id, null, null);
                }
            }
            foreach (DLabel txt in aGraph.Labels)
            {
                if (txt.Unchanged == null)
                {
                    addGraphObject(txt.Id, txt, txt.ZN);
                }
                else
                {
                    addGraphObject(txt.Id, null, txt.ZN);// Already in diagram 
                }
            }

            return (idGraph, zGraph);
        }

        /// <summary>
        /// Recalculate target zOrders if removed or added elements are presented on target diagram
        /// </summary>
        /// <param name="target"></param>
        /// <param name="source"></param>
        private void RecalculateTargetZOrder(Dictionary<int?, int?> target, Dictionary<int, Tuple<int, AlfaDiagramObject>> source)
        {
            // Turns client z numbers into positions 0 to n-1. Entries with a z number are sorted
            // by it; entries without one that exist on the diagram are inserted at their current
            // diagram index. Example: 5 has z 2, 6 has z 0, and 7 has none but sits at index 1.
            // The sequence 6, 5 becomes 6, 7, 5, so 6, 7 and 5 get 0, 1 and 2. Entries without a z
            // number that are not on the diagram stay null.
            List<Tuple<int, int>> neutral = new List<Tuple<int, int>>(target.Count);
            List<Tuple<int, int>> exists = new List<Tuple<int, int>>(target.Count);
            foreach (var id in target.Keys)
            {
                var key = (int)id;
                var zn = target[id];
                if (zn == null)
                {
                    if (source.ContainsKey(key))
                        neutral.Add(new Tuple<int, int>(key, 0));
                    continue;
                }
                exists.Add(new Tuple<int, int>(key, (int)zn));
            }
            exists.Sort((x, y) => x.Item2 - y.Item2);

            // Adjust new elements' zOrder in the target graph
            for (int j = 0; j < neutral.Count; j++)
            {
                int newId = neutral[j].Item1;
                if (source.TryGetValue(newId, out var curZn))
                    neutral[j] = new Tuple<int, int>(newId, curZn.Item1);
            }
            neutral.Sort((x, y) => x.Item2 - y.Item2);

            // stick neutral positions into exists pseudo z-sequence  
            for (int j = 0; j < neutral.Count; j++)
            {
                var elm = neutral[j];
                int z = elm.Item2;
                // Insertions happen in ascending index, so each insert shifts later entries; an
                // index past the end appends.
                if (z < exists.Count)
                    exists.Insert(z, elm);
                else
                    exists.Add(elm);
            }

            for (int i = 0; i < exists.Count; i++)
            {
                var kv = exists[i];
                target[kv.Item1] = i;
            }
        }

        /// <summary>
        /// Update z order of the presented elements.
        /// </summary>
        /// <param name="target">Target index graph</param>
        private void UpdateZOrder(Dictionary<int?, int?> target)
        {
            // Reorders the diagram's Objects to the computed positions. Each target entry that
            // exists on the diagram gets its current and target index. Moves are then simulated on
            // a list, largest distance first, shifting the entries in between. Only when the
            // simulation ends with every entry at its target are the index commands added to undo
            // and Objects rebuilt; otherwise the order is left unchanged.
            Dictionary<int, Tuple<int, AlfaDiagramObject>> source = new Dictionary<int, Tuple<int, AlfaDiagramObject>>();
            for (int i = 0; i < designerDiagram.Objects.Count; i++)
            {
                var el = designerDiagram.Objects[i];
                source.Add(el.UniqueId, new Tuple<int, AlfaDiagramObject>(i, el));
            }
            RecalculateTargetZOrder(target, source);
            // Prepare data for mutation
            List<ZOrderInfo> infos = new List<ZOrderInfo>(designerDiagram.Objects.Count);
            foreach (var id in target.Keys)
            {
                var key = (int)id;
                if (!source.TryGetValue(key, out var obj))
                    continue;

                var zn = target[id];
                if (zn == null)
                    continue;

                var i = (int)zn;
                ZOrderInfo info = new ZOrderInfo { Id = key, SourcePos = obj.Item1, TargetPos = i, CurrentPos = obj.Item1, DObject = obj.Item2 };
                infos.Add(info);
            }

            // Sort in z order
            infos.Sort((x, y) => x.SourcePos - y.SourcePos);
            List<ZOrderInfo> order = new List<ZOrderInfo>(infos); //copy sorted list

            // Sort in absolute moved distance
            order.Sort((x, y) =>
            {
                var delta1 = Math.Abs(x.CurrentPos - x.TargetPos);
                var delta2 = Math.Abs(y.CurrentPos - y.TargetPos);
                return delta2 - delta1;
            });

            // Move element if not placed
            List<AlfaDiagramCommandObjectIndex> undoManageList = new List<AlfaDiagramCommandObjectIndex>();
            foreach (ZOrderInfo info in order)
            {
                var indexOld = info.CurrentPos;
                var indexNew = info.TargetPos;
                if (indexOld == indexNew)
                    continue; // already set, but should be rare

                infos.RemoveAt(indexOld);
                if (indexNew == infos.Count)
                    infos.Add(info);
                else
                    infos.Insert(indexNew, info);
                info.CurrentPos = indexNew;
                AlfaDiagramCommandObjectIndex cmd = new AlfaDiagramCommandObjectIndex(designerDiagram, info.DObject, indexNew, indexOld);
                undoManageList.Add(cmd);

                // Adjust all intermediate elements
                var minIndex = indexNew + 1;
                var maxIndex = indexOld + 1;
                var add = 1;
                if (indexNew > indexOld)
                {
                    minIndex = indexOld;
                    maxIndex = indexNew;
                    add = -1;
                }
                for (var j = minIndex; j < maxIndex; j++)
                {
                    infos[j].CurrentPos += add;
                }
            }
            // The commands are only added to undo; the actual reordering is done by SetOrder.
            if (infos.Where(info => info.CurrentPos != info.TargetPos).Count() == 0)
            {
                foreach (var cmd in undoManageList)
                {
                    designerDiagram.UndoManager.AddCommand(cmd);
                }
                SetOrder(infos);
            }
        }

        /// <summary>
        /// Sorts by target position and refills Objects with exactly these objects, in that order.
        /// </summary>
        private void SetOrder(List<ZOrderInfo> infos)
        {
            infos.Sort((x, y) => x.TargetPos - y.TargetPos);
            designerDiagram.Objects.Clear();
            foreach (ZOrderInfo info in infos)
            {
                designerDiagram.Objects.Add(info.DObject);
            }
        }

        /// <summary>
        /// Positions of one object during the z-order simulation. SourcePos is the index before the
        /// update, CurrentPos the index while moves are simulated, and TargetPos the wanted index.
        /// </summary>
        class ZOrderInfo
        {
            public int Id;
            public int SourcePos;
            public int CurrentPos;
            public int TargetPos;
            public AlfaDiagramObject DObject;

            public override string ToString()
            {
                return string.Format("id:{0} cp: {1} tp:{2} sp:{3}", Id, CurrentPos, TargetPos, SourcePos);
            }
        }
        #endregion

        #region Diagram defined operations

        /// <summary>
        /// Creates a bitmap node for a document; an empty document path returns false. The bitmap
        /// is owned by the client node id or -1, registered with a create command and placed from
        /// the client node. It is then resized to its image: pixel sizes are divided by the device
        /// pixel ratio, rounded up, and converted to logical units.
        /// </summary>
        private bool AddBitmapNode(DNode jNode, AlfaReference aDocRef)
        {
            bool bPropRescan = designerDiagram.ObjectRescanProperties;
            bool bDBChanges = false;
            try
            {
                designerDiagram.ObjectRescanProperties = true;
                // Prepare node
                string strPath = ModelSource.DocManager.RefToPath(aDocRef);
                if (strPath == "")
                {
                    return false;
                }
                int jOwner = jNode.Id ?? -1;
                AlfaDiagramBitmap aBitmap = (AlfaDiagramBitmap)designerDiagram.CreateObjectByName("Bitmap", jOwner);
                aBitmap.ImagePath = strPath;
                designerDiagram.SetOwner(aBitmap);
                aBitmap.State = designerDiagram.State;
                aBitmap.Initialized = true;
                aBitmap.PostCreate();

                designerDiagram.IdHash[aBitmap.UniqueIdStr] = aBitmap;
                aBitmap.SetShapeImage();
                AlfaDiagramCommandCreate cmd = new AlfaDiagramCommandCreate(designerDiagram, aBitmap);
                designerDiagram.UndoManager.AddCommand(cmd);

                objectConverter.UpdateNode(aBitmap, jNode);
                aBitmap.ImageScaling = DiagramShapeImageScaling.Scale;
                // Override node size
                AlfaDiagramNodeShape shape = aBitmap.Shape as AlfaDiagramNodeShape;
                if (shape.Image != null)
                {
                    var img = shape.Image.Image;
                    if (img != null && img.Width > 0 && img.Height > 0)
                    {
                        AlfaDRect rect = aBitmap.Box;
                        // Example: a 401 pixel wide image at ratio 2 gives the ceiling of 200.5,
                        // which is 201, before GetLogCeilingValue is applied.
                        rect.Width = objectConverter.GetLogCeilingValue((int)Math.Ceiling(img.Width / devicePixelRatio));
                        rect.Height = objectConverter.GetLogCeilingValue((int)Math.Ceiling(img.Height / devicePixelRatio));
                        aBitmap.Box = rect;
                    }
                }
            }
            finally
            {
                designerDiagram.ObjectRescanProperties = bPropRescan;
            }
            return bDBChanges;
        }

        /// <summary>
        /// Create std class node.
        /// </summary>
        /// <param name="jNode">  </param>
        /// <param name="aRef"></param>
        /// <param name="aSource"></param>
        /// <param name="pev"></param>
        private bool CreateClassNode(DNode jNode, AlfaReference aRef, string aSource,PresentationEvent pev)
        {
            // Creates the user item for a new instance after a create or copy action. When the
            // action object prepared earlier is a node, it lends its definition and group owner.
            // Otherwise the owner is searched from the occupied rectangle after layout and rescan.
            // The engine's OnCreated runs and the new item becomes the only selection. Returns
            // true unless an exception occurs.
            AlfaDiagramObject aDiagramObj = null;
            if (pev.ActionInfo != null && pev.ActionInfo.Argument != null)
            {
                aDiagramObj = (AlfaDiagramObject)pev.ActionInfo.Argument;
            }
            bool bPropRescan = designerDiagram.ObjectRescanProperties;
            try
            {
                designerDiagram.ObjectRescanProperties = true;
                int jOwner = jNode.Id ?? -1;
                AlfaDiagramUserItem aDiagramTmp = designerDiagram.CreateUserItem(aRef, aSource, new AlfaDRect(), false, jOwner);
                AlfaDiagramObject jOwnerObj = null;
                if (aDiagramObj is { } && aDiagramObj is AlfaDiagramNode)
                {
                    aDiagramTmp.NodeDef = ((AlfaDiagramNode)aDiagramObj).NodeDef;
                    jOwnerObj = aDiagramObj.GroupOwner;
                }
                AlfaDiagramCommandCreate cmd = new AlfaDiagramCommandCreate(designerDiagram, aDiagramTmp);
                designerDiagram.UndoManager.AddCommand(cmd);
                objectConverter.UpdateNodeLayout(aDiagramTmp, jNode);
                aDiagramTmp.Rescan();
                AlfaDRect DR = aDiagramTmp.OccupiedRectangle();
                DiagramBaseEngine engine = GetDiagramEngine(designerDiagram);
                if (jOwnerObj == null)
                {
                    jOwnerObj = engine.FindGroupOwner(aDiagramTmp, DR);
                }
                if (jOwnerObj != null)
                {
                    jOwnerObj.AddGroupItem(aDiagramTmp);
                    jOwnerObj.AdjustPositionToGroup();
                }
                AlfaDiagramObjectActionEventArgs aAction = new AlfaDiagramObjectActionEventArgs(aDiagramTmp, null);
                engine.OnCreated(designerDiagram, aAction);
                designerDiagram.State.Selected.Clear();
                designerDiagram.State.Selected.Add(aDiagramTmp);
            }
            finally
            {
                designerDiagram.ObjectRescanProperties = bPropRescan;
            }
            return true;
        }

        /// <summary>
        /// Create draw link for the object.
        /// </summary>
        private bool CreateRelation(AlfaButton aBtn, DEdge jLink, DPort sourcePort, DPort targetPort, string aSource, AlfaDiagramLink evObj)
        {
            // Draws a relation between the port owners. Both nodes get a new port, and create,
            // link and port relation commands are added to undo; only the two port relation
            // commands are executed here. Layout comes from the client edge, and a link without
            // bends is reconfigured. CreateRelationSemantic then runs on the engine and its result
            // is returned; the link becomes the selection.
            AlfaDiagramNode aTmp = (AlfaDiagramNode)designerDiagram.IdHash[sourcePort.Owner.ToString()];
            AlfaDiagramNode aOther = (AlfaDiagramNode)designerDiagram.IdHash[targetPort.Owner.ToString()];
            var bDBChanges = false;
            bool bPropRescan = designerDiagram.ObjectRescanProperties;
            try
            {
                designerDiagram.ObjectRescanProperties = true;
                if ((aTmp != null) || (aOther != null))
                {
                    // The client edge id, or -1, is passed to CreateUserLink.
                    int jOwner = jLink.Id ?? -1;
                    AlfaDiagramLink li = designerDiagram.CreateUserLink(aTmp, aOther, AlfaReference.Empty, aSource, jOwner);
                    if ((evObj is { }) && (evObj is { }))
                    {
                        li.ConDef = evObj.ConDef;
                    }

                    // Add ports
                    AlfaDiagramPort p = aTmp.CreatePort();
                    AlfaDiagramPort p2 = aOther.CreatePort();
                    AlfaDiagramCommand cmd;
                    cmd = new AlfaDiagramCommandCreatePort(designerDiagram, aTmp, p);
                    designerDiagram.UndoManager.AddCommand(cmd);
                    cmd = new AlfaDiagramCommandCreatePort(designerDiagram, aOther, p2);
                    designerDiagram.UndoManager.AddCommand(cmd);

                    cmd = new AlfaDiagramCommandCreate(designerDiagram, li);
                    designerDiagram.UndoManager.AddCommand(cmd);
                    cmd = new AlfaDiagramCommandLinkRelation(designerDiagram, aTmp, li, true, true);
                    designerDiagram.UndoManager.AddCommand(cmd);
                    cmd = new AlfaDiagramCommandLinkRelation(designerDiagram, aOther, li, false, true);
                    designerDiagram.UndoManager.AddCommand(cmd);
                    cmd = new AlfaDiagramCommandLinkPortRelation(designerDiagram, li, p, true, true);
                    designerDiagram.UndoManager.AddCommand(cmd);
                    cmd.Execute();
                    cmd = new AlfaDiagramCommandLinkPortRelation(designerDiagram, li, p2, false, true);
                    designerDiagram.UndoManager.AddCommand(cmd);
                    cmd.Execute();

                    objectConverter.UpdateEdgeLayout(li, jLink);
                    if (jLink.Bends == null || jLink.Bends.Count == 0)
                    {
                        li.ReconfigureLink();
                    }

                    bDBChanges = GetDiagramEngine(designerDiagram).CreateRelationSemantic(aBtn, li);
                    designerDiagram.State.Selected.Clear();
                    designerDiagram.State.Selected.Add(li);
                }
            }
            finally
            {
                designerDiagram.ObjectRescanProperties = bPropRescan;
            }
            return bDBChanges;
        }

        /// <summary>
        /// Create draw link for the object.
        /// </summary>
        private void CreateClassConnection(AlfaReference aRef, DEdge jLink, DPort sourcePort, DPort targetPort, string aSource, AlfaDiagramLink evObj)
        {
            // Same drawing steps as CreateRelation, but the link refers to the created connection
            // instance aRef and no semantic step follows.
            AlfaDiagramNode aTmp = (AlfaDiagramNode)designerDiagram.IdHash[sourcePort.Owner.ToString()];
            AlfaDiagramNode aOther = (AlfaDiagramNode)designerDiagram.IdHash[targetPort.Owner.ToString()];
            if ((aTmp != null) || (aOther != null))
            {
                int jOwner = jLink.Id ?? -1;
                AlfaDiagramLink li = designerDiagram.CreateUserLink(aTmp, aOther, aRef, aSource, jOwner);
                if ((evObj is { }) && (evObj is { }))
                {
                    li.ConDef = evObj.ConDef;
                }

                // Add ports
                AlfaDiagramPort p = aTmp.CreatePort();
                AlfaDiagramPort p2 = aOther.CreatePort();
                AlfaDiagramCommand cmd;
                cmd = new AlfaDiagramCommandCreatePort(designerDiagram, aTmp, p);
                designerDiagram.UndoManager.AddCommand(cmd);
                cmd = new AlfaDiagramCommandCreatePort(designerDiagram, aOther, p2);
                designerDiagram.UndoManager.AddCommand(cmd);

                cmd = new AlfaDiagramCommandCreate(designerDiagram, li);
                designerDiagram.UndoManager.AddCommand(cmd);
                cmd = new AlfaDiagramCommandLinkRelation(designerDiagram, aTmp, li, true, true);
                designerDiagram.UndoManager.AddCommand(cmd);
                cmd = new AlfaDiagramCommandLinkRelation(designerDiagram, aOther, li, false, true);
                designerDiagram.UndoManager.AddCommand(cmd);
                cmd = new AlfaDiagramCommandLinkPortRelation(designerDiagram, li, p, true, true);
                designerDiagram.UndoManager.AddCommand(cmd);
                cmd.Execute();
                cmd = new AlfaDiagramCommandLinkPortRelation(designerDiagram, li, p2, false, true);
                designerDiagram.UndoManager.AddCommand(cmd);
                cmd.Execute();

                objectConverter.UpdateEdgeLayout(li, jLink);
                if (jLink.Bends == null || jLink.Bends.Count == 0)
                {
                    li.ReconfigureLink();
                }
                designerDiagram.State.Selected.Clear();
                designerDiagram.State.Selected.Add(li);
            }
        }

        /// <summary>
        /// Synchronize diagram without actions.
        /// </summary>
        /// <param name="dev"> Diagram event </param>
        private void SynchronizeDiagram(DiagramDesignerEvent dev)
        {
            // Applies the client's SyncDiagram before an action. A graph with no nodes, ports,
            // edges or labels only updates the id counter. Settings and graph changes run in their
            // own undo group, which is undone on failure. The undo manager is cleared in every
            // case, so synchronization stays outside the action's later undo group. Exceptions
            // still propagate to HandleEvent.
            DGraph jGraph = dev.SyncDiagram;
            if (jGraph == null)
            {
                return;
            }
            DiagramSettings jSettings = jGraph.Settings;
            if (jGraph.Nodes.Count == 0 && jGraph.Ports.Count == 0 && jGraph.Edges.Count == 0 && jGraph.Labels.Count == 0)
            {
                if (jGraph.IdCounter != null)
                {
                    designerDiagram.UniqueIdCounter = (int)jGraph.IdCounter;
                }
                jGraph = null;
            }
            if (jGraph == null && jSettings == null)
            {
                return;
            }
            designerDiagram.UndoManager.StartGroup();
            bool statusOk = false;
            try
            {
                if (jSettings != null)
                {
                    // Set diagram attribute and update diagram actions only when this is necessary.
                    objectConverter.ToLogValues(jSettings);
                    // Settings are converted to logical values first, and the old settings are
                    // read from the diagram, so the command holds both.
                    MibeNor.Model.Response.AlfaControlModels.Diagram.DiagramSettings oldSettings = AlfaPresentationDiagramEditor.GetDiagramSettings(designerDiagram, false, 4);
                    AlfaDiagramCommandSettings cmd = new AlfaDiagramCommandSettings(designerDiagram, oldSettings, jSettings);
                    cmd.Execute();
                    designerDiagram.UndoManager.AddCommand(cmd);
                    designerDiagram.Modified = true;
                }
                if (jGraph != null)
                {
                    // Update diagram from its model
                    UpdateDiagram(jGraph, designerDiagram);
                }
                statusOk = true;
            }
            finally
            {
                designerDiagram.UndoManager.CloseGroup(true);
                if (!statusOk)
                {
                    designerDiagram.UndoManager.Undo();
                }
                designerDiagram.UndoManager.Clear();
            }
        }

        /// <summary>
        /// Numbers every selected object through ClipboardEnumerate. While those numbers are set,
        /// each object no longer valid for selection is removed from the selection, walking
        /// backwards so indexes stay valid. Finally every number is reset to -1.
        /// </summary>
        private void RescanSelectedObjectsBeforeRemove()
        {
            // Mark all to be deleted
            int relIndex = 0;
            AlfaDiagramObjectArray removes = new AlfaDiagramObjectArray();
            AlfaDiagramObjectArray selected = designerDiagram.State.Selected;
            foreach (AlfaDiagramObject el in selected)
            {
                el.ClipboardEnumerate(ref relIndex);
                removes.Add(el);
            }

            // Narrow list of selected
            for (int i = selected.Count - 1; i >= 0; i--)
            {
                if (!selected[i].IsValid(AlfaDiagramObjectCheck.ForSelect))
                {
                    selected.RemoveAt(i);
                }
            }

            // Reset relIndexes
            foreach (AlfaDiagramObject el in removes)
            {
                el.ClipNumber = -1;
            }
        }

        /// <summary>
        /// Removes the selection one object at a time, always taking the first, until it is empty.
        /// Unless bGraphicOnly is set, the engine's DeleteDesignerObject runs first, and the result
        /// becomes true once any deletion reports a change; results false, true, false give true.
        /// An exception stops the loop and raises a message popup.
        /// </summary>
        private bool RemoveObjects(PresentationEvent e, DiagramDesignerEvent dev, bool bGraphicOnly)
        {
            if (designerDiagram.State.Selected.Count == 0)
            {
                return false;
            }
            if (bGraphicOnly)
            {
                RescanSelectedObjectsBeforeRemove();
            }
            bool bDBChanges = false;
            while (designerDiagram.State.Selected.Count > 0)
            {
                AlfaDiagramObject aDiagramTmp = designerDiagram.State.Selected[0];
                try
                {
                    if (!bGraphicOnly)
                    {
                        bool bChanges = GetDiagramEngine(designerDiagram).DeleteDesignerObject(aDiagramTmp);
                        if (!bDBChanges)
                        {
                            bDBChanges = bChanges;
                        }
                    }
                    aDiagramTmp.RemoveCascade();
                }
                catch (Exception x)
                {
                    e.ResponseParts.Add(EmptyResponseModel.Default);
                    e.PendingEvent = new PresentationEvent(e.Sender, PresentationEventType.Message_Show);
                    e.PendingEvent.EventMessage = new EventMessage(x);
                    e.PendingEvent.Sender = GetPresentationObject(designerDiagram);
                    manager.CreatePendingEvent(e);
                    break;
                }
            }
            return bDBChanges;
        }

        private AlfaDiagramClipInfo GetClipInfo()
        {
            // The clipboard lives in the solution settings under a fixed key and is created on
            // first use, so it is shared through the solution rather than held by this handler.
            const string cFieldName = "DiagramDesignerClipInfo";
            AlfaDiagramClipInfo clip = (AlfaDiagramClipInfo)ModelSource.Solution.GetSettings(cFieldName);
            if (clip == null)
            {
                clip = new AlfaDiagramClipInfo();
                ModelSource.Solution.SetSettings(cFieldName, clip);
            }
            return clip;
        }

        /// <summary>
        /// Paste is available whenever a buffer exists.
        /// </summary>
        private bool IsPasteAvailable()
        {
            AlfaDiagramClipInfo clip = GetClipInfo();
            return clip.Buffer != null;
        }

        private bool CreateClipInfo(DiagramDesignerEvent dev)
        {
            // The buffer is cleared first, so a copy that fails leaves paste unavailable. The
            // selection is rebuilt from the event's ids and serialized by the engine.
            AlfaDiagramClipInfo clip = GetClipInfo();
            clip.Buffer = null;
            if (dev.RelativeIds == null || dev.RelativeIds.Count == 0)
            {
                return false;
            }
            SetSelectionFromIds(dev.RelativeIds);
            if (designerDiagram.State.Selected.Count == 0)
            {
                return false;
            }
            AlfaDiagramObjectArray objects = new AlfaDiagramObjectArray(designerDiagram.State.Selected.Count);
            objects.Add(designerDiagram.State.Selected);
            AlfaBuffer xmlBuffer = GetDiagramEngine(designerDiagram).CreateClipInfo(objects);
            clip.Buffer = xmlBuffer;
            return xmlBuffer != null;
        }

        private bool CreatePastedObjects(DiagramDesignerEvent dev)
        {
            // Pastes the buffer through the engine, rescans, and selects the pasted objects. ok is
            // true whenever a buffer existed, even if the engine returned no objects.
            bool ok = false;
            if (IsPasteAvailable())
            {
                AlfaDiagramObjectArray objects = GetDiagramEngine(designerDiagram).PasteNativeObjects(GetClipInfo().Buffer);
                designerDiagram.Dirty = true;
                designerDiagram.Rescan();
                if (objects != null)
                {
                    designerDiagram.State.Selected.Clear();
                    for (int i = 0; i < objects.Count; i++)
                    {
                        AlfaDiagramObject jDiagram = objects[i];
                        designerDiagram.State.Selected.Add(jDiagram);
                    }
                }
                ok = true;
            }
            return ok;
        }

        private void SetDefaultActionObject(DiagramDesignerEventState devState)
        {
            // One placeholder is created on first use and reused by every options editor.
            AlfaDiagramObject aDiagramObj = actionObjectPlaceHolder;
            if (aDiagramObj == null)
            {
                actionObjectPlaceHolder = designerDiagram.CreateNewUserItemObject();
                aDiagramObj = actionObjectPlaceHolder;
            }
            devState.ActionObject = aDiagramObj;
        }

        private AlfaInstance GetOptionsInstance(string aClassName, DiagramDesignerEventState devState)
        {
            // Returns null for an unknown class. The instance is created once per class name and
            // reused, so the completion reads the same instance whose reference the editor action
            // was given.
            AlfaClass aClass = ModelSource.FindClassByName(aClassName);
            if (aClass == null)
            {
                return null;
            }
            if (!actionInstances.TryGetValue(aClassName, out var anInst))
            {
                anInst = ModelSource.CreateTmpInstance(aClass);
                actionInstances.Add(aClassName, anInst);
            }
            return anInst;
        }

        private void FillOptionsInstance(AlfaInstance anInst, AlfaDiagramObjectArray objects, string aSubType)
        {
            // Fills the options instance with the values currently shown, mostly taken from the
            // first object given. The switch is on the instance's class name, and unknown classes
            // are left untouched.
            string cName = anInst.Class.Name;
            switch (cName)
            {
                case "CntxDDFillColor":
                    {
                        DiagramShapeBackBrushDef aBackBrushDef = new DiagramShapeBackBrushDef();
                        DiagramShapeBackBrushType aBackBrushType = DiagramShapeBackBrushType.Solid;
                        // User items whose background shape is hidden keep their brush on
                        // OriginalBackShape, which is read instead.
                        if (objects.Count > 0)
                        {
                            var dObj = objects[0];
                            if (dObj is AlfaDiagramUserItem)
                            {
                                var dObj2 = (AlfaDiagramContainerShape)dObj.Shape;
                                if (!dObj2.VisibleBackgroundShape && dObj2.OriginalBackShape != null)
                                {
                                    aBackBrushDef = dObj2.OriginalBackShape.BackBrushDef;
                                    aBackBrushType = dObj2.OriginalBackShape.BackBrushType;
                                }
                                else
                                {
                                    aBackBrushDef = dObj.Shape.BackBrushDef;
                                    aBackBrushType = dObj.Shape.BackBrushType;
                                }
                            }
                            else
                            {
                                aBackBrushDef = dObj.Shape.BackBrushDef;
                                aBackBrushType = dObj.Shape.BackBrushType;
                            }
                        }

                        MibeNor.Model.Response.AlfaControlModels.Diagram.DBrush db = new MibeNor.Model.Response.AlfaControlModels.Diagram.DBrush
                        {
                            SC = AlfaColorTranslator.ToHtmlHex(aBackBrushDef.StartColor),
                            MC = AlfaColorTranslator.ToHtmlHex(aBackBrushDef.MiddleColor),
                            EC = AlfaColorTranslator.ToHtmlHex(aBackBrushDef.EndColor),
                            R = aBackBrushDef.Ratio,
                            Type = (int?)aBackBrushType
                        };
                        // Direction is the brush type's enum value minus 2, floored at 0. A value
                        // of 3 gives 1, and anything below 2 gives 0.
                        int direction = ((int)aBackBrushType - 2);
                        if (direction < 0)
                        {
                            direction = 0;
                        }
                        anInst.PutValue("GradientEnabled", true);
                        anInst.PutValue("Direction", direction.ToString());
                        bool isGradient = aBackBrushType == DiagramShapeBackBrushType.HorizontalGradient || aBackBrushType == DiagramShapeBackBrushType.VerticalGradient;
                        anInst.PutValue("IsGradient", isGradient);
                        // The brush itself is stored as JSON in Value.
                        anInst.PutValue("Value", QuanoLix.JsonUtils.SerializeObject(db, false, false));
                    }
                    break;
                case "CntxDDOutlineColor":
                    {
                        // The outline color goes into MC of a brush with type 1 and empty start
                        // and end colors, and gradients are disabled.
                        PenAttributes aOutlineAttributes = new PenAttributes();
                        if (objects.Count > 0)
                        {
                            var dObj = objects[0];
                            if (dObj is AlfaDiagramUserItem)
                            {
                                var dObj2 = (AlfaDiagramContainerShape)dObj.Shape;
                                if (!dObj2.VisibleBackgroundShape && dObj2.OriginalBackShape != null)
                                {
                                    aOutlineAttributes = dObj2.OriginalBackShape.PenAttr;
                                }
                                else
                                {
                                    aOutlineAttributes = dObj.Shape.PenAttr;
                                }
                            }
                            else
                            {
                                aOutlineAttributes = objects[0].Shape.PenAttr;
                            }
                        }

                        MibeNor.Model.Response.AlfaControlModels.Diagram.DBrush db = new MibeNor.Model.Response.AlfaControlModels.Diagram.DBrush
                        {
                            SC = "",
                            MC = AlfaColorTranslator.ToHtmlHex(aOutlineAttributes.Color),
                            EC = "",
                            R = 0,
                            Type = 1
                        };
                        anInst.PutValue("GradientEnabled", false);
                        anInst.PutValue("IsGradient", false);
                        anInst.PutValue("Value", QuanoLix.JsonUtils.SerializeObject(db, false, false));
                    }
                    break;
                case "CntxFontProperties":
                    {
                        TextAttributes aFontAttributes = new TextAttributes();
                        // Without a subtype, the object's text attributes are used. Subtype Lane
                        // on a pool uses the lane attributes, and any other combination keeps the
                        // default attributes.
                        if (objects.Count > 0)
                        {
                            if (aSubType.IsEmptyOrNull())
                            {
                                aFontAttributes = objects[0].TextAttr;

                            }
                            else if (aSubType == "Lane" && objects[0] is AlfaDiagramPool)
                            {
                                aFontAttributes = ((AlfaDiagramPool)objects[0]).LaneTextAttr;
                            }
                        }
                        // The application font family, when set, replaces the object's family
                        // name.
                        string familyName = AlfaPresentationDiagramEditor.GetAppFontFamily(ModelSource);
                        if (familyName.IsEmptyOrNull())
                        {
                            familyName = aFontAttributes.Name;
                        }
                        anInst.PutValue("Name", familyName);
                        anInst.PutValue("Size", (double)aFontAttributes.Size);
                        anInst.PutValue("Bold", aFontAttributes.Bold);
                        anInst.PutValue("Italic", aFontAttributes.Italic);
                        anInst.PutValue("HorAlignment", aFontAttributes.HorAlign.ToString());
                        anInst.PutValue("VerAlignment", aFontAttributes.VerAlign.ToString());
                        anInst.PutValue("Orientation", aFontAttributes.Orientation.ToString());
                        anInst.PutValue("WordWrap", aFontAttributes.WordWrap);
                        anInst.PutValue("Color", ColorTranslator.ToHtml(aFontAttributes.Color));
                    }
                    break;
                case "CntxGenerateNetOptions":
                    {
                        AlfaDiagramNetOptions options = GetDiagramEngine(designerDiagram).GetGenerateNetOptions(objects);
                        anInst.PutValue("VerDistance", options.VerDistance);
                        anInst.PutValue("HorDistance", options.HorDistance);
                        anInst.PutValue("Placement", options.Horizontal ? "Horizontally" : "Vertically");
                        anInst.PutValue("MaxDepth", options.Levels);
                        anInst.PutValue("Backward", options.Reverse);
                        // Every available connection is preselected: reference i of the options
                        // class stands for connection i, and SetNetOptionsValues maps the instance
                        // id back to that index. Example: three connections give ids 0, 1 and 2.
                        int cId = anInst.Class.Id;
                        AlfaRefArray lst = new AlfaRefArray();
                        for (int i = 0; i < options.AvailableConnections.Count; i++)
                        {
                            var ref1 = new AlfaReference(cId, i);
                            lst.Add(ref1);
                        }
                        // Set the check options for generation.
                        anInst.PutValue("ConnectionTypes", lst);
                    }
                    break;
                case "CntxGenerateDefaultObjects":
                    {
                        AlfaDiagramGenDefObjectsOptions options = GetDiagramEngine(designerDiagram).GetGenerateDefObjectsOptions();
                        // Set values of the options which are used.
                        anInst.PutValue("VerDistance", options.VerDistance >= 0 ? options.VerDistance : Int32.MinValue);
                        anInst.PutValue("HorDistance", options.HorDistance >= 0 ? options.HorDistance : Int32.MinValue);
                        anInst.PutValue("Placement", options.Horizontal ? "Horizontally" : "Vertically");
                        int cId = anInst.Class.Id;
                        AlfaRefArray lst = new AlfaRefArray();
                        for (int i = 0; i < options.AvailableQueryReports.Count; i++)
                        {
                            var ref1 = new AlfaReference(cId, i);
                            lst.Add(ref1);
                        }

                        anInst.PutValue("Queries", lst);
                    }
                    break;
                case "CntxUpdateSubordinates":
                    {
                        bool bGroupTableLayout = false;
                        bool bKeepLayout = false;
                        int jKeepLayout = 0;
                        bool bByRows = true;
                        AlfaDiagramNode aDiagramObj = null;
                        // The first object must be a node, or the cast throws. A positive
                        // GroupRows means organization by rows; otherwise the column count is
                        // shown.
                        if (objects.Count > 0)
                        {
                            aDiagramObj = (AlfaDiagramNode)objects[0];
                        }
                        if (aDiagramObj != null)
                        {
                            bGroupTableLayout = aDiagramObj.GroupTableLayout;
                            bKeepLayout = aDiagramObj.KeepTableLayout;
                            if (aDiagramObj.GroupRows > 0)
                            {
                                jKeepLayout = aDiagramObj.GroupRows;
                                bByRows = true;
                            }
                            else
                            {
                                jKeepLayout = aDiagramObj.GroupColumns;
                                bByRows = false;
                            }
                        }
                        anInst.PutValue("GroupTableLayout", bGroupTableLayout);
                        anInst.PutValue("Reapply", bKeepLayout);
                        anInst.PutValue("Organize", bByRows ? "Organize by Rows" : "Organize by Columns");
                        anInst.PutValue("Count", jKeepLayout);
                    }
                    break;
                case "CntxDiagramSettings":
                    {
                        AlfaDiagramAttributes da = designerDiagram.Attributes;
                        anInst.PutValue("CenterConnections", da.CenterConnection);
                        anInst.PutValue("ElbowedConnections", da.StraitConnection);
                        anInst.PutValue("GridMode", da.GridMode);
                        anInst.PutValue("DrawGrid", da.DrawGrid);
                        anInst.PutValue("GridSize", da.GridX);
                        anInst.PutValue("WarnLayoutChanges", da.WarnOnSemanticLayoutChanges);
                        anInst.PutValue("AutomaticallyRescan", da.RescanOnLoad);
                        anInst.PutValue("SaveWorkInProgress", da.SaveWorkInProgress);
                        anInst.PutValue("SavePeriod", da.AutoSavePeriod);
                        anInst.PutValue("SmoothingLength", da.SmoothingLength);
                        DiagramPageFormatInfo jPage = CreateDiagramPageInfo(designerDiagram);
                        anInst.PutValue("Landscape", jPage.Landscape);
                        anInst.PutValue("Format", jPage.Format);
                        anInst.PutValue("Width", jPage.Width);
                        anInst.PutValue("Height", jPage.Height);
                        anInst.PutValue("DiagramSizeUnit", jPage.SizeUnit);
                    }
                    break;
                case "CntxPoolSettings":
                    {
                        // The pool defaults are replaced by the first object's values only when
                        // that object is a pool.
                        MibeNor.Model.Response.AlfaControlModels.Diagram.DPool jPool = DPool.Default;
                        AlfaDiagramPool aPool = null;
                        if ((objects.Count > 0) && (objects[0] is AlfaDiagramPool))
                        {
                            aPool = (AlfaDiagramPool)objects[0];
                        }
                        if (aPool != null)
                        {
                            jPool.TitlePosition = aPool.TitlePosition;
                            jPool.PoolTextHeight = aPool.PoolTextHeight;
                            jPool.LaneTextHeight = aPool.LaneTextHeight;
                        }
                        anInst.PutValue("HeaderPosition", jPool.TitlePosition);
                        anInst.PutValue("PoolHeaderSize", jPool.PoolTextHeight);
                        anInst.PutValue("LaneHeaderSize", jPool.LaneTextHeight);
                    }
                    break;
            }
        }

        private DiagramPageFormatInfo CreateDiagramPageInfo(AlfaDiagram aDiagram)
        {
            // Landscape is first copied and then recomputed from the size: 297 by 210 gives true,
            // and equal sides give false.
            DiagramPageFormatInfo jInfo = new DiagramPageFormatInfo();
            jInfo.Landscape = aDiagram.Landscape;
            jInfo.Format = aDiagram.Format;
            jInfo.Width = aDiagram.Width;
            jInfo.Height = aDiagram.Height;
            jInfo.SizeUnit = aDiagram.FormatSizeUnit;
            jInfo.Landscape = jInfo.Width > jInfo.Height;
            return jInfo;
        }

        internal class DiagramPageFormatInfo
        {
            /// <summary>
            /// Page format values handed to the diagram settings editor.
            /// </summary>
            public string Format = "";
            public bool Landscape = true;
            public AlfaDiagramFormatSizeUnit SizeUnit;
            public double Width;
            public double Height;
        }

        #region Operations logic

        /// <summary>
        /// Generate default objects operation.
        /// </summary>
        /// <param name="dev"> Diagram event </param>
        /// <returns> Yes if changes are done, no otherwise. </returns>
        /// <exception cref="TorlafenSolutionException"> for invalid options data. </exception>
        public bool GenerateDefObjectsInternal(DiagramDesignerEvent dev)
        {
            // Generates default objects from the cached editor instance. Layout mode is switched
            // off for the operation and restored in finally. When the engine does not flag
            // generation as enabled, at least one query must be chosen. Success means at least one
            // object was created, and those objects become the selection.
            DiagramBaseEngine engine = GetDiagramEngine(designerDiagram);
            bool bViewdrawStatus = designerDiagram.LayoutMode;
            designerDiagram.LayoutMode = false;
            bool bOk = false;
            try
            {
                // Create options by the request.
                string devState = "CntxGenerateDefaultObjects";
                DiagramDesignerEventState state = GetEventState(dev);
                AlfaInstance anInst = GetOptionsInstance(devState, state);
                AlfaDiagramGenDefObjectsOptions jPar = engine.GetGenerateDefObjectsOptions();
                SetDefObjectsOptionsValues(jPar, anInst);
                if (!engine.GenerateDefObjectsEnabled)
                {
                    if ((jPar.QueryReports == null) || (jPar.QueryReports.Count == 0))
                    {
                        throw new AlfaSolutionException(AlfaCore.Tr.Translate("No selected queries."));
                    }
                }
                AlfaDiagramObjectArray objects = engine.GenerateDefaultObjects(jPar);
                if ((objects != null) && (objects.Count > 0))
                {
                    designerDiagram.Modified = true;
                    designerDiagram.Dirty = true;
                    engine.RescanDesignerDiagram();
                    designerDiagram.State.Selected.Set(objects);
                    bOk = true;
                }
            }
            finally
            {
                designerDiagram.LayoutMode = bViewdrawStatus;
            }
            return bOk;
        }

        /// <summary>
        /// Set values into options from interactive editor.
        /// </summary>
        /// <param name="options">  </param>
        /// <param name="anInst"></param>
        public void SetDefObjectsOptionsValues(AlfaDiagramGenDefObjectsOptions options, AlfaInstance anInst)
        {
            // Reads the editor values into the options. Int.MinValue means empty, and negative
            // distances are ignored. The instance id of each chosen query reference indexes
            // AvailableQueryReports, and out-of-range ids are dropped. Example: ids 0 and 5 with
            // three queries available keep only the first query's name.
            AlfaContext context = ModelSource.Context;
            int val = context.GetIntValue(anInst, "HorDistance");
            if (val != int.MinValue)
            {
                if (val >= 0)
                {
                    options.HorDistance = val;
                }
            }
            val = context.GetIntValue(anInst, "VerDistance");
            if (val != int.MinValue)
            {
                if (val >= 0)
                {
                    options.VerDistance = val;
                }
            }
            string strVal = context.GetStrValue(anInst, "Placement");
            options.Horizontal = (strVal == "Horizontally");
            AlfaRefArray jReps = context.GetRefArrayValue(anInst, "Queries");
            List<string> queries = new List<string>();
            for (int i = 0; i < jReps.Count; i++)
            {
                int item = jReps[i].InstanceId;
                if ((item >= 0) && (item < options.AvailableQueryReports.Count))
                {
                    queries.Add(options.AvailableQueryReports[item].Item1);
                }
            }
            options.QueryReports = queries;
        }

        /// <summary>
        /// Generate net operation.
        /// </summary>
        /// <param name="dev"> Diagram event </param>
        /// <returns> Yes if changes are done, no otherwise. </returns>
        /// <exception cref="TorlafenSolutionException"> for invalid options data. </exception>
        public bool GenerateNetInternal(DiagramDesignerEvent dev)
        {
            // Generates nets from every selected semantic node, using the connections chosen in
            // the editor. No selection returns false, and no chosen connection throws. Layout mode
            // is off during the run.
            if (designerDiagram.State.Selected.Count == 0)
            {
                return false;
            }
            DiagramBaseEngine engine = GetDiagramEngine(designerDiagram);
            bool bViewdrawStatus = designerDiagram.LayoutMode;
            designerDiagram.LayoutMode = false;
            bool bOk = false;
            try
            {
                // Create options by the request.
                string devState = "CntxGenerateNetOptions";
                DiagramDesignerEventState state = GetEventState(dev);
                AlfaInstance anInst = GetOptionsInstance(devState, state);
                AlfaDiagramNetOptions jPar = engine.GetGenerateNetOptions(designerDiagram.State.Selected);
                SetNetOptionsValues(jPar, anInst);
                if ((jPar.Connections == null) || (jPar.Connections.Count == 0))
                {
                    throw new AlfaSolutionException(AlfaCore.Tr.Translate("No selected connections."));
                }
                foreach (AlfaDiagramObject el in designerDiagram.State.Selected)
                {
                    if (el.IsSemanticNode)
                    {
                        AlfaDiagramNode aDiagramObj = el as AlfaDiagramNode;
                        engine.GenerateNet(aDiagramObj, jPar);
                    }
                }
                designerDiagram.Modified = true;
                designerDiagram.Dirty = true;
                engine.RescanDesignerDiagram();
                bOk = true;
            }
            finally
            {
                designerDiagram.LayoutMode = bViewdrawStatus;
            }
            return bOk;
        }

        /// <summary>
        /// Set values into net options from interactive editor.
        /// </summary>
        /// <param name="options"> Option data </param>
        /// <param name="anInst"></param>
        public void SetNetOptionsValues(AlfaDiagramNetOptions options, AlfaInstance anInst)
        {
            // Works like SetDefObjectsOptionsValues, but negative distances and depths are
            // accepted; only MinValue counts as not set. Chosen connection ids index
            // AvailableConnections.
            AlfaContext context = ModelSource.Context;
            int val = context.GetIntValue(anInst, "HorDistance");
            if (val != int.MinValue)
            {
                options.HorDistance = val;
            }
            val = context.GetIntValue(anInst, "VerDistance");
            if (val != int.MinValue)
            {
                options.VerDistance = val;
            }
            string strVal = context.GetStrValue(anInst, "Placement");
            options.Horizontal = (strVal == "Horizontally");
            val = context.GetIntValue(anInst, "MaxDepth");
            if (val != int.MinValue)
            {
                options.Levels = val;
            }
            AlfaRefArray jConns = context.GetRefArrayValue(anInst, "ConnectionTypes");
            AlfaConnectionDescriptionArray conns = new AlfaConnectionDescriptionArray();
            for (int i = 0; i < jConns.Count; i++)
            {
                int item = jConns[i].InstanceId;
                if ((item >= 0) && (item < options.AvailableConnections.Count))
                {
                    conns.Add(options.AvailableConnections[item]);
                }
            }
            options.Connections = conns;
            bool bStatus = context.GetBoolValue(anInst, "Backward");
            options.Reverse = bStatus;
        }

        /// <summary>
        /// Collection update operation - to update all elements collection.
        /// </summary>
        /// <param name="dev"> Diagram event </param>
        /// <returns> Yes if changes are done, no otherwise. </returns>
        /// <exception cref="TorlafenSolutionException"> for invalid options data. </exception>
        protected bool UpdateSubordinatesInternal(DiagramDesignerEvent dev)
        {
            // Updates the groups of the first selected node, which must be a node or the cast
            // throws. Layout values are stored with an undo command and the engine actualizes the
            // group. When the layout is not to be reapplied, the table layout flag is switched off
            // afterwards without a command.
            if (designerDiagram.State.Selected.Count == 0)
            {
                return false;
            }
            DiagramBaseEngine engine = GetDiagramEngine(designerDiagram);
            bool bViewdrawStatus = designerDiagram.LayoutMode;
            designerDiagram.LayoutMode = false;
            bool bOk = false;
            try
            {
                // Simple check for selection validity.
                AlfaDiagramNode aNode = (AlfaDiagramNode)designerDiagram.State.Selected[0];

                // Create options by the request.
                string devState = "CntxUpdateSubordinates";
                DiagramDesignerEventState state = GetEventState(dev);
                AlfaInstance anInst = GetOptionsInstance(devState, state);
                SetGroupLayoutValues(aNode, anInst, out bool bKeepLayout);
                if (engine.ActualizeGroup(aNode))
                {
                    designerDiagram.Modified = true;
                    designerDiagram.Dirty = true;
                    engine.RescanDesignerDiagram();
                    bOk = true;
                }
                if (bKeepLayout == false)
                {
                    aNode.GroupTableLayout = false;
                }
            }
            finally
            {
                designerDiagram.LayoutMode = bViewdrawStatus;
            }
            return bOk;
        }

        /// <summary>
        /// Set values the selected node.
        /// </summary>
        /// <param name="aNode"> Node tat is updated with subordinetes. </param>
        /// <param name="anInst"> Settings entity. </param>
        /// <param name="bKeepLayout"></param>
        /// <exception cref="TorlafenSolutionException"> for wrong node organization data. </exception>
        protected void SetGroupLayoutValues(AlfaDiagramNode aNode, AlfaInstance anInst, out bool bKeepLayout)
        {
            // Fill property collection of sources
            AlfaDiagramPropertyInfo jGroupLayout = new AlfaDiagramPropertyInfo(aNode, "GroupTableLayout");
            jGroupLayout.FillSourceValue();
            AlfaDiagramPropertyInfo jGroupRows = new AlfaDiagramPropertyInfo(aNode, "GroupRows");
            jGroupRows.FillSourceValue();
            AlfaDiagramPropertyInfo jGroupColumns = new AlfaDiagramPropertyInfo(aNode, "GroupColumns");
            jGroupColumns.FillSourceValue();
            AlfaDiagramPropertyInfo jKeepLayout = new AlfaDiagramPropertyInfo(aNode, "KeepTableLayout");
            jKeepLayout.FillSourceValue();

            AlfaDiagramPropertyInfoArray jProps = new AlfaDiagramPropertyInfoArray(3);
            jProps.Add(jGroupLayout);
            jProps.Add(jGroupRows);
            jProps.Add(jGroupColumns);
            jProps.Add(jKeepLayout);
            AlfaContext context = ModelSource.Context;
            // Extract the rest settings.
            bool bStatus = context.GetBoolValue(anInst, "GroupTableLayout");
            bKeepLayout = context.GetBoolValue(anInst, "Reapply");
            int item = context.GetIntValue(anInst, "Count");
            // A missing or non-positive count becomes 1, and the unused dimension is set to -1.
            if (item == int.MinValue || item <= 0)
            {
                item = 1;
            }
            string strVal = context.GetStrValue(anInst, "Organize");
            if (strVal == "Organize by Rows")
            {
                aNode.GroupRows = item;
                aNode.GroupColumns = -1;
            }
            else
            {
                aNode.GroupRows = -1;
                aNode.GroupColumns = item;
            }
            aNode.KeepTableLayout = bKeepLayout;
            // There are cases of presentation alignment that depend on turning off the layout first.
            // Otherwise it does not allow alignment when the property value of GroupTableLayout is true.
            if (bStatus && !bKeepLayout)
            {
                aNode.GroupTableLayout = false;
                jGroupLayout.FillTargetValue();
                aNode.GroupTableLayout = true;
            }
            else
            {
                aNode.GroupTableLayout = bStatus;
                jGroupLayout.FillTargetValue();
            }
            jGroupRows.FillTargetValue();
            jGroupColumns.FillTargetValue();
            jKeepLayout.FillTargetValue();
            // Create modification command
            AlfaDiagramCommandModifyProperty cmd = new AlfaDiagramCommandModifyProperty(designerDiagram, aNode, jProps);
            designerDiagram.UndoManager.AddCommand(cmd);
        }

        /// <summary>
        /// Set diagram settings operation.
        /// </summary>
        /// <param name="dev"> Diagram event </param>
        /// <returns> Yes if changes are done, no otherwise. </returns>
        public bool SetDiagramSettingsInternal(DiagramDesignerEvent dev)
        {
            // Applies the settings editor values. The old settings are read from the diagram and
            // the new ones from the cached instance, and the settings command is executed and
            // added to undo.
            bool bViewdrawStatus = designerDiagram.LayoutMode;
            designerDiagram.LayoutMode = false;
            bool bOk = false;
            try
            {
                // Create options by the request.
                string devState = "CntxDiagramSettings";
                DiagramDesignerEventState state = GetEventState(dev);
                AlfaInstance anInst = GetOptionsInstance(devState, state);
                MibeNor.Model.Response.AlfaControlModels.Diagram.DiagramSettings oldSettings = AlfaPresentationDiagramEditor.GetDiagramSettings(designerDiagram, false, 4);
                MibeNor.Model.Response.AlfaControlModels.Diagram.DiagramSettings newSettings = objectConverter.GetDesignerSettings(anInst);
                AlfaDiagramCommandSettings cmd = new AlfaDiagramCommandSettings(designerDiagram, oldSettings, newSettings);
                cmd.Execute();
                designerDiagram.UndoManager.AddCommand(cmd);
                designerDiagram.Modified = true;
                bOk = true;
            }
            finally
            {
                designerDiagram.LayoutMode = bViewdrawStatus;
            }
            return bOk;
        }

        /// <summary>
        /// Mark the object and its dependent objects as cancelled.
        /// </summary>
        /// <param name="anId"> Id of the object </param>
        /// <param name="invHash"> The collected ids of cancelled objects </param>
        private void CancelOperation(string anId, Hashtable invHash)
        {
            // Collects anId into invHash and, recursively, its group items, group links, attached
            // text boxes and, for nodes, ports. Ids not found as diagram objects are recorded
            // without recursion.
            invHash[anId] = anId;
            object obj = designerDiagram.IdHash[anId];
            if ((obj != null) && (obj is AlfaDiagramObject))
            {
                AlfaDiagramObject aDiagramObj = (AlfaDiagramObject)obj;
                for (int i = 0; i < aDiagramObj.Group.Count; i++)
                {
                    CancelOperation(aDiagramObj.Group[i].UniqueIdStr, invHash);
                }
                AlfaDiagramLinkArray refLinks = new AlfaDiagramLinkArray();
                aDiagramObj.GetGroupLinks(aDiagramObj, refLinks);
                for (int i = 0; i < refLinks.Count; i++)
                {
                    CancelOperation(refLinks[i].UniqueIdStr, invHash);
                }
                for (int i = 0; i < aDiagramObj.AttachedBoxes.Count; i++)
                {
                    CancelOperation(aDiagramObj.AttachedBoxes[i].UniqueIdStr, invHash);
                }
                if (aDiagramObj is AlfaDiagramNode)
                {
                    AlfaDiagramNode aNode = (AlfaDiagramNode)aDiagramObj;
                    for (int i = 0; i < aNode.Ports.Count; i++)
                    {
                        CancelOperation(aNode.Ports[i].UniqueIdStr, invHash);
                    }
                }
            }
        }

        /// <summary>
        /// Apply move operation to diagram.
        /// </summary>
        /// <param name="dev"></param>
        /// <param name="cmds"> List or commands </param>
        /// <returns> Yes if changes is done in database, no otherwise </returns>
        private bool EndMoveInternal(DiagramDesignerEvent dev, List<DiagramDesignerCommand> cmds)
        {
            // The engine ends the move and reports stored-data changes. Commands flagged Inv 1
            // mark their object and its dependants, and every command on a marked id is then
            // flagged too. Example: group 4 is flagged and contains 8, so the command on 8 also
            // gets Inv 1. Afterwards the client's layout is applied through set commands to each
            // graph element found in the id hash, each guarded by a lookup of its id in invHash.
            bool bChanges = false;
            bChanges = GetDiagramEngine(designerDiagram).EndMove(cmds);
            Hashtable invHash = new Hashtable();
            for (int i = 0; i < cmds.Count; i++)
            {
                DiagramDesignerCommand cmd = (DiagramDesignerCommand)cmds[i];
                if (cmd.Inv == 1)
                {
                    CancelOperation(cmd.Obj, invHash);
                }
            }
            for (int i = 0; i < cmds.Count; i++)
            {
                DiagramDesignerCommand cmd = (DiagramDesignerCommand)cmds[i];
                if (invHash[cmd.Obj] != null)
                {
                    cmd.Inv = 1;
                }
            }

            // Create additional commands
            DGraph jGraph = dev.Diagram;
            if (jGraph != null)
            {
                Hashtable IdHash = designerDiagram.IdHash;
                foreach (var node in jGraph.Nodes)
                {
                    AlfaDiagramObject obj = (AlfaDiagramObject)GetFromIdHash(node.Id, IdHash);
                    if (obj != null)
                    {
                        // Object is not affected by undo
                        if (!invHash.ContainsKey(node.Id))
                        {
                            DNode jOld = objectConverter.GetNode((AlfaDiagramNodeBase)obj);
                            AlfaDiagramCommand cmd = new AlfaDiagramCommandSet(designerDiagram, obj, jOld, node, objectConverter);
                            designerDiagram.UndoManager.AddCommand(cmd);
                            cmd.Execute();
                        }
                    }
                }

                foreach (var port in jGraph.Ports)
                {
                    AlfaDiagramPort p = (AlfaDiagramPort)GetFromIdHash(port.Id, IdHash);
                    if (p != null)
                    {
                        // Object is not affected by undo
                        if (!invHash.ContainsKey(port.Id))
                        {
                            DPort jOld = objectConverter.GetPort(p);
                            AlfaDiagramCommand cmd = new AlfaDiagramCommandSetPort(designerDiagram, p.PortOwner, p, jOld, port, objectConverter);
                            designerDiagram.UndoManager.AddCommand(cmd);
                            cmd.Execute();
                            objectConverter.UpdatePort(p, port);
                        }
                    }
                }

                foreach (var link in jGraph.Edges)
                {
                    AlfaDiagramLink obj = (AlfaDiagramLink)GetFromIdHash(link.Id, IdHash);
                    if (obj != null)
                    {
                        // Object is not affected by undo
                        if (!invHash.ContainsKey(link.Id))
                        {                            
                            DEdge jOld = objectConverter.GetEdge(obj);
                            AlfaDiagramCommand cmd = new AlfaDiagramCommandSet(designerDiagram, obj, jOld, link, objectConverter);
                            designerDiagram.UndoManager.AddCommand(cmd);
                            cmd.Execute();
                        }
                    }
                }

                foreach (var lbl in jGraph.Labels)
                {
                    AlfaDiagramTextBox txt = (AlfaDiagramTextBox)GetFromIdHash(lbl.Id, IdHash);
                    if (txt != null)
                    {
                        // Object is not affected by undo
                        if (!invHash.ContainsKey(lbl.Id))
                        {
                            DLabel jOld = objectConverter.GetLabel(txt);
                            AlfaDiagramCommand cmd = new AlfaDiagramCommandSet(designerDiagram, txt, jOld, lbl, objectConverter);
                            designerDiagram.UndoManager.AddCommand(cmd);
                            cmd.Execute();
                        }
                    }
                }
            }
            return bChanges;
        }

        #region Substitute operation
        /// <summary>
        /// Apply substitute operation to diagram.
        /// </summary>
        /// <param name="dev"> Diagram event </param>
        protected bool SubstituteNodeInternal(DiagramDesignerEvent dev)
        {
            // Substitutes the first selected node with the first stored reference; no selection or
            // no references returns false. The ObjRef change is recorded as an undo command
            // without being executed. For a node without a reference but with a source and a
            // definition source, the Source change is recorded the same way. The engine performs
            // the substitution; on success the substitute mode flag is cleared, a check is
            // requested, and the node may leave its group.
            if (designerDiagram.State.Selected.Count == 0)
            {
                return false;
            }
            DiagramDesignerEventState state = GetEventState(dev);
            if ((state.Refs == null) || (state.Refs.Count == 0))
            {
                return false;
            }
            DiagramBaseEngine engine = GetDiagramEngine(designerDiagram);
            AlfaReference ref1 = state.Refs[0];
            // Simple check for selection validity.
            AlfaDiagramNode aNode = (AlfaDiagramNode)designerDiagram.State.Selected[0];
            AlfaDiagramPropertyInfo jObjRef = new AlfaDiagramPropertyInfo(aNode, "ObjRef");
            jObjRef.SourceValue = aNode.ObjRef;
            jObjRef.TargetValue = ref1;
            AlfaDiagramCommandModifyProperty cmd = new AlfaDiagramCommandModifyProperty(designerDiagram, aNode, jObjRef);
            designerDiagram.UndoManager.AddCommand(cmd);
            // Set the source property for substitute operation
            if (aNode.ObjRef.IsEmpty && !aNode.Source.IsEmptyOrNull() && aNode.NodeDef != null && aNode.NodeDef.Source != null)
            {
                jObjRef = new AlfaDiagramPropertyInfo(aNode, "Source");
                jObjRef.FillSourceValue();
                aNode.Source = aNode.NodeDef.Source.ItemSource;
                jObjRef.FillTargetValue();
                cmd = new AlfaDiagramCommandSetSource(designerDiagram, aNode, jObjRef);
                designerDiagram.UndoManager.AddCommand(cmd);
            }
            bool ok = engine.SubstituteNode(aNode, ref1);
            if (ok)
            {
                aNode.SetPersistentFlags(AlfaDiagramObjectPersistentState.SubstituteMode, false);
                aNode.SetStateFlags(AlfaDiagramObjectState.CheckState, true);
                if (state.RemoveFromGroup && aNode.GroupOwner != null)
                {
                    aNode.GroupOwner.RemoveGroupItem(aNode);
                }
                designerDiagram.Modified = true;
                designerDiagram.Dirty = true;
                engine.RescanDesignerDiagram();
            }
            return ok;
        }

        /// <summary>
        /// Create reference for the one object navigation.
        /// </summary>
        /// <returns> the URL text </returns>
        private string CreateObjectNavigationLink()
        {
            // Builds a link to the navigation view of the first selected object's class and
            // stereotype. An empty selection, or no such view, gives an empty string.
            if (designerDiagram.State.Selected.Count == 0)
            {
                return "";
            }
            AlfaDiagramObject aDiagramObj = designerDiagram.State.Selected[0];
            string cName = ms.GetClassAndStereotypeName(aDiagramObj.ObjRef);
            (AlfaViewType gen, string aView) = ms.Solution.GetClassNavigationView(cName);
            if (aView.IsEmptyOrNull())
            {
                return "";
            }
            return PrideRen.Model.ApplicationLinkFactory.GetLink(ModelSource, gen, aView, aDiagramObj.ObjRef, "", null, false, "",null);
        }
        #endregion

        #region Add subordinates operation
        /// <summary>
        /// Apply subordinates related operation to diagram.
        /// </summary>
        /// <param name="dev"> Diagram event </param>
        /// <returns> Yes if diagram is changed. </returns>
        private bool AddSubordinatesInternal(DiagramDesignerEvent dev)
        {
            // Adds the stored references as subordinates of the first selected node; success marks
            // the diagram modified and dirty and rescans it.
            if (designerDiagram.State.Selected.Count == 0)
            {
                return false;
            }
            DiagramDesignerEventState state = GetEventState(dev);
            if ((state.Refs == null) || (state.Refs.Count == 0))
            {
                return false;
            }
            DiagramBaseEngine engine = GetDiagramEngine(designerDiagram);

            // Simple check for selection validity.
            AlfaDiagramNode aNode = (AlfaDiagramNode)designerDiagram.State.Selected[0];
            bool bOk = engine.AddSubordinatesNodes(aNode, state.Refs);
            if (bOk)
            {
                //Rescan Diagram.
                designerDiagram.Modified = true;
                designerDiagram.Dirty = true;
                engine.RescanDesignerDiagram();
            }
            return bOk;
        }
        #endregion
        #region Update internal
        /// <summary>
        /// Apply update subordinates recursive operation to diagram.
        /// </summary>
        /// <param name="dev"> Diagram event </param>
        private void UpdateAllSubordinatesRecursively(DiagramDesignerEvent dev)
        {
            // Actualizes all nodes recursively through an action executor with layout mode
            // switched off, then rescans.
            DiagramBaseEngine engine = GetDiagramEngine(designerDiagram);
            DiagramEngineActionExecutor aMng = new DiagramEngineActionExecutor(engine);
            bool bViewdrawStatus = designerDiagram.LayoutMode;
            designerDiagram.LayoutMode = false;
            try
            {
                aMng.ActualizeAllNodesRecursive();
                designerDiagram.Dirty = true;
                engine.RescanDesignerDiagram();
            }
            finally
            {
                designerDiagram.LayoutMode = bViewdrawStatus;
            }
        }

        /// <summary>
        /// Apply update subordinates operation to whole diagram.
        /// </summary>
        /// <param name="dev"> Diagram event </param>
        private void UpdateAllSubordinates(DiagramDesignerEvent dev)
        {
            // Same steps as the recursive variant, but calls ActualizeAllNodes.
            DiagramBaseEngine engine = GetDiagramEngine(designerDiagram);
            DiagramEngineActionExecutor aMng = new DiagramEngineActionExecutor(engine);
            bool bViewdrawStatus = designerDiagram.LayoutMode;
            designerDiagram.LayoutMode = false;
            try
            {
                aMng.ActualizeAllNodes();
                designerDiagram.Dirty = true;
                engine.RescanDesignerDiagram();
            }
            finally
            {
                designerDiagram.LayoutMode = bViewdrawStatus;
            }
        }
        #endregion
        /// <summary>
        /// Set font properties operation.
        /// </summary>
        /// <param name="dev"> Diagram event </param>
        /// <returns> Yes if changes are done, no otherwise. </returns>
        public bool SetFontPropertiesInternal(DiagramDesignerEvent dev)
        {
            // Reads text attributes from the cached font editor instance and adds a text attribute
            // command to undo. No Execute call is made here, and the result is true unless an
            // exception occurs.
            bool bViewdrawStatus = designerDiagram.LayoutMode;
            designerDiagram.LayoutMode = false;
            bool bOk = false;
            try
            {
                // Create options by the request.
                string devState = "CntxFontProperties";
                DiagramDesignerEventState state = GetEventState(dev);
                AlfaInstance anInst = GetOptionsInstance(devState, state);
                MibeNor.Model.Response.AlfaControlModels.Diagram.DTextAttributes textAttr = objectConverter.GetTextAttributes(anInst);
                AlfaDiagramCommandTextAttributes cmd = new AlfaDiagramCommandTextAttributes(designerDiagram, textAttr);
                designerDiagram.UndoManager.AddCommand(cmd);
                bOk = true;
            }
            finally
            {
                designerDiagram.LayoutMode = bViewdrawStatus;
            }
            return bOk;
        }

        /// <summary>
        /// Set pool settings operation.
        /// </summary>
        /// <param name="dev"> Diagram event </param>
        /// <returns> Yes if changes are done, no otherwise. </returns>
        public bool SetPoolSettingsInternal(DiagramDesignerEvent dev)
        {
            // Pool settings follow the same steps as font properties, using a pool settings
            // command.
            bool bViewdrawStatus = designerDiagram.LayoutMode;
            designerDiagram.LayoutMode = false;
            bool bOk = false;
            try
            {
                // Create options by the request.
                string devState = "CntxPoolSettings";
                DiagramDesignerEventState state = GetEventState(dev);
                AlfaInstance anInst = GetOptionsInstance(devState, state);
                MibeNor.Model.Response.AlfaControlModels.Diagram.DPool pool = objectConverter.GetPoolSettings(anInst);
                AlfaDiagramCommandPoolSettings cmd = new AlfaDiagramCommandPoolSettings(designerDiagram, pool);
                designerDiagram.UndoManager.AddCommand(cmd);
                bOk = true;
            }
            finally
            {
                designerDiagram.LayoutMode = bViewdrawStatus;
            }
            return bOk;
        }

        /// <summary>
        /// Set BG brush operation.
        /// </summary>
        /// <param name="dev"> Diagram event </param>
        /// <returns> Yes if changes are done, no otherwise. </returns>
        public bool SetBrushInternal(DiagramDesignerEvent dev)
        {
            // Fill and outline use the same brush conversion and the same brush command; only the
            // options class differs.
            bool bViewdrawStatus = designerDiagram.LayoutMode;
            designerDiagram.LayoutMode = false;
            bool bOk = false;
            try
            {
                // Create options by the request.
                string devState = "CntxDDFillColor";
                DiagramDesignerEventState state = GetEventState(dev);

                AlfaInstance anInst = GetOptionsInstance(devState, state);
                MibeNor.Model.Response.AlfaControlModels.Diagram.DBrush c = objectConverter.GetDBrush(anInst);
                AlfaDiagramCommandBrush cmd = new AlfaDiagramCommandBrush(designerDiagram, c);
                designerDiagram.UndoManager.AddCommand(cmd);
                bOk = true;
            }
            finally
            {
                designerDiagram.LayoutMode = bViewdrawStatus;
            }
            return bOk;
        }

        /// <summary>
        /// Set outline brush operation.
        /// </summary>
        /// <param name="dev"> Diagram event </param>
        /// <returns> Yes if changes are done, no otherwise. </returns>
        public bool SetOutlineColorInternal(DiagramDesignerEvent dev)
        {
            // Outline editing reads the CntxDDOutlineColor instance, which FillOptionsInstance
            // filled with the pen color in a type 1 brush.
            bool bViewdrawStatus = designerDiagram.LayoutMode;
            designerDiagram.LayoutMode = false;
            bool bOk = false;
            try
            {
                // Create options by the request.
                string devState = "CntxDDOutlineColor";
                DiagramDesignerEventState state = GetEventState(dev);
                AlfaInstance anInst = GetOptionsInstance(devState, state);
                MibeNor.Model.Response.AlfaControlModels.Diagram.DBrush c = objectConverter.GetDBrush(anInst);
                AlfaDiagramCommandBrush cmd = new AlfaDiagramCommandBrush(designerDiagram, c);
                designerDiagram.UndoManager.AddCommand(cmd);
                bOk = true;
            }
            finally
            {
                designerDiagram.LayoutMode = bViewdrawStatus;
            }
            return bOk;
        }

        /// <summary>
        /// Execute a custom action.
        /// </summary>
        /// <param name="aCommandId"> The action ID. </param>
        /// <returns> true if operation successfully performed. </returns>
        public bool ExecuteCustomActionInternal(string aCommandId)
        {
            // Delegates the custom action id to the engine; its result decides whether the undo
            // group is kept.
            DiagramBaseEngine engine = GetDiagramEngine(designerDiagram);
            return engine.ExecuteCustomAction(aCommandId);
        }
        #region Show / hide semantic link

        /// <summary>
        /// Apply visibility operation.
        /// </summary>
        /// <param name="bVisible"> Required visibility state. </param>
        /// <returns> Yes if changes are done, no otherwise. </returns>
        public bool SetVisibilityOfAssociatedLinks(bool bVisible)
        {
            // Shows or hides the input and output links of every selected node, together with
            // their dependants; non-node objects are ignored. Returns true for any non-empty
            // selection, even one without nodes.
            if (designerDiagram.State.Selected.Count == 0)
            {
                return false;
            }
            for (int i = 0; i < designerDiagram.State.Selected.Count; i++)
            {
                AlfaDiagramObject aDiagramObj = designerDiagram.State.Selected[i];
                if (aDiagramObj is AlfaDiagramNode)
                {
                    AlfaDiagramNode aNode = (AlfaDiagramNode)aDiagramObj;
                    for (int j = 0; j < aNode.Inputs.Count; j++)
                    {
                        AlfaDiagramLink li = aNode.Inputs[j];
                        if (bVisible)
                        {
                            li.ShowByUserCascade();
                        }
                        else
                        {
                            li.HideByUserCascade();
                        }
                    }
                    for (int j = 0; j < aNode.Outputs.Count; j++)
                    {
                        AlfaDiagramLink li = aNode.Outputs[j];
                        if (bVisible)
                        {
                            li.ShowByUserCascade();
                        }
                        else
                        {
                            li.HideByUserCascade();
                        }
                    }
                }
            }
            designerDiagram.Modified = true;
            return true;
        }
        #endregion

        #endregion

        #endregion

        /// <summary>
        /// Editor view for each options class; fill and outline share the color picker view. Every
        /// class name used by PreparePresentationEventForOptionsEditor must be present here.
        /// </summary>
        private static readonly Dictionary<string, string> _optionsClassToEditorMap = new Dictionary<string, string>()
        {
            {"CntxGenerateDefaultObjects", "DD_GenerateDefaultObjects"},
            {"CntxGenerateNetOptions", "DD_GenerateNetOptions"},
            {"CntxUpdateSubordinates", "DD_UpdateSubordinates"},
            {"CntxDiagramSettings", "DD_DiagramSettings"},
            {"CntxFontProperties", "DD_FontProperties"},
            {"CntxDDFillColor", "DD_ColorPicker"},
            {"CntxDDOutlineColor", "DD_ColorPicker"},
            {"CntxPoolSettings", "DD_PoolSettings"}
        };

        /// <summary>
        /// HandleDiagramEvent starts with Continue and switches to AbortHandling when it has
        /// answered or has nothing to run.
        /// </summary>
        private enum HandleEventByTypesResult
        {
            SaveWorkInProgressAndContinue = 0,
            AbortHandling = 1,
            Continue = 2,
        }
    }
}
