using QuanoLix;
using QuanoLix.Cryptography;
using AlfaCore;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Threading.Tasks;
using System.Xml;

namespace PrideRen
{
	public class AlfaTeamsCollaborationDesktop : AlfaCollaborationDesktop
	{
		private TeamsManager teamsManager;
		private bool bRefresh = false;
		public bool bInitialized = false;
		List<BriritorTeamsMessage> teamMessages = null;
		private DateTime minDatePosts = DateTime.Now;
		private Dictionary<string, DateTime> dicLastUnreadPostsCheck = new Dictionary<string, DateTime>();
		AlfaRefArray addedUsers = new AlfaRefArray();
		AlfaRefArray removedUsers = new AlfaRefArray();
		private string lastError="";

		Hashtable channelsAccessibleHash = new Hashtable();
		Hashtable channelsNotFoundHash = new Hashtable();
		Hashtable channelsOwnerHash = new Hashtable();
		Hashtable teamOwnerHash = new Hashtable();
		Hashtable teamMemberHash = new Hashtable();
		Hashtable membershipTypeHash = new Hashtable();

		public TeamsManager MSTeamsManager { get { return teamsManager; } }

		public Hashtable ReactionsConfigured()
		{
			
			Hashtable retVal = new Hashtable();				
			if ((teamsManager != null) && (teamsManager.TeamsConfig != null))
			{
				
				AlfaStrArray reactArray = new AlfaStrArray(teamsManager.TeamsConfig.ReactionsConfigured, ",");
				for (int i = 0; i < reactArray.Count; i++)
				{
					// Each entry has the form name:value. Names are lower-cased, and entries with
					// no colon are ignored.
					AlfaStrArray reactStruct = new AlfaStrArray(reactArray[i], ":");
					if (reactStruct.Count > 1)
					{											
						retVal[reactStruct[0].ToLower()] = reactStruct[1];
					}
				}
			}
			return retVal;
		}

		public string RefreshIconName()
		{
			string strResult = "";
			if ((teamsManager != null) && (teamsManager.TeamsConfig != null))
			{
				
				strResult = teamsManager.TeamsConfig.RefreshIconName;
				
			}
			return strResult;
		}

		public string ReplyIconName()
		{
			string strResult = "";
			if ((teamsManager != null) && (teamsManager.TeamsConfig != null))
			{
				
				strResult = teamsManager.TeamsConfig.ReplyIconName;
				
			}
			return strResult;
		}

		public Int32 MaxRepliesRead()
		{
			if ((teamsManager != null) && (teamsManager.TeamsConfig != null))
			{

				return teamsManager.TeamsConfig.MaxRepliesReadInRequest;

			}
			return 0;
		}
		public void SetChannelAccessibility(bool bAccessible)
		{
			if (curInfo == null)
				return;
			try
			{
				string strTeamsId = "";
				string strchannelId = "";
				if (curInfo != null)
				{
					strTeamsId = CurrentCollaboration.TeamId;
					strchannelId = CurrentCollaboration.ChannelId;
				}
				// Cache keys are team id + channel id concatenated. A team id with an empty
				// channel id gives a team-only key.
				channelsAccessibleHash[strTeamsId + strchannelId] = bAccessible;

			}
			catch (Exception)
			{
			}
		}


		public void SetTeamOwner(bool bAccessible)
		{
			if (curInfo == null)
				return;
			try
			{
				string strTeamsId = "";				
				if (curInfo != null)
				{
					strTeamsId = CurrentCollaboration.TeamId;				
				}
				teamOwnerHash[strTeamsId ] = bAccessible;

			}
			catch (Exception)
			{
			}
		}
		public void SetUserGroupMember(bool bAccessible)
		{
			if (curInfo == null)
				return;
			try
			{
				string strTeamsId = "";
				if (curInfo != null)
				{
					strTeamsId = CurrentCollaboration.TeamId;
				}
				teamMemberHash[strTeamsId] = bAccessible;

			}
			catch (Exception ex)
			{
				LogHelper.WriteDebug(LogSubjects.Presentation, ex.Message);
			}

		}

			public bool IsUserGroupOwner()
		{
			bool bRes = false;
			string strTeam = "";
			try
			{

				if (curInfo != null)
				{
					strTeam = CurrentCollaboration.TeamId;					
				}
			}
			catch (Exception)
			{
			}

			if (!string.IsNullOrEmpty(strTeam) )
			{
				try
				{
					
					object objAccessible = teamOwnerHash[strTeam];
					if (objAccessible != null)
					{
						bRes = (bool)objAccessible;
					}
					else
					{
						bRes = IsCurrentUserGroupOwner(strTeam);
						teamOwnerHash[strTeam] = bRes;
					}
				}
				catch (Exception)
				{
				}
			}
			return bRes;
		}
		public bool IsUserTeamMember()
		{
			bool bRes = false;
			string strTeam = "";
			try
			{

				if (curInfo != null)
				{
					strTeam = CurrentCollaboration.TeamId;
				}
			}
			catch (Exception)
			{
			}

			if (!string.IsNullOrEmpty(strTeam))
			{
				try
				{
					object objAccessible = teamMemberHash[strTeam];
					if (objAccessible != null)
					{
						bRes = (bool)objAccessible;
					}
					else
					{
						bRes = IsCurrentUserGroupMember(strTeam);
						teamMemberHash[strTeam] = bRes;
					}
				}
				catch (Exception)
				{
				}
			}
			return bRes;
		}

			public void SetChannelOwner(bool bAccessible)
		{
			if (curInfo == null)
				return;
			try
			{
				string strTeamsId = "";
				string strchannelId = "";
				if (curInfo != null)
				{
					strTeamsId = CurrentCollaboration.TeamId;
					strchannelId = CurrentCollaboration.ChannelId;
				}
				channelsOwnerHash[strTeamsId + strchannelId] = bAccessible;

			}
			catch (Exception)
			{
			}
		}

		public bool IsUserChannelOwner()
		{
			bool bRes = false;
			string strTeamsId = "";
			string strchannelId = "";
			try
			{

				if (curInfo != null)
				{
					strTeamsId = CurrentCollaboration.TeamId;
					strchannelId = CurrentCollaboration.ChannelId;
				}
			}
			catch (Exception)
			{
			}

			if (! string.IsNullOrEmpty(strTeamsId))
			{
				try
				{
					object objAccessible = channelsOwnerHash[strTeamsId + strchannelId];
					if (objAccessible != null)
					{
						bRes = (bool)objAccessible;
					}
					else
					{
						// A positive owner check also implies the channel is accessible, so that
						// cache is filled as well. A negative one leaves it unknown.
						bRes = IsChannelAccesible(strTeamsId, strchannelId, "owner");
						channelsOwnerHash[strTeamsId + strchannelId] = bRes;
						if (bRes)
						{
							channelsAccessibleHash[strTeamsId + strchannelId] = bRes;
						}
					}
				}
				catch (Exception)
				{
				}
			}
			return bRes;
		}
		public bool JoinTeamIsAllowed()
		{
			return teamsManager.JoinTeamIsAllowed();
		}
		public bool IsChannelPrivate(out bool bChannelFound)
		{
			bChannelFound = false;
			bool bRes = false;
			string strTeamsId = "";
			string strchannelId = "";
			try
			{

				if (curInfo != null)
				{
					strTeamsId = CurrentCollaboration.TeamId;
					strchannelId = CurrentCollaboration.ChannelId;
				}
			}

			catch (Exception ex)
			{
				LogHelper.WriteDebug(LogSubjects.Presentation, ex.Message);
			}
			if (!string.IsNullOrEmpty(strTeamsId) && !string.IsNullOrEmpty(strchannelId))
			{
				try
				{

					// membershipTypeHash is never written here, so every call goes to Graph. On a
					// Graph hit, any membershipType other than "private" counts as not private.
					object objTeams = membershipTypeHash[strTeamsId + strchannelId];
					if (objTeams == null)
					{
						string strGraphResponse = teamsManager.GetChannel(strTeamsId, strchannelId, true);
						if (!string.IsNullOrEmpty(strGraphResponse))
						{
							objTeams = teamsManager.GetDictionaryValue(strGraphResponse, "membershipType");
							bChannelFound = true;
						}

					}


					if (objTeams != null)
					{
						bRes = ((string)objTeams == "private");
						bChannelFound = true;
					}
				}
				catch (Exception ex)
				{
					LogHelper.WriteDebug(LogSubjects.Presentation, ex.Message);
				}
			}
			return bRes;
		}
		public bool ChannelNotFound()
		{
			bool bRes = false;
			string strTeamsId = "";
			string strchannelId = "";
			try
			{

				if (curInfo != null)
				{
					strTeamsId = CurrentCollaboration.TeamId;
					strchannelId = CurrentCollaboration.ChannelId;
				}
			}
			catch (Exception)
			{
			}
			if (!string.IsNullOrEmpty(strTeamsId) && !string.IsNullOrEmpty(strchannelId))
			{
				try
				{

					object objAccessible = channelsNotFoundHash[strTeamsId + strchannelId];
					if (objAccessible != null)
					{
						bRes = (bool)objAccessible;
					}
					else
					{
						// A channel already known to be accessible is treated as found without
						// asking Teams. That result is not cached in channelsNotFoundHash.
						objAccessible = channelsAccessibleHash[strTeamsId + strchannelId];
						if ((objAccessible != null) && ((bool)objAccessible == true))
						{
							bRes = false;
						}
						else
						{
							bRes = teamsManager.ChannelNotFound(strTeamsId, strchannelId);
							channelsNotFoundHash[strTeamsId + strchannelId] = bRes;
						}
					}
				}
				catch (Exception)
				{

				}
			}
			return bRes;
		}
		public bool ChannelAccessible()
		{
			bool bRes = false;
			string strTeamsId = "";
			string strchannelId = "";
			try
			{

				if (curInfo != null)
				{
					strTeamsId = CurrentCollaboration.TeamId;
					strchannelId = CurrentCollaboration.ChannelId;
				}
			}
			catch (Exception)
			{
			}
			if (!string.IsNullOrEmpty(strTeamsId) && !string.IsNullOrEmpty(strchannelId))
			{
				try
				{

					object objAccessible = channelsAccessibleHash[strTeamsId + strchannelId];
					if (objAccessible != null)
					{
						bRes = (bool)objAccessible;
					}
					else
					{
						bRes = IsChannelAccesible(strTeamsId, strchannelId, "");
						channelsAccessibleHash[strTeamsId + strchannelId] = bRes;
					}
				}
				catch (Exception)
				{

				}
			}
			return bRes;
		}

		public List<BriritorTeamsMessage> TeamMessages => teamMessages;

		public string LastError { get => lastError; set => lastError = value; }
		protected string lastMessageReplyToId = "";
		public string GetLinkToChannel()
		{
			if (CurrentCollaboration != null)
			{
				return teamsManager.GetLinkToChannel(CurrentCollaboration.TeamId, CurrentCollaboration.ChannelId);
			}
			else
				return "";
		}

		public bool UserConfigured()
		{
			return teamsManager.UserHasTeamsToken;
		}
		public AlfaTeamsCollaborationDesktop(AlfaModelSource aMS, TeamsManager tm)
		{
			ms = aMS;
			CompleteCreation();
			teamsManager = tm;
			collaborationType = CollaborationType.ObjectBased;
			bIsTeamsCollaboration = true;
		}

		public AlfaTeamsCollaborationDesktop(AlfaView aView, AlfaControl aControl, TeamsManager tm)
		{
			collaborationType = CollaborationType.ObjectBased;
			view = aView;
			viewMode = AppViewMode.Desktop;
			control = aControl;
			parent  = aControl;
			ms = view.ModelSource;
			control.PresentationObject = this;
			id = aControl.Id + "0"; //this cannot be empty for the commit presentation objects
			CompleteCreation();
			teamsManager = tm;
			bIsTeamsCollaboration = true;
		}
		public TeamsCollaborationInfo CurrentCollaboration
		{
			get { return curInfo as TeamsCollaborationInfo; }
		}

		/// <summary>
		/// Renders the bookmark's express view through the publication engine. The default is
		/// 1920x1080, or the bookmark's preferred size when both dimensions are positive. The
		/// result is then fit into 1920x1080, keeping aspect ratio, and saved as PNG.
		/// </summary>
		private async Task<QuanoLix.AlfaImage> GetBookmarkSnapshot(AlfaReference aRef)
		{
			string appGuid = "";
			string webMsgContent = AppBookMarkManager.GetWebMessageContent(ms, aRef, out appGuid);
			AppBookMark bm = new AppBookMark { Reference = aRef };
			bm.ReadXml(ms, webMsgContent);
			bm.Guid = appGuid; //use the guid as given in the web message which brings to express view
			
			Size snapSize = new Size(1920, 1080);
			Size snapshotSize = new Size(1920, 1080);
			if (bm.PreferredViewHeight > 0 && bm.PreferredViewWidth > 0)
				snapSize = new Size(bm.PreferredViewWidth, bm.PreferredViewHeight);
			
			var requestContext = new AlfaSnapshotRequestContextData
			{
				SnapshotUrl = ms.CreateExpressViewLink("WebMessage", bm.Guid),
				LoginInfo = new AlfaLoginInfo { Username = ms.User.Name, IsCheckPassword = false, CheckProfiles = true }, ModelSource = ms, SnapshotSize = snapSize, DataCulture=ms.DataCulture, MMCulture=ms.MMCulture};
			Image imageForExport = await AlfaPublicationGenerator.EssentialObjects.GetImageForExportAsync(requestContext, () => { return snapSize; },null, requestContext);

			if (imageForExport == null)
			{
				throw new AlfaSolutionException("Publication engine did not return a snapshot image");
			}

			// Scale to the target width first. If the height then overflows, scale to the height
			// instead. For example, 1000x800 scales by 1.92 to 1920x1536, which is too tall, so it
			// scales by 1.35 to 1350x1080.
			double dScale = (double)snapshotSize.Width / (double)imageForExport.Width;
			int xSize = (int)Math.Floor(imageForExport.Width * dScale);
			int ySize = (int)Math.Floor(imageForExport.Height * dScale);
			if (ySize > snapshotSize.Height)
			{
				dScale = (double)snapshotSize.Height / (double)imageForExport.Height;
				xSize = (int)Math.Floor(imageForExport.Width * dScale);
				ySize = (int)Math.Floor(imageForExport.Height * dScale);
			}
			using (var bmScaled = new Bitmap(xSize, ySize))
			{
				using (var graphics = Graphics.FromImage(bmScaled))
				{					
					graphics.DrawImage(imageForExport, new Rectangle(0, 0, xSize, ySize), new Rectangle(0, 0, imageForExport.Width, imageForExport.Height), GraphicsUnit.Pixel);
				}
				using (var stream = new MemoryStream())
				{
					bmScaled.Save(stream, ImageFormat.Png);
					return new AlfaImage("snapshot", stream.ToArray()) { SubType=QuanoLix.PicType.PNG };
				}
			}

		}
		private void CompleteCreation()
		{
			bShowMode = false;
			MultiSelect = false;
			objDef = new AlfaPresentationDef();
			objDef.Name = "CollaborationDesktop";

			objDef.HasToolBar = false;
			objDef.HasExportButton = false;
			objDef.HasNavigateButton = true;
			bHasToolBar = true;
			bHasPreview = false;
			AlfaPresentationItemDef itemDef = new AlfaPresentationItemDef("TeamsCollaboration");
			objDef.Items.Add(itemDef);
			itemDef.CanDelete = true;

			itemDef.CanEdit= true;
			itemDef.CanShow = false;
			itemDef.CanNavigate = false;
			itemDef.CanShow = false;
			itemDef = new AlfaPresentationItemDef("Person");
			objDef.Items.Add(itemDef);
			itemDef.CanDelete = false;
			itemDef.CanEdit = false;
			itemDef.CanShow = false;
			itemDef.CanNavigate = true;
			itemDef = new AlfaPresentationItemDef("ALFA_SHORTCUT");
			objDef.Items.Add(itemDef);
			itemDef.CanDelete = false;
			itemDef.CanEdit = false;
			itemDef.CanShow = false;
			itemDef.CanNavigate = true;
			objDef.DoubleClickAction = "Navigate";
			AlfaMethod m = new AlfaMethod("OnBeforeEdit","OnBeforeEdit");
			
			objDef.AddMethod(m);

		}

		public override void Dispose()
		{
			base.Dispose();
		}

		public override void Init()
		{

		}

		public override void Clear()
		{
			base.Clear();

		}

		public override void RescanObject()
		{
			base.RescanObject();
		}

		private void CreateToolBar()
		{

			rootButton.MenuItems.Clear();
			objDef.Buttons.Clear();
			TeamsCollaborationInfo curInfo = CurrentCollaboration;
			bool canEdit = false;
			if (!AlfaReference.IsNullOrEmpty(baseReference))
			{
				AlfaInstanceAccessor iac = new AlfaInstanceAccessor(ms);
				canEdit = iac.CanEditInstance(baseReference);
			}

			AlfaButton button = null;
			if (teamsManager.EnableMSTeamsButton(TeamsIntegrationInternalConfig.TeamsButtonTypes.CreateNew ))
			{

				button = new AlfaButton();
				button.Name = "NewObjectCollaboration";
				button.Id = "NewObjectCollaboration";
				button.Caption = Tr.Translate("Connect to MS Teams");
				button.Hint = Tr.Translate("Create a new MS Teams channel connection.");
				button.Operation = ButtonOperation.Create;
				button.ClassName = "TeamsCollaboration";
				button.IsStandard = false;
				button.ApplyTo = "BaseInstance";
				button.EditAfterCreate = true;
				button.View = "TCLBR_Editor";
				button.Transaction = true;
				button.Picture = "TeamsCollaboration";
				objDef.Buttons.Add(button);
			}

			if (teamsManager.EnableMSTeamsButton(TeamsIntegrationInternalConfig.TeamsButtonTypes.OpenMSTeams))
			{
				button = new AlfaButton();
				button.Name = "OpenChannelInTeams";
				button.Id = "OpenChannelInTeams";
				button.Caption = Tr.Translate("Open in MS Teams");
				button.Hint = Tr.Translate("Open channel in MS Teams");
				button.Operation = ButtonOperation.NavigateToExternalUrl;
				button.ClassName = "";
				button.IsStandard = false;
				button.ApplyTo = "System";
				button.EditAfterCreate = true;
				button.Picture = "OpenInTeams";
				button.View = "";
				button.Transaction = false;
				objDef.Buttons.Add(button);
			}

			if (( canEdit))
			{
				button = new AlfaButton();
				button.Name = "DetachFromChannel";
				button.Id = "DetachFromChannel";
				button.Caption = Tr.Translate("Detach");
				button.Hint = Tr.Translate("Detach Team/Channel from Collaboration");
				button.Operation = ButtonOperation.NavigateToExternalUrl;
				button.ClassName = "";
				button.ConfirmMessage = "This action will remove the team/channel from the MS Teams Collaboration panel in Briritor. The information will still be available in MS Teams. Would you like to continue?";
				button.IsStandard = false;
				button.ApplyTo = "BaseInstance";
				button.EditAfterCreate = false;
				button.Picture = "Detach";
				button.View = "";
				button.Transaction = false;
				objDef.Buttons.Add(button);

				
				button = new AlfaButton();
				button.Name = "JoinTeam";
				button.Id = "JoinTeam";
				button.Caption = Tr.Translate("Join Team");
				button.Hint = Tr.Translate("Join Team in MS Teams");
				button.Operation = ButtonOperation.NavigateToExternalUrl;
				button.ClassName = "";
				button.IsStandard = false;
				button.ApplyTo = "BaseInstance";
				button.EditAfterCreate = false;
				button.Picture = "Teams_AddToChannel";
				button.View = "";
				button.Transaction = false;
				objDef.Buttons.Add(button);

				button = new AlfaButton();
				button.Name = "JoinChannel";
				button.Id = "JoinChannel";
				button.Caption = Tr.Translate("Join Private Channel");
				button.Hint = Tr.Translate("Join Private Channel in MS Teams");
				button.Operation = ButtonOperation.NavigateToExternalUrl;
				button.ClassName = "";
				button.IsStandard = false;
				button.ApplyTo = "BaseInstance";
				button.EditAfterCreate = false;
				button.Picture = "TeamsCollaboration";
				button.View = "";
				button.Transaction = false;
				objDef.Buttons.Add(button);


			}
			button = new AlfaButton();
			button.Name = "Clbr_RefreshMessages";
			button.Id = "Clbr_RefreshMessages";
			button.Caption = Tr.Translate("Refresh");
			button.Operation = ButtonOperation.NavigateToExternalUrl;
			button.ClassName = "";
			button.Hint = Tr.Translate("Refresh all messages from MS Teams.");
			button.IsStandard = false;
			button.ApplyTo = "BaseInstance";
			button.EditAfterCreate = false;
			button.View = "";
			button.Picture = "TeamsCollaborationRefresh";
			button.Transaction = false;
			objDef.Buttons.Add(button);

			button = new AlfaButton();
			button.Name = "Clbr_RefreshPanel";
			button.Id = "Clbr_RefreshPanel";
			button.Caption = Tr.Translate("Refresh");
			button.Operation = ButtonOperation.NavigateToExternalUrl;
			button.ClassName = "";
			button.Hint = Tr.Translate("Refresh");
			button.IsStandard = false;
			button.ApplyTo = "BaseInstance";
			button.EditAfterCreate = false;
			button.View = "";
			button.Picture = "TeamsCollaborationRefresh";
			button.Transaction = false;
			objDef.Buttons.Add(button);

			// This uses the non-short-circuit &, so both operands are always evaluated.
			if ((curInfo != null) &  (canEdit) && (teamsManager.EnableMSTeamsButton(TeamsIntegrationInternalConfig.TeamsButtonTypes.CreateNew )))
			{
				button = new AlfaButton();
				button.Name = "Edit";
				button.Id = "clbr_details";
				button.Caption = "Details";			  
				button.Hint = Tr.Translate("Edit details for the MS Teams channel connection.");
				button.IsStandard = false;
				button.Operation = ButtonOperation.Edit;
				button.ApplyTo = "BaseInstance";
				button.Shortcut = "Ctrl+E";
				button.View = "TCLBR_Editor";
				button.Picture = "Edit";
				button.Transaction = true;
				objDef.Buttons.Add(button);
			}

			if (teamsManager.EnableMSTeamsButton(TeamsIntegrationInternalConfig.TeamsButtonTypes.PostButtons))
			{


				
				button = new AlfaButton();
				button.Name = "PostBookmarkSnapshot";
				button.Id = "PostBookmarkSnapshot";
				button.Hint = Tr.Translate("Post Bookmark Snapshot...");
				button.IsStandard = false;
				button.Operation = ButtonOperation.SelectObjects;
				button.ApplyToClass = "TeamsCollaboration";
				button.Transaction = false;
				button.ClassName = "ALFA_SHORTCUT";
				button.ApplyToCategory = "OWNER";
				button.ApplyTo = "BaseInstance";
				button.ObjectSelector = "CLBR_BMK_Selector:CLBR_BMK_SelectorDef";
				objDef.Buttons.Add(button);
			}
			CreateButtonsForStandardOperations();
			rootButton.RemoveChildButton("Export");
			rootButton.SetId(this.id + "B");
			this.EnableAllButtons(true);
		}


		protected override void AddCollaborationButton()
		{
		}

		public override AlfaButtonArray GetContextMenu()
		{
			AlfaButtonArray buttons = new AlfaButtonArray();


			AlfaButton button = rootButton.FindButtonByName("Navigate");
			if (button != null)
				buttons.Add(button);

			return buttons;

		}

		public void SaveSettings()
		{

		}

		public override void SaveRunTimeSettings()
		{
		}

		public override void RestoreRunTimeSettings()
		{
		}



		/// <summary>
		/// Reloads the collaborations linked to objectRef and selects the first by name order. It
		/// then rebuilds the message data and the toolbar. lastMessageReplyToId is used once and
		/// then reset.
		/// </summary>
		public override bool GetObjectData()
		{
			if (BlockEventCalls)
				return true;
			this.objectCollaborations.Clear();			
			if (!objectRef.IsEmpty)
			{
				ReadObjectCollaborations();
			}
			if (!baseReference.IsEmpty)
			{
				
				CreateCurrentInfo();
				if (this.curInfo != null)
					this.CreateDataSet(lastMessageReplyToId);
				else
				{
					// The reference points to no collaboration row, so the panel is reset to the
					// no-collaboration state.
					baseReference = null;
					ClearCurrentInfo();
				}
			}
			else
				ClearCurrentInfo();
			//enable the right buttons
			CreateToolBar();
			lastMessageReplyToId = "";
			return true;
		}

		/// <summary>
		/// Like GetObjectData, but keeps the current collaboration and curInfo, so there is no
		/// database re-read of the link.
		/// </summary>
		public bool GetObjectDataInternal()
		{
			if (BlockEventCalls)
				return true;
			
			if (!baseReference.IsEmpty)
			{
				if (this.curInfo != null)
					this.CreateDataSet(lastMessageReplyToId);
				else
				{
					baseReference = null;
					ClearCurrentInfo();
				}
			}
			else
				ClearCurrentInfo();
			//enable the right buttons
			CreateToolBar();
			lastMessageReplyToId = "";
			return true;
		}

		/// <summary>
		/// Clears the in-memory unread flags, then stores ReadByUsers relations for posts not yet
		/// read by the current user. The relations are written in one in-memory transaction, which
		/// commits only if the loop finishes. An empty replyToId processes top-level posts and all
		/// their replies. A non-empty replyToId fully resets that one thread's UnreadReplies.
		/// </summary>
		private void MarkAsRead(string replyToId)
		{
			bool bRes = false;
			bool bInMemoryTransactionStarted = false;
			try 
			{

				//mark all the loaded messages as READ
				if (teamMessages != null)
				{
					foreach (BriritorTeamsMessage msg in teamMessages)
					{
						msg.Unread = false;
						// Set to false for the thread whose replies are being re-read. That
						// thread's UnreadReplies was just cleared, so it must not be consulted or
						// edited again.
						bool bMessagesToBeProcessed = true; //false if the rereadmessage is to be replied
						if ((!string.IsNullOrEmpty(replyToId) && (msg.Id == replyToId)))
						{
							//we re reading all this message replies
							//that is why we will clear the unreadReplies collection						
							msg.UnreadReplies.Clear();
							bMessagesToBeProcessed = false;
						}
						if ((msg.Replies != null) && (msg.Replies.Count > 0))
						{
							foreach (BriritorTeamsMessage reply in msg.Replies)
							{
								if ((reply.Unread))
								{
									reply.Unread = false;
									if (bMessagesToBeProcessed)
									{
										msg.UnreadReplies.Remove(reply.Id);
									}
								}
								else if (bMessagesToBeProcessed)
								{
									// A reply that was not flagged Unread takes its state from the
									// parent's UnreadReplies set. This keeps the unread state
									// alive between refreshes.
									reply.Unread = msg.UnreadReplies.Contains(reply.Id);
								}
							}
						}
					}
				}

				AlfaDataSet dsUnreadPosts = CreateDataSetUnreadPosts(replyToId);
				// Returns before any transaction starts, so finally never calls
				// EndInMemoryTransaction without a matching start.
				if (dsUnreadPosts.Count == 0)
					return;
				bInMemoryTransactionStarted = true;
				ms.StartInMemoryTransaction(bInMemoryTransactionStarted);
				for (int i = 0; i < dsUnreadPosts.Count; i++)
				{
					string msgId = dsUnreadPosts.GetString(i, "TEAMSMESSAGEID");
					string parentMsgId = dsUnreadPosts.GetString(i, "TEAMSREPLYTOMESSAGEID");
					if (string.IsNullOrEmpty(msgId))
						continue;
					DateTime msgCreationDate = dsUnreadPosts.GetDate(i, "CREATIONDATE");
					DateTime parentMsgCreationDate = dsUnreadPosts.GetDate(i, "PARENT_CREATIONDATE");

					if (string.IsNullOrEmpty(replyToId) || parentMsgId == replyToId)
					{
						RefreshUnreadMessageInfo(dsUnreadPosts[i].Reference, msgId, parentMsgId, msgCreationDate, parentMsgCreationDate, !string.IsNullOrEmpty(replyToId));
					}
				}

				bRes = true;

				// Records the check time for this replyToId. The next CreateDataSetUnreadPosts
				// call then queries only posts created after it. The key may be the empty string,
				// which stands for top-level posts.
				if (dicLastUnreadPostsCheck.ContainsKey(replyToId))
				{
					dicLastUnreadPostsCheck.Remove(replyToId);
				}

				dicLastUnreadPostsCheck.Add(replyToId, DateTime.Now);

				

				return;
			}
			catch (Exception e)
			{
				LogHelper.WriteError(LogSubjects.Presentation, e.Message, e);
			}
			finally
			{
				if (bInMemoryTransactionStarted)
				{
					ms.EndInMemoryTransaction(bRes);
				}
			}			
		}

		/// <summary>
		/// Lists posts in the current collaboration that the current user has no ReadByUsers
		/// relation for. The first call for a given replyToId has no date filter. Later calls add
		/// CREATIONDATE &gt; the last check. Placeholders: {0} collaboration, {1} last check date,
		/// {2} escaped replyToId, {3} user reference.
		/// </summary>
		private AlfaDataSet CreateDataSetUnreadPosts(string replyToId)
		{

			TeamsCollaborationInfo curInfo = CurrentCollaboration;

			DateTime lastTimeCheck;
			if (!dicLastUnreadPostsCheck.TryGetValue(replyToId, out lastTimeCheck))
			{
				lastTimeCheck = default;
			}
			bool bFirstTime = (lastTimeCheck == default);
			string lastDateUTC = "";
			if (!bFirstTime)
			{
				lastDateUTC = AlfaSql.GetDateTimeSql(lastTimeCheck, ms.Alias.DatabaseDriver);
			}
			string strSql = "";
			if (string.IsNullOrEmpty(replyToId))
			{
				
				strSql = @"SELECT POST.REFSTR, POST.TEAMSMESSAGEID, POST.TEAMSREPLYTOMESSAGEID, POST.CREATIONDATE
				, (SELECT CREATIONDATE FROM TEAMSCOLLABORATIONPOST WHERE COLLABORATION = POST.COLLABORATION AND TEAMSMESSAGEID = POST.TEAMSREPLYTOMESSAGEID) AS PARENT_CREATIONDATE
				FROM TEAMSCOLLABORATIONPOST POST
				LEFT JOIN PERSON USR ON POST.POSTUSER = USR.REFSTR
				WHERE POST.COLLABORATION = '{0}' ";
				if (!bFirstTime)
				{
					strSql += " AND CREATIONDATE > {1} ";
				}
				strSql += " AND NOT EXISTS (SELECT 1 FROM RELATIONS WHERE PROPERTY = N'ReadByUsers' AND FROMREF = POST.REFSTR AND TOREF = '{3}')";


			}
			else
			{
				strSql = @"SELECT POST.REFSTR, POST.TEAMSMESSAGEID, POST.TEAMSREPLYTOMESSAGEID, POST.CREATIONDATE
				, (SELECT CREATIONDATE FROM TEAMSCOLLABORATIONPOST WHERE COLLABORATION = POST.COLLABORATION AND TEAMSMESSAGEID = POST.TEAMSREPLYTOMESSAGEID) AS PARENT_CREATIONDATE
				FROM TEAMSCOLLABORATIONPOST POST
				LEFT JOIN PERSON USR ON POST.POSTUSER = USR.REFSTR
				WHERE POST.COLLABORATION = '{0}'
				AND TEAMSREPLYTOMESSAGEID = '{2}'";
				if (!bFirstTime)
				{
					strSql += " AND CREATIONDATE > {1} ";
				}
				strSql += " AND NOT EXISTS (SELECT 1 FROM RELATIONS WHERE PROPERTY = N'ReadByUsers' AND FROMREF = POST.REFSTR AND TOREF = '{3}') ";


			}
			// Only replyToId has its single quotes doubled. The other values are formatted into
			// the SQL as they are. When bFirstTime is true, {1} is not in the string, so the empty
			// lastDateUTC is ignored.
			strSql = string.Format(strSql, curInfo.Reference, lastDateUTC, replyToId.Replace("'", "''"), ms.User.Reference);
			AlfaDataSet retDs = ms.GetDataSetSql(strSql);
			retDs.SetRowReferenceFromColumn("REFSTR");
			return retDs;
		}

		public override bool IsButtonEnabled(AlfaButton aBtn)
		{
			//override it so that the Navigate button is not deactivated if a ribbon element is selected without any collaborations
			if (aBtn.Name == "Navigate" && aBtn.Operation == ButtonOperation.Navigate)
				return true;
			else
				return base.IsButtonEnabled(aBtn);
		}
	  
		

		/// <summary>
		/// Only collaborations with a TEAMSGROUPID are listed. baseReference takes the first row as
		/// returned by the query, not the first entry after SortByImage.
		/// </summary>
		public void ReadObjectCollaborations()
		{
			baseReference = AlfaReference.Empty;
			//check to see if this object has natively a collaboration
			string strSql = string.Format("SELECT REFSTR REFSTR, NAME NAME, TEAMSTEAMID, TEAMSCHANNELID, TEAMSGROUPID FROM TEAMSCOLLABORATION WHERE ARTIFACT = '{0}' AND TEAMSGROUPID IS NOT NULL", objectRef);
			AlfaDataSet ds = ms.GetDataSetSql(strSql);
			if (!AlfaDataSet.IsNullOrEmpty(ds))
			{
				ds.SetRowReferenceFromColumn("REFSTR");
				for (int i = 0; i < ds.Count; i++)
				{
					objectCollaborations.Add(ds.GetRefImage(i, "NAME",""));
				}
				objectCollaborations.SortByImage();
				if (baseReference.IsEmpty)
				{
					baseReference = ds[0].Reference;
				}

			}

		}

		/// <summary>
		/// Maps a post row into a message. HTML content is passed to the Teams parser and, on
		/// success, replaced by the parsed message. That also replaces CreationDate, UserRef and Id
		/// with what the parser returns. Parse failures keep the plain row values.
		/// </summary>
		public BriritorTeamsMessage GetDataSetRowAsBriritorTeamsMessage(AlfaDataSet ds, int index)
		{
			BriritorTeamsMessage message = new BriritorTeamsMessage();
			message.CreationDate = ds.GetDate(index, "DATE");
			message.UserRef = ds.GetReference(index, "USER");
			
			message.ContentText = ds.GetString(index,"CONTENT");
			message.ReplyToId = ds.GetString(index, "REPLYTOID");
			message.Id = ds.GetString(index, "TEAMSMESSAGEID");
			message.IsHtml = false;
			if (!string.IsNullOrEmpty(message.ContentText))
			{

				string strDeserialize = message.ContentText;
				try
				{
					message.IsHtml = ds.GetBool(index, "ISHTML");
					if (message.IsHtml)
					{
						// Content that is not valid JSON throws here and skips the parser, so the
						// raw stored text is kept.
						object grObj = JsonConvert.DeserializeObject(strDeserialize);
						
							
					   
						BriritorTeamsMessage messageProc = teamsManager.ProcessCurrentMessage(message.ContentText, false);
						if (messageProc != null)
						{
							message = messageProc;
						}
					}
				}
				catch (FormatException)
				{

				}
				catch (Exception)
				{
				}
			}


			message.bHtmlParseOK = true;
			return message;
		}

		/// <summary>
		/// Caches one CollaborationUserInfo per reference. The entry goes into usersHash before the
		/// lookup, so a reference with no PERSON row is also cached, and later calls ignore the
		/// fallback names. With no row, the name is "first last", then postUserName.
		/// </summary>
		public CollaborationUserInfo GetUserInfo(AlfaReference aUserRef, string fName="", string lName="", string postUserName="")
		{
			CollaborationUserInfo retUser = usersHash[aUserRef] as CollaborationUserInfo;
			if (retUser != null)
				return retUser;

			retUser = new CollaborationUserInfo(aUserRef);
			usersHash[aUserRef] = retUser;
			bool bHasFoundUser = false;
			string strSql = "SELECT REFSTR REFSTR, USER_NAME, PICTURE PICTURE, FIRSTNAME FIRSTNAME, NAME LASTNAME FROM PERSON WHERE REFSTR = '" + aUserRef + "'";
			AlfaDataSet aUserDS = ms.GetDataSetSql(strSql);
			for (int i = 0; i < aUserDS.Count; i++)
			{
				string aName = aUserDS.GetString(i, "USER_NAME");
				bHasFoundUser = true;
				retUser.Name = aName;
				AlfaBufferValue pv = aUserDS.GetValue(i, "PICTURE") as AlfaBufferValue;
				if (!AlfaValue.IsNullOrEmpty(pv))
				{
				   
					SaveUserImage(retUser, pv.Datum);
				   
					usersHash[aUserRef] = retUser;
				}
			}
			if (!bHasFoundUser)
			{
				string strName = fName;				
				if (!string.IsNullOrEmpty(lName))
				{
					if (strName != "")
						strName += " ";
					strName += lName;
				}
				if (string.IsNullOrEmpty(strName) && !string.IsNullOrEmpty(postUserName))
					strName = postUserName;
				retUser.Name = strName;
			}					
			return retUser;
		}

		/// <summary>
		/// Loads stored replies created after minDatePosts, sorted oldest first. REFSTR becomes the
		/// row reference and is then removed. ADATE and AUSER are renamed to the DATE and USER
		/// columns that GetDataSetRowAsBriritorTeamsMessage reads.
		/// </summary>
		public AlfaDataSet CreateDataSetReplies()
		{
			string lastDateUTC = AlfaSql.GetDateTimeSql(minDatePosts, ms.Alias.DatabaseDriver);
			string strSql = @"SELECT POST.REFSTR REFSTR, POST.POSTUSER AUSER, POST.POSTUSERNAME POSTUSERNAME, POST.CONTENT CONTENT, POST.CREATIONDATE ADATE, POST.TEAMSMESSAGEID TEAMSMESSAGEID, POST.ISHTML, POST.TEAMSREPLYTOMESSAGEID REPLYTOID, USR.FIRSTNAME FIRSTNAME, USR.NAME LASTNAME, USR.USER_NAME USER_NAME
	FROM TEAMSCOLLABORATIONPOST POST
	LEFT JOIN PERSON USR ON POST.POSTUSER = USR.REFSTR
	WHERE POST.COLLABORATION = '{0}'
	AND CREATIONDATE > {1}
	AND TEAMSREPLYTOMESSAGEID IS NOT NULL
	ORDER BY CREATIONDATE";
			TeamsCollaborationInfo curInfo = CurrentCollaboration;
			strSql = string.Format(strSql, curInfo.Reference, lastDateUTC);
			AlfaDataSet retDs = ms.GetDataSetSql(strSql);
			retDs.SetRowReferenceFromColumn("REFSTR");
			retDs.RemoveColumn("REFSTR");
			retDs.RenameColumn("ADATE", "DATE");
			retDs.RenameColumn("AUSER", "USER");
			return retDs;
		}

		/// <summary>
		/// Same as CreateDataSetReplies, but only for top-level posts, where TEAMSREPLYTOMESSAGEID
		/// is NULL.
		/// </summary>
		public AlfaDataSet CreateDataSetPosts()
		{
			TeamsCollaborationInfo curInfo = CurrentCollaboration;
			string lastDateUTC = AlfaSql.GetDateTimeSql(minDatePosts, ms.Alias.DatabaseDriver);
			string strSql = @"SELECT POST.REFSTR REFSTR, POST.POSTUSER AUSER, POST.POSTUSERNAME POSTUSERNAME, POST.CONTENT CONTENT, POST.CREATIONDATE ADATE, POST.TEAMSMESSAGEID TEAMSMESSAGEID, POST.ISHTML, POST.TEAMSREPLYTOMESSAGEID REPLYTOID, USR.FIRSTNAME FIRSTNAME, USR.NAME LASTNAME, USR.USER_NAME USER_NAME
	FROM TEAMSCOLLABORATIONPOST POST
	LEFT JOIN PERSON USR ON POST.POSTUSER = USR.REFSTR
	WHERE POST.COLLABORATION = '{0}'
	AND TEAMSREPLYTOMESSAGEID IS NULL
	AND CREATIONDATE > {1}
	ORDER BY CREATIONDATE";

			strSql = string.Format(strSql, curInfo.Reference, lastDateUTC);
			AlfaDataSet retDs = ms.GetDataSetSql(strSql);
			retDs.SetRowReferenceFromColumn("REFSTR");
			retDs.RemoveColumn("REFSTR");
			retDs.RenameColumn("ADATE", "DATE");
			retDs.RenameColumn("AUSER", "USER");
			return retDs;
		}
		public bool IsChannelAccesible(string teamId, string channelId, string memberType="")
		{

			if (teamsManager == null)
				return false;
			else

				return teamsManager.IsChannelAccesible(teamId, channelId, memberType);
		}

		/// <summary>
		/// Always returns false, so IsUserGroupOwner caches false for every team.
		/// </summary>
		public bool IsCurrentUserGroupOwner(string teamId)
		{
			return false;
		}
		public bool IsCurrentUserGroupMember(string teamId)
		{
			if (teamsManager == null)
				return false;
			else

				return teamsManager.IsCurrentUserGroupMember(teamId );

		}
		/// <summary>
		/// Fetches newer messages from Teams and records whether the channel answered. Any
		/// exception counts as inaccessible and is not rethrown. With MaxMessagesReadInRequest at 0
		/// or less, no fetch is made and an empty list is returned.
		/// </summary>
		public List<BriritorTeamsMessage> RefreshMessages()
		{
			TeamsCollaborationInfo curInfo = CurrentCollaboration;

			List<BriritorTeamsMessage> retListChannels = new List<BriritorTeamsMessage>();
			if (teamsManager.TeamsConfig.MaxMessagesReadInRequest > 0)
			{
				bool bAccessible = false;
				try
				{
					retListChannels = teamsManager.GetLastChannelMessages(curInfo.TeamId, curInfo.ChannelId, teamMessages);
					bAccessible = true;
				}
				catch (Exception)
				{
					bAccessible = false;
				}
				SetChannelAccessibility(bAccessible);
			}
			minDatePosts = DateTime.Now;
			return retListChannels;
		}


		/// <summary>
		/// Applies one unread post row to the in-memory list. Top-level posts get a ReadByUsers
		/// relation for the current user, and the loaded message is flagged Unread so that
		/// MarkAsRead's next pass can clear it. For replies, the relation is added only when the
		/// reply is already loaded, is not newer than the last loaded reply, or its parent is older
		/// than the last top-level message shown. Otherwise the reply id is queued in the parent's
		/// UnreadReplies.
		/// </summary>
		void RefreshUnreadMessageInfo(AlfaReference aPostRef, string msgId, string parentMsgId, DateTime msgCreationDate, DateTime parentMsgCreationDate, bool bReadingReplies)
		{
			try
			{
				if (string.IsNullOrEmpty(parentMsgId))
				{
					//message
					ms.AddRelation(aPostRef, "ReadByUsers", ms.User.Reference);
					if (teamMessages != null && teamMessages.Count > 0)
					{
						BriritorTeamsMessage curMessage = teamMessages.Find((BriritorTeamsMessage m) =>
						{
							return m.Id == msgId;
						});
						if (curMessage != null)
						{
							curMessage.Unread = true;
						}
					}
				}
				else
				{
					if (teamMessages != null && teamMessages.Count > 0)
					{
						bool bMarkAsReadUnassignedPost = bReadingReplies;
						bool bToBeRead = false;
						BriritorTeamsMessage unreadReply = null;
						BriritorTeamsMessage parentMessage = null;
						parentMessage = teamMessages.Find((BriritorTeamsMessage m) =>
						{
							return m.Id == parentMsgId;
						});
						if (parentMessage != null)
						{
							if (parentMessage.Replies != null)
							{
								unreadReply = parentMessage.Replies.Find((BriritorTeamsMessage r) =>
								{
									return r.Id == msgId;
								});
								if (unreadReply != null)
								{
									//already loaded
									bMarkAsReadUnassignedPost = true;
									bToBeRead = true;
								}
								else
								{
									DateTime lastreadReplyCreation = DateTime.MinValue;
									int rCount = parentMessage.Replies.Count;
									if (rCount > 0)
										lastreadReplyCreation = parentMessage.Replies[rCount - 1].CreationDate;
									// A reply created after the newest loaded reply has not been
									// shown yet, so it stays unread. With no loaded replies,
									// lastreadReplyCreation stays at MinValue and every such reply
									// counts as unread.
									if (lastreadReplyCreation < msgCreationDate)
									{
										bToBeRead = true;
									}
									else
									{
										bMarkAsReadUnassignedPost = true;
									}
								}
							}
						}
						else
						{
							// The parent thread is not in the loaded list. When the last loaded
							// message is at least as new as the parent, the parent falls in the
							// range already shown, so its reply counts as read. This indexes Count
							// - 1, which the enclosing Count > 0 check protects.
							if (teamMessages[teamMessages.Count - 1].CreationDate >= parentMsgCreationDate)
							{
								bMarkAsReadUnassignedPost = true;
							}
						}

						if (bMarkAsReadUnassignedPost)
						{
							ms.AddRelation(aPostRef, "ReadByUsers", ms.User.Reference);
						}
						if (bToBeRead && parentMessage != null)
						{
							if (unreadReply != null)
							{
								unreadReply.Unread = true;
							}
							if (!parentMessage.UnreadReplies.Contains(msgId))
								parentMessage.UnreadReplies.Add(msgId);
						}
					}
				}
			}
			catch (Exception ex)
			{
				LogHelper.WriteError(LogSubjects.Presentation, ex.Message, ex);
			}
		}

		/// <summary>
		/// Builds the in-memory message list. The first call after ClearCurrentInfo loads the
		/// latest channel messages from Teams and returns. Later calls either merge a refresh, or
		/// merge locally stored posts newer than minDatePosts, then load any requested replies and
		/// mark them read. Any failure is recorded in ErrorState and not thrown.
		/// </summary>
		public void CreateDataSet(string getRepliesTo = "")
		{
			try
			{
				dataSet = null;

				if (!teamsManager.UserHasTeamsToken)
					return;
				TeamsCollaborationInfo curInfo = CurrentCollaboration;
				if (!curInfo.Owner.IsEmpty)
				{
					GetUserInfo(curInfo.Owner, "", "", "");
				}

				
				bool bMessagesToBeProcessed;
				
				// bInitialized is set before the fetch. A failed first load is therefore not
				// retried until ClearCurrentInfo resets the flag.
				if (!bInitialized)
				{
					
					bInitialized = true;
					if (teamsManager.TeamsConfig.MaxMessagesReadInRequest > 0)
					{
						try
						{
							teamMessages = teamsManager.GetLastChannelMessages(curInfo.TeamId, curInfo.ChannelId, teamMessages);
							SetChannelAccessibility(true);
							
							try
							{
								MarkAsRead(getRepliesTo);
							}
							catch (Exception ex)
							{
								LogHelper.WriteError(LogSubjects.Presentation, ex.Message, ex);
							}
						}
						catch (Exception)
						{
						}
					}
					// Posts up to now are covered by the Teams fetch. Moving minDatePosts forward
					// stops CreateDataSetPosts from adding them again.
					minDatePosts = DateTime.Now;
					return;
				}

				if (teamMessages == null)
					teamMessages = new List<BriritorTeamsMessage>();
				bMessagesToBeProcessed = true;
				if (bRefresh)
				{
					bRefresh = false;
					List<BriritorTeamsMessage> lstNewMessages = RefreshMessages();
					if (lstNewMessages != null)
					{
						if (teamMessages == null)
							teamMessages = new List<BriritorTeamsMessage>();
						// Walks the new messages backwards and inserts each at index 0, so their
						// order is kept at the head of the list. Messages whose Id is already
						// present are skipped to avoid duplicates.
						for (int i = lstNewMessages.Count - 1; i >= 0; i--)
						{
							BriritorTeamsMessage msg = lstNewMessages[i];

							if (teamMessages.FindIndex((BriritorTeamsMessage m) => { return m.Id == msg.Id; }) < 0)
							{
								teamMessages.Insert(0, msg);
							}

						}
					}
					// After a Teams refresh, the local post tables are not merged, because the
					// Teams result already contains those posts.
					bMessagesToBeProcessed = false;
				}
				if (teamMessages != null && !string.IsNullOrWhiteSpace(getRepliesTo))
				{
					//call refresh with the replies as well
					for (int i = 0; i < teamMessages.Count; i++)
					{
						if (!string.IsNullOrEmpty(getRepliesTo) && (teamMessages[i].Id == getRepliesTo))
						{
							//populate the replies
							string strGraphResponse = teamsManager.GetRepliesToAMessage(curInfo.TeamId, curInfo.ChannelId, getRepliesTo);
							// RepliesRead is set even when Graph returns nothing, so the thread
							// counts as loaded.
							teamMessages[i].RepliesRead = true;
							if (!string.IsNullOrEmpty(strGraphResponse))
							{
								List<BriritorTeamsMessage> replies = teamsManager.ProccessChannelMessages(strGraphResponse, true, teamMessages);
								if (replies != null)
								{
									if (teamMessages[i].Replies == null)
										teamMessages[i].Replies = new List<BriritorTeamsMessage>();
									for (int j = replies.Count - 1; j >= 0; j--)
									{
										BriritorTeamsMessage msg = replies[j];

										if (teamMessages[i].Replies.FindIndex((BriritorTeamsMessage m) => { return m.Id == msg.Id; }) < 0)
										{
											teamMessages[i].Replies.Insert(0, msg);
										}
									}
								}
							}
						}
					}
				}

				if (bMessagesToBeProcessed)
				{
					AlfaDataSet dsPosts = CreateDataSetPosts();
					AlfaDataSet dsReplies = CreateDataSetReplies();
					// The cutoff moves only after both queries have run. Posts saved between the
					// two queries can still appear in both, which the Id checks below absorb.
					minDatePosts = DateTime.Now;

					// Posts are sorted by CREATIONDATE ascending and each is inserted at index 0.
					// The newest ends up first. For example, posts A, B, C give C, B, A ahead of
					// the existing messages.
					for (int i = 0; i < dsPosts.Count; i++)
					{
						BriritorTeamsMessage msg = GetDataSetRowAsBriritorTeamsMessage(dsPosts, i);
						if (teamMessages.FindIndex((BriritorTeamsMessage m) => { return m.Id == msg.Id; }) < 0)
						{
							teamMessages.Insert(0, msg);
						}
					}
					
					for (int i = 0; i < dsReplies.Count; i++)
					{
						BriritorTeamsMessage msg = GetDataSetRowAsBriritorTeamsMessage(dsReplies, i);
						// A reply whose thread is not loaded is dropped here. It is not added as a
						// top-level message.
						int threadIndex = teamMessages.FindIndex((BriritorTeamsMessage m) => { return m.Id == msg.ReplyToId; });
						if (threadIndex >= 0)
						{
							if (teamMessages[threadIndex].Replies == null)
								teamMessages[threadIndex].Replies = new List<BriritorTeamsMessage>();
							if (teamMessages[threadIndex].Replies.FindIndex((BriritorTeamsMessage m) => { return m.Id == msg.Id; }) < 0)
							{
								teamMessages[threadIndex].Replies.Insert(0, msg);
							}
						}
					}
				}

				try
				{
					MarkAsRead(getRepliesTo);
				}
				catch (Exception ex)
				{
					LogHelper.WriteError(LogSubjects.Presentation, ex.Message, ex);
				}
				dataSet = null;
			}
			catch (Exception ex)
			{
				ErrorState.Set(ex, AppError.Error);
			}
		}


		protected void SaveUserImage(CollaborationUserInfo aUserInfo, byte[] bytes)
		{
			AlfaBuffer buf = new AlfaBuffer(bytes);
			AlfaPicValue pv = new AlfaPicValue();
			pv.GetFromBuffer(buf);
			
			AlfaImage pic = pv.Datum;
			string fileName = AlfaGuid.New() + pic.GetFileExtension();
			string fName = Path.Combine(AlfaRunTimeEnv.TmpPhysicalPath, fileName);
			FileInfo file = new FileInfo(fName);

			FileStream streamWrite = null;
			try
			{
				streamWrite = file.Create();
				streamWrite.Write(pic.Bytes, 0, pic.Bytes.Length);
				streamWrite.Flush();

				
				TmpFiles.Add(fName);
				aUserInfo.Picture = fileName;
			}
			finally
			{
				if (streamWrite != null)
					streamWrite.Close();

			}
		}



		/// <summary>
		/// Resetting bInitialized makes the next CreateDataSet do a full Teams load again.
		/// </summary>
		public void ClearCurrentInfo()
		{
			curInfo = null;
			teamMessages = null;
			bInitialized = false;
			minDatePosts = DateTime.Now;
		}

		/// <summary>
		/// Reads the collaboration row joined with its Users relation. The query returns one row
		/// per linked person, so the header fields come from row 0 and the users are collected from
		/// every row. No rows leaves curInfo null.
		/// </summary>
		public void CreateCurrentInfo()
		{
			curInfo = null;
			
			if (this.baseReference.IsEmpty)
				return;
			
			string strSql = @"SELECT CLBR.REFSTR REFSTR, CLBR.TEAMSTEAMID, CLBR.TEAMSCHANNELID, CLBR.NAME NAME, CLBR.STATUS STATUS, CLBR.PARENT PARENT, CLBR.OWNER OWNER, NULL DESCRIPTION, CLBR.OBJBMK BMK, CLBR.MANDATEMASK MANDATEMASK, PRS.REFSTR PRSREF 
, CLBR.CHANNELDESCRIPTION, CLBR.TEAMDESCRIPTION
FROM TEAMSCOLLABORATION CLBR
LEFT JOIN RELATIONS R1 ON R1.FROMREF = CLBR.REFSTR AND R1.PROPERTY = N'Users'
LEFT JOIN PERSON PRS ON R1.TOREF = PRS.REFSTR
WHERE CLBR.REFSTR = '{0}' ";
			
			strSql = string.Format(strSql, baseReference);
			AlfaDataSet ds = ms.GetDataSetSql(strSql);

			if (AlfaDataSet.IsNullOrEmpty(ds))
				return;
			string teamId = ds.GetString(0, "TEAMSTEAMID");
			string channelId = ds.GetString(0, "TEAMSCHANNELID");
			string aName = ds.GetString(0, "NAME"); 
			curInfo = new TeamsCollaborationInfo(baseReference, aName);
			CurrentCollaboration.ChannelId = channelId;
			CurrentCollaboration.TeamId = teamId;
			curInfo.Owner = ds.GetReference(0, "OWNER");
			curInfo.Description = ds.GetString(0, "DESCRIPTION");
			curInfo.Status = ds.GetString(0,"STATUS");
			string strXml = ds.GetString(0, "BMK");
			if (!string.IsNullOrEmpty(strXml))
			{

				AppBookMark bookmark = new AppBookMark();
				try
				{
					bookmark.ReadXml(this.ms, strXml);
					bookmark.Caption = aName;
					this.curInfo.ObjectBookmark = bookmark;
				}
				catch (Exception ex)
				{
					LogHelper.WriteDebug(LogSubjects.Presentation, ex.Message, ex);

				}
			}
			for (int i = 0; i < ds.Count; i++)
			{
				AlfaReference aRef = ds.GetReference(i, "PRSREF");
				if (!aRef.IsEmpty)
				{
					curInfo.Users.Adjoin(aRef);
				}
			}

		}

		public void SelectItem(AlfaReference aRef, bool bFlag, bool bClearSelect)
		{
			if (bClearSelect && dataSet != null)
				dataSet.ClearSelect();
			if (dataSet != null)
				dataSet.Select(aRef, bFlag);
		}
	   

	
		/// <summary>
		/// Open means team and channel ids are set, Status is Running in any case, and the channel
		/// is accessible, which may query Teams once per key.
		/// </summary>
		public bool IsCollaborationOpen()
		{
			TeamsCollaborationInfo aInfo = CurrentCollaboration;
			if (aInfo == null)
				return false;
			if (string.IsNullOrEmpty(aInfo.TeamId) || string.IsNullOrEmpty(aInfo.ChannelId))
				return false;
			else if (!aInfo.Status.Equals("Running", StringComparison.InvariantCultureIgnoreCase))
				return false;
			else if (ChannelAccessible())
			{
				return true;
			}

			else
				return false;

		}

		public override void PreprocessEvent(PresentationEvent e)
		{
			if (e.SubType == ButtonOperation.Navigate)
			{
				if (e.Refs.Count == 0)
					return;
				e.ActionInfo.Reference = e.Refs[0];
				PreprocessNavigationEvent(e.ActionInfo);
			}
			else
			   base.PreprocessEvent(e);
			// This runs after the navigate or base preprocessing, so the new instance gets its
			// defaults before editing.
			if (e.ActionInfo.Name == "NewObjectCollaboration")
			{
				CompleteObjectCollaborationCreation(e);

			}

		}
		public override void ExecuteEvent(PresentationEvent e)
		{
			AlfaActionInfo aInfo = e.ActionInfo;
			string postType = e.XmlAttributes["TeamsMessageId"];
			if (postType == null)
				postType = "";
			switch (aInfo.Name)
			{
				case "TCLBR_PostSnapshot":
				case "PostBookmarkSnapshot":
				// Matches any action name starting with PostBookmarkSnapshot, such as per-item
				// variants from the selector.
				case { } s when s.StartsWith("PostBookmarkSnapshot"):					
					// The bookmarks must be saved first, because CreateBookmarkLinks reads their
					// guids.
					AppBookMarkArray bmArray = base.Application.CreateBookmark((Size?)null, false); //this will save the bookmarks, so that appbookmarkguids can be read	
					List<AppBookmarkLink> bmLinks = base.Application.CreateBookmarkLinks(bmArray, false); //this has equal size to bmArray.
					if (bmLinks.Count == 0)
					{
						throw new AlfaSolutionException(Tr.Translate("The express view was not created."));
					}
					lastMessageReplyToId = postType;
					CreateNewPostSnapshot(e, bmLinks);
					break;
				case "DetachFromChannel":
					DetachObjectCollaborationFromChannel(e);
					break;
				case "JoinChannel":
				case "JoinTeam":
					if (JoinChannel(e))
					{
						RefreshMessagesFromChannel(e);
					}
						break;
				case "Clbr_RefreshMessages":
				case "Clbr_RefreshPanel":
					RefreshMessagesFromChannel(e);
					break;
				default:
					base.ExecuteEvent(e);
					break;

			}

		}

		public override void ExecuteAfterEditEvent(PresentationEvent e, bool bRes)
		{
			base.ExecuteAfterEditEvent(e, bRes);
			if (bRes)
				baseReference = e.ActionInfo.Reference;
		}

		public override void SetCollaboration(AlfaReference aRef)
		{
			if (!this.baseReference.Equals(aRef))
			{
				baseReference = aRef;
				GetObjectData();
			}
		}
		


		/// <summary>
		/// Only sets flags. The next CreateDataSet call performs the fetch.
		/// </summary>
		protected void RefreshMessagesFromChannel(PresentationEvent ev)
		{
			this.bRefresh = true;
			minDatePosts = DateTime.Now;
		}

		/// <summary>
		/// Adds the current user to the collaboration's Users and to the team as a member. The
		/// instance change is committed only when no exception occurs. The return value is bJoined,
		/// meaning the channel was found, and not whether the transaction committed.
		/// </summary>
		protected bool JoinChannel(PresentationEvent ev)
		{
			AlfaActionInfo actionInfo = ev.ActionInfo;


			bool bJoined = false;
			bool bRes = false;
			ms.StartInMemoryTransaction(true);

			try
			{
				object obj = ms.GetInstanceForUpdate(actionInfo.Reference);
				AlfaInstance myInstance = obj as AlfaInstance;
				// These early returns leave the transaction started above without an
				// EndInMemoryTransaction call.
				if (myInstance == null)
					return bRes;
				if (Application == null)
					return bRes;

				AlfaRefArray users = ms.Context.GetRefArrayValue(myInstance, "Users");
				if (users == null)
				{
					users = new AlfaRefArray();
				}

				if (!users.Contains(ms.User.Reference))
				{
					users.Add(ms.User.Reference);
				}
				myInstance.PutValue("Users", users);



				AlfaRefArray newUser = new AlfaRefArray();
				newUser.Add(ms.User.Reference);
				TeamsCollaborationInfo aInfo = this.CurrentCollaboration;
				teamsManager.AddTeamMembers(aInfo.TeamId, newUser, "member");
				SetUserGroupMember(true);

				// A private channel is not marked accessible, because team membership does not
				// give access to it.
				bool bIsPrivate = IsChannelPrivate(out bJoined);
				if (bJoined && (!bIsPrivate))
				{
					SetChannelAccessibility(true);
				}
				bRes = true;


			}
			catch (Exception ex)
			{
				lastError = ex.Message;
			}

			ms.EndInMemoryTransaction(bRes);


			return bJoined;
		}

		/// <summary>
		/// Deletes only the local collaboration instance. The Teams team and channel are not
		/// changed. baseReference is cleared only on success.
		/// </summary>
		protected void DetachObjectCollaborationFromChannel(PresentationEvent ev)
		{
			AlfaActionInfo actionInfo = ev.ActionInfo;
			bool bRes = false;
			ms.StartInMemoryTransaction(true);
			try
			{

				object obj = ms.GetInstanceForUpdate(actionInfo.Reference);
				AlfaInstance myInstance = obj as AlfaInstance;
				if (myInstance == null)
					return;
				if (Application == null)
					return;
				ms.DeleteInstance(actionInfo.Reference);
				baseReference = AlfaReference.Empty;
				bRes = true;
				
			}
			catch (Exception)
			{
			}

			ms.EndInMemoryTransaction(bRes);


		}

		/// <summary>
		/// Fills in defaults on a newly created collaboration. The name becomes the object's
		/// display name followed by a translated suffix, if there is a display name. The current
		/// user becomes owner, status is Running, and the current express view bookmark is stored.
		/// </summary>
		protected void CompleteObjectCollaborationCreation(PresentationEvent ev)
		{
			AlfaInstance myInstance = ev.ActionInfo.Instance;
			if (myInstance == null)
				return;
			if (Application == null)
				return;
			AppBookMark bookmark = Application.CreateExpressViewBookmark();
			string artFriendlyName = "";
			AlfaRefImage aImage = ms.GetRefImage(objectRef);
			if (aImage != null)
				artFriendlyName = aImage.Image;
			if (!string.IsNullOrEmpty(artFriendlyName))
			{
				artFriendlyName = artFriendlyName + " " + Tr.Translate("MS Teams Collaboration");
				myInstance.PutValue("Name", artFriendlyName);
			}
			myInstance.PutValue("Owner", ms.User.Reference);
			myInstance.PutValue("Artifact", objectRef.ToString());

			myInstance.PutValue("Status", "Running");
			if (bookmark != null)
				myInstance.PutValue("ObjectBookmark", bookmark.WriteXml());

		}
		public bool GetRepliesToMessage(PresentationEvent ev)
		{
			bool bRes = false;

			string replyToId = ev.XmlAttributes["x-replyTo"];
			if (replyToId == null)
				replyToId = "";
			lastMessageReplyToId = replyToId;
			GetObjectDataInternal();

			return bRes;
		}
		public Image GetCurrentViewImageForPost()
		{
			Image img = null;
			try
			{
				if (View != null)
				{

					AlfaPresentationObject presentationObject = View as AlfaPresentationObject;
					if (presentationObject != null)
					{

						AlfaReference baseRef = View.BaseReference;
						img = AlfaPublicationGenerator.EssentialObjects.GetPresentationObjectImage(presentationObject, baseRef, null);
					}
				}
			}
			catch (Exception)
			{
				img = null;
			}
			return img;
		}
		/// <summary>
		/// Posts one Teams message per bookmark link, each in its own transaction. Only the first
		/// carries the typed text. On the first failure the loop stops, but earlier posts stay
		/// committed.
		/// </summary>
		public void CreateNewPostSnapshot(PresentationEvent ev, List<AppBookmarkLink> bmLinks)
		{
			string replyToId = ev.XmlAttributes["x-replyTo"];
			if (replyToId == null)
				replyToId = "";
			
			string strTxt = "";
			try
			{
				XmlElement message = (XmlElement)ev.XmlDocument.GetElementsByTagName("msg")[0];
				if (message != null)
				{
					strTxt = ((XmlElement)message.GetElementsByTagName("txt")[0]).InnerText.Trim();
				}
			}
			catch (Exception ex)
			{
				string err = ex.Message;
				strTxt = "";				
			}
			TeamsCollaborationInfo aCurCollaboration = CurrentCollaboration;			
			AlfaClass clsPost = ms.FindClassByName("TeamsCollaborationPost");
			if (clsPost == null)
				return;

			bool bRes = false;
			//just do this in an encapsulated in memory transaction
			for (int i = 0; i < bmLinks.Count; i++)
			{
				if (i > 0)
					strTxt = "";
				AlfaInstance instCollaborationPost = null;
				ms.StartInMemoryTransaction(true);
				bRes = false;
				
				string msgId = "";
				try
				{
					instCollaborationPost = ms.CreateInstance(clsPost);
					instCollaborationPost.PutValue("Collaboration", aCurCollaboration.Reference);
					instCollaborationPost.PutValue("PostUser", ms.User.Reference);
					instCollaborationPost.PutValue("PostUserName", ms.User.PersonFullName);
					instCollaborationPost.PutValue("CreationDate", DateTime.Now);
					instCollaborationPost.PutValue("Content", strTxt);
					if (!string.IsNullOrEmpty(replyToId))
						instCollaborationPost.PutValue("TeamsReplyToMessageId", replyToId);
					string teamId = "";
					if (teamsManager != null)
					{
						AlfaReference collaborationRef = ms.Context.GetRefValue(instCollaborationPost.Reference, "Collaboration");
						if (!AlfaReference.IsNullOrEmpty(collaborationRef) )
						{
   
							teamId = ms.Context.GetStrValue(collaborationRef, "TeamsTeamID");
							string channelStr = ms.Context.GetStrValue(collaborationRef, "TeamsChannelID");
							// Teams returns the new message id together with the content it
							// stored. The local post keeps that content as HTML, so it renders
							// like messages read from Teams.
							KeyValuePair<string, string> kvp = teamsManager.PostSnapshot(teamId, channelStr, bmLinks[i], instCollaborationPost.Reference, strTxt);
							msgId = kvp.Key;
							string newText = kvp.Value;
							instCollaborationPost.PutValue("TeamsMessageId", msgId);
							instCollaborationPost.PutValue("Content", newText);
							instCollaborationPost.PutValue("IsHtml", true);
							
							//mark this as read
							ms.AddRelation(instCollaborationPost.Reference, "ReadByUsers", ms.User.Reference);
							ev.XmlAttributes["x-lastpostid"] = msgId;
						}
					}
					bRes = true;
				}
				catch (Exception ex)
				{
					this.lastError = ex.Message;
					break;
				}
				finally
				{
					ms.EndInMemoryTransaction(bRes);
				}
			}
			GetObjectDataInternal();
		}

		/// <summary>
		/// Stores the post locally and sends it to Teams in one in-memory transaction. Empty text
		/// returns true without posting. If Teams throws, the local post is rolled back and
		/// lastError holds the message.
		/// </summary>
		public override bool CreateNewPost(PresentationEvent ev)
		{
			string replyToId = ev.XmlAttributes["x-replyTo"];
			if (replyToId == null)
				replyToId = "";
			XmlElement message = (XmlElement)ev.XmlDocument.GetElementsByTagName("msg")[0];
			if (message == null)
				return false;

			string strTxt = ((XmlElement)message.GetElementsByTagName("txt")[0]).InnerText.Trim();
			if (string.IsNullOrEmpty(strTxt))
				return true;
			
			TeamsCollaborationInfo aCurCollaboration = CurrentCollaboration;
			AlfaClass clsPost = ms.FindClassByName("TeamsCollaborationPost");
			if (clsPost == null)
				return false;
			AlfaInstance instCollaborationPost = null;
			ms.StartInMemoryTransaction(true);
			bool bRes = false;
			string msgId = "";
			try
			{
				instCollaborationPost = ms.CreateInstance(clsPost);
				instCollaborationPost.PutValue("Collaboration", aCurCollaboration.Reference);
				instCollaborationPost.PutValue("PostUser", ms.User.Reference);
				instCollaborationPost.PutValue("PostUserName", ms.User.PersonFullName);
				instCollaborationPost.PutValue("CreationDate", DateTime.Now);
				instCollaborationPost.PutValue("Content", strTxt);
				if (!string.IsNullOrEmpty(replyToId))
					instCollaborationPost.PutValue("TeamsReplyToMessageId", replyToId);
				instCollaborationPost.PutValue("IsHtml", true);
				string teamId = "";
				if (teamsManager != null)
				{
					AlfaReference collaborationRef = ms.Context.GetRefValue(instCollaborationPost.Reference, "Collaboration");
					if (!AlfaReference.IsNullOrEmpty(collaborationRef))
					{

						teamId = ms.Context.GetStrValue(collaborationRef, "TeamsTeamID");
						string channelStr = ms.Context.GetStrValue(collaborationRef, "TeamsChannelID");
						msgId = teamsManager.PostMessage(teamId, channelStr, strTxt, instCollaborationPost.Reference, true);
						instCollaborationPost.PutValue("TeamsMessageId", msgId);
						//mark this as read
						ms.AddRelation(instCollaborationPost.Reference, "ReadByUsers", ms.User.Reference);
						ev.XmlAttributes["x-lastpostid"] = msgId;
					}
				}
				bRes = true;
			}
			catch (Exception ex)
			{
				this.lastError = ex.Message;
			}
			ms.EndInMemoryTransaction(bRes);
			GetObjectDataInternal();
			return bRes;
		}


		
	}
}
