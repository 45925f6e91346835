/*
 * Applies diagram edits sent by a browser client to the server-side diagram model, and returns the
 * resulting changes as JSON inside the same event object. Most editing methods follow one pattern.
 * They open an undo group and make the change, then close the group. If the change did not finish,
 * they roll the group back. Otherwise they expand the recorded commands into the event's command
 * list, refresh the diagram's id lookup table and render the touched objects into the event. The
 * diagram, its engine, the JSON converter and the owning content provider are captured once in the
 * constructor and shared by every method. Dialog-driven settings are shown as forms added to the
 * page, and the values the user submits are read back from the event's XML by control id.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Xml;
using QuanoLix;
using TelbeVo;
using PrideRen;
using SolnoLor.Common;
using AlfaCore;

namespace SolnoLor
{
    /// <summary>
    /// Wraps one diagram for its whole lifetime. Every instance method acts on the diagram, engine
    /// and converter fixed by the constructor, and on the selection held in the diagram state.
    /// </summary>
    public class DiagramActionHelper
    {
        /// <summary>
        /// The diagram taken from the presentation object; every undo group, id lookup and
        /// selection change goes through it.
        /// </summary>
        AlfaDiagram diagram = null;
        /// <summary>
        /// Converter between server objects and their JSON forms; used to apply client data to
        /// objects and to render changed objects back into events.
        /// </summary>
        DiagramJSONConverter dc = null;
        /// <summary>
        /// The diagram's engine, or null when it is not a DiagramBaseEngine; creation hooks, paste,
        /// move and generation calls all go through it.
        /// </summary>
        DiagramBaseEngine engine = null;

        /// <summary>
        /// Content provider that receives forms, scripts and response events, and through whose
        /// application the shared clipboard string is reached.
        /// </summary>
        ContentProvider owner = null;

        /// <summary>
        /// The presentation object must implement IPresentationDiagramDesigner, or the cast throws.
        /// The engine is looked up once here, so an engine swapped on the diagram later is not
        /// seen.
        /// </summary>
        public DiagramActionHelper(ContentProvider anOwner, AlfaPresentationObject aPO, DiagramJSONConverter aConverter)
        {
            owner = anOwner;
            dc = aConverter;
            diagram = ((IPresentationDiagramDesigner)aPO).Diagram;
            engine = diagram.Engine as DiagramBaseEngine;
        }
        public DiagramBaseEngine Engine
        {
            get { return engine; }
        }

        /// <summary>
        /// Defaults to true. It is read only by the "create" case of SynchronizeDiagram, which then
        /// gives every newly created object a unique design name.
        /// </summary>
        bool bSetDesignName = true;
        public bool SetDesignName
        {
            get
            {
                return bSetDesignName;
            }
            set
            {
                bSetDesignName = value;
            }
        }

        /// <summary>
        /// Uses the converter's list of known diagram types, the same list GetEventObject uses for
        /// reading, so serializing and deserializing agree on which concrete types can appear.
        /// </summary>
        public static string SerializeEvent(DDiagramEvent dev)
        {
            return WebUtils.SerializeJSObject(dev, DiagramJSONConverter.GetDiagramKnownTypes());
        }
        /// <summary>
        /// Fills in the action info only when it is missing and a sender exists. The button is
        /// looked up on the sender by the event's button id, and the event's subtype and JavaScript
        /// result are copied onto the new info. If no button matches, ActionInfo stays null. The
        /// sender must be an AlfaPresentationObject, or the cast throws.
        /// </summary>
        public void CheckActionInfo(PresentationEvent ev)
        {
            if (ev.ActionInfo == null && ev.Sender != null)
            {
                AlfaPresentationObject apo = (AlfaPresentationObject)ev.Sender;
                AlfaButton btn = apo.FindButtonById(ev.ButtonId);
                if (btn != null)
                {
                    ev.ActionInfo = new AlfaActionInfo(btn);
                    ev.SubType = ev.ActionInfo.Operation;
                    ev.ActionInfo.JavaScriptResult = ev.JSResult;
                }
            }
        }

        /// <summary>
        /// Creates one object from a palette button, choosing the branch by the runtime type of the
        /// button's Tag. A string tag names a plain shape, a user-item action creates a model item,
        /// and a user-link action creates a link between two nodes. A tag of any other type leaves
        /// bAction false, so the empty group is undone and null is returned. On success the new
        /// object and every side change are rendered into dev for the client.
        /// </summary>
        public AlfaDiagramObject CreateObject(PresentationEvent pev, DDiagramEvent dev, DiagramObjectJS jso, AlfaButton aBtn)
        {
            // The group is opened before the try block, so the finally block can close it whatever
            // happens. This gives one undo step covering every command added below.
            diagram.UndoManager.StartGroup();
            // Set true only when a branch fully succeeds. It decides whether the finally block
            // undoes the group or reports it.
            bool bAction = false;
            bool bSemanticChanged = false;
            AlfaDiagramObject result = null;
            try
            {
                if (aBtn.Tag is string)
                {
                    string shortName = aBtn.Tag as string;
                    // A line tool can draw a polyline. For example, a tag equal to
                    // AlfaDiagramLine.Name with a client shape type of "poly" is created as
                    // AlfaDiagramPolygon.Name instead.
                    if (shortName == AlfaDiagramLine.Name)
                    {
                        if (((DiagramShapeJS)jso).type == "poly")
                        {
                            shortName = AlfaDiagramPolygon.Name;
                        }
                    }
                    // The client's unique id is reused, so the server object and the browser
                    // object share one id.
                    result = diagram.CreateObjectByName(shortName, jso.UniqueId);
                    diagram.SetOwner(result);
                    result.State = diagram.State;
                    result.Initialized = true;
                    result.PostCreate();
                    // Registering the object in IdHash under its id lets later lookups, such as
                    // link endpoints or "set" commands, find it.
                    diagram.IdHash[result.UniqueIdStr] = result;
                    // The create command is added after the object is fully set up, and before the
                    // client data is applied to it.
                    AlfaDiagramCommandCreate cc = new AlfaDiagramCommandCreate(diagram, result);
                    diagram.UndoManager.AddCommand(cc);
                    // Copies geometry and properties sent by the client into the new object.
                    dc.UpdateDiagramObject(jso, result);
                    bAction = true;
                }
                else if (aBtn.Tag is AlfaDiagramUserItemCreateAction)
                {
                    // For user items the button's Parameters string is the identifier passed to
                    // CreateUserItem.
                    string aIID = aBtn.Parameters;
                    // The current rescan flag is saved here and forced to true during creation.
                    // The finally block below puts the saved value back even if creation throws.
                    bool bRu = diagram.ObjectRescanProperties;
                    try
                    {
                        diagram.ObjectRescanProperties = true;
                        AlfaDiagramUserItem usrItem = diagram.CreateUserItem(AlfaReference.Empty, aIID, AlfaDRect.Empty, false, -1);
                        AlfaDiagramCommandCreate dgCommand = new AlfaDiagramCommandCreate(diagram, usrItem);
                        diagram.UndoManager.AddCommand(dgCommand);
                        dc.UpdateDiagramObject(jso, usrItem);
                        AlfaDiagramObjectCreateAction aAction = aBtn.Tag as AlfaDiagramObjectCreateAction;
                        AlfaDiagramObjectActionEventArgs arg = new AlfaDiagramObjectActionEventArgs(usrItem, aAction);
                        // The engine may veto the creation by leaving arg.OK false. In that case
                        // result stays null, bAction stays false, and the whole group, including
                        // the create command already added, is undone.
                        engine.OnCreating(diagram, arg);
                        if (arg.OK)
                        {
                            // The engine reports whether the model data changed. This later
                            // decides whether undo history is cleared.
                            bSemanticChanged = arg.SemanticChanged;
                            usrItem.Rescan();
                            engine.OnCreated(diagram, arg);
                            result = usrItem;
                            bAction = true;
                        }
                    }
                    finally
                    {
                        diagram.ObjectRescanProperties = bRu;
                    }
                }
                else if (aBtn.Tag is AlfaDiagramUserLinkCreateAction)
                {
                    string aGD = aBtn.Parameters;
                    // A user-link tool requires the client object to be a DiagramLinkJS, whose
                    // from and to fields hold endpoint ids. An id missing from IdHash gives a null
                    // node.
                    DiagramLinkJS lnk = (DiagramLinkJS)jso;
                    AlfaDiagramNode nodeFrom = (AlfaDiagramNode)diagram.IdHash[lnk.from];
                    AlfaDiagramNode nodeTo = (AlfaDiagramNode)diagram.IdHash[lnk.to];
                    // A link is created when at least one endpoint was found. If neither is found,
                    // nothing is added, and the group is undone in the finally block.
                    if (nodeFrom != null || nodeTo != null)
                    {
                        AlfaDiagramLink link = diagram.CreateUserLink(nodeFrom, nodeTo, AlfaReference.Empty, aGD, -1);
                        AlfaDiagramCommand dgCommand = new AlfaDiagramCommandCreate(diagram, link);
                        diagram.UndoManager.AddCommand(dgCommand);
                        // create undo command for the origin semantic node:
                        dgCommand = new AlfaDiagramCommandLinkRelation(diagram, nodeFrom, link, true, true);
                        diagram.UndoManager.AddCommand(dgCommand);
                        // create undo command for the target semantic node:
                        dgCommand = new AlfaDiagramCommandLinkRelation(diagram, nodeTo, link, false, true);
                        diagram.UndoManager.AddCommand(dgCommand);
                        dc.UpdateDiagramObject(jso, link);
                        // Reconfiguration runs after the client data is applied, so it works from
                        // the received endpoints and geometry.
                        link.ReconfigureLink();
                        AlfaDiagramObjectCreateAction aAction = aBtn.Tag as AlfaDiagramObjectCreateAction;
                        AlfaDiagramObjectActionEventArgs arg = new AlfaDiagramObjectActionEventArgs(link, aAction);
                        engine.OnCreating(diagram, arg);
                        if (arg.OK)
                        {
                            bSemanticChanged = arg.SemanticChanged;
                            engine.OnCreated(diagram, arg);
                            result = link;
                            bAction = true;
                        }
                    }
                }
            }
            finally
            {
                // Closing the group before Undo or CreateCommands makes either call act on this
                // whole group as one last command.
                diagram.UndoManager.CloseGroup();
                if (!bAction)
                    diagram.UndoManager.Undo();
                else
                {
                    // The closed group, fetched as the last command, is expanded into client
                    // commands in dev.Cmds. The list is then compacted, the id table is updated
                    // from it, and only the objects it touches are rendered into dev.d.
                    diagram.UndoManager.CreateCommands(dev.Cmds, diagram.UndoManager.GetLastCommand());
                    diagram.UndoManager.ShrinkResultCommandList(dev.Cmds);
                    diagram.UpdateIdHash(dev.Cmds);
                    dev.d = dc.CreateDiagramJSForCommands(diagram, dev.Cmds);
                    dev.dbchanged = bSemanticChanged;
                    // Fetches images that the rendered objects refer to, after the JSON for them
                    // has been built.
                    dc.DownloadIDocImages();
                    // After a model-data change the server undo history is cleared, so earlier
                    // steps cannot be undone on the server, and the id table is rebuilt from the
                    // diagram.
                    if (bSemanticChanged)
                    {
                        diagram.UndoManager.Clear();
                        diagram.RecreateIdHash();
                    }
                }
            }
            // Modified is set even when the group was undone and null is returned.
            diagram.Modified = true;
            return result;
        }
        /// <summary>
        /// Creates a plain shape from the first object in the client's diagram data. Any further
        /// objects in the list are ignored, and nothing happens when the list is missing or empty.
        /// Unlike CreateObject, the type comes from the object's own short type name, and the
        /// model-data flag is supplied by the caller rather than computed.
        /// </summary>
        public void CreateSimpleObject(DDiagramEvent dev, bool bDBChanged)
        {
            if (dev.d == null || dev.d.objects == null || dev.d.objects.Count == 0)
                return;
            DiagramObjectJS dojso = dev.d.objects[0];
            string shortName = dojso.ot;
            // Same polyline rule as CreateObject, but using ShortName values: a line whose client
            // type is "poly" becomes a polygon.
            if (shortName == AlfaDiagramLine.ShortName)
            {
                if (((DiagramShapeJS)dojso).type == "poly")
                {
                    shortName = AlfaDiagramPolygon.ShortName;
                }
            }
            diagram.UndoManager.StartGroup();
            bool bAction = false;
            try
            {
                AlfaDiagramObject result = diagram.CreateObjectByShortName(shortName, dojso.UniqueId);
                diagram.SetOwner(result);
                result.State = diagram.State;
                result.Initialized = true;
                result.PostCreate();
                diagram.IdHash[result.UniqueIdStr] = result;
                AlfaDiagramCommandCreate cc = new AlfaDiagramCommandCreate(diagram, result);
                diagram.UndoManager.AddCommand(cc);
                dc.UpdateDiagramObject(dojso, result);
                // Nothing can veto this creation, so bAction is false only when one of the calls
                // above throws.
                bAction = true;
            }
            finally
            {
                diagram.UndoManager.CloseGroup();
                if (!bAction)
                    diagram.UndoManager.Undo();
                else
                {
                    diagram.UndoManager.CreateCommands(dev.Cmds, diagram.UndoManager.GetLastCommand());
                    diagram.UndoManager.ShrinkResultCommandList(dev.Cmds);
                    diagram.UpdateIdHash(dev.Cmds);
                    dev.d = dc.CreateDiagramJSForCommands(diagram, dev.Cmds);
                    // The caller's flag is reported to the client as-is and also decides whether
                    // undo history is cleared below.
                    dev.dbchanged = bDBChanged;
                    dc.DownloadIDocImages();
                    if (bDBChanged)
                    {
                        diagram.UndoManager.Clear();
                        diagram.RecreateIdHash();
                    }
                }
            }
            diagram.Modified = true;
        }

        /// <summary>
        /// Paste is available when the shared clipboard string is non-empty. That string lives on
        /// the model source's expand manager, reached through the owner, not on this diagram.
        /// </summary>
        public bool IsPasteAvailable()
        {
            return !String.IsNullOrEmpty(owner.App.ModelSource.ExpandManager.Clipboard);
        }

        /// <summary>
        /// Reads and writes the same expand-manager string that IsPasteAvailable tests.
        /// CreateClipInfo fills it and CreatePastedObjects reads it.
        /// </summary>
        public string Clipboard
        {
            get
            {
                return owner.App.ModelSource.ExpandManager.Clipboard;
            }
            set
            {
                owner.App.ModelSource.ExpandManager.Clipboard = value;
            }
        }

        /// <summary>
        /// Pastes the clipboard XML into the diagram as one undo group, then reports the changes
        /// and the pasted ids to the client. It returns false, leaving dev untouched, when the
        /// clipboard is empty. If the paste throws, the group is undone and the exception
        /// propagates.
        /// </summary>
        public bool CreatePastedObjects(DDiagramEvent dev)
        {
            DiagramJS d = new DiagramJS();
            bool bOK = false;
            if (IsPasteAvailable())
            {
                AlfaDiagramObjectArray pasted = null;
                diagram.UndoManager.StartGroup();
                try
                {
                    pasted = engine.PasteXmlObjects(Clipboard);
                    // The diagram is marked dirty and rescanned right after the paste, while still
                    // inside the group. Any commands this produces are therefore part of the same
                    // undo step.
                    diagram.Dirty = true;
                    diagram.Rescan();
                    bOK = true;
                }
                finally
                {
                    diagram.UndoManager.CloseGroup();
                    if (!bOK)
                        diagram.UndoManager.Undo();
                    else
                    {
                        diagram.UndoManager.CreateCommands(dev.Cmds, diagram.UndoManager.GetLastCommand());
                        diagram.UndoManager.ShrinkResultCommandList(dev.Cmds);
                        diagram.UpdateIdHash(dev.Cmds);
                        dev.d = dc.CreateDiagramJSForCommands(diagram, dev.Cmds);
                        dc.DownloadIDocImages();
                        // Only pasted objects still present in IdHash after UpdateIdHash are
                        // listed in RelativeIds. For example, of three pasted objects where one is
                        // no longer in the table, two ids are sent.
                        if (pasted != null)
                        {
                            for (int i = 0; i < pasted.Count; i++)
                            {
                                AlfaDiagramObject obj = pasted[i];
                                string id = obj.UniqueIdStr;
                                if (diagram.IdHash[id] != null)
                                    dev.d.RelativeIds.Add(id);
                            }
                        }
                    }
                }
            }
            return bOK;
        }

        /// <summary>
        /// Maps true to "ok" and false to an empty string.
        /// </summary>
        public string BoolToOK(bool bVal)
        {
            return bVal ? "ok" : "";
        }

        /// <summary>
        /// Builds a new completion event rather than changing an incoming one. It carries only the
        /// event type name, a result string and the paste flag, serialized into Result, and queues
        /// it on the owner's response.
        /// </summary>
        public void PutDiagramEventIntoResponse(DDiagramEventType aType, string aResult, bool bPasteAvailable)
        {
            PresentationEvent ev = new PresentationEvent();
            ev.Type = PresentationEventType.DiagramAction_Complete;
            DDiagramEvent dev = new DDiagramEvent();
            dev.type = aType.ToString();
            dev.result = aResult;
            dev.pasteAvailable = bPasteAvailable;
            ev.Result = WebUtils.SerializeJSObject(dev, DiagramJSONConverter.GetDiagramKnownTypes());
            owner.PutEventIntoResponce(ev);
        }
        /// <summary>
        /// Shows a modal information box with a single OK button.
        /// </summary>
        protected void ShowInfo(string aMessage)
        {
            EventMessage em = new EventMessage(aMessage, MessageType.Info, MessageBoxButtons.OK);
            CreateMessageForm(em);
        }
        /// <summary>
        /// Shows a modal error box with a single OK button.
        /// </summary>
        protected void ShowError(string aMessage)
        {
            EventMessage em = new EventMessage(aMessage, MessageType.Error, MessageBoxButtons.OK);
            CreateMessageForm(em);
        }
        /// <summary>
        /// Creates the message form through MessageForm.Create with the owner. The returned form is
        /// not used further here.
        /// </summary>
        protected void CreateMessageForm(EventMessage em)
        {
            MessageForm msgForm = MessageForm.Create(owner, em, null);
        }
        /// <summary>
        /// Builds the diagram settings form and inserts it under "page_root" as an added item. A
        /// second, script-only content object then calls the form's Show. The form is added first,
        /// so the script finds its variable already defined.
        /// </summary>
        public void CreateConfirmDiagramSettingsForm()
        {
            DD_DiagramSettingsForm df = new DD_DiagramSettingsForm(owner, diagram);
            df.CreateContent(true);

            ContentObject cO = owner.AddContentObject("page_root", df, "");
            cO.HtmlInsertType = HtmlInsertType.AddItem;
            owner.AddContentObject("", null, String.Format("{0}.Show()", df.VarName));
        }
        /// <summary>
        /// Same form-and-Show sequence as CreateConfirmDiagramSettingsForm, for page split
        /// settings.
        /// </summary>
        public void CreateConfirmPageSplitSettingsForm()
        {
            DD_PageSplitSettingsForm df = new DD_PageSplitSettingsForm(owner, diagram);
            df.CreateContent(true);

            ContentObject cO = owner.AddContentObject("page_root", df, "");
            cO.HtmlInsertType = HtmlInsertType.AddItem;
            owner.AddContentObject("", null, String.Format("{0}.Show()", df.VarName));
        }
        /// <summary>
        /// Asks a Yes/No/Cancel question and hooks the form's button click to the client object
        /// named aVarName. Worked example: with aVarName "dd1" and aCommand "del", the script sets
        /// buttonClickHook to a function that calls dd1.OnCloseConfirmDelete(aForm, event, 'del').
        /// The doubled braces are String.Format escapes for literal braces.
        /// </summary>
        public void CreateConfirmDeleteForm(string aVarName, string aCommand)
        {
            string strMsg = Tr.Translate("Would you like to remove the selected object(s) and applicable related objects?");
            EventMessage em = new EventMessage(strMsg, PrideRen.MessageType.Question,
                QuanoLix.MessageBoxButtons.YesNoCancel);
            MessageForm msgForm = MessageForm.Create(owner, em, null);
            owner.AddContentObject("", null, String.Format(msgForm.VarName + ".buttonClickHook = function (aForm, event) {{ {0}.OnCloseConfirmDelete(aForm, event, '{1}'); }}", aVarName, aCommand));
        }
        /// <summary>
        /// Replaces the current selection with the objects named by the "id" commands, skipping ids
        /// not found in IdHash. It returns true when the new selection differs from the old one.
        /// Example: an old selection of A and B with commands for A and C gives true, because C is
        /// new. An old selection of A and B with a command for A only also gives true, because the
        /// counts differ. Two commands for the same id add that object twice and count it twice.
        /// </summary>
        public bool SelectObjectsFromIdCommands(List<QuanoLix.DCommand> cmds)
        {
            int prevLength = diagram.State.Selected.Count;
            // Records the old selection by id before clearing it, so membership can be compared
            // afterwards.
            Hashtable hash = new Hashtable();
            for (int i = 0; i < prevLength; i++)
            {
                AlfaDiagramObject obj = diagram.State.Selected[i];
                hash[obj.UniqueIdStr] = obj;
            }
            diagram.State.Selected.Clear();
            int newLength = 0;
            bool bChanged = false;
            for (int i = 0; i < cmds.Count; i++)
            {
                QuanoLix.DCommand cmd = cmds[i];
                if (cmd.type == "id")
                {
                    AlfaDiagramObject obj = (AlfaDiagramObject)diagram.IdHash[cmd.obj];
                    if (obj != null)
                    {
                        diagram.State.Selected.Add(obj);
                        newLength++;
                        if (hash[cmd.obj] == null)
                            bChanged = true;
                    }
                }
            }
            if (prevLength != newLength)
                bChanged = true;
            return bChanged;
        }
        /// <summary>
        /// Before a graphic-only removal, removes from the selection the objects that fail the
        /// ForSelect validity check. The check runs while clipboard numbers are set on every
        /// selected object, and the numbers are reset to -1 afterwards.
        /// </summary>
        void RescanSelectedObjectsBeforeRemove()
        {
            int aClipNumber = 0;
            AlfaDiagramObjectArray list = new AlfaDiagramObjectArray();
            for (int i = 0; i < diagram.State.Selected.Count; i++)
            {
                AlfaDiagramObject obj = diagram.State.Selected[i];
                // The counter is passed by ref, so numbering continues across objects and whatever
                // each object enumerates, giving one numbering over the whole selection.
                obj.ClipboardEnumerate(ref aClipNumber);
                list.Add(obj);
            }
            // Walks backwards so that RemoveAt does not shift the items still to be checked.
            for (int i = diagram.State.Selected.Count - 1; i >= 0; i--)
            {
                AlfaDiagramObject obj = diagram.State.Selected[i];
                if (!obj.IsValid(AlfaDiagramObjectCheck.ForSelect))
                    diagram.State.Selected.RemoveAt(i);
            }
            // restore no clipboard numbers:
            for (int i = 0; i < list.Count; i++)
                list[i].ClipNumber = -1;
        }

        /// <summary>
        /// Removes the objects named in dev.cmds, plus their cascades, as one undo group. The group
        /// is not undone on error. It is always reported to the client with whatever removals
        /// succeeded. When bGraphicOnly is false the engine also deletes each object's model data.
        /// </summary>
        public void RemoveObjects(DDiagramEvent dev, bool bGraphicOnly)
        {
            if (dev.cmds == null || dev.cmds.Count == 0)
                return;
            SelectObjectsFromIdCommands(dev.cmds);
            if (diagram.State.Selected.Count == 0)
                return;
            // In graphic-only mode, objects failing the validity check are removed from the
            // selection first, so they are neither removed nor reported.
            if (bGraphicOnly)
                RescanSelectedObjectsBeforeRemove();
            bool bDBChanged = false;
            bool bSemanticChanged = false;
            diagram.UndoManager.StartGroup();
            try
            {
                // Each pass takes the first selected object. The loop only ends when the removal
                // step takes objects out of the selection, or when an exception causes the break
                // below.
                while (diagram.State.Selected.Count > 0)
                {
                    AlfaDiagramObject obj = diagram.State.Selected[0];
                    try
                    {
                        if (!bGraphicOnly)
                        {
                            bool bChanged = engine.DeleteDesignerObject(obj);
                            // Sticky: once any deletion reports a model-data change, later results
                            // cannot set the flag back to false.
                            if (!bDBChanged)
                                bDBChanged = bChanged;
                        }
                        obj.RemoveCascade();
                        bSemanticChanged = true;
                    }
                    catch (Exception e)
                    {
                        EventMessage em = new EventMessage(e);
                        CreateMessageForm(em);
                        break;
                    }
                }
            }
            finally
            {
                diagram.UndoManager.CloseGroup();
                diagram.UndoManager.CreateCommands(dev.Cmds, diagram.UndoManager.GetLastCommand());
                diagram.UndoManager.ShrinkResultCommandList(dev.Cmds);
                diagram.UpdateIdHash(dev.Cmds);
                dev.d = dc.CreateDiagramJSForCommands(diagram, dev.Cmds);
                dev.dbchanged = bDBChanged;
                // RelativeIds is rebuilt to hold only the ids still selected after the loop, which
                // are the objects that were not removed. The selection is then cleared.
                dev.d.RelativeIds.Clear();
                for (int i = 0; i < diagram.State.Selected.Count; i++)
                {
                    AlfaDiagramObject obj = diagram.State.Selected[i];
                    dev.d.RelativeIds.Add(obj.UniqueIdStr);
                }
                diagram.State.Selected.Clear();
                if (bDBChanged)
                {
                    diagram.UndoManager.Clear();
                    diagram.RecreateIdHash();
                }
                // Modified is set only when at least one removal finished.
                if (bSemanticChanged)
                    diagram.Modified = true;
            }
        }
        /// <summary>
        /// Copies the objects named in dev.cmds to the shared clipboard as the engine's string
        /// form. The clipboard is emptied first, so a call with no valid ids leaves it empty and
        /// returns false. It returns true only when the engine produced a non-empty string.
        /// </summary>
        public bool CreateClipInfo(DDiagramEvent dev)
        {
            Clipboard = "";
            if (dev.cmds == null || dev.cmds.Count == 0)
                return false;
            SelectObjectsFromIdCommands(dev.cmds);
            if (diagram.State.Selected.Count == 0)
                return false;
            AlfaDiagramObjectArray objs = new AlfaDiagramObjectArray(diagram.State.Selected.Count);
            for (int i = 0; i < diagram.State.Selected.Count; i++)
            {
                AlfaDiagramObject obj = diagram.State.Selected[i];
                objs.Add(obj);
            }
            Clipboard = engine.CreateStringClipInfo(objs);
            return !String.IsNullOrEmpty(Clipboard);
        }
        /// <summary>
        /// Adds anId to invHash, then repeats for every group member, every group link and every
        /// attached box of the object, depth first. An id not found in IdHash is still marked but
        /// not expanded. The hash is used as a set, with each id stored as its own value.
        /// </summary>
        public void CancelOperation(string anId, Hashtable invHash)
        {
            invHash[anId] = anId;
            AlfaDiagramObject obj = (AlfaDiagramObject)diagram.IdHash[anId];
            if (obj != null)
            {
                for (int i = 0; i < obj.Group.Count; i++)
                {
                    CancelOperation(obj.Group[i].UniqueIdStr, invHash);
                }
                AlfaDiagramLinkArray links = new AlfaDiagramLinkArray();
                obj.GetGroupLinks(obj, links);
                for (int i = 0; i < links.Count; i++)
                {
                    CancelOperation(links[i].UniqueIdStr, invHash);
                }
                for (int i = 0; i < obj.AttachedBoxes.Count; i++)
                {
                    CancelOperation(obj.AttachedBoxes[i].UniqueIdStr, invHash);
                }
            }
        }
        /// <summary>
        /// Finishes a drag on the client. The client's move commands are applied through
        /// EndMoveInternal inside one undo group. The reply lists those client commands first,
        /// followed by the commands the group recorded.
        /// </summary>
        public void EndMove(DDiagramEvent dev)
        {
            diagram.UndoManager.StartGroup();
            bool bAction = false;
            // The incoming list is taken out of dev.cmds before processing and kept locally, so it
            // can be inserted at the front of dev.Cmds later.
            List<QuanoLix.DCommand> cmds = dev.cmds;
            dev.cmds = null;
            bool bChangedList = false;
            try
            {
                bChangedList = EndMoveInternal(dev, cmds);
                bAction = true;
            }
            finally
            {
                diagram.UndoManager.CloseGroup();
                if (!bAction)
                    diagram.UndoManager.Undo();
                else
                {
                    diagram.UndoManager.CreateCommands(dev.Cmds, diagram.UndoManager.GetLastCommand());
                    // Putting the client's own commands, including any whose inv flag was set to 1
                    // during processing, ahead of the recorded ones means the compacting and
                    // rendering below see both.
                    dev.Cmds.InsertRange(0, cmds);
                    diagram.UndoManager.ShrinkResultCommandList(dev.Cmds);
                    diagram.UpdateIdHash(dev.Cmds);
                    dev.d = dc.CreateDiagramJSForCommands(diagram, dev.Cmds);
                    // The engine's EndMove result is reported as the model-data change flag, and
                    // also decides whether undo history is cleared.
                    dev.dbchanged = bChangedList;
                    if (bChangedList)
                    {
                        diagram.UndoManager.Clear();
                        diagram.RecreateIdHash();
                    }
                }
            }
        }
        /// <summary>
        /// Applies moved objects from dev.d to the server and returns the engine's change flag.
        /// First it collects a set of cancelled ids: commands the engine or client flagged with inv
        /// 1, expanded through groups, links and boxes. Every command whose object is cancelled
        /// gets inv 1. Then non-link objects are updated, links left with no moved endpoint are
        /// cancelled, and finally the remaining links are updated. Links come last so
        /// AdjustPosition sees the nodes' new positions.
        /// </summary>
        public bool EndMoveInternal(DDiagramEvent dev, List<QuanoLix.DCommand> cmds)
        {
            bool bChangedList = false;
            // The engine runs first and may set inv on commands, which the loop below reads.
            bChangedList = engine.EndMove(cmds);
            Hashtable hwrong = new Hashtable();
            Hashtable hempty = new Hashtable();
            for (int i = 0; i < cmds.Count; i++)
            {
                QuanoLix.DCommand dcmd = cmds[i];
                if (dcmd.inv == 1)
                    CancelOperation(dcmd.obj, hwrong);
            }
            for (int i = 0; i < cmds.Count; i++)
            {
                QuanoLix.DCommand dcmd = cmds[i];
                if (hwrong[dcmd.obj] != null)
                    dcmd.inv = 1;
            }
            // Collects the ids from the client's object list that exist on the server. A link's
            // endpoint counts as moved only if it appears here.
            for (int i = 0; i < dev.d.objects.Count; i++)
            {
                DiagramObjectJS dojs = dev.d.objects[i];
                AlfaDiagramObject obj = (AlfaDiagramObject)diagram.IdHash[dojs.id];
                if (obj != null)
                    hempty[dojs.id] = obj;
            }
            int l = 0;
            while (l < dev.d.objects.Count)
            {
                DiagramObjectJS dojs = dev.d.objects[l];
                // Cancelled objects keep their server state; their client data is skipped.
                if (hwrong[dojs.id] != null)
                {
                    l++;
                    continue;
                }
                else if ((dojs.sf & 2) != 0)
                {
                    AlfaDiagramLink link = diagram.IdHash[dojs.id] as AlfaDiagramLink;
                    if (link != null)
                    {
                        string id1 = "";
                        string id2 = "";
                        if (link.From != null)
                            id1 = link.From.UniqueIdStr;
                        if (link.To != null)
                            id2 = link.To.UniqueIdStr;
                        // A link is cancelled when each end is missing, cancelled, or not among
                        // the moved objects. Example: for a link A to B where the list holds the
                        // link and A, and A is not cancelled, the link stays. If the list holds
                        // only the link, both ends fail the test and it is cancelled.
                        if ((id1 == "" || hwrong[id1] != null || hempty[id1] == null) && (id2 == "" || hwrong[id2] != null || hempty[id2] == null))
                            CancelOperation(dojs.id, hwrong);
                    }
                }
                else
                {
                    AlfaDiagramObject obj = (AlfaDiagramObject)diagram.IdHash[dojs.id];
                    if (obj != null)
                    {
                        // The object's server state is captured before the update as the undo
                        // value. The client object is the redo value.
                        DiagramObjectJS oldObj = dc.CreateDiagramObjectJS(obj);
                        AlfaDiagramCommandSet cc = new AlfaDiagramCommandSet(diagram, obj, oldObj, dojs, dc);
                        diagram.UndoManager.AddCommand(cc);
                        dc.UpdateDiagramObject(dojs, obj);
                    }
                }
                l++;
            }
            for (int i = 0; i < dev.d.objects.Count; i++)
            {
                DiagramObjectJS dojs = dev.d.objects[i];
                if (hwrong[dojs.id] != null)
                    continue;
                // The second pass handles only link entries.
                if ((dojs.sf & 2) == 0)
                {
                    continue;
                }
                AlfaDiagramLink link = (AlfaDiagramLink)diagram.IdHash[dojs.id];
                if (link != null)
                {
                    // Both the before and after snapshots are taken on the server, so the recorded
                    // new state includes the correction made by AdjustPosition rather than just
                    // the client's data.
                    DiagramObjectJS oldObj = dc.CreateDiagramObjectJS(link);
                    dc.UpdateDiagramObject(dojs, link);
                    link.AdjustPosition();
                    DiagramObjectJS newObj = dc.CreateDiagramObjectJS(link);
                    AlfaDiagramCommandSet cc = new AlfaDiagramCommandSet(diagram, link, oldObj, newObj, dc);
                    diagram.UndoManager.AddCommand(cc);
                }
            }
            return bChangedList;
        }
        /// <summary>
        /// Copies the given event, retypes it as a DiagramAction, and sets its result to a
        /// serialized event that carries only the ClearSync type.
        /// </summary>
        public PresentationEvent CreateClearSyncEvent(PresentationEvent ev)
        {
            PresentationEvent ev2 = new PresentationEvent(ev);
            ev2.Type = PresentationEventType.DiagramAction;
            DDiagramEvent dev2 = new DDiagramEvent();
            dev2.type = DDiagramEventType.ClearSync.ToString();
            ev2.Result = WebUtils.SerializeJSObject(dev2, DiagramJSONConverter.GetDiagramKnownTypes());
            return ev2;
        }
        /// <summary>
        /// Reads the event's Arg as a JSON string into a DDiagramEvent using the shared known-types
        /// list. It attaches a fresh state object so later steps can store context in it.
        /// </summary>
        public object GetEventObject(PresentationEvent ev)
        {
            object obj = null;
            obj = WebUtils.DeserializeJSObject(typeof(DDiagramEvent), (string)ev.Arg, DiagramJSONConverter.GetDiagramKnownTypes());
            ((DDiagramEvent)obj).State = new DDEventStateInfo();
            return obj;
        }
        /// <summary>
        /// Appends every list of the chunk to dev in order: commands, sync commands, objects,
        /// related ids and deleted ids. No duplicates are removed, so appending the same chunk
        /// twice doubles the entries.
        /// </summary>
        public void AppendChunk(DDiagramEvent dev, DDiagramEvent aChunk)
        {
            dev.Cmds.AddRange(aChunk.cmds);
            dev.Sync.AddRange(aChunk.sync);
            dev.Diagram.objects.AddRange(aChunk.Diagram.objects);
            dev.Diagram.RelativeIds.AddRange(aChunk.Diagram.RelativeIds);
            dev.Diagram.Deleted.AddRange(aChunk.Diagram.Deleted);
        }
        /// <summary>
        /// Replays the client's sync commands on the server in order, so the server diagram and its
        /// undo stack follow the client's edits. It returns false only when no sync commands were
        /// sent. Otherwise it returns true whatever the individual commands did, and unknown
        /// command types are skipped.
        /// </summary>
        public bool SynchronizeDiagram(DDiagramEvent dev)
        {
            // The id counter is taken from the client before the empty check, so even a call with
            // no commands moves the server counter to the client's value.
            diagram.UniqueIdCounter = dev.d.uidCounter;
            List<DCommand> cmds = dev.sync;
            if (cmds == null || cmds.Count == 0)
                return false;
            List<Type> aKnownTypes = DiagramJSONConverter.GetDiagramKnownTypes();
            for (int i = 0; i < cmds.Count; i++)
            {
                QuanoLix.DCommand cmd = cmds[i];
                switch (cmd.type)
                {
                    // Modified takes the result of the latest executed command rather than
                    // accumulating. For example, a successful create followed by an undo that
                    // returns false leaves it false.
                    case "undo":
                        diagram.Modified = diagram.UndoManager.Undo();
                        break;
                    case "redo":
                        diagram.Modified = diagram.UndoManager.Redo();
                        break;
                    case "group":
                        diagram.UndoManager.StartGroup();
                        break;
                    case "gr-end":
                        // Group commands let a client-side compound edit be replayed as one server
                        // undo step.
                        diagram.UndoManager.CloseGroup(true);
                        break;
                    case "create":
                        {
                            // The nv field holds a JSON list of client objects. Only a list with
                            // exactly one object is created, and any other count is ignored.
                            List<DiagramObjectJS> objs = (List<DiagramObjectJS>)WebUtils.DeserializeJSObject(typeof(List<DiagramObjectJS>), cmd.nv, aKnownTypes);
                            if (objs != null && objs.Count == 1)
                            {
                                DiagramObjectJS dojso = objs[0];
                                string shortName = dojso.ot;
                                // Same polyline rule as CreateSimpleObject, using ShortName
                                // values.
                                if (shortName == AlfaDiagramLine.ShortName)
                                {
                                    if (((DiagramShapeJS)dojso).type == "poly")
                                    {
                                        shortName = AlfaDiagramPolygon.ShortName;
                                    }
                                }
                                AlfaDiagramObject result = diagram.CreateObjectByShortName(shortName, dojso.UniqueId);
                                diagram.SetOwner(result);
                                result.State = diagram.State;
                                result.Initialized = true;
                                result.PostCreate();
                                diagram.IdHash[result.UniqueIdStr] = result;
                                // special case if we have a custom object
                                // with a quick shape
                                if(dojso.s > 0 && !String.IsNullOrEmpty(dojso.tid))
                                {
                                    AlfaPresentationObject apo = engine.PresentationObject as AlfaPresentationObject;
                                    if(apo != null)
                                    {
                                        AlfaButton btn = apo.FindButtonById(dojso.tid);
                                        if(btn != null && !String.IsNullOrEmpty(btn.Parameters))
                                        {
                                            result.Source = btn.Parameters;
                                            string baseItem = engine.ModelSource.DiagramManager.GetBaseItem(result.Source);
                                            // For a generic-link base the object is flagged as
                                            // coming from the quick-shape palette and unmarked. If
                                            // it is a user link, its connectors are set from the
                                            // endpoint ids in the client data, which may resolve
                                            // to null when missing.
                                            if(baseItem == AlfaDiagramGenericLink.Name)
                                            {
                                                result.SetPersistentFlags(QuanoLix.AlfaDiagramObjectPersistentState.FromQuickShapePalette, true);
                                                result.SetStateFlags(AlfaDiagramObjectState.Marked, false);
                                                if(result is AlfaDiagramUserLink && dojso is DiagramLinkJS)
                                                {
                                                    AlfaDiagramUserLink dul = (AlfaDiagramUserLink)result;
                                                    DiagramLinkJS dlnk = (DiagramLinkJS)dojso;
                                                    AlfaDiagramNode nodeFrom = (AlfaDiagramNode)diagram.IdHash[dlnk.from];
                                                    AlfaDiagramNode nodeTo = (AlfaDiagramNode)diagram.IdHash[dlnk.to];
                                                    diagram.SetLinkConnectors(dul, nodeFrom, nodeTo);
                                                }
                                            }
                                            else if(baseItem == "SystemItems:CustomShape")
                                            {
                                                result.SetPersistentFlags(QuanoLix.AlfaDiagramObjectPersistentState.FromQuickShapePalette, true);
                                                result.SetStateFlags(AlfaDiagramObjectState.Marked, false);
                                            }
                                        }
                                    }
                                }
                                // The create command is added after the object is set up and
                                // before the client data is applied, the same order used in
                                // CreateObject.
                                AlfaDiagramCommandCreate cc = new AlfaDiagramCommandCreate(diagram, result);
                                diagram.UndoManager.AddCommand(cc);
                                dc.UpdateDiagramObject(dojso, result);
                                if(bSetDesignName)
                                {
                                    // The name is made from the object's own prefix and checked
                                    // against a hash of names already present in the diagram.
                                    string designName = diagram.GetUniqueDesignName(result.GetDesignNamePrefix(), diagram.CreateDesignNameHash());
                                    result.DesignName = designName;
                                }
                                diagram.Modified = true;
                            }
                        }
                        break;
                    case "index":
                        {
                            AlfaDiagramObject result = (AlfaDiagramObject)diagram.IdHash[cmd.obj];
                            if (result != null)
                            {
                                int newIndex = -1;
                                try
                                {
                                    // A value that fails to parse leaves newIndex at -1, so the
                                    // command is skipped. An explicit "-1" is skipped the same
                                    // way.
                                    newIndex = Int32.Parse(cmd.nv);
                                }
                                catch
                                {
                                }
                                if (newIndex != -1)
                                {
                                    // Each replayed change is added to the undo manager and then
                                    // executed, so the server undo stack holds the same steps the
                                    // client performed.
                                    AlfaDiagramCommandObjectIndex cio = new AlfaDiagramCommandObjectIndex(diagram, result, newIndex);
                                    diagram.UndoManager.AddCommand(cio);
                                    diagram.Modified = cio.Execute();
                                }
                            }
                        }
                        break;
                    case "remove":
                        {
                            AlfaDiagramObject result = (AlfaDiagramObject)diagram.IdHash[cmd.obj];
                            if (result != null)
                            {

                                AlfaDiagramCommandRemove cr = new AlfaDiagramCommandRemove(diagram, result);
                                diagram.UndoManager.AddCommand(cr);
                                diagram.Modified = cr.Execute();
                            }
                        }
                        break;
                    case "set":
                        {
                            AlfaDiagramObject result = (AlfaDiagramObject)diagram.IdHash[cmd.obj];
                            if (result != null)
                            {
                                // For "set", nv holds a two-element list: the old state first and
                                // the new state second. Other counts are ignored.
                                List<DiagramObjectJS> objs = (List<DiagramObjectJS>)WebUtils.DeserializeJSObject(typeof(List<DiagramObjectJS>), cmd.nv, aKnownTypes);
                                if (objs != null && objs.Count == 2)
                                {
                                    AlfaDiagramCommandSet cs = new AlfaDiagramCommandSet(diagram, result, objs[0], objs[1], dc);
                                    diagram.UndoManager.AddCommand(cs);
                                    diagram.Modified = cs.Execute();
                                }
                            }
                        }
                        break;
                    case "attr":
                        {
                            // Diagram attributes use a two-element list of old and new values. No
                            // object id is involved.
                            List<DiagramAttributesJS> objs = (List<DiagramAttributesJS>)WebUtils.DeserializeJSObject(typeof(List<DiagramAttributesJS>), cmd.nv, aKnownTypes);
                            if (objs != null && objs.Count == 2)
                            {
                                AlfaDiagramCommandAttributes ca = new AlfaDiagramCommandAttributes(diagram, objs[0], objs[1], dc);
                                diagram.UndoManager.AddCommand(ca);
                                diagram.Modified = ca.Execute();
                            }
                        }
                        break;
                    case "tbadd":
                        {
                            AlfaDiagramObject result = (AlfaDiagramObject)diagram.IdHash[cmd.obj];
                            // For text-box relations, nv holds the second object's id, not a
                            // value. Both ids must resolve or the command is skipped.
                            AlfaDiagramObject res1 = (AlfaDiagramObject)diagram.IdHash[cmd.nv];
                            if (result != null && res1 != null)
                            {
                                AlfaDiagramCommandTextBoxRelation ctbr = new AlfaDiagramCommandTextBoxRelation(diagram, result, res1, true);
                                diagram.UndoManager.AddCommand(ctbr);
                                diagram.Modified = ctbr.Execute();
                            }
                        }
                        break;
                    case "tbrem":
                        {
                            AlfaDiagramObject result = (AlfaDiagramObject)diagram.IdHash[cmd.obj];
                            AlfaDiagramObject res1 = (AlfaDiagramObject)diagram.IdHash[cmd.nv];
                            if (result != null && res1 != null)
                            {
                                AlfaDiagramCommandTextBoxRelation ctbr = new AlfaDiagramCommandTextBoxRelation(diagram, result, res1, false);
                                diagram.UndoManager.AddCommand(ctbr);
                                diagram.Modified = ctbr.Execute();
                            }
                        }
                        break;
                    case "hi":
                        {
                            AlfaDiagramObject result = (AlfaDiagramObject)diagram.IdHash[cmd.obj];
                            // A value of "1" means visible and any other value means hidden.
                            bool bVisible = cmd.nv == "1" ? true : false;
                            if (result != null)
                            {
                                AlfaDiagramCommandVisibility cv = new AlfaDiagramCommandVisibility(diagram, result, bVisible);
                                diagram.UndoManager.AddCommand(cv);
                                diagram.Modified = cv.Execute();
                            }
                        }
                        break;
                    // Same as "hi" but through the by-user visibility command, which is separate
                    // from the plain visibility state.
                    case "hu":
                        {
                            AlfaDiagramObject result = (AlfaDiagramObject)diagram.IdHash[cmd.obj];
                            bool bVisible = cmd.nv == "1" ? true : false;
                            if (result != null)
                            {
                                AlfaDiagramCommandVisibilityByUser cv = new AlfaDiagramCommandVisibilityByUser(diagram, result, bVisible);
                                diagram.UndoManager.AddCommand(cv);
                                diagram.Modified = cv.Execute();
                            }
                        }
                        break;

                    case "inadd":
                    case "inrem":
                    case "outadd":
                    case "outrem":
                        {
                            // The object id must name a node and nv must name a link.
                            AlfaDiagramNode node = (AlfaDiagramNode)diagram.IdHash[cmd.obj];
                            AlfaDiagramLink res1 = (AlfaDiagramLink)diagram.IdHash[cmd.nv];
                            if (node != null && res1 != null)
                            {
                                bool bInput = true;
                                bool bAdd = true;
                                // "in" commands pass false and "out" commands pass true. This is
                                // the same convention CreateObject uses when it records the origin
                                // node with true and the target with false.
                                switch (cmd.type)
                                {
                                    case "inadd":
                                        bInput = false;
                                        bAdd = true;
                                        break;
                                    case "inrem":
                                        bInput = false;
                                        bAdd = false;
                                        break;
                                    case "outadd":
                                        bInput = true;
                                        bAdd = true;
                                        break;
                                    case "outrem":
                                        bInput = true;
                                        bAdd = false;
                                        break;
                                }
                                AlfaDiagramCommandLinkRelation ctbr = new AlfaDiagramCommandLinkRelation(diagram, node, res1, bInput, bAdd);
                                diagram.UndoManager.AddCommand(ctbr);
                                diagram.Modified = ctbr.Execute();
                            }
                        }
                        break;
                }
            }
            
            return true;
        }

        /// <summary>
        /// Runs CollapseSimilarLinks on each selected link and ignores other selected objects, all
        /// as one undo group. Modified is set even when the selection held no links.
        /// </summary>
        public void CollapseSimilarLinks(DDiagramEvent dev)
        {
            if (dev.cmds == null || dev.cmds.Count == 0)
                return;
            SelectObjectsFromIdCommands(dev.cmds);
            if (diagram.State.Selected.Count == 0)
                return;
            diagram.UndoManager.StartGroup();
            bool bOK = false;
            try
            {
                for (int i = 0; i < diagram.State.Selected.Count; i++)
                {
                    AlfaDiagramObject obj = diagram.State.Selected[i];
                    if (!(obj is AlfaDiagramLink))
                        continue;
                    AlfaDiagramLink link = (AlfaDiagramLink)obj;
                    link.CollapseSimilarLinks();
                }
                diagram.Modified = true;
                bOK = true;
            }
            finally
            {
                diagram.UndoManager.CloseGroup();
                if (!bOK)
                    diagram.UndoManager.Undo();
                else
                {
                    diagram.UndoManager.CreateCommands(dev.Cmds, diagram.UndoManager.GetLastCommand());
                    diagram.UndoManager.ShrinkResultCommandList(dev.Cmds);
                    diagram.UpdateIdHash(dev.Cmds);
                    dev.d = dc.CreateDiagramJSForCommands(diagram, dev.Cmds);
                }
            }
        }
        /// <summary>
        /// Mirror of CollapseSimilarLinks, calling ExpandSimilarLinks on each selected link inside
        /// one undo group.
        /// </summary>
        public void ExpandSimilarLinks(DDiagramEvent dev)
        {
            if (dev.cmds == null || dev.cmds.Count == 0)
                return;
            SelectObjectsFromIdCommands(dev.cmds);
            if (diagram.State.Selected.Count == 0)
                return;
            diagram.UndoManager.StartGroup();
            bool bOK = false;
            try
            {
                for (int i = 0; i < diagram.State.Selected.Count; i++)
                {
                    AlfaDiagramObject obj = diagram.State.Selected[i];
                    if (!(obj is AlfaDiagramLink))
                        continue;
                    AlfaDiagramLink link = (AlfaDiagramLink)obj;
                    link.ExpandSimilarLinks();
                }
                diagram.Modified = true;
                bOK = true;
            }
            finally
            {
                diagram.UndoManager.CloseGroup();
                if (!bOK)
                    diagram.UndoManager.Undo();
                else
                {
                    diagram.UndoManager.CreateCommands(dev.Cmds, diagram.UndoManager.GetLastCommand());
                    diagram.UndoManager.ShrinkResultCommandList(dev.Cmds);
                    diagram.UpdateIdHash(dev.Cmds);
                    dev.d = dc.CreateDiagramJSForCommands(diagram, dev.Cmds);
                }
            }
        }
        /// <summary>
        /// Hides, by user, every input and output link of each selected node, with each link's
        /// cascade, as one undo group. Selected objects that are not nodes are skipped.
        /// </summary>
        public void HideAssociatedLinks(DDiagramEvent dev)
        {
            if (dev.cmds == null || dev.cmds.Count == 0)
                return;
            SelectObjectsFromIdCommands(dev.cmds);
            if (diagram.State.Selected.Count == 0)
                return;
            diagram.UndoManager.StartGroup();
            bool bOK = false;
            try
            {
                for (int i = 0; i < diagram.State.Selected.Count; i++)
                {
                    AlfaDiagramObject obj = diagram.State.Selected[i];
                    if (!(obj is AlfaDiagramNode))
                        continue;
                    AlfaDiagramNode node = (AlfaDiagramNode)obj;
                    for (int k = 0; k < node.Inputs.Count; k++)
                    {
                        AlfaDiagramLink link = node.Inputs[k];
                        link.HideByUserCascade();
                    }
                    for (int k = 0; k < node.Outputs.Count; k++)
                    {
                        AlfaDiagramLink link = node.Outputs[k];
                        link.HideByUserCascade();
                    }
                }
                diagram.Modified = true;
                bOK = true;
            }
            finally
            {
                diagram.UndoManager.CloseGroup();
                if (!bOK)
                    diagram.UndoManager.Undo();
                else
                {
                    diagram.UndoManager.CreateCommands(dev.Cmds, diagram.UndoManager.GetLastCommand());
                    diagram.UndoManager.ShrinkResultCommandList(dev.Cmds);
                    diagram.UpdateIdHash(dev.Cmds);
                    dev.d = dc.CreateDiagramJSForCommands(diagram, dev.Cmds);
                }
            }
        }
        /// <summary>
        /// Mirror of HideAssociatedLinks, calling ShowByUserCascade on every input and output link
        /// of each selected node.
        /// </summary>
        public void ShowAssociatedLinks(DDiagramEvent dev)
        {
            if (dev.cmds == null || dev.cmds.Count == 0)
                return;
            SelectObjectsFromIdCommands(dev.cmds);
            if (diagram.State.Selected.Count == 0)
                return;
            diagram.UndoManager.StartGroup();
            bool bOK = false;
            try
            {
                for (int i = 0; i < diagram.State.Selected.Count; i++)
                {
                    AlfaDiagramObject obj = diagram.State.Selected[i];
                    if (!(obj is AlfaDiagramNode))
                        continue;
                    AlfaDiagramNode node = (AlfaDiagramNode)obj;
                    for (int k = 0; k < node.Inputs.Count; k++)
                    {
                        AlfaDiagramLink link = node.Inputs[k];
                        link.ShowByUserCascade();
                    }
                    for (int k = 0; k < node.Outputs.Count; k++)
                    {
                        AlfaDiagramLink link = node.Outputs[k];
                        link.ShowByUserCascade();
                    }
                }
                diagram.Modified = true;
                bOK = true;
            }
            finally
            {
                diagram.UndoManager.CloseGroup();
                if (!bOK)
                    diagram.UndoManager.Undo();
                else
                {
                    diagram.UndoManager.CreateCommands(dev.Cmds, diagram.UndoManager.GetLastCommand());
                    diagram.UndoManager.ShrinkResultCommandList(dev.Cmds);
                    diagram.UpdateIdHash(dev.Cmds);
                    dev.d = dc.CreateDiagramJSForCommands(diagram, dev.Cmds);
                }
            }
        }
        /// <summary>
        /// Shows every object hidden by the user, then has the engine rescan the diagram, as one
        /// undo group.
        /// </summary>
        public void ShowAllHiddenObjects(DDiagramEvent dev)
        {
            AlfaDiagramObjectArray list = new AlfaDiagramObjectArray();
            for (int i = 0; i < diagram.Objects.Count; i++)
            {
                AlfaDiagramObject obj = diagram.Objects[i];
                if (obj.HiddenByUser)
                    list.Add(obj);
            }
            // With nothing hidden, dev is emptied of data and commands, an information message is
            // shown instead, and no undo group is opened.
            if (list.Count == 0)
            {
                dev.d = null;
                dev.cmds = null;
                ShowInfo(Tr.Translate("No objects are hidden in the diagram."));
                return;
            }

            diagram.UndoManager.StartGroup();
            bool bOK = false;
            try
            {
                list.ShowByUserCascade();
                engine.RescanDesignerDiagram();
                bOK = true;
            }
            finally
            {
                diagram.UndoManager.CloseGroup();
                if (!bOK)
                    diagram.UndoManager.Undo();
                else
                {
                    diagram.UndoManager.CreateCommands(dev.Cmds, diagram.UndoManager.GetLastCommand());
                    diagram.UndoManager.ShrinkResultCommandList(dev.Cmds);
                    diagram.UpdateIdHash(dev.Cmds);
                    dev.d = dc.CreateDiagramJSForCommands(diagram, dev.Cmds);
                }
            }
        }
        /// <summary>
        /// Hides the objects named in dev.cmds, with their cascades, as one undo group.
        /// </summary>
        public void HideSelectedObjects(DDiagramEvent dev)
        {
            if (dev.cmds == null || dev.cmds.Count == 0)
                return;
            SelectObjectsFromIdCommands(dev.cmds);
            if (diagram.State.Selected.Count == 0)
                return;
            diagram.UndoManager.StartGroup();
            bool bOK = false;
            try
            {
                diagram.State.Selected.HideByUserCascade();
                diagram.Modified = true;
                bOK = true;
            }
            finally
            {
                diagram.UndoManager.CloseGroup();
                if (!bOK)
                    diagram.UndoManager.Undo();
                else
                {
                    diagram.UndoManager.CreateCommands(dev.Cmds, diagram.UndoManager.GetLastCommand());
                    diagram.UndoManager.ShrinkResultCommandList(dev.Cmds);
                    diagram.UpdateIdHash(dev.Cmds);
                    dev.d = dc.CreateDiagramJSForCommands(diagram, dev.Cmds);
                }
            }
        }

        /// <summary>
        /// Reorders the diagram's objects into the standard order only when that order differs from
        /// the current one. With no difference, the empty group is undone and dev.Cmds is left as
        /// it was. After a reorder, dev.Cmds is replaced by the recorded commands only; no
        /// compacting, id update or JSON rendering is done.
        /// </summary>
        public void StandardReorder(DDiagramEvent dev)
        {
            diagram.UndoManager.StartGroup();
            bool bAction = false;
            try
            {
                AlfaDiagramObjectArray objs = diagram.GetStandardOrderedObjects(diagram.Objects);
                bool bChanged = false;
                // Compares position by position and stops at the first mismatch. For example,
                // current A, B, C against standard A, C, B differs at index 1.
                for (int i = 0; i < objs.Count; i++)
                {
                    if (objs[i] != diagram.Objects[i])
                    {
                        bChanged = true;
                        break;
                    }
                }
                if (bChanged)
                {
                    AlfaDiagramCommandDiagramOrder cc = new AlfaDiagramCommandDiagramOrder(diagram, objs);
                    diagram.UndoManager.AddCommand(cc);
                    cc.Execute();
                    diagram.Modified = true;
                    bAction = true;
                }
            }
            finally
            {
                diagram.UndoManager.CloseGroup();
                if (!bAction)
                    diagram.UndoManager.Undo();
                else
                {
                    dev.Cmds.Clear();
                    diagram.UndoManager.CreateCommands(dev.Cmds, diagram.UndoManager.GetLastCommand());
                }
            }
        }

        /// <summary>
        /// Collects every CtrlVal element anywhere in the event XML into an id-to-value collection.
        /// A later element with the same id replaces an earlier one, and a missing attribute reads
        /// as an empty string. Without a document, or with an empty one, an empty collection is
        /// returned.
        /// </summary>
        public static NameValueCollection GetControlValues(PresentationEvent ev)
        {
            NameValueCollection result = new NameValueCollection();
            if (ev.XmlDocument != null && ev.XmlDocument.DocumentElement != null)
            {
                XmlNodeList nl = ev.XmlDocument.GetElementsByTagName("CtrlVal");
                for (int i = 0; i < nl.Count; i++)
                {
                    XmlElement node = (XmlElement)nl[i];
                    string id = node.GetAttribute("id");
                    string value = node.GetAttribute("value");
                    result[id] = value;
                }
            }
            return result;
        }
        /// <summary>
        /// Reads the diagram settings dialog and applies it as one attribute command, with layout
        /// mode turned off meanwhile and restored in the finally block. A field with no submitted
        /// value stays at the new object's default. Boolean fields are true only for "true" in any
        /// letter case. A numeric field that fails to parse is skipped. dev is not used.
        /// </summary>
        public bool SetDiagramSettingsInternal(DDiagramEvent dev, PresentationEvent ev)
        {
            bool bLM = diagram.LayoutMode;
            diagram.LayoutMode = false;
            bool bOK = false;
            try
            {
                // Format indexes refer to the static AlfaDiagram.Formats list, so the dialog's
                // list order must match it.
                AlfaDiagramFormatArray formats = AlfaDiagram.Formats;
                NameValueCollection nv = GetControlValues(ev);
                DiagramAttributesJS attrsJs = new DiagramAttributesJS();
                string val = "";
                val = nv["dlg_ds_center"];
                if (!String.IsNullOrEmpty(val))
                    attrsJs.center = val.Equals("true", StringComparison.InvariantCultureIgnoreCase);
                val = nv["dlg_ds_strait"];
                if (!String.IsNullOrEmpty(val))
                    attrsJs.strait = val.Equals("true", StringComparison.InvariantCultureIgnoreCase);
                val = nv["dlg_ds_drawgrid"];
                if (!String.IsNullOrEmpty(val))
                    attrsJs.drawGrid = val.Equals("true", StringComparison.InvariantCultureIgnoreCase);
                val = nv["dlg_ds_gridmode"];
                if (!String.IsNullOrEmpty(val))
                    attrsJs.gridMode = val.Equals("true", StringComparison.InvariantCultureIgnoreCase);
                val = nv["dlg_ds_horgrid"];
                if (!String.IsNullOrEmpty(val))
                {
                    try
                    {
                        // The grid value passes through the converter's GetDevValue before it is
                        // stored.
                        attrsJs.grid = dc.GetDevValue(Int32.Parse(val));
                    }
                    catch
                    {
                    }
                }
                val = nv["dlg_ds_rescan"];
                if (!String.IsNullOrEmpty(val))
                    attrsJs.rescanOnLoad = val.Equals("true", StringComparison.InvariantCultureIgnoreCase);
                val = nv["dlg_ds_warnchange"];
                if (!String.IsNullOrEmpty(val))
                    attrsJs.warnSemantic = val.Equals("true", StringComparison.InvariantCultureIgnoreCase);
                val = nv["dlg_ds_autosave"];
                if (!String.IsNullOrEmpty(val))
                {
                    int ival = 0;
                    if (Int32.TryParse(val, out ival))
                        attrsJs.autoSave = ival;
                }
                val = nv["dlg_ds_save"];
                if (!String.IsNullOrEmpty(val))
                    attrsJs.save = val.Equals("true", StringComparison.InvariantCultureIgnoreCase);
                val = nv["dlg_ds_landscape"];
                if (!String.IsNullOrEmpty(val))
                    attrsJs.landscape = val.Equals("true", StringComparison.InvariantCultureIgnoreCase);
                val = nv["dlg_ds_format"];
                if (!String.IsNullOrEmpty(val))
                {
                    try
                    {
                        int i = Int32.Parse(val);
                        // An out-of-range format index is ignored. For example, "3" with three
                        // formats leaves the format unset.
                        if (i >= 0 && i < formats.Count)
                            attrsJs.format = formats[i].Name;
                    }
                    catch
                    {
                    }
                }
                val = nv["dlg_ds_width"];
                if (!String.IsNullOrEmpty(val))
                {
                    try
                    {
                        attrsJs.width = Int32.Parse(val);
                    }
                    catch
                    {
                    }
                }
                val = nv["dlg_ds_height"];
                if (!String.IsNullOrEmpty(val))
                {
                    try
                    {
                        attrsJs.height = Int32.Parse(val);
                    }
                    catch
                    {
                    }
                }
                val = nv["dlg_ds_unit"];
                if (!String.IsNullOrEmpty(val))
                {
                    try
                    {
                        int i = Int32.Parse(val);
                        if (i >= 0 && i < 4)
                        {
                            // Valid unit indexes 0 to 3 are stored as 1 to 4. For example, "2"
                            // becomes 3, and "4" is ignored.
                            attrsJs.sizeUnit = i + 1;
                        }
                    }
                    catch
                    {
                    }
                }
                // The current attributes are rendered as the undo value. The command is executed
                // before being added, so the undo manager receives a step that has already been
                // applied.
                DiagramAttributesJS oldAttrs = new DiagramAttributesJS();
                dc.RenderDiagramAttributes(oldAttrs, diagram);
                AlfaDiagramCommandAttributes cc = new AlfaDiagramCommandAttributes(diagram, oldAttrs, attrsJs, dc);
                cc.Execute();
                diagram.UndoManager.AddCommand(cc);
                diagram.Modified = true;
                bOK = true;
            }
            finally
            {
                diagram.LayoutMode = bLM;
            }
            return bOK;
        }
        /// <summary>
        /// Reads the page split dialog and applies it as one command, keeping the same layout-mode
        /// save and restore and the same skip-on-empty rule as the diagram settings. Sizes and
        /// margins are parsed as doubles, and unparsable values are skipped.
        /// </summary>
        public bool SetPageSplitSettingsInternal(DDiagramEvent dev, PresentationEvent ev)
        {
            bool bLM = diagram.LayoutMode;
            diagram.LayoutMode = false;
            bool bOK = false;
            try
            {
                AlfaDiagramFormatArray formats = new AlfaDiagramFormatArray();
                NameValueCollection nv = GetControlValues(ev);
                PageSplitAttributesJS attrsJs = new PageSplitAttributesJS();
                string val = "";
                val = nv["dlg_ds_view_split"];
                if (!String.IsNullOrEmpty(val))
                    attrsJs.viewPageSplit = val.Equals("true", StringComparison.InvariantCultureIgnoreCase);
                val = nv["dlg_ds_landscape"];
                if (!String.IsNullOrEmpty(val))
                    attrsJs.landscape = val.Equals("true", StringComparison.InvariantCultureIgnoreCase);
                val = nv["dlg_ds_format"];
                if (!String.IsNullOrEmpty(val))
                {
                    try
                    {
                        int i = Int32.Parse(val);
                        // The index is accepted only when it is below the Count of the local
                        // formats array.
                        if (i >= 0 && i < formats.Count)
                            attrsJs.format = formats[i].Name;
                    }
                    catch
                    {
                    }
                }
                val = nv["dlg_ds_width"];
                if (!String.IsNullOrEmpty(val))
                {
                    double d = 0.0;
                    if (Double.TryParse(val, out d))
                        attrsJs.width = d;
                }
                val = nv["dlg_ds_height"];
                if (!String.IsNullOrEmpty(val))
                {
                    double d = 0.0;
                    if (Double.TryParse(val, out d))
                        attrsJs.height = d;
                }
                val = nv["dlg_ds_unit"];
                if (!String.IsNullOrEmpty(val))
                {
                    try
                    {
                        int i = Int32.Parse(val);
                        // Same unit mapping as the diagram settings: indexes 0 to 3 become 1 to 4.
                        if (i >= 0 && i < 4)
                        {
                            attrsJs.sizeUnit = i + 1;
                        }
                    }
                    catch
                    {
                    }
                }
                val = nv["dlg_ds_mtop"];
                if (!String.IsNullOrEmpty(val))
                {
                    double d = 0.0;
                    if (Double.TryParse(val, out d))
                        attrsJs.mTop = d;
                }
                val = nv["dlg_ds_mleft"];
                if (!String.IsNullOrEmpty(val))
                {
                    double d = 0.0;
                    if (Double.TryParse(val, out d))
                        attrsJs.mLeft = d;
                }
                val = nv["dlg_ds_mright"];
                if (!String.IsNullOrEmpty(val))
                {
                    double d = 0.0;
                    if (Double.TryParse(val, out d))
                        attrsJs.mRight = d;
                }
                val = nv["dlg_ds_mbottom"];
                if (!String.IsNullOrEmpty(val))
                {
                    double d = 0.0;
                    if (Double.TryParse(val, out d))
                        attrsJs.mBottom = d;
                }
                PageSplitAttributesJS oldAttrs = new PageSplitAttributesJS();
                dc.RenderPageSplitAttributes(oldAttrs, diagram);
                // The converter adjusts the new values with SetPageSplitDevValues before the
                // command is built. The old values, rendered just before, are left as read.
                dc.SetPageSplitDevValues(attrsJs);
                AlfaPageSplitCommandAttributes cc = new AlfaPageSplitCommandAttributes(diagram, oldAttrs, attrsJs, dc);
                cc.Execute();
                diagram.UndoManager.AddCommand(cc);
                diagram.Modified = true;
                bOK = true;
            }
            finally
            {
                diagram.LayoutMode = bLM;
            }
            return bOK;
        }
        /// <summary>
        /// Generates a net of connected objects from each selected semantic node, using engine
        /// defaults for the selection overridden by the dialog values. It returns false, doing
        /// nothing, when nothing is selected. It throws when no connection remains chosen; layout
        /// mode is restored in the finally block before the exception leaves.
        /// </summary>
        public bool GenerateNetInternal(DDiagramEvent dev, PresentationEvent ev)
        {
            if (diagram.State.Selected.Count == 0)
                return false;
            bool bLM = diagram.LayoutMode;
            diagram.LayoutMode = false;
            bool bOK = false;
            try
            {
                AlfaDiagramNetOptions aGenerateOpt = engine.GetGenerateNetOptions(diagram.State.Selected);
                SetNetOptionsValues(aGenerateOpt, ev);
                if (aGenerateOpt.Connections == null || aGenerateOpt.Connections.Count == 0)
                    throw new AlfaSolutionException(Tr.Translate("No selected connections."));
                // Selected objects that are not semantic nodes are skipped.
                foreach (AlfaDiagramObject obj in diagram.State.Selected)
                {
                    if (!obj.IsSemanticNode)
                        continue;
                    AlfaDiagramNode node = obj as AlfaDiagramNode;
                    engine.GenerateNet(node, aGenerateOpt);
                }
                diagram.Modified = true;
                diagram.Dirty = true;
                engine.RescanDesignerDiagram();
                bOK = true;
            }
            finally
            {
                diagram.LayoutMode = bLM;
            }
            return bOK;
        }

        /// <summary>
        /// Copies dialog values into the net options. Each missing or unparsable field keeps the
        /// option's existing value. For orientation, "0" sets Horizontal to false and any other
        /// integer sets it to true.
        /// </summary>
        public void SetNetOptionsValues(AlfaDiagramNetOptions options, PresentationEvent ev)
        {
            NameValueCollection nv = GetControlValues(ev);
            string val = "";
            val = nv["dlg_h_dist"];
            if (!String.IsNullOrEmpty(val))
            {
                try
                {
                    options.HorDistance = Int32.Parse(val);
                }
                catch
                {
                }
            }
            val = nv["dlg_v_dist"];
            if (!String.IsNullOrEmpty(val))
            {
                try
                {
                    options.VerDistance = Int32.Parse(val);
                }
                catch
                {
                }
            }
            val = nv["dlg_orientation"];
            if (!String.IsNullOrEmpty(val))
            {
                try
                {
                    int i = Int32.Parse(val);
                    if (i == 0)
                        options.Horizontal = false;
                    else
                        options.Horizontal = true;
                }
                catch
                {
                }
            }
            val = nv["dlg_max_levels"];
            if (!String.IsNullOrEmpty(val))
            {
                try
                {
                    options.Levels = Int32.Parse(val);
                }
                catch
                {
                }
            }
            // The value is a space-separated list of indexes into AvailableConnections. For
            // example, "0 2 7" with three available gives entries 0 and 2; out-of-range and
            // non-numeric tokens are dropped. A present but fully invalid list leaves an empty
            // array, which GenerateNetInternal rejects.
            val = nv["dlg_cons"];
            if (!String.IsNullOrEmpty(val))
            {
                AlfaConnectionDescriptionArray arr = new AlfaConnectionDescriptionArray();
                AlfaStrArray cstrings = new AlfaStrArray(val.Trim(), ' ');
                for (int i = 0; i < cstrings.Count; i++)
                {
                    try
                    {
                        int i1 = Int32.Parse(cstrings[i]);
                        if (i1 >= 0 && i1 < options.AvailableConnections.Count)
                            arr.Add(options.AvailableConnections[i1]);
                    }
                    catch
                    {
                    }
                }
                options.Connections = arr;
            }
            // A present value other than "true", in any letter case, sets Reverse to false.
            val = nv["dlg_reverse"];
            if (!String.IsNullOrEmpty(val))
            {
                if (val.Equals("true", StringComparison.InvariantCultureIgnoreCase))
                    options.Reverse = true;
                else
                    options.Reverse = false;
            }
        }

        /// <summary>
        /// Generates default objects from the engine's options overridden by the dialog. It throws
        /// when the engine's GenerateDefObjectsEnabled is false and no query report was chosen. It
        /// returns true only when at least one object was produced, and those objects then become
        /// the selection.
        /// </summary>
        public bool GenerateDefaultObjectsInternal(DDiagramEvent dev, PresentationEvent ev)
        {
            bool bLM = diagram.LayoutMode;
            diagram.LayoutMode = false;
            bool bOK = false;
            try
            {
                AlfaDiagramGenDefObjectsOptions aGenerateOpt = engine.GetGenerateDefObjectsOptions();
                SetDefObjOptionsValues(aGenerateOpt, ev);
                if (!engine.GenerateDefObjectsEnabled && (aGenerateOpt.QueryReports == null ||
                    aGenerateOpt.QueryReports.Count == 0))
                {
                    throw new AlfaSolutionException(Tr.Translate("No selected queries."));
                }
                AlfaDiagramObjectArray objs = engine.GenerateDefaultObjects(aGenerateOpt);
                if (objs != null && objs.Count > 0)
                {
                    diagram.Modified = true;
                    diagram.Dirty = true;
                    engine.RescanDesignerDiagram();
                    diagram.State.Selected.Set(objs);
                    bOK = true;
                }
            }
            finally
            {
                diagram.LayoutMode = bLM;
            }
            return bOK;
        }

        /// <summary>
        /// Same distance and orientation parsing as SetNetOptionsValues. Query report indexes are
        /// mapped to the first item of each available entry, and invalid tokens are dropped.
        /// </summary>
        public void SetDefObjOptionsValues(AlfaDiagramGenDefObjectsOptions options, PresentationEvent ev)
        {
            NameValueCollection nv = GetControlValues(ev);
            string val = "";
            val = nv["dlg_h_dist"];
            if (!String.IsNullOrEmpty(val))
            {
                try
                {
                    options.HorDistance = Int32.Parse(val);
                }
                catch
                {
                }
            }
            val = nv["dlg_v_dist"];
            if (!String.IsNullOrEmpty(val))
            {
                try
                {
                    options.VerDistance = Int32.Parse(val);
                }
                catch
                {
                }
            }
            val = nv["dlg_orientation"];
            if (!String.IsNullOrEmpty(val))
            {
                try
                {
                    int i = Int32.Parse(val);
                    if (i == 0)
                        options.Horizontal = false;
                    else
                        options.Horizontal = true;
                }
                catch
                {
                }
            }
            val = nv["dlg_qreports"];
            if (!String.IsNullOrEmpty(val))
            {
                List<string> arr = new List<string>();
                AlfaStrArray qrStrings = new AlfaStrArray(val.Trim(), ' ');
                for (int i = 0; i < qrStrings.Count; i++)
                {
                    try
                    {
                        int i1 = Int32.Parse(qrStrings[i]);
                        if (i1 >= 0 && i1 < options.AvailableQueryReports.Count)
                            arr.Add(options.AvailableQueryReports[i1].Item1);
                    }
                    catch
                    {
                    }
                }
                options.QueryReports = arr;
            }
        }


        /// <summary>
        /// Same form-and-Show sequence as the other confirm forms, for view settings.
        /// </summary>
        public void CreateConfirmViewSettingsForm()
        {
            DD_ViewSettingsForm df = new DD_ViewSettingsForm(owner, diagram);
            df.CreateContent(true);

            ContentObject cO = owner.AddContentObject("page_root", df, "");
            cO.HtmlInsertType = HtmlInsertType.AddItem;
            owner.AddContentObject("", null, String.Format("{0}.Show()", df.VarName));
        }
        /// <summary>
        /// The net options are computed from the given objects before the form is built, so the
        /// form shows the choices available for them.
        /// </summary>
        public void CreateConfirmGenerateNetForm(AlfaDiagramObjectArray objects)
        {
            AlfaDiagramNetOptions opt = engine.GetGenerateNetOptions(objects);
            DD_GenerateNetForm df = new DD_GenerateNetForm(owner, opt, engine);
            df.CreateContent(true);
            ContentObject cO = owner.AddContentObject("page_root", df, "");
            cO.HtmlInsertType = HtmlInsertType.AddItem;
            owner.AddContentObject("", null, String.Format("{0}.Show()", df.VarName));
        }
        /// <summary>
        /// The options come from the engine alone. The form then follows the same insert-then-Show
        /// sequence.
        /// </summary>
        public void CreateConfirmGenerateDefObjectsForm(AlfaDiagramObjectArray objects)
        {
            AlfaDiagramGenDefObjectsOptions opt = engine.GetGenerateDefObjectsOptions();
            DD_GenerateDefObjectsForm df = new DD_GenerateDefObjectsForm(owner, opt, engine);
            df.CreateContent(true);
            ContentObject cO = owner.AddContentObject("page_root", df, "");
            cO.HtmlInsertType = HtmlInsertType.AddItem;
            owner.AddContentObject("", null, String.Format("{0}.Show()", df.VarName));
        }
        /// <summary>
        /// Reads which entries of the engine's available definition list the user chose. The view
        /// settings receive the result of Difference between the full list and the chosen entries.
        /// The change is applied before the command is built from the old and new object strings,
        /// so the command is added without being executed.
        /// </summary>
        public bool SetViewSettingsInternal(DDiagramEvent dev, PresentationEvent ev)
        {
            AlfaToStringArray oldNames = engine.GetAvailableDefsAsStringObjects();
            AlfaToStringArray vNames = new AlfaToStringArray();
            NameValueCollection nv = GetControlValues(ev);
            string val = nv["dlg_vs_names"];
            if (!String.IsNullOrEmpty(val))
            {
                AlfaConnectionDescriptionArray arr = new AlfaConnectionDescriptionArray();
                AlfaStrArray vnStrings = new AlfaStrArray(val.Trim(), ' ');
                for (int i = 0; i < vnStrings.Count; i++)
                {
                    try
                    {
                        int i1 = Int32.Parse(vnStrings[i]);
                        // Each token is an index into the engine's list as it was when this method
                        // started; out-of-range or non-numeric tokens are dropped.
                        if (i1 >= 0 && i1 < oldNames.Count)
                            vNames.Add(oldNames[i1]);
                    }
                    catch
                    {
                    }
                }
            }

            AlfaStrArray oldObjs = diagram.ViewSettings.GetObjectStrings();
            diagram.ViewSettings.SetToStringObjects(oldNames.Difference(vNames));
            bool bLM = diagram.LayoutMode;
            diagram.LayoutMode = false;
            bool bOK = false;
            try
            {
                // The local named dc here is the view-settings command, which hides the converter
                // field of the same name inside this block.
                AlfaDiagramCommandDiagramViewSettings dc = new AlfaDiagramCommandDiagramViewSettings(diagram, oldObjs, diagram.ViewSettings.GetObjectStrings());
                diagram.UndoManager.AddCommand(dc);
                diagram.Modified = true;
                diagram.Dirty = true;
                engine.RescanDesignerDiagram();
                bOK = true;
            }
            finally
            {
                diagram.LayoutMode = bLM;
            }
            return bOK;
        }
        /// <summary>
        /// Opens the source-selection form for the first selected user item or link, and throws a
        /// user-facing error when there is none. The candidate sources come from the event state's
        /// context object, which must be an AlfaDiagramArray.
        /// </summary>
        public void CreateConfirmSelectSourceForm(DDiagramEvent dev)
        {
            AlfaDiagramObject obj = GetUserItemOrLinkFromSelection(diagram);
            if(obj == null)
                throw new AlfaSolutionException(Tr.Translate("No objects have been selected in order to change the shape."));
            DD_SelectSourceForm df = new DD_SelectSourceForm(owner, obj, (AlfaDiagramArray)dev.State.ContextObject);
            df.CreateContent(true);
            ContentObject cO = owner.AddContentObject("page_root", df, "");
            cO.HtmlInsertType = HtmlInsertType.AddItem;
            owner.AddContentObject("", null, String.Format("{0}.Show()", df.VarName));
        }

        /// <summary>
        /// Returns the first user item or user link in selection order, or null when none is
        /// selected.
        /// </summary>
        public static AlfaDiagramObject GetUserItemOrLinkFromSelection(AlfaDiagram aDiagram)
        {
            AlfaDiagramObject obj1 = null;
            foreach(AlfaDiagramObject obj in aDiagram.State.Selected)
            {
                if(obj is AlfaDiagramUserItem || obj is AlfaDiagramUserLink)
                {
                    obj1 = obj;
                    break;
                }
            }
            return obj1;
        }

        /// <summary>
        /// Applies the source chosen in the dialog to every selected user item or link that offers
        /// it. If several indexes are submitted, the last valid one wins; for example, "1 4" uses 4
        /// when it is in range. It returns false when no index is valid. Otherwise it returns true
        /// whenever anything is selected, whether or not any object accepted the new source.
        /// </summary>
        public bool SetSelectSourceInternal(DDiagramEvent dev, PresentationEvent ev)
        {
            AlfaDiagramArray objs = dev.State.ContextObject as AlfaDiagramArray;
            NameValueCollection nv = GetControlValues(ev);
            string val = nv["dlg_ss_name"];
            string qualifiedName = "";
            if (!String.IsNullOrEmpty(val))
            {
                // Can be only one source...
                AlfaStrArray ocStrings = new AlfaStrArray(val.Trim(), ' ');
                for (int i = 0; i < ocStrings.Count; i++)
                {
                    try
                    {
                        int curPos = Int32.Parse(ocStrings[i]);
                        if (curPos >= 0 && curPos < objs.Count)
                            qualifiedName = objs[curPos].GetQualifiedName();
                    }
                    catch
                    {
                    }
                }
            }
            if (qualifiedName == "")
                return false;
            AlfaDiagramManager dm = engine.ModelSource.DiagramManager;
            bool bOK = false;
            foreach (AlfaDiagramObject obj in diagram.State.Selected)
            {
                bOK = true;
                if (!(obj is AlfaDiagramUserItem || obj is AlfaDiagramUserLink))
                {
                    continue;
                }
                AlfaDiagramArray aArray = dm.GetAvailableItems(obj.Source);
                // An object whose available items do not include the chosen name keeps its source.
                if (aArray.FindByQualifiedName(qualifiedName) == null)
                    continue;
                // The property's old value is captured before Source is changed and its new value
                // after, so the command can restore either one. The command's Redo then applies
                // the new value.
                AlfaDiagramPropertyInfo oldProp = new AlfaDiagramPropertyInfo(obj, "Source");
                oldProp.FillSourceValue();
                obj.Source = qualifiedName;
                oldProp.FillTargetValue();
                AlfaDiagramCommandSetSource cds = new AlfaDiagramCommandSetSource(diagram, obj, oldProp);
                diagram.UndoManager.AddCommand(cds);
                cds.Redo();
                diagram.Modified = true;
            }
            return bOK;
        }

        /// <summary>
        /// Saves the diagram as work in progress through its diagram manager and sets the status to
        /// "OK" only after the save returns. An exception from the save propagates, and the status
        /// is left unset.
        /// </summary>
        public void SaveWorkInProgress(DDiagramEvent dev)
        {
            AlfaModelSource ms = diagram.ModelSource as AlfaModelSource;
            AlfaDiagramManager adm = diagram.DiagramManager as AlfaDiagramManager;
            adm.SaveWorkInProgressDiagram(diagram, ms);
            dev.statusMessage = "OK";
        }

        /// <summary>
        /// Clears the navigation diagram reference, using AlfaReference.Empty, on the first
        /// selected object only, as one undo group. The command is executed before it is added to
        /// the group, and the result is then reported to the client.
        /// </summary>
        public void DetachNavigationDiagram(DDiagramEvent dev)
        {
            if (dev.cmds == null || dev.cmds.Count == 0)
                return;
            SelectObjectsFromIdCommands(dev.cmds);
            if (diagram.State.Selected.Count == 0)
                return;
            diagram.UndoManager.StartGroup();
            bool bOK = false;
            try
            {
                AlfaDiagramObject obj = diagram.State.Selected[0];
                AlfaDiagramCommandNavigationDiagram cc = new AlfaDiagramCommandNavigationDiagram(diagram, obj, AlfaReference.Empty);
                cc.Execute();
                diagram.UndoManager.AddCommand(cc);
                diagram.Modified = true;
                bOK = true;
            }
            finally
            {
                diagram.UndoManager.CloseGroup();
                if(!bOK)
                    diagram.UndoManager.Undo();
                else
                {
                    diagram.UndoManager.CreateCommands(dev.Cmds, diagram.UndoManager.GetLastCommand());
                    diagram.UndoManager.ShrinkResultCommandList(dev.Cmds);
                    diagram.UpdateIdHash(dev.Cmds);
                    dev.d = dc.CreateDiagramJSForCommands(diagram, dev.Cmds);
                }
            }
        }
    }
}
