/*
 * Backs a user settings editor. On entering the view it copies the current user's settings into
 * checkbox and edit controls, and it builds selection datasets that it keeps in fields. The
 * OnGetControlData handlers hand those datasets to list controls. On a confirmed exit it rebuilds
 * the settings from the controls and saves them. Exit starts from freshly loaded default settings
 * and keeps only the two references, so a value whose control is not found ends up at its default.
 * OnEnterView must run first, because the other handlers read the fields it fills.
 */
using System;
using System.Text;

using AlfaCore;
using QuanoLix;
using PrideRen;
using ZendeLin;
using ObdaLix;
using MibeNor;
using QuanoLix.Cryptography;
using PrideRen.ObjectPublication;

namespace ITPlanSolution
{
	/// <summary>
	/// Registered under the EditorHandler name. The AlfaMethod tags bind each public method to a
	/// view event, and several methods share the OnGetControlData tag, each supplying one list
	/// control's dataset.
	/// </summary>
	[AlfaClass("EditorHandler")]
	public class UserSettings_EditorHandler : AlfaExecutable
	{
		private AlfaUser user;
		/// <summary>
		/// Starts as the user's live settings object. During exit LoadDefaultsFromXml replaces it
		/// with a defaults object, so after a confirmed exit it no longer refers to
		/// user.UserSettings.
		/// </summary>
		private AlfaUserSettings us;
		/// <summary>
		/// These datasets are built once in OnEnterView. Most are handed to controls as copies,
		/// while dsCultures, dsPPTExport and dsWFS_ExplorerSortModes are handed over as the same
		/// instance.
		/// </summary>
		private AlfaDataSet dsProfiles;
		private AlfaDataSet dsBmkTypes;
		private AlfaDataSet dsCultures;
		private AlfaDataSet dsValidate;
		private AlfaDataSet dsSummary;
		private AlfaDataSet dsWFGui;
		private AlfaDataSet dsCollaboration;
		private AlfaDataSet dsPPTExport;
		private AlfaDataSet dsWFS_ExplorerSortModes;

		public UserSettings_EditorHandler() { }

		[AlfaMethod("EditorHandler", "OnEnterView")]
		public virtual void OnEnterView(IAlfaView aView)
		{
			try
			{
				// Cached in fields because OnExitView and CreateSortModesDataSet read them later.
				user = Cntx.ModelSource.User;
				us = user.UserSettings;

				if(aView is AlfaView)
					((AlfaView)aView).HelpFile = AlfaHelpManager.GetSystemDialogHelpFile(Cntx.ModelSource, AlfaHelpManager.SystemDialogHelp.UserSettings);

				//Executable profiles dataset
				AlfaStrArray arr = new AlfaStrArray(user.ExecutableProfiles);
				// The current profile name is added to the executable profiles so it can be
				// listed, and the default profile is then selected by name rather than by index.
				arr.Adjoin(user.CurrentProfile.Name);
				dsProfiles = Cntx.CreateStringDataSet(arr, true, true, false);
				dsProfiles.Select((us.DefaultProfile), true);

				//Bookmark types dataset
				arr = new AlfaStrArray("Details,Icons", ',');
				dsBmkTypes = Cntx.CreateStringDataSet(arr, false, false, false);
				CommonUtil.TranslateMMDataSet(dsBmkTypes);
				// Row 0 is Details and row 1 is Icons, matching the order in the source string,
				// and any value other than Details selects Icons.
				if(us.BookmarkDesktopViewType == BookmarkDesktopViewType.Details)
					dsBmkTypes.Select(0, true);
				else
					dsBmkTypes.Select(1, true);

				//Include retired i.e. expired or inactive elements
				AlfaControl ctrl = aView.FindControl("cbxShowRetiredObjects") as AlfaControl;
				if(ctrl != null)
				{
					// Checkbox state travels as the strings True or False. OnExitView compares
					// against "true" ignoring case.
					if(us.ShowRetiredObjects)
						ctrl.Data = "True";
					else
						ctrl.Data = "False";
				}

				//Show empty profile text values
				ctrl = aView.FindControl("cbxShowEmptyValues") as AlfaControl;
				if(ctrl != null)
				{
					if(us.ShowEmptyProfileValues)
						ctrl.Data = "True";
					else
						ctrl.Data = "False";
				}

				//Show print dialog
				ctrl = aView.FindControl("cbxShowDialogWhenPrintingDatasets") as AlfaControl;
				if(ctrl != null)
				{
					if(us.ShowDialogWhenPrintingDatasets)
						ctrl.Data = "True";
					else
						ctrl.Data = "False";
				}

				//Max. dataset cell text length
				ctrl = aView.FindControl("edtDsCharNumber") as AlfaControl;
				// Written as plain text. On exit an empty box becomes -1 and text that is not an
				// integer is rejected.
				if(ctrl != null)
					ctrl.Data = us.MaxTextLenDsCells.ToString();

				//Field that countsdown to the session expiration
				ctrl = aView.FindControl("edtCountdown") as AlfaControl;
				if(ctrl != null)
					ctrl.Data = us.SessExpCoundown.ToString();

				//Max. number of recent objects
				ctrl = aView.FindControl("edtMaxRecentObjects") as AlfaControl;
				// A value of -1 leaves the box empty. Exit stores a blank box as 0, so after one
				// save this box shows 0.
				if(ctrl != null && us.MaxRecentObjects != -1)
					ctrl.Data = us.MaxRecentObjects.ToString();

				//Max. number of recent reports
				ctrl = aView.FindControl("edtMaxRecentReports") as AlfaControl;
				if(ctrl != null && us.MaxRecentReports != -1)
					ctrl.Data = us.MaxRecentReports.ToString();

				//Max. number of days with visit reports
				ctrl = aView.FindControl("edtMaxHistory") as AlfaControl;
				if(ctrl != null && us.MaxBackDatedVisitReports != -1)
					ctrl.Data = us.MaxBackDatedVisitReports.ToString();

				//Multiculture dataset
				AlfaMMCultureArray cArr = Cntx.ModelSource.MultiCultureManager.MMCultures;
				dsCultures = Cntx.CreateDataSet();
				dsCultures.AddColumn("Name", AlfaValueType.String);
				// One row is added per culture, in the same order as cArr, so row index i and
				// culture index i coincide. OnExitView relies on this to map the selected row back
				// to a BaseCulture.
				for(int i = 0; i < cArr.Count; i++)
				{
					string cName = cArr[i].DisplayName;
					dsCultures.AddEmptyRow();
					dsCultures.PutValue(dsCultures.Count - 1, "Name", cName);

					// Matching is on BaseCulture, while the row shows DisplayName.
					if(cArr[i].BaseCulture == us.DefaultCulture)
						dsCultures.Select(i, true);
				}

				//Validate object dataset
				arr = new AlfaStrArray("Default,Yes,No", ',');
				dsValidate = Cntx.CreateStringDataSet(arr, false, false, false);
				CommonUtil.TranslateMMDataSet(dsValidate);
				// Rows 0, 1 and 2 stand for Default, Yes and No. OnExitView maps the selected
				// index back in the same order, so the source string and the exit switch must
				// change together.
				if(us.ValidateObjectsByAccess == ValidateObjectsByAccess.Default)
					dsValidate.Select(0, true);
				else if(us.ValidateObjectsByAccess == ValidateObjectsByAccess.Yes)
					dsValidate.Select(1, true);
				else if(us.ValidateObjectsByAccess == ValidateObjectsByAccess.No)
					dsValidate.Select(2, true);

				//Filter summary dataset
				arr = new AlfaStrArray("Default,Yes,No", ',');
				dsSummary = Cntx.CreateStringDataSet(arr, false, false, false);
				CommonUtil.TranslateMMDataSet(dsSummary);
				if(us.IncludeFilterSummary == IncludeFilterSummary.Default)
					dsSummary.Select(0, true);
				else if(us.IncludeFilterSummary == IncludeFilterSummary.Yes)
					dsSummary.Select(1, true);
				else if(us.IncludeFilterSummary == IncludeFilterSummary.No)
					dsSummary.Select(2, true);

				//Set up Workflow Gui version
				arr = new AlfaStrArray("Default,My Workflow Activities,Workflow Activities Explorer", ',');
				dsWFGui = Cntx.CreateStringDataSet(arr, false, false, false);
				CommonUtil.TranslateMMDataSet(dsWFGui);
				// Index 1 is Version_1 and index 2 is Version_2, mirroring the switch in
				// OnExitView.
				if(us.WFGuiVersion == WFGuiVersion.Default)
					dsWFGui.Select(0, true);
				else if(us.WFGuiVersion == WFGuiVersion.Version_1)
					dsWFGui.Select(1, true);
				else if(us.WFGuiVersion == WFGuiVersion.Version_2)
					dsWFGui.Select(2, true);


				//Set up Collaboration option
				arr = new AlfaStrArray("Default,Yes,No", ',');
				dsCollaboration = Cntx.CreateStringDataSet(arr, false, false, false);
				CommonUtil.TranslateMMDataSet(dsCollaboration);
				// Uses the same Default, Yes, No index order as the exit switch for
				// cmbCollaboration.
				if(us.Collaboration == CollaborationMode.Default)
					dsCollaboration.Select(0, true);
				else if(us.Collaboration == CollaborationMode.Yes)
					dsCollaboration.Select(1, true);
				else if(us.Collaboration == CollaborationMode.No)
					dsCollaboration.Select(2, true);

				//Validate IFlow Dates
				ctrl = aView.FindControl("cbxValidateIFlowDates") as AlfaControl;
				if(ctrl != null)
				{
					if(us.ValidateIFlowDates)
						ctrl.Data = "True";
					else
						ctrl.Data = "False";
				}

				//Enable loading splash screen
				ctrl = aView.FindControl("cbxEnableSplashScreen") as AlfaControl;
				if(ctrl != null)
				{
					if(us.EnableSplashScreen)
						ctrl.Data = "True";
					else
						ctrl.Data = "False";
				}

				//Automated help
				ctrl = aView.FindControl("cbxEnableAutomatedHelp") as AlfaControl;
				if(ctrl != null)
				{
					if(us.EnableAutoHelp)
						ctrl.Data = "True";
					else
						ctrl.Data = "False";
				}

				//Enable help bot
				ctrl = aView.FindControl("cbxEnableFaqBot") as AlfaControl;
				if(ctrl != null)
				{
					if(us.EnableHelpBot)
						ctrl.Data = "True";
					else
						ctrl.Data = "False";
				}

				//Feedback Bot
				ctrl = aView.FindControl("cbxEnableFeedbackBot") as AlfaControl;
				if(ctrl != null)
				{
					if(us.EnableFeedbackBot)
						ctrl.Data = "True";
					else
						ctrl.Data = "False";
				}

				//PresentationServer polling
				ctrl = aView.FindControl("chkPolling") as AlfaControl;
				if(ctrl != null)
				{
					if(us.UseWebUIPolling)
						ctrl.Data = "True";
					else
						ctrl.Data = "False";
				}

				// Enable feedback check for the same view
				ctrl = aView.FindControl("cbxEnableFeedbackForView") as AlfaControl;
				if(ctrl != null)
				{
					if(us.EnableCheckFeedbackSameObject)
						ctrl.Data = "True";
					else
						ctrl.Data = "False";
				}

				ctrl = aView.FindControl("cbxCaptureTranslatableContentInCurrentUILanguage") as AlfaControl;
				if(ctrl != null)
				{
					if(us.CaptureTranslatableContentInCurrentUILanguage)
						ctrl.Data = "True";
					else
						ctrl.Data = "False";
				}

				//Enable animations
				ctrl = aView.FindControl("chkEnableAnimations") as AlfaControl;
				if(ctrl != null)
				{
					// Uses the same True/False string convention as the other checkboxes, written
					// as a conditional expression.
					ctrl.Data = us.AnimatedVisualizations ? "True" : "False";
				}

				//PowerPoint export formats
				dsPPTExport = ObjectPublication.PowerPointPublisher.CreatePPTFormatsDataset(this.Cntx, includeIMAExport: true, includeMCAExport: true);
				// Selected by passing the enum's integer value as text, for example "2" for a
				// format whose value is 2. OnExitView parses that text back to an int.
				dsPPTExport.Select(((int)us.PowerPointExportFormat).ToString(), true);

				// Returns null when aView is not an AlfaView, and the sort order control then gets
				// no data.
				dsWFS_ExplorerSortModes = CreateSortModesDataSet(aView as AlfaView);

				// A direct cast is used here, so a found control of another type raises an
				// exception that the catch below reports as a view error.
				ctrl = (AlfaControl)aView.FindControl("chkGroupByWFTemplateCaption");
				if(ctrl != null)
				{
					if(us.WFS_Explorer_GroupByWFTCaption)
						ctrl.Data = "True";
					else
						ctrl.Data = "False";
				}

				ctrl = (AlfaControl)aView.FindControl("chkMoveToNextOpenActivity");
				if(ctrl != null)
				{
					if(us.WFS_MoveToNextOpenActivity)
						ctrl.Data = "True";
					else
						ctrl.Data = "False";
				}
			}
			catch(Exception ex)
			{
				// Any failure stops the remaining setup and is reported through the view's error
				// state, so fields assigned after the failing step stay null.
				aView.ErrorState.Set(ex, AppError.Error);
			}
		}

		[AlfaMethod("EditorHandler", "OnGetControlData")]
		public virtual void OnGetProfiles(IAlfaView aView, IAlfaControl aCtrl)
		{
			try
			{
				// A fresh copy is given to the control, so the cached dsProfiles keeps its initial
				// selection. OnExitView reads the choice from the control's own DataSet instead.
				aCtrl.DataSet = Cntx.CreateDataSet();
				aCtrl.DataSet.CopyFrom(dsProfiles);
			}
			catch(Exception ex)
			{
				aView.ErrorState.Set(ex, AppError.Error);
			}
		}

		[AlfaMethod("EditorHandler", "OnGetControlData")]
		public virtual void OnGetBookmarkTypes(IAlfaView aView, IAlfaControl aCtrl)
		{
			try
			{
				aCtrl.DataSet = Cntx.CreateDataSet();
				aCtrl.DataSet.CopyFrom(dsBmkTypes);
			}
			catch(Exception ex)
			{
				aView.ErrorState.Set(ex, AppError.Error);
			}
		}

		[AlfaMethod("EditorHandler", "OnGetControlData")]
		public virtual void OnGetCultures(IAlfaView aView, IAlfaControl aCtrl)
		{
			try
			{
				// The shared instance is handed over, so the culture selection is read from
				// dsCultures on exit.
				aCtrl.DataSet = dsCultures;
			}
			catch(Exception ex)
			{
				aView.ErrorState.Set(ex, AppError.Error);
			}
		}

		[AlfaMethod("EditorHandler", "OnGetControlData")]
		public virtual void OnGetValidate(IAlfaView aView, IAlfaControl aCtrl)
		{
			try
			{
				aCtrl.DataSet = Cntx.CreateDataSet();
				aCtrl.DataSet.CopyFrom(dsValidate);
			}
			catch(Exception ex)
			{
				aView.ErrorState.Set(ex, AppError.Error);
			}
		}

		[AlfaMethod("EditorHandler", "OnGetControlData")]
		public virtual void OnGetFilterSummary(IAlfaView aView, IAlfaControl aCtrl)
		{
			try
			{
				aCtrl.DataSet = Cntx.CreateDataSet();
				aCtrl.DataSet.CopyFrom(dsSummary);
			}
			catch(Exception ex)
			{
				aView.ErrorState.Set(ex, AppError.Error);
			}
		}

		[AlfaMethod("EditorHandler", "OnGetControlData")]
		public virtual void OnGetCollaboration(IAlfaView aView, IAlfaControl aCtrl)
		{
			try
			{
				aCtrl.DataSet = Cntx.CreateDataSet();
				aCtrl.DataSet.CopyFrom(dsCollaboration);
			}
			catch(Exception ex)
			{
				aView.ErrorState.Set(ex, AppError.Error);
			}
		}

		[AlfaMethod("EditorHandler", "OnGetControlData")]
		public virtual void OnGetWFGui(IAlfaView aView, IAlfaControl aCtrl)
		{
			try
			{
				aCtrl.DataSet = Cntx.CreateDataSet();
				aCtrl.DataSet.CopyFrom(dsWFGui);
			}
			catch(Exception ex)
			{
				aView.ErrorState.Set(ex, AppError.Error);
			}
		}

		[AlfaMethod("EditorHandler", "OnGetControlData")]
		public virtual void OnGetPPTExports(IAlfaView aView, IAlfaControl aCtrl)
		{
			try
			{
				// The cached dataset itself is handed over, so selections made in the control
				// happen on dsPPTExport.
				aCtrl.DataSet = this.dsPPTExport;
			}
			catch(Exception ex)
			{
				aView.ErrorState.Set(ex, AppError.Error);
			}
		}

		#region SortMode
		/// <summary>
		/// Builds a one-column dataset with three rows, ByStepName, ByRemainDays and ByObject, and
		/// selects the row matching the user's current sort mode. Returns null when no AlfaView is
		/// passed. Exceptions during building are swallowed, so the caller may receive a partly
		/// built dataset.
		/// </summary>
		private AlfaDataSet CreateSortModesDataSet(AlfaView aView)
		{
			AlfaDataSet ds = null;

			if(aView == null)
				return ds;

			try
			{
				ds = new AlfaDataSet();
				ds.AddColumn("Name", AlfaValueType.String);
				ds.CreateDefaultInfo();

				AlfaValue val = new AlfaStrValue("ByStepName", WFS_ExplorerHandler.ByStepName);
				ds.AddEmptyRow().Values[0].Set(val);

				val = new AlfaStrValue("ByRemainDays", WFS_ExplorerHandler.ByRemainDays);
				ds.AddEmptyRow().Values[0].Set(val);

				val = new AlfaStrValue("ByObject", WFS_ExplorerHandler.ByObject);
				ds.AddEmptyRow().Values[0].Set(val);

				// Selection uses the enum member name, for example ByObject, so row names must
				// match WFS_Explorer_SortModes members. OnExitView parses the selected row back
				// with Enum.TryParse.
				ds.Select(us.WFS_Explorer_SortMode.ToString(), true);
			}
			catch(Exception)
			{
			}

			return ds;
		}

		[AlfaMethod("EditorHandler", "OnGetControlData")]
		public virtual void OnGetSortMode(IAlfaView aView, IAlfaControl aCtrl)
		{
			try
			{
				// The cached instance is handed over, so the control's selection lands on
				// dsWFS_ExplorerSortModes.
				aCtrl.DataSet = dsWFS_ExplorerSortModes;
			}
			catch(Exception ex)
			{
				aView.ErrorState.Set(ex, AppError.Error);
			}
		}
		#endregion

		/// <summary>
		/// Load the default user settings, keeping the current references.
		/// </summary>
		/// <param name="aView"></param>
		private void LoadDefaultsFromXml(IAlfaView aView)
		{
			// Both references are read before us is replaced, so the defaults object ends up
			// carrying the same UserRef and Reference as the settings being edited.
			AlfaReference oldSettingsRef = us.UserRef;
			AlfaReference oldRef = us.Reference;
			// Every other value comes from the defaults. OnExitView then overwrites only the
			// values whose controls it finds.
			AlfaUserSettings defaultSettings = AlfaUserSettings.GetDefaultUserSettings(Cntx.ModelSource);
			us = defaultSettings;
			us.Reference = oldRef;
			us.UserRef = oldSettingsRef;
		}

		[AlfaMethod("EditorHandler", "OnExitView")]
		public void OnExitView(IAlfaView aView, Boolean bRes)
		{

			// When bRes is false, nothing is read or saved.
			if(!bRes)
				return;

			try
			{
				//Load default user settings.
				LoadDefaultsFromXml(aView);

				//Set user's default culture
				if(dsCultures != null)
				{
					// Selection is read from dsCultures because OnGetCultures handed that same
					// instance to the control. The index is bounds-checked against the culture
					// list, and without a valid selection the default culture stays.
					AlfaIntArray selCultures = dsCultures.SelectedIndexes;
					AlfaMMCultureArray cultures = Cntx.ModelSource.MultiCultureManager.MMCultures;
					if(selCultures.Count > 0 && selCultures[0] >= 0 && selCultures[0] < cultures.Count)
						us.DefaultCulture = cultures[selCultures[0]].BaseCulture;
				}

				//Set user's default profile
				AlfaControl ctrl = aView.FindControl("cmbProfile") as AlfaControl;
				if(ctrl != null)
				{
					// The control's own DataSet copy holds the selection, and the first selected
					// row's first column is the profile name.
					AlfaIntArray arr = ctrl.DataSet.SelectedIndexes;
					if(arr.Count > 0)
					{
						string wkpName = ctrl.DataSet[arr[0]].GetString(0);
						us.DefaultProfile = wkpName;
					}
				}

				//Bookmark type
				ctrl = aView.FindControl("rbgBookmarkType") as AlfaControl;
				if(ctrl != null)
				{
					AlfaIntArray arr = ctrl.DataSet.SelectedIndexes;
					// With no selection the bookmark view falls back to Icons, not Details.
					if(arr.Count > 0 && arr[0] == 0)
						us.BookmarkDesktopViewType = BookmarkDesktopViewType.Details;
					else
						us.BookmarkDesktopViewType = BookmarkDesktopViewType.Icons;
				}

				//Include retired i.e. expired or inactive elements
				ctrl = aView.FindControl("cbxShowRetiredObjects") as AlfaControl;
				if(ctrl != null)
				{
					// Only a case-insensitive "true" counts as checked. Any other text, including
					// an empty string, saves false.
					if(ctrl.Data.Equals("true", StringComparison.InvariantCultureIgnoreCase))
						us.ShowRetiredObjects = true;
					else
						us.ShowRetiredObjects = false;
				}

				//Show empty profile text values
				ctrl = aView.FindControl("cbxShowEmptyValues") as AlfaControl;
				if(ctrl != null)
				{
					if(ctrl.Data.Equals("true", StringComparison.InvariantCultureIgnoreCase))
						us.ShowEmptyProfileValues = true;
					else
						us.ShowEmptyProfileValues = false;
				}

				//Show print dialog
				ctrl = aView.FindControl("cbxShowDialogWhenPrintingDatasets") as AlfaControl;
				if(ctrl != null)
				{
					if(ctrl.Data.Equals("true", StringComparison.InvariantCultureIgnoreCase))
						us.ShowDialogWhenPrintingDatasets = true;
					else
						us.ShowDialogWhenPrintingDatasets = false;
				}

				//Max. dataset cell text length
				ctrl = aView.FindControl("edtDsCharNumber") as AlfaControl;
				if(ctrl != null)
				{
					// A blank box stores -1. Text that int.TryParse rejects, such as "12a",
					// throws, which skips the remaining steps and the save.
					if(ctrl.Data.Trim() == "")
						us.MaxTextLenDsCells = -1;
					else
					{
						int val = -1;
						if(int.TryParse(ctrl.Data, out val))
							us.MaxTextLenDsCells = val;
						else
							throw new AlfaSolutionException(Tr.Translate("Invalid input for Max. Dataset Cell Text Length. You must enter an integer or leave the value undefined."));
					}
				}

				//Field that countsdown to the session expiration
				ctrl = aView.FindControl("edtCountdown") as AlfaControl;
				if(ctrl != null)
				{
					// A blank box means 60. Values below 10 are rejected, so 9 or any negative
					// number throws while 10 is accepted.
					if(ctrl.Data.Trim() == "")
						us.SessExpCoundown = 60;
					else
					{
						int val = -1;
						if(int.TryParse(ctrl.Data, out val))
						{
							if(val < 10)
							{
								throw new AlfaSolutionException(Tr.Translate("Invalid input for Session Expiration Countdown. You must enter an integer which is not less than 10 or leave value undefined."));
							}
							us.SessExpCoundown = val;
						}
						else
							throw new AlfaSolutionException(Tr.Translate("Invalid input for Session Expiration Countdown. You must enter an integer which is not less than 10 or leave value undefined."));
					}
				}

				// The upper limits for the three recent-item fields come from this config. When it
				// has no anLastVisitedReportsConfig, all three settings keep their defaults.
				PresentationUsageConfig config = new PresentationUsageConfig(this.Cntx);
				config.ReadConfig();

				if(config.anLastVisitedReportsConfig != null)
				{
					//Max. number of recent objects
					ctrl = aView.FindControl("edtMaxRecentObjects") as AlfaControl;
					int maxValue = config.anLastVisitedReportsConfig.MaxNumberofObjects;
					// currentValue is -1 for a missing or blank control, and only values above
					// zero are stored. So blank, 0 and negative input all save 0. With a limit of
					// 20, 15 saves 15 and 25 throws.
					RecentItemsSettings(ctrl, maxValue, out int currentValue);

					us.MaxRecentObjects = 0;
					if(currentValue > 0)
						us.MaxRecentObjects = currentValue;

					//Max. number of recent reports
					ctrl = aView.FindControl("edtMaxRecentReports") as AlfaControl;
					maxValue = config.anLastVisitedReportsConfig.MaxNumberofReports;
					RecentItemsSettings(ctrl, maxValue, out currentValue);

					us.MaxRecentReports = 0;
					if(currentValue > 0)
						us.MaxRecentReports = currentValue;

					//Max. number of history days
					ctrl = aView.FindControl("edtMaxHistory") as AlfaControl;
					maxValue = config.anLastVisitedReportsConfig.MaxHistoryPeriodDays;
					RecentItemsSettings(ctrl, maxValue, out currentValue);

					us.MaxBackDatedVisitReports = 0;
					if(currentValue > 0)
						us.MaxBackDatedVisitReports = currentValue;
				}

				//Set user's preference for validating objects by access
				ctrl = aView.FindControl("cmbExecuteValidation") as AlfaControl;
				if(ctrl != null)
				{
					AlfaIntArray arr = ctrl.DataSet.SelectedIndexes;
					if(arr.Count > 0)
					{
						// Indexes follow the Default, Yes, No row order built in OnEnterView. An
						// index outside 0 to 2 leaves the default value.
						switch(arr[0])
						{
							case 0: us.ValidateObjectsByAccess = ValidateObjectsByAccess.Default; break;
							case 1: us.ValidateObjectsByAccess = ValidateObjectsByAccess.Yes; break;
							case 2: us.ValidateObjectsByAccess = ValidateObjectsByAccess.No; break;
						}
					}
				}

				//Set user's preference for including a filter summary in object listings
				ctrl = aView.FindControl("cmbSummary") as AlfaControl;
				if(ctrl != null)
				{
					AlfaIntArray arr = ctrl.DataSet.SelectedIndexes;
					if(arr.Count > 0)
					{
						switch(arr[0])
						{
							case 0: us.IncludeFilterSummary = IncludeFilterSummary.Default; break;
							case 1: us.IncludeFilterSummary = IncludeFilterSummary.Yes; break;
							case 2: us.IncludeFilterSummary = IncludeFilterSummary.No; break;
						}
					}
				}

				//Set user's preference for workflow's gui version
				ctrl = aView.FindControl("cmbWorkflowGui") as AlfaControl;
				if(ctrl != null)
				{
					AlfaIntArray arr = ctrl.DataSet.SelectedIndexes;
					if(arr.Count > 0)
					{
						switch(arr[0])
						{
							case 0: us.WFGuiVersion = WFGuiVersion.Default; break;
							case 1: us.WFGuiVersion = WFGuiVersion.Version_1; break;
							case 2: us.WFGuiVersion = WFGuiVersion.Version_2; break;
						}
					}
				}

				//Set user's preference for Collaboration
				ctrl = aView.FindControl("cmbCollaboration") as AlfaControl;
				if(ctrl != null)
				{
					AlfaIntArray arr = ctrl.DataSet.SelectedIndexes;
					if(arr.Count > 0)
					{
						switch(arr[0])
						{
							case 0: us.Collaboration = CollaborationMode.Default; break;
							case 1: us.Collaboration = CollaborationMode.Yes; break;
							case 2: us.Collaboration = CollaborationMode.No; break;
						}
					}
				}

				//Set user's sort order
				ctrl = aView.FindControl("cmbSortOrder") as AlfaControl;
				if(ctrl != null)
				{
					AlfaIntArray arr = ctrl.DataSet.SelectedIndexes;
					// ByRemainDays applies only when nothing is selected. If TryParse runs and
					// fails, .NET sets the out value to the enum's zero value, and that is what
					// gets saved.
					WFS_Explorer_SortModes selectedSortMode = WFS_Explorer_SortModes.ByRemainDays;
					if(arr.Count > 0)
					{
						Enum.TryParse<WFS_Explorer_SortModes>(ctrl.DataSet[arr[0]].GetString(0), true, out selectedSortMode);
					}
					us.WFS_Explorer_SortMode = selectedSortMode;
				}

				//Move to next open activity
				ctrl = aView.FindControl("chkMoveToNextOpenActivity") as AlfaControl;
				if(ctrl != null)
				{
					if(ctrl.Data.Equals("true", StringComparison.InvariantCultureIgnoreCase))
						us.WFS_MoveToNextOpenActivity = true;
					else
						us.WFS_MoveToNextOpenActivity = false;
				}

				//Group By Template Caption
				ctrl = aView.FindControl("chkGroupByWFTemplateCaption") as AlfaControl;
				if(ctrl != null)
				{
					if(ctrl.Data.Equals("true", StringComparison.InvariantCultureIgnoreCase))
						us.WFS_Explorer_GroupByWFTCaption = true;
					else
						us.WFS_Explorer_GroupByWFTCaption = false;
				}

				//Validate Iflows
				ctrl = aView.FindControl("cbxValidateIFlowDates") as AlfaControl;
				if(ctrl != null)
				{
					if(ctrl.Data.Equals("true", StringComparison.InvariantCultureIgnoreCase))
						us.ValidateIFlowDates = true;
					else
						us.ValidateIFlowDates = false;
				}

				//Enable loading splash screen
				ctrl = aView.FindControl("cbxEnableSplashScreen") as AlfaControl;
				if(ctrl != null)
				{
					if(ctrl.Data.Equals("true", StringComparison.InvariantCultureIgnoreCase))
						us.EnableSplashScreen = true;
					else
						us.EnableSplashScreen = false;
				}

				ctrl = aView.FindControl("cbxCaptureTranslatableContentInCurrentUILanguage") as AlfaControl;
				if(ctrl != null)
				{
					if(ctrl.Data.Equals("true", StringComparison.InvariantCultureIgnoreCase))
						us.CaptureTranslatableContentInCurrentUILanguage = true;
					else
						us.CaptureTranslatableContentInCurrentUILanguage = false;
				}

				//Automated help
				ctrl = aView.FindControl("cbxEnableAutomatedHelp") as AlfaControl;
				if(ctrl != null)
				{
					if(ctrl.Data.Equals("true", StringComparison.InvariantCultureIgnoreCase))
						us.EnableAutoHelp = true;
					else
						us.EnableAutoHelp = false;
				}

				//Feedback Bot
				ctrl = aView.FindControl("cbxEnableFeedbackBot") as AlfaControl;
				if(ctrl != null)
				{
					if(ctrl.Data.Equals("true", StringComparison.InvariantCultureIgnoreCase))
						us.EnableFeedbackBot = true;
					else
						us.EnableFeedbackBot = false;
				}

				//PresentationServer polling
				ctrl = aView.FindControl("chkPolling") as AlfaControl;
				if(ctrl != null)
				{
					if(ctrl.Data.Equals("true", StringComparison.InvariantCultureIgnoreCase))
						us.UseWebUIPolling = true;
					else
						us.UseWebUIPolling = false;
				}

				// Enable feedback check for the same view
				ctrl = aView.FindControl("cbxEnableFeedbackForView") as AlfaControl;
				if(ctrl != null)
				{
					if(ctrl.Data.Equals("true", StringComparison.InvariantCultureIgnoreCase))
						us.EnableCheckFeedbackSameObject = true;
					else
						us.EnableCheckFeedbackSameObject = false;
				}

				// Enable HelpBot
				ctrl = aView.FindControl("cbxEnableFaqBot") as AlfaControl;
				if(ctrl != null)
				{
					if(ctrl.Data.Equals("true", StringComparison.InvariantCultureIgnoreCase))
						us.EnableHelpBot = true;
					else
						us.EnableHelpBot = false;
				}

				//PowerPoint export format
				PrideRen.AlfaControl cmbPPTExport = aView.FindControl("cmbPPTExport") as PrideRen.AlfaControl;
				if(cmbPPTExport != null)
				{
					AlfaIntArray arr = cmbPPTExport.DataSet.SelectedIndexes;
					// The row's first column must parse as an int, which is then cast directly to
					// PowerPointExportFormat. Text that does not parse leaves the default format.
					if(arr.Count > 0 && int.TryParse(cmbPPTExport.DataSet[arr[0]].GetString(0), out int newValue))
					{
						us.PowerPointExportFormat = (PowerPointExportFormat)newValue;
					}
				}

				AlfaControl chkEnableAnimations = aView.FindControl("chkEnableAnimations") as AlfaControl;
				if(chkEnableAnimations != null)
				{
					us.AnimatedVisualizations = chkEnableAnimations.Data.Equals("true", StringComparison.InvariantCultureIgnoreCase);
				}

				// Persist changes.
				if(!user.Reference.IsEmpty)
				{
					Cntx.ModelSource.ChangeUserSettings(us);
				}
			}
			catch(Exception ex)
			{
				// Validation exceptions from the numeric fields land here and are shown as view
				// errors. ChangeUserSettings is not reached, so nothing is saved, although us
				// already holds the partly rebuilt values.
				aView.ErrorState.Set(ex, AppError.Error);
			}
		}

		/// <summary>
		/// Checks one recent-items edit box against maxValue and returns the parsed value in
		/// currentValue, or -1 when the control is missing or blank. Text that is not an integer,
		/// or that exceeds maxValue, throws with a message naming the control's caption and the
		/// limit. There is no lower bound here, and callers store values of zero or below as 0.
		/// </summary>
		private void RecentItemsSettings(PrideRen.AlfaControl control, int maxValue, out int currentValue)
		{
			currentValue = -1;

			if(control == null)
				return;

			// Built before the blank check so that both failure paths share the same translated
			// text.
			var msg = string.Format(Tr.Translate("Invalid input for {0}. You must enter an integer which is not greater than {1} or leave the value undefined."), control.Caption, maxValue);

			if(control.Data.Trim() == "")
				return;

			if(int.TryParse(control.Data, out int value))
			{
				// The limit is inclusive: with maxValue 50, 50 passes and 51 throws.
				if(value > maxValue)
				{
					throw new AlfaSolutionException(msg);
				}
				else
				{
					currentValue = value;
				}
			}
			else
				throw new AlfaSolutionException(msg);
		}
	}
}
