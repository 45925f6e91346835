/*
 * Builds editable tree datasets for the customizations stored in view schemes, and writes them
 * back. A customization can cover an object view, a graphic view, an instance editor, a
 * presentation object or a workspace, and records excluded entries and controls, custom selectors
 * and a default cockpit. Init sorts the passed object into a Mode, picks the view schemes and base
 * classes, and builds one CstmItemInfo per level and scheme: general, then the class, then each
 * stereotype. Each item holds a working copy and its dataset in _all. The caller then selects an
 * item with SetCurrentCstmItem and switches it with EnableCstm, DisableCstm or Reset.
 * SaveIntoDatabase turns the edited rows back into customization objects, merges them into their
 * schemes and persists whatever changed.
 */
using QuanoLix;
using AlfaCore;
using System;
using System.Collections.Generic;
using System.Data;


namespace PrideRen
  {
  /// <summary>
  /// Holds the state of one customization session. Init appends to baseClasses, viewSchemes and
  /// _all and never clears them, so each instance serves a single Init call.
  /// </summary>
  public class AlfaCustomizeHandler 
    {
    /// <summary>
    /// Chosen by Init from the runtime type of the edited object. It decides which kind of
    /// customization is read, which dataset layout is built and which save routine runs.
    /// </summary>
    public enum Modes
      {
      /// <summary>
      /// Initial value until Init assigns a real mode; GetCustomizationForEdit throws for it
      /// because it creates no customization object.
      /// </summary>
      None,
      ObjectView,
      View,
      Editor,
      PresObject,
      Workspace
      }
    /// <summary>
    /// State of one CstmItemInfo, which controls both the columns shown and the action taken when
    /// saving.
    /// </summary>
    public enum DesignChanges
      {
      /// <summary>
      /// No explicit customization at this level; the nearest non-inherited ancestor supplies the
      /// displayed values, and saving removes any stored item.
      /// </summary>
      Inherited,
      /// <summary>
      /// A stored customization exists and has not been edited; saving leaves the scheme untouched
      /// unless the rebuilt rows report a change.
      /// </summary>
      Unchanged,
      /// <summary>
      /// Edited, enabled or reset; saving overwrites the stored item or adds a new one.
      /// </summary>
      Changed,
      }
    /// <summary>
    /// One node of the inheritance chain for one view scheme. The general level has no parent, the
    /// class level has the general node as parent, and each stereotype level has the class node as
    /// parent.
    /// </summary>
    public class CstmItemInfo
      {
      /// <summary>
      /// Tree dataset bound to the editor grid. It is null when no dataset could be built, for
      /// example for a view without controls, and such an item is never stored in _all.
      /// </summary>
      public AlfaDataSet DS;
      /// <summary>
      /// Working copy created by GetCustomizationForEdit and filled from the stored item with Set.
      /// Edits go here and reach the view scheme only in SaveIntoDatabase.
      /// </summary>
      public AlfaViewSchemeItem CstmItem;
      /// <summary>
      /// Snapshot taken by DisableCstm so that a later EnableCstm can bring the explicit settings
      /// back.
      /// </summary>
      public AlfaViewSchemeItem Archived;
      public AlfaViewScheme ViewScheme;
      /// <summary>
      /// Used by FindParent to climb toward the nearest level that has explicit settings.
      /// </summary>
      public CstmItemInfo Parent;
      /// <summary>
      /// Starts as Unchanged or Inherited depending on whether the scheme already holds a
      /// customization; Enable, Disable, Reset and the save routines update it.
      /// </summary>
      public DesignChanges DesignChanges;
      /// <summary>
      /// The customization's name inside the scheme: the object name, followed by ":Class" or
      /// ":Class:Stereotype" below the general level.
      /// </summary>
      public string CstmName = "";
      /// <summary>
      /// Label naming the ancestor whose values are shown; UpdateInheritedValues sets it and leaves
      /// it empty for items with explicit settings.
      /// </summary>
      public string InheritedExclusion = "";
      public CstmItemInfo(CstmItemInfo aParent)
        {
        Parent = aParent;
        }
      /// <summary>
      /// Produces the key for _all and must match the key that SetCurrentCstmItem assembles.
      /// Example: CstmName "Orders:Customer" in scheme "Default" gives "Orders:Customer:Default"
      /// with several schemes and "Orders:Customer" with only one.
      /// </summary>
      public string GetKey(bool bAddViewScheme)
        {
        if (!bAddViewScheme)
          return (CstmName);
        return (CstmName + ":" + ViewScheme.Name);
        }
      }
    #region Constants

    /// <summary>
    /// Serves as both the Name value and the Tag of the cockpit group row;
    /// SaveObjectViewCustomization finds that row by this Tag string.
    /// </summary>
    public const string COCKPITS = "Cockpits";

    #endregion // Constants
    /// <summary>
    /// Model source used for class lookups, the view and report managers, transactions and the
    /// expand manager.
    /// </summary>
    private AlfaModelSource ms;
    private Modes mode;
    /// <summary>
    /// Copied from the presentation object in Init. The wizard and workflow customization modes
    /// limit base classes to the general level and change how SaveIntoDatabase persists.
    /// </summary>
    private AlfaViewTestMode testMode;
    /// <summary>
    /// True when more than one view scheme was collected; only then is the scheme name part of the
    /// _all keys.
    /// </summary>
    private bool bMultipleViewSchemes;
    /// <summary>
    /// Set only when the edited presentation object belongs to a report's view. Customizations are
    /// then read from and written to that report's presentation list instead of the scheme items.
    /// </summary>
    private AlfaReport report;
    /// <summary>
    /// Wizard definition saved in place of the view scheme in wizard customization mode.
    /// </summary>
    private AlfaWizardDef wizard;
    /// <summary>
    /// Workflow template saved in place of the view scheme in workflow view customization mode.
    /// </summary>
    private AlfaWorkflowTemplate workflow;
    /// <summary>
    /// Editor definition returned by the most recent AddCurrentCustomEditor call, possibly merged
    /// with a custom editor; CreatDataSet uses it in Editor mode.
    /// </summary>
    private AlfaViewDef editView;
    /// <summary>
    /// Object view name of a presentation profile; when set, the naming changes to
    /// "objectview:presentation" and the display name becomes "Toolbar".
    /// </summary>
    private string baseObjectView = "";
    private string objType = "";
    /// <summary>
    /// Name of the customized definition. In Editor mode AddCurrentCustomEditor also rewrites it,
    /// and SetCurrentCstmItem builds keys from its current value.
    /// </summary>
    private string objName = "";
    /// <summary>
    /// Translated label that serves both as the first base class choice and as the marker for "no
    /// class suffix". Comparisons use this translated text, so callers must pass back exactly this
    /// value.
    /// </summary>
    private string GENERAL = Tr.Translate("All Classes");
    /// <summary>
    /// Display title; Init sets it explicitly for editors and profiles and otherwise composes it
    /// from type and name.
    /// </summary>
    private string name = "";
    /// <summary>
    /// Base class preselected for the UI: the general label, or "Class:Stereotype" when the base
    /// reference carries a stereotype.
    /// </summary>
    private string curBaseClass = "";
    private AlfaStrArray baseClasses = new AlfaStrArray();
    private AlfaViewSchemeArray viewSchemes = new AlfaViewSchemeArray();
    /// <summary>
    /// Collects every control for which CreateDataSet(AlfaViewDef, ...) made a row, across all
    /// items built.
    /// </summary>
    private AlfaControlDefArray controlArray = new AlfaControlDefArray();
    /// <summary>
    /// All items that got a dataset, keyed by GetKey(bMultipleViewSchemes); SaveIntoDatabase walks
    /// these values.
    /// </summary>
    private Dictionary<string, CstmItemInfo> _all = new Dictionary<string, CstmItemInfo>();
    /// <summary>
    /// Starts as the object passed to Init and is then replaced by the definition being customized.
    /// The mode-specific methods cast it to the type their mode implies.
    /// </summary>
    private object editObj;
    private AlfaViewScheme curViewScheme;
    /// <summary>
    /// Init reads TestMode and LocalViewScheme from it, so the object passed to Init is expected to
    /// be a presentation object.
    /// </summary>
    private AlfaPresentationObject orgObj;
    /// <summary>
    /// Background colour of DefaultCockpit cells on rows where a default cockpit does not apply.
    /// </summary>
    public System.Drawing.Color COLOR_NOTAVAILABLE = System.Drawing.Color.Gainsboro;
    /// <summary>
    /// Item selected by SetCurrentCstmItem; it becomes null when the requested key is missing, and
    /// Enable, Disable and Reset then do nothing.
    /// </summary>
    public CstmItemInfo CurrentCstmItem;
    /// <summary>
    /// Display strings for the UI that describe whether the selected item has explicit or inherited
    /// settings.
    /// </summary>
    public string EnableText = Tr.TranslateMM("Explicit Settings from Selected Configuration Object");
    public string DisableText = Tr.TranslateMM("Inherited Settings from Parent Configuration Object");
    public string DisableTopLevelText = Tr.TranslateMM("No Explicit Settings from Selected Configuration Object");
    public AlfaCustomizeHandler(AlfaModelSource ms)
      {
      this.ms = ms;
      }
    public Modes Mode
      {
      get { return mode; }
      }
    public string ObjectType
      {
      get { return objType; }
      }
    public string ObjectName
      {
      get { return objName; }
      }
    public string Name
      {
      get { return name; }
      }
    public string CurrentBaseClass
      {
      get { return curBaseClass; }
      }
    public AlfaStrArray BaseClasses
      {
      get { return baseClasses; }
      }
    public AlfaViewScheme CurrentViewScheme
      {
      get { return curViewScheme; }
      }
    public AlfaViewSchemeArray ViewSchemes
      {
      get { return viewSchemes; }
      }
    /// <summary>
    /// Must run before any other member. It resolves mode, editObj, the class and stereotype, the
    /// view schemes, the names and the base class list, and then builds every CstmItemInfo chain.
    /// It throws PrideRenException when the object view cannot be found, when the local private
    /// scheme may not be edited, or when no scheme is available.
    /// </summary>
    public void Init(object aCurObj)
      {
      // Stays null unless the argument is a presentation object; the branches below go on to
      // replace editObj.
      orgObj = aCurObj as AlfaPresentationObject;
      editObj = aCurObj;
      // Base reference of a view or presentation object. When it is not empty, the class name is
      // later taken from it and overrides any name found in the branches.
      AlfaReference bRef = AlfaReference.Empty;
      string className = "";
      if (editObj is AlfaObjectViewDef)
        {
        mode = Modes.ObjectView;
        // An object view definition passed directly supplies its own class name.
        className = ((AlfaObjectViewDef)editObj).ClassName;
        }
      else if (editObj is AlfaPresentationDef)
        {
        // A presentation definition passed directly keeps itself as editObj and gets no class
        // name.
        mode = Modes.PresObject;
        }
      else if (editObj is AlfaView)
        {
        AlfaView view = (AlfaView)editObj;
        bRef = view.BaseReference;
        // Views that show an object view in Normal, HTML or WebPage mode are customized through
        // that object view rather than through the view itself.
        if (view.ObjectView != null && (view.ObjectViewMode == ObjectViewMode.Normal || view.ObjectViewMode == ObjectViewMode.HTML || view.ObjectViewMode == ObjectViewMode.WebPage))
          {
          // An HTML object view is handled as a workspace. Example: a view named "Workspace:Sales"
          // splits into ["Workspace", "Sales"], matches case-insensitively and loads the workspace
          // definition "Sales"; any other name keeps view.ObjectDef.
          if (view.ObjectView.ObjectViewMode == ObjectViewMode.HTML)
            {
            mode = Modes.Workspace;
            editObj = view.ObjectDef;
            AlfaStrArray arr = new AlfaStrArray(view.Name, ':');
            if (arr.Count == 2 && arr[0].ToUpperInvariant().Equals("WORKSPACE"))
              {
              editObj = ms.ViewManager.GetWorkSpaceDef(arr[1]);
              }
            }
          else
            {
            mode = Modes.ObjectView;
            // Any other object view is customized through its object view definition; the class
            // comes from that definition only when there is no base reference.
            editObj = view.ObjectView.ObjectViewDef;
            if (bRef.IsEmpty)
              {
              className = ((AlfaObjectViewDef)view.ObjectView.ObjectViewDef).ClassName;
              }
            }
          // Both branches above can leave editObj null when the definition lookup fails.
          if (editObj == null)
            {
            throw new PrideRenException(string.Format(AlfaCore.Tr.Translate("Object view '{0}' has not been found."),((QuanoLix.AlfaObjectDef)view.ViewDef).Name));
            }
          }
        else if (view.ViewType == AlfaViewType.GraphicView)
          {
          // Graphic views and instance editors customize the view definition itself.
          mode = Modes.View;
          editObj = view.ViewDef;
          if (bRef.IsEmpty)
            {
            className = view.ViewDef.ClassName;
            }
          }
        else if (view.ViewType == AlfaViewType.Editor)
          {
          mode = Modes.Editor;
          editObj = view.ViewDef;
          if (bRef.IsEmpty)
            {
            className = view.ViewDef.ClassName;
            }
          }
        }
      else if (editObj is AlfaPresentationObject)
        {
        // Presentation objects are customized through their definition. Profiles additionally
        // record their object view name and class.
        AlfaPresentationObject pres = (AlfaPresentationObject)editObj;
        if (editObj is AlfaPresentationProfile)
          {
          AlfaPresentationProfile profile = (AlfaPresentationProfile)editObj;
          baseObjectView = profile.ObjectView.Name;
          // The null-conditional access leaves className null when the profile's object view has
          // no definition.
          className = profile.ObjectView.ObjectViewDef?.ClassName;
          }
        bRef = pres.BaseReference;
        mode = Modes.PresObject;
        editObj = pres.ObjectDef;
        // Report membership is detected through the view definition's OwnerTag and switches
        // loading and saving to the report's presentation list.
        if (pres.View != null && pres.View.ViewDef != null && pres.View.ViewDef.OwnerTag is AlfaReport)
          {
          report = (AlfaReport)pres.View.ViewDef.OwnerTag;
          }
        }
    
      testMode = orgObj.TestMode;

      // Without a local scheme every solution scheme is offered. By operator precedence a scheme
      // qualifies when the expand manager exists and reports a developer, or when the scheme is
      // not private.
      if (orgObj.LocalViewScheme == null)
        {
        for (int i = 0; i < ms.ViewManager.ViewSchemes.Count; i++)
          {
          AlfaViewScheme vs = ms.ViewManager.ViewSchemes[i];
          if (ms.ExpandManager != null && (ms.ExpandManager.IsDeveloper) || !vs.IsPrivate)
            {
            viewSchemes.Add(vs);
            }
          }
        }
      else
        {
        // A local private scheme cannot be customized under an active expand manager, except in
        // wizard or workflow view customization.
        if (ms.ExpandManager != null && ms.ExpandManager.IsExpand && orgObj.LocalViewScheme.IsPrivate && testMode != AlfaViewTestMode.CustomizeWizard &&
          testMode != AlfaViewTestMode.CustomizeWFView)
          {
          throw new PrideRenException(
            Tr.Translate("Configuration is not possible.") + "\r\n" +
            Tr.Translate("Due to security reasons, the current view scheme cannot be edited in Briritor Expand."));
          }
        // if local view scheme, select the same view scheme by config
        viewSchemes.Add(orgObj.LocalViewScheme);
        // Preselects the local scheme so that the fallback below does not override it.
        curViewScheme = orgObj.LocalViewScheme;
        if (testMode == AlfaViewTestMode.CustomizeWizard)
          {
          // The wizard may be the direct activator or the activator's activator. When both match,
          // the second assignment wins.
          if (orgObj.Activator is AlfaWizard)
            {
            wizard = ((AlfaWizard)orgObj.Activator).WizardDef;
            }

          if (orgObj.Activator is { Activator: AlfaWizard })
            {
            wizard = ((AlfaWizard)orgObj.Activator.Activator).WizardDef;
            }
          }
        else if (testMode == AlfaViewTestMode.CustomizeWFView)
          {
          // In workflow view customization the template is found through the local scheme's owning
          // step template.
          if (orgObj.LocalViewScheme != null && orgObj.LocalViewScheme.OwnerTag is AlfaWorkflowStepTemplate)
            {
            workflow = ((AlfaWorkflowStepTemplate)orgObj.LocalViewScheme.OwnerTag).WorkflowTemplate;
            }
          }
        }

      // Can happen only on the solution-scheme path, when every scheme is private and the user is
      // not a developer.
      if (viewSchemes.Count == 0)
        {
        throw new PrideRenException(
                Tr.Translate("Configuration is not possible because no public or protected view schemes are available."));
        }

      bMultipleViewSchemes = viewSchemes.Count > 1;

      // Fallback order: the local scheme, then the solution's current scheme, then the first
      // collected scheme. A current scheme that was filtered out as private is replaced by the
      // first one.
      if (curViewScheme == null)
        curViewScheme = ms.Solution.CurrentViewScheme;
      if (curViewScheme == null || !viewSchemes.Contains(curViewScheme))
        curViewScheme = viewSchemes[0];

      AlfaClass cls = null;
      string sStereotype = "";
      // A base reference wins over any class name found earlier. ParseClassName splits
      // "Class:Stereotype" and returns the stereotype through sStereotype.
      if (bRef.IsEmpty == false)
        className = AlfaCore.AlfaClass.ParseClassName(ms.GetClassAndStereotypeName(bRef), ref sStereotype);

      // cls stays null when no class name was found or the class is unknown; only the general
      // level is then built.
      if (className != "")
        cls = ms.FindClassByName(className);

      // Fills the display type and name. objName also becomes the base of every CstmName.
      switch (mode)
        {
        case Modes.ObjectView:
          AlfaObjectViewDef ovDef = (AlfaObjectViewDef)editObj;
          objType = AlfaCore.Tr.Translate("Object View");
          objName = ovDef.Name;
          break;
        case Modes.View:
          AlfaViewDef viewDef = (AlfaViewDef)editObj;
          objType = viewDef.Type.ToString();
          objName = viewDef.Name;
          break;
        case Modes.Editor:
          AlfaViewDef editorDef = (AlfaViewDef)editObj;
          objType = editorDef.Type.ToString();
          if (string.IsNullOrWhiteSpace(editorDef.OriginalName_RT))
            {
            objName = editorDef.Name;
            }
          else
            {
            objName = editorDef.Name;
            }
          // Editors get a fixed title prefix, so the default title below is skipped.
          name = "Instance Editor:" + objName;
          break;
        case Modes.PresObject:
          AlfaPresentationDef presDef = (AlfaPresentationDef)editObj;
          objType = AlfaCore.Tr.Translate("Presentation Object");
          objName = presDef.Name;
          // For profiles the name combines object view and presentation, for example
          // "Orders:Toolbar1", and the title becomes "Toolbar".
          if (baseObjectView != "")
            {
            objType = AlfaCore.Tr.Translate("Presentation Object for Object View");
            objName = baseObjectView + ":" + presDef.Name;
            name = "Toolbar";
            }
          // Report presentations change only the displayed type; objName stays as set above.
          if (report != null)
            {
            objType = AlfaCore.Tr.Translate("Presentation Object for Report");
            }
          break;
        case Modes.Workspace:
          AlfaWorkSpaceDef wsDef = (AlfaWorkSpaceDef)editObj;
          objType = AlfaCore.Tr.Translate("Workspace");
          objName = wsDef.Name;
          break;
        }

      // The general level is always offered. The class and its stereotypes are offered only
      // outside wizard and workflow customization.
      baseClasses.Add(GENERAL);
      curBaseClass = GENERAL;
      if (testMode != AlfaViewTestMode.CustomizeWizard && 
          testMode != AlfaViewTestMode.CustomizeWFView &&
          cls != null)
        {
        baseClasses.Add(cls.Name);
        for (int i = 0; i < cls.Stereotypes.Count; i++)
          {
          baseClasses.Add(cls.Name + ":" + cls.Stereotypes[i].Name);
          }
        // Preselects the stereotype carried by the base reference, for example "Customer:VIP".
        if (sStereotype != "")
          curBaseClass = cls.Name + ":" + sStereotype;
        }

      if (name == "")
        name = objType + ": " + objName;

      // Builds the chain for every scheme: general, then the class, then each stereotype with the
      // class node as parent. The class and stereotype nodes are created even when wizard or
      // workflow mode offers only the general level.
      foreach (AlfaViewScheme vs in viewSchemes)
        {
        CstmItemInfo info = new CstmItemInfo(null);
        CreateCstmInfo(info, GENERAL, vs);
        if (cls != null)
          {
          CstmItemInfo info1 = new CstmItemInfo(info);
          CreateCstmInfo(info1, cls.Name, vs);
          foreach (AlfaStereotype stereotype in cls.Stereotypes)
            {
            CstmItemInfo info2 = new CstmItemInfo(info1);
            CreateCstmInfo(info2, cls.Name + ":" + stereotype.Name, vs);
            }
          }
        }
      }
    /// <summary>
    /// Names the item, fetches a working copy and builds its dataset, registering the item in _all
    /// only when a dataset exists. Example: objName "Orders" with base class "Customer:VIP" gives
    /// CstmName "Orders:Customer:VIP". _all.Add throws on a duplicate key.
    /// </summary>
    private void CreateCstmInfo(CstmItemInfo info, string aBaseClass, AlfaViewScheme vs)
      {
      info.CstmName = objName;
      // In Editor mode each level may use a different editor definition merged with a
      // class-specific custom editor, so the name is taken from that editor.
      if (mode == AlfaCustomizeHandler.Modes.Editor)
        {
        editView = AddCurrentCustomEditor(aBaseClass, vs);
        objName = editView.Name;
        info.CstmName = objName;
        }
      if (aBaseClass != GENERAL)
        info.CstmName = info.CstmName + ":" + aBaseClass;

      info.ViewScheme = vs;
      // Also sets DesignChanges to Unchanged or Inherited, which CreatDataSet needs in order to
      // choose its columns.
      AlfaViewSchemeItem item = GetCustomizationForEdit(info);
      if (item == null)
        return;

      info.CstmItem = item;
      CreatDataSet(info);
      // An item without a dataset stays reachable as another item's Parent; UpdateInheritedValues
      // checks parent.DS before using it.
      if (info.DS != null)
        {
        _all.Add(info.GetKey(bMultipleViewSchemes), info);
        }
      }
    /// <summary>
    /// Rebuilds the GetKey format from the UI selection and refreshes the inherited values of the
    /// found item. selBaseClass must be an entry of BaseClasses and selViewScheme a scheme Name.
    /// Example: "Orders", "Customer", "Default" with several schemes gives
    /// "Orders:Customer:Default".
    /// </summary>
    public void SetCurrentCstmItem(string selBaseClass, string selViewScheme)
      {
      string key = objName;
      if (selBaseClass != GENERAL)
        key = key + ":" + selBaseClass;

      if (bMultipleViewSchemes)
        key = key + ":" + selViewScheme;

      // TryGetValue writes null into CurrentCstmItem when the key is missing.
      if (_all.TryGetValue(key, out CurrentCstmItem))
        {
        UpdateInheritedValues(CurrentCstmItem);
        }
      }
    /// <summary>
    /// Switches the item to explicit settings and restores the snapshot taken by DisableCstm, if
    /// there is one. The dataset is rebuilt because the Excluded and selector columns appear only
    /// for non-inherited items.
    /// </summary>
    public void EnableCstm()
      {
      if (CurrentCstmItem == null)
        return;

      CurrentCstmItem.DesignChanges = DesignChanges.Changed;
      if (CurrentCstmItem.Archived != null)
        CurrentCstmItem.CstmItem.Set(CurrentCstmItem.Archived);

      CreatDataSet(CurrentCstmItem);
      }
    /// <summary>
    /// Snapshots the working copy, empties it and marks the item Inherited, so that
    /// SaveIntoDatabase removes any stored customization. The rebuilt dataset shows the inherited
    /// columns instead.
    /// </summary>
    public void DisableCstm()
      {
      if (CurrentCstmItem == null)
        return;

      CurrentCstmItem.Archived = CurrentCstmItem.CstmItem.CreateCopy();
      CurrentCstmItem.CstmItem.Clear();
      CurrentCstmItem.DesignChanges = DesignChanges.Inherited;
      CreatDataSet(CurrentCstmItem);
      }

      /// <summary>
      /// Empties the working copy but keeps it explicit (Changed), so saving writes the settings of
      /// the now-empty rows rather than removing the stored item.
      /// </summary>
      public void Reset()
        {
        if (CurrentCstmItem == null)
          return;

        CurrentCstmItem.CstmItem.Clear();
        CurrentCstmItem.DesignChanges = DesignChanges.Changed;
        CreatDataSet(CurrentCstmItem);
        }
    /// <summary>
    /// Returns the item actually stored in the scheme, not a copy. SaveIntoDatabase compares it
    /// with the working copy to decide between adding, overwriting and removing.
    /// </summary>
    private AlfaViewSchemeItem GetCustomization(CstmItemInfo info)
      {
      string className = info.CstmName;
      AlfaViewScheme viewDef = info.ViewScheme;
      switch (mode)
        {
        case Modes.ObjectView:
          return viewDef.GetObjectViewCustomization(className, true);
        case Modes.View:
        case Modes.Editor:
          return viewDef.GetViewCustomization(className, ((AlfaViewDef)editObj).Type, true);
        case Modes.Workspace:
          return viewDef.GetWorkspaceCustomization(className, true);
        case Modes.PresObject:
          // Report presentations live in the report's customization; when that is missing the
          // method returns null.
          if (report == null)
            return viewDef.GetPresentationObjectCustomization(className, true);
          else
            {
            AlfaReportCstm cst = viewDef.GetReportCustomization(report.Name, true);
            if (cst != null)
              return cst.Presentations[className];
            }
          break;
        }
      return (null);
      }


    /// <summary>
    /// Creates a fresh customization of the kind the mode needs and copies the stored item into it,
    /// so edits never touch the scheme directly. Sets DesignChanges to Unchanged when a stored item
    /// exists and to Inherited otherwise.
    /// </summary>
    private AlfaViewSchemeItem GetCustomizationForEdit(CstmItemInfo info)
      {
      string className = info.CstmName;
      AlfaViewScheme viewDef = info.ViewScheme;
      AlfaViewSchemeItem newItem = null;
      AlfaViewSchemeItem item = null;

      switch (mode)
        {
        case Modes.ObjectView:
          newItem = new AlfaObjectViewCstm(className);
          item = viewDef.GetObjectViewCustomization(className, true);
          break;
        case Modes.View:
        case Modes.Editor:
          newItem = new AlfaViewCstm(className, ((AlfaViewDef)editObj).Type, false);
          item = viewDef.GetViewCustomization(className, ((AlfaViewDef)editObj).Type, true);
          break;
        case Modes.Workspace:
          newItem = new AlfaWorkspaceCstm(className);
          item = viewDef.GetWorkspaceCustomization(className, true);
          break;
        case Modes.PresObject:
          newItem = new AlfaPresObjectCstm(className);
          if (report == null)
            {
            item = viewDef.GetPresentationObjectCustomization(className, true);
            }
          else
            {
            AlfaReportCstm cst = viewDef.GetReportCustomization(report.Name, true);
            if (cst != null)
              {
              item = cst.Presentations[className];
              }
            }
          break;
        }

      // Reached only in Modes.None, because every other mode creates newItem.
      if (newItem == null)
        throw new PrideRenException(Tr.Translate("Configuration is not supported for this type of Object"));
      if (item != null)
        {
        newItem.Set(item);
        info.DesignChanges = DesignChanges.Unchanged;
        }
      else
        {
        info.DesignChanges = DesignChanges.Inherited;
        }
      return newItem;
      }
    /// <summary>
    /// Chooses the dataset builder by the runtime type of the working copy; Editor mode builds from
    /// editView instead of editObj. When a dataset results, the inherited columns are filled at
    /// once.
    /// </summary>
    private void CreatDataSet(CstmItemInfo info)
      {
      AlfaViewSchemeItem item = info.CstmItem;
      if (item is AlfaObjectViewCstm)
        info.DS = CreateDataSet((AlfaObjectViewCstm)item, info);
      else if (item is AlfaViewCstm)
        {
        if (mode == AlfaCustomizeHandler.Modes.Editor)
          info.DS = CreateDataSet(editView, (AlfaViewCstm)item, info);
        else
          info.DS = CreateDataSet(editObj as AlfaViewDef, (AlfaViewCstm)item, info);
        }
      else if (item is AlfaPresObjectCstm)
        info.DS = CreateDataSet((AlfaPresObjectCstm)item, info);
      else if (item is AlfaWorkspaceCstm)
        info.DS = CreateDataSet((AlfaWorkspaceCstm)item, info);

      if (info.DS != null)
        {
        UpdateInheritedValues(info);
        }
      }
    /// <summary>
    /// Lists the object view's entries, nested workspace contents, profile attributes and cockpits.
    /// Every data column always exists; DesignChanges and Parent only decide which of them get
    /// column info for display.
    /// </summary>
    AlfaDataSet CreateDataSet(AlfaObjectViewCstm ovCstm, CstmItemInfo info)
      {
      AlfaObjectViewDef ovDef = (AlfaObjectViewDef)editObj;
      AlfaDataSet ds = new AlfaDataSet();
      ds.IsTree = true;
      ds.AddColumn("Name", AlfaValueType.String, false);
      ds.AddColumn("Caption", AlfaValueType.String, false);
      ds.AddColumn("Type", AlfaValueType.String, false);
      ds.AddColumn("UsageType", AlfaValueType.String, false);
      ds.AddColumn("InheritedExcluded", AlfaValueType.Boolean, false);
      ds.AddColumn("Excluded", AlfaValueType.Boolean, false);
      ds.AddColumn("InheritedDefaultCockpit", AlfaValueType.String, false);
      ds.AddColumn("DefaultCockpit", AlfaValueType.String, false);

      ds.Info = new AlfaDataSetInfo(); ;
      // Tree depth limit for the grid: entry, workspace child or profile group, attribute.
      ds.Info.TreeLevel = 3;
      ds.Info.CreateColInfo(Tr.Translate("Name"), ds.GetColIndex("Name")).IsTreeColumn = true;
      ds.Info.CreateColInfo(Tr.Translate("Caption"), ds.GetColIndex("Caption")).IsTreeColumn = true;
      ds.Info.CreateColInfo(Tr.Translate("Type"), ds.GetColIndex("Type")).IsTreeColumn = false;
      // For an inherited item, inherited columns are shown only below the general level. An
      // inherited general-level item shows neither the explicit nor the inherited columns.
      if (info.DesignChanges == DesignChanges.Inherited)
        {
        if (info.Parent != null)
          {
          ds.Info.CreateColInfo(Tr.Translate("Inherited Excluded Setting"), ds.GetColIndex("InheritedExcluded"), DSDH.TCOLWC_TOGGLE, true).IsTreeColumn = false;
          ds.Info.CreateColInfo(Tr.Translate("Inherited Default Cockpit"), ds.GetColIndex("InheritedDefaultCockpit"), DSDH.TCOLWC_TOGGLE, true).IsTreeColumn = false;
          }
        }
      else
        {
        ds.Info.CreateColInfo(Tr.Translate("Excluded"), ds.GetColIndex("Excluded"), DSDH.TCOLWC_TOGGLE, true).IsTreeColumn = false;
        ds.Info.CreateColInfo(Tr.Translate("Default Cockpit"), ds.GetColIndex("DefaultCockpit"), DSDH.TCOLWC_TOGGLE, true).IsTreeColumn = true;
        }
      ds.Info.CreateColInfo(Tr.Translate("Usage Type"), ds.GetColIndex("UsageType")).IsTreeColumn = false;

      for (int i = 0; i < ovDef.Entries.Count; i++)
        {
        AlfaViewEntry entry = ovDef.Entries[i];
        AlfaViewEntryCstm entryCstm = null;
        // The profile entry's customization comes from GetProfileCstm; all other entries are
        // matched in ovCstm.Entries.
        if (entry.Type == AlfaViewEntry.Types.Profile)
          {
          entryCstm = ovCstm.GetProfileCstm();
          }
        else
          {
          entryCstm = ovCstm.Entries.Find(entry);
          }
        CreateEntryRow(entry, entryCstm, ds, null, info);
        }

      // The cockpit group is added only when the definition has cockpits. Its combo list starts
      // with an empty row, meaning no default cockpit.
      if (ovDef.Cockpits.Count > 0)
        {
        AlfaDataSet cockpitsDs = new AlfaDataSet("", "");
        cockpitsDs.AddColumn("Name", AlfaValueType.String, false);
        cockpitsDs.CreateDefaultInfo();
        cockpitsDs.AddRow("");
        for (int i = 0; i < ovDef.Cockpits.Count; i++)
          {
          cockpitsDs.AddRow(ovDef.Cockpits[i].Name);
          }

        // Group row tagged with COCKPITS; its DefaultCockpit cell offers the cockpit names and
        // holds the stored default.
        AlfaDataSetRow cockpitsRow = ds.AddEmptyRow();
        cockpitsRow.Values[ds.GetColIndex("Name")].Set(COCKPITS);
        cockpitsRow.Tag = COCKPITS;
        cockpitsRow.CreateCellInfo(ds.GetColIndex("DefaultCockpit"), cockpitsDs);
        if (ovCstm.DefaultCockpit != "")
          {
          cockpitsRow.Values[ds.GetColIndex("DefaultCockpit")].Set(ovCstm.DefaultCockpit);
          }

        for (int i = 0; i < ovDef.Cockpits.Count; i++)
          {
          // One child per cockpit, tagged with the cockpit definition, which
          // SaveObjectViewCustomization checks for. Its excluded flag comes from ExcludedCockpits
          // by name.
          AlfaDataSetRow cockpitRow = cockpitsRow.CreateSubRow();
          cockpitRow.Tag = ovDef.Cockpits[i];
          cockpitRow.Values[ds.GetColIndex("Name")].Set(ovDef.Cockpits[i].Name);
          cockpitRow.Values[ds.GetColIndex("Caption")].Set(ovDef.Cockpits[i].Caption);
          cockpitRow.Values[ds.GetColIndex("Type")].Set("Cockpit");
          cockpitRow.CreateCellInfo(ds.GetColIndex("Excluded"), false);
          if (ovCstm.ExcludedCockpits.Contains(ovDef.Cockpits[i].Name))
            {
            cockpitRow.Values[ds.GetColIndex("Excluded")].Set(true);
            }
          ((AlfaDataSetCellInfo)cockpitRow.CreateCellInfo(ds.GetColIndex("DefaultCockpit"), true)).BgColor = COLOR_NOTAVAILABLE;
          }
        }
      return ds;
      }
    /// <summary>
    /// Dispatches by entry type. When the named definition is not found no row is made. Profile and
    /// workspace rows are always added at top level, while graphic view and report rows nest under
    /// aParentNode when one is given.
    /// </summary>
    void CreateEntryRow(AlfaViewEntry entry, AlfaViewEntryCstm entryCstm, AlfaDataSet ds, AlfaDataSetRow aParentNode, CstmItemInfo info)
      {
      switch (entry.Type)
        {
        case AlfaViewEntry.Types.Profile:
          if (entry.Profile != null)
            {
            CreateProfileRow(entry.Profile, entry, entryCstm, ds, info);
            }
          break;
        case AlfaViewEntry.Types.GraphicView:
          AlfaViewDef viewDef = ms.ViewManager.GetGraphicViewDef(entry.Name);
          if (viewDef != null)
            {
            CreateViewRow(viewDef, entry, entryCstm, ds, aParentNode, info);
            }
          break;
        case AlfaViewEntry.Types.Workspace:
          AlfaWorkSpaceDef wsDef = ms.ViewManager.GetWorkSpaceDef(entry.Name);
          if (wsDef != null)
            {
            CreateWorkspaceRow(wsDef, entry, entryCstm, ds, info);
            }
          break;
        case AlfaViewEntry.Types.Report:
          AlfaReport aReport = ms.ReportManager.GetReport(entry.Name);
          if (aReport != null)
            {
            CreateReportRow(aReport, entry, entryCstm, ds, aParentNode, info);
            }
          break;
        }
      }

    /// <summary>
    /// Adds the profile row and, under it, one row per profile group or property. Exclusions of
    /// attributes and groups are looked up by name in entryCstm.ExcludedControls.
    /// </summary>
    private AlfaDataSetRow CreateProfileRow(ObjectProfileDef aDef, AlfaViewEntry entry, AlfaViewEntryCstm entryCstm, AlfaDataSet ds, CstmItemInfo info)
      {
      AlfaDataSetRow newRow;
      newRow = ds.AddEmptyRow();
      newRow.Tag = entry;
      newRow.Values[ds.GetColIndex("Name")].Set(entry.Name);
      newRow.Values[ds.GetColIndex("Type")].Set(entry.Type);
      if (entryCstm != null)
        newRow.Values[ds.GetColIndex("Excluded")].Set(entryCstm.IsExcluded); 
      newRow.CreateCellInfo(ds.GetColIndex("Excluded"), false);
      ((AlfaDataSetCellInfo)newRow.CreateCellInfo(ds.GetColIndex("DefaultCockpit"), true)).BgColor = COLOR_NOTAVAILABLE;
      for (int i = 0; i < entry.Profile.Entries.Count; i++)
        {
        object el = entry.Profile.Entries[i];
        // Any profile element that is not a group is cast to ProfilePropertyDef.
        if (el is ProfileGroupDef)
          {
          ProfileGroupDef group = (ProfileGroupDef)el;
          CreateObjectPropGroupRow(group, newRow, ds, entryCstm, info);
          }
        else
          {
          ProfilePropertyDef prop = (ProfilePropertyDef)entry.Profile.Entries[i];
          CreateObjectPropRow(prop, newRow, ds, entryCstm, info);
          }
        }
      return (newRow);
      }
    /// <summary>
    /// Adds the workspace row and recurses into its entries with that row as parent, so views and
    /// reports inside it become sub-rows.
    /// </summary>
    private AlfaDataSetRow CreateWorkspaceRow(AlfaWorkSpaceDef wsDef, AlfaViewEntry entry, AlfaViewEntryCstm entryCstm, AlfaDataSet ds, CstmItemInfo info)
      {
      AlfaDataSetRow newRow;
      newRow = ds.AddEmptyRow();
      newRow.Tag = entry;
      newRow.Values[ds.GetColIndex("Name")].Set(entry.Name);
      newRow.Values[ds.GetColIndex("Caption")].Set(wsDef.Caption);
      newRow.Values[ds.GetColIndex("Type")].Set(entry.Type);
      if (entryCstm != null)
        newRow.Values[ds.GetColIndex("Excluded")].Set(entryCstm.IsExcluded);
      newRow.CreateCellInfo(ds.GetColIndex("Excluded"), false);
      ((AlfaDataSetCellInfo)newRow.CreateCellInfo(ds.GetColIndex("DefaultCockpit"), true)).BgColor = COLOR_NOTAVAILABLE;
      for (int i = 0; i < wsDef.Entries.Count; i++)
        {
        AlfaViewEntry newEntry = wsDef.Entries[i];
        AlfaViewEntryCstm newEntryCstm = null;
        // Nested customizations are matched inside the parent entry's customization. Without one,
        // the children show as not excluded.
        if (entryCstm != null)
          newEntryCstm = entryCstm.Entries.Find(newEntry);
        CreateEntryRow(newEntry,newEntryCstm, ds, newRow, info);
        }

      return (newRow);
      }
    /// <summary>
    /// Adds a graphic view entry row, nested when a parent row is given; only this row type fills
    /// UsageType.
    /// </summary>
    private AlfaDataSetRow CreateViewRow(AlfaViewDef aWSDef, AlfaViewEntry entry, AlfaViewEntryCstm entryCstm, AlfaDataSet ds, AlfaDataSetRow aParentRow, CstmItemInfo info)
      {
      AlfaDataSetRow newRow;
      if (aParentRow != null)
        {
        newRow = aParentRow.CreateSubRow();
        }
      else
        {
        newRow = ds.AddEmptyRow();
        }
      newRow.Tag = entry;
      newRow.Values[ds.GetColIndex("Name")].Set(entry.Name);
      newRow.Values[ds.GetColIndex("Caption")].Set(aWSDef.Caption);
      newRow.Values[ds.GetColIndex("Type")].Set(entry.Type);
      newRow.Values[ds.GetColIndex("UsageType")].Set(aWSDef.UsageType);
      if (entryCstm != null)
        newRow.Values[ds.GetColIndex("Excluded")].Set(entryCstm.IsExcluded);
      newRow.CreateCellInfo(ds.GetColIndex("Excluded"), false);
      ((AlfaDataSetCellInfo)newRow.CreateCellInfo(ds.GetColIndex("DefaultCockpit"), true)).BgColor = COLOR_NOTAVAILABLE;
      return (newRow);
      }
    /// <summary>
    /// Adds a report entry row, nested when a parent row is given, with the report caption passed
    /// through TranslateMM.
    /// </summary>
    private AlfaDataSetRow CreateReportRow(AlfaReport aReport, AlfaViewEntry entry, AlfaViewEntryCstm entryCstm, AlfaDataSet ds, AlfaDataSetRow aParentRow, CstmItemInfo info)
      {
      AlfaDataSetRow newRow;
      if (aParentRow != null)
        {
        newRow = aParentRow.CreateSubRow();
        }
      else
        {
        newRow = ds.AddEmptyRow();
        }
      newRow.Tag = entry;
      newRow.Values[ds.GetColIndex("Name")].Set(entry.Name);
      newRow.Values[ds.GetColIndex("Caption")].Set(AlfaCore.Tr.TranslateMM(aReport.Caption));
      newRow.Values[ds.GetColIndex("Type")].Set(entry.Type);
      if (entryCstm != null)
        newRow.Values[ds.GetColIndex("Excluded")].Set(entryCstm.IsExcluded);
      newRow.CreateCellInfo(ds.GetColIndex("Excluded"), false);
      ((AlfaDataSetCellInfo)newRow.CreateCellInfo(ds.GetColIndex("DefaultCockpit"), true)).BgColor = COLOR_NOTAVAILABLE;
      return (newRow);
      }
    /// <summary>
    /// Adds a profile group as a sub-row with its properties below it. Group and property
    /// exclusions share the profile's ExcludedControls list and are keyed by name.
    /// </summary>
    private AlfaDataSetRow CreateObjectPropGroupRow(ProfileGroupDef aDef, AlfaDataSetRow aParent, AlfaDataSet ds, AlfaViewEntryCstm profileCstm, CstmItemInfo info)
      {
      AlfaDataSetRow newRow = aParent.CreateSubRow();
      newRow.Tag = aDef;
      newRow.Values[ds.GetColIndex("Name")].Set(aDef.Name);
      newRow.Values[ds.GetColIndex("Caption")].Set(aDef.Caption);
      newRow.Values[ds.GetColIndex("Type")].Set("Attribute Group");
      newRow.CreateCellInfo(ds.GetColIndex("Excluded"), false);
      ((AlfaDataSetCellInfo)newRow.CreateCellInfo(ds.GetColIndex("DefaultCockpit"), true)).BgColor = COLOR_NOTAVAILABLE;
      if (profileCstm != null)
        {
        newRow.Values[ds.GetColIndex("Excluded")].Set(profileCstm.ExcludedControls.Contains(aDef.Name));
        }
      for (int i = 0; i < aDef.Entries.Count; i++)
        {
        ProfilePropertyDef prop = (ProfilePropertyDef)aDef.Entries[i];
        CreateObjectPropRow(prop, newRow, ds, profileCstm, info);
        }
      return (newRow);
      }
    /// <summary>
    /// Adds one profile property as a sub-row of its profile or group row.
    /// </summary>
    private AlfaDataSetRow CreateObjectPropRow(ProfilePropertyDef aDef, AlfaDataSetRow aParent, AlfaDataSet ds, AlfaViewEntryCstm profileCstm, CstmItemInfo info)
      {
      AlfaDataSetRow newRow = aParent.CreateSubRow();
      newRow.Tag = aDef;
      newRow.Values[ds.GetColIndex("Name")].Set(aDef.Name);
      newRow.Values[ds.GetColIndex("Caption")].Set(aDef.Caption);
      newRow.Values[ds.GetColIndex("Type")].Set("Attribute");
      newRow.CreateCellInfo(ds.GetColIndex("Excluded"), false);
      ((AlfaDataSetCellInfo)newRow.CreateCellInfo(ds.GetColIndex("DefaultCockpit"), true)).BgColor = COLOR_NOTAVAILABLE;
      if (profileCstm != null)
        {
        newRow.Values[ds.GetColIndex("Excluded")].Set(profileCstm.ExcludedControls.Contains(aDef.Name));
        }
      return (newRow);
      }
    /// <summary>
    /// Rebuilds the object view customization from the rows and replaces the working copy with it,
    /// so nothing that the dataset does not show survives. Only top-level rows start processing;
    /// their descendants are reached through GetAllChildRows.
    /// </summary>
    private void SaveObjectViewCustomization(CstmItemInfo info)
      {
      AlfaDataSet ds = info.DS;
      AlfaObjectViewDef ovDef = (AlfaObjectViewDef)editObj;
      AlfaObjectViewCstm ovCstm = new AlfaObjectViewCstm(info.CstmName);
      bool bChanged = false;

      for (int i = 0; i < ds.Count; i++)
        {
        AlfaDataSetRow row = ds[i];
        if (row.Level == 0)
          {
          if (row.Changed)
            bChanged = true;
          // The cockpit group row yields the default cockpit and, from its children tagged with
          // cockpit definitions, the excluded cockpit names.
          if (row.Tag is string && COCKPITS.Equals(row.Tag))
            {
            ovCstm.DefaultCockpit = row.GetString(ds.GetColIndex("DefaultCockpit"));
            AlfaDataSetRowArray children = new AlfaDataSetRowArray();
            row.GetAllChildRows(children);
            for (int j = 0; j < children.Count; j++)
              {
              if (children[j].Tag is AlfaObjectCockpitDef)
                {
                if (children[j].Changed)
                  bChanged = true;
                string cockpitName = children[j].GetString(ds.GetColIndex("Name"));
                if (children[j].GetBool(ds.GetColIndex("Excluded")))
                  {
                  ovCstm.ExcludedCockpits.Add(cockpitName);
                  }
                }
              }
            }
          else
            {
            // Each top-level entry row becomes one entry customization with its excluded flag.
            if (row.Tag is AlfaViewEntry)
              {
              AlfaViewEntry entry = (AlfaViewEntry)row.Tag;
              AlfaViewEntryCstm entryCstm = new AlfaViewEntryCstm(entry.Type, entry.Name);
              entryCstm.IsExcluded = row.GetBool(ds.GetColIndex("Excluded"));
              ovCstm.Entries.Add(entryCstm);
              // Descendants of a workspace row at any depth are flattened into that entry's
              // Entries list; the row itself is skipped.
              if (entry.Type == AlfaViewEntry.Types.Workspace)
                {
                AlfaDataSetRowArray children = new AlfaDataSetRowArray();
                row.GetAllChildRows(children);
                for (int j = 0; j < children.Count; j++)
                  {
                  AlfaDataSetRow subRow = children[j];
                  if (subRow == row)
                    continue;
                  if (subRow.Changed)
                    bChanged = true;
                  AlfaViewEntry subEntry = (AlfaViewEntry)subRow.Tag;
                  AlfaViewEntryCstm subEntryCstm = new AlfaViewEntryCstm(subEntry.Type, subEntry.Name);
                  subEntryCstm.IsExcluded = subRow.GetBool(ds.GetColIndex("Excluded"));
                  entryCstm.Entries.Add(subEntryCstm);
                  }
                }
              else if (entry.Type == AlfaViewEntry.Types.Profile)
                {
                // For profiles every excluded descendant, group or attribute, is adjoined by name.
                // The profile row itself is not skipped, so an excluded profile also adjoins its
                // own name.
                AlfaDataSetRowArray children = new AlfaDataSetRowArray();
                row.GetAllChildRows(children);
                for (int j = 0; j < children.Count; j++)
                  {
                  AlfaDataSetRow subRow = children[j];
                  if (subRow.Changed)
                    bChanged = true;
                  string controlName = subRow.GetString(ds.GetColIndex("Name"));
                  if (subRow.GetBool(ds.GetColIndex("Excluded")))
                    {
                    entryCstm.ExcludedControls.Adjoin(controlName);
                    }
                  }
                }
              }
            }
          }
        }

      info.CstmItem = ovCstm;
      // Changed when any row reported an edit or the item was already Changed; otherwise
      // Unchanged.
      info.DesignChanges = (bChanged || info.DesignChanges == DesignChanges.Changed) ? DesignChanges.Changed : DesignChanges.Unchanged;
      }

    /// <summary>
    /// Same layout as the object view dataset without the cockpit columns; the workspace's entries
    /// become top-level rows.
    /// </summary>
    private AlfaDataSet CreateDataSet(AlfaWorkspaceCstm wsCstm, CstmItemInfo info)
      {
      AlfaWorkSpaceDef wsDef = (AlfaWorkSpaceDef)editObj;
      AlfaDataSet ds = new AlfaDataSet();
      ds = new AlfaDataSet();
      ds.IsTree = true;
      ds.AddColumn("Name", AlfaValueType.String, false);
      ds.AddColumn("Caption", AlfaValueType.String, false);
      ds.AddColumn("Type", AlfaValueType.String, false);
      ds.AddColumn("UsageType", AlfaValueType.String, false);
      ds.AddColumn("InheritedExcluded", AlfaValueType.Boolean, false);
      ds.AddColumn("Excluded", AlfaValueType.Boolean, false);

      ds.Info = new AlfaDataSetInfo(); ;
      ds.Info.TreeLevel = 3;
      ds.Info.CreateColInfo(Tr.Translate("Name"), ds.GetColIndex("Name")).IsTreeColumn = true;
      ds.Info.CreateColInfo(Tr.Translate("Caption"), ds.GetColIndex("Caption")).IsTreeColumn = true;
      ds.Info.CreateColInfo(Tr.Translate("Type"), ds.GetColIndex("Type")).IsTreeColumn = false;
      ds.Info.CreateColInfo(Tr.Translate("Usage Type"), ds.GetColIndex("UsageType")).IsTreeColumn = false;
      // As for object views, an inherited general-level item shows neither an excluded nor an
      // inherited column.
      if (info.DesignChanges == DesignChanges.Inherited)
        {
        if (info.Parent != null)
          {
          ds.Info.CreateColInfo(Tr.Translate("Inherited Excluded Setting"), ds.GetColIndex("InheritedExcluded"), DSDH.TCOLWC_TOGGLE, true).IsTreeColumn = false;
          }
        }
      else
        {
        ds.Info.CreateColInfo(Tr.Translate("Excluded"), ds.GetColIndex("Excluded"), DSDH.TCOLWC_TOGGLE, true).IsTreeColumn = false;
        }

      for (int i = 0; i < wsDef.Entries.Count; i++)
        {
        AlfaViewEntry entry = wsDef.Entries[i];
        AlfaViewEntryCstm entryCstm = wsCstm.Entries.Find(entry);
        CreateEntryRow(entry, entryCstm, ds, null, info);
        }   
      return (ds);
      }

    /// <summary>
    /// Only top-level rows are read. Nested rows, such as views inside a workspace, add no entries
    /// and do not mark the item changed.
    /// </summary>
    private void SaveWorkspaceCustomization(CstmItemInfo info)
      {
      AlfaDataSet ds = info.DS;
      AlfaWorkSpaceDef wsDef = (AlfaWorkSpaceDef)editObj;
      AlfaWorkspaceCstm wsCstm = new AlfaWorkspaceCstm(info.CstmName);
      bool bChanged = false;

      for (int i = 0; i < ds.Count; i++)
        {
        AlfaDataSetRow row = ds[i];
        if (row.Level == 0)
          {
          if (row.Changed)
            bChanged = true;

          if (row.Tag is AlfaViewEntry)
            {
            AlfaViewEntry entry = (AlfaViewEntry)row.Tag;
            AlfaViewEntryCstm entryCstm = new AlfaViewEntryCstm(entry.Type, entry.Name);
            entryCstm.IsExcluded = row.GetBool(ds.GetColIndex("Excluded"));
            wsCstm.Entries.Add(entryCstm);
            }
          }
        }
      info.CstmItem = wsCstm;
      info.DesignChanges = (bChanged || info.DesignChanges == DesignChanges.Changed) ? DesignChanges.Changed : DesignChanges.Unchanged;
      }
    /// <summary>
    /// Returns the editor definition to customize for one base class level and sets objName to its
    /// name. Only in editor customization mode, and only when the base editor allows custom
    /// editors, is it merged with the custom editor found for the class.
    /// </summary>
    AlfaViewDef AddCurrentCustomEditor(string aBaseClass, AlfaViewScheme vs)
      {
      AlfaViewDef viewDef = (AlfaViewDef)editObj;
      if (testMode == AlfaViewTestMode.CustomizeEditor)
        {
        AlfaViewDef baseEditor = null;
        // A runtime editor that names an original editor is customized through that original; when
        // the lookup fails the passed definition is kept.
        if (!string.IsNullOrWhiteSpace(viewDef.OriginalName_RT))
          {
          baseEditor = ms.ViewManager.GetEditViewDef(viewDef.OriginalName_RT);
          }
        else
          {
          baseEditor = viewDef;
          }

        if (baseEditor != null && baseEditor.AddCustomEditor)
          {
          AlfaViewDef ceDef = null;
          // The general level looks up the custom editor by the base editor's class; other levels
          // use the "Class" or "Class:Stereotype" label.
          if (aBaseClass != GENERAL)
            {
            ceDef = GetCustomEditor(aBaseClass);
            }
          else
            {
            ceDef = GetCustomEditor(baseEditor.ClassName);
            }
          if (ceDef != null)
            {
            viewDef = ms.ViewManager.MergeViewDefs(baseEditor, ceDef);
            }
          }
        }
      objName = viewDef.Name;
      return (viewDef);
      }
    /// <summary>
    /// Lists the view's controls as a tree with exclusion flags and, for instance editors and
    /// searches, selector columns. Returns null when the view has no controls. Only the first
    /// control is checked for a tab, whose children then replace the list.
    /// </summary>
    private AlfaDataSet CreateDataSet(AlfaViewDef aDef, AlfaViewCstm aCstm, CstmItemInfo info)
      {
      bool gui = (aDef.Type == AlfaViewDef.Types.InstanceEditor || aDef.Type == AlfaViewDef.Types.Search);
      AlfaControlDefArray controlArr = aDef.Controls;
      if (aDef.Controls.Count == 0)
        return (null);
      AlfaControlDef ctrl = aDef.Controls[0];
      if (ctrl.Type == "Tab")
        controlArr = ctrl.Controls;
      if (controlArr == null)
        return (null);

      AlfaDataSet ds = new AlfaDataSet();
      ds = new AlfaDataSet();
      ds.IsTree = true;
      ds.AddColumn("Name", AlfaValueType.String, false);
      ds.AddColumn("Caption", AlfaValueType.String,false);
      ds.AddColumn("InheritedExcluded", AlfaValueType.Boolean, false);
      ds.AddColumn("Excluded", AlfaValueType.Boolean, false);
      if (gui)
        {
        ds.AddColumn("DefaultSelector", AlfaValueType.String, false);
        ds.AddColumn("CustomSelector", AlfaValueType.String, false);
        ds.AddColumn("InheritedCustomSelector", AlfaValueType.String, false);
        }

      ds.Info = new AlfaDataSetInfo();
      ds.Info.CreateColInfo(Tr.Translate("Name"), ds.GetColIndex("Name")).IsTreeColumn = true;
      ds.Info.CreateColInfo(Tr.Translate("Caption"), ds.GetColIndex("Caption")).IsTreeColumn = true;
      if (gui)
        ds.Info.CreateColInfo(Tr.Translate("Default Selector"), ds.GetColIndex("DefaultSelector"), DSDH.TCOLWC_COMBO, true).IsTreeColumn = false;
      if (info.DesignChanges == DesignChanges.Inherited)
        {
        if (info.Parent != null)
          {
          ds.Info.CreateColInfo(Tr.Translate("Inherited Excluded Setting"), ds.GetColIndex("InheritedExcluded"), DSDH.TCOLWC_TOGGLE, true).IsTreeColumn = false;
          ds.Info.CreateColInfo(Tr.Translate("Inherited Custom Selector"), ds.GetColIndex("InheritedCustomSelector"), DSDH.TCOLWC_COMBO, true).IsTreeColumn = false;
          }
        }
      else
        {
        ds.Info.CreateColInfo(Tr.Translate("Excluded"), ds.GetColIndex("Excluded"), DSDH.TCOLWC_TOGGLE, true).IsTreeColumn = false;
        ds.Info.CreateColInfo(Tr.Translate("Custom Selector"), ds.GetColIndex("CustomSelector"), DSDH.TCOLWC_COMBO, true).IsTreeColumn = false;
        }
      AlfaDataSet selDs = CreateSelectorsDataSet();

      for (int i = 0; i < controlArr.Count; i++)
        {
        ctrl = controlArr[i];
        bool bMandatoryProp_0 = false;
        // A top-level control bound to a mandatory class property gets no row, and neither do any
        // of its descendants.
        if (string.IsNullOrEmpty(ctrl.PropertyName) == false && string.IsNullOrEmpty(aDef.ClassName) == false)
          {
          AlfaClass cl = ms.FindClassByName(aDef.ClassName);
          bMandatoryProp_0 = (cl != null && cl.IsPropertyMandatory(ctrl.PropertyName));
          if (bMandatoryProp_0)
            continue;
          }

        AlfaDataSetRow mainCtrlRow = ds.AddEmptyRow();
        mainCtrlRow.Tag = ctrl;
        mainCtrlRow.CreateCellInfo(ds.GetColIndex("Excluded"), false);
        mainCtrlRow.Values[ds.GetColIndex("Name")].Set(ctrl.Name);
        mainCtrlRow.Values[ds.GetColIndex("Caption")].Set(ctrl.Caption);
        bool bExc = aCstm.ExcludedControls.Contains(ctrl.Name);
        mainCtrlRow.Values[ds.GetColIndex("Excluded")].Set(bExc);
        // EditSearch controls show their default selector and a combo cell listing the selectors;
        // selDs is one dataset shared by all these cells.
        if (ctrl.Type == "EditSearch")
          {
          mainCtrlRow.Values[ds.GetColIndex("DefaultSelector")].Set(ctrl.ObjectSelector);
          AlfaSelectorUsageCstm su = aCstm.Selectors.FindByName(ctrl.Name);
          if (su != null)
            {
            mainCtrlRow.Values[ds.GetColIndex("CustomSelector")].Set(su.CustomSelector);
            }
          mainCtrlRow.CreateCellInfo(ds.GetColIndex("CustomSelector"), selDs).ReadOnly = false;
          }
        controlArray.Add(ctrl);
        AlfaControlDefArray allChildren = new AlfaControlDefArray();
        // GetAllControls also returns the control itself, which is removed so that only
        // descendants stay. Every leaf at any depth becomes a direct sub-row of the top-level row.
        // Example: Tab > [GroupA > [Field1, Field2], Field3] gives GroupA with Field1 and Field2,
        // and Field3 alone.
        ctrl.GetAllControls(allChildren);
        allChildren.RemoveObject(ctrl);
        for (int j = 0; j < allChildren.Count; j++)
          {
          ctrl = allChildren[j];
          bool bMandatoryProp_1 = false;
          // Mandatory leaves are skipped, except EditSearch controls, which keep their row so the
          // selector can be changed.
          if (string.IsNullOrEmpty(ctrl.PropertyName) == false && string.IsNullOrEmpty(aDef.ClassName) == false)
            {
            AlfaClass cl = ms.FindClassByName(aDef.ClassName);
            bMandatoryProp_1 = (cl != null && cl.IsPropertyMandatory(ctrl.PropertyName));
            if (bMandatoryProp_1 && ctrl.Type != "EditSearch")
              continue;
            }
          // Only leaf controls get rows; inner containers are passed over while their leaves are
          // still reached.
          if (ctrl.Controls == null || ctrl.Controls.Count == 0)
            {
            controlArray.Add(ctrl);
            AlfaDataSetRow childRow = mainCtrlRow.CreateSubRow();
            childRow.Tag = ctrl;
            childRow.CreateCellInfo(ds.GetColIndex("Excluded"), false);
            childRow.Values[ds.GetColIndex("Name")].Set(ctrl.Name);
            childRow.Values[ds.GetColIndex("Caption")].Set(ctrl.Caption);
            bExc = aCstm.ExcludedControls.Contains(ctrl.Name);
            childRow.Values[ds.GetColIndex("Excluded")].Set(bExc);
            if (bMandatoryProp_1)
              childRow.CreateCellInfo(ds.GetColIndex("Excluded"), true);
            if (ctrl.Type == "EditSearch")
              {
              childRow.Values[ds.GetColIndex("DefaultSelector")].Set(ctrl.ObjectSelector);
              AlfaSelectorUsageCstm su = aCstm.Selectors.FindByName(ctrl.Name);
              if (su != null)
                {
                childRow.Values[ds.GetColIndex("CustomSelector")].Set(su.CustomSelector);
                }
              childRow.CreateCellInfo(ds.GetColIndex("CustomSelector"), selDs).ReadOnly = false;
              }
            }
          }
        }

      return ds;
      }
    /// <summary>
    /// Looks for a custom editor in this order: the class customization in curViewScheme, the
    /// default settings for class and stereotype, then the default settings of each class from
    /// GetAllParents. Returns null when none names an editor or the class is unknown. It always
    /// consults curViewScheme, whichever scheme is being built.
    /// </summary>
    private AlfaViewDef GetCustomEditor(string aClassName)
      {
      if (curViewScheme != null)
        {
        AlfaClassCstm clCst = curViewScheme.GetClassCustomization(aClassName);
        if (clCst != null && clCst.ClassSettings != "")
          {
          AlfaClassSettings cs = ms.ViewManager.GetClassSettings(clCst);
          if (cs != null && cs.CustomEditor != "")
            {
            return ms.ViewManager.GetCustomEditorDef(cs.CustomEditor);
            }
          }
        }
      //------------------------ try default class settings --------------------------------
      string stereotype = "";
      // Splits "Class:Stereotype"; the stereotype step below runs only when a stereotype was
      // present.
      aClassName = AlfaCore.AlfaClass.ParseClassName(aClassName, ref stereotype);
      AlfaClass cl = ms.FindClassByName(aClassName);
      if (cl == null)
        return (null);

      if (stereotype != "")
        {
        AlfaClassSettings cs = ms.ViewManager.ClassSettingsArray.FindDefaultByClass(aClassName, stereotype);
        if (cs != null && cs.CustomEditor != "")
          {
          return ms.ViewManager.GetCustomEditorDef(cs.CustomEditor);
          }
        }

      AlfaClassArray arr = new AlfaClassArray();
      cl.GetAllParents(arr);
      for (int i = 0; i < arr.Count; i++)
        {
        AlfaClassSettings cs = ms.ViewManager.ClassSettingsArray.FindDefaultByClass(arr[i].Name, "");
        if (cs != null && cs.CustomEditor != "")
          {
          return ms.ViewManager.GetCustomEditorDef(cs.CustomEditor);
          }
        }
      return (null);
      }
    /// <summary>
    /// Builds a view customization from the tree. Custom selectors are read from top-level and
    /// child rows, and only for non-graphic views.
    /// </summary>
    private void SaveViewCustomization(CstmItemInfo info, AlfaViewDef.Types aViewType)
      {
      // Like the other save routines, it reads only the rows and their Changed flags to decide the
      // outcome.
      AlfaDataSet ds = info.DS;
      AlfaViewDef viewDef = (AlfaViewDef)editObj;
      AlfaViewCstm viewCstm = new AlfaViewCstm(info.CstmName, aViewType, false);
      bool bChanged = false;

      for (int i = 0; i < ds.Count; i++)
        {
        AlfaDataSetRow row = ds[i];
        if (row.Level == 0)
          {
          if (row.Changed)
            bChanged = true;
          // The top-level row's exclusion is adjoined here and again in the child loop, which also
          // visits the row itself.
          string rowName = row.GetString(ds.GetColIndex("Name"));
          if (row.GetBool(ds.GetColIndex("Excluded")))
            {
            viewCstm.ExcludedControls.Adjoin(rowName);
            }
          // GetAllChildRows puts the row itself first, so the loop below also reads the
          // top-level row's custom selector.
          AlfaDataSetRowArray children = new AlfaDataSetRowArray();
          row.GetAllChildRows(children);
          for (int j = 0; j < children.Count; j++)
            {
            AlfaDataSetRow childRow = children[j];
            if (childRow.Changed)
              bChanged = true;
            rowName = childRow.GetString(ds.GetColIndex("Name"));
            if (childRow.GetBool(ds.GetColIndex("Excluded")))
              {
              viewCstm.ExcludedControls.Adjoin(rowName);
              }
            // Graphic view datasets have no CustomSelector column, so selectors are read only for
            // other view types.
            if (aViewType != AlfaViewDef.Types.GraphicView)
              {
              string cs = childRow.GetString(ds.GetColIndex("CustomSelector"));
              if (cs != "")
                {
                AlfaSelectorUsageCstm s = new AlfaSelectorUsageCstm();
                s.Name = rowName;
                s.CustomSelector = cs;
                viewCstm.Selectors.Add(s);
                }
              }
            }
          }
        }

      // In wizard customization the existing working copy is kept: entries for every control of
      // this view are removed and the rebuilt ones are added, so entries for other controls stay.
      if (testMode == AlfaViewTestMode.CustomizeWizard && viewDef != null)
        {
        AlfaStrArray names = viewDef.GetAllControls().GetControlNames();
        AlfaViewCstm cstmViewCustomization = info.CstmItem as AlfaViewCstm;
        cstmViewCustomization.ExcludedControls.RemoveStrings(names);
        cstmViewCustomization.Selectors.RemoveByName(names);

        cstmViewCustomization.ExcludedControls.Add(viewCstm.ExcludedControls);
        cstmViewCustomization.Selectors.AddRange(viewCstm.Selectors);
        }
      else
        {
        // Otherwise the rebuilt customization replaces the working copy outright.
        info.CstmItem = viewCstm;
        }

      info.DesignChanges = (bChanged || info.DesignChanges == DesignChanges.Changed) ? DesignChanges.Changed : DesignChanges.Unchanged;
      }
    /// <summary>
    /// Builds the option list for custom selector combo cells. Developers under the expand manager
    /// see all selectors, everyone else only the visible ones.
    /// </summary>
    private AlfaDataSet CreateSelectorsDataSet()
      {
      AlfaStrArray arr = new AlfaStrArray();
      for (int i = 0; i < ms.ViewManager.Selectors.Count; i++)
        {
        if (ms.ExpandManager != null && (ms.ExpandManager.IsDeveloper) || ms.ViewManager.Selectors[i].Visibility == Visibility.Visible)
          arr.Add(ms.ViewManager.Selectors[i].Name);
        }
      return (ms.Context.CreateStringDataSet(arr, true, true, false));
      }
    /// <summary>
    /// Climbs past inherited ancestors to the nearest one with explicit settings. Example:
    /// stereotype and class both Inherited and general Unchanged returns the general node; returns
    /// null when every ancestor is inherited.
    /// </summary>
    private CstmItemInfo FindParent(CstmItemInfo info)
      {
      while (info.Parent != null)
        {
        if (info.Parent.DesignChanges != DesignChanges.Inherited)
          {
          return (info.Parent);
          }
        info = info.Parent;
        }
      return (null);
      }
    /// <summary>
    /// Fills the Inherited* columns of an inherited item from the nearest explicit ancestor. Rows
    /// are matched by position, and the equal row count guard relies on both datasets being built
    /// from the same definition in the same order.
    /// </summary>
    private void UpdateInheritedValues(CstmItemInfo info)
      {
      info.InheritedExclusion = "";
      info.DS.ExpandAllRows();
      // Items with explicit settings keep an empty label and get no copied values.
      if (info.DesignChanges == DesignChanges.Inherited)
        {
        CstmItemInfo parent = FindParent(info);
        if (parent != null &&
          parent.DS != null && parent.DS.Count == info.DS.Count)
          {
          parent.DS.ExpandAllRows();
          // The label drops the object name from the parent's CstmName. Example:
          // "Orders:Customer:VIP" gives "Customer:VIP", and "Orders" alone gives the general
          // label.
          AlfaStrArray cstms = new AlfaStrArray(parent.CstmName, ":");
          if (cstms.Count > 0)
            cstms.RemoveAt(0);
          if (cstms.Count == 0)
            cstms.Add(GENERAL);
          info.InheritedExclusion = cstms.ToDelimeterString(":");
          for (int i = 0; i < info.DS.Count; i++)
            {
            // Each value is copied only when the parent's dataset has the matching column; object
            // views carry DefaultCockpit, and view datasets have CustomSelector only for editors
            // and searches.
            if (parent.DS.HasColumn("Excluded"))
              {
              bool val = parent.DS.GetBool(i, "Excluded");
              info.DS[i].Values[info.DS.GetColIndex("InheritedExcluded")].Set(val);
              }
            if (parent.DS.HasColumn("DefaultCockpit"))
              {
              string val = parent.DS.GetString(i, "DefaultCockpit");
              info.DS[i].Values[info.DS.GetColIndex("InheritedDefaultCockpit")].Set(val);
              }
            if (parent.DS.HasColumn("CustomSelector"))
              {
              string val = parent.DS.GetString(i, "CustomSelector");
              info.DS[i].Values[info.DS.GetColIndex("InheritedCustomSelector")].Set(val);
              }
            }
          }
        }
      }
    /// <summary>
    /// Lists the presentation's buttons with exclusion, AlfaBot and selector columns. Fixed buttons
    /// such as Detach, Delete, Edit, Navigate and Export come first, driven by flags on the
    /// definition, followed by the merged custom buttons and their menu items.
    /// </summary>
    AlfaDataSet CreateDataSet(AlfaPresObjectCstm aCstm, CstmItemInfo info)
      {
      AlfaPresentationDef aDef = (AlfaPresentationDef)editObj;
      // realPO supplies the customized buttons of the running presentation object and stays null
      // without one.
      AlfaPresentationObject realPO = null;
      if (orgObj != null)
        {
        if (orgObj != null)
          {
          realPO = orgObj;
          }
        }
      AlfaDataSet ds = new AlfaDataSet();
      ds.IsTree = true;
      ds.AddColumn("Name", AlfaValueType.String, false);
      ds.AddColumn("Caption", AlfaValueType.String, false);
      ds.AddColumn("AlfaBot", AlfaValueType.Boolean, false);
      ds.AddColumn("InheritedExcluded", AlfaValueType.Boolean, false);
      ds.AddColumn("Excluded", AlfaValueType.Boolean, false);
      ds.AddColumn("DefaultSelector", AlfaValueType.String, false);
      ds.AddColumn("CustomSelector", AlfaValueType.String, false);
      ds.AddColumn("InheritedCustomSelector", AlfaValueType.String, false);

      ds.Info = new AlfaDataSetInfo(); ;
      ds.Info.TreeLevel = 3;
      ds.Info.CreateColInfo(Tr.Translate("Name"), ds.GetColIndex("Name")).IsTreeColumn = true;
      ds.Info.CreateColInfo(Tr.Translate("Caption"), ds.GetColIndex("Caption")).IsTreeColumn = true;
      ds.Info.CreateColInfo(Tr.Translate("Available for AlfaBot"), ds.GetColIndex("AlfaBot")).IsTreeColumn = true;
      if (info.DesignChanges == DesignChanges.Inherited)
        {
        if (info.Parent != null)
          {
          ds.Info.CreateColInfo(Tr.Translate("Inherited Excluded Setting"), ds.GetColIndex("InheritedExcluded"), DSDH.TCOLWC_TOGGLE, true).IsTreeColumn = false;
          ds.Info.CreateColInfo(Tr.Translate("Inherited Custom Selector"), ds.GetColIndex("InheritedCustomSelector"), DSDH.TCOLWC_TOGGLE, true).IsTreeColumn = false;
          }
        }
      else
        {
        ds.Info.CreateColInfo(Tr.Translate("Excluded"), ds.GetColIndex("Excluded"), DSDH.TCOLWC_TOGGLE, true).IsTreeColumn = false;
        ds.Info.CreateColInfo(Tr.Translate("Custom Selector"), ds.GetColIndex("CustomSelector"), DSDH.TCOLWC_COMBO, true).IsTreeColumn = false;
        }
      ds.Info.CreateColInfo(Tr.Translate("Default Selector"), ds.GetColIndex("DefaultSelector"), DSDH.TCOLWC_COMBO, true).IsTreeColumn = false;
      // btns records every button name that already has a row, so each name appears at most once
      // in the tree.
      AlfaButtonArray btns = new AlfaButtonArray();
      if (aDef.HasDetachButton)
        {
        AlfaButton detachBtn = new AlfaButton();
        detachBtn.Name = "Detach";
        detachBtn.Caption = Tr.Translate("Detach");
        btns.Add(detachBtn);
        AlfaDataSetRow row = ds.AddEmptyRow();
        row.Tag = detachBtn;
        row.CreateCellInfo(ds.GetColIndex("Excluded"), false);
        row.Values[ds.GetColIndex("Name")].Set(detachBtn.Name);
        row.Values[ds.GetColIndex("Caption")].Set(detachBtn.Name);
        row.Values[ds.GetColIndex("AlfaBot")].Set(detachBtn.SupportForAlfaBot == AlfaBotButtonSupport.Included);
        bool bExc = aCstm.ExcludedControls.Contains(detachBtn.Name);
        row.Values[ds.GetColIndex("Excluded")].Set(bExc);
        }
      if (aDef.HasDeleteButton)
        {
        AlfaButton deleteBtn = new AlfaButton();
        deleteBtn.Name = "Delete";
        deleteBtn.Caption = Tr.Translate("Delete");
        btns.Add(deleteBtn);
        AlfaDataSetRow row = ds.AddEmptyRow();
        row.Tag = deleteBtn;
        row.CreateCellInfo(ds.GetColIndex("Excluded"), false);
        row.Values[ds.GetColIndex("Name")].Set(deleteBtn.Name);
        row.Values[ds.GetColIndex("Caption")].Set(deleteBtn.Name);
        row.Values[ds.GetColIndex("AlfaBot")].Set(deleteBtn.SupportForAlfaBot == AlfaBotButtonSupport.Included);
        bool bExc = aCstm.ExcludedControls.Contains(deleteBtn.Name);
        row.Values[ds.GetColIndex("Excluded")].Set(bExc);
        }
      if (aDef.HasEditButton)
        {
        AlfaButton editBtn = new AlfaButton();
        editBtn.Name = "Edit";
        editBtn.Caption = Tr.Translate("Edit");
        btns.Add(editBtn);
        AlfaDataSetRow row = ds.AddEmptyRow();
        row.Tag = editBtn;
        row.CreateCellInfo(ds.GetColIndex("Excluded"), false);
        row.Values[ds.GetColIndex("Name")].Set(editBtn.Name);
        row.Values[ds.GetColIndex("Caption")].Set(editBtn.Name);
        row.Values[ds.GetColIndex("AlfaBot")].Set(editBtn.SupportForAlfaBot == AlfaBotButtonSupport.Included);
        bool bExc = aCstm.ExcludedControls.Contains(editBtn.Name);
        row.Values[ds.GetColIndex("Excluded")].Set(bExc);
        }
      if (aDef.HasNavigateButton)
        {
        AlfaButton navigateBtn = new AlfaButton();
        navigateBtn.Name = "Navigate";
        navigateBtn.Caption = Tr.Translate("Navigate");
        btns.Add(navigateBtn);
        AlfaDataSetRow row = ds.AddEmptyRow();
        row.Tag = navigateBtn;
        row.CreateCellInfo(ds.GetColIndex("Excluded"), false);
        row.Values[ds.GetColIndex("Name")].Set(navigateBtn.Name);
        row.Values[ds.GetColIndex("Caption")].Set(navigateBtn.Name);
        row.Values[ds.GetColIndex("AlfaBot")].Set(navigateBtn.SupportForAlfaBot == AlfaBotButtonSupport.Included);
        bool bExc = aCstm.ExcludedControls.Contains(navigateBtn.Name);
        row.Values[ds.GetColIndex("Excluded")].Set(bExc);
        }
      if (aDef.HasExportButton)
        {
        AlfaButton exportBtn = new AlfaButton();
        exportBtn.Name = "Export";
        exportBtn.Caption = Tr.Translate("Export");
        btns.Add(exportBtn);
        AlfaDataSetRow row = ds.AddEmptyRow();
        row.Tag = exportBtn;
        row.Values[ds.GetColIndex("Name")].Set(exportBtn.Name);
        row.Values[ds.GetColIndex("Caption")].Set(exportBtn.Name);
        row.Values[ds.GetColIndex("AlfaBot")].Set(exportBtn.SupportForAlfaBot == AlfaBotButtonSupport.Included);
        bool bExc = aCstm.ExcludedControls.Contains(exportBtn.Name);
        row.Values[ds.GetColIndex("Excluded")].Set(bExc);
        row.CreateCellInfo(ds.GetColIndex("Excluded"), false);
        }
      // Without definition buttons or customized runtime buttons there is nothing more to list.
      if ((aDef.Buttons == null || aDef.Buttons.Count == 0) && (realPO == null || realPO.CustomizedButtons.Count == 0))
        {
        return (ds);
        }
      // When none of the fixed buttons was added, the remaining buttons are not listed either.
      if (btns.Count == 0)
        {
        return (ds);
        }
      // Merges the runtime's customized buttons first and then the definition's buttons; on equal
      // names the first one found wins.
      AlfaButtonArray btns_1 = new AlfaButtonArray();
      if (realPO != null)
        {
        for (int i = 0; i < realPO.CustomizedButtons.Count; i++)
          {
          AlfaButton btn = realPO.CustomizedButtons[i];
          if (btns_1.FindByName(btn.Name) == null)
            {
            btns_1.Add(btn);
            }
          }
        }
      for (int i = 0; aDef.Buttons != null && i < aDef.Buttons.Count; i++)
        {
        AlfaButton btn = aDef.Buttons[i];
        if (btns_1.FindByName(btn.Name) == null)
          {
          btns_1.Add(btn);
          }
        }

      for (int i = 0; i < btns_1.Count; i++)
        {
        AlfaButton btn = btns_1[i];
        if (btns.FindByName(btn.Name) == null)
          {
          btns.Add(btn);
          // Export, Configure and StructureColumns are recorded in btns but get no row.
          if (btn.Name != "Export" && btn.Name != "Configure" && btn.Name != "StructureColumns")
            {
            string caption = btn.Caption;
            // Caption falls back to Hint and then to Name. Example: empty caption, hint "Print
            // list", name "Print" gives "Print list".
            if (string.IsNullOrEmpty(caption))
              {
              caption = btn.Hint;
              }
            if (string.IsNullOrEmpty(caption))
              {
              caption = btn.Name;
              }
            AlfaDataSetRow row0 = ds.AddEmptyRow();
            row0.Tag = btn;
            row0.CreateCellInfo(ds.GetColIndex("Excluded"), false);
            row0.Values[ds.GetColIndex("Name")].Set(btn.Name);
            row0.Values[ds.GetColIndex("Caption")].Set(caption);
            row0.Values[ds.GetColIndex("AlfaBot")].Set(btn.SupportForAlfaBot == AlfaBotButtonSupport.Included);
            bool bExc = aCstm.ExcludedControls.Contains(btn.Name);
            row0.Values[ds.GetColIndex("Excluded")].Set(bExc);
            AlfaSelectorUsageCstm selCstm = aCstm.Selectors.FindByName(btn.Name);
            PutSelectorsIntoDataSet(ds, row0, btn, selCstm, info);
            // Menu items come from the merged button first and then from the definition's button
            // with the same name. Example: runtime "Print" with [A] and definition "Print" with
            // [A, B] gives A and then B under Print.
            for (int j = 0; j < btn.MenuItems.Count; j++)
              {
              AlfaButton subBtn = btn.MenuItems[j];
              if (btns.FindByName(subBtn.Name) == null)
                {
                btns.Add(subBtn);
                caption = subBtn.Caption;
                if (caption == "")
                  {
                  caption = subBtn.Hint;
                  }
                if (caption == "")
                  {
                  caption = subBtn.Name;
                  }
                AlfaDataSetRow subRow = row0.CreateSubRow();
                subRow.Tag = subBtn;
                subRow.CreateCellInfo(ds.GetColIndex("Excluded"), false);
                subRow.Values[ds.GetColIndex("Name")].Set(subBtn.Name);
                subRow.Values[ds.GetColIndex("Caption")].Set(caption);
                subRow.Values[ds.GetColIndex("AlfaBot")].Set(subBtn.SupportForAlfaBot == AlfaBotButtonSupport.Included);
                bExc = aCstm.ExcludedControls.Contains(subBtn.Name);
                subRow.Values[ds.GetColIndex("Excluded")].Set(bExc);
                selCstm = aCstm.Selectors.FindByName(subBtn.Name);
                PutSelectorsIntoDataSet(ds, subRow, subBtn, selCstm, info);
                }
              }
            btn = aDef.Buttons?.FindByName(btn.Name);
            if (btn != null)
              {
              for (int j = 0; j < btn.MenuItems.Count; j++)
                {
                AlfaButton subBtn = btn.MenuItems[j];
                if (btns.FindByName(subBtn.Name) == null)
                  {
                  btns.Add(subBtn);
                  caption = subBtn.Caption;
                  if (caption == "")
                    {
                    caption = subBtn.Hint;
                    }
                  if (caption == "")
                    {
                    caption = subBtn.Name;
                    }
                  AlfaDataSetRow subRow = row0.CreateSubRow();
                  subRow.Tag = subBtn;
                  subRow.CreateCellInfo(ds.GetColIndex("Excluded"), false);
                  subRow.Values[ds.GetColIndex("Name")].Set(subBtn.Name);
                  subRow.Values[ds.GetColIndex("Caption")].Set(caption);
                  subRow.Values[ds.GetColIndex("AlfaBot")].Set(subBtn.SupportForAlfaBot == AlfaBotButtonSupport.Included);
                  bExc = aCstm.ExcludedControls.Contains(subBtn.Name);
                  subRow.Values[ds.GetColIndex("Excluded")].Set(bExc);
                  selCstm = aCstm.Selectors.FindByName(subBtn.Name);
                  PutSelectorsIntoDataSet(ds, subRow, subBtn, selCstm, info);
                  }
                }
              }
            }
          }
        }
      return (ds);
      }
    /// <summary>
    /// Adds selector cells to a button row. Buttons with menu items get none; others get them when
    /// they have a default selector or open a view through OpenView1, StoredPLView or CascView.
    /// Each call builds its own selector list.
    /// </summary>
    private void PutSelectorsIntoDataSet(AlfaDataSet ds, AlfaDataSetRow row, AlfaButton aBtn, AlfaSelectorUsageCstm selCstm, CstmItemInfo info)
      {
      if (aBtn.MenuItems.Count > 0)
        {
        return;
        }
      if (aBtn.ObjectSelector != "" || aBtn.Operation == ButtonOperation.OpenView1 || aBtn.Operation == ButtonOperation.StoredPLView || aBtn.Operation == ButtonOperation.CascView)
        {
        if (aBtn.ObjectSelector != "")
          {
          row.Values[ds.GetColIndex("DefaultSelector")].Set(aBtn.ObjectSelector);
          }
        AlfaDataSet selDs = CreateSelectorsDataSet();
        row.CreateCellInfo(ds.GetColIndex("CustomSelector"), selDs).ReadOnly = false;

        if (selCstm != null)
          {
          row.Values[ds.GetColIndex("CustomSelector")].Set(selCstm.CustomSelector);
          }
        }
      }

    /// <summary>
    /// Pass one rebuilds each explicit item from its rows and merges it into its scheme or report
    /// customization. Pass two persists every scheme marked Changed, or its wizard or workflow,
    /// either directly or through the expand manager.
    /// </summary>
    public void SaveIntoDatabase()
      {
      AlfaPresentationApp app = ms.PresentationApp as AlfaPresentationApp; ;
      // Direct saving happens only with a presentation app and either no expand manager or one in
      // test mode; otherwise changes go to the expand manager.
      bool bModelerMode = false;
      if (app != null)
        {
        bModelerMode = ms.ExpandManager == null || ms.ExpandManager.TestMode;
        }

      foreach (CstmItemInfo info in _all.Values)
        {
        AlfaViewScheme vs = info.ViewScheme;
        // Inherited items are not rebuilt; their dataset holds only display values. The scheme is
        // locked while the working copy is replaced.
        if (info.DesignChanges != DesignChanges.Inherited)
          {
          lock (vs)
            {
            switch (mode)
              {
              case Modes.ObjectView:
                SaveObjectViewCustomization(info);
                break;
              case Modes.View:
                SaveViewCustomization(info, ((AlfaViewDef)editObj).Type);
                break;
              case Modes.Editor:
                SaveViewCustomization(info, ((AlfaViewDef)editObj).Type);
                break;
              case Modes.PresObject:
                SavePresObjectCustomization(info);
                break;
              case Modes.Workspace:
                SaveWorkspaceCustomization(info);
                break;
              }
            }
          }
        //------------------------ save changes --------------------        
        AlfaReportCstm rpt = null;
        // The report customization is fetched up front so that presentations can be removed from
        // it or added to it.
        if (report != null)
          {
          rpt = vs.GetReportCustomization(report.Name, true);
          }

        AlfaViewSchemeItem origCstm = GetCustomization(info);
        AlfaViewSchemeItem newCstm = info.CstmItem;
        // Merge rules: stored and Inherited removes the item; stored and Changed copies the
        // working copy in; stored and Unchanged does nothing; not stored and Changed adds the
        // item; not stored and not Changed does nothing.
        if (origCstm != null)
          {
          if (info.DesignChanges == DesignChanges.Inherited)
            {
            if (report != null)
              {
              if (rpt != null)
                rpt.Presentations.Remove(origCstm);
              }
            else
              {
              vs.Items.Remove(origCstm);
              }
            vs.Changed = true;
            }
          else if (info.DesignChanges == DesignChanges.Changed)
            {
            // Set copies into the object the scheme already holds, so the scheme keeps the same
            // item instance.
            origCstm.Set(newCstm);
            vs.Changed = true;
            }
          }
        else
          {
          if (info.DesignChanges == DesignChanges.Changed)
            {
            if (report != null)
              {
              // Creates the report customization when the scheme has none yet, before adding the
              // presentation to it.
              if (rpt == null)
                {
                rpt = new AlfaReportCstm(report.Name);
                vs.Items.Add(rpt);
                }
              rpt.Presentations.Add(newCstm);
              }
            else
              {
              vs.Items.Add(newCstm);
              }
            vs.Changed = true;
            }
          }
        }

      // Runs once per item, so a scheme shared by several items is visited several times. The
      // direct save helpers clear vs.Changed, and later items of that scheme then pass it by.
      foreach (CstmItemInfo info in _all.Values)
        {
        AlfaViewScheme vs = info.ViewScheme;
        if (vs.Changed)
          {
          vs.TechInfo.ChangeTechInfo();
          // Check for Wizards
          if (testMode == AlfaViewTestMode.CustomizeWizard)
            {
            // Wizard customization persists the wizard definition under type "Wizard" rather than
            // the scheme.
            if (wizard != null)
              {
              lock (wizard)
                {
                if (bModelerMode)
                  {
                  SaveIntoDatabase(wizard, "Wizard");
                  }
                else
                  {
                  ms.ExpandManager.SetChanges(wizard);
                  continue;
                  }
                }
              }
            }
          else if (testMode == AlfaViewTestMode.CustomizeWFView)
            {
            // Workflow view customization persists the workflow template rather than the scheme.
            if (workflow != null)
              {
              lock (workflow)
                {
                if (bModelerMode)
                  {
                  SaveWorkflowIntoDatabase(workflow);
                  }
                else
                  {
                  ms.ExpandManager.SetChanges(workflow);
                  continue;
                  }
                }
              }
            }
          else
            {
            // Experts save through SaveExpertViewScheme; other users save the scheme as a
            // "ViewScheme" instance.
            if (ms.User.IsExpert)
              {
              if (bModelerMode)
                {
                SaveExpertViewScheme(vs);
                continue;
                }
              else
                {
                ms.ExpandManager.SetChanges(vs);
                continue;
                }
              }
            else
              {
              if (bModelerMode)
                {
                SaveIntoDatabase(vs, "ViewScheme");
                }
              else
                {
                ms.ExpandManager.SetChanges(vs);
                continue;
                }
              }
            }
          }
        }
      }
    /// <summary>
    /// Rebuilds the presentation customization from the rows: exclusions and custom selectors for
    /// buttons and menu items, keyed by button name. poCstm gets its name before cstmName is reused
    /// for the row names.
    /// </summary>
    private void SavePresObjectCustomization(CstmItemInfo info)
      {
      AlfaDataSet ds = info.DS;
      string cstmName = info.CstmName;
      AlfaPresObjectCstm poCstm = new AlfaPresObjectCstm(cstmName);
      bool bChanged = false;

      for (int i = 0; i < ds.Count; i++)
        {
        AlfaDataSetRow row = ds[i];
        // Every top-level row and each of its descendants reports exclusions and selectors. The
        // CustomSelector column always exists in presentation datasets.
        if (row.Level == 0)
          {
          if (row.Changed)
            bChanged = true;
          cstmName = row.GetString(ds.GetColIndex("Name"));
          if (row.GetBool(ds.GetColIndex("Excluded")))
            {
            poCstm.ExcludedControls.Adjoin(cstmName);
            }
          string cs = row.GetString(ds.GetColIndex("CustomSelector"));
          if (cs != "")
            {
            AlfaSelectorUsageCstm sel = new AlfaSelectorUsageCstm();
            sel.Name = cstmName;
            sel.CustomSelector = cs;
            poCstm.Selectors.Add(sel);
            }
          AlfaDataSetRowArray children = new AlfaDataSetRowArray();
          row.GetAllChildRows(children);
          for (int j = 0; j < children.Count; j++)
            {
            AlfaDataSetRow childRow = children[j];
            if (childRow.Changed)
              bChanged = true;
            cstmName = childRow.GetString(ds.GetColIndex("Name"));
            if (childRow.GetBool(ds.GetColIndex("Excluded")))
              {
              poCstm.ExcludedControls.Adjoin(cstmName);
              }
            cs = childRow.GetString(ds.GetColIndex("CustomSelector"));
            if (cs != "")
              {
              AlfaSelectorUsageCstm sel = new AlfaSelectorUsageCstm();
              sel.Name = cstmName;
              sel.CustomSelector = cs;
              poCstm.Selectors.Add(sel);
              }
            }
          }
        }

      // The rebuilt customization replaces the working copy; its Changed state comes from the
      // rows' Changed flags.
      info.CstmItem = poCstm;
      info.DesignChanges = (bChanged || info.DesignChanges == DesignChanges.Changed) ? DesignChanges.Changed : DesignChanges.Unchanged;
      }

    /// <summary>
    /// Persists a definition as an instance of the class ALFA_GUIDEF, which must exist. Without an
    /// active transaction it saves inside its own in-memory transaction, passing on whether
    /// SaveInstance finished. Inside a transaction it writes the XML into the CONTENT value of the
    /// existing instance.
    /// </summary>
    private void SaveIntoDatabase(AlfaObjectDef aDef, string aType)
      {
      AlfaClass cls = ms.FindClassByName("ALFA_GUIDEF");
      if (cls == null)
        throw new PrideRenException(Tr.Translate("The class <ALFA_GUIDEF> has not been found"));

      ms.ViewManager.ChangeObject(aDef);
      // An in-memory transaction is opened only when none is active; an outer transaction is left
      // to its owner.
      if (ms.GetActiveTransaction() == null)
        {
        ms.StartInMemoryTransaction(true);
        bool bOK = false;
        try
          {
          AlfaViewManager vm = new AlfaViewManager(ms);
          vm.SaveInstance(cls, aDef, aDef.Name, aType);
          bOK = true;
          }
        finally
          {
          ms.EndInMemoryTransaction(bOK);
          }
        }
      else
        {
        // Inside an outer transaction nothing is written when no instance exists for the
        // reference.
        string content = QuanoLix.XmlSerializableUtils.WriteXml(aDef);
        AlfaInstance bInst = ms.GetInstanceForUpdate(aDef.Reference);
        if (bInst != null)
          {
          ms.Context.PutValue(bInst, "CONTENT", content);
          AlfaInstArray arr = new AlfaInstArray();
          arr.Add(bInst);
          ms.UpdateInstancesDirect(arr);
          }
        }
      // Clears the flag after either path, so the scheme loop in SaveIntoDatabase passes over this
      // definition afterwards.
      aDef.Changed = false;
      }
    /// <summary>
    /// Saves an expert's scheme through a new view manager and clears its Changed flag.
    /// </summary>
    private void SaveExpertViewScheme(AlfaViewScheme vs)
      {
      AlfaViewManager vm = new AlfaViewManager(ms);
      vm.SaveExpertViewScheme(vs);
      vs.Changed = false;
      }
    /// <summary>
    /// Writes the template into its instance inside an in-memory transaction and passes on whether
    /// the body completed. Changed is cleared only when no exception occurred.
    /// </summary>
    private void SaveWorkflowIntoDatabase(AlfaWorkflowTemplate aTempl)
      {
      ms.StartInMemoryTransaction(true);
      bool bOK = false;
      try
        {
        AlfaInstance inst = ms.GetInstanceForUpdate(aTempl.Reference);
        if (inst != null)
          {
          aTempl.PutIntoInstance(inst);
          }
        aTempl.Changed = false;
        bOK = true;
        }
      finally
        {
        ms.EndInMemoryTransaction(bOK);
        }
      }
    /// <summary>
    /// Only report presentations need follow-up work; the report handles it through its own
    /// ResetAfterCustomization.
    /// </summary>
    public void ResetAfterCustomization()
      {
      if (report != null)
        {
        report.ResetAfterCustomization();
        }
      }
    }
  }
