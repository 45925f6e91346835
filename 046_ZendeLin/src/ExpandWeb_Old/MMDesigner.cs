/*
 * Provides a "Utilities" designer page. It shows a tree of meta-model deployment, meta-model
 * configuration, help-manager and vocabulary nodes, and runs the commands in each node's context
 * menu. Init must create the translation manager, explorer, property grid and both
 * AlfaMMUpdateInfo objects before RescanTree builds the tree, because the tree nodes carry those
 * objects as their Tags. The menu for a node is picked by the node's identity or Tag type. Most
 * command names match a Cm method here, which reads SelectedNode, puts a file path in ev.Result or
 * a message in state, and reports failures through state.SetError.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using QuanoLix;
using AlfaCore;
using PrideRen;
using PrideRen.Expand;

namespace ZendeLin.ExpandWeb_Old
{
	/// <summary>
	/// Holds two separate update descriptions, updateInfo for the deployment node and
	/// updateConfigInfo for the configuration node. The tree node Tags, the property grid
	/// descriptors and the Cm handlers all share these objects, so replacing one also means
	/// re-tagging its node.
	/// </summary>
	public class MMDesigner: ExpandDesignerBase_OLD
	{
		#region Constructors and Destructors
		public MMDesigner(AlfaView aView, AlfaControl aControl)
			: base(aView, aControl)
		{
			// The settings key is the same constant that GetExpandModuleName returns, so this
			// designer's run-time settings are filed under its module name.
			settingsKey = ModuleName;
		}
		#endregion

		#region Public Methods
		public override String GetExpandModuleName(){ return ModuleName;}
		public override String GetExpandCaption(){ return Tr.Translate("Utilities");}
		/// <summary>
		/// Exposes the same deployment update object that mmDeployRoot carries as its Tag; after
		/// CmResetAMMFile it returns the new instance.
		/// </summary>
		public AlfaMMUpdateInfo UpdateInfo{ get { return updateInfo;}}
		/// <summary>
		/// Returns the object built by InitializeUpdateConfigInfo, which is also the Tag of
		/// mmConfigRoot; CmResetConfigAMMFile replaces it.
		/// </summary>
		public AlfaMMUpdateInfo UpdateConfigInfo{ get { return updateConfigInfo;}}
		#endregion

		#region Public Methods

		/// <summary>
		/// Routes a few HTML commands to editor dialogs before the base class sees the event;
		/// base.PreprocessEvent still runs afterwards for every event, handled here or not.
		/// </summary>
		public override void PreprocessEvent(PresentationEvent e)
		{
			if (e.Type == PresentationEventType.HTML)
			{
				string cmd = e.XmlAttributes["cmd"];
				// An HTML event without a cmd attribute is dropped entirely, and the base class is
				// not called for it.
				if(String.IsNullOrEmpty(cmd)) return;
				switch (cmd)
				{
					case "CmDeployMMObjects": CreateEditEvent(e, cmd, "MMDeployment");break;
					// The update variants all open the same MMUpdateFileCreator editor and differ
					// only in the two flags written onto tmpInstance. For example,
					// CmUpdateConfigFromMasterNoConfigCultureCheck writes
					// IgnoreCaseSensitivity=false and IgnoreConfigCulture=true, while the plain
					// FromMaster command writes false for both.
					case "CmUpdateConfigFromMaster": CreateEditEvent(e, cmd, "MMUpdateFileCreator" ,false);  tmpInstance.PutValue("IgnoreCaseSensitivity", false);  tmpInstance.PutValue("IgnoreConfigCulture", false); break;
					case "CmUpdateConfigFromMasterNoCaseSensitivityCheck": CreateEditEvent(e, cmd, "MMUpdateFileCreator" ,false);  tmpInstance.PutValue("IgnoreCaseSensitivity", true);  tmpInstance.PutValue("IgnoreConfigCulture", false); break;
					case "CmUpdateConfigFromMasterNoConfigCultureCheck": CreateEditEvent(e, cmd, "MMUpdateFileCreator" ,false); tmpInstance.PutValue("IgnoreCaseSensitivity", false); tmpInstance.PutValue("IgnoreConfigCulture", true); break;
					case "CmUpdateConfigFromMasterNoCaseSensitivityNoConfigCultureCheck": CreateEditEvent(e, cmd, "MMUpdateFileCreator", false); tmpInstance.PutValue("IgnoreCaseSensitivity", true); tmpInstance.PutValue("IgnoreConfigCulture", true); break;
					case "CmUpdateConfigNoCaseSensitivityNoConfigCultureCheck": CreateEditEvent(e, cmd, "MMUpdateFileCreator", false);  tmpInstance.PutValue("IgnoreCaseSensitivity", true);  tmpInstance.PutValue("IgnoreConfigCulture", true); break;
					case "CmUpdateConfigNoConfigCultureCheck": CreateEditEvent(e, cmd, "MMUpdateFileCreator" , false);  tmpInstance.PutValue("IgnoreCaseSensitivity", false);  tmpInstance.PutValue("IgnoreConfigCulture", true); break;
					case "CmAnonymizeData": CreateEditEvent(e, cmd, "MMAnonymizeDlg", false); break;
					case "CmShowUpdateHistory": CreateEditEvent(e, cmd, "MMUpdateHistory", false); break;
					case "CmRepoSync": CmRepoSync(e); break;
				}
			}   
			base.PreprocessEvent(e);
		}

		/// <summary>
		/// Order matters here: RescanTree reads trMan, updateInfo and updateConfigInfo, so they
		/// must be created first, and settings are restored only after the tree exists.
		/// </summary>
		public override void Init()
		{
			base.Init();
			trMan = new AlfaTranslationManager(ms);
			explorer = new AlfaExplorer(ms);
			grid = new AlfaPresentationPropertyGrid(ms, this);
			// The grid id is derived from this designer's id with a "_grid" suffix, which keeps it
			// distinct from the designer's own element.
			grid.Id = id + "_grid";
			// The deployment update starts in Configuration mode with an empty meta-model and an
			// empty filter; CmResetAMMFile rebuilds the same starting state.
			updateInfo = new AlfaMMUpdateInfo(AlfaMMUpdateInfo.Modes.Configuration, new AlfaMetaModelInfo(AlfaMetaModelInfo.Types.Config), null);
			updateInfo.MetaModel  = new AlfaMetaModel();
			updateInfo.MetaModelInfo.Filter = IxviDexInfoFilter.Empty;
			InitializeUpdateConfigInfo();
			RescanTree();
			this.RestoreRunTimeSettings();
		}

		protected override WebDesignerMenu GetTreeNodeMenu(AlfaExplNode aNode)
		{
			WebDesignerMenu menu = new WebDesignerMenu();
			FillContextMenu(menu, aNode);
			// The menu is also stored in state, so the menu last built for a node stays available
			// to the page after this call returns.
			this.state.Menu = menu;
			return menu;
		}

		public void FillContextMenu(WebDesignerMenu aMenu, AlfaExplNode aNode)
		{
			// A null node yields an empty menu, and no navigation entries are added either.
			if(aNode == null) return;
			FillObjectContextMenu(aMenu, aNode);
			aMenu.CreateNavigationMenu();
		}

		/// <summary>
		/// Branches are tested in order and each returns after filling the menu. The root is
		/// matched by its AlfaEnvOptions Tag, the group nodes by reference, and culture and
		/// vocabulary nodes by Tag type. Most entries pass !ms.ExpandManager.Changed as their third
		/// argument, so those entries depend on there being no pending change, which OnNodeChanged
		/// sets when environment options are edited.
		/// </summary>
		private void FillObjectContextMenu(WebDesignerMenu aMenu, AlfaExplNode aNode)
		{
			if(aNode.Tag is AlfaEnvOptions)
			{
				aMenu.AddItem(Tr.Translate("Rescan"), "CmRescan");
				aMenu.AddSeparator();
				aMenu.AddItem(Tr.Translate("Set Current Tag..."), "CmSetCurrentTag", !ms.ExpandManager.Changed);
				aMenu.AddItem(Tr.Translate("Generate Meta-Model Information..."), "CmPublicateMMInfo", !ms.ExpandManager.Changed);
				aMenu.AddItem(Tr.Translate("Export All Queries..."), "CmExportAllQueriesFromReports", !ms.ExpandManager.Changed);
				aMenu.AddSeparator();
				// Empty command strings mark parent entries whose sub-items carry the real
				// commands.
				WebDesignerMenuItem mItemCcmt = aMenu.AddItem(Tr.Translate("Configuration Culture Meta-Model Texts Migration..."), "", !ms.ExpandManager.Changed);
				mItemCcmt.AddItem(Tr.Translate("Update Report XML Configuration Texts..."), "CmConfigCultureMMReportTextsMigration");
				mItemCcmt.AddItem(Tr.Translate("Update Workflow XML Configuration Texts..."), "CmConfigCultureMMWorkflowTextsMigration");
				mItemCcmt.AddItem(Tr.Translate("Update Publication XML Configuration Texts..."), "CmConfigCultureMMPublicationTextsMigration");
				aMenu.AddSeparator();
				return;
			}
			if(aNode == repoMngrRoot)
			{
				aMenu.AddItem(Tr.Translate("Synchronize Changes..."), "CmRepoSync", !ms.ExpandManager.Changed);
				aMenu.AddSeparator();
				// Go Online is tied to RepositoryManager being null, while Go Offline and Reset
				// need a non-null RepositoryManager, so at most one of Online or Offline is
				// enabled at a time.
				aMenu.AddItem(Tr.Translate("Go Online..."), "CmRepoGoOnline", !ms.ExpandManager.Changed && ms.ExpandManager.RepositoryManager == null);
				aMenu.AddItem(Tr.Translate("Go Offline..."), "CmRepoGoOffline", !ms.ExpandManager.Changed && ms.ExpandManager.RepositoryManager != null);
				aMenu.AddSeparator();
				aMenu.AddItem(Tr.Translate("Reset Local Repository..."), "CmRepoReset", !ms.ExpandManager.Changed && ms.ExpandManager.RepositoryManager != null);
				return;
			}
			if(aNode == this.mmDeployRoot)
			{
				aMenu.AddItem(Tr.Translate("Create Deployment"), "CmCreateAMMFile");
				aMenu.AddSeparator();
				aMenu.AddItem(Tr.Translate("Reset Deployment"), "CmResetAMMFile");
				aMenu.AddSeparator();
				return;
			}
			if(aNode == mmConfigRoot)
			{
				aMenu.AddItem(Tr.Translate("Create Configuration Meta-Model Update File"), "CmCreateConfigAMMFile", !ms.ExpandManager.Changed);
				aMenu.AddSeparator();
				aMenu.AddItem(Tr.Translate("Reset Configuration Meta-Model Update File"), "CmResetConfigAMMFile", !ms.ExpandManager.Changed);
				aMenu.AddSeparator();
				// The master-database submenu appears only when both the current alias and the
				// master alias are set. Its two entries further depend on the alias's
				// MasterDatabasePermitted flag.
				if(!ms.ExpandManager.Changed && ms.Alias != null && ms.MasterAlias != null)
				{
					WebDesignerMenuItem mItem = aMenu.AddItem(Tr.Translate("Update Meta-Model Configuration from Master Database"), "");
					mItem.AddItem(Tr.Translate("Configuration Culture Check"),"CmUpdateConfigFromMaster", ms.Alias.MasterDatabasePermitted);
					mItem.AddItem(Tr.Translate("No Configuration Culture Check"), "CmUpdateConfigFromMasterNoConfigCultureCheck", ms.Alias.MasterDatabasePermitted);
				}
				if(!ms.ExpandManager.Changed)
				{
					WebDesignerMenuItem mItem2 = aMenu.AddItem(Tr.Translate("Update Meta-Model Configuration"), "");
					mItem2.AddItem(Tr.Translate("Case-Sensitivity and Configuration Culture Check"), "CmUpdateConfig", !ms.ExpandManager.Changed);
					mItem2.AddItem(Tr.Translate("No Case-Sensitivity Check"), "CmUpdateConfigNoCaseSensitivityCheck", !ms.ExpandManager.Changed);
					mItem2.AddItem(Tr.Translate("No Configuration Culture Check"), "CmUpdateConfigNoConfigCultureCheck", !ms.ExpandManager.Changed);
					mItem2.AddItem(Tr.Translate("No Case-Sensitivity and No Configuration Culture Check"), "CmUpdateConfigNoCaseSensitivityNoConfigCultureCheck", !ms.ExpandManager.Changed);
				}
				if(!ms.ExpandManager.Changed)
					aMenu.AddItem(Tr.Translate("Show Meta-Model Configuration History..."),"CmShowUpdateHistory");
				if(!ms.ExpandManager.Changed)
					aMenu.AddItem(Tr.Translate("Anonymize Data..."),"CmAnonymizeData");
				return;
			}
			if(aNode == helpMgrRoot)
			{
				aMenu.AddItem(Tr.Translate("Export Automated Assistants..."), "CmExportAutomatedAssistans");
				aMenu.AddItem(Tr.Translate("Import Automated Assistants..."),"CmImportAutomatedAssistans");
				aMenu.AddSeparator();
				return;
			}
			if(aNode == trRoot)
			{
				aMenu.AddItem(Tr.Translate("Scan for Originals..."),"CmRescanOriginals", !ms.ExpandManager.Changed);
				aMenu.AddSeparator();
				aMenu.AddItem(Tr.Translate("Export Vocabularies with Unique Identifiers..."), "CmSaveWithUniqueIds");
				// The bucket upload entry appears only when an advanced Google translation service
				// is defined; CmUploadToBucket iterates over those services.
				if (AlfaTranslationServicesManager.IsGoogleAdvancedServiceDefined)
				{
					aMenu.AddSeparator();
					aMenu.AddItem(Tr.Translate("Upload Files to Google Bucket (for Glossary/Model Creation)..."), "CmUploadToBucket");
				}
				return;
			}
			else if(aNode.Tag is AlfaMMCulture)
			{
				aMenu.AddItem(Tr.Translate("Import Vocabularies With Unique Identifiers..."),"CmUpdateTranslationUniqueIds");
				return;
			}
			else if(aNode.Tag is AlfaVocInfo) 
			{
				AlfaVocInfo info = (AlfaVocInfo)aNode.Tag;
				WebDesignerMenuItem mItem = aMenu.AddItem(Tr.Translate("Save As..."), "");
				WebDesignerMenuItem mItemExcel = mItem.AddItem("Excel file (.xlsx)", "");
				mItemExcel.AddItem("Include automated translations", "CmSaveAs");
				mItemExcel.AddItem("Do not include automated translations", "CmSaveAs_noAuto");

				WebDesignerMenuItem mItemVoc = mItem.AddItem("Vocabulary file (.voc)", "");
				mItemVoc.AddItem("Include automated translations", "CmSaveAsVoc");
				mItemVoc.AddItem("Do not include automated translations", "CmSaveAsVoc_noAuto");

				aMenu.AddItem(Tr.Translate("Update Customer Translation..."), "CmUpdateTranslation");
				aMenu.AddItem(Tr.Translate("Reset Customer Translation"), "CmDeleteCustomTranslation");
				bool autoTrEnabled = false;
				// Automated translation is offered only for cultures other than 1033 and for
				// sources other than ITPlan, PLATFORM and DesignTemplates, compared in upper case,
				// so "itplan" is excluded too. The service must also be enabled. For example, a
				// vocabulary with a culture other than 1033 and source "METAMODEL" gets the item
				// when the service is on.
				if(info.Culture != 1033 && info.Source.ToUpper() != "ITPlan".ToUpper() && info.Source.ToUpper() != "PLATFORM".ToUpper() && info.Source.ToUpper() != "DesignTemplates".ToUpper() && AlfaTranslationServicesManager.AutomatedTranslationsEnabled)
				{
					autoTrEnabled = true;
				}
				if (autoTrEnabled)
				{
					aMenu.AddItem(Tr.Translate("Get Low-Confidence Translations"), "CmGetLowConfidenceTranslations", autoTrEnabled);
				}
				aMenu.AddSeparator();
			}
		}

		/// <summary>
		/// Rebuilds the whole explorer tree from scratch. Any node references held elsewhere, such
		/// as the previous root or group nodes, stop being part of the displayed tree.
		/// </summary>
		private void RescanTree()
		{
			this.allOriginals = new AlfaVocabularyArray();
			allSources = new List<AlfaSourceInfo>();
			// One AlfaSourceInfo is recorded per vocabulary returned by the originals scan,
			// carrying that vocabulary's entry count. CreateTranslationTree later uses allSources
			// as the list of vocabulary sources.
			trMan.ReadOriginals(null, true, false, AlfaTranslationManager.ScanExecutedBy.Undefined, false).GetAllVocabularies(allOriginals);
			for(int i = 0; i < allOriginals.Count; i++)
			{
				AlfaSourceInfo newSourceInfo = new AlfaSourceInfo(allOriginals[i].Source);
				newSourceInfo.OriginalCount = this.allOriginals[i].Count;
				this.allSources.Add(newSourceInfo);
			}

			explorer.rootNode = new AlfaExplNode();
			this.root = explorer.rootNode.CreateNode(Tr.Translate("Utilities")) as AlfaExplNode;
			// The root's Tag is the environment options object itself, so FillObjectContextMenu
			// and SetPropertyGridObject recognise the root through this Tag type.
			root.Tag = ms.EnvOptions;
			root.Picture = ExpandDesignerBase.GROUP;
			root.IsExpanded = true;
			root.HasMenu = true;

			mmDeployRoot = this.root.CreateNode(Tr.Translate("Meta-Model Deployment")) as AlfaExplNode;
			this.mmDeployRoot.Tag = updateInfo;
			mmDeployRoot.Picture = "DB";
			mmDeployRoot.HasMenu = true;

			mmConfigRoot = this.root.CreateNode(Tr.Translate("Meta-Model Configuration")) as AlfaExplNode;
			// The configuration node shares the updateConfigInfo instance; this is why
			// CmResetConfigAMMFile must re-assign the Tag after creating a new instance.
			mmConfigRoot.Tag = this.updateConfigInfo;
			mmConfigRoot.Picture = "DB";
			mmConfigRoot.HasMenu = true;

			helpMgrRoot = this.root.CreateNode(Tr.Translate("Help Manager")) as AlfaExplNode;
			// The help node's Tag is a plain string, so no branch of SetPropertyGridObject matches
			// it and the grid shows nothing for it.
			helpMgrRoot.Tag = "HelpManager";
			helpMgrRoot.Picture = ExpandDesignerBase.GROUP;
			helpMgrRoot.HasMenu = true;

			trRoot = root.CreateNode(Tr.Translate("Vocabularies")) as AlfaExplNode;
			trRoot.Tag = trMan;
			trRoot.Picture = ExpandDesignerBase.GROUP;
			trRoot.HasMenu = true;

			// Must run after allSources is filled above, because every culture node gets one child
			// per entry in allSources.
			CreateTranslationTree();

		}

		/// <summary>
		/// Builds a culture-by-source grid under the Vocabularies node. With 2 cultures and 3
		/// sources this makes 2 culture nodes with 3 vocabulary nodes each, and 6
		/// ReadVocabularyInfo calls. The local trRoot is the culture node, while this.trRoot is the
		/// Vocabularies group it hangs under.
		/// </summary>
		private void CreateTranslationTree()
		{
			int i = 0;
			while(i < ms.MultiCultureManager.MMCultures.Count)
			{
				AlfaMMCulture culture = ms.MultiCultureManager.MMCultures[i];

				AlfaExplNode trRoot = this.trRoot.CreateNode(culture.DisplayName) as AlfaExplNode;
				trRoot.Tag = culture;
				trRoot.HasMenu = true;
				trRoot.Picture = "MMCulture";
				for(int j = 0; j < this.allSources.Count; j++)
				{ 
					string source = allSources[j].Source;
					// Vocabulary info is read for the culture's BaseCulture, not the culture node
					// itself, so the info's Culture is the base culture that the vocabulary
					// commands later use.
					AlfaVocInfo voc = trMan.ReadVocabularyInfo(culture.BaseCulture, source);

					AlfaExplNode vocNode = trRoot.CreateNode(allSources[j].Source) as AlfaExplNode;
					vocNode.Tag = voc;
					vocNode.HasMenu = true;
					vocNode.Picture = "Action";
				}
				i++;
			}
		}

		/// <summary>
		/// Adds a node for a single update description under the deployment group, tagged with that
		/// description so the deployment grid descriptor applies to it.
		/// </summary>
		private AlfaExplNode CreateMMUpdateInfoNode(AlfaMMUpdateInfo anInfo)
		{
			AlfaExplNode infoNode = this.mmDeployRoot.CreateNode(anInfo.Name) as AlfaExplNode;
			infoNode.Tag = anInfo;
			infoNode.HasMenu = true;
			infoNode.Picture = "DB";
			return infoNode;
		}

		/// <summary>
		/// Adds a vocabulary node directly under the Vocabularies group, labelled by the vocabulary
		/// info's ToString and tagged with it.
		/// </summary>
		private AlfaExplNode CreateVocNode(AlfaVocInfo aVoc)
		{
			AlfaExplNode infoNode = this.trRoot.CreateNode(aVoc.ToString()) as AlfaExplNode;
			infoNode.Tag = aVoc;
			infoNode.HasMenu = true;
			infoNode.Picture = "Action";
			return infoNode;
		}
		#endregion

		#region Web Events

		public void CmRescan(PresentationEvent ev)
		{
			this.RescanTree();
		}

		/// <summary>
		/// Builds a configuration update file from updateConfigInfo and returns its path in
		/// ev.Result; any failure is reported through state instead of being thrown.
		/// </summary>
		public void CmCreateConfigAMMFile(PresentationEvent ev)
		{
			try
			{
				AlfaMMUpdateInfo info = this.updateConfigInfo;
				AlfaMetaModelInfo mmInfo = info.MetaModelInfo;
				AlfaStrArray tags = new AlfaStrArray();
				// A null IncludeTags list is treated as an empty tag filter.
				if(info.IncludeTags != null)
					tags = info.IncludeTags;
			
				mmInfo.Filter = new IxviDexInfoFilter();
				mmInfo.Filter.Tags.Set(tags);
				mmInfo.ContainsEnvOptions = true;
				info.IsPrimaryConfig = ms.MultiConfigManager.IsPrimary;

				// The filtered meta-model is rebuilt on each call. Assemblies, guide views, guide
				// pages, the guide page project and reference data are carried over from the
				// previous MetaModel, so those settings survive when the model is replaced on the
				// next line.
				AlfaMetaModel newModel = AlfaMMDesignManager.GetFilteredMetaModel(ms, mmInfo, true);
				newModel.Assemblies = info.MetaModel.Assemblies;
				newModel.GuideViews = info.MetaModel.GuideViews;
				newModel.GuidePages = info.MetaModel.GuidePages;
				newModel.GuidePageProject = info.MetaModel.GuidePageProject;
				newModel.ReferenceDataManager.CopyFrom(info.MetaModel.ReferenceDataManager);
				info.MetaModel = newModel;
				// Each call writes a new time-stamped .amm file under the temp path instead of
				// overwriting an earlier one.
				info.FileName = Path.Combine(AlfaRunTimeEnv.TmpPhysicalPath ,Utils.CreateFileNameWithTime("AlfaMMConfig", "amm"));
				// Vocabularies are cleared so that the configuration file never carries vocabulary
				// content left on the info.
				if(info.Vocabularies != null)
					info.Vocabularies.Clear();
				AlfaMMUpdateManager.CreateUpdateFile(ms, info);
				ev.Result = info.FileName;
			}
			catch(Exception e)
			{
				state.SetError(e);
			}
		}

		public void CmResetConfigAMMFile(PresentationEvent ev)
		{
			try
			{
				// Replaces updateConfigInfo with a fresh instance and re-tags the selected node,
				// which the menu offers only on mmConfigRoot. Without the re-tag, the tree and
				// grid would keep showing the old object.
				InitializeUpdateConfigInfo();
				SelectedNode.Tag = updateConfigInfo;
				PrepareTreeUpdate(root, updateConfigInfo);
			}
			catch(Exception e){ state.SetError(e);}
		}

		/// <summary>
		/// Resets the configuration update so that environment options are its only content: every
		/// other Contains flag is false. IncludeTags starts as an empty array rather than null, and
		/// IsPrimaryConfig mirrors the current multi-config state.
		/// </summary>
		public void InitializeUpdateConfigInfo()
		{
			updateConfigInfo = new AlfaMMUpdateInfo(AlfaMMUpdateInfo.Modes.Configuration, new AlfaMetaModelInfo(AlfaMetaModelInfo.Types.Config), null);
			this.updateConfigInfo.MetaModel  = new AlfaMetaModel();
			updateConfigInfo.MetaModelInfo.Filter = IxviDexInfoFilter.Empty;
			updateConfigInfo.MetaModelInfo.ContainsEnvOptions = true;
			updateConfigInfo.MetaModelInfo.ContainsMultiCultures = false;
			updateConfigInfo.MetaModelInfo.ContainsAPICultures = false;
			updateConfigInfo.MetaModelInfo.ContainsVocabularies = false;
			updateConfigInfo.MetaModelInfo.ContainsClassModel = false;
			updateConfigInfo.MetaModelInfo.ContainsPresentationModel = false;
			updateConfigInfo.MetaModelInfo.ContainsReports = false;
			updateConfigInfo.MetaModelInfo.ContainsWorkflows = false;
			updateConfigInfo.MetaModelInfo.ContainsADIFSchemes = false;
			updateConfigInfo.MetaModelInfo.ContainsEventTemplates = false;
			updateConfigInfo.MetaModelInfo.ContainsDataWorkbenches = false;
			updateConfigInfo.MetaModelInfo.ContainsIcons = false;
			updateConfigInfo.MetaModelInfo.ContainsPublications = false;
			updateConfigInfo.MetaModelInfo.ContainsDiagrams = false;
			updateConfigInfo.MetaModelInfo.ContainsDbExtensions = false;
			updateConfigInfo.MetaModelInfo.ContainsResourceBundles = false;
			updateConfigInfo.MetaModelInfo.ContainsMultiWSConfigurations = false;
			updateConfigInfo.MetaModelInfo.ContainsUIGroups = false;
			updateConfigInfo.MetaModelInfo.ContainsUIThemes = false;
			updateConfigInfo.MigrateWorkflows = false;
			updateConfigInfo.RemoveAllGuidePages = false;
			updateConfigInfo.RemoveTagsAsString = "";
			updateConfigInfo.IncludeTags = new AlfaStrArray();
			updateConfigInfo.RemoveConfig = false;
			if (updateConfigInfo.Vocabularies != null)
				updateConfigInfo.Vocabularies.Clear();
			updateConfigInfo.IsPrimaryConfig = ms.MultiConfigManager.IsPrimary;
		}

		/// <summary>
		/// Builds the deployment update file from updateInfo. Content is pulled from the live model
		/// source only for the parts the Contains flags select, and the file path is returned in
		/// ev.Result.
		/// </summary>
		public void CmCreateAMMFile(PresentationEvent ev)
		{
			try
			{
				AlfaMetaModelInfo mmInfo = updateInfo.MetaModelInfo;
				// Icons are handled in two ways. If the update model has no icons yet and icons
				// are requested, the current icons are merged in. If the update model already
				// holds icons, ContainsIcons is forced on, so existing icons are never silently
				// left out.
				if(updateInfo.MetaModel.ModelSource.IconManager.IsEmpty())
				{
					if(mmInfo.ContainsIcons)
						updateInfo.MetaModel.ModelSource.IconManager.MergeContent(ms.IconManager, true);
				}
				else mmInfo.ContainsIcons = true;
				if(mmInfo.ContainsMultiCultures) 
					updateInfo.MetaModel.ModelSource.MultiCultureManager.Set(ms.MultiCultureManager);
				// Asking for configuration name and version forces environment options in, because
				// EnvOptions is copied only when ContainsEnvOptions is true on the next check.
				if(updateInfo.IncludeConfigurationNameAndVersion)
					mmInfo.ContainsEnvOptions = true;
				if(mmInfo.ContainsEnvOptions) 
					updateInfo.MetaModel.ModelSource.EnvOptions.Set(ms.EnvOptions);
				if(mmInfo.ContainsVocabularies)
					AlfaMMDesignManager.GetMMVocs(ms, updateInfo.MetaModel, mmInfo);
				// The file name is time-stamped in the temp path, and the file is created right
				// after the name is set, on the same line.
				updateInfo.FileName = Path.Combine(AlfaRunTimeEnv.TmpPhysicalPath ,Utils.CreateFileNameWithTime("AlfaMMConfig", "amm"));			AlfaMMUpdateManager.CreateUpdateFile(ms, updateInfo);
				ev.Result = updateInfo.FileName;
			}
			catch(Exception e)
			{
				state.SetError(e);
			}
		}

		/// <summary>
		/// Restores the initial deployment state and re-tags the selected node with the new
		/// instance. Unlike the configuration reset, environment options start excluded here, and
		/// only the listed Contains flags are set explicitly.
		/// </summary>
		public void CmResetAMMFile(PresentationEvent ev)
		{
			try
			{
				updateInfo = new AlfaMMUpdateInfo(AlfaMMUpdateInfo.Modes.Configuration, new AlfaMetaModelInfo(AlfaMetaModelInfo.Types.Config), null);
				this.updateInfo.MetaModel  = new AlfaMetaModel();
				updateInfo.MetaModelInfo.Filter = IxviDexInfoFilter.Empty;
				updateInfo.MetaModelInfo.ContainsEnvOptions = false;
				updateInfo.MetaModelInfo.ContainsMultiCultures = false;
				updateInfo.MetaModelInfo.ContainsAPICultures = false;
				updateInfo.MetaModelInfo.ContainsVocabularies = false;
				updateInfo.MetaModelInfo.ContainsIcons = false;
				updateInfo.MigrateWorkflows = false;
				updateInfo.RemoveAllGuidePages = false;
				updateInfo.RemoveTagsAsString = "";
				
				SelectedNode.Tag = this.updateInfo;
				PrepareTreeUpdate(root, updateInfo);
			}
			catch(Exception e)
			{
				state.SetError(e);
			}
		}

		public void CmSetCurrentTag(PresentationEvent ev)
		{
			try
			{
				CreateEditEvent(ev, "CmSetCurrentTag", "SetCurrentTag");
			}
			catch(Exception e){ state.SetError(e);}
		}

		/// <summary>
		/// Clears only the customer translations of the selected vocabulary, saves it, and zeroes
		/// the count shown on the node. The tree refresh runs even when the vocabulary could not be
		/// read.
		/// </summary>
		public void CmDeleteCustomTranslation(PresentationEvent ev)
		{
			try
			{   
				AlfaExplNode selectedNode = SelectedNode;
				if(selectedNode.Tag is AlfaVocInfo)
				{
					AlfaVocInfo info = selectedNode.Tag as AlfaVocInfo;
					AlfaVocabulary voc = trMan.ReadVocabulary(info.Culture, info.Source);

					if (voc != null)
					{
						voc.ClearCustomTranslation();
						AlfaMMUpdateErrorInfo error = new AlfaMMUpdateErrorInfo(ms);
						trMan.SaveVocabulary(voc, error, false);
						info.CustomTranslationCount = 0;
					}
					this.PrepareTreeUpdate(selectedNode, info);
				}
			}
			catch(Exception e)
			{
				state.SetError(e);
			}
		}

		/// <summary>
		/// Returns confirmation text for three commands on matching nodes. It returns an empty
		/// string for every other command, or when no node or Tag is selected.
		/// </summary>
		public override String GetCommandPrompt(String aCmd)
		{
			if(SelectedNode == null || SelectedNode.Tag == null) return "";
			if(aCmd == "CmDelete")
			{
				AlfaExplNode node = SelectedNode;
				AlfaExplNode parent = SelectedNode.Parent;
				if (node.Tag is AlfaVocInfo)
				{
					AlfaVocInfo info = (AlfaVocInfo)node.Tag;
					// The vocabulary info is formatted with its ToString, the same text used as
					// the label for vocabulary nodes created by CreateVocNode.
					return String.Format(Tr.Translate("Would you like to delete the vocabulary {0}?"), info);
				}
			}
			if (aCmd == "CmGetLowConfidenceTranslations")
			{
				AlfaExplNode node = SelectedNode;
				AlfaExplNode parent = SelectedNode.Parent;
				if (node.Tag is AlfaVocInfo)
				{
					AlfaVocInfo info = (AlfaVocInfo)node.Tag;
					return String.Format(Tr.Translate("Would you like to fetch low-confidence translations via the automated translation capability for your meta-model configuration for the vocabulary {0}?"), info);
				}
			}
			if (aCmd == "CmRescanOriginals")
			{
				AlfaExplNode node = SelectedNode;
				AlfaExplNode parent = SelectedNode.Parent;
				if (node == trRoot)
				{
					return Tr.Translate("Would you like to scan for originals in the METAMODEL and GUIDEPAGES vocabularies?");
				}
			}
			return "";
		}

		
		/// <summary>
		/// Runs only while the Help Manager node is selected. Only the first exported file is
		/// registered as a temp file and returned, even if the export produced several.
		/// </summary>
		public void CmExportAutomatedAssistans(PresentationEvent ev)
		{
			try
			{
				if (SelectedNode == helpMgrRoot)
				{
					AlfaStrArray files = AssistantUtils.Export(ms,AlfaRunTimeEnv.TmpPhysicalPath);
					if (files.Count > 0)
					{
						TmpFiles.Add(files[0]);
						ev.Result = files[0];
					}

				}
			}
			catch (Exception ex)
			{
				this.state.SetError(ex);
			}
		}

		#region Web Callbacks
		/// <summary>
		/// Runs the query check tool in order: find, check, store the results in the database, then
		/// export to an Excel file named after the alias. The file is registered in TmpFiles and
		/// its path is returned.
		/// </summary>
		public void CmExportAllQueriesFromReports(PresentationEvent ev)
		{
			if(SelectedNode == null) return;
			try
			{   
				string fileName = Path.Combine(AlfaRunTimeEnv.TmpPhysicalPath, ms.Alias.Name + "_AllQueries.xlsx");
				QueryInfoCheck queriesCheckTool = new QueryInfoCheck(ms);
				queriesCheckTool.IncludeAQL = true;
				queriesCheckTool.IncludeNative = true;
				queriesCheckTool.IncludeRetiredObjects = false;
				queriesCheckTool.FindAllQueries();
				queriesCheckTool.Check();
				queriesCheckTool.SaveIntoDatabase();
				queriesCheckTool.ExportToExcel(fileName);
				this.TmpFiles.Add(fileName);
				ev.Result = fileName;
			}
			catch(Exception e)
			{
				state.SetError(e);
			}
		}
		/// <summary>
		/// Runs only on the Vocabularies node. Each advanced service contributes two lines of
		/// upload output. The inner catch appends the error message to whatever output was gathered
		/// before the failure, so it is shown as an info message rather than an error.
		/// </summary>
		public void CmUploadToBucket(PresentationEvent ev)
		{
			try 
			{
				if (SelectedNode == trRoot)
				{
					string outText = "";
					try
					{
						List<AlfaTranslationServiceInfo> AdvancedGoogleServices= AlfaTranslationServicesManager.GoogleAdvancedServicesDefined;
						if (AdvancedGoogleServices != null)
						{
							for (int i = 0; i < AdvancedGoogleServices.Count; i++)
							{
								GoogleTranslatorAdvanced GoogleTranslateAdvanced = new GoogleTranslatorAdvanced(AdvancedGoogleServices[i]);
								outText += GoogleTranslateAdvanced.UploadGlossaryFilesToBucket(ms) + "\r\n";
								outText += GoogleTranslateAdvanced.UploadAutoMLFilesToBucket(ms) + "\r\n";
							}
						}
					}
					catch(Exception ex)
					{
						outText += ex.Message + "\r\n";
					}
					// An empty result, for example when no advanced services are defined or the
					// list is null, becomes a "No files to upload" message.
					if (String.IsNullOrEmpty(outText))
					{ 
						outText = Tr.Translate("No files to upload");
					}

					this.state.InfoMessage = outText;
				}
			}
			catch (Exception ex)
			{
				this.state.SetError(ex);
			}
		}
		/// <summary>
		/// UpdateConfigTexts signals success with an empty string; any other text is rethrown as an
		/// exception so that it reaches state.SetError. The workflow and publication variants below
		/// follow the same pattern.
		/// </summary>
		public void CmConfigCultureMMReportTextsMigration(PresentationEvent ev)
		{
			try
			{
				string result = ms.ReportManager.UpdateConfigTexts();
				if (String.IsNullOrEmpty(result)) this.state.InfoMessage = Tr.Translate("Report configuration texts updated in xml definition.");
				else throw new Exception(result);
			}
			catch (Exception ex)
			{
				this.state.SetError(ex);
			}
		}
		public void CmConfigCultureMMWorkflowTextsMigration(PresentationEvent ev)
		{
			try
			{
				string result = ms.WorkflowManager.UpdateConfigTexts();
				if (String.IsNullOrEmpty(result)) this.state.InfoMessage = Tr.Translate("Workflow configuration texts updated in xml definition.");
				else throw new Exception(result);
			}
			catch (Exception ex)
			{
				this.state.SetError(ex);
			}
		}
		public void CmConfigCultureMMPublicationTextsMigration(PresentationEvent ev)
		{
			try
			{
				string result = ms.PublicationManager.UpdateConfigTexts();
				if (String.IsNullOrEmpty(result)) this.state.InfoMessage = Tr.Translate("Publication configuration texts updated in xml definition.");
				else throw new Exception(result);
			}
			catch (Exception ex)
			{
				this.state.SetError(ex);
			}
		}

		/// <summary>
		/// Exports vocabularies with unique identifiers from the Vocabularies node. The scan passes
		/// true as the third argument and ExportWithUniqueIds as its reason.
		/// </summary>
		public void CmSaveWithUniqueIds(PresentationEvent ev)
		{
			try
			{
				if (SelectedNode == trRoot)
				{
					AlfaVocCompilation originals = trMan.ReadOriginals(null, true, true, AlfaTranslationManager.ScanExecutedBy.ExportWithUniqueIds, false);
					AlfaVocabularyArray vocs = new AlfaVocabularyArray();
					// Vocabularies are taken from the full compilation before the compilation is
					// narrowed to its configuration part on the next line.
					originals.GetAllVocabularies(vocs);
					originals = originals.GetConfigCompilation();
					for (int i = 0; i < vocs.Count; i++)
					{
						// Only vocabularies with culture 127 are swapped for their configuration
						// vocabulary; all others are exported as read.
						if (vocs[i].Culture == 127)
						{
							vocs[i] = vocs[i].GetConfigVocabulary();
						}
					}
					// The export always runs for culture 1033, and runs a second time for the
					// default culture's ConfigCulture when that differs. Only files[0] is
					// registered and returned, even when both exports add files.
					AlfaStrArray files = VocabularyUtils.ExportWithUniqueIds(ms, originals, vocs, VocFiles.Voc, AlfaRunTimeEnv.TmpPhysicalPath, 1033);
					if (ms.MultiCultureManager.DefaultCulture.ConfigCulture != 1033)
					{
						AlfaStrArray ConfigCultureFiles = VocabularyUtils.ExportWithUniqueIds(ms, originals, vocs, VocFiles.Voc, AlfaRunTimeEnv.TmpPhysicalPath, ms.MultiCultureManager.DefaultCulture.ConfigCulture);
						files.AddRange(ConfigCultureFiles);
					}

					if (files.Count > 0)
					{
						TmpFiles.Add(files[0]);
						ev.Result = files[0];
					}
				}
			}
			catch (Exception ex)
			{
				this.state.SetError(ex);
			}
		}

		/// <summary>
		/// Exports the selected vocabulary against the current originals. This handler and
		/// CmSaveAsVoc pass true as the final Export argument, while the _noAuto variants pass
		/// false; the menu labels these choices as including or excluding automated translations.
		/// </summary>
		public void CmSaveAs(PresentationEvent ev)
		{
			try
			{
				AlfaExplNode selectedNode = SelectedNode;
				if (selectedNode.Tag is AlfaVocInfo)
				{
					AlfaVocInfo info = selectedNode.Tag as AlfaVocInfo;
					AlfaVocabulary voc = trMan.ReadVocabulary(info.Culture, info.Source);

					if (voc != null)
					{
						AlfaVocabularyArray vocs = new AlfaVocabularyArray();
						vocs.Add(voc);

						AlfaVocCompilation originals = trMan.ReadOriginals(null, true, false, AlfaTranslationManager.ScanExecutedBy.Undefined, false);
						AlfaStrArray files = VocabularyUtils.Export(ms, originals, vocs, VocFiles.Voc, AlfaRunTimeEnv.TmpPhysicalPath, true);
						if (files.Count > 0)
						{
							TmpFiles.Add(files[0]);
							ev.Result = files[0];
						}
					}
					
				}
			}
			catch (Exception ex)
			{
				this.state.SetError(ex);
			}
		}

		public void CmSaveAs_noAuto(PresentationEvent ev)
		{
			try
			{
				AlfaExplNode selectedNode = SelectedNode;
				if (selectedNode.Tag is AlfaVocInfo)
				{
					AlfaVocInfo info = selectedNode.Tag as AlfaVocInfo;
					AlfaVocabulary voc = trMan.ReadVocabulary(info.Culture, info.Source);

					if (voc != null)
					{
						AlfaVocabularyArray vocs = new AlfaVocabularyArray();
						vocs.Add(voc);

						AlfaVocCompilation originals = trMan.ReadOriginals(null, true, false, AlfaTranslationManager.ScanExecutedBy.Undefined, false);
						AlfaStrArray files = VocabularyUtils.Export(ms, originals, vocs, VocFiles.Voc, AlfaRunTimeEnv.TmpPhysicalPath, false);
						if (files.Count > 0)
						{
							TmpFiles.Add(files[0]);
							ev.Result = files[0];
						}
					}

				}
			}
			catch (Exception ex)
			{
				state.SetError(ex);
			}
		}

		public void CmSaveAsVoc(PresentationEvent ev)
		{
			try
			{
				AlfaExplNode selectedNode = SelectedNode;
				if (selectedNode.Tag is AlfaVocInfo)
				{
					AlfaVocInfo info = selectedNode.Tag as AlfaVocInfo;
					AlfaVocabulary voc = trMan.ReadVocabulary(info.Culture, info.Source);

					if (voc != null)
					{
						AlfaVocabularyArray vocs = new AlfaVocabularyArray();
						vocs.Add(voc);

						AlfaVocCompilation originals = trMan.ReadOriginals(null, true, false, AlfaTranslationManager.ScanExecutedBy.Undefined, false);
						AlfaStrArray files = VocabularyUtils.Export(ms, originals, vocs, VocFiles.Voc, AlfaRunTimeEnv.TmpPhysicalPath, true);
						if (files.Count > 0)
						{
							TmpFiles.Add(files[0]);
							ev.Result = files[0];
						}
					}

				}
			}
			catch (Exception ex)
			{
				this.state.SetError(ex);
			}
		}

		public void CmSaveAsVoc_noAuto(PresentationEvent ev)
		{
			try
			{
				AlfaExplNode selectedNode = SelectedNode;
				if (selectedNode.Tag is AlfaVocInfo)
				{
					AlfaVocInfo info = selectedNode.Tag as AlfaVocInfo;
					AlfaVocabulary voc = trMan.ReadVocabulary(info.Culture, info.Source);

					if (voc != null)
					{
						AlfaVocabularyArray vocs = new AlfaVocabularyArray();
						vocs.Add(voc);

						AlfaVocCompilation originals = trMan.ReadOriginals(null, true, false, AlfaTranslationManager.ScanExecutedBy.Undefined, false);
						AlfaStrArray files = VocabularyUtils.Export(ms, originals, vocs, VocFiles.Voc, AlfaRunTimeEnv.TmpPhysicalPath, false);
						if (files.Count > 0)
						{
							TmpFiles.Add(files[0]);
							ev.Result = files[0];
						}
					}

				}
			}
			catch (Exception ex)
			{
				this.state.SetError(ex);
			}
		}

		/// <summary>
		/// Queues a background job that fetches low-confidence translations for the selected
		/// vocabulary's culture and source, recording the current user's name and reference with
		/// it.
		/// </summary>
		public void CmGetLowConfidenceTranslations(PresentationEvent ev)
		{
			try
			{
				AlfaVocInfo info = SelectedNode.Tag as AlfaVocInfo;
				AlfaTranslationManagerGetAutoTranslationsInfo TMGetAutoTrInfo = new AlfaTranslationManagerGetAutoTranslationsInfo();

				TMGetAutoTrInfo.Culture = info.Culture;
				TMGetAutoTrInfo.Source = info.Source;
				TMGetAutoTrInfo.UserName = this.ms.User.PersonFullName;
				TMGetAutoTrInfo.UserReference = this.ms.User.Reference.ToString();
				
				// The job is registered only when the alias names an application server; a blank
				// server alias becomes an error instead.
				if (!String.IsNullOrWhiteSpace(ms.Alias.ApplicationServer.ServerAlias))
				{ 
					trMan.RegisterGetAutoTranslationsJob(TMGetAutoTrInfo);
				}
				else
				{
					throw new Exception(Tr.Translate("Server not defined in alias."));
				}
				this.state.InfoMessage = Tr.Translate("The Get Low-Confidence Translations functionality will be executed asynchronously.");
				
			}
			catch (Exception ex)
			{
				this.state.SetError(ex);
			}
			
		}

		/// <summary>
		/// Forces a user-initiated scan of originals. The returned compilation is discarded, and
		/// the tree is not rebuilt here.
		/// </summary>
		public void CmRescanOriginals(PresentationEvent ev)
		{
			try
			{
				this.trMan.ReadOriginals(null, true, true, AlfaTranslationManager.ScanExecutedBy.UserAction, false);
				this.state.InfoMessage = Tr.Translate("Scan Originals finished.");
			}
			catch (Exception ex)
			{
				this.state.SetError(ex);
			}
		}

		/// <summary>
		/// Imports help assistants from an uploaded Excel sheet whose header is row 1. Each input
		/// row is copied into a fresh dataset with the four expected columns; any column missing
		/// from the sheet becomes an empty string. For example, a sheet with only Object and
		/// HtmlFileName gives rows whose ConfigObjectType and SubObject are "".
		/// </summary>
		public void CmImportAutomatedAssistans(PresentationEvent ev, Stream stream)
		{
			try
			{
				if (SelectedNode != helpMgrRoot) return;
				AlfaDataSet setIn = new AlfaDataSetExcelReader(ms, stream) { ColHeaderRow = 1 }.ReadXls();
				AlfaDataSet setOut = AssistantUtils.CreateEmptyDataSet(ms);
				for (int i = 0; i < setIn.Count; i++)
				{
					string configObjType = "",
						obj = "",
						subObj = "",
						htmlFileName = "";

					if (setIn.Columns.Contains(AssistantUtils.ConfigObjectType))
					{
						configObjType = setIn.GetString(i, AssistantUtils.ConfigObjectType);
					}
					if (setIn.Columns.Contains(AssistantUtils.Object))
					{
						obj = setIn.GetString(i, AssistantUtils.Object);
					}
					if (setIn.Columns.Contains(AssistantUtils.SubObject))
					{
						subObj = setIn.GetString(i, AssistantUtils.SubObject);
					}
					if (setIn.Columns.Contains(AssistantUtils.HtmlFileName))
					{
						htmlFileName = setIn.GetString(i, AssistantUtils.HtmlFileName);
					}
					setOut.AddEmptyRow();
					setOut.PutValue(setOut.Count - 1, AssistantUtils.ConfigObjectType, configObjType);
					setOut.PutValue(setOut.Count - 1, AssistantUtils.Object, obj);
					setOut.PutValue(setOut.Count - 1, AssistantUtils.SubObject, subObj);
					setOut.PutValue(setOut.Count - 1, AssistantUtils.HtmlFileName, htmlFileName);
				}
				AlfaDataSet errors;
				AlfaStrArray files = AssistantUtils.ImportAssistants(ms, setOut, out errors, AlfaRunTimeEnv.TmpPhysicalPath);
				// The "no differences" message is set only when the import reports zero errors. A
				// result file, if any, is returned in either case.
				if (errors.Count == 0)
				{
					this.state.InfoMessage = String.Format(Tr.Translate("{0} records have been read. No differences have been found."), setOut.Count);
				}
				if (files.Count > 0)
				{
					TmpFiles.Add(files[0]);
					ev.Result = files[0];
				}
			}
			catch (Exception ex)
			{
				this.state.SetError(ex);
			}
		}

		/// <summary>
		/// Imports a properties file of unique id to translation pairs into the selected culture.
		/// Entries are matched by HashedId against the originals of five fixed sources, and the
		/// rebuilt vocabularies are imported with the final flag true.
		/// </summary>
		public void CmUpdateTranslationUniqueIds(PresentationEvent ev, Stream stream)
		{
			try
			{
				AlfaMMCulture culture = SelectedNode.Tag as AlfaMMCulture;

				AlfaVocCompilation originals = trMan.ReadOriginals(null, true, false, AlfaTranslationManager.ScanExecutedBy.Undefined, false);
				AlfaVocabularyArray vocs = new AlfaVocabularyArray();
				originals.GetAllVocabularies(vocs);

				// One empty vocabulary per supported source is created for the culture's
				// BaseCulture. Originals from any other source find no match in FindBySource and
				// are skipped.
				AlfaVocabulary ITPlanEmptyVoc = new AlfaVocabulary(culture.BaseCulture, "ITPlan");
				AlfaVocabulary DesignTemplatesEmptyVoc = new AlfaVocabulary(culture.BaseCulture, "DesignTemplates");
				AlfaVocabulary MetamodelEmptyVoc = new AlfaVocabulary(culture.BaseCulture, "METAMODEL");
				AlfaVocabulary GuidesEmptyVoc = new AlfaVocabulary(culture.BaseCulture, "GUIDEPAGES");
				AlfaVocabulary PlatformEmptyVoc = new AlfaVocabulary(culture.BaseCulture, "PLATFORM");

				AlfaVocabularyArray emptyVocs = new AlfaVocabularyArray();
				emptyVocs.Add(ITPlanEmptyVoc);
				emptyVocs.Add(DesignTemplatesEmptyVoc);
				emptyVocs.Add(MetamodelEmptyVoc);
				emptyVocs.Add(GuidesEmptyVoc);
				emptyVocs.Add(PlatformEmptyVoc);

				Hashtable translationsHt = PropertiesUtility.LoadProperties(stream);
		
				for (int i = 0; i < vocs.Count; i++)
				{
					if (vocs[i] != null)
					{
						AlfaVocabulary emptyVoc = emptyVocs.FindBySource(vocs[i].Source);
						if (emptyVoc != null)
						{
							// Entries are grouped in lists by HashedId because several originals
							// can share one id; each one then receives the same imported
							// translation.
							Hashtable newHt = new Hashtable();
							foreach(KeyValuePair<string, AlfaVocEntry> pair in vocs[i].Entries)
							{
								List<AlfaVocEntry> voc = newHt[pair.Value.HashedId] as List<AlfaVocEntry>;
								if(voc == null)
									voc = new List<AlfaVocEntry>();
								voc.Add(pair.Value);
								newHt[pair.Value.HashedId] = voc;
							}
							IDictionaryEnumerator enumerator = translationsHt.GetEnumerator();
							while (enumerator.MoveNext())
							{
								DictionaryEntry entry = (DictionaryEntry)enumerator.Current;
								string hashedId = (string)entry.Key;
								string translation = (string)entry.Value;
								List<AlfaVocEntry> entries = newHt[hashedId] as List<AlfaVocEntry>;
								if (entries != null)
								{
									for (int j = 0; j < entries.Count; j++)
									{
										AlfaVocEntry originalEntry = entries[j];
										// Only entries with a non-default accessibility are
										// copied. Private entries receive the text as Translation
										// and Protected entries as CustomerTranslation. For
										// example, id h1 shared by a Private and a Protected entry
										// produces two new entries, one of each kind, both marked
										// as not automated.
										if (originalEntry.Accessibility != AlfaAccessibility.DefaultAccessibility)
										{
											AlfaVocEntry newEntry = new AlfaVocEntry(originalEntry.Original);
											newEntry.Accessibility = originalEntry.Accessibility;
											newEntry.AutomatedTranslation = false;
											if (originalEntry.Accessibility == AlfaAccessibility.Private)
											{
												newEntry.Translation = translation;
											}
											else if(originalEntry.Accessibility == AlfaAccessibility.Protected)
											{
												newEntry.CustomerTranslation = translation;
											}
											emptyVoc.Entries.Add(newEntry);
										}

									}
								}
							}
						}
					}
				}

				AlfaMMUpdateErrorInfo info = new AlfaMMUpdateErrorInfo(ms);
				trMan.ImportVocabularies(emptyVocs, false, info, true);
				AlfaMMCulture folder = SelectedNode.Tag as AlfaMMCulture;
				// The culture node is refreshed under the Vocabularies group, and an
				// UpdateGridProperties event is queued so the grid also reflects the import.
				this.PrepareTreeUpdate(trRoot, folder);
				ev.CreateNextEvent(PresentationEventType.UpdateGridProperties);
				ev.Message =  Tr.Translate("Finished importing vocabularies using unique IDs.");
				this.state.InfoMessage = Tr.Translate("Finished importing vocabularies using unique IDs.");
			}
			catch (Exception e)
			{
				state.SetError(e);
			}
		}
		/// <summary>
		/// Replaces the selected vocabulary's content from an Excel sheet with Original,
		/// Translation and optionally CustomTranslation columns, imports it, and then copies the
		/// stored custom translation count back onto the node's info.
		/// </summary>
		public void CmUpdateTranslation(PresentationEvent ev, Stream stream)
		{
			try
			{ 
				AlfaVocInfo info = SelectedNode.Tag as AlfaVocInfo;
				AlfaVocabulary voc = new AlfaVocabulary(info.Culture, info.Source);

				AlfaDataSet dataSetIn = new AlfaDataSetExcelReader(ms, stream) { ColHeaderRow = 1 }.ReadXls();
				for (int i = 0; i < dataSetIn.Count; i++)
				{
					string orig = dataSetIn.GetString(i, "Original");
					string trString = dataSetIn.GetString(i, "Translation");
					AlfaVocEntry entry = new AlfaVocEntry(orig);
					entry.Translation = trString;
					
					if (dataSetIn.Columns.Contains("CustomTranslation") || dataSetIn.Columns.Count == 3) //Backwards compatibility since columns may not contain customTranslation as output column 
					{
						entry.CustomerTranslation = dataSetIn.GetString(i, "CustomTranslation");
					}

					if (String.IsNullOrEmpty(entry.HashedId))
					{
						// A missing id is derived by hashing source, underscore and original text;
						// for example, source METAMODEL and original Save hash the string
						// "METAMODEL_Save".
						entry.HashedId = AlfaDBTranslationManager.Sha1Hash(voc.Source + "_" + entry.Original);
					}
					voc.Entries.Add(entry);
				}

				AlfaVocabularyArray vocs = new AlfaVocabularyArray();
				vocs.Add(voc);

				AlfaMMUpdateErrorInfo error = new AlfaMMUpdateErrorInfo(ms);
				trMan.ImportVocabularies(vocs, false, error, false);
				AlfaVocInfo updatedInfo = trMan.ReadVocabularyInfo(info.Culture, info.Source);
				
				if (updatedInfo != null)
				{
					info.CustomTranslationCount = updatedInfo.CustomTranslationCount;
				}

				this.PrepareTreeUpdate(trRoot, info);
			}
			catch (Exception ex)
			{
				this.state.SetError(ex);
			}
		}

		/// <summary>
		/// Reads a .voc XML upload for the selected vocabulary. Its AlfaVocabulary element must
		/// name the same culture and source as the selected info, otherwise an AlfaException is
		/// raised. The reader is closed on both the success and failure paths.
		/// </summary>
		public void CmUpdateTranslationVoc(PresentationEvent ev, Stream stream)
		{
			XmlReader reader = XmlReader.Create(stream);
			AlfaVocInfo info = null;
			try
			{
				info = SelectedNode.Tag as AlfaVocInfo;
				AlfaVocabulary voc = null;

				while (reader.Read())
				{
					if (reader.NodeType == XmlNodeType.Element && reader.Name == "AlfaVocabulary")
					{
						string culture = "";
						string source = "";

						for (int j = 0; j < reader.AttributeCount; j++)
						{
							reader.MoveToAttribute(j);
							switch (reader.Name)
							{
								case "Culture":
									culture = reader.Value;
									break;
								case "Source":
									source = reader.Value;
									break;
								default:
									break;
							}
						}

						// The culture attribute is compared as text with the integer culture of
						// the info, so it must match that number's string form exactly.
						if (culture != info.Culture.ToString())
						{
							throw new AlfaException(String.Format(Tr.Translate("File Culture must be '{0}' ({1})."), info.Culture.ToString(), System.Globalization.CultureInfo.GetCultureInfo(info.Culture).DisplayName));
						}
						else if (source != info.Source)
						{
							throw new AlfaException(String.Format(Tr.Translate("File Source must be {0}."), info.Source));
						}

						// voc is reassigned on each AlfaVocabulary element, so only entries after
						// the last such element reach the import.
						voc = new AlfaVocabulary(info.Culture, info.Source);
					}
					else if (reader.NodeType == XmlNodeType.Element && reader.Name == "Entry")
					{
						string original = "";
						string translation = "";
						string customTranslation = "";
						AlfaAccessibility accessibility = AlfaAccessibility.DefaultAccessibility;
						bool hasAccessibility = false;
						for (int j = 0; j < reader.AttributeCount; j++)
						{
							reader.MoveToAttribute(j);
							switch (reader.Name)
							{
								case "Original":
									original = reader.Value;
									break;
								case "Translation":
									translation = reader.Value;
									break;
								case "CustomTranslation":
									customTranslation = reader.Value;
									break;
								case "Accessibility":
									accessibility = AccessibilityUtils.Parse(reader.Value);
									hasAccessibility = true;
									break;
								default:
									break;
							}
						}
						AlfaVocEntry entry = new AlfaVocEntry(original);
						entry.Translation = translation;
						entry.CustomerTranslation = customTranslation;
						// Accessibility is set only when the attribute is present, so entries
						// without it keep the AlfaVocEntry default.
						if (hasAccessibility) entry.Accessibility = accessibility;

						if (String.IsNullOrEmpty(entry.HashedId))
						{
							// If no TorlafenVocabulary element came before this Entry, voc is
							// still null here, and both this line and the Add below fail.
							entry.HashedId = AlfaDBTranslationManager.Sha1Hash(voc.Source + "_" + entry.Original);
						}

						voc.Entries.Add(entry);
					}
				}

				if (reader != null) reader.Close();

				AlfaVocabularyArray vocs = new AlfaVocabularyArray();
				vocs.Add(voc);

				AlfaMMUpdateErrorInfo error = new AlfaMMUpdateErrorInfo(ms);
				trMan.ImportVocabularies(vocs, false, error, false);

				AlfaVocInfo updatedInfo = trMan.ReadVocabularyInfo(info.Culture, info.Source);
				if (updatedInfo != null)
				{
					info.CustomTranslationCount = updatedInfo.CustomTranslationCount;
				}

				this.PrepareTreeUpdate(trRoot, info);
			}
			catch (Exception ex)
			{
				if (reader != null) reader.Close();
				this.state.SetError(ex);
			}
		}

		/// <summary>
		/// Generates and publishes the meta-model information, then queues a grid refresh and sets
		/// a confirmation message on the event.
		/// </summary>
		public void CmPublicateMMInfo(PresentationEvent ev)
		{
			try
			{
				ms.GenerateMMInfo();
				ev.CreateNextEvent(PresentationEventType.UpdateGridProperties);
				ev.Message = Tr.Translate("The meta-model information has been published.");
			}
			catch (Exception ex)
			{
				this.state.SetError(ex);
			}
		}

		/// <summary>
		/// The four stream handlers differ only in the two flags passed on: case-sensitivity check
		/// off, configuration-culture check off, both, or neither.
		/// </summary>
		public void CmUpdateConfig(PresentationEvent ev, Stream stream)
		{
			UpdateConfig(stream, false, false);
		}

		public void CmUpdateConfigNoCaseSensitivityCheck(PresentationEvent ev, Stream stream)
		{
			UpdateConfig(stream, true, false);
		}

		public void CmUpdateConfigNoCaseSensitivityNoConfigCultureCheck(PresentationEvent ev, Stream stream)
		{
			UpdateConfig(stream, true, true);
		}

		public void CmUpdateConfigNoConfigCultureCheck(PresentationEvent ev, Stream stream)
		{
			UpdateConfig(stream, false, true);
		}

		/// <summary>
		/// Stores an uploaded .amm file under a unique temp name, reads it, applies the two ignore
		/// flags, checks its culture against the model source, and records it in the configuration
		/// history with state Pending. Errors are logged and also shown through state.
		/// </summary>
		private void UpdateConfig(Stream stream, bool bIgnoreCaseSensitivity, bool bIgnoreConfigCulure)
		{
			try
			{
				string file = AlfaRunTimeEnv.GetTmpPhysFileName(AlfaGuid.New() + ".amm");
				using (FileStream fileOutStream = File.OpenWrite(file))
				{
					// The upload is rewound before copying so the file holds the full stream even
					// if it was read before; this needs a seekable stream.
					stream.Seek(0, SeekOrigin.Begin);
					stream.CopyTo(fileOutStream);
				}

				AlfaMMUpdateInfo info = AlfaMMUpdateManager.ReadUpdateFile(file);
				info.IgnoreCaseSensitivity = bIgnoreCaseSensitivity;
				info.IgnoreConfigCulure = bIgnoreConfigCulure;
				AlfaMMUpdateManager.CheckUpdateCulture(info, ModelSource);
				AlfaMMUpdateManager.CreateUpdateConfigHistoryEntry(ModelSource, info, AlfaMMUpdateHistoryInfo.State.Pending);
				PrepareTreeUpdate(trRoot, SelectedNode);
			}
			catch (Exception e)
			{
				LogHelper.WriteError(LogSubjects.General, "MMUtilities.UpdateConfig", e);
				state.SetError(e);
			}
		}

		/// <summary>
		/// Chooses a grid descriptor from the node's Tag. The mmConfigRoot test comes before the
		/// general AlfaMMUpdateInfo test, so the configuration node gets the tag-aware descriptor
		/// while the deployment node falls through to the plain one. GridChanged is set even when
		/// the method returns early.
		/// </summary>
		public override void SetPropertyGridObject(AlfaExplNode aNode)
		{
			state.GridChanged = true;
			if (aNode == null || grid == null) return;
			grid.SelectedObject = null;
			AlfaObjDescriptor aDescr = null;
			if (aNode.Tag is AlfaEnvOptions)
			{
				aDescr = new AlfaEnvOptionsDescriptor(grid, (aNode.Tag as AlfaEnvOptions));
			}
			else if (aNode == mmConfigRoot && aNode.Tag is AlfaMMUpdateInfo)
			{
				// Tags are rescanned on each selection of the configuration node, so the
				// descriptor always lists the meta-model's current tags.
				ms.ExpandManager.MetaModelTags.Clear();
				AlfaMMDesignManager.RescanTags(ms, ms.ExpandManager.MetaModelTags);
				aDescr = new AlfaMMUpdateConfigInfoDescriptor(grid, (aNode.Tag as AlfaMMUpdateInfo), ms.ExpandManager.MetaModelTags);
			}
			else if (aNode.Tag is AlfaMMUpdateInfo)
			{
				aDescr = new AlfaMMUpdateInfoDescriptor(grid, (aNode.Tag as AlfaMMUpdateInfo));

			}
			else if (aNode.Tag is AlfaVocInfo)
			{
				aDescr = new AlfaVocInfoDescriptor(grid, (aNode.Tag as AlfaVocInfo));
			}
			if (aDescr != null)
			{
				grid.SelectedObject = aDescr;
				// Both member and method changes in the descriptor call OnNodeChanged.
				aDescr.OnMemberChangeEvent += OnNodeChanged;
				aDescr.OnMethodChangeEvent += OnNodeChanged;
			}
		}

		/// <summary>
		/// Only edits to environment options set ExpandManager.Changed. Setting it turns off the
		/// many menu entries that require no pending change.
		/// </summary>
		public void OnNodeChanged(object sender, AlfaDEventArgs e)
		{
			state.GridChanged = true;
			AlfaExplNode node = SelectedNode;
			if (node == null) return;
			if (node.Tag is AlfaEnvOptions)
			{
				ms.ExpandManager.Changed = true;
			}
		}

		/// <summary>
		/// Opens the repository changes dialog; PreprocessEvent also routes CmRepoSync here.
		/// </summary>
		public void CmRepoSync(PresentationEvent ev)
		{
			try
			{
				CreateEditEvent(ev, "CmRepoSync", "MMRepositoryChangesDlg", false);
			}
			catch (Exception e)
			{
				state.SetError(e);
			}
		}

		public void CmRepoGoOnline(PresentationEvent ev)
		{
			try
			{
				this.PrepareTreeUpdate(trRoot, SelectedNode);
			}
			catch (Exception e)
			{
				state.SetError(e);
			}
		}

		public void CmRepoGoOffline(PresentationEvent ev)
		{
			try
			{
				// FillObjectContextMenu enables this command and CmRepoReset only while
				// RepositoryManager is non-null.
				ms.ExpandManager.RepositoryManager.GoOffline();
				this.PrepareTreeUpdate(trRoot, SelectedNode);
			}
			catch (Exception e)
			{
				state.SetError(e);
			}
		}

		public void CmRepoReset(PresentationEvent ev)
		{
			try
			{
				ms.ExpandManager.RepositoryManager.ResetLocalRepository();
				this.PrepareTreeUpdate(trRoot, SelectedNode);
			}
			catch (Exception e)
			{
				state.SetError(e);
			}
		}

		#endregion
		#endregion

		#region Private Fields
		/// <summary>
		/// Used both as the settings key and as the module name returned by GetExpandModuleName.
		/// </summary>
		private const String ModuleName = "UtilDesigner";
		private AlfaExplNode root = null;
		private AlfaExplNode mmDeployRoot = null;
		private AlfaExplNode mmConfigRoot = null;
		private AlfaExplNode trRoot = null;
		private AlfaExplNode helpMgrRoot = null;
		/// <summary>
		/// Compared by reference in FillObjectContextMenu to select the repository menu.
		/// </summary>
		private AlfaExplNode repoMngrRoot = null;

		private AlfaMMUpdateInfo updateInfo = null;
		private AlfaMMUpdateInfo updateConfigInfo = null;

		private AlfaTranslationManager trMan = null;

		/// <summary>
		/// Rebuilt by RescanTree: allOriginals holds the scanned original vocabularies and
		/// allSources one entry per vocabulary with its original count.
		/// </summary>
		private AlfaVocabularyArray allOriginals = null;
		private List<AlfaSourceInfo> allSources = null;
		#endregion
	}
}
