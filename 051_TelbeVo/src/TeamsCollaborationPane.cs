/*
 * Builds the server-side HTML control tree for a Teams channel discussion pane and handles the
 * presentation events that rebuild it. The pane has an info area (the owner's picture and name
 * plus a toolbar), a chat feed of top-level posts, each with its reactions and a collapsible reply
 * history, an error line, and input areas for new posts and replies. CreateContent is the path for
 * an accessible channel and CreateNoAccessContent the path for fallbacks, and either one can
 * register a client script object under JsVarName that every onclick string calls. CreateContent
 * must compute bCanCreateSnapshotView before the chat builders run, because they read it to decide
 * on snapshot buttons. Element ids such as "msg_", "sm_", "1_sm_", "2_sm_" and "1_r_" plus a
 * message id tie the server markup to the client script, and HandleCollaborationMessage uses the
 * same ids to expand replies and move focus after a rebuild.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Drawing;
using PrideRen;
using PrideRen.Html;
using AlfaCore;
using QuanoLix;
using ObdaLix;

namespace TelbeVo
{
	/// <summary>
	/// Pane control bound to one Teams collaboration object, which supplies the messages, buttons,
	/// links, user info and access checks the builders below use.
	/// </summary>
	public class TeamsCollaborationPane : POControl
	{
		/// <summary>
		/// Global JavaScript variable name. AddEmbededScripts assigns the client object to it and
		/// every generated onclick or command string calls through it, so both sides must use the
		/// same name.
		/// </summary>
		public const string JsVarName = "_discuss_pane";
		/// <summary>
		/// Id of the hidden div created at the top of the chat pane; it is also passed to the
		/// client constructor in AddEmbededScripts.
		/// </summary>
		public const string HiddenDivId = "_dhf_div";
		/// <summary>
		/// Gallery icon name used for both the main and the reply snapshot buttons.
		/// </summary>
		public const string PostSnapshotImageName = "AddCurentView2MSTeamsPost";

		protected AlfaDataSet ds = null;
		/// <summary>
		/// Collaboration object whose data and buttons drive every builder; most methods
		/// dereference it without a null check.
		/// </summary>
		protected AlfaTeamsCollaborationDesktop poCollObj = null;

		/// <summary>
		/// Cached result of CanCreateSnapshotView, set only by CreateContent; CreateNoAccessContent
		/// leaves it false, so the no-access layout never gets snapshot buttons.
		/// </summary>
		private bool bCanCreateSnapshotView = false;

		/// <summary>
		/// Keeps the collaboration object and its DataSet. The fixed ID "teams_dscuss_pane" matches
		/// the key HandleCollaborationMessage uses when it adds a rebuilt pane.
		/// </summary>
		public TeamsCollaborationPane(IContentProvider anOwner, AlfaTeamsCollaborationDesktop aPresCollObj)
			: base(anOwner, aPresCollObj)
        {
            //wrapper class for po_pane
            AddClass("cllb_pane_teams");
			this.ID = "teams_dscuss_pane";

			poCollObj = aPresCollObj;
			ds = aPresCollObj.DataSet;
		}

		public override void CreateContent(bool bInsertScript)
		{
			// Must run before FillChatPane, because CreateFeedPaneControls,
			// CreateReplyPaneControls and AddTeamsPostItem read this flag while the feed is built.
			bCanCreateSnapshotView = CanCreateSnapshotView();
			
			GenericControl infoPane = CreateControl("div");
			infoPane.AddClass("info_pane_teams");
			FillInfoPane(infoPane);

			// The chat pane is created after the info pane, so the feed follows the header in
			// document order.
			GenericControl chatPane = CreateControl("div");
			chatPane.AddClass("chat_pane_teams");
			FillChatPane(chatPane);
			
			// Event handlers pass true so that the client object is recreated along with the
			// rebuilt markup.
			if (bInsertScript)
				AddEmbededScripts();
		}

		/// <summary>
		/// Layout for a user who cannot read the channel. Example: join allowed, channel not
		/// private, bCreateNoAccessMessage true gives bCreateNoMessageText true and
		/// bCreateJoinMessage false. If joining is not allowed, all three flags stay false, the
		/// info pane stays empty and the chat pane shows only the detach or no-access texts.
		/// </summary>
		public void CreateNoAccessContent(bool bCreateDetachButton, bool bCreateNoAccessMessage, bool bInsertScript)
		{
			GenericControl infoPane = CreateControl("div");
			infoPane.AddClass("info_pane_teams");
			bool bCreateNoMessageText = false;
			bool bMemberButNoJoinOption = false;
			bool bCreateJoinMessage = false;
			
			if(	poCollObj.JoinTeamIsAllowed())
			{
				bool bPrivateTeamWithCallingUser = false;
				// The second output of IsChannelPrivate is not used here; only the private result
				// decides between the join message and the no-access text.
				bool bPrivate = poCollObj.IsChannelPrivate(out bPrivateTeamWithCallingUser);
				bCreateJoinMessage = bPrivate;
				bCreateNoMessageText = bCreateNoAccessMessage && !bPrivate;
				// FillInfoPaneDetach receives bCreateNoMessageText as its join-button flag. Its
				// result turns on the "member but channel unavailable" text in the chat pane.
				bMemberButNoJoinOption = FillInfoPaneDetach(infoPane, bCreateDetachButton, bCreateNoMessageText);
			}
			
			GenericControl chatPane = CreateControl("div");
			chatPane.AddClass("chat_pane_teams");
			// Argument order maps to FillChatPaneDetach's bDetach, bMessage, bSyncMessage and
			// bPrivateNoAccess, in that order.
			FillChatPaneDetach(chatPane, bCreateDetachButton, bCreateNoAccessMessage, bMemberButNoJoinOption, bCreateJoinMessage);
				
			if (bInsertScript)
				AddEmbededScripts();
		}

		/// <summary>
		/// Queues a client command with no content object. The id is placed as is between double
		/// quotes, so callers pass it through XSSEncodeForURLParam first. An empty or null id
		/// queues nothing.
		/// </summary>
		public void SetFocusToElement(string elementId)
		{
			if (!string.IsNullOrEmpty(elementId))
			{
				string setFocusCommand = JsVarName + ".FocusElement(\"" + elementId + "\")";
				owner.AddContentObject("", null, setFocusCommand);
			}
		}

		/// <summary>
		/// Queues a client ShowMoreId call for the span whose id is "sm_" plus the encoded message
		/// id, which expands that post's reply history.
		/// </summary>
		public void ShowMore(string elementId)
		{
			if (!string.IsNullOrEmpty(elementId))
			{
				string showMoreCommand = JsVarName + ".ShowMoreId(\"" + elementId + "\")";
				owner.AddContentObject("", null, showMoreCommand);
			}
		}

		/// <summary>
		/// Header for an accessible channel. Nothing is added when there is no current
		/// collaboration.
		/// </summary>
		private void FillInfoPane(GenericControl infoPane)
		{
			CollaborationInfo collInfo = poCollObj.CurrentCollaboration;
			if (collInfo != null)
			{
				// This hidden span holds the collaboration name under id "newcap". It is created
				// on the pane itself, not inside the info pane.
				GenericControl colCaption = CreateControl("span");
				colCaption.ID = "newcap";
				colCaption.InnerText = collInfo.Name;
				colCaption.Style["display"] = "none";

				// The owner block appears only when the collaboration has an owner reference and
				// user info for it can be found.
				if (!collInfo.Owner.IsEmpty)
				{
					CollaborationUserInfo oOwnerInfo = poCollObj.GetUserInfo(collInfo.Owner, "", "", "");
					if (oOwnerInfo != null)
					{
						GenericControl infoOwner = infoPane.CreateControl("div");
						infoOwner.AddClass("usrinf");
						infoOwner.SetLeftPos("20px", owner.IsRTL);
						GenericControl tab = infoOwner.CreateControl("table");
						GenericControl colgroup = tab.CreateControl("colgroup");
						colgroup.CreateControl("col");
						colgroup.CreateControl("col");
						GenericControl tr = tab.CreateControl("tr");
						GenericControl td = tr.CreateControl("td");
						GenericControl img = td.CreateControl("img");
						// Falls back to the system UnknownPerson icon when the user info has no
						// picture file.
						if (!string.IsNullOrEmpty(oOwnerInfo.Picture))
							img.Attributes["src"] = AlfaRunTimeEnv.GetTmpRelFilePath(oOwnerInfo.Picture);
						else
							img.Attributes["src"] = AlfaRunTimeEnv.GetSystemIconFullPath("UnknownPerson.png");
						img.AddClass("clbreflink clbruser");
						// The clbreflink/clbruser classes and the alfaref attribute carry the
						// owner's reference string on both the picture and the name.
						img.Attributes["alfaref"] = oOwnerInfo.Reference.ToString();
						td = tr.CreateControl("td");
						td.AddClass("txt");
						td.SetLeftPadding("10px", owner.IsRTL);
						GenericControl tOwner = td.CreateControl("span");
						tOwner.AddClass("ipcap");
						tOwner.InnerText = Tr.Translate("MS Teams Collaboration Owner") + ": ".CleanInvalidXmlChars();
						tOwner = td.CreateControl("span");
						tOwner.AddClass("clbreflink clbruser");
						tOwner.Attributes["alfaref"] = oOwnerInfo.Reference.ToString();
						tOwner.InnerText = oOwnerInfo.Name.CleanInvalidXmlChars();
					}
				}

				GenericControl toolbarHead = infoPane.CreateControl("div");
				toolbarHead.AddClass("po_toolbar");
				toolbarHead.AddClass("teams_po_toolbar");
				toolbarHead.AddClass("teams_po_toolbar_clbr");

				// The open-in-Teams button needs both the configured button and a non-empty
				// channel link; x-teamlink stores that link on the element for the client handler.
				AlfaButton aBtn = poCollObj.FindButtonByName("OpenChannelInTeams");
				if (aBtn != null)
				{
					string teamLink = poCollObj.GetLinkToChannel();
					if (!string.IsNullOrEmpty(teamLink))
					{
						GenericControl link = CreateMainToolbarButton(toolbarHead, aBtn);
						link.AddClass("teams_obj_clbr_openteam_btn");
						link.Attributes["x-teamlink"] = teamLink;
						link.Attributes["onclick"] = JsVarName + ".OpenTeamCollaboration(this)";
					}
				}

				// Positioning classes and offsets are applied after the open button is added, and
				// they affect the whole toolbar.
				toolbarHead.AddClass("txt_po");
				toolbarHead.SetLeftPos("80px", owner.IsRTL);
				toolbarHead.SetRightPos("0px", owner.IsRTL);

				// The Edit button must exist and be enabled before either Edit or Detach is shown;
				// Detach also needs the collaboration to have a TeamId.
				AlfaButton aEditBtn = poCollObj.FindButtonByName("Edit");
				if (aEditBtn != null)
				{
					if (aEditBtn.Enabled)
					{
						GenericControl btn = CreateMainToolbarButton(toolbarHead, aEditBtn);
						btn.AddClass("dtls_teams");
						btn.Attributes["onclick"] = JsVarName + ".ExecuteToolbarButtonAction(this)";

						AlfaButton aDetachTeamsChannelBtn = poCollObj.FindButtonByName("DetachFromChannel");
						if (aDetachTeamsChannelBtn != null && !string.IsNullOrEmpty(poCollObj.CurrentCollaboration.TeamId))
						{
							GenericControl btnDetach = CreateMainToolbarButton(toolbarHead, aDetachTeamsChannelBtn);
							btnDetach.AddClass("teams_obj_clbr_detach_btn");
							btnDetach.AddClass("detach_teams");
							btnDetach.Attributes["onclick"] = JsVarName + ".ExecuteToolbarButtonAction(this)";
						}
					}
				}
				// The message refresh button appears only when the button exists and the channel
				// is accessible, regardless of the Edit state.
				AlfaButton aRefreshBtn = poCollObj.FindButtonByName("Clbr_RefreshMessages");
				if (aRefreshBtn != null && poCollObj.ChannelAccessible()) 
				{
					GenericControl btnRefresh = CreateMainToolbarButton(toolbarHead, aRefreshBtn);
					btnRefresh.AddClass("teams_obj_clbr_refresh_btn");
					btnRefresh.AddClass("refresh_teams");
					btnRefresh.Attributes["onclick"] = JsVarName + ".ExecuteToolbarButtonAction(this)";
				}
			}
		}

		/// <summary>
		/// Header for the no-access layout; bDetach adds the Detach button and bCreateJoinButton
		/// adds the join logic. It returns true only when the user is a team member, the channel is
		/// not private, the Edit button exists and is enabled, the JoinTeam button exists and a
		/// TeamId is set. In that case a refresh-panel button is also added.
		/// </summary>
		private bool FillInfoPaneDetach(GenericControl infoPane, bool bDetach, bool bCreateJoinButton)
		{
			bool bCreateJoinMessage = false;
			CollaborationInfo collInfo = poCollObj.CurrentCollaboration;
			if (collInfo != null)
			{
				GenericControl colCaption = CreateControl("span");
				colCaption.ID = "newcap";
				colCaption.InnerText = collInfo.Name;
				colCaption.Style["display"] = "none";

				if (!collInfo.Owner.IsEmpty)
				{
					CollaborationUserInfo oOwnerInfo = poCollObj.GetUserInfo(collInfo.Owner, "", "", "");
					if (oOwnerInfo != null)
					{
						GenericControl infoOwner = infoPane.CreateControl("div");
						infoOwner.AddClass("usrinf");
						infoOwner.SetLeftPos("20px", owner.IsRTL);
						GenericControl tab = infoOwner.CreateControl("table");
						GenericControl colgroup = tab.CreateControl("colgroup");
						colgroup.CreateControl("col");
						colgroup.CreateControl("col");
						GenericControl tr = tab.CreateControl("tr");
						GenericControl td = tr.CreateControl("td");
						GenericControl img = td.CreateControl("img");
						if (!string.IsNullOrEmpty(oOwnerInfo.Picture))
							img.Attributes["src"] = AlfaRunTimeEnv.GetTmpRelFilePath(oOwnerInfo.Picture);
						else
							img.Attributes["src"] = AlfaRunTimeEnv.GetSystemIconFullPath("UnknownPerson.png");
						img.AddClass("clbreflink clbruser");
						img.Attributes["alfaref"] = oOwnerInfo.Reference.ToString();
						td = tr.CreateControl("td");
						td.AddClass("txt");
						td.SetLeftPadding("10px", owner.IsRTL);
						GenericControl tOwner = td.CreateControl("span");
						tOwner.AddClass("ipcap");
						tOwner.InnerText = Tr.Translate("MS Teams Collaboration Owner") + ": ".CleanInvalidXmlChars();
						tOwner = td.CreateControl("span");
						tOwner.AddClass("clbreflink clbruser");
						tOwner.Attributes["alfaref"] = oOwnerInfo.Reference.ToString();
						tOwner.InnerText = oOwnerInfo.Name.CleanInvalidXmlChars();
					}
				}

				// No toolbar is created at all when neither flag is set.
				if (bDetach || bCreateJoinButton)
				{
					GenericControl toolbarHead = infoPane.CreateControl("div");
					toolbarHead.AddClass("po_toolbar");
					toolbarHead.AddClass("teams_po_toolbar");
					toolbarHead.AddClass("teams_po_toolbar_clbr");
					toolbarHead.AddClass("txt_po");
					toolbarHead.SetLeftPos("80px", owner.IsRTL);
					toolbarHead.SetRightPos("0px", owner.IsRTL);
					// Both the Detach and the join branches depend on the Edit button existing and
					// being enabled.
					AlfaButton showEditBtn = poCollObj.FindButtonByName("Edit");
					if (showEditBtn != null)
					{
						if (showEditBtn.Enabled)
						{

							if (bDetach)
							{
								AlfaButton aDetachTeamsChannelBtn = poCollObj.FindButtonByName("DetachFromChannel");
								if (aDetachTeamsChannelBtn != null && !string.IsNullOrEmpty(poCollObj.CurrentCollaboration.TeamId))
								{
									GenericControl btnDetach = CreateMainToolbarButton(toolbarHead, aDetachTeamsChannelBtn);
									btnDetach.AddClass("teams_obj_clbr_detach_btn");
									btnDetach.AddClass("detach_teams");
									btnDetach.Attributes["onclick"] = JsVarName + ".ExecuteToolbarButtonAction(this)";
								}
							}

							if (bCreateJoinButton)
							{
								bool bPrivateTeam = false;
								bool bPrivateTeamWithCallingUser = false;
								// Privacy is checked again here, independently of the caller's own
								// check.
								bPrivateTeam = poCollObj.IsChannelPrivate(out bPrivateTeamWithCallingUser);
								bool bIsMember = poCollObj.IsUserTeamMember();

								AlfaButton aJoinTeamBtn = poCollObj.FindButtonByName("JoinTeam");
								if (aJoinTeamBtn != null && !string.IsNullOrEmpty(poCollObj.CurrentCollaboration.TeamId))
								{
									// A member of a non-private channel gets the message flag, a
									// member of a private channel gets nothing, and a non-member
									// gets the Join button.
									if (bIsMember)
									{
										if(!bPrivateTeam)
											bCreateJoinMessage = true;
									}
									else
									{
										GenericControl btnJoinTeam = CreateMainToolbarButton(toolbarHead, aJoinTeamBtn);
										btnJoinTeam.AddClass("teams_obj_clbr_join_btn");
										btnJoinTeam.AddClass("join_teams");
										btnJoinTeam.Attributes["onclick"] = JsVarName + ".ExecuteToolbarButtonAction(this)";
									}
								}

								// Uses the Clbr_RefreshPanel button, not the Clbr_RefreshMessages
								// button used by FillInfoPane.
								if (bCreateJoinMessage)
								{
									AlfaButton aRefreshBtn = poCollObj.FindButtonByName("Clbr_RefreshPanel");
									if (aRefreshBtn != null)
									{
										GenericControl btnRefresh = CreateMainToolbarButton(toolbarHead, aRefreshBtn);
										btnRefresh.AddClass("teams_obj_clbr_refresh_btn");
										btnRefresh.AddClass("refresh_teams");
										btnRefresh.Attributes["onclick"] = JsVarName + ".ExecuteToolbarButtonAction(this)";
									}
								}
							}
						}
					}
				}
			}
			return bCreateJoinMessage;
		}

		/// <summary>
		/// Fills one hidden placeholder made by AddPostItemReplyInput, whose x-replyTo-messageId
		/// attribute names the post being answered. It returns without adding anything when that
		/// attribute is empty.
		/// </summary>
		private void CreateReplyPaneControls(GenericControl chatPane)
		{
			string replyToMessageId;
			replyToMessageId = replyToMessageId = chatPane.Attributes["x-replyTo-messageId"];
			if (string.IsNullOrEmpty(replyToMessageId))
				return;
			//input pane for reply
			GenericControl input_pane = chatPane.CreateControl("div");
			input_pane.AddClass("input_pane");
			input_pane.AddClass("teams_clbr_container");
			GenericControl tableReply = input_pane.CreateControl("table");
			tableReply.AddClass("chat_item_reply");
			GenericControl trReply = tableReply.CreateControl("tr");
			GenericControl tdReply = trReply.CreateControl("td");
			tdReply.AddClass("chat_item_reply_td");
			GenericControl divTextReply = null;
			divTextReply = tdReply.CreateControl("div");
			divTextReply.AddClass("txtdiv_reply");
			divTextReply.AddClass("teams_clbr_container");
			GenericControl areaReplyTxt = divTextReply.CreateControl("textarea");
			// The message id is appended to each id, so every post gets its own textarea, send and
			// snapshot elements.
			areaReplyTxt.ID = "txt_inpt_postmsg" + replyToMessageId;
			areaReplyTxt.Attributes["x-replyMessageId"] = replyToMessageId;
			areaReplyTxt.AddClass("txt_inpt_postmsgReply");
			areaReplyTxt.AddClass("textarea_teams");
			areaReplyTxt.SetPlaceholderAttribute(Tr.Translate("Reply"));
			// The message id is passed to the client handler in single quotes, so the keydown,
			// send and snapshot calls all name the same post.
			areaReplyTxt.Attributes["onkeydown"] = JsVarName + ".TextAreaReplyKeyDown(event,'" + replyToMessageId + "')";

			tdReply = trReply.CreateControl("td");
			GenericControl divReplyTo = tdReply.CreateControl("div");
			divReplyTo.AddClass("chat_item_reply_div_button");
			divReplyTo.ID = "_discuss_send" + replyToMessageId;
			divReplyTo.Attributes["x-replyMessageId"] = replyToMessageId;
			divReplyTo.AddClass("_discuss_sendReply");
			divReplyTo.Attributes["x-replyTo"] = replyToMessageId;
			divReplyTo.SetRightPos("16px", owner.IsRTL);
			divReplyTo.Attributes["onclick"] = JsVarName + ".SendReplyPost('" + replyToMessageId + "')";
			GenericControl imgSend = divReplyTo.CreateControl("img");
			imgSend.Attributes["src"] = AlfaRunTimeEnv.GetGalleryIconFullPath("AlfaBotSend", AlfaIconType.Small);
			imgSend.AddClass("teams_clbr_img_send");
			// The grayscale class is added when the GUI scheme's toolbar style asks for grayscale
			// icons.
			if (input_pane.Owner.GuiScheme.PresObjectToolbarStyle.GrayScaleIcons)
				imgSend.AddClass("teams_clbr_img_grayscale");
			imgSend.Tooltip = Tr.Translate("Send");

			//Add a Snapshot button
			if (bCanCreateSnapshotView)
			{
				GenericControl divReplyToSnapshot = tdReply.CreateControl("div");
				divReplyToSnapshot.AddClass("chat_item_reply_div_button");
				divReplyToSnapshot.ID = "_discuss_send_snapshot" + replyToMessageId;
				divReplyToSnapshot.Attributes["x-replyMessageId"] = replyToMessageId;
				divReplyToSnapshot.AddClass("postSnapshotBtn");
				divReplyToSnapshot.Attributes["x-replyTo"] = replyToMessageId;
				divReplyToSnapshot.SetRightPos("16px", owner.IsRTL);
				divReplyToSnapshot.Attributes["onclick"] = JsVarName + ".PostBookmarkSnapshot('" + replyToMessageId + "')";
				GenericControl imgSendSnapshot = divReplyToSnapshot.CreateControl("img");
				imgSendSnapshot.Attributes["src"] = AlfaRunTimeEnv.GetGalleryIconFullPath(PostSnapshotImageName, AlfaIconType.Small);
				imgSendSnapshot.AddClass("teams_clbr_img_send");
				if (input_pane.Owner.GuiScheme.PresObjectToolbarStyle.GrayScaleIcons)
					imgSendSnapshot.AddClass("teams_clbr_img_grayscale");
				imgSendSnapshot.Tooltip = Tr.Translate("Include Current View as Snapshot");
			}
		}

		/// <summary>
		/// Main input area for new top-level posts, appended after the feed. FillChatPane calls it
		/// once, and only when replies are enabled.
		/// </summary>
		private void CreateFeedPaneControls(GenericControl chatPane)
		{
			//drag a split bar
			GenericControl splitBar = chatPane.CreateControl("div");
			splitBar.AddClass("splitter_bar");

			//input pane for post
			GenericControl input_pane = chatPane.CreateControl("div");
			input_pane.AddClass("input_pane");
			input_pane.AddClass("input_pane_main");

			GenericControl divTextReply = input_pane.CreateControl("div");
			divTextReply.AddClass("txtdiv");
			divTextReply.AddClass("teams_clbr_container");
			divTextReply.SetLeftPos("20px", owner.IsRTL);
			divTextReply.SetRightPos("100px", owner.IsRTL);

			GenericControl areaTxt = divTextReply.CreateControl("textarea");
			areaTxt.SetPlaceholderAttribute(Tr.Translate("Type a message here"));
			// Fixed id for the top-level textarea; reply textareas use the same prefix followed by
			// a message id.
			areaTxt.ID = "txt_inpt_postmsg";
			areaTxt.AddClass("textarea_teams");
			divTextReply.AddClass("txtdiv_area");

			GenericControl divReplyTo = input_pane.CreateControl("div");
			divReplyTo.ID = "_discuss_send";
			divReplyTo.ClassName = "txtdiv txtdiv_teams";
			divReplyTo.SetRightPos("16px", owner.IsRTL);
			// The send button sits at top 16px and the snapshot button at top 50px, stacked on the
			// same right edge.
			divReplyTo.Style["height"] = "30px";
			divReplyTo.Style["top"] = "16px";
			GenericControl imgSend = divReplyTo.CreateControl("img");
			imgSend.Attributes["src"] = AlfaRunTimeEnv.GetGalleryIconFullPath("AlfaBotSend", AlfaIconType.Small);
			imgSend.AddClass("teams_clbr_img_send");
			if (input_pane.Owner.GuiScheme.PresObjectToolbarStyle.GrayScaleIcons)
				imgSend.AddClass("teams_clbr_img_grayscale");
			imgSend.Tooltip = Tr.Translate("Send");

			//Add a Snapshot button
			if (bCanCreateSnapshotView)
			{
				GenericControl divReplyToSnapshot = input_pane.CreateControl("div");
				divReplyToSnapshot.ID = "_discuss_send_snapshot";
				divReplyToSnapshot.ClassName = "txtdiv txtdiv_teams";
				divReplyToSnapshot.SetRightPos("16px", owner.IsRTL);
				divReplyToSnapshot.Style["height"] = "30px";
				divReplyToSnapshot.Style["top"] = "50px";
				imgSend = divReplyToSnapshot.CreateControl("img");
				imgSend.Attributes["src"] = AlfaRunTimeEnv.GetGalleryIconFullPath(PostSnapshotImageName, AlfaIconType.Small);
				imgSend.AddClass("teams_clbr_img_send");
				imgSend.AddClass("postSnapshotBtn");
				if (input_pane.Owner.GuiScheme.PresObjectToolbarStyle.GrayScaleIcons)
					imgSend.AddClass("teams_clbr_img_grayscale");
				imgSend.Tooltip = Tr.Translate("Include Current View as Snapshot");
				// An empty argument marks a snapshot for a new top-level post, while reply
				// snapshot buttons pass the message id.
				divReplyToSnapshot.Attributes["onclick"] = JsVarName + ".PostBookmarkSnapshot('')";
			}

			divTextReply.AddClass("txtdiv_teams");
		}

		/// <summary>
		/// Decides whether a snapshot button can be offered for the current view; any exception
		/// leaves the result false.
		/// </summary>
		private bool CanCreateSnapshotView()
		{
			bool canCreateSnapshotView = false;
			try
			{
				AlfaView aView = PO.Application.CurrentView;
				// Requires a current view and a non-empty user name; otherwise the result is
				// false.
				if (aView != null && ms.User.Name != "")
				{
					PresentationObjectArray povArr = new PresentationObjectArray();
					aView.GetChildObjects(povArr);
					AlfaView viewToBeChecked = null;
					// Scans the child objects from last to first and takes the first AlfaView that
					// is neither a print preview nor a secondary view.
					for (int i = povArr.Count - 1; i >= 0; i--)
					{
						if (!(povArr[i] is AlfaView))
							continue;
						if (((AlfaView)povArr[i]).ViewType == AlfaViewType.AlfaPrintPreview)
							continue;
						if (((AlfaView)povArr[i]).IsSecondaryView)
							continue;

						viewToBeChecked = (AlfaView)povArr[i];
						break;
					}
					if (viewToBeChecked != null && viewToBeChecked.ViewDef != null)
					{
						// Users of type System never get the option.
						if (ms.User.Type != UserType.System)
						{
							// The condition holds when the chosen view is a PivotTable, an
							// IDocument or an AlfaInbox; every other view type leaves the result
							// false.
							if (!(viewToBeChecked.ViewType != AlfaViewType.PivotTable && viewToBeChecked.ViewType != AlfaViewType.IDocument) || viewToBeChecked.ViewType == AlfaViewType.AlfaInbox)
							{
								AlfaClass contExpRoot = ms.FindClassByName("CntxExplorerRoot");
								// This dashboard test reads the outer current view and its
								// ViewDef, not the child view chosen above.
								if (aView.ViewType == AlfaViewType.Dashboard && !aView.ViewDef.CanCreateExpressView)
									canCreateSnapshotView = false;
								else if(viewToBeChecked.ViewDef.OwnerTag is AlfaReport)
								{
									//if instance of report is selected and Express view of type explore is disabled do not allow result view
									canCreateSnapshotView = (((AlfaReport)viewToBeChecked.ViewDef.OwnerTag).CanCreateExpressView && viewToBeChecked.ViewDef.CanCreateExpressView && (viewToBeChecked.BaseReference.InstanceId >= 0 || viewToBeChecked.BaseReference.ClassId == contExpRoot.Id));
								}
								else
								{
									// Same reference rule without the report check. Example:
									// CanCreateExpressView true and InstanceId -1 gives true only
									// when ClassId equals CntxExplorerRoot's Id.
									canCreateSnapshotView = (viewToBeChecked.ViewDef.CanCreateExpressView && (viewToBeChecked.BaseReference.InstanceId >= 0 || viewToBeChecked.BaseReference.ClassId == contExpRoot.Id));
								}
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				// The message is kept in a local variable only, so the exception is absorbed and
				// false is returned.
				string strEx = ex.Message;
			}
			return canCreateSnapshotView;
		}

		/// <summary>
		/// Chat area for the no-access layout: the hidden div, an empty feed pane and the error
		/// pane, followed by one explanatory span per true flag in the order detach, no access,
		/// sync, private.
		/// </summary>
		private void FillChatPaneDetach(GenericControl chatPane, bool bDetach, bool bMessage, bool bSyncMessage, bool bPrivateNoAccess)
		{
			GenericControl hiddenStorage = chatPane.CreateControl("div");
			hiddenStorage.ID = HiddenDivId;
			hiddenStorage.Style["display"] = "none";

			GenericControl divFeedPane = chatPane.CreateControl("div");
			divFeedPane.AddClass("feed_pane_teams");

			// The error pane is added after the feed pane, as in FillChatPane.
			CreateErrorPane(chatPane);
			if (bDetach)
			{
				GenericControl tFailDetach = divFeedPane.CreateControl("span");
				tFailDetach.ClassName = "teams_obj_clbr_text";
				// The translated text is set as InnerHtml, so any markup it contains is rendered.
				tFailDetach.InnerHtml = Tr.Translate("The attached channel was not found in MS Teams. Detach the channel and attach or create a new one to link to MS Teams.");
			}

			if (bMessage)
			{
				GenericControl tFailAccess = divFeedPane.CreateControl("span");
				tFailAccess.ClassName = "teams_obj_clbr_text";
				tFailAccess.InnerHtml = Tr.Translate("The current user does not have access to the collaboration.");
			}

			if (bSyncMessage)
			{
				GenericControl tSyncAccess = divFeedPane.CreateControl("span");
				tSyncAccess.ClassName = "teams_obj_clbr_text";
				tSyncAccess.InnerHtml = Tr.Translate("You are a member of the MS Team but information about the channel is not available.");

				//add LINK OpenInTeams
				string teamLink = poCollObj.GetLinkToChannel();
				if (!string.IsNullOrEmpty(teamLink))
				{
					GenericControl linkToTeamAccess = tSyncAccess.CreateControl("a");
					linkToTeamAccess.InnerText = " " + Tr.Translate("Open channel in MS Teams");
					linkToTeamAccess.Attributes["href"] = teamLink;
					linkToTeamAccess.Attributes["target"] = "_blank";
					linkToTeamAccess.Style["color"] = ColorTranslator.ToHtml(divFeedPane.Owner.GuiScheme.LinkForeColor);
				}
			}

			if (bPrivateNoAccess)
			{
				GenericControl tPrivateAccess = divFeedPane.CreateControl("span");
				tPrivateAccess.ClassName = "teams_obj_clbr_text";
				tPrivateAccess.InnerHtml = Tr.Translate("The channel in MS Teams is private.");

				// Uses the same channel link as the sync message, labelled here as an access
				// request.
				string joinTeamLink = poCollObj.GetLinkToChannel();
				if (!string.IsNullOrEmpty(joinTeamLink))
				{
					GenericControl linkToTeamJoin = tPrivateAccess.CreateControl("a");
					linkToTeamJoin.InnerText = " " + Tr.Translate("Request access to a private channel in MS Teams.");
					linkToTeamJoin.Attributes["href"] = joinTeamLink;
					linkToTeamJoin.Attributes["target"] = "_blank";
					linkToTeamJoin.Style["color"] = ColorTranslator.ToHtml(divFeedPane.Owner.GuiScheme.LinkForeColor);
				}
			}
		}

		/// <summary>
		/// Shows LastError once and then clears it on the collaboration object, so the next rebuild
		/// hides the pane unless a new error was set. The message span has the id "txt_msg_info".
		/// </summary>
		private void CreateErrorPane(GenericControl chatPane)
		{
			GenericControl aErrorPane = chatPane.CreateControl("div");
			aErrorPane.AddClass("error_pane");
			
			GenericControl aErrorPaneMessage = aErrorPane.CreateControl("span");
			aErrorPaneMessage.ID = "txt_msg_info";
			aErrorPaneMessage.AddClass("span_error_message_op");
			aErrorPaneMessage.InnerText = "";
			if (!string.IsNullOrEmpty(poCollObj.LastError))
			{
				aErrorPaneMessage.InnerText = poCollObj.LastError;
				poCollObj.LastError = "";
				aErrorPane.Visible = true;
			}
			else
			{
				aErrorPane.Visible = false;
			}
		}

		/// <summary>
		/// Builds the feed for an accessible channel. When TeamMessages is null it returns right
		/// after the hidden div, so there is no feed pane, no error pane and no input.
		/// </summary>
		private void FillChatPane(GenericControl chatPane)
		{
			GenericControl hiddenStorage = chatPane.CreateControl("div");
			hiddenStorage.ID = HiddenDivId;
			hiddenStorage.Style["display"] = "none";

			List<BriritorTeamsMessage> teamMessages = null;
			if (poCollObj != null)
			{
				teamMessages = poCollObj.TeamMessages;
			}
			if (teamMessages == null)
				return;

			// Collects the hidden reply placeholders returned by AddTeamsPostItem so they can be
			// filled after the main input exists.
			List<GenericControl> replyPanes = new List<GenericControl>();	//stores replies created in feed
			GenericControl divFeedPane = chatPane.CreateControl("div");
			divFeedPane.AddClass("feed_pane_teams");

			CreateErrorPane(chatPane);


			if (teamMessages != null)
			{
				// Walks from last to first, so the last list element is rendered first. Example:
				// messages [A, B, C] appear as C, B, A.
				for (int i = teamMessages.Count - 1; i >= 0; i--)
				{
					GenericControl replyPane = AddTeamsPostItem(divFeedPane, poCollObj, teamMessages[i], bCanCreateSnapshotView);
					if (replyPane != null)
					{
						replyPanes.Add(replyPane);
					}
				}
			}

			// Uses the same two gates as AddTeamsPostItem, an open collaboration and an enabled
			// ChannelReply button, so replyPanes is empty whenever this block is skipped.
			if (poCollObj.IsCollaborationOpen())
			{
				bool bReplyEnabled = poCollObj.MSTeamsManager.EnableMSTeamsButton(TeamsIntegrationInternalConfig.TeamsButtonTypes.ChannelReply);
				if (bReplyEnabled)
				{
					// The "smaller" class marks the feed when the input pane is added below it.
					divFeedPane.AddClass("smaller");
					CreateFeedPaneControls(chatPane);
					for (int i = 0; i < replyPanes.Count; i++)
					{
						GenericControl c = replyPanes[i];
						c.AddClass("reply_pane");
						c.AddClass("teams_clbr_container");

						// Each placeholder gets its textarea and buttons only now, after the main
						// input has been created.
						CreateReplyPaneControls(c);
					}
				}
			}
		}

		/// <summary>
		/// Renders one top-level post as a table in aParentControl and returns its hidden reply
		/// placeholder. It returns null for reply messages, when replying is disabled, or after an
		/// exception.
		/// </summary>
		public static GenericControl AddTeamsPostItem(GenericControl aParentControl, AlfaTeamsCollaborationDesktop aPO, BriritorTeamsMessage msg, bool bCreateSnapshot = false)
		{
			GenericControl aReplyPane = null;
			try
			{
				// Messages with a ReplyToId are skipped here; replies are rendered by
				// AddPostItemReplies under their parent post.
				if (!string.IsNullOrEmpty(msg.ReplyToId))
					return aReplyPane;

				// Uses the display name from the message unless user info is found, in which case
				// its name and picture replace it.
				AlfaReference refUser = msg.UserRef;
				string strUserName = msg.UserDisplayName;
				string strPicture = "";
				if (!AlfaReference.IsNullOrEmpty(refUser))
				{
					CollaborationUserInfo userInfo = aPO.GetUserInfo(refUser, "", "", strUserName);
					if (userInfo != null)
					{
						strUserName = userInfo.Name;
						if (!string.IsNullOrEmpty(userInfo.Picture))
							strPicture = userInfo.Picture;
					}
				}
				else
					refUser = AlfaReference.Empty;

				string text = msg.ContentText;
				string subject = msg.Subject;
				DateTime createDate = msg.CreationDate;
				bool isHtml = msg.IsHtml;
				bool parseOk = msg.bHtmlParseOK;

				// Table layout: three columns. Row one is a hidden reaction cell spanning all
				// three. Row two holds the photo (rowspan 2), the name and the date. Row three
				// holds the message (colspan 2, rowspan 2).
				GenericControl tYear = aParentControl.CreateControl("table");
				tYear.AddClass("chat_item");
				tYear.AddClass("chat_item_main");
				tYear.AddClass("teams_clbr_container");
				GenericControl coly = tYear.CreateControl("colgroup");
				GenericControl col0 = coly.CreateControl("col");
				col0 = coly.CreateControl("col");
				col0 = coly.CreateControl("col");

				GenericControl tbodyy = tYear.CreateControl("tbody");
				GenericControl trReact = tbodyy.CreateControl("tr");
				GenericControl tdReact = trReact.CreateControl("td");
				tdReact.AddClass("msg_reaction");
				tdReact.Attributes["colspan"] = "3";
				tdReact.Style["display"] = "none";
				// AddPostItemReactions makes this cell visible again when it renders at least one
				// item.
				AddPostItemReactions(tdReact, aPO, msg);

				GenericControl trTitleUser = tbodyy.CreateControl("tr");

				GenericControl tdInputPhoto = trTitleUser.CreateControl("td");
				tdInputPhoto.AddClass("usrpic");
				tdInputPhoto.Attributes["rowspan"] = "2";
				GenericControl divPhotoLink = tdInputPhoto.CreateControl("img");
				if (!string.IsNullOrEmpty(strPicture))
					divPhotoLink.Attributes["src"] = AlfaRunTimeEnv.GetTmpRelFilePath(strPicture);
				else
					divPhotoLink.Attributes["src"] = AlfaRunTimeEnv.GetSystemIconFullPath("UnknownPerson.png");
				divPhotoLink.AddClass("clbreflink clbruser");
				divPhotoLink.Attributes["alfaref"] = refUser.ToString();
				divPhotoLink.SetLeftMargin("10px", aParentControl.Owner.IsRTL);

				GenericControl tdInputName = trTitleUser.CreateControl("td");
				tdInputName.AddClass("usrname");
				tdInputName.AddClass("alfa_tal");
				GenericControl divSenderLink = tdInputName.CreateControl("span");
				divSenderLink.AddClass("clbreflink clbruser");
				divSenderLink.Attributes["alfaref"] = refUser.ToString();
				divSenderLink.InnerText = strUserName;

				GenericControl tdCreateDate = trTitleUser.CreateControl("td");
				// Date and time use the short formats of the current culture, joined by the
				// translated word "at".
				tdCreateDate.InnerText = createDate.ToShortDateString() + " " + Tr.Translate("at") + " " + createDate.ToShortTimeString();

				GenericControl trMsg = tbodyy.CreateControl("tr");
				GenericControl tdMsg = trMsg.CreateControl("td");
				tdMsg.Attributes["colspan"] = "2";
				tdMsg.Attributes["rowspan"] = "2";
				tdMsg.AddClass("msgtxt");
				tdMsg.AddClass("alfa_tal");

				GenericControl divMessage = tdMsg.CreateControl("span");
				divMessage.AddClass("span_clbr");
				// With a subject, divMessage is moved to a new child div, so the body sits under
				// the title inside the same span.
				if (!string.IsNullOrEmpty(subject))
				{
					GenericControl divMessageSubject = divMessage.CreateControl("div");
					divMessageSubject.AddClass("msg_title");
					divMessageSubject.InnerText = subject;
					divMessage = divMessage.CreateControl("div");
				}
				// HTML messages are set as InnerHtml and plain text as InnerText.
				if (!isHtml)
					divMessage.InnerText = text;
				else
					divMessage.InnerHtml = text;
				// The encoded id forms "msg_" ids, which HandleCollaborationMessage rebuilds the
				// same way when it sets focus.
				string encMsg1 = AlfaUrlManager.XSSEncodeForURLParam(msg.Id);
				divMessage.ID = "msg_" + encMsg1;
				divMessage.Attributes["tabindex"] = "-1";
				
				// When HTML parsing failed, a warning div is nested inside the message element.
				if (!parseOk)
				{
					divMessage = divMessage.CreateControl("div");
					divMessage.InnerHtml = "<i>" + Tr.Translate("Briritor Information:")+" "+ Tr.Translate("Some contents of this message cannot be rendered. You can read the message in MS Teams.")+"</i>";
					divMessage.AddClass("teams_clb_render_warning");
				}
				
				// The reply count links and the reply history are added to the same tbody as the
				// post.
				AddPostItemReplies(tbodyy, aPO, msg, bCreateSnapshot);
				// The placeholder is created only when the collaboration is open and ChannelReply
				// is enabled; FillChatPane fills it later.
				if (aPO.IsCollaborationOpen())
				{
					bool bReplyEnabled = aPO.MSTeamsManager.EnableMSTeamsButton(TeamsIntegrationInternalConfig.TeamsButtonTypes.ChannelReply);
					if (bReplyEnabled)
						aReplyPane = AddPostItemReplyInput(tbodyy, msg.Id, aPO);
				}

			}
			catch (Exception eExp)
			{
				// Errors are logged and the method returns null, because aReplyPane is assigned
				// only in the last step; rows created before the error stay in the parent.
				LogHelper.WriteDebug(LogSubjects.Database, "AddTeamsPostItem " + eExp.Message);
			}
			return aReplyPane;
		}

		/// <summary>
		/// Passes false for the grayscale check, so the button gets no po_toolbar_btn_grayscale
		/// class, though its image can still get teams_clbr_img_grayscale below.
		/// </summary>
		public static GenericControl CreateMainToolbarButton(GenericControl aParenControl, AlfaButton aBtn)
		{
			return CreateToolbarButton(aParenControl, aBtn.Picture, aBtn.Caption, aBtn.Hint, aBtn.Id, false);
		}

		/// <summary>
		/// Creates a button with an optional gallery icon and caption. Empty hint, id, picture or
		/// caption values leave out the title, the btnid attribute, the image or the span.
		/// </summary>
		private static GenericControl CreateToolbarButton(GenericControl aParentControl, string aPicture, string aCap, string aHint, string anId, bool bCheckGrayScaleIcons = true)
		{
			GenericControl aBtn = aParentControl.CreateControl("button");
			aBtn.AddClass("po_toolbar_btn");
			aBtn.AddClass("alfa_fleft");
			if (bCheckGrayScaleIcons)
			{
				if (aParentControl.Owner.GuiScheme.PresObjectToolbarStyle.GrayScaleIcons)
					aBtn.AddClass("po_toolbar_btn_grayscale");
			}
			aBtn.AddClass("teams");

			if (!string.IsNullOrEmpty(aHint))
				aBtn.Attributes["title"] = aHint;
			// btnid holds the configured button's Id; the reply and refresh buttons pass an empty
			// id, so they have no btnid attribute.
			if (!string.IsNullOrEmpty(anId))
				aBtn.Attributes["btnid"] = anId;
			if (!string.IsNullOrEmpty(aPicture))
			{
				string aPic = AlfaRunTimeEnv.GetGalleryIconFullPath(aPicture, AlfaIconType.Small);
				GenericControl iBtn = aBtn.CreateControl("img");
				// The image's alt text is the raw icon name.
				iBtn.Attributes["alt"] = aPicture;
				iBtn.Attributes["src"] = aPic;
				if (aParentControl.Owner.GuiScheme.PresObjectToolbarStyle.GrayScaleIcons)
					iBtn.AddClass("teams_clbr_img_grayscale");
			}
			if (!string.IsNullOrEmpty(aCap))
			{
				GenericControl tBtn = aBtn.CreateControl("span");
				tBtn.ClassName = "po_toolbar_cap_teams";
				// The caption is passed through Tr.TranslateMM and trimmed before invalid XML
				// characters are removed.
				aCap = Tr.TranslateMM(aCap).Trim();
				tBtn.InnerText = aCap.CleanInvalidXmlChars();
			}
			return aBtn;
		}

		/// <summary>
		/// Adds reaction counts and a new-post marker to a reaction cell, which becomes visible
		/// only if something was added.
		/// </summary>
		private static void AddPostItemReactions(GenericControl aCellReact, AlfaTeamsCollaborationDesktop aPO, BriritorTeamsMessage msg)
		{
			GenericControl divReact = aCellReact.CreateControl("div");
			Hashtable reactCongifured = aPO.ReactionsConfigured();
			int iReactExist = 0;
			// When no reactions are configured, the message's reactions are skipped entirely, but
			// the new-post marker can still appear.
			if (reactCongifured.Count > 0)
			{
				IDictionaryEnumerator enu = msg.Reactions.GetEnumerator();
				while (enu.MoveNext())
				{
					string key = (string)enu.Key;
					int value = (int)msg.Reactions[key];
					// The lowercase reaction key maps to a configured icon name, which must exist
					// among the small icons. The icon URL is built from "teams_reaction_" plus the
					// lowercase key, not from that name.
					string iconTooltip = reactCongifured[key.ToLower()] as string;
					if (!string.IsNullOrEmpty(iconTooltip))
					{
						if (aPO.ModelSource.IconManager.GetAllIcons(AlfaIconType.Small).FindByName(iconTooltip) != null)
						{
							GenericControl replyReaccionAdded = divReact.CreateControl("span");
							string iconUrl = AlfaRunTimeEnv.GetGalleryIconFullPath("teams_reaction_" + key.ToLower(), AlfaIconType.Small);
							GenericControl imgReaccionAdded = divReact.CreateControl("img");
							imgReaccionAdded.Attributes["src"] = iconUrl;
							imgReaccionAdded.Attributes["alt"] = key;
							iReactExist++;
							// The count span is created before the image, so each reaction reads
							// as "count, icon".
							replyReaccionAdded.InnerText = value.ToString() + " ";
						}
					}
				}
			}
			// The new-post marker appears when the message itself is unread or has unread replies.
			if (msg.Unread || msg.UnreadReplies.Count > 0)
			{
				GenericControl replyNewPost = divReact.CreateControl("span");
				iReactExist++;
				string iconId = "Teams_NewPost";
				string iconUrl = AlfaRunTimeEnv.GetGalleryIconFullPath(iconId, AlfaIconType.Small);
				string iconTooltip = "";
				// Tooltip choice: no unread replies gives "new ", unread replies on an unread
				// message give "new posts ", and unread replies alone give "new replies ".
				int uread = msg.UnreadReplies.Count;
				if (uread == 0)
					iconTooltip = Tr.Translate("new ");
				else if (msg.Unread)
				{
					uread++;
					iconTooltip = Tr.Translate("new posts ");
				}
				else
				{
					iconTooltip = Tr.Translate("new replies ");
				}
				if (!string.IsNullOrEmpty(iconUrl))
				{
					GenericControl imgNewPostAdded = divReact.CreateControl("img");
					imgNewPostAdded.Attributes["src"] = iconUrl;
					imgNewPostAdded.Attributes["alt"] = iconTooltip;
					imgNewPostAdded.Attributes["title"] = iconTooltip;
				}

				replyNewPost.InnerText = iconTooltip;
				replyNewPost.Style["color"] = "green";
				replyNewPost.Style["font-weight"] = "bold";
			}
			// iReactExist counts rendered reactions plus the marker; zero keeps the cell hidden.
			if (iReactExist > 0)
				aCellReact.Style["display"] = "";
		}

		/// <summary>
		/// Builds the reply bar and the hidden reply history for one post. The show-more span
		/// "sm_&lt;id&gt;", the less span "2_sm_&lt;id&gt;" and the history div "1_sm_&lt;id&gt;"
		/// share one id so the client can toggle them as a set.
		/// </summary>
		private static void AddPostItemReplies(GenericControl aParentControl, AlfaTeamsCollaborationDesktop aPO, BriritorTeamsMessage msg, bool bCanCreateSnapshot = false)
		{
			// Counts the replies rendered below; the count decides the show-more label.
			int i = 0;
			string encMsg = AlfaUrlManager.XSSEncodeForURLParam(msg.Id);
			string attribId = "sm_" + encMsg;

			GenericControl tTitleReplyAlfabot = aParentControl.CreateControl("table");
			tTitleReplyAlfabot.AddClass("chat_item chat_item_replycount");
			tTitleReplyAlfabot.AddClass("teams_clbr_container");
			tTitleReplyAlfabot.ID = "refrep_" + encMsg;
			tTitleReplyAlfabot.Attributes["tabindex"] = "-1";
			tTitleReplyAlfabot.Style["display"] = "block";
			GenericControl trTitleTmRep = tTitleReplyAlfabot.CreateControl("tr");
			GenericControl tdTitleTmRep = trTitleTmRep.CreateControl("td");
			tdTitleTmRep.AddClass("msgtxtlink");
			tdTitleTmRep.AddClass("alfa_tal");

			GenericControl divPlsMoreLink = tdTitleTmRep.CreateControl("span");
			GenericControl divLessLink = tdTitleTmRep.CreateControl("span");
			GenericControl divPlusLink = tdTitleTmRep.CreateControl("span");
			GenericControl divReloadLink = tdTitleTmRep.CreateControl("span");

			string replyIcon = aPO.ReplyIconName();
			// The reply button has no btnid, and its span's onclick calls the client Reply
			// handler.
			GenericControl aReply = CreateToolbarButton(divPlusLink, replyIcon, Tr.Translate("Reply"), Tr.Translate("Reply to this message"), "", true);
			divPlusLink.ID = "r_" + encMsg;
			divPlusLink.Attributes["onclick"] = JsVarName + ".Reply(this)";
			divPlusLink.Style["display"] = "inline";

			GenericControl iLessLink = divLessLink.CreateControl("a");
			iLessLink.Attributes["href"] = "";
			iLessLink.Attributes["onclick"] = "return false;";
			iLessLink.InnerText = Tr.Translate("See Less");
			iLessLink.ClassName = "ext_link_ds ext_link_ds_clbr";
			iLessLink.Style["color"] = ColorTranslator.ToHtml(aParentControl.Owner.GuiScheme.LinkForeColor);
			divLessLink.ID = "2_" + attribId;
			divLessLink.Attributes["onclick"] = JsVarName + ".ShowLess(this)";
			// See Less starts hidden; the client shows it after the history is expanded.
			divLessLink.Style["display"] = "none";

			GenericControl iPlsMoreLink = divPlsMoreLink.CreateControl("a");
			iPlsMoreLink.Attributes["href"] = "";
			iPlsMoreLink.Attributes["onclick"] = "return false;";

			divPlsMoreLink.ID = attribId;
			divPlsMoreLink.Attributes["onclick"] = JsVarName + ".ShowMore(this)";
			divPlsMoreLink.Style["display"] = "none";

			divReloadLink.Style["display"] = "none";
			// Reload fetches the replies again through GetMessageReplies with the encoded message
			// id.
			divReloadLink.Attributes["onclick"] = JsVarName + ".GetMessageReplies('" + encMsg + "')";
			string refreshIcon = aPO.RefreshIconName();
			GenericControl aRefresh = CreateToolbarButton(divReloadLink, refreshIcon, Tr.Translate("Refresh"), Tr.Translate("Refresh replies to this message from MS Teams."), "", true);

			// The reload link is shown only when MaxRepliesRead is greater than zero.
			if (aPO.MaxRepliesRead() > 0)
			{
				if (msg != null)
				{
					divReloadLink.Style["display"] = "inline";
				}
			}

			// History stays hidden until ShowMore expands it, either from a click or from
			// HandleCollaborationMessage.
			GenericControl replyPaneHistory = aParentControl.CreateControl("div");
			replyPaneHistory.ID = "1_" + attribId;
			replyPaneHistory.Style["display"] = "none";
			replyPaneHistory.AddClass("reply_pane");

			//add existing replies
			if (msg != null && msg.Replies != null)
			{
				// Replies are walked from last to first, like posts in FillChatPane.
				for (int j = msg.Replies.Count - 1; j >= 0; j--)
				{
					BriritorTeamsMessage textMsg = msg.Replies[j];
					i++;
					AlfaReference refUser = textMsg.UserRef;
					string strUserName = textMsg.UserDisplayName;
					string strPicture = "";
					if (!AlfaReference.IsNullOrEmpty(refUser))
					{
						CollaborationUserInfo userInfo = aPO.GetUserInfo(refUser, "", "", strUserName);
						if (userInfo != null)
						{
							strUserName = userInfo.Name;
							if (!string.IsNullOrEmpty(userInfo.Picture))
								strPicture = userInfo.Picture;
						}
					}
					else
						refUser = AlfaReference.Empty;

					string text = textMsg.ContentText;
					string subject = textMsg.Subject;
					DateTime createDate = textMsg.CreationDate;
					bool isHtml = textMsg.IsHtml;
					bool parseOk = textMsg.bHtmlParseOK;

					// Each reply uses the same three-row table layout as a top-level post, with
					// reply classes.
					GenericControl tTextMessageReply = replyPaneHistory.CreateControl("table");
					tTextMessageReply.AddClass("chat_item chat_item_reply");
					tTextMessageReply.AddClass("teams_clbr_container");
					GenericControl colyr = tTextMessageReply.CreateControl("colgroup");
					GenericControl col0r = colyr.CreateControl("col");
					col0r = colyr.CreateControl("col");
					col0r = colyr.CreateControl("col");

					GenericControl tbodyyReply = tTextMessageReply.CreateControl("tbody");
					GenericControl trTitleReaction = tbodyyReply.CreateControl("tr");
					GenericControl tdReaction = trTitleReaction.CreateControl("td");
					tdReaction.AddClass("msg_reaction");
					tdReaction.Attributes["colspan"] = "3";
					tdReaction.Style["display"] = "none";
					AddPostItemReactions(tdReaction, aPO, textMsg);

					GenericControl trTitleUserReply = tbodyyReply.CreateControl("tr");
					GenericControl tdInputPhotoReply = trTitleUserReply.CreateControl("td");
					tdInputPhotoReply.AddClass("usrpic");
					tdInputPhotoReply.Attributes["rowspan"] = "2";
					GenericControl divPhotoLinkReply = tdInputPhotoReply.CreateControl("img");
					if (!string.IsNullOrEmpty(strPicture))
						divPhotoLinkReply.Attributes["src"] = AlfaRunTimeEnv.GetTmpRelFilePath(strPicture);
					else
						divPhotoLinkReply.Attributes["src"] = AlfaRunTimeEnv.GetSystemIconFullPath("UnknownPerson.png");
					divPhotoLinkReply.AddClass("clbreflink clbruser");
					divPhotoLinkReply.Attributes["alfaref"] = refUser.ToString();
					divPhotoLinkReply.SetLeftMargin("10px", aParentControl.Owner.IsRTL);

					GenericControl tdInputNameReply = trTitleUserReply.CreateControl("td");
					tdInputNameReply.AddClass("usrname");
					tdInputNameReply.AddClass("alfa_tal");
					GenericControl divNameLinkReply = tdInputNameReply.CreateControl("span");
					divNameLinkReply.AddClass("clbreflink clbruser");
					divNameLinkReply.Attributes["alfaref"] = refUser.ToString();
					divNameLinkReply.InnerText = strUserName;
					GenericControl tdCreateDateReply = trTitleUserReply.CreateControl("td");

					tdCreateDateReply.InnerText = createDate.ToShortDateString() + " " + Tr.Translate("at") + " " + createDate.ToShortTimeString();

					GenericControl trMsgReply = tbodyyReply.CreateControl("tr");
					GenericControl tdMsg = trMsgReply.CreateControl("td");
					tdMsg.Attributes["colspan"] = "2";
					tdMsg.Attributes["rowspan"] = "2";
					tdMsg.AddClass("msgtxt");
					tdMsg.AddClass("alfa_tal");

					GenericControl divMessage = tdMsg.CreateControl("span");
					divMessage.AddClass("span_clbr");
					if (!string.IsNullOrEmpty(subject))
					{
						GenericControl divMessageSubject = divMessage.CreateControl("div");
						divMessageSubject.AddClass("msg_title");
						divMessageSubject.InnerText = subject;
						divMessage = divMessage.CreateControl("div");
					}
					if (!isHtml)
						divMessage.InnerText = text;
					else
						divMessage.InnerHtml = text;

					divMessage.ID = "msg_" + AlfaUrlManager.XSSEncodeForURLParam(textMsg.Id);
					divMessage.Attributes["tabindex"] = "-1";

					if (!parseOk)
					{
						divMessage = divMessage.CreateControl("div");
						divMessage.InnerHtml = "<i>" + Tr.Translate("Briritor Information:") + " " + Tr.Translate("Some contents of this message cannot be rendered. You can read the message in MS Teams.") + "</i>";
						divMessage.AddClass("teams_clb_render_warning");
					}
				}
			}
			// With replies the label is "See N Replies"; for example, three replies give "See 3
			// Replies".
			if (i > 0)
			{
				iPlsMoreLink.ClassName = "ext_link_ds ext_link_ds_clbr";
				iPlsMoreLink.Style["color"] = ColorTranslator.ToHtml(aParentControl.Owner.GuiScheme.LinkForeColor);
				divPlsMoreLink.Style["display"] = "inline";
				iPlsMoreLink.InnerText = string.Format(Tr.Translate("See {0} Replies"), i);
			}
			else
			{
				divPlsMoreLink.Style["display"] = "inline";
				// With no replies, RepliesRead gives a disabled "0 Replies" label; otherwise "See
				// Replies" asks the client to fetch them.
				if (msg.RepliesRead)
				{
					iPlsMoreLink.InnerText = string.Format(Tr.Translate("{0} Replies"), 0);
					divPlsMoreLink.Attributes["onclick"] = "return false;";
					iPlsMoreLink.ClassName = "ext_link_ds_clbr_dis";
				}
				else
				{
					iPlsMoreLink.InnerText = Tr.Translate("See Replies");
					iPlsMoreLink.ClassName = "ext_link_ds ext_link_ds_clbr";
					divPlsMoreLink.Attributes["onclick"] = JsVarName + ".GetMessageReplies('" + encMsg + "')";
				}
				iPlsMoreLink.Style["color"] = ColorTranslator.ToHtml(aParentControl.Owner.GuiScheme.LinkForeColor);
			}
		}

		/// <summary>
		/// Hidden placeholder with id "1_r_" plus the raw message id. Its x-replyTo-messageId
		/// attribute is what CreateReplyPaneControls reads.
		/// </summary>
		private static GenericControl AddPostItemReplyInput(GenericControl aParentControl, string teamsMessageId, AlfaTeamsCollaborationDesktop aPO)
		{
			GenericControl divReply = aParentControl.CreateControl("div");
			divReply.ID = "1_r_" + teamsMessageId;
			divReply.Style["display"] = "none";
			divReply.Attributes["x-replyTo-messageId"] = teamsMessageId;
			return divReply;
		}

		/// <summary>
		/// Creates the client object. Example: _discuss_pane = new
		/// TeamsCollaborationPane("_discuss_pane", "teams_dscuss_pane", "&lt;collaboration Id&gt;",
		/// "_dhf_div").
		/// </summary>
		private void AddEmbededScripts()
		{
			string script = string.Format("{0} = new TeamsCollaborationPane(\"{0}\", \"{1}\", \"{2}\", \"{3}\")", JsVarName, this.ID, this.poCollObj.Id, HiddenDivId);
			owner.AddContentObject("", null, script);
		}
		/// <summary>
		/// Handles events sent by a Teams collaboration object and always returns null; events from
		/// other senders are ignored.
		/// </summary>
		public static PresentationEvent HandleCollaborationMessage(PresentationEvent ev, IContentProvider contProvider)
        {
            AlfaTeamsCollaborationDesktop poCollObj = ev.Sender as AlfaTeamsCollaborationDesktop;
            if (poCollObj == null)
                return null;
            switch (ev.Type)
            {
                // Removing a user deletes the collaboration object from its view, if it has one.
                case PresentationEventType.CLBR_RemoveUser:
                    if (poCollObj.View != null)
                        poCollObj.View.DeleteCollaborationPO();
                    break;
                // Fetches the replies and rebuilds the whole pane under the fixed key. With
                // x-replyTo set, it expands that post and focuses its first listed reply, or the
                // post itself when none is found.
                case PresentationEventType.TCLBR_GetMessageReplies:
                    {
                        poCollObj.GetRepliesToMessage(ev);
                        TeamsCollaborationPane oPP = new TeamsCollaborationPane(contProvider, poCollObj);
                        oPP.CreateContent(true);
                        contProvider.AddContentObject("teams_dscuss_pane", oPP, "");

                        string replyToId = ev.XmlAttributes["x-replyTo"];
                        if (!string.IsNullOrEmpty(replyToId))
                        {
                            string attribId = "sm_" + replyToId;
                            string replyToMessageId = "";
                            if (poCollObj.TeamMessages != null)
                            {
                                // Only a post with at least one reply is expanded.
                                BriritorTeamsMessage tMsgToExpand = poCollObj.TeamMessages.Find(m => m.Id == replyToId && m.Replies != null && m.Replies.Count > 0);
                                if (tMsgToExpand != null)
                                {
                                    // Here the "sm_" prefix is encoded together with the id, while
                                    // AddPostItemReplies encodes the id alone before adding the
                                    // prefix.
                                    attribId = AlfaUrlManager.XSSEncodeForURLParam(attribId);
                                    oPP.ShowMore(attribId);
                                    // Replies[0] is the first list entry, which AddPostItemReplies
                                    // renders last.
                                    replyToMessageId = tMsgToExpand.Replies[0].Id;
                                }
                            }

                            if(!string.IsNullOrEmpty(replyToMessageId))
                            {
                                replyToMessageId = AlfaUrlManager.XSSEncodeForURLParam(replyToMessageId);
                                oPP.SetFocusToElement("msg_" + replyToMessageId);
                            }
                            else
                            {
                                replyToId = AlfaUrlManager.XSSEncodeForURLParam(replyToId);
                                oPP.SetFocusToElement("msg_" + replyToId);
                            }
                        }
                        break;
                    }
                case PresentationEventType.TCLBR_PostSnapshot:
                {
                    // A bookmark of the application is turned into links. An empty list throws, so
                    // no post is created and the pane is not rebuilt.
                    AppBookMarkArray bookmarks = contProvider.App.CreateBookmark();
                    List<AppBookmarkLink> list = contProvider.App.CreateBookmarkLinks(bookmarks, false);
                    if (list.Count == 0)
                        throw new AlfaSolutionException(Tr.Translate("The express view was not created."));
                    // The post is created before the rebuild, so the new pane includes it.
                    poCollObj.CreateNewPostSnapshot(ev, list);

                    TeamsCollaborationPane oPP = new TeamsCollaborationPane(contProvider, poCollObj);
                    oPP.CreateContent(true);
                    contProvider.AddContentObject("teams_dscuss_pane", oPP, "");

                    // With x-replyTo set, the history of the answered post is expanded after the
                    // rebuild.
                    string replyToId = ev.XmlAttributes["x-replyTo"];
                    if (!string.IsNullOrEmpty(replyToId))
                    {
                        string attribId = "sm_" + replyToId;
                        attribId = AlfaUrlManager.XSSEncodeForURLParam(attribId);
                        oPP.ShowMore(attribId);
                    }

                    // x-lastpostid names the element to focus after the rebuild.
                    string lastPostId = ev.XmlAttributes["x-lastpostid"];
                    if (!string.IsNullOrEmpty(lastPostId))
                    {
                        lastPostId = AlfaUrlManager.XSSEncodeForURLParam(lastPostId);
                        oPP.SetFocusToElement("msg_" + lastPostId);
                    }
                    break;
                }
                case PresentationEventType.CLBR_SendPost:
                {
                    // Same flow as the snapshot case, without the bookmark step.
                    poCollObj.CreateNewPost(ev);
                    TeamsCollaborationPane oPP = new TeamsCollaborationPane(contProvider, poCollObj);
                    oPP.CreateContent(true);
                    contProvider.AddContentObject("teams_dscuss_pane", oPP, "");

                    string replyToId = ev.XmlAttributes["x-replyTo"];
                    if (!string.IsNullOrEmpty(replyToId))
                    {
                        string attribId = "sm_" + replyToId;
                        attribId = AlfaUrlManager.XSSEncodeForURLParam(attribId);
                        oPP.ShowMore(attribId);
                    }

                    string lastPostId = ev.XmlAttributes["x-lastpostid"];
                    if (!string.IsNullOrEmpty(lastPostId))
                    {
                        lastPostId = AlfaUrlManager.XSSEncodeForURLParam(lastPostId);
                        oPP.SetFocusToElement("msg_" + lastPostId);
                    }
                    break;
                }
                // ReadFromTeams needs no action here; any other event type also falls through and
                // returns null.
                case PresentationEventType.ReadFromTeams:
                    break;
            }
            return null;
        }
    }
}
