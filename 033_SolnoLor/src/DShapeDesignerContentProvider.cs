/*
 * Serves the Diagram Shape Designer page, which edits one diagram item template chosen by a Shape
 * URL parameter or by the last shape used. Client diagram actions arrive as serialized event
 * objects: HandleDiagramActionEvent collects Chunk pieces on the designer, applies the finished
 * action through a DiagramActionHelper and replies with DiagramAction events that
 * PutEventIntoResponce adds as content objects. Errors are stored in the designer state and
 * rethrown by HandleDesignerResponse, so HandleEventInternal's catch blocks report them and tell
 * the client script that the action was aborted. Toolbar commands save the model or return to the
 * activating module.
 */
using AlfaCore;
using QuanoLix;
using ZendeLin;
using TelbeVo;
using PrideRen;
using PrideRen.Html;

namespace SolnoLor
{
    public class DShapeDesignerContentProvider : DesignerContentProvider, IDiagramDesignProvider
    {
        /// <summary>
        /// Set from the designer on each diagram action in HandleDiagramActionEvent and kept
        /// between calls; CreateContent works with its own locals of the same names.
        /// </summary>
        private AlfaDiagram diagram = null;
        private DiagramJSONConverter dc = null;

        public DShapeDesignerContentProvider(IAlfaRequestContext aContext, IAlfaSessionState aSessionState) : base(aContext, aSessionState) { }
        public DShapeDesignerContentProvider(Common.ContentProvider aProvider) : base(aProvider) { }

        /// <summary>
        /// Runs the same reset and login check as the model designer page, then picks the shape:
        /// the Shape URL parameter wins, then the last shape name the designer reports; with
        /// neither, only an info message is shown and no page is built.
        /// </summary>
        public override void CreateContent()
        {
            PresentationManager.Clear();
            App.Reset();

            if (LoginRequired(null)) return; 

            subSession.FirstAccess = false;

            designer = ZendeLin.AlfaExpandDesktop.CreateDShapeDesigner(App);
            ZendeLin.AlfaDShapeDesigner designer2 = designer as ZendeLin.AlfaDShapeDesigner;

            // The "url" attribute is set, for example, by
            // DMDesignerContentProvider.OpenShapeDesigner when the page is opened from the model
            // designer.
            string url = args.GetAttribute("url");
            System.Collections.Specialized.NameValueCollection @params = WebUtils.GetUrlParams(url);
            if (@params["Activator"] != null)
                designer2.ActivatorModule = @params["Activator"];

            if (@params["Shape"] != null)
            {
                designer2.SetItemShape(@params["Shape"]);
            }
            else
            {
                string sh = designer2.GetLastShapeName();
                if (!string.IsNullOrEmpty(sh))
                    designer2.SetItemShape(sh);
                else
                {
                    string mess = Tr.Translate("The Diagram Shape Designer is currently not active. You must select a diagram item template in the Diagram Model Designer for the Diagram Shape Designer to be activated.");
                    EventMessage em = new EventMessage(mess, MessageType.Info, MessageBoxButtons.OK);
                    CreateMessageForm(em, PresentationEventType.Message_Show);
                    return;
                }
            }
            AlfaDiagram diagram = designer2.ItemShape;
            // Work-in-progress saving is switched off for the edited template, and the JSON
            // converter that serializes it for the client is attached to the designer, where
            // CreateDiagramEventResponse and HandleDiagramActionEvent read it back.
            diagram.Attributes.SaveWorkInProgress = false;
            DiagramJSONConverter dc = new DiagramJSONConverter(diagram);
            designer2.JSConverter = dc;

            // The converter is told where small icons and temporary document images are found when
            // rendering image references.
            dc.ImageRenderInfo.SmallIconPath = AlfaRunTimeEnv.SmallIconsPath;
            dc.ImageRenderInfo.DocImagePath = AlfaRunTimeEnv.TmpRelativePath;

            CreatePageHtml();
        }

        /// <summary>
        /// Replaces the base close button with a link labelled "Close" with the expand-closemodule
        /// id; its href "javascript:;" does not navigate by itself, and the base version is not
        /// called.
        /// </summary>
        protected override void CreateCloseButton(GenericControl aDiv2)
        {
            GenericControl div = aDiv2.CreateControl("a");
            div.ID = "expand-closemodule";
            div.ClassName = "btn btn-blue fright";
            div.SetTabIndexAttribute(0);
            div.Attributes["href"] = "javascript:;";

            GenericControl div_span = div.CreateControl("span");
            div_span.InnerText = Tr.Translate("Close");  
        }

        protected override void HandleEventInternal(PresentationEvent ev)
        {
            try
            {
                if (ev == null) return;

                // Events whose sender is not a shape designer go to the base handling unchanged.
                if (ev.Sender as ZendeLin.AlfaDShapeDesigner == null)
                {
                    base.HandleEventInternal(ev);
                    return;
                }

                ZendeLin.AlfaDShapeDesigner designer = GetDesigner(ev) as ZendeLin.AlfaDShapeDesigner;

                switch (ev.Type)
                {
                    case PresentationEventType.Toolbar:
                        string cmd = ev.XmlAttributes["cmd"];
                        switch (cmd)
                        {
                            // CloseModule leaves the inner switch and reaches the code below,
                            // which opens the activating module, defaulting to "Expand" when the
                            // URL named none.
                            case "CloseModule":
                                break;
                            case "SaveModel":
                                // SaveModel replies with a DiagramAction_Complete event carrying a
                                // serialized Save event; RescanApplication skips its rescan for
                                // that event type.
                                SaveModel(ev);
                                DDiagramEvent de = new DDiagramEvent();
                                de.type = DDiagramEventType.Save.ToString();
                                ev.Type = PresentationEventType.DiagramAction_Complete;
                                ev.Result = DiagramActionHelper.SerializeEvent(de);
                                PutEventIntoResponce(ev);
                                return;   
                            default:
                                base.HandleEventInternal(ev);
                                return;
                        }

                        string module = designer.ActivatorModule;
                        if (string.IsNullOrEmpty(module))
                            module = "Expand";

                        ev.XmlAttributes["module"] = module;
                        OpenDeveloperModule(ev);
                        break;
                    case PresentationEventType.DiagramAction:
                        HandleDiagramActionEvent(designer, ev);
                        break;
                    case PresentationEventType.UICommand:
                        designer.ExecuteEvent(ev);
                        HandleDesignerResponse(designer, ev);
                        ev.Type = PresentationEventType.None;
                        break;                      
                    case PresentationEventType.PropertyGrid_Cmd:
                        HandleActionEvent(designer, ev);
                        break;
                    default:
                        base.HandleEventInternal(ev);
                        break;
                }
            }
            catch (AlfaSolutionException ex)
            {
                // Besides reporting the error, the client designer script is told through
                // ActionAborted that the action failed, and the save button state is refreshed;
                // other exceptions are only reported.
                HandleException(ex);
                PrideRen.Expand.WebDesignerBase designer = GetDesigner(ev);
                string val = ViewDesignerControl.GetJsVarName(designer.Id) + ".ActionAborted();";
                AddContentObject("", null, val);
                SetSaveButtonState();
            }
            catch (System.Exception ex)
            {
                HandleException(ex);
            }
        }

        /// <summary>
        /// Any rescan request redraws through HandleDesignerResponse, which also refreshes the grid
        /// and save button; null is always returned.
        /// </summary>
        protected override PresentationEvent HandlePropertyGridEvent(PresentationEvent ev)
        {
            base.HandlePropertyGridEvent(ev);

            if (ev.NeedRescan)
            {                
                AlfaPresentationPropertyGrid grid = ev.Sender as AlfaPresentationPropertyGrid;
                PrideRen.Expand.WebDesignerBase dm = (grid.GridOwner as PrideRen.Expand.WebDesignerBase);
                HandleDesignerResponse(dm, ev);
            }
            return null;
        }

        /// <summary>
        /// Only the Options and SetAllBorders actions open a dialog through the
        /// PresentationManager, with the action name stored as "cmd"; every other action, with or
        /// without ActionInfo, is executed on the designer and the event marked as consumed by
        /// setting Type to None.
        /// </summary>
        protected void HandleActionEvent(PrideRen.Expand.WebDesignerBase aDesigner, PresentationEvent ev)
        {
            switch (ev.SubType)
            {
                case ButtonOperation.Action:
                    {
                        if (ev.ActionInfo != null)
                        {
                            switch (ev.ActionInfo.Name)
                            {
                                case "Options":
                                case "SetAllBorders":
                                    aDesigner.PreprocessEvent(ev);
                                    ev.XmlAttributes["cmd"] = ev.ActionInfo.Name;
                                    PresentationManager.HandleEvent(ev);
                                    ev = HandlePresentationManagerResponse(ev);
                                    break;
                                default:
                                    aDesigner.ExecuteEvent(ev);
                                    HandleDesignerResponse(aDesigner, ev);
                                    ev.Type = PresentationEventType.None;
                                    break;
                            }
                        }
                        else
                        {
                            aDesigner.ExecuteEvent(ev);
                            HandleDesignerResponse(aDesigner, ev);
                            ev.Type = PresentationEventType.None;
                        }

                        break;
                    }
                default:
                    aDesigner.ExecuteEvent(ev);
                    HandleDesignerResponse(aDesigner, ev);
                    ev.Type = PresentationEventType.None;
                    break;
            }
        }

        /// <summary>
        /// Only PropertyGrid_StopEdit with a positive result is handled here: the grid's owning
        /// designer is flagged GridChanged before its response is rendered. Anything else,
        /// including events without a "cmd" attribute, goes to the base class.
        /// </summary>
        protected override void AfterEditEvent(PresentationEvent ev)
        {
            string cmd = ev.XmlAttributes["cmd"];
            if (string.IsNullOrEmpty(cmd))
            {
                base.AfterEditEvent(ev);
                return;
            }
            if (!ev.IsResultPositive)
            {
                base.AfterEditEvent(ev);
                return;
            }

            switch (cmd)
            {
                case "PropertyGrid_StopEdit":
                    {
                        AlfaPresentationPropertyGrid grid = ev.Sender as AlfaPresentationPropertyGrid;
                        PrideRen.Expand.WebDesignerBase designer = grid.GridOwner as PrideRen.Expand.WebDesignerBase;
                        designer.State.GridChanged = true;
                        HandleDesignerResponse(designer, ev);
                        break;
                    }
                default:
                    {
                        base.AfterEditEvent(ev);
                        break;
                    }
            }
        }

        /// <summary>
        /// Renders the designer's state after a command. The "cmd" attribute is removed first, and
        /// a stored exception is rethrown to the caller. A tree change sends the undo manager's
        /// commands as a DiagramAction event; otherwise the client script receives
        /// EmptyDesignerResponse. The grid and save button are refreshed, an info message that is
        /// not blank becomes a message box, and keyboard input is re-enabled in the client designer
        /// in every case that returns normally.
        /// </summary>
        protected override void HandleDesignerResponse(PrideRen.Expand.WebDesignerBase aDesigner, PresentationEvent ev)
        {
            ev.XmlAttributes.Remove("cmd");
            if (aDesigner.State.Exception != null)
                throw aDesigner.State.Exception;
            string val = "";
            if (aDesigner.State.TreeChanged)
            {
                ZendeLin.AlfaDShapeDesigner cd = aDesigner as ZendeLin.AlfaDShapeDesigner;
                PresentationEvent newEv = CreateDiagramEventResponse(cd, ev);
                PutEventIntoResponce(newEv);
            }
            else
            {
                val = ViewDesignerControl.GetJsVarName(aDesigner.Id) + ".EmptyDesignerResponse()";
            }
            if (val != "")
                AddContentObject("", null, val);
            RebuildGrid(aDesigner);
            SetSaveButtonState();

            if (!string.IsNullOrWhiteSpace(aDesigner.State.InfoMessage))
            {
                ev.Type = PresentationEventType.Message_Show;
                ev.EventMessage = new EventMessage(aDesigner.State.InfoMessage, MessageType.Info, MessageBoxButtons.OK);
                CreateMessageFormFromEvent(ev);
            }

            val = DShapeDesignerControl.GetJsVarName(aDesigner.Id) + ".EnableKeyboard()";
            AddContentObject("", null, val);
        }
   

        /// <summary>
        /// Builds the reply for a tree change: a copy of ev typed DiagramAction whose Result is a
        /// serialized event of type None. The undo manager turns its last command into client
        /// commands, the list is shrunk, the diagram's id hash updated for them, and the converter
        /// adds the diagram data those commands need.
        /// </summary>
        protected PresentationEvent CreateDiagramEventResponse(ZendeLin.AlfaDShapeDesigner aDesigner, PresentationEvent ev)
        {
            PresentationEvent res = new PresentationEvent(ev);
            res.Type = PresentationEventType.DiagramAction;

            DDiagramEvent eventObject = new DDiagramEvent();
            eventObject.type = DDiagramEventType.None.ToString();

            AlfaDiagram diagram = aDesigner.ItemShape;
            DiagramJSONConverter dc = aDesigner.JSConverter as DiagramJSONConverter;

            diagram.UndoManager.CreateCommands(eventObject.Cmds, diagram.UndoManager.GetLastCommand());
            diagram.UndoManager.ShrinkResultCommandList(eventObject.Cmds);
            diagram.UpdateIdHash(eventObject.Cmds);
            eventObject.d = dc.CreateDiagramJSForCommands(diagram, eventObject.Cmds);

            res.Result = DiagramActionHelper.SerializeEvent(eventObject);
            return res;
        }

        /// <summary>
        /// Any sender that is not a WebDesignerBase, null included, raises a translated system
        /// error.
        /// </summary>
        private PrideRen.Expand.WebDesignerBase GetDesigner(PresentationEvent ev)
        {
            PrideRen.Expand.WebDesignerBase designer = ev.Sender as PrideRen.Expand.WebDesignerBase;
            if (designer == null)
                throw new System.Exception(Tr.Translate("System Error: Diagram Shape Designer not found."));
            return designer;
        }

        /// <summary>
        /// A completed diagram action, or an event whose pending event is one, skips the base
        /// application rescan.
        /// </summary>
        protected override void RescanApplication(PresentationEvent ev)
        {
            if (ev.BaseType == PresentationEventType.DiagramAction_Complete ||
              (ev.PendingEvent != null && ev.PendingEvent.BaseType == PresentationEventType.DiagramAction_Complete))
                return;

            base.RescanApplication(ev);
        }

        /// <summary>
        /// Applies one client diagram action. The designer's state is cleared, the diagram and
        /// converter fields are refreshed from it, and any chunk stored by an earlier call becomes
        /// theOldChunk.
        /// </summary>
        protected void HandleDiagramActionEvent(ZendeLin.AlfaDShapeDesigner aDesigner, PresentationEvent ev)
        {
            aDesigner.State.Clear();
            DDiagramEvent theOldChunk = null;
            try
            {
                if (aDesigner != null)
                {
                    diagram = aDesigner.Diagram;
                    dc = aDesigner.JSConverter as TelbeVo.DiagramJSONConverter;
                    theOldChunk = aDesigner.EVChunk as DDiagramEvent;
                }
                if (diagram == null)
                {
                    throw new System.Exception(Tr.Translate("Diagram server object not found"));
                }

                DiagramActionHelper ah = new DiagramActionHelper(this, aDesigner, dc);
                ah.CheckActionInfo(ev);

                // The helper checks the action info and reads the event object; without one the
                // action is rejected with an error.
                DDiagramEvent theNewChunk = (DDiagramEvent)ah.GetEventObject(ev);
                if (theNewChunk == null)
                {
                    throw new System.Exception(Tr.Translate("Diagram event object not found"));
                }
                theNewChunk.pasteAvailable = ah.IsPasteAvailable();
                // The type string must be a DDiagramEventType name; Enum.Parse throws for any
                // other value, and the catch below stores that error in the designer state.
                DDiagramEventType diagram_evtype = (DDiagramEventType)System.Enum.Parse(typeof(DDiagramEventType), theNewChunk.type);
                // A Chunk is one piece of a larger action: the first is stored on the designer,
                // later ones are appended to it, and the reply only echoes the Chunk type. For
                // example Chunk, Chunk, Move: both chunks accumulate on the designer and the Move
                // piece completes them.
                if (diagram_evtype == DDiagramEventType.Chunk)
                {
                    if (theOldChunk == null)
                    {
                        if (aDesigner != null)
                            aDesigner.EVChunk = theNewChunk;
                    }
                    else
                    {
                        ah.AppendChunk(theOldChunk, theNewChunk);
                    }
                   
                    // Clearing theOldChunk keeps the finally block from dropping the stored chunk.
                    theOldChunk = null;
                   
                    ev.Arg = "";
                    DDiagramEvent e = new DDiagramEvent();
                    e.type = theNewChunk.type;
                    ev.Result = DiagramActionHelper.SerializeEvent(e);

                    PutEventIntoResponce(ev);
                    return;
                }

                // The final non-chunk piece is appended to the stored chunks, which take on its
                // type and are processed as one action; the designer's stored chunk is released.
                if (theOldChunk != null)
                {
                    ah.AppendChunk(theOldChunk, theNewChunk);
                    theOldChunk.type = theNewChunk.type;
                    theNewChunk = theOldChunk;
                    if (aDesigner != null)
                        aDesigner.EVChunk = null;
                    theOldChunk = null;
                }

                // When the helper reports that the diagram needed synchronizing, a clear-sync
                // event is sent ahead of the action's reply.
                if (ah.SynchronizeDiagram(theNewChunk))
                {
                    PresentationEvent synch_ev = ah.CreateClearSyncEvent(ev);
                    PutEventIntoResponce(synch_ev);
                }

                ev.Result = "";
                switch (diagram_evtype)
                {
                    // Both selection types select the objects named by the commands and pass null
                    // to SetPropertyGridObject.
                    case DDiagramEventType.Select:
                        ah.SelectObjectsFromIdCommands(theNewChunk.cmds);
                        aDesigner.SetPropertyGridObject(null);
                        break;
                    case DDiagramEventType.SelectWithGrid:
                        ah.SelectObjectsFromIdCommands(theNewChunk.cmds);
                        aDesigner.SetPropertyGridObject(null);
                        break;
                    case DDiagramEventType.Move:
                        ah.EndMove(theNewChunk);
                        ev.Result = DiagramActionHelper.SerializeEvent(theNewChunk);
                        break;
                    case DDiagramEventType.Delete:
                        // Delete, Cut and Copy need diagram data and at least one command;
                        // otherwise they fail with an invalid-event error.
                        if (theNewChunk.d == null || theNewChunk.cmds == null || theNewChunk.cmds.Count == 0)
                            throw new System.Exception(string.Format(Tr.Translate("Invalid diagram event object for operation {0}."), theNewChunk.type));
                        ah.RemoveObjects(theNewChunk, false);
                        ev.Result = DiagramActionHelper.SerializeEvent(theNewChunk);
                        break;
                    case DDiagramEventType.Cut:
                        if (theNewChunk.d == null || theNewChunk.cmds == null || theNewChunk.cmds.Count == 0)
                            throw new System.Exception(string.Format(Tr.Translate("Invalid diagram event object for operation {0}."), theNewChunk.type));
                        // Cut stores the objects for pasting before removing them, then reports
                        // the new paste availability.
                        bool res = ah.CreateClipInfo(theNewChunk);
                        ah.RemoveObjects(theNewChunk, true);                       
                        theNewChunk.pasteAvailable = ah.IsPasteAvailable();
                        ev.Result = DiagramActionHelper.SerializeEvent(theNewChunk);
                        break;
                    case DDiagramEventType.Copy:
                        {
                            if (theNewChunk.d == null || theNewChunk.cmds == null || theNewChunk.cmds.Count == 0)
                                throw new System.Exception(string.Format(Tr.Translate("Invalid diagram event object for operation {0}."), theNewChunk.type));
                            // Copy sends its own reply through the helper and returns, skipping
                            // the modified check and HandleDesignerResponse.
                            bool res2 = ah.CreateClipInfo(theNewChunk);
                            ah.PutDiagramEventIntoResponse(DDiagramEventType.Copy, ah.BoolToOK(res2), res2);
                            return;
                        }
                    case DDiagramEventType.Paste:
                        {
                            // Paste availability is read before pasting; the reply's result is
                            // BoolToOK applied to what CreatePastedObjects returns.
                            bool pasteAvailable1 = ah.IsPasteAvailable();
                            if (!pasteAvailable1)
                                theNewChunk.result = "";
                            bool res3 = ah.CreatePastedObjects(theNewChunk);
                            theNewChunk.result = ah.BoolToOK(res3);
                            theNewChunk.pasteAvailable = pasteAvailable1;
                            ev.Result = DiagramActionHelper.SerializeEvent(theNewChunk);
                            break;
                        }
                    case DDiagramEventType.Create:
                        // Create needs at least one object in the diagram data.
                        if (theNewChunk.d == null || theNewChunk.d.objects == null || theNewChunk.d.objects.Count == 0)
                            throw new System.Exception(string.Format(Tr.Translate("Inavlid diagram event object for operation {0}."), theNewChunk.type));
                        ah.CreateSimpleObject(theNewChunk, false);
                        ev.Result = DiagramActionHelper.SerializeEvent(theNewChunk);
                        break;
                    case DDiagramEventType.Rescan:
                        break;
                }

                // Changes are recorded on the designer only when the diagram reports itself
                // modified; Rescan and any type not listed reach this point without other
                // processing.
                if (diagram.Modified)
                    aDesigner.SetChanges(diagram);

                PutEventIntoResponce(ev);
                HandleDesignerResponse(aDesigner, ev);
            }
            catch (System.Exception ex)
            {
                // The error is stored in the designer state; HandleDesignerResponse rethrows it,
                // so it reaches HandleEventInternal's catch blocks.
                aDesigner.State.Exception = ex;
                HandleDesignerResponse(aDesigner, ev);
            }
            finally
            {
                // theOldChunk is still set only when an exception came before the stored chunks
                // were consumed; the designer's stored chunk is then dropped so the next action
                // starts without leftover pieces.
                if (theOldChunk != null)
                {
                    if (aDesigner != null)
                        aDesigner.EVChunk = null;
                }
            }

        }

        /// <summary>
        /// Diagram action events, completed or not, are added directly as content objects with
        /// HideShield turned off; every other event type uses the base behaviour.
        /// </summary>
        public override void PutEventIntoResponce(PresentationEvent ev)
        {
            if (ev.Type != PresentationEventType.DiagramAction && ev.Type != PresentationEventType.DiagramAction_Complete)
            {
                base.PutEventIntoResponce(ev);
                return;
            }

            ContentObject co = new ContentObject(ev);

            contentObjects.Add(co);
            co.HideShield = false;
        }

    }  
}
