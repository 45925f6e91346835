/*
 * Serves the system administration utilities page much as the admin designer page is served, but
 * builds a system admin designer that is given the SAML configuration and self-signed certificate
 * paths. In HandleEventInternal, a Sender that is not this designer is not an error: the event
 * goes to HandleNonDesignerEvent instead. Every menu command follows one path that passes the
 * request context to the designer in ev.Arg. Uploads find the designer through the application,
 * not a request header, and leave the file handling to the base class.
 */
using System;
using System.Collections.Generic;
using QuanoLix;
using AlfaCore;
using ZendeLin;
using PrideRen;
using PrideRen.Expand;
using TelbeVo;
using SolnoLor.Common;

namespace SolnoLor
{
    public class SysAdminUtilsContentProvider : DesignerContentProvider
    {
        public SysAdminUtilsContentProvider(IAlfaRequestContext aContext, IAlfaSessionState aSessionState) : base(aContext, aSessionState)
        {
        }

        public SysAdminUtilsContentProvider(ContentProvider aProvider) : base(aProvider)
        {
        }

        #region ContentCreation

        /// <summary>
        /// State is cleared before the login check, so the clearing runs even when the method
        /// returns for login. The designer is built, with the SAML paths, only after login passes.
        /// </summary>
        public override void CreateContent() 
        {
            PresentationManager.Clear();
            App.Reset();

            if (LoginRequired(null)) 
                return;

            subSession.FirstAccess = false;

            designer = AlfaExpandDesktop.CreateSysAdminDesigner(App, AlfaWebApplication.SAMLConfigBasePath, AlfaWebApplication.SAMLSelfSignedCertPath);

            SetCurrentUserForTechInfo();
            SetCurrentTagForTechInfo();

            CreatePageHtml();
        }
        #endregion

        #region Event processing
        /// <summary>
        /// Each designer case checks the designer taken from Sender for null and, when it is
        /// absent, hands the event to HandleNonDesignerEvent, so events from other controls on the
        /// page still get handled. Any exception is passed to HandleException.
        /// </summary>
        protected override void HandleEventInternal(PresentationEvent ev)
        {
            try
            {
                if (ev == null)
                    return;

                switch (ev.Type)
                {
                    case PresentationEventType.Explorer_SelectNode:
                    case PresentationEventType.Explorer_GetCntxMenu:
                        WebDesignerBase designer = GetDesigner(ev);

                        if(designer != null)
                        {
                            designer.ExecuteEvent(ev);
                            HandleDesignerResponse(designer, ev);
                            ev.Type = PresentationEventType.None;
                        }
                        else
                        {
                            HandleNonDesignerEvent(ev);
                        }

                        break;
                    case PresentationEventType.Explorer_ExpandNode:
                    case PresentationEventType.DoubleClick:
                        designer = GetDesigner(ev);

                        if (designer != null)
                        {
                            designer.ToggleNode(ev);
                            HandleDesignerResponse(designer, ev);
                            ev.Type = PresentationEventType.None;
                        }
                        else
                        {
                            HandleNonDesignerEvent(ev);
                        }

                        break;
                    // A cmd attribute marks the answer to a question raised by a menu command. The
                    // type is cleared before the answer is checked, so a No ends handling and only
                    // a Yes runs the command. Without a cmd the event is left unchanged.
                    case PresentationEventType.Message_Close:
                        string cmd = ev.XmlAttributes["cmd"];
                        if (!string.IsNullOrEmpty(cmd))
                        {
                            ev.Type = PresentationEventType.None;
                            if (ev.Result != "yes")
                                break;

                            switch (cmd)
                            {
                                case "ClearChanges":
                                    ClearMMChanges(ev);
                                    break;
                                case "RereadMM":
                                    RereadMM(ev);
                                    break;
                                default:
                                    designer = GetDesigner(ev);

                                    if (designer != null)
                                    {
                                        designer.ExecuteMenuCommand(cmd, ev);
                                        HandleDesignerResponse(designer, ev);
                                    }
                                    else
                                    {
                                        HandleNonDesignerEvent(ev);
                                    }

                                    break;
                            }
                        }
                        break;
                    case PresentationEventType.Explorer_MenuCmd:
                        designer = GetDesigner(ev);

                        if (designer != null)
                            HandleExplorerMenuEvent(designer, ev);
                        else
                        {
                            HandleNonDesignerEvent(ev);
                        }

                        break;
                    default:
                        base.HandleEventInternal(ev);
                        break;
                }
            }
            catch (System.Exception ex)
            {
                HandleException(ex);
            }
        }

        /// <summary>
        /// Returns null when Sender is not a system admin designer, and every caller checks for
        /// that.
        /// </summary>
        private SysAdminDesigner GetDesigner(PresentationEvent ev)
        {
            SysAdminDesigner designer = ev.Sender as SysAdminDesigner;

            return designer;
        }

        /// <summary>
        /// Finds the designer registered on the application, not on an event. Returns null when
        /// there is no application or when the registered designer is of another kind.
        /// </summary>
        private SysAdminDesigner GetDesigner()
        {
            SysAdminDesigner retVal = null;

            if (App == null)
                return null;
            
            WebDesignerBase basedesigner = AlfaExpandDesktop.GetDesigner(App);
            if(basedesigner != null && basedesigner is SysAdminDesigner)
                retVal = (SysAdminDesigner)basedesigner;

            return retVal;
        }

        /// <summary>
        /// After the base class applies the change, a requested rescan rebuilds only the designer's
        /// current node, never the whole tree. The save button state is refreshed every time and
        /// null is returned.
        /// </summary>
        protected override PresentationEvent HandlePropertyGridEvent(PresentationEvent ev)
        {
            // Handle Changes
            base.HandlePropertyGridEvent(ev);

            // Rescan the tree if needed
            if (ev.NeedRescan)
            {
                AlfaPresentationPropertyGrid grid = ev.Sender as AlfaPresentationPropertyGrid;
                WebDesignerBase designer = grid.GridOwner as WebDesignerBase;
                if (designer.State.Node != null)
                    RebuildTreeNodePartial(designer, designer.State.Node, true);
            }

            SetSaveButtonState();

            return null;
        }

        /// <summary>
        /// The switch has only a default branch, so every non-empty cmd takes the same path. Result
        /// and Message are emptied first so that only this execution's output counts, and the
        /// request context goes in ev.Arg for the designer. A Message set by the command becomes a
        /// Yes/No question tagged with cmd, and a Yes comes back through the Message_Close case.
        /// </summary>
        private void HandleExplorerMenuEvent(WebDesignerBase aDesigner, PresentationEvent ev)
        {
            string cmd = ev.XmlAttributes["cmd"];
            if (string.IsNullOrEmpty(cmd))
                return;

            switch (cmd)
            {
                default:
                    ev.Result = string.Empty; // set default per-member button result
                    ev.Message = string.Empty;
                    ev.Arg = context;
                    aDesigner.ExecuteMenuCommand(cmd, ev);

                    if (!string.IsNullOrEmpty(ev.Message))   // Problem found on execution
                    {
                        ev.Type = PresentationEventType.Message_Show;
                        ev.EventMessage = new EventMessage(ev.Message, MessageType.Question, QuanoLix.MessageBoxButtons.YesNo);
                        MessageForm messageBox = CreateMessageFormFromEvent(ev);
                        messageBox.Attributes["cmd"] = cmd;
                    }
                    else
                        HandleDesignerResponse(aDesigner, ev);
                    break;
            }
        }
        #endregion

        #region FileIO
        /// <summary>
        /// Returns without action when no files were posted. The designer is taken from the
        /// application, and the event built here carries it only as Sender, so that
        /// HandleDesignerResponse can apply the designer's state after the base class has processed
        /// the upload.
        /// </summary>
        public override void UploadFiles()
        {
            try
            {
                SysAdminDesigner designer = GetDesigner();

                IList<AlfaRequestFile> files = context.Files;
                if (files.Count < 1)
                    return;

                string cmd = context.Headers["_cmd"];

                PresentationEvent ev = new PresentationEvent();
                ev.Sender = designer;

                base.UploadFiles();

                HandleDesignerResponse(designer, ev);
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
        }
        #endregion
    }
}
