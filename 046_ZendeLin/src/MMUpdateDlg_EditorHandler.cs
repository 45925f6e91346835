/*
 * Collects the options for a metamodel update taken from the master database and records it as a
 * pending update history entry. OnEnterView opens the master model source, scans its reference
 * data and fills the guide page dataset. When the master update mode is CompleteUpdates, it also
 * forces every save and remove option on and locks those controls. The data handlers then supply
 * datasets for tags, reference data types, reference data and assemblies, keeping most of them in
 * fields so the user's selections survive until exit. OnEnterView has to run first, because the
 * other handlers use masterMS, view, gpDataSet and refDataCollection. On a confirmed exit,
 * OnExitView turns control values into mmInfo and updateInfo, attaches the checked guide pages,
 * reference data and selected assemblies, then creates the history entry.
 */
using System;
using System.Collections.Generic;
using System.Text;
using QuanoLix;
using AlfaCore;
using MibeNor;
using PrideRen;
using System.IO;
using AlfaCore.ReferenceData;


namespace ZendeLin
{
	/// <summary>
	/// Design module
	/// </summary>
	[AlfaClass("EditorHandler")]
	public class MMUpdateDlg_EditorHandler : AlfaExecutable
	{
		/// <summary>
		/// Set in OnEnterView; OnGetReferenceData uses it to find the "cmbRefDataType" combo.
		/// </summary>
		AlfaView view;
		/// <summary>
		/// Metamodel that becomes updateInfo.MetaModel; outside the Deployment creation type it is
		/// rebuilt from the master in OnExitView.
		/// </summary>
		AlfaMetaModel mm;
		/// <summary>
		/// Created on the first confirmed exit and reused after that.
		/// </summary>
		AlfaMetaModelInfo mmInfo = null;
		/// <summary>
		/// Master model source opened in OnEnterView; tags, assemblies, guide pages, reference data
		/// and collation are all read from it.
		/// </summary>
		AlfaModelSource masterMS = null;
		/// <summary>
		/// OnEnterView overwrites this with FromMaster; OnExitView checks it against Deployment to
		/// choose between filtering a new metamodel and patching the existing one.
		/// </summary>
		AlfaMMUpdateInfo.CreationTypes _createType = AlfaMMUpdateInfo.CreationTypes.Common;
		AlfaMMUpdateInfo.Modes _mode;
		/// <summary>
		/// Taken from the alias. CompleteUpdates locks and preselects everything, while
		/// SelectiveUpdates enables tag filtering.
		/// </summary>
		MasterUpdateModes _masterUpdateMode;

		/// <summary>
		/// Scans the master's reference data; OnExitView copies every object it returns into the
		/// metamodel.
		/// </summary>
		ReferenceDataManager refDataManager;
		/// <summary>
		/// Selectable view over refDataManager, switched by type; the check buttons change it and
		/// ApplySelection pushes the result back.
		/// </summary>
		ReferenceDataCollection refDataCollection;

		/// <summary>
		/// Result of a confirmed exit, handed to CreateUpdateConfigHistoryEntry.
		/// </summary>
		public AlfaMMUpdateInfo updateInfo;
		/// <summary>
		/// Kept so the checkbox edits made in the grid are still there when OnExitView reads the
		/// "Checked" column.
		/// </summary>
		AlfaDataSet gpDataSet;
		/// <summary>
		/// Null until the assembly grid is first requested; OnExitView skips assemblies while it is
		/// still null.
		/// </summary>
		AlfaDataSet asmDataSet = null;
		AlfaDataSet tagDataSet = null;


		/// <summary>
		/// No control backs this value; it becomes true only in CompleteUpdates and ends up as
		/// ContainsEnvOptions.
		/// </summary>
		bool bSaveEnv;
		/// <summary>
		/// Both flags are read from the view's base reference on entry and copied unchanged into
		/// updateInfo.
		/// </summary>
		bool bIgnoreCaseSensitivity;
		bool bIgnoreConfigCulture;

		/// <summary>
		/// OnEnterView - opens the master database and prepares the dialog controls and datasets
		/// </summary>
		[AlfaMethod("EditorHandler", "OnEnterView")]
		public void OnEnterView(IAlfaView aView)
		{
			bSaveEnv = false;
			masterMS = AlfaModelSource.OpenMasterDatabase(Cntx.ModelSource.MasterAlias, Cntx.ModelSource.ServiceProvider);
			view = aView as AlfaView;
			this._createType = AlfaMMUpdateInfo.CreationTypes.FromMaster;
			_mode = AlfaMMUpdateInfo.Modes.Configuration;
			_masterUpdateMode = Cntx.ModelSource.Alias.MasterUpdateMode;

			bIgnoreCaseSensitivity = Cntx.GetBoolValue(aView.BaseReference, "IgnoreCaseSensitivity");
			bIgnoreConfigCulture = Cntx.GetBoolValue(aView.BaseReference, "IgnoreConfigCulture");
			
			// Rescan runs before the collection is built, so the collection sees the current
			// master data.
			refDataManager = new ReferenceDataManager(masterMS);
			refDataManager.Rescan();
			refDataCollection = new ReferenceDataCollection(refDataManager);


			// A complete update must carry everything. Each option is therefore set to "True" and
			// disabled, the tag selector is hidden, and TagsToRemove cannot be edited.
			if (_masterUpdateMode == MasterUpdateModes.CompleteUpdates)
			{
				view.SetControlVisible("TagsToUpdate", false);

				view.SetControlValue("RemoveGuidePages", Boolean.TrueString);
				view.SetControlEnabled("RemoveGuidePages", false);
				view.SetControlValue("SaveConfig", Boolean.TrueString);
				view.SetControlEnabled("SaveConfig", false);
				view.SetControlValue("SaveDiagrams", Boolean.TrueString);
				view.SetControlEnabled("SaveDiagrams", false);
				view.SetControlValue("SaveReports", Boolean.TrueString);
				view.SetControlEnabled("SaveReports", false);
				view.SetControlValue("SavePubs", Boolean.TrueString);
				view.SetControlEnabled("SavePubs", false);
				view.SetControlValue("SaveWF", Boolean.TrueString);
				view.SetControlEnabled("SaveWF", false);
				view.SetControlValue("AutoMigrateWF", Boolean.TrueString);
				view.SetControlEnabled("AutoMigrateWF", false);
				view.SetControlValue("SaveAdif", Boolean.TrueString);
				view.SetControlEnabled("SaveAdif", false);
				view.SetControlValue("SaveEvents", Boolean.TrueString);
				view.SetControlEnabled("SaveEvents", false);
				view.SetControlValue("SaveDataWorkbenches", Boolean.TrueString);
				view.SetControlEnabled("SaveDataWorkbenches", false);
				view.SetControlValue("SaveDbViews", Boolean.TrueString);
				view.SetControlEnabled("SaveDbViews", false);
				view.SetControlValue("SaveIcons", Boolean.TrueString);
				view.SetControlEnabled("SaveIcons", false);
				view.SetControlValue("SaveCultures", Boolean.TrueString);
				view.SetControlEnabled("SaveCultures", false);

				// This is the only place that turns environment options on.
				bSaveEnv = true;

				view.SetControlValue("SaveVocs", Boolean.TrueString);
				view.SetControlEnabled("SaveVocs", false);
				view.SetControlValue("RemoveConfig", Boolean.TrueString);
				view.SetControlEnabled("RemoveConfig", false);
				view.SetControlEnabled("TagsToRemove", false);
			}


			// Only developers may change whether all assemblies are removed.
			if (!Cntx.ModelSource.ExpandManager.IsDeveloper)
				view.SetControlEnabled("RemoveAssemblies", false);

			// In complete mode the Save column is read-only and every row starts checked. Each row
			// keeps its page or view object in Tag, which OnExitView uses to tell views from
			// pages.
			gpDataSet = CreateGPDataset(Cntx, _masterUpdateMode == MasterUpdateModes.CompleteUpdates);
			GPProject p = GPProject.GetProjectForTopMenu(masterMS);
			bool bChecked = _masterUpdateMode == MasterUpdateModes.CompleteUpdates;
			for (int i = 0; i < p.StartPages.Count; i++)
			{
				GPStartPage page = p.StartPages[i];
				AddStartPageToDataset(gpDataSet, page, bChecked);
			}
			for (int i = 0; i < p.StartViews.Count; i++)
			{
				GPStartView startView = p.StartViews[i];
				AddStartPageToDataset(gpDataSet, startView, bChecked);
			}

		}

		/// <summary>
		/// OnGetGuidePages - gets the guide pages dataset
		/// </summary>
		[AlfaMethod("EditorHandler", "OnGetPresentationData")]
		public void OnGetGuidePages(AlfaPresentationDataSet anObject)
		{
			try
			{
				// Returns the dataset built in OnEnterView rather than a new one, so check states
				// persist between requests.
				anObject.DataSet = gpDataSet;
			}
			catch (System.Exception e)
			{
				anObject.ErrorState.Set(e, AppError.Error);
			}
		}
		/// <summary>
		/// OnGetMMTags - gets the tags for the files that will be updated in the repository  
		/// </summary>
		/// <param name="aView"></param>
		/// <param name="aCtrl"></param>
		[AlfaMethod("EditorHandler", "OnGetControlData")]
		public void OnGetMMTags(IAlfaView aView, IAlfaControl aCtrl)
		{
			try
			{
				// Read tags only once
				if (tagDataSet == null)
				{
					tagDataSet = Cntx.CreateDataSet("Name", "");
					AlfaStrArray arr = new AlfaStrArray();
					AlfaMMDesignManager.RescanTags(masterMS, arr);
					for (int i = 0; i < arr.Count; i++)
					{
						// The tag name is both the row value and the Tag. All rows start selected
						// in complete mode.
						AlfaDataSetRow r = tagDataSet.AddRow(arr[i]);
						r.Tag = arr[i];
						r.IsSelected = _masterUpdateMode == MasterUpdateModes.CompleteUpdates;
					}
				}

				// Tags can be picked only in SelectiveUpdates; in other modes the list is shown
				// read-only.
				aCtrl.Enabled = _masterUpdateMode == MasterUpdateModes.SelectiveUpdates;

				aCtrl.DataSet = tagDataSet;
			}
			catch (Exception e)
			{
				aView.ErrorState.Set(e, AppError.Error);
			}

		}

		/// <summary>
		/// OnGetReferenceData - get the reference data types to create a selector
		/// </summary>
		/// <param name="aView"></param>
		/// <param name="aCtrl"></param>
		[AlfaMethod("EditorHandler", "OnGetControlData")]
		public void OnGetReferenceDataTypes(IAlfaView aView, AlfaControl aCtrl)
		{
			try
			{
				// Rebuilt on every call with the first type preselected; each row's Tag holds the
				// enum value that OnGetReferenceData reads back.
				aCtrl.DataSet = Cntx.CreateDataSet("Name", "");
				List<NamedTObject<ReferenceDataCollection.Types>> enums = ReferenceDataCollection.GetItemsForSelector();
				for (int i = 0; i < enums.Count; i++)
				{
					AlfaDataSetRow r = aCtrl.DataSet.AddRow(enums[i].Name);
					r.Tag = enums[i].Object;
					r.IsSelected = (i == 0);
				}
			}
			catch (Exception e)
			{
				aView.ErrorState.Set(e, AppError.Error);
			}

		}
		
		/// <summary>
		/// OnGetReferenceData - get the reference data from the repository to obtain the reference data that will be updated
		/// </summary>
		/// <param name="anObject"></param>
		[AlfaMethod("EditorHandler", "OnGetPresentationData")]
		public void OnGetReferenceData(AlfaPresentationDataSet anObject)
		{
			try
			{
				// Falls back to Evaluation if the combo is missing or nothing is selected; when
				// several rows are selected, the last one wins.
				ReferenceDataCollection.Types eType = ReferenceDataCollection.Types.Evaluation;
				AlfaControl ctrl = view.FindControlByName("cmbRefDataType");
				if (ctrl != null)
				{
					for (int i = 0; i < ctrl.DataSet.Count; i++)
					{
						AlfaDataSetRow r = ctrl.DataSet[i];
						if (r.IsSelected)
							eType = (ReferenceDataCollection.Types)r.Tag;
					}
				}
				// Setting Current switches which type's rows CurrentDataSet exposes.
				refDataCollection.Current = eType;
				anObject.DataSet = refDataCollection.CurrentDataSet;
			}
			catch (Exception e)
			{
				anObject.ErrorState.Set(e, AppError.Error);
			}

		}

		/// <summary>
		/// OnGetPresentationData - gets assemblies from de repository and creates dataset
		/// </summary>
		/// <param name="anObject"></param>
		[AlfaMethod("EditorHandler", "OnGetPresentationData")]
		public void OnGetAssembliess(AlfaPresentationDataSet anObject)
		{
			try
			{
				if (asmDataSet == null)
				{

					// Built once; the master assembly list is read only on the first request.
					asmDataSet = masterMS.Context.CreateDataSet("", "");
					asmDataSet.AddColumn("Name", AlfaValueType.String, false);
					asmDataSet.AddColumn("LastModified", AlfaValueType.DateTime, false);

					asmDataSet.AddColumn("Upload", AlfaValueType.Boolean, false);
					{
						asmDataSet.Info = new AlfaDataSetInfo();
						asmDataSet.Info.CreateColInfo(Tr.Translate("Name"), asmDataSet.GetColIndex("Name"));
						asmDataSet.Info.CreateColInfo(Tr.Translate("Last Modified"), asmDataSet.GetColIndex("LastModified"));
						asmDataSet.Info.CreateColInfo(Tr.Translate("Upload"), asmDataSet.GetColIndex("Upload")).ReadOnly = false;
					}


					AlfaSql sql = new AlfaSql(AlfaAssemblyManager.CLASS_ALFA_ASSEMBLY, "NAME,DATE,BUFFER", "NAME,DATE");
					AlfaDataSet ds = masterMS.GetDataSet(sql);
					for (int i = 0; i < ds.Count; i++)
					{
						string name = ds.GetString(i, "NAME");
						DateTime dtModif = ds.GetDate(i, "DATE");
						AlfaBufferValue val = (AlfaBufferValue)ds.GetValue(i, "BUFFER");
						// Rows are added only for assemblies with a defined buffer. The raw bytes
						// go into Tag and Upload is left for the user to tick.
						if (val != null && val.Defined())
						{
							AlfaDataSetRow r = asmDataSet.AddEmptyRow();
							r.Tag = val.Datum;
							r.Values[asmDataSet.GetColIndex("Name")].Set(name);
							r.Values[asmDataSet.GetColIndex("LastModified")].Set(dtModif);
						}
					}
				}
				anObject.DataSet = asmDataSet;
			}
			catch (Exception e)
			{
				anObject.ErrorState.Set(e, AppError.Error);
			}

		}

		/// <summary>
		/// OnExecuteAction - execute buttons for multi check and uncheck rows  
		/// </summary>
		[AlfaMethod("EditorHandler", "OnExecuteAction")]
		public void OnExecuteAction(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
		{
			try
			{
				switch (anInfo.Name)
				{
					case "btnCheck":
						// Both buttons act on the reference data collection, not on the dataset
						// passed in.
						refDataCollection.SetCheckedRows(true);
						break;
					case "btnUncheck":
						refDataCollection.SetCheckedRows(false);
						break;

					case "btnCheckDepended":
						refDataCollection.CheckDepended();
						break;
				}
				// Set even for unknown action names, so the grid reloads and shows the changed
				// check states.
				anInfo.RescanAfterExecution = true;
			}

			catch (Exception e)
			{
				anObject.ErrorState.Set(e, AppError.Error);
			}
		}

		/// <summary>
		/// OnExitView - updates the configuration  
		/// </summary>
		[AlfaMethod("EditorHandler", "OnExitView")]
		public void OnExitView(IAlfaView aView, bool bRes)
		{
			// Runs only when the dialog is confirmed; cancelling or closing queues no update
			// entry.
			if (!bRes)
				return;
			// The handler runs only on a confirmed exit; cancelling queues nothing.
			if (mmInfo == null)
			{
				mmInfo = new AlfaMetaModelInfo();

			}
			string name = aView.GetControlValue("Name", true);
			string descr = aView.GetControlValue("Description", true);

			bool bSaveConfig;
			// TryParse leaves false when the control value is missing or not "True"/"False"; this
			// holds for every flag read below.
			Boolean.TryParse(aView.GetControlValue("SaveConfig", true), out bSaveConfig);

			bool bSaveReports;
			Boolean.TryParse(aView.GetControlValue("SaveReports", true), out bSaveReports);

			bool bSavePubs;
			Boolean.TryParse(aView.GetControlValue("SavePubs", true), out bSavePubs);
			bool bSaveWF;
			Boolean.TryParse(aView.GetControlValue("SaveWF", true), out bSaveWF);

			bool bSaveADIF;
			Boolean.TryParse(aView.GetControlValue("SaveAdif", true), out bSaveADIF);

			bool bSaveEvents;
			Boolean.TryParse(aView.GetControlValue("SaveEvents", true), out bSaveEvents);

			bool bSaveDW;
			Boolean.TryParse(aView.GetControlValue("SaveDataWorkbenches", true), out bSaveDW);
			bool bSaveIcons;
			Boolean.TryParse(aView.GetControlValue("SaveIcons", true), out bSaveIcons);
			bool bSaveDiagrams;
			Boolean.TryParse(aView.GetControlValue("SaveDiagrams", true), out bSaveDiagrams);
			bool bSaveDB;
			Boolean.TryParse(aView.GetControlValue("SaveDbViews", true), out bSaveDB);
			// Configuration mode always includes the class and presentation models. There
			// SaveConfig picks Config, or StandardAndConfig when unticked. In other modes the type
			// is Standard and SaveConfig decides whether those models are included.
			if (_createType != AlfaMMUpdateInfo.CreationTypes.Deployment)
			{
				if (_mode == AlfaMMUpdateInfo.Modes.Configuration)
				{
					if (bSaveConfig)
						mmInfo.Type = AlfaMetaModelInfo.Types.Config;
					else
						mmInfo.Type = AlfaMetaModelInfo.Types.StandardAndConfig;

					mmInfo.ContainsClassModel = true;
					mmInfo.ContainsPresentationModel = true;
				}
				else
				{
					mmInfo.Type = AlfaMetaModelInfo.Types.Standard;
					mmInfo.ContainsClassModel = bSaveConfig;
					mmInfo.ContainsPublications = bSavePubs;
					mmInfo.ContainsPresentationModel = bSaveConfig;
				}
				mmInfo.ContainsReports = bSaveReports;
				mmInfo.ContainsWorkflows = bSaveWF;
				mmInfo.ContainsADIFSchemes = bSaveADIF;
				mmInfo.ContainsEventTemplates = bSaveEvents;
				mmInfo.ContainsDataWorkbenches = bSaveDW;
				mmInfo.ContainsDiagrams = bSaveDiagrams;
				mmInfo.ContainsDbExtensions = bSaveDB;
				// Each selected tag is added to the filter, and the filter is created on first
				// use. If no tag is selected the filter is left as it was.
				if (_masterUpdateMode == MasterUpdateModes.SelectiveUpdates)
				{
					AlfaDataSet tags = aView.GetControlDataSet("TagsToUpdate");
					for (int i = 0; i < tags.Count; i++)
					{
						if (tags[i].IsSelected)
						{
							if (mmInfo.Filter == null)
								mmInfo.Filter = new IxviDexInfoFilter();

							mmInfo.Filter.Tags.Add(tags[i].Values[0].ToString());
						}
					}
				}
			}
			// Icons, cultures, environment options and vocabularies apply in both creation
			// branches.
			mmInfo.ContainsIcons = bSaveIcons;
			bool bSaveCultures;
			Boolean.TryParse(aView.GetControlValue("SaveCultures", true), out bSaveCultures);
			mmInfo.ContainsMultiCultures = bSaveCultures;
			mmInfo.ContainsEnvOptions = bSaveEnv;
			bool bSaveVoc;
			Boolean.TryParse(aView.GetControlValue("SaveVocs", true), out bSaveVoc);
			mmInfo.ContainsVocabularies = bSaveVoc;
			if (_createType != AlfaMMUpdateInfo.CreationTypes.Deployment)
			{
				// Built only after every Contains flag and the tag filter are set, since the
				// filtered metamodel depends on them.
				mm = AlfaMMDesignManager.GetFilteredMetaModel(masterMS, mmInfo, true);
			}
			else
			{
				// The Deployment branch keeps the existing mm and copies only environment options,
				// cultures and vocabularies into it from the master.
				if (mmInfo.ContainsEnvOptions)
				{
					mm.ModelSource.EnvOptions.Set(masterMS.EnvOptions);
				}
				if (mmInfo.ContainsMultiCultures)
				{
					mm.ModelSource.MultiCultureManager.Set(masterMS.MultiCultureManager);
				}
				if (mmInfo.ContainsVocabularies)
				{
					AlfaMMDesignManager.GetMMVocs(masterMS, mm, mmInfo);
				}
			}
			updateInfo = new AlfaMMUpdateInfo(_mode, mmInfo, null);
			updateInfo.MetaModel = mm;
			updateInfo.Name = name;
			updateInfo.Description = descr;
			updateInfo.Mode = AlfaMMUpdateInfo.Modes.Configuration;
			updateInfo.CreationType = this._createType;
			updateInfo.IgnoreCaseSensitivity = bIgnoreCaseSensitivity;
			updateInfo.IgnoreConfigCulure = bIgnoreConfigCulture;

			// Set CaseSensitivity of master database
			if (masterMS != null && masterMS.DB != null)
			{
				// Item2 of the master's collation result is stored as CaseSensitive; this is
				// skipped when there is no database.
				updateInfo.CaseSensitive = masterMS.DB.GetDatabaseCollation().Item2;
			}

			bool boObj;
			Boolean.TryParse(aView.GetControlValue("RemoveConfig", true), out boObj);
			updateInfo.RemoveConfig = boObj;

			try
			{
				// Defaults to true when the control is absent, holds an unparsable value, or the
				// lookup throws; only an explicit "False" turns it off.
				bool bAppend = true;
				if (((AlfaView)aView).FindControlByName("IncludeConfigurationNameAndVersion") != null)
				{
					if (!Boolean.TryParse(aView.GetControlValue("IncludeConfigurationNameAndVersion", true), out bAppend))
					{
						bAppend = true;
					}
				}
				updateInfo.IncludeConfigurationNameAndVersion = bAppend;
			}
			catch (Exception ex)
			{
				LogHelper.WriteDebug(LogSubjects.General, ex.Message, ex);
				updateInfo.IncludeConfigurationNameAndVersion = true;
			}

			Boolean.TryParse(aView.GetControlValue("RemoveAssemblies", true), out boObj);
			updateInfo.RemoveAllAssemblies = boObj;
			Boolean.TryParse(aView.GetControlValue("RemoveGuidePages", true), out boObj);
			updateInfo.RemoveAllGuidePages = boObj;
			// MigrateWorkflows follows the AutoMigrateWF option.
			Boolean.TryParse(aView.GetControlValue("AutoMigrateWF", true), out boObj);
			updateInfo.MigrateWorkflows = boObj;
			string tagsToRemove = aView.GetControlValue("TagsToRemove", true);
			// Comma-separated input; for example "a,b" gives two tags to remove.
			updateInfo.RemoveTags = new AlfaStrArray(tagsToRemove, ',');

			// Guide pages are cleared, then each checked row is appended. Rows whose Tag is a
			// GPStartView go to GuideViews instead.
			updateInfo.MetaModel.GuidePages.Clear();
			for (int i = 0; i < gpDataSet.Count; i++)
			{
				if (gpDataSet.GetBool(i, "Checked"))
				{
					if (gpDataSet[i].Tag is GPStartView)
						updateInfo.MetaModel.GuideViews.Add(gpDataSet.GetString(i, "Name"));
					else
						updateInfo.MetaModel.GuidePages.Add(gpDataSet.GetString(i, "Name"));
				}
			}
			// The guide page project is loaded only when something is selected; its design
			// directory is created before loading from the master with its image path.
			if (updateInfo.MetaModel.GuidePages.Count > 0 || updateInfo.MetaModel.GuideViews.Count > 0)
			{
				GPProject proj = new GPProject();
				Directory.CreateDirectory(proj.DesignDirectoryPath);
				proj.GetFromDb(masterMS, proj.DesignImgDirectoryPath);
				updateInfo.MetaModel.GuidePageProject = proj;

			}

			// Reference Data
			refDataCollection.ApplySelection();

			// After ApplySelection, every object the manager returns is added to the metamodel;
			// any object at all marks the info as containing reference data.
			List<ReferenceDataObject> lIds = refDataManager.GetAllObjects((string)null);
			for (int i = 0; i < lIds.Count; i++)
			{
				mm.ReferenceDataManager.Add(lIds[i]);
			}
			if (lIds.Count > 0)
				mmInfo.ContainsReferenceData = true;

			// Only ticked rows that carry bytes are attached. A duplicate name throws, and that
			// exception is not caught here.
			if (asmDataSet != null)
			{
				for (int i = 0; i < asmDataSet.Count; i++)
				{
					AlfaDataSetRow r = asmDataSet[i];
					bool bIsSelected = r.GetBool(asmDataSet.GetColIndex("Upload"));
					if (bIsSelected && r.Tag is byte[])
					{
						bool bUseAssembly = false;
						string assemblyName = r.GetString(asmDataSet.GetColIndex("Name"),true);
						DateTime dateTime = r.GetDate(asmDataSet.GetColIndex("LastModified"));

						if (updateInfo.MetaModel.Assemblies.Contains(assemblyName))
							throw new Exception(string.Format(Tr.Translate("Assembly {0} already added"), assemblyName));

						AlfaMetaModelAssemblyInfo asmInfo = new AlfaMetaModelAssemblyInfo();
						asmInfo.Name = assemblyName;
						asmInfo.File = null;
						asmInfo.Bytes = (byte[])r.Tag;
						asmInfo.LastModified = dateTime;
						asmInfo.Upload = bIsSelected;
						asmInfo.UseForUpdate = bUseAssembly;
						updateInfo.MetaModel.Assemblies.Add(asmInfo);

					}

				}

			}

			// Only records a Pending entry; the update itself is not run here.
			AlfaMMUpdateManager.CreateUpdateConfigHistoryEntry(Cntx.ModelSource, updateInfo, AlfaMMUpdateHistoryInfo.State.Pending);
		}

		/// <summary>
		/// Sets "Checked" on every row; a null dataset is ignored, and the dataset must have a
		/// "Checked" column.
		/// </summary>
		public static void SetCheckedRows(AlfaDataSet ds, bool bChecked)
		{
			if (ds == null) return;

			for (int i = 0; i < ds.Count; i++)
			{
				AlfaDataSetRow r = ds[i];
				r.Values[ds.GetColIndex("Checked")].Set(bChecked);
			}
		}
		/// <summary>
		/// Builds the five guide page columns. The Save column is 25 wide and read-only when
		/// bCheckReadOnly is true, as in complete mode.
		/// </summary>
		public static AlfaDataSet CreateGPDataset(IAlfaContext cntx, bool bCheckReadOnly)
		{
			AlfaDataSet ds = cntx.CreateDataSet();
			ds.AddColumn("Name", AlfaValueType.String, true);
			ds.AddColumn("DisplayName", AlfaValueType.String, true);
			ds.AddColumn("LastModifiedDate", AlfaValueType.String, true);
			ds.AddColumn("LastModifiedTime", AlfaValueType.String, true);
			ds.AddColumn("Checked", AlfaValueType.Boolean, true);
			{
				ds.Info = new AlfaDataSetInfo();
				ds.Info.CreateColInfo(Tr.Translate("Name"), ds.GetColIndex("Name"));
				ds.Info.CreateColInfo(Tr.Translate("Display Name"), ds.GetColIndex("DisplayName"));
				ds.Info.CreateColInfo(Tr.Translate("Last Modified Date"), ds.GetColIndex("LastModifiedDate"));
				ds.Info.CreateColInfo(Tr.Translate("Last Modified Time"), ds.GetColIndex("LastModifiedTime"));
				ds.Info.CreateColInfo(Tr.Translate("Save"), ds.GetColIndex("Checked"), 25, bCheckReadOnly);
			}
			return ds;
		}
		/// <summary>
		/// Adds one row for a page or view. Checked is always written, and Tag keeps the object for
		/// the view/page split on exit.
		/// </summary>
		public static void AddStartPageToDataset(AlfaDataSet ds, GPStartPageBase aPage, bool bChecked)
		{
			AlfaDataSetRow r = ds.AddRow("");
			r.Values[ds.GetColIndex("Name")].Set(aPage.Name);
			r.Values[ds.GetColIndex("DisplayName")].Set(aPage.DisplayName);
			r.Values[ds.GetColIndex("LastModifiedDate")].Set(aPage.LastModifiedDate);
			r.Values[ds.GetColIndex("LastModifiedTime")].Set(aPage.LastModifiedTime);
			r.Tag = aPage;
			if (bChecked)
			{
				r.Values[ds.GetColIndex("Checked")].Set(true);
			}
			else
			{
				r.Values[ds.GetColIndex("Checked")].Set(false);
			}
		}
	}
}
