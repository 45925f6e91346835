/*
 * Builds and drives a designer tree of utility commands for meta-model deployment, configuration
 * update files, help assistants and translation vocabularies. Init creates the translation
 * manager, explorer and property grid, prepares the two update-info objects, then RescanTree
 * builds the node tree whose root and group nodes are kept in fields. FillObjectContextMenu picks
 * menu entries by comparing the selected node with those stored nodes or by the type of its Tag,
 * and each entry's command string names one of the public Cm handlers. PreprocessEvent turns some
 * commands into dialogs before the base class dispatches them. Handlers report failures through
 * state.SetError and hand produced files back to the browser through ev.Result. Many entries are
 * disabled while ms.ExpandManager.Changed is set, which OnNodeChanged sets when environment
 * options are edited in the grid.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using AlfaCore;
using QuanoLix;
using PrideRen;
using System.Xml;

namespace ZendeLin
{
  /// <summary>
  /// Designer for the meta-model utilities.
  /// </summary>
  public class AlfaUtilitiesDesigner : ExpandDesignerBase
  {
    #region Fields

    // Module name
    const string ModuleName = "UtilDesigner";

    /// <summary>
    /// The stored nodes let the menu, prompt and handler code recognise the selected node by
    /// reference; RescanTree replaces all of them, so a node captured before a rescan no longer
    /// matches. root carries the environment options as its Tag and is the node passed to
    /// PrepareTreeUpdate after a reset.
    /// </summary>
    AlfaExplNode root = null;
    /// <summary>
    /// The deployment group node; its Tag is the current updateInfo object.
    /// </summary>
    AlfaExplNode mmDeployRoot = null;
    /// <summary>
    /// The configuration group node; its Tag is the current updateConfigInfo, and
    /// SetPropertyGridObject gives this node its own descriptor, separate from the one used for
    /// other update infos.
    /// </summary>
    AlfaExplNode mmConfigRoot = null;
    /// <summary>
    /// Parent of the per-culture vocabulary nodes; its Tag is trMan, which no grid descriptor
    /// matches.
    /// </summary>
    AlfaExplNode trRoot = null;
    /// <summary>
    /// Tagged with a plain string, so only the reference comparisons in the menu and handlers
    /// select behaviour for it.
    /// </summary>
    AlfaExplNode helpMgrRoot = null;
    AlfaExplNode repoMngrRoot = null;

    /// <summary>
    /// Deployment settings edited in the grid, consumed by CmCreateAMMFile and replaced by a new
    /// object in CmResetAMMFile.
    /// </summary>
    AlfaMMUpdateInfo updateInfo = null;
    /// <summary>
    /// Configuration update settings; InitializeUpdateConfigInfo replaces the object, while
    /// CmCreateConfigAMMFile changes its filter and model in place.
    /// </summary>
    AlfaMMUpdateInfo updateConfigInfo = null;

    /// <summary>
    /// Created in Init before RescanTree, because building the tree reads originals and vocabulary
    /// info through it.
    /// </summary>
    AlfaTranslationManager trMan = null;

    /// <summary>
    /// Both collections are rebuilt by every RescanTree; allSources gives one vocabulary node per
    /// source under each culture node.
    /// </summary>
    AlfaVocabularyArray allOriginals = null;
    List<AlfaSourceInfo> allSources = null;

    #endregion

    #region Constructor

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="aView">Underlying TorlafenView Object</param>
    /// <param name="aControl">Underlying TorlafenControl Object</param>
    public AlfaUtilitiesDesigner(AlfaView aView, AlfaControl aControl)
      : base(aView, aControl)
    {
      // The key is the same constant that GetExpandModuleName returns.
      settingsKey = ModuleName;
    }
    #endregion

    #region Overwritten members

    /// <summary>
    /// Returns the correct tree node menu.
    /// </summary>
    /// <param name="aNode">tree node</param>
    /// <returns>menu</returns>
    protected override WebDesignerMenu GetTreeNodeMenu(AlfaExplNode aNode)
    {
      // A new menu is built on every request and also stored in state.Menu before it is returned.
      WebDesignerMenu menu = new WebDesignerMenu();
      FillContextMenu(menu, aNode);
      state.Menu = menu;
      return menu;
    }
    #endregion

    #region Public members

    /// <summary>
    /// Fills the context menu based on the tag of the currently selected node.
    /// </summary>
    /// <param name="aMenu">menu to be filled</param>
    /// <param name="aNode">selected node</param>
    public void FillContextMenu(WebDesignerMenu aMenu, AlfaExplNode aNode)
    {
      // With no node, nothing is added and no navigation entries are created, so the menu stays
      // empty.
      if (aNode == null)
        return;

      // Object-specific entries come first; navigation entries are appended after them.
      FillObjectContextMenu(aMenu, aNode);
      aMenu.CreateNavigationMenu();
    }
    #endregion

    /// <summary>
    /// Fills the context menu for the object belonging to the specified node.
    /// </summary>
    /// <param name="aMenu">menu to be filled</param>
    /// <param name="aNode">selected node</param>
    private void FillObjectContextMenu(WebDesignerMenu aMenu, AlfaExplNode aNode)
    {
      // Branches are tested in order and only the first match adds items. The root node carries
      // the environment options as its Tag, so this first branch serves it. A node tagged with an
      // update info that is neither stored group node matches no branch and gets only navigation
      // entries.
      if (aNode.Tag is AlfaEnvOptions)
      {
        aMenu.AddItem(Tr.Translate("Rescan"), "CmRescan");
        aMenu.AddSeparator();
        // The third argument enables the item; it is false while ms.ExpandManager.Changed is set,
        // that is, after environment options were edited through the grid.
        aMenu.AddItem(Tr.Translate("Set Current Tag..."), "CmSetCurrentTag", !ms.ExpandManager.Changed);
        aMenu.AddItem(Tr.Translate("Generate Meta-Model Information..."), "CmPublicateMMInfo", !ms.ExpandManager.Changed);
        aMenu.AddItem(Tr.Translate("Export All Queries..."), "CmExportAllQueriesFromReports", !ms.ExpandManager.Changed);
        aMenu.AddSeparator();
        // An empty command string makes the item a parent whose children carry the actual
        // commands.
        PrideRen.Expand.WebDesignerMenuItem migrationItem = aMenu.AddItem(Tr.Translate("Configuration Culture Meta-Model Texts Migration..."), "", !ms.ExpandManager.Changed);
        migrationItem.AddItem(Tr.Translate("Update Report XML Configuration Texts..."), "CmConfigCultureMMReportTextsMigration");
        migrationItem.AddItem(Tr.Translate("Update Workflow XML Configuration Texts..."), "CmConfigCultureMMWorkflowTextsMigration");
        migrationItem.AddItem(Tr.Translate("Update Publication XML Configuration Texts..."), "CmConfigCultureMMPublicationTextsMigration");
        aMenu.AddSeparator();
      }
      else if (aNode == repoMngrRoot)
      {
        aMenu.AddItem(Tr.Translate("Synchronize Changes..."), "CmRepoSync", !ms.ExpandManager.Changed);
        aMenu.AddSeparator();
        // Go Online and Go Offline are mutually exclusive: one is enabled only without a
        // RepositoryManager, the other only with one. Reset also needs a RepositoryManager.
        aMenu.AddItem(Tr.Translate("Go Online..."), "CmRepoGoOnline", !ms.ExpandManager.Changed && ms.ExpandManager.RepositoryManager == null);
        aMenu.AddItem(Tr.Translate("Go Offline..."), "CmRepoGoOffline", !ms.ExpandManager.Changed && ms.ExpandManager.RepositoryManager != null);
        aMenu.AddSeparator();
        aMenu.AddItem(Tr.Translate("Reset Local Repository..."), "CmRepoReset", !ms.ExpandManager.Changed && ms.ExpandManager.RepositoryManager != null);
      }
      else if (aNode == mmDeployRoot)
      {
        // Unlike the configuration entries, the deployment entries have no enable condition.
        aMenu.AddItem(Tr.Translate("Create Deployment"), "CmCreateAMMFile");
        aMenu.AddSeparator();
        aMenu.AddItem(Tr.Translate("Reset Deployment"), "CmResetAMMFile");
        aMenu.AddSeparator();
      }
      else if (aNode == mmConfigRoot)
      {
        aMenu.AddItem(Tr.Translate("Create Configuration Meta-Model Update File"), "CmCreateConfigAMMFile", !ms.ExpandManager.Changed);
        aMenu.AddSeparator();
        aMenu.AddItem(Tr.Translate("Reset Configuration Meta-Model Update File"), "CmResetConfigAMMFile", !ms.ExpandManager.Changed);
        aMenu.AddSeparator();

        // update from the master database
        if (!ms.ExpandManager.Changed && ms.Alias != null && ms.MasterAlias != null)
        {
          PrideRen.Expand.WebDesignerMenuItem masterItem = aMenu.AddItem(Tr.Translate("Update Meta-Model Configuration from Master Database"), "");
          masterItem.AddItem(Tr.Translate("Case-Sensitivity and Configuration Culture Check"), "CmUpdateConfigFromMaster", ms.Alias.MasterDatabasePermitted);
          masterItem.AddItem(Tr.Translate("No Case-Sensitivity Check"), "CmUpdateConfigFromMasterNoCaseSensitivityCheck", ms.Alias.MasterDatabasePermitted);
          masterItem.AddItem(Tr.Translate("No Configuration Culture Check"), "CmUpdateConfigFromMasterNoConfigCultureCheck", ms.Alias.MasterDatabasePermitted);
          masterItem.AddItem(Tr.Translate("No Case-Sensitivity and No Configuration Culture Check"), "CmUpdateConfigFromMasterNoCaseSensitivityNoConfigCultureCheck", ms.Alias.MasterDatabasePermitted);
        }

        // update from a file
        if (!ms.ExpandManager.Changed)
        {
          // These four commands map to the CmUpdateConfig handlers, which receive the uploaded
          // stream and pass two ignore flags to UpdateConfig.
          PrideRen.Expand.WebDesignerMenuItem updateItem = aMenu.AddItem(Tr.Translate("Update Meta-Model Configuration"), "");
          updateItem.AddItem(Tr.Translate("Case-Sensitivity and Configuration Culture Check"), "CmUpdateConfig", !ms.ExpandManager.Changed);
          updateItem.AddItem(Tr.Translate("No Case-Sensitivity Check"), "CmUpdateConfigNoCaseSensitivityCheck", !ms.ExpandManager.Changed);
          updateItem.AddItem(Tr.Translate("No Configuration Culture Check"), "CmUpdateConfigNoConfigCultureCheck", !ms.ExpandManager.Changed);
          updateItem.AddItem(Tr.Translate("No Case-Sensitivity and No Configuration Culture Check"), "CmUpdateConfigNoCaseSensitivityNoConfigCultureCheck", !ms.ExpandManager.Changed);
        }

        // History and anonymize commands are opened as dialogs by PreprocessEvent.
        if (!ms.ExpandManager.Changed)
          aMenu.AddItem(Tr.Translate("Show Meta-Model Configuration History..."), "CmShowUpdateHistory");
        if (!ms.ExpandManager.Changed)
          aMenu.AddItem(Tr.Translate("Anonymize Data..."), "CmAnonymizeData");
      }
      else if (aNode == helpMgrRoot)
      {
        // Import receives the uploaded spreadsheet as a stream; see CmImportAutomatedAssistans.
        aMenu.AddItem(Tr.Translate("Export Automated Assistants..."), "CmExportAutomatedAssistans");
        aMenu.AddItem(Tr.Translate("Import Automated Assistants..."), "CmImportAutomatedAssistans");
        aMenu.AddSeparator();
      }
      else if (aNode == trRoot)
      {
        // GetCommandPrompt supplies a confirmation question for this command on the vocabularies
        // node.
        aMenu.AddItem(Tr.Translate("Scan for Originals..."), "CmRescanOriginals", !ms.ExpandManager.Changed);
        aMenu.AddSeparator();
        aMenu.AddItem(Tr.Translate("Export Vocabularies with Unique Identifiers..."), "CmSaveWithUniqueIds");
        // The bucket upload entry appears only when an advanced Google translation service is
        // defined; CmUploadToBucket loops over all such services.
        if (AlfaTranslationServicesManager.IsGoogleAdvancedServiceDefined)
        {
          aMenu.AddSeparator();
          aMenu.AddItem(Tr.Translate("Upload Files to Google Bucket (for Glossary/Model Creation)..."), "CmUploadToBucket");
        }
      }
      else if (aNode.Tag is AlfaMMCulture)
      {
        // Culture nodes offer only this import, which CmUpdateTranslationUniqueIds fills from a
        // properties stream.
        aMenu.AddItem(Tr.Translate("Import Vocabularies With Unique Identifiers..."), "CmUpdateTranslationUniqueIds");
      }
      else if (aNode.Tag is AlfaVocInfo)
      {
        // The is-check of this branch guarantees the cast succeeds.
        AlfaVocInfo voc = (AlfaVocInfo)aNode.Tag;
        // Two format submenus, each with and without automated translations, lead to four handlers
        // that differ only in the file kind and the final Export flag.
        PrideRen.Expand.WebDesignerMenuItem saveAsItem = aMenu.AddItem(Tr.Translate("Save As..."), "");
        PrideRen.Expand.WebDesignerMenuItem excelItem = saveAsItem.AddItem("Excel file (.xlsx)", "");
        excelItem.AddItem("Include automated translations", "CmSaveAs");
        excelItem.AddItem("Do not include automated translations", "CmSaveAs_noAuto");
        PrideRen.Expand.WebDesignerMenuItem vocItem = saveAsItem.AddItem("Vocabulary file (.voc)", "");
        vocItem.AddItem("Include automated translations", "CmSaveAsVoc");
        vocItem.AddItem("Do not include automated translations", "CmSaveAsVoc_noAuto");
        aMenu.AddItem(Tr.Translate("Update Customer Translation..."), "CmUpdateTranslation");
        aMenu.AddItem(Tr.Translate("Reset Customer Translation"), "CmDeleteCustomTranslation");

        // low-confidence translations are only offered for non-English configuration vocabularies
        bool canGetAutoTranslations = false;
        // All four source tests upper-case both sides, so "platform" or "Platform" is excluded as
        // well. The item is offered only when the culture is not 1033, the source is none of the
        // four listed, and automated translations are enabled globally.
        if (voc.Culture != 1033
          && voc.Source.ToUpper() != "ITPlan".ToUpper()
          && voc.Source.ToUpper() != "PLATFORM".ToUpper()
          && voc.Source.ToUpper() != "Extensions".ToUpper()
          && voc.Source.ToUpper() != "DesignTemplates".ToUpper()
          && AlfaTranslationServicesManager.AutomatedTranslationsEnabled)
          canGetAutoTranslations = true;
        if (canGetAutoTranslations)
          aMenu.AddItem(Tr.Translate("Get Low-Confidence Translations"), "CmGetLowConfidenceTranslations", canGetAutoTranslations);
        aMenu.AddSeparator();
      }
    }

    /// <summary>
    /// Rebuilds the tree.
    /// </summary>
    private void RescanTree()
    {
      // get all originals
      allOriginals = new AlfaVocabularyArray();
      // allSources receives one entry per original vocabulary, in compilation order, with its
      // original count.
      allSources = new List<AlfaSourceInfo>();
      // Uses ScanExecutedBy.Caches, the same call the Save As handlers make; CmRescanOriginals
      // uses Scan instead.
      AlfaVocCompilation compilation = trMan.ReadOriginals(null, true, false, AlfaTranslationManager.ScanExecutedBy.Caches, false);
      compilation.GetAllVocabularies(allOriginals);
      // If the compilation yields three vocabularies, allSources gets three entries, and each
      // culture node later gets three children in that order.
      for (int i = 0; i < allOriginals.Count; i++)
      {
        AlfaSourceInfo sourceInfo = new AlfaSourceInfo(allOriginals[i].Source);
        sourceInfo.OriginalCount = allOriginals[i].Count;
        allSources.Add(sourceInfo);
      }

      // Replaces the whole explorer tree; every stored node field is reassigned below.
      explorer.rootNode = new AlfaExplNode();

      root = explorer.rootNode.CreateNode(Tr.Translate("Utilities")) as AlfaExplNode;
      // The environment options as Tag make both the menu and the property grid treat the root by
      // type.
      root.Tag = ms.EnvOptions;
      root.Picture = GROUP;
      root.IsExpanded = true;
      root.HasMenu = true;

      mmDeployRoot = root.CreateNode(Tr.Translate("Meta-Model Deployment")) as AlfaExplNode;
      // The Tag is the object held in updateInfo at this moment; CmResetAMMFile later swaps the
      // selected node's Tag when it replaces the object.
      mmDeployRoot.Tag = updateInfo;
      mmDeployRoot.Picture = "DB";
      mmDeployRoot.HasMenu = true;

      mmConfigRoot = root.CreateNode(Tr.Translate("Meta-Model Configuration")) as AlfaExplNode;
      // Tagged with updateConfigInfo, so InitializeUpdateConfigInfo must run before this, as Init
      // does.
      mmConfigRoot.Tag = updateConfigInfo;
      mmConfigRoot.Picture = "DB";
      mmConfigRoot.HasMenu = true;

      helpMgrRoot = root.CreateNode(Tr.Translate("Help Manager")) as AlfaExplNode;
      // A string Tag matches none of the type checks in the menu or grid code.
      helpMgrRoot.Tag = "HelpManager";
      helpMgrRoot.Picture = GROUP;
      helpMgrRoot.HasMenu = true;

      trRoot = root.CreateNode(Tr.Translate("Vocabularies")) as AlfaExplNode;
      trRoot.Tag = trMan;
      trRoot.Picture = GROUP;
      trRoot.HasMenu = true;
      // Must run after trRoot is created and allSources is filled, since it adds children to
      // trRoot for every source.
      CreateTranslationTree();
    }

    
    /// <summary>
    /// Create a tree node for translations.
    /// </summary>
    private void CreateTranslationTree()
    {
      // Each configured culture gets one node with one child per source; two cultures and five
      // sources give two culture nodes and ten vocabulary nodes.
      for (int i = 0; i < ms.MultiCultureManager.MMCultures.Count; i++)
      {
        AlfaMMCulture culture = ms.MultiCultureManager.MMCultures[i];
        AlfaExplNode cultureNode = trRoot.CreateNode(culture.DisplayName) as AlfaExplNode;
        cultureNode.Tag = culture;
        cultureNode.HasMenu = true;
        cultureNode.Picture = "MMCulture";
        for (int j = 0; j < allSources.Count; j++)
        {
          string source = allSources[j].Source;
          // Vocabulary info is read for the culture's BaseCulture; the Culture and Source of that
          // info are what the vocabulary handlers later read, save or import.
          AlfaVocInfo voc = trMan.ReadVocabularyInfo(culture.BaseCulture, source);

          // The caption is the source name, and the Tag is the vocabulary info that every
          // vocabulary handler takes from SelectedNode.Tag.
          AlfaExplNode vocNode = cultureNode.CreateNode(allSources[j].Source) as AlfaExplNode;
          vocNode.Tag = voc;
          vocNode.HasMenu = true;
          vocNode.Picture = "Action";
        }
      }
    }

    /// <summary>
    /// Creates a deployment node in the left tree.
    /// </summary>
    AlfaExplNode CreateMMUpdateInfoNode(AlfaMMUpdateInfo anInfo)
    {

      // The node hangs under mmDeployRoot with the info's name as caption; its update-info Tag
      // gives it the general update-info grid descriptor.
      AlfaExplNode node = mmDeployRoot.CreateNode(anInfo.Name) as AlfaExplNode;
      node.Tag = anInfo;
      node.HasMenu = true;
      node.Picture = "DB";
      return node;
    }

    /// <summary>
    /// Creates a vocabulary node in the left tree.
    /// </summary>
    AlfaExplNode CreateVocNode(AlfaVocInfo aVoc)
    {
      // Unlike CreateTranslationTree, this places the node directly under trRoot and captions it
      // with the info's ToString.
      AlfaExplNode node = trRoot.CreateNode(aVoc.ToString()) as AlfaExplNode;
      node.Tag = aVoc;
      node.HasMenu = true;
      node.Picture = "Action";
      return node;
    }
    #region Event handlers

    /// <summary>
    /// Event handler for Rescan event.
    /// </summary>
    /// <param name="ev"></param>
    public void CmRescan(PresentationEvent ev)
    {
      // Rebuilds all nodes and both cached collections from a fresh read of originals.
      RescanTree();
    }

    /// <summary>
    /// Create configuration meta-model update file.
    /// </summary>
    /// <param name="ev"></param>
    public void CmCreateConfigAMMFile(PresentationEvent ev)
    {
      try
      {
        // Works on the shared updateConfigInfo directly, so the new filter, model and file name
        // stay on it after the call.
        AlfaMMUpdateInfo anInfo = updateConfigInfo;
        AlfaMetaModelInfo mInfo = anInfo.MetaModelInfo;

        // determine filter
        AlfaStrArray tags = new AlfaStrArray();
        // A null IncludeTags is treated as an empty tag set.
        if (anInfo.IncludeTags != null)
          tags = anInfo.IncludeTags;

        // retrieve meta-model and tags
        mInfo.Filter = new IxviDexInfoFilter();
        // The filter is rebuilt on every run from the current include tags.
        mInfo.Filter.Tags.Set(tags);
        mInfo.ContainsEnvOptions = true;

        anInfo.IsPrimaryConfig = ms.MultiConfigManager.IsPrimary;

        // retrieve meta-model Information
        AlfaMetaModel newModel = AlfaMMDesignManager.GetFilteredMetaModel(ms, mInfo, true);
        newModel.Assemblies = anInfo.MetaModel.Assemblies;

        newModel.GuideViews = anInfo.MetaModel.GuideViews;
        newModel.GuidePages = anInfo.MetaModel.GuidePages;
        newModel.GuidePageProject = anInfo.MetaModel.GuidePageProject;
        // Reference data is copied into the new model's manager rather than assigned, unlike the
        // guide members above.
        newModel.ReferenceDataManager.CopyFrom(anInfo.MetaModel.ReferenceDataManager);

        anInfo.MetaModel = newModel;

        // The file goes to the temp path, named from the prefix, a time stamp and the "amm"
        // extension; CmCreateAMMFile uses the same pattern.
        anInfo.FileName = Path.Combine(AlfaRunTimeEnv.TmpPhysicalPath, Utils.CreateFileNameWithTime("AlfaMMConfig", "amm"));

        // clear vocabularies, since the file is created without.
        if (anInfo.Vocabularies != null)
          anInfo.Vocabularies.Clear();

        // The path is returned to the browser, but unlike the vocabulary exports it is not added
        // to TmpFiles.
        AlfaMMUpdateManager.CreateUpdateFile(ms, anInfo);

        // let the browser handle the rest (just send event back with results)
        ev.Result = anInfo.FileName;
      }
      catch (Exception ex)
      {
        // On failure ev.Result stays unset and the error is shown through state.
        state.SetError(ex);
      }
    }

    /// <summary>
    /// Reset configuration meta-model update file.
    /// </summary>
    /// <param name="ev"></param>
    public void CmResetConfigAMMFile(PresentationEvent ev)
    {
      try
      {
        // The menu offers this only on mmConfigRoot, so the selected node is expected to be that
        // node.
        InitializeUpdateConfigInfo();

        // set in selected node and update tree
        this.SelectedNode.Tag = updateConfigInfo;

        // prepare browser tree-update
        PrepareTreeUpdate(root, updateConfigInfo);

      }
      catch (Exception ex)
      {
        state.SetError(ex);
      }
    }

    /// <summary>
    /// Resets configuration settings to a minimal profile: only environment options are included,
    /// and every other content flag is off.
    /// </summary>
    public void InitializeUpdateConfigInfo()
    {
      updateConfigInfo = new AlfaMMUpdateInfo(AlfaMMUpdateInfo.Modes.Configuration, new AlfaMetaModelInfo(AlfaMetaModelInfo.Types.Config), null);
      updateConfigInfo.MetaModel = new AlfaMetaModel();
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
      updateConfigInfo.MetaModelInfo.ContainsResourceBundles = false;
      updateConfigInfo.MetaModelInfo.ContainsIcons = false;
      updateConfigInfo.MetaModelInfo.ContainsPublications = false;
      updateConfigInfo.MetaModelInfo.ContainsDiagrams = false;
      updateConfigInfo.MetaModelInfo.ContainsDbExtensions = false;
      updateConfigInfo.MigrateWorkflows = false;
      updateConfigInfo.RemoveAllGuidePages = false;
      // No tags to remove and an empty include list, which CmCreateConfigAMMFile turns into an
      // empty tag filter.
      updateConfigInfo.RemoveTagsAsString = "";
      updateConfigInfo.IncludeTags = new AlfaStrArray();
      updateConfigInfo.RemoveConfig = false;
      // Vocabularies may already be populated by the constructor; clearing keeps the configuration
      // file free of them.
      if (updateConfigInfo.Vocabularies != null)
        updateConfigInfo.Vocabularies.Clear();

      // Captured here and captured again in CmCreateConfigAMMFile, so the file reflects the
      // primary flag at creation time.
      updateConfigInfo.IsPrimaryConfig = ms.MultiConfigManager.IsPrimary;

    }

    /// <summary>
    /// Create meta-model deployment/update file.
    /// </summary>
    /// <param name="ev"></param>
    public void CmCreateAMMFile(PresentationEvent ev)
    {
      try
      {
        // mInfo refers to updateInfo's own info object, so flags forced below stay set after the
        // call.
        AlfaMetaModelInfo mInfo = updateInfo.MetaModelInfo;

        // Icons: if the model's icon manager is empty, icons from ms are merged only when
        // ContainsIcons was requested; if the model already holds icons, ContainsIcons is forced
        // on so they are written.
        if (updateInfo.MetaModel.ModelSource.IconManager.IsEmpty())
        {
          if (mInfo.ContainsIcons)
            updateInfo.MetaModel.ModelSource.IconManager.MergeContent(ms.IconManager, true);
        }
        else
          mInfo.ContainsIcons = true;

        // multi cultures
        if (mInfo.ContainsMultiCultures)
          updateInfo.MetaModel.ModelSource.MultiCultureManager.Set(ms.MultiCultureManager);

        // Requesting configuration name and version forces environment options in; this must
        // precede the env-options copy just below.
        if (updateInfo.IncludeConfigurationNameAndVersion)
          mInfo.ContainsEnvOptions = true;

        // envoptions
        if (mInfo.ContainsEnvOptions)
          updateInfo.MetaModel.ModelSource.EnvOptions.Set(ms.EnvOptions);

        // write the vocabularies in the mm
        if (mInfo.ContainsVocabularies)
          AlfaMMDesignManager.GetMMVocs(ms, updateInfo.MetaModel, mInfo);

        // save the metamodel info into a file
        updateInfo.FileName = Path.Combine(AlfaRunTimeEnv.TmpPhysicalPath, Utils.CreateFileNameWithTime("AlfaMMConfig", "amm"));

        // Produces the file at the path set just before; the browser receives that path through
        // ev.Result.
        AlfaMMUpdateManager.CreateUpdateFile(ms, updateInfo);

        // let the browser handle the rest (just send event back with results)
        ev.Result = updateInfo.FileName;

      }
      catch (Exception ex)
      {
        // Errors leave ev.Result unset and appear through state.
        state.SetError(ex);
      }
    }

    /// <summary>
    /// Reset the deployment/update file.
    /// </summary>
    /// <param name="ev"></param>
    public void CmResetAMMFile(PresentationEvent ev)
    {
      try
      {
        // Same setup as in Init, plus explicit false flags; unlike the configuration profile,
        // environment options are off here.
        updateInfo = new AlfaMMUpdateInfo(AlfaMMUpdateInfo.Modes.Configuration, new AlfaMetaModelInfo(AlfaMetaModelInfo.Types.Config), null);
        updateInfo.MetaModel = new AlfaMetaModel();
        updateInfo.MetaModelInfo.Filter = IxviDexInfoFilter.Empty;
        updateInfo.MetaModelInfo.ContainsEnvOptions = false;
        updateInfo.MetaModelInfo.ContainsMultiCultures = false;
        updateInfo.MetaModelInfo.ContainsAPICultures = false;
        updateInfo.MetaModelInfo.ContainsVocabularies = false;
        updateInfo.MetaModelInfo.ContainsIcons = false;
        updateInfo.MigrateWorkflows = false;
        updateInfo.RemoveAllGuidePages = false;
        updateInfo.RemoveTagsAsString = "";

        // set in selected node and update tree
        this.SelectedNode.Tag = updateInfo;

        // prepare browser tree-update
        PrepareTreeUpdate(root, updateInfo);
      }
      catch (Exception ex)
      {
        state.SetError(ex);
      }
    }

    /// <summary>
    /// Event handler for set current tag event.
    /// </summary>
    /// <param name="ev"></param>
    public void CmSetCurrentTag(PresentationEvent ev)
    {
      try
      {
        // Opens the edit dialog named "SetCurrentTag" through the base helper.
        CreateEditEvent(ev, "CmSetCurrentTag", "SetCurrentTag");
      }
      catch (Exception ex)
      {
        state.SetError(ex);
      }
    }

    /// <summary>
    /// Event handler for Delete Custom Translation event.
    /// </summary>
    /// <param name="ev"></param>
    public void CmDeleteCustomTranslation(PresentationEvent ev)
    {
      try
      {
        AlfaExplNode node = SelectedNode;
        // Any selection other than a vocabulary node is ignored without a message.
        if (node.Tag is AlfaVocInfo)
        {
          AlfaVocInfo voc = node.Tag as AlfaVocInfo;
          // The vocabulary is read by the culture and source stored in the node's info.
          AlfaVocabulary vocabulary = trMan.ReadVocabulary(voc.Culture, voc.Source);
          if (vocabulary != null)
          {
            // The vocabulary is cleared and saved, and the cached count is zeroed so the grid
            // shows zero without another read.
            vocabulary.ClearCustomTranslation();
            AlfaMMUpdateErrorInfo errorInfo = new AlfaMMUpdateErrorInfo(ms);
            trMan.SaveVocabulary(vocabulary, errorInfo, false);
            voc.CustomTranslationCount = 0;
          }
          // Runs even when no vocabulary was found, so the node is still redrawn.
          PrepareTreeUpdate(node, voc);
        }
      }
      catch (Exception ex)
      {
        state.SetError(ex);
      }
    }

    /// <summary>
    /// Event handler for command prompt event.
    /// </summary>
    public override string GetCommandPrompt(string aCmd)
    {
      // An empty string is returned for no selection, an untagged node, or any command without a
      // prompt.
      if (SelectedNode == null || SelectedNode.Tag == null)
        return "";

      // Delete, low-confidence and rescan prompts each return a translated question formatted with
      // the vocabulary's ToString where one is shown.
      if (aCmd == "CmDelete")
      {
        AlfaExplNode currNode = SelectedNode;
        AlfaExplNode parentNode = SelectedNode.Parent as AlfaExplNode;

        if (currNode.Tag is AlfaVocInfo)
        {
          AlfaVocInfo currVoc = (AlfaVocInfo)currNode.Tag;
          string result = string.Format(Tr.Translate("Would you like to delete the vocabulary {0}?"), currVoc.ToString());
          return result;
        }

      }

      // Get low-confidence translations
      if(aCmd == "CmGetLowConfidenceTranslations")
      {
        AlfaExplNode currNode = SelectedNode;
        AlfaExplNode parentNode = SelectedNode.Parent as AlfaExplNode;

        if (currNode.Tag is AlfaVocInfo)
        {
          AlfaVocInfo currVoc = (AlfaVocInfo)currNode.Tag;
          string result = string.Format(Tr.Translate("Would you like to fetch low-confidence translations via the automated translation capability for your meta-model configuration for the vocabulary {0}?"), currVoc.ToString());
          return result;
        }

      }

      // Rescan vocabulary originals
      if (aCmd == "CmRescanOriginals")
      {
        AlfaExplNode currNode = SelectedNode;
        AlfaExplNode parentNode = SelectedNode.Parent as AlfaExplNode;

        // The rescan question is given only for the vocabularies node itself.
        if (currNode == trRoot)
        {
          string result = Tr.Translate("Would you like to scan for originals in the METAMODEL and GUIDEPAGES vocabularies?");
          return result;
        }

      }

      return "";
    }

    #region Help Manager

    /// <summary>
    /// Event handler for export automated assistants event
    /// </summary>
    /// <param name="ev"></param>
    public void CmExportAutomatedAssistans(PresentationEvent ev)
    {
      try
      {

        AlfaExplNode parentNode = SelectedNode;
        // Only the help manager node triggers the export; the export writes into the temp path.
        if (parentNode == helpMgrRoot)
        {
          AlfaStrArray files = AssistantUtils.Export(ms, AlfaRunTimeEnv.TmpPhysicalPath);
          // When the export yields several files, only the first is registered and returned.
          if (files.Count > 0)
          {
            this.TmpFiles.Add(files[0]);

            // let the browser handle the rest (just send event back with results)
            ev.Result = files[0];
          }
        }
      }
      catch (Exception ex)
      {
        state.SetError(ex);
      }
    }
    #endregion

    public void CmExportAllQueriesFromReports(PresentationEvent ev)
    {
      // State is cleared before the null-selection guard, so an earlier message is removed even
      // when nothing runs.
      state.Clear();
      if (SelectedNode == null)
        return;
      try
      {
        // The name depends only on the alias, so for alias "Prod" every run writes
        // "Prod_AllQueries.xlsx" in the temp path.
        string tmpFileName = Path.Combine(AlfaRunTimeEnv.TmpPhysicalPath, ms.Alias.Name + "_AllQueries.xlsx");

        // The steps run in a fixed order: find all queries, check them, save them to the database,
        // then export the same set to Excel; retired objects are left out.
        QueryInfoCheck result = new QueryInfoCheck(ms);

        // switch on AQL & native check
        result.IncludeAQL = true;
        result.IncludeNative = true;
        result.IncludeRetiredObjects = false;

        // determine all query infos
        result.FindAllQueries();

        // determine faulty (violation) query infos
        result.Check();

        // save the queries from reports into the PSQuery table
        result.SaveIntoDatabase();

        // Fill Excel file with query information.
        result.ExportToExcel(tmpFileName);

        // let the browser handle the rest (just send event back with results)
        this.TmpFiles.Add(tmpFileName);
        ev.Result = tmpFileName;
      }
      catch (Exception ex)
      {
        state.SetError(ex);
      }
    }

    public void CmUploadToBucket(PresentationEvent ev)
    {
      try
      {
        // Only the vocabularies node starts the upload.
        AlfaExplNode parentNode = this.SelectedNode;
        if (parentNode == trRoot)
        {
          // GOOGLE Advanced
          string message = "";
          // An exception from one service ends the loop, and its message is appended to the text
          // gathered so far.
          try
          {
            List<AlfaTranslationServiceInfo> serviceInfos = AlfaTranslationServicesManager.GoogleAdvancedServicesDefined;
            if (serviceInfos != null)
            {
              for (int j = 0; j < serviceInfos.Count; j++)
              {
                GoogleTranslatorAdvanced gta = new GoogleTranslatorAdvanced(serviceInfos[j]);
                // Each service adds two result lines: glossary upload, then AutoML upload.
                message += gta.UploadGlossaryFilesToBucket(this.ms) + "\r\n";
                message += gta.UploadAutoMLFilesToBucket(this.ms) + "\r\n";
              }
            }
          }
          catch(Exception ex)
          {
            message += ex.Message + "\r\n";
          }
          // With no service defined and nothing gathered, a fixed notice is shown instead of an
          // empty message.
          if (string.IsNullOrEmpty(message))
            message = Tr.Translate("No files to upload");

          // The gathered text is shown as an info message even when it contains exception text.
          this.state.InfoMessage = message;
        }
      }
      catch (Exception ex)
      {
        state.SetError(ex);
      }
    }

    /// <summary>
    /// Report configuration texts migration
    /// </summary>
    /// <param name="ev"></param>
    public void CmConfigCultureMMReportTextsMigration(PresentationEvent ev)
    {
      try
      {
        // A null or empty result means success; any other text is thrown so the shared catch
        // reports it as an error.
        string resultMessage = this.ms.ReportManager.UpdateConfigTexts(null);

        if (string.IsNullOrEmpty(resultMessage))
          state.InfoMessage = Tr.Translate("Report configuration texts updated in xml definition.");
        else
          throw (new Exception(resultMessage));
      }
      catch (Exception ex)
      {
        state.SetError(ex);
      }
    }

    /// <summary>
    /// Workflow configuration texts migration
    /// </summary>
    /// <param name="ev"></param>
    public void CmConfigCultureMMWorkflowTextsMigration(PresentationEvent ev)
    {
      try
      {
        // Same success convention as the report migration: non-empty text becomes an error.
        string resultMessage = this.ms.WorkflowManager.UpdateConfigTexts(null);

        if (string.IsNullOrEmpty(resultMessage))
          state.InfoMessage = Tr.Translate("Workflow configuration texts updated in xml definition.");
        else
          throw (new Exception(resultMessage));
      }
      catch (Exception ex)
      {
        state.SetError(ex);
      }
    }

    /// <summary>
    /// Publication configuration texts migration
    /// </summary>
    /// <param name="ev"></param>
    public void CmConfigCultureMMPublicationTextsMigration(PresentationEvent ev)
    {
      try
      {
        // Same convention once more, for publications.
        string resultMessage = this.ms.PublicationManager.UpdateConfigTexts(null);

        if (string.IsNullOrEmpty(resultMessage))
          state.InfoMessage = Tr.Translate("Publication configuration texts updated in xml definition.");
        else
          throw (new Exception(resultMessage));
      }
      catch (Exception ex)
      {
        state.SetError(ex);
      }
    }

    /// <summary>
    /// Event handler for save vocabularies with unique IDs event.
    /// </summary>
    /// <param name="ev"></param>
    public void CmSaveWithUniqueIds(PresentationEvent ev)
    {
      try
      {
        AlfaExplNode parentNode = SelectedNode;
        if (parentNode == trRoot)
        {
          // get all originals
          AlfaVocCompilation compilation = trMan.ReadOriginals(null, true, true, AlfaTranslationManager.ScanExecutedBy.Vocabularies, false);
          AlfaVocabularyArray vocabList = new AlfaVocabularyArray();
          compilation.GetAllVocabularies(vocabList);

          // for certain vocabularies that are part of the client configuration, extract the configuration culture vocabularies
          compilation = compilation.GetConfigCompilation();
          for (int i = 0; i < vocabList.Count; i++)
          {
            // Entries with culture 127 are replaced in the list by their configuration vocabulary.
            if (vocabList[i].Culture == 127)
            {
              // Export only the configuration culture of the vocabularies that come from the configuration (0x7F).
              vocabList[i] = vocabList[i].GetConfigVocabulary(); 
            }
          }

          // export using culture 1033 with unique identifiers.
          AlfaStrArray filenames = VocabularyUtils.ExportWithUniqueIds(ms, compilation, vocabList, VocFiles.Excel, AlfaRunTimeEnv.TmpPhysicalPath, 1033);

          if (ms.MultiCultureManager.DefaultCulture.ConfigCulture != 1033)
          {
            // export using the default configuration culture with unique identifiers.
            AlfaStrArray filenames2 = VocabularyUtils.ExportWithUniqueIds(ms, compilation, vocabList, VocFiles.Excel, AlfaRunTimeEnv.TmpPhysicalPath, ms.MultiCultureManager.DefaultCulture.ConfigCulture);
            filenames.AddRange(filenames2);
          }

          // Only the first file name is returned; when the first export produced files, it is one
          // of them.
          if (filenames.Count > 0)
          {
            this.TmpFiles.Add(filenames[0]);

            // let the browser handle the rest (just send event back with results)
            ev.Result = filenames[0];
          }
        }
      }
      catch (Exception ex)
      {
        state.SetError(ex);
      }
    }

    /// <summary>
    /// Event handler for CmSaveAs event.
    /// </summary>
    /// <param name="ev"></param>
    public void CmSaveAs(PresentationEvent ev)
    {
      try
      {
        AlfaExplNode node = SelectedNode;
        if (node.Tag is 
          AlfaVocInfo)
        {
          AlfaVocInfo voc = node.Tag as AlfaVocInfo;
          // The vocabulary is read fresh rather than taken from the node info, so the export
          // reflects stored contents.
          AlfaVocabulary vocabulary = trMan.ReadVocabulary(voc.Culture, voc.Source);
          if (vocabulary != null)
          {
            AlfaVocabularyArray vocabList = new AlfaVocabularyArray();
            vocabList.Add(vocabulary);
            AlfaVocCompilation compilation = trMan.ReadOriginals(null, true, false, AlfaTranslationManager.ScanExecutedBy.Caches, false);
            // Excel file; the final true is the variant the menu labels as including automated
            // translations.
            AlfaStrArray filenames = VocabularyUtils.Export(ms, compilation, vocabList, VocFiles.Excel, AlfaRunTimeEnv.TmpPhysicalPath, true);
            if (filenames.Count > 0)
            {
              this.TmpFiles.Add(filenames[0]);

              // let the browser handle the rest (just send event back with results)
              ev.Result = filenames[0];
            }
          }

        }
      }
      catch (Exception ex)
      {
        state.SetError(ex);
      }
    }

    public void CmSaveAs_noAuto(PresentationEvent ev)
    {
      try
      {
        AlfaExplNode node = SelectedNode;
        if (node.Tag is
          AlfaVocInfo)
        {
          AlfaVocInfo voc = node.Tag as AlfaVocInfo;
          AlfaVocabulary vocabulary = trMan.ReadVocabulary(voc.Culture, voc.Source);
          if (vocabulary != null)
          {
            AlfaVocabularyArray vocabList = new AlfaVocabularyArray();
            vocabList.Add(vocabulary);
            AlfaVocCompilation compilation = trMan.ReadOriginals(null, true, false, AlfaTranslationManager.ScanExecutedBy.Caches, false);
            // Identical to CmSaveAs except the final false, the variant without automated
            // translations.
            AlfaStrArray filenames = VocabularyUtils.Export(ms, compilation, vocabList, VocFiles.Excel, AlfaRunTimeEnv.TmpPhysicalPath, false);
            if (filenames.Count > 0)
            {
              this.TmpFiles.Add(filenames[0]);

              // let the browser handle the rest (just send event back with results)
              ev.Result = filenames[0];
            }
          }

        }
      }
      catch (Exception ex)
      {
        state.SetError(ex);
      }
    }

    /// <summary>
    /// Event handler for CmSaveAsVoc event.
    /// </summary>
    /// <param name="ev"></param>
    public void CmSaveAsVoc(PresentationEvent ev)
    {
      try
      {
        AlfaExplNode node = SelectedNode;
        if (node.Tag is AlfaVocInfo)
        {
          AlfaVocInfo voc = node.Tag as AlfaVocInfo;
          AlfaVocabulary vocabulary = trMan.ReadVocabulary(voc.Culture, voc.Source);
          if (vocabulary != null)
          {
            AlfaVocabularyArray vocabList = new AlfaVocabularyArray();
            vocabList.Add(vocabulary);
            AlfaVocCompilation compilation = trMan.ReadOriginals(null, true, false, AlfaTranslationManager.ScanExecutedBy.Caches, false);

            // Same as CmSaveAs but writes the vocabulary file format.
            AlfaStrArray filenames = VocabularyUtils.Export(ms, compilation, vocabList, VocFiles.Voc, AlfaRunTimeEnv.TmpPhysicalPath, true);
            if (filenames.Count > 0)
            {
              this.TmpFiles.Add(filenames[0]);

              // let the browser handle the rest (just send event back with results)
              ev.Result = filenames[0];
            }
          }

        }
      }
      catch (Exception ex)
      {
        state.SetError(ex);
      }
    }

    public void CmSaveAsVoc_noAuto(PresentationEvent ev)
    {
      try
      {
        AlfaExplNode node = SelectedNode;
        if (node.Tag is AlfaVocInfo)
        {
          AlfaVocInfo voc = node.Tag as AlfaVocInfo;
          AlfaVocabulary vocabulary = trMan.ReadVocabulary(voc.Culture, voc.Source);
          if (vocabulary != null)
          {
            AlfaVocabularyArray vocabList = new AlfaVocabularyArray();
            vocabList.Add(vocabulary);
            AlfaVocCompilation compilation = trMan.ReadOriginals(null, true, false, AlfaTranslationManager.ScanExecutedBy.Caches, false);

            // Vocabulary file format without automated translations.
            AlfaStrArray filenames = VocabularyUtils.Export(ms, compilation, vocabList, VocFiles.Voc, AlfaRunTimeEnv.TmpPhysicalPath, false);
            if (filenames.Count > 0)
            {
              this.TmpFiles.Add(filenames[0]);

              // let the browser handle the rest (just send event back with results)
              ev.Result = filenames[0];
            }
          }

        }
      }
      catch (Exception ex)
      {
        state.SetError(ex);
      }
    }

    /// <summary>
    /// Event handler for Get Low-Confidence Translations
    /// </summary>
    /// <param name="ev"></param>
    public void CmGetLowConfidenceTranslations(PresentationEvent ev)
    {
      try
      {
        // This call will be executed asynchronously
        AlfaVocInfo currentVoc = this.SelectedNode.Tag as AlfaVocInfo;
        AlfaTranslationManagerGetAutoTranslationsInfo info = new AlfaTranslationManagerGetAutoTranslationsInfo();
        // The job info carries culture, source and the requesting user's name and reference.
        info.Culture = currentVoc.Culture;
        info.Source = currentVoc.Source;
        info.UserName = this.ms.User.PersonFullName;
        info.UserReference = this.ms.User.Reference.ToString();

        // The job is registered only when the alias names an application server; otherwise the
        // thrown exception is caught below and shown as an error.
        if(!string.IsNullOrWhiteSpace(this.ms.Alias.ApplicationServer.ServerAlias))
        {
          this.trMan.RegisterGetAutoTranslationsJob(info);
        }
        else
        {
          throw new Exception(Tr.Translate("Server not defined in alias."));
        }

        // The message confirms registration only; the translations themselves are fetched later by
        // the registered job.
        state.InfoMessage = Tr.Translate("The Get Low-Confidence Translations functionality will be executed asynchronously.");
      }
      catch (Exception ex)
      {
        state.SetError(ex);
      }
    }

    /// <summary>
    /// Event handler for rescan originals event.
    /// </summary>
    /// <param name="ev"></param>
    public void CmRescanOriginals(PresentationEvent ev)
    {
      try
      {
        // The returned compilation is not used, and the tree is not rebuilt, so node counts stay
        // as of the last RescanTree until CmRescan runs.
        AlfaVocCompilation compilation = trMan.ReadOriginals(null, true, true, AlfaTranslationManager.ScanExecutedBy.Scan, false);
        state.InfoMessage = Tr.Translate("Scan Originals finished.");
      }
      catch (Exception ex)
      {
        state.SetError(ex);
      }
    }
    #region Help manager

    /// <summary>
    /// Event handler for CmImportAutomatedAssistans event.
    /// </summary>
    /// <param name="ev"></param>
    public void CmImportAutomatedAssistans(PresentationEvent ev, Stream stream)
    {
      try
      {
        AlfaExplNode parentNode = SelectedNode;
        // Any selection other than the help manager node returns without reading the stream.
        if (parentNode != helpMgrRoot)
          return;

        PrideRen.AlfaDataSetExcelReader reader = new PrideRen.AlfaDataSetExcelReader(ms, stream);
        // Column headers are taken from row 1 of the uploaded sheet.
        reader.ColHeaderRow = 1;
        AlfaDataSet assistants = reader.ReadXls();
        

        AlfaDataSet newAssistants = AssistantUtils.CreateEmptyDataSet(ms);

        // Each row is copied into a new data set with the four assistant columns; a column missing
        // from the file becomes empty strings, so a sheet without the HTML file name still imports
        // with "" there.
        for (int i = 0; i < assistants.Count; i++)
        {
          string configOb = "";
          string ob = "";
          string subOb = "";
          string htmlFileName = "";
          
          if (assistants.Columns.Contains(AssistantUtils.ConfigObjectType))
            configOb = assistants.GetString(i, AssistantUtils.ConfigObjectType);
          if (assistants.Columns.Contains(AssistantUtils.Object))
            ob = assistants.GetString(i, AssistantUtils.Object);
          if (assistants.Columns.Contains(AssistantUtils.SubObject))
            subOb = assistants.GetString(i, AssistantUtils.SubObject);
          if (assistants.Columns.Contains(AssistantUtils.HtmlFileName))
            htmlFileName = assistants.GetString(i, AssistantUtils.HtmlFileName);
            
          newAssistants.AddEmptyRow();
          newAssistants.PutValue(newAssistants.Count - 1, AssistantUtils.ConfigObjectType, configOb);
          newAssistants.PutValue(newAssistants.Count - 1, AssistantUtils.Object, ob);
          newAssistants.PutValue(newAssistants.Count - 1, AssistantUtils.SubObject, subOb);
          newAssistants.PutValue(newAssistants.Count - 1, AssistantUtils.HtmlFileName, htmlFileName);
        }

        AlfaDataSet result = new AlfaDataSet();
        // ImportAssistants returns file names and, through result, the differences it found.
        AlfaStrArray filenames = AssistantUtils.ImportAssistants(ms, newAssistants, out result, AlfaRunTimeEnv.TmpPhysicalPath);
        // An empty result gives a message naming how many rows were read.
        if (result.Count == 0)
          state.InfoMessage = string.Format(Tr.Translate("{0} records have been read. No differences have been found."), newAssistants.Count);

        // The first produced file, if any, is registered and returned to the browser.
        if (filenames.Count > 0)
        {
          this.TmpFiles.Add(filenames[0]);

          // let the browser handle the rest (just send event back with results)
          ev.Result = filenames[0];
        }
      }
      catch (Exception ex)
      {
        state.SetError(ex);
      }
    }
    #endregion
    /// <summary>
    /// Event handler for CmUpdateTranslationUniqueIds event.
    /// </summary>
    /// <param name="ev"></param>
    public void CmUpdateTranslationUniqueIds(PresentationEvent ev, Stream stream)
    {
      try
      {
        // The menu offers this command only on TorlafenMMCulture nodes, so the selected node's Tag
        // is expected to be a culture here.
        AlfaMMCulture culture = this.SelectedNode.Tag as AlfaMMCulture;

        // load the originals
        AlfaVocCompilation compilation = trMan.ReadOriginals(null, true, false, AlfaTranslationManager.ScanExecutedBy.Caches, false);
        // vocabList holds every original vocabulary, which the loop below matches against the six
        // targets.
        AlfaVocabularyArray vocabList = new AlfaVocabularyArray();
        compilation.GetAllVocabularies(vocabList);
        AlfaVocabulary itplan = compilation["ITPlan"];
        AlfaVocabulary extensions = compilation["Extensions"];
        AlfaVocabulary designtemplates = compilation["DesignTemplates"];
        AlfaVocabulary metamodel = compilation["METAMODEL"];
        AlfaVocabulary guidepages = compilation["GUIDEPAGES"];
        AlfaVocabulary platform = compilation["PLATFORM"];

        // Create a new vocabulary list for starting points based on the
        // LCID of the selected node
        AlfaVocabulary dbItplan = new AlfaVocabulary(culture.BaseCulture, "ITPlan");
        AlfaVocabulary dbExtensions = new AlfaVocabulary(culture.BaseCulture, "Extensions");
        AlfaVocabulary dbDesignTemplates = new AlfaVocabulary(culture.BaseCulture, "DesignTemplates");
        AlfaVocabulary dbMetaModel = new AlfaVocabulary(culture.BaseCulture, "METAMODEL");
        AlfaVocabulary dbGuidepages = new AlfaVocabulary(culture.BaseCulture, "GUIDEPAGES");
        AlfaVocabulary dbPlatform = new AlfaVocabulary(culture.BaseCulture, "PLATFORM");
        AlfaVocabularyArray dbvocabList = new AlfaVocabularyArray();
        dbvocabList.Add(dbItplan);
        dbvocabList.Add(dbExtensions);
        dbvocabList.Add(dbDesignTemplates);
        dbvocabList.Add(dbMetaModel);
        dbvocabList.Add(dbGuidepages);
        dbvocabList.Add(dbPlatform);

        // load the properties file associated with the updated translations
        Hashtable translationProperties = PropertiesUtility.LoadProperties(stream);

        // traverse vocabularies in the original list
        for (int i = 0; i < vocabList.Count; i++)
        {
          // skip empty vocabs
          if (vocabList[i] == null)
            continue;

          // find coresponding vocabulary
          AlfaVocabulary baseVocab = dbvocabList.FindBySource(vocabList[i].Source);
          // Originals whose source is not one of the six targets are skipped.
          if (baseVocab == null) continue;

          // construct hash table with vocabulary contents
          Hashtable originalVoc = new Hashtable();
          // Entries are grouped by HashedId, so several originals sharing an id all receive the
          // same imported value.
          foreach (KeyValuePair<string, AlfaVocEntry> vocabEntry in vocabList[i].Entries)
          {
            List<AlfaVocEntry> collidingList = originalVoc[vocabEntry.Value.HashedId] as List<AlfaVocEntry>;
            if (collidingList == null)
              collidingList = new List<AlfaVocEntry>();

            collidingList.Add(vocabEntry.Value);
            originalVoc[vocabEntry.Value.HashedId] = collidingList;
          }

          // merge properties with originals
          IDictionaryEnumerator transEnum = translationProperties.GetEnumerator();
          // All properties are checked against each vocabulary in turn, so a key found in several
          // sources adds entries to each matching target.
          while (transEnum.MoveNext())
          {
            DictionaryEntry entry = (DictionaryEntry)transEnum.Current;
            string propKey = (string)entry.Key;
            string propVal = (string)entry.Value;

            List<AlfaVocEntry> vocabEntries = originalVoc[propKey] as List<AlfaVocEntry>;
            if (vocabEntries != null)
            {
              for (int j = 0; j < vocabEntries.Count; j++)
              {
                // get vocab entry from original, clone it, and attach the new translation
                AlfaVocEntry origTrans = vocabEntries[j];
                // Unspecified accessibility is skipped. ReadWrite puts the value into Translation,
                // ReadOnly into CustomerTranslation, and any other value adds an entry with
                // neither set. For a key shared by one ReadWrite and one ReadOnly original, two
                // entries are added.
                if (origTrans.Accessibility == AlfaAccessibility.Unspecified)
                  continue;
                AlfaVocEntry destTrans = new AlfaVocEntry(origTrans.Original);
                destTrans.Accessibility = origTrans.Accessibility;
                destTrans.AutomatedTranslation = false;

                if (origTrans.Accessibility == AlfaAccessibility.ReadWrite)
                {
                  destTrans.Translation = propVal;
                }
                else if (origTrans.Accessibility == AlfaAccessibility.ReadOnly)
                  destTrans.CustomerTranslation = propVal;

                // add new translation to the list
                baseVocab.Entries.Add(destTrans);
              }
            }
          }
        }

        AlfaMMUpdateErrorInfo errorInfo = new AlfaMMUpdateErrorInfo(ms);
        // All six targets are imported in one call, with the final argument true, unlike the
        // single-vocabulary imports.
        trMan.ImportVocabularies(dbvocabList, false, errorInfo, true);

        // The Tag is read again after the import and passed as the object for the tree update.
        AlfaMMCulture lcidMetaModelCulture = this.SelectedNode.Tag as AlfaMMCulture;
        this.PrepareTreeUpdate(trRoot, lcidMetaModelCulture);

        // The result is reported twice: as a follow-up message event and as state's info message.
        ev.CreateNextEvent(PresentationEventType.Message_Show);
        ev.Message = Tr.Translate("Finished importing vocabularies using unique IDs.");
        state.InfoMessage = Tr.Translate("Finished importing vocabularies using unique IDs.");
      }
      catch (Exception ex)
      {
        state.SetError(ex);
      }
    }

    /// <summary>
    /// Event handler for CmUpdateTranslation event.
    /// </summary>
    /// <param name="ev"></param>
    public void CmUpdateTranslation(PresentationEvent ev, Stream stream)
    {
      try
      {
        AlfaVocInfo voc = this.SelectedNode.Tag as AlfaVocInfo;
        // The import starts from an empty vocabulary for the selected culture and source and is
        // filled only from the uploaded sheet.
        AlfaVocabulary vocabulary = new AlfaVocabulary(voc.Culture, voc.Source);
        PrideRen.AlfaDataSetExcelReader reader = new PrideRen.AlfaDataSetExcelReader(ms, stream);
        reader.ColHeaderRow = 1;
        AlfaDataSet dataSet = reader.ReadXls();
        for (int i = 0; i < dataSet.Count; i++)
        {
          string original = dataSet.GetString(i, "Original");
          string translation = dataSet.GetString(i, "Translation");
          AlfaVocEntry entry = new AlfaVocEntry(original);
          entry.Translation = translation;
          // The custom translation is read when the column exists or when the sheet has exactly
          // three columns.
          if (dataSet.Columns.Contains("CustomTranslation") || dataSet.Columns.Count == 3)
            entry.CustomerTranslation = dataSet.GetString(i, "CustomTranslation");
          // Entries without a hashed id get one from source, underscore and original; source
          // "METAMODEL" and original "Save" hash the text "METAMODEL_Save".
          if (string.IsNullOrEmpty(entry.HashedId))
            entry.HashedId = AlfaDBTranslationManager.Sha1Hash(vocabulary.Source + "_" + entry.Original);
          vocabulary.Entries.Add(entry);
        }
        AlfaVocabularyArray vocabList = new AlfaVocabularyArray();
        vocabList.Add(vocabulary);
        AlfaMMUpdateErrorInfo errorInfo = new AlfaMMUpdateErrorInfo(ms);
        // Imports the single vocabulary with the final argument false.
        trMan.ImportVocabularies(vocabList, false, errorInfo, false);

        // Only the custom translation count is refreshed on the node's info before redrawing.
        AlfaVocInfo newVocInfo = trMan.ReadVocabularyInfo(voc.Culture, voc.Source);
        if (newVocInfo != null)
          voc.CustomTranslationCount = newVocInfo.CustomTranslationCount;
        this.PrepareTreeUpdate(trRoot, voc);
      }
      catch (Exception ex)
      {
        state.SetError(ex);
      }
    }

    /// <summary>
    /// Event handler for CmUpdateTranslationVoc event.
    /// </summary>
    /// <param name="ev"></param>
    public void CmUpdateTranslationVoc(PresentationEvent ev, Stream stream)
    {
      // The reader is created before the try and closed on both the success and error paths.
      XmlReader xmlReader = XmlReader.Create(stream);
      AlfaVocInfo voc = null;
      try
      {
        voc = this.SelectedNode.Tag as AlfaVocInfo;
        AlfaVocabulary vocabulary = null;
        while (xmlReader.Read())
        {
          // Each vocabulary element must match the selected node. Culture is compared as the
          // string of its integer, so a node with culture 1031 needs Culture="1031"; the error
          // also shows that culture's display name.
          if ((xmlReader.NodeType == XmlNodeType.Element) && (xmlReader.Name == "AlfaVocabulary"))
          {
            string culture = "";
            string source = "";
            for (int j = 0; j < xmlReader.AttributeCount; j++)
            {
              xmlReader.MoveToAttribute(j);
              switch (xmlReader.Name)
              {
                case "Culture":
                  culture = xmlReader.Value; break;
                case "Source":
                  source = xmlReader.Value; break;
              }
            }
            if (culture != voc.Culture.ToString())
            {
              AlfaException alfaEx = new AlfaException(string.Format(Tr.Translate("File Culture must be '{0}' ({1})."), voc.Culture.ToString(), System.Globalization.CultureInfo.GetCultureInfo(voc.Culture).DisplayName));
              throw alfaEx;
            }
            if (source != voc.Source)
            {
              AlfaException alfaEx = new AlfaException(string.Format(Tr.Translate("File Source must be {0}."), voc.Source));
              throw alfaEx;
            }
            // Each TorlafenVocabulary element starts a fresh vocabulary. Entry elements are added
            // to the one most recently started, and only the final one is imported.
            vocabulary = new AlfaVocabulary(voc.Culture, voc.Source);
          }
          else if ((xmlReader.NodeType == XmlNodeType.Element) && (xmlReader.Name == "Entry"))
          {
            string original = "";
            string translation = "";
            string customtranslation = "";
            AlfaAccessibility accessibility = AlfaAccessibility.Unspecified;
            bool gotAccessibility = false;
            for (int j = 0; j < xmlReader.AttributeCount; j++)
            {
              xmlReader.MoveToAttribute(j);
              switch (xmlReader.Name)
              {
                case "Original":
                  original = xmlReader.Value; break;
                case "Translation":
                  translation = xmlReader.Value; break;
                case "CustomTranslation":
                  customtranslation = xmlReader.Value; break;
                case "Accessibility":
                  accessibility = AccessibilityUtils.Parse(xmlReader.Value);
                  gotAccessibility = true;
                  break;
              }
            }
            AlfaVocEntry entry = new AlfaVocEntry(original);
            entry.Translation = translation;
            entry.CustomerTranslation = customtranslation;
            if (gotAccessibility)
              entry.Accessibility = accessibility;
            if (string.IsNullOrEmpty(entry.HashedId))
              entry.HashedId = AlfaDBTranslationManager.Sha1Hash(vocabulary.Source + "_" + entry.Original);
            vocabulary.Entries.Add(entry);
          }
        }
        // The reader is closed before importing, since only parsed data is needed from here on.
        if (xmlReader != null)
          xmlReader.Close();
        AlfaVocabularyArray vocabList = new AlfaVocabularyArray();
        vocabList.Add(vocabulary);
        AlfaMMUpdateErrorInfo errorInfo = new AlfaMMUpdateErrorInfo(ms);
        trMan.ImportVocabularies(vocabList, false, errorInfo, false);

        AlfaVocInfo newVocInfo = trMan.ReadVocabularyInfo(voc.Culture, voc.Source);
        if (newVocInfo != null)
          voc.CustomTranslationCount = newVocInfo.CustomTranslationCount;
        this.PrepareTreeUpdate(trRoot, voc);
      }
      catch (Exception ex)
      {
        if (xmlReader != null)
          xmlReader.Close();
        state.SetError(ex);
      }
    }

    /// <summary>
    /// Event handler for publicate event.
    /// </summary>
    /// <param name="ev"></param>
    public void CmPublicateMMInfo(PresentationEvent ev)
    {
      try
      {
        // Generates the information through ms, then asks the browser to show a confirmation
        // through a follow-up message event.
        ms.GenerateMMInfo();
        ev.CreateNextEvent(PresentationEventType.Message_Show);
        ev.Message = Tr.Translate("The meta-model information has been published.");
      }
      catch (Exception ex)
      {
        state.SetError(ex);
      }
    }

    /// <summary>
    /// Event handler for update event.
    /// </summary>
    /// <param name="ev"></param>
    public void CmUpdateConfig(PresentationEvent ev, Stream stream)
    {
      // Both checks stay on; the other three handlers pass true for whichever check their name
      // says to skip.
      UpdateConfig(stream, false, false);
    }

    /// <summary>
    /// Event handler for update event.
    /// </summary>
    /// <param name="ev"></param>
    public void CmUpdateConfigNoCaseSensitivityCheck(PresentationEvent ev, Stream stream)
    {
      UpdateConfig(stream, true, false);
    }

    /// <summary>
    /// Event handler for update event.
    /// </summary>
    /// <param name="ev"></param>
    public void CmUpdateConfigNoCaseSensitivityNoConfigCultureCheck(PresentationEvent ev, Stream stream)
    {
      UpdateConfig(stream, true, true);
    }

    /// <summary>
    /// Event handler for update event.
    /// </summary>
    /// <param name="ev"></param>
    public void CmUpdateConfigNoConfigCultureCheck(PresentationEvent ev, Stream stream)
    {
      UpdateConfig(stream, false, true);
    }

    /// <summary>
    /// Update meta-model configuration event
    /// </summary>
    /// <param name="stream"></param>
    /// <param name="bIgnoreCaseSensitivity"></param>
    /// <param name="bIgnoreConfigCulure"></param>
    private void UpdateConfig(Stream stream, bool bIgnoreCaseSensitivity, bool bIgnoreConfigCulure)
    {
      try
      {
        // A temp file named by a new guid with the ".amm" extension holds a copy of the upload.
        string fileName = AlfaRunTimeEnv.GetTmpPhysFileName(AlfaGuid.New() + ".amm");

        using (Stream file = File.OpenWrite(fileName))
        {
          // The upload is rewound so the whole content is copied, whatever its current position;
          // Seek requires a seekable stream. The file is named by a fresh TorlafenGuid, so
          // separate uploads never share a temp file.
          stream.Seek(0, SeekOrigin.Begin);
          stream.CopyTo(file);
        }


        // The update info is read back from the temp copy, not from the upload stream.
        AlfaMMUpdateInfo info = AlfaMMUpdateManager.ReadUpdateFile(fileName);
        info.IgnoreCaseSensitivity = bIgnoreCaseSensitivity;
        info.IgnoreConfigCulure = bIgnoreConfigCulure;

        AlfaMMUpdateManager.CheckUpdateCulture(info, ModelSource); // Vitally important to determine correct tree update


        // A pending history entry is created first, and its reference is handed to the job
        // registration together with both ignore flags.
        AlfaReference updateHistoryEntry = AlfaMMUpdateManager.CreateUpdateConfigHistoryEntry(ModelSource, info, AlfaMMUpdateHistoryInfo.State.Pending);

        AlfaMMUpdateManager.RegisterUpdateConfigurationJob(ModelSource, updateHistoryEntry, info.IgnoreCaseSensitivity, info.IgnoreConfigCulure);

        // redraw the node
        PrepareTreeUpdate(trRoot, SelectedNode);
      }
      catch (Exception ex)
      {
        // Errors are logged under the design-time subject and also shown through state.
        LogHelper.WriteError(LogSubjects.DesignTime, "MMUtilities.UpdateConfig", ex, false);
        state.SetError(ex);
      }
    }

    /// <summary>
    /// Sets the grid based on the TorlafenDesignObject of the currently selected.
    /// </summary>
    /// <param name="aNode">the target node</param>
    public override void SetPropertyGridObject(AlfaExplNode aNode)
    {
      // GridChanged is set before the null guard, so even an empty selection marks the grid for
      // refresh.
      state.GridChanged = true;

      if (aNode == null || grid == null)
        return;

      // Clearing first leaves the grid empty for tags no branch handles, such as the vocabularies
      // node's manager Tag.
      grid.SelectedObject = null;
      AlfaObjDescriptor objDesc = null;
      if (aNode.Tag is AlfaEnvOptions)
      {
        objDesc = new AlfaEnvOptionsDescriptor(grid, aNode.Tag as AlfaEnvOptions);
      }
      else if (aNode == mmConfigRoot && aNode.Tag is AlfaMMUpdateInfo)
      {
        ms.ExpandManager.MetaModelTags.Clear();
        AlfaMMDesignManager.RescanTags(ms, ms.ExpandManager.MetaModelTags);
        objDesc = new AlfaMMUpdateConfigInfoDescriptor(grid, aNode.Tag as AlfaMMUpdateInfo, ms.ExpandManager.MetaModelTags);
      }
      else if (aNode.Tag is AlfaMMUpdateInfo)
      {
        objDesc = new AlfaMMUpdateInfoDescriptor(grid, aNode.Tag as AlfaMMUpdateInfo);
      }
      else if (aNode.Tag is AlfaVocInfo)
      {
        objDesc = new AlfaVocInfoDescriptor(grid, aNode.Tag as AlfaVocInfo);
      }
      if (objDesc != null)
      {
        grid.SelectedObject = objDesc;
        // Both member and method changes route to OnNodeChanged.
        objDesc.OnMemberChangeEvent += OnNodeChanged;
        objDesc.OnMethodChangeEvent += OnNodeChanged;
      }
    }

    /// <summary>
    /// General event handler for node changed event.
    /// </summary>
    /// <param name="sender">sender</param>
    /// <param name="e">event arguments</param>
    public void OnNodeChanged(object sender, PrideRen.AlfaDEventArgs e)
    {
      // State is cleared and the grid marked changed for every edit, whatever node is selected.
      state.Clear();
      state.GridChanged = true;

      AlfaExplNode node = SelectedNode;
      if (node == null)
        return;

      // Only edits to environment options set the Changed flag, which disables most utilities in
      // FillObjectContextMenu; edits to update infos or vocabulary infos do not set it.
      if (node.Tag is AlfaEnvOptions)
      {
        ms.ExpandManager.Changed = true;
      }
    }
    #endregion

    #region repository events
    /// <summary>
    /// Event handler for Repo Sync event.
    /// </summary>
    /// <param name="ev"></param>
    public void CmRepoSync(PresentationEvent ev)
    {
      try
      {
        // Opens the repository changes dialog through the base helper.
        CreateEditEvent(ev, "CmRepoSync", "MMRepositoryChangesDlg", false);
      }
      catch (Exception ex)
      {
        state.SetError(ex);
      }
    }

    /// <summary>
    /// Event handler for go online event.
    /// </summary>
    /// <param name="ev"></param>
    public void CmRepoGoOnline(PresentationEvent ev)
    {
      try
      {
        // Only requests a tree redraw.
        PrepareTreeUpdate(trRoot, SelectedNode);
      }
      catch (Exception ex)
      {
        state.SetError(ex);
      }
    }

    /// <summary>
    /// Event handler for go offline event.
    /// </summary>
    /// <param name="ev"></param>
    public void CmRepoGoOffline(PresentationEvent ev)
    {
      try
      {
        // The menu enables this only while a RepositoryManager exists.
        ms.ExpandManager.RepositoryManager.GoOffline();
        PrepareTreeUpdate(trRoot, SelectedNode);
      }
      catch (Exception ex)
      {
        state.SetError(ex);
      }
    }

    /// <summary>
    /// Event handler for reset local repository event.
    /// </summary>
    /// <param name="ev"></param>
    public void CmRepoReset(PresentationEvent ev)
    {
      try
      {
        // Also enabled in the menu only while a RepositoryManager exists.
        ms.ExpandManager.RepositoryManager.ResetLocalRepository();
        PrepareTreeUpdate(trRoot, SelectedNode);
      }
      catch (Exception ex)
      {
        state.SetError(ex);
      }
    }
    #endregion


    #region init & rescan
    /// <summary>
    /// Initializes the object. this method is called once the designer is constructed.
    /// </summary>
    public override void Init()
    {
      // The base runs first; trMan must exist before RescanTree, and the grid id is derived from
      // the designer id.
      base.Init();
      trMan = new AlfaTranslationManager(ms);
      explorer = new AlfaExplorer(ms);
      grid = new AlfaPresentationPropertyGrid(ms, this);
      grid.Id = id + "_grid";

      // Update meta-model configuration info
      updateInfo = new AlfaMMUpdateInfo(AlfaMMUpdateInfo.Modes.Configuration, new AlfaMetaModelInfo(AlfaMetaModelInfo.Types.Config), null);
      updateInfo.MetaModel = new AlfaMetaModel();
      updateInfo.MetaModelInfo.Filter = IxviDexInfoFilter.Empty;
        
      // Both infos must exist before RescanTree, which stores them as node Tags.
      InitializeUpdateConfigInfo();

      RescanTree();
      // Runtime settings are restored only after the tree exists.
      RestoreRunTimeSettings();
    }

    /// <summary>
    /// Returns the name of the module.
    /// </summary>
    public override string GetExpandModuleName()
    {
      return ModuleName;
    }

    /// <summary>
    /// Returns tree caption.
    /// </summary>
    public override string GetExpandCaption()
    {
      return Tr.Translate("Utilities");
    }

    /// <summary>
    /// Returns the current object; reset handlers replace it, so a reference kept by a caller does
    /// not follow later resets.
    /// </summary>
    public AlfaMMUpdateInfo UpdateInfo
    {
      get { return updateInfo; }
    }

    public AlfaMMUpdateInfo UpdateConfigInfo
    {
      get { return updateConfigInfo; }
    }

    #endregion

    /// <summary>
    /// Preprocess the event before sending it to the kernel.
    /// </summary>
    public override void PreprocessEvent(PresentationEvent e)
    {
      // State is cleared for every event. Only explorer menu commands are examined, and a missing
      // or empty cmd returns before the base class sees the event.
      state.Clear();
      switch (e.Type)
      {
        case PresentationEventType.Explorer_MenuCmd:
          string cmd = e.XmlAttributes["cmd"];
          if (string.IsNullOrEmpty(cmd))
            return;
          switch (cmd)
          {
            // deploy
            case "CmDeployMMObjects":
              CreateEditEvent(e, cmd, "MMDeployment");
              break;

            // update
            case "CmUpdateConfigFromMaster":
              // Each master update variant opens the update file dialog and then writes its two
              // ignore flags into tmpInstance.
              CreateEditEvent(e, cmd, "MMUpdateFileCreator", false);
              tmpInstance.PutValue("IgnoreCaseSensitivity", false);
              tmpInstance.PutValue("IgnoreConfigCulture", false);
              break;
            case "CmUpdateConfigFromMasterNoCaseSensitivityCheck":
              CreateEditEvent(e, cmd, "MMUpdateFileCreator", false);
              tmpInstance.PutValue("IgnoreCaseSensitivity", true);
              tmpInstance.PutValue("IgnoreConfigCulture", false);
              break;
            case "CmUpdateConfigFromMasterNoConfigCultureCheck":
              CreateEditEvent(e, cmd, "MMUpdateFileCreator", false);
              tmpInstance.PutValue("IgnoreCaseSensitivity", false);
              tmpInstance.PutValue("IgnoreConfigCulture", true);
              break;
            case "CmUpdateConfigFromMasterNoCaseSensitivityNoConfigCultureCheck":
              CreateEditEvent(e, cmd, "MMUpdateFileCreator", false);
              tmpInstance.PutValue("IgnoreCaseSensitivity", true);
              tmpInstance.PutValue("IgnoreConfigCulture", true);
              break;
            // These two file-update commands are also turned into the dialog here, while
            // CmUpdateConfig and CmUpdateConfigNoCaseSensitivityCheck are not in this switch.
            case "CmUpdateConfigNoCaseSensitivityNoConfigCultureCheck":
              CreateEditEvent(e, cmd, "MMUpdateFileCreator", false);
              tmpInstance.PutValue("IgnoreCaseSensitivity", true);
              tmpInstance.PutValue("IgnoreConfigCulture", true);
              break;
            case "CmUpdateConfigNoConfigCultureCheck":
              CreateEditEvent(e, cmd, "MMUpdateFileCreator", false);
              tmpInstance.PutValue("IgnoreCaseSensitivity", false);
              tmpInstance.PutValue("IgnoreConfigCulture", true);
              break;

            // anonymize data
            case "CmAnonymizeData":
              CreateEditEvent(e, cmd, "MMAnonymizeDlg", false);
              break;

            // show update history
            case "CmShowUpdateHistory":
              CreateEditEvent(e, cmd, "MMUpdateHistory", false);
              break;

            // repo sync
            case "CmRepoSync":
              // The sync handler runs here directly, and the event still reaches the base class
              // below.
              CmRepoSync(e);
              break;
          }

          break;
      }
      // Reached for every event except a menu command with an empty cmd.
      base.PreprocessEvent(e);
    }
  }
}
