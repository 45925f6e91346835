/*
 * Serves the admin designer page and its browser events. CreateContent clears presentation state,
 * resets the application, stops if a login is needed, and otherwise builds the admin designer and
 * the page HTML. HandleEventInternal routes tree clicks, dialog answers and explorer menu commands
 * to the designer held in the event's Sender, and HandleDesignerResponse turns the designer's
 * state into output. Reading or merging a model file takes two requests: a menu command or a
 * confirmed question opens an upload form, and UploadFiles later receives the file, with the
 * designer id and command in request headers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using QuanoLix;
using AlfaCore;
using PrideRen;
using PrideRen.Expand;
using ZendeLin;
using ObveVo;
using SolnoLor.Common;
using TelbeVo;

namespace SolnoLor
{
	public class AdminDesignerContentProvider : DesignerContentProvider
	{
		public AdminDesignerContentProvider(IAlfaRequestContext aContext, IAlfaSessionState aSessionState) : base(aContext, aSessionState) 
		{
		}

		public AdminDesignerContentProvider(ContentProvider aProvider) : base(aProvider) 
		{
		}
		#region ContentCreation

		/// <summary>
		/// Clearing and resetting come before the login check, so they run even when the method
		/// returns early for login. The designer is created and the page HTML built only after
		/// login passes.
		/// </summary>
		public override void CreateContent()
		{
            PresentationManager.Clear();
			App.Reset();

			if(LoginRequired(null))
				return;
            
            subSession.FirstAccess = false;
			designer = AlfaExpandDesktop.CreateAdminDesigner(App);

			SetCurrentUserForTechInfo();
			SetCurrentTagForTechInfo();

			CreatePageHtml();
		}

		#endregion

		#region Event processing
        
		/// <summary>
		/// Cases handled here set ev.Type to None once the designer has responded, which marks the
		/// event as consumed. Other types go to the base class. Any exception, including a missing
		/// designer from GetDesigner, is passed to HandleException instead of propagating.
		/// </summary>
		protected override void HandleEventInternal(PresentationEvent ev)
		{
            try{
                if(ev == null)
                    return;

                switch(ev.Type)
                {
                    case PresentationEventType.Explorer_SelectNode:
                    case PresentationEventType.Explorer_GetCntxMenu:
                        AlfaAdminDesigner designer = GetDesigner(ev);
                        designer.ExecuteEvent(ev);
                        HandleDesignerResponse(designer, ev);
                        ev.Type = PresentationEventType.None;
                        break;
                    case PresentationEventType.Explorer_ExpandNode:
                    case PresentationEventType.DoubleClick:
                        designer = GetDesigner(ev);
                        designer.ToggleNode(ev);
                        HandleDesignerResponse(designer, ev);
                        ev.Type = PresentationEventType.None;
                        break;
                    // The cmd attribute comes from a question box raised by a menu command.
                    // Without it the event is left unchanged. With it the type is cleared before
                    // the answer is checked, so a No ends handling and only a "yes" result runs
                    // the command.
                    case PresentationEventType.Message_Close:
                        string cmd = ev.XmlAttributes["cmd"];
                        if(!String.IsNullOrEmpty(cmd))
                        {
                            ev.Type = PresentationEventType.None;
                            if (ev.Result != "yes")
                                break;

                            switch (cmd)
                            {
                                case "CmReadFromFile":
                                case "CmMergeFromFile":
                                    PrepareFileUpload(ev);
                                    break;
                                case "ClearChanges":
                                    ClearMMChanges(ev);
                                    break;
                                case "RereadMM":
                                    RereadMM(ev);
                                    break;
                                // Commands that asked for confirmation in
                                // HandleExplorerMenuEvent's default branch return here on Yes and
                                // are executed by the designer again.
                                default:
                                    designer = GetDesigner(ev);
                                    designer.ExecuteMenuCommand(cmd, ev);
                                    HandleDesignerResponse(designer, ev);
                                    break;
                            }
                        }
                        break;
                    case PresentationEventType.Explorer_MenuCmd:
                        designer = GetDesigner(ev);
                        HandleExplorerMenuEvent(designer, ev);
                        break;
                    default:
                        base.HandleEventInternal(ev);
                        break;
                }
			}
			catch(Exception ex)
			{
				HandleException(ex);
			}
		}

		/// <summary>
		/// Throws instead of returning null, so callers can use the result directly and the
		/// enclosing catch reports the error.
		/// </summary>
		private AlfaAdminDesigner GetDesigner(PresentationEvent ev)
		{
			AlfaAdminDesigner designer = ev.Sender as AlfaAdminDesigner;
            if(designer == null)
                throw new Exception(Tr.Translate("System Error: Admin Designer is not found."));

			return designer;
		}

        /// <summary>
        /// The base class applies the property change first. A requested rescan then gives a full
        /// designer response if the tree changed, or else a partial rebuild of the current node.
        /// Either cast can yield null, and the rescan is then skipped. The save button state is
        /// refreshed every time and null is returned.
        /// </summary>
        protected override  PresentationEvent  HandlePropertyGridEvent(PresentationEvent ev)
		{
            // Handle Changes
            base.HandlePropertyGridEvent(ev);

            // Rescan the tree if needed
            if (ev.NeedRescan)
            {
                var grid = ev.Sender as AlfaPresentationPropertyGrid;
                var designer = grid?.GridOwner as WebDesignerBase;
                if (designer != null)
                {
                    if (designer.State.TreeChanged)  
						// Rescan was needed for tree content change or node removal
						HandleDesignerResponse(designer, ev);  
                    else if (designer.State.Node != null)    
						// Rescan was not needed
						RebuildTreeNodePartial(designer, designer.State.Node, true); 
                }
            }

			SetSaveButtonState();

            return null;
		}

        private void HandleExplorerMenuEvent(AlfaAdminDesigner aDesigner, PresentationEvent ev)
        {
            string cmd = ev.XmlAttributes["cmd"];
            if(String.IsNullOrEmpty(cmd))
                return;

			switch(cmd)
			{
				case "CmFindNode":
                    CreateFindExplorerNodeForm(ev);
					return;
                case "CmReadFromFile":
                case "CmMergeFromFile":

                    // When the designer returns a prompt, a Yes/No question is shown first, and
                    // the confirmed answer comes back as Message_Close carrying the same
                    // cmd attribute; with no prompt the upload opens at once.
                    string prompt = aDesigner.GetCommandPrompt(cmd);
                    if (!String.IsNullOrEmpty(prompt))
                    {
                        ev.Type = PresentationEventType.Message_Show;
                        ev.EventMessage = new EventMessage(prompt, MessageType.Question, QuanoLix.MessageBoxButtons.YesNo);
                        var messageBox = CreateMessageFormFromEvent(ev);
                        messageBox.Attributes["cmd"] = cmd;
                    }
                    else
                        PrepareFileUpload(ev);

                    break;
				// The designer leaves a path in ev.Result, and its file-name part names the
				// download. For example, a Result of dir\model.xml downloads as model.xml. An
				// empty Result downloads nothing.
				case "CmSaveAs":
                    ev.XmlAttributes["cmd"] = cmd;
                    aDesigner.ExecuteMenuCommand(cmd, ev);
					string aDirectory = ev.Result;
					if(!String.IsNullOrEmpty(aDirectory))
						PrepareFileDownload(aDirectory, Path.GetFileName(aDirectory), "");
					return;
                // These open an edit form through the presentation manager. The same commands are
                // executed by the designer in AfterEditEvent when that edit ends with a positive
                // result.
                case "CmAddBusinessFunction":
                case "CmAddViews":
                case "CmAddApplications":
                case "CmAddExplorers":
                case "CmAddObjectView":
                    aDesigner.PreprocessEvent(ev);
                    PresentationManager.HandleEvent(ev);
                    ev = HandlePresentationManagerResponse(ev);
                    break;
                case "CmRunApplication":
                    // Both commands use the user profile attached to the selected tree node. The
                    // flag selects customizing instead of running.
                    CustomizeUserProfile(aDesigner.SelectedNode.Tag as AlfaUserProfile, false);
                    ev = null;
                    break;
                case "CmCustomizeApplication":
                    CustomizeUserProfile(aDesigner.SelectedNode.Tag as AlfaUserProfile, true);
                    ev = null;
                    break;

				// Result and Message are emptied first so that only this execution's output
				// counts. A Message set by the command becomes a Yes/No question tagged with cmd,
				// and a Yes comes back through the Message_Close case.
				default:
					ev.Result = ""; // set default per-member button result
					ev.Message = "";
					aDesigner.ExecuteMenuCommand(cmd, ev);
					if(!String.IsNullOrEmpty(ev.Message))   // Problem found on execution
					{
                        ev.Type = PresentationEventType.Message_Show;
                        ev.EventMessage = new EventMessage(ev.Message, MessageType.Question, QuanoLix.MessageBoxButtons.YesNo);
                        MessageForm messageBox = CreateMessageFormFromEvent(ev);
                        messageBox.Attributes["cmd"] = cmd;
					}
					else
						HandleDesignerResponse(aDesigner, ev);
					return;
			}
        }

		/// <summary>
		/// Allows one .xml file. The uploaded file later reaches UploadFiles.
		/// </summary>
		private void PrepareFileUpload(PresentationEvent ev)
		{
			AlfaButton button = new AlfaButton(ButtonOperation.UploadFile);
			button.MultiSelect = false;
			ev.ActionInfo = new AlfaActionInfo(button);

            ev.FileExt = ".xml";
            CreateUploadFileForm(ev);
        }

        /// <summary>
        /// Only the five add commands with a positive result are finished here. A missing cmd, a
        /// negative result or any other cmd goes to the base class.
        /// </summary>
        protected override void AfterEditEvent(PresentationEvent ev)
        {
            string cmd = ev.XmlAttributes["cmd"];
            if (String.IsNullOrEmpty(cmd))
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
                case "CmAddViews":
                case "CmAddApplications":
                case "CmAddExplorers":
                case "CmAddObjectView":
                case "CmAddBusinessFunction":
                    var designer = GetDesigner(ev);
                    designer.ExecuteMenuCommand(cmd, ev);
                    HandleDesignerResponse(designer, ev);
                    return;
            }

            base.AfterEditEvent(ev);
        }
        #endregion

        #region FileIO

        /// <summary>
        /// The _sender header names the designer control, which is looked up in App by its
        /// HTML-encoded id, and _cmd selects read or merge. A missing id, no files or no command
        /// end the method silently. An unknown designer or a non-.xml file raises an error that
        /// HandleException reports.
        /// </summary>
        public override void UploadFiles()
        {
			try 
			{        
				string controlId = AlfaRunTimeEnv.RuntimePlatformService.AntiXSSHtmlEncode(context.Headers["_sender"], false);
				if(String.IsNullOrEmpty(controlId))
					return;
                AlfaAdminDesigner designer = App.FindObjectById(controlId) as AlfaAdminDesigner;
                if (designer == null)
                    throw new Exception(Tr.Translate("System Error: Admin Designer is not found."));

                IList<AlfaRequestFile> files = context.Files;
				if(files.Count < 1)
					return;

				string cmd = context.Headers["_cmd"];
				if(String.IsNullOrEmpty(cmd))
					return;

				PresentationEvent ev = new PresentationEvent();
				ev.Sender = designer;
				ev.XmlAttributes["cmd"] = cmd;

				// Only the first file is used, and the extension test ignores case, so model.XML
				// passes. Any other command runs neither branch, but HandleDesignerResponse is
				// still called.
				switch (cmd)
				{
					case "CmReadFromFile":
						AlfaRequestFile aFile = files[0];
						string extension = System.IO.Path.GetExtension(aFile.FileName);
						if(!extension.Equals(".xml", StringComparison.InvariantCultureIgnoreCase))
							throw new AlfaSolutionException(Tr.Translate("An XML file is required."));

						designer.CmReadFromFile(ev, aFile.InputStream);
						break;
					case "CmMergeFromFile":
						AlfaRequestFile bFile = files[0];
						string bExtension = System.IO.Path.GetExtension(bFile.FileName);
						if(!bExtension.Equals(".xml", StringComparison.InvariantCultureIgnoreCase))
							throw new AlfaSolutionException(Tr.Translate("An XML file is required."));

						designer.CmMergeFromFile(ev, bFile.InputStream);
						break;
				}
				
				HandleDesignerResponse(designer, ev);
			}
			catch(Exception ex)
			{
				HandleException(ex);
			}
        }
        #endregion
	}
}
