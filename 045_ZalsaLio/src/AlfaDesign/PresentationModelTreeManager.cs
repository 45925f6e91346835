/*
 * Builds and refreshes the designer tree of presentation-model definitions read from the view
 * manager, all under one "Application Environment" root. RescanTree clears the control, creates
 * the category nodes, and then calls one builder per category to fill them, so the category fields
 * must be assigned before any builder or Rescan method runs. Every node's Tag holds either the
 * definition object it shows or a fixed marker string for category and group nodes. The
 * per-category Rescan methods rebuild one category and select a passed object, matched by
 * reference. SaveMetaModel writes the view manager and the multiple-config manager to the database
 * once any open in-memory transaction has been dealt with.
 */
#region Using directives

using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using QuanoLix;
using AlfaCore;
using AlfaCore.Design;
using BellaTra;
using Microsoft.Win32;
using QuanoLix.Widgets;
using System.Linq;
using ZendeLin;
using static AlfaDesign.IDesignObjectModel;

#endregion

namespace AlfaDesign
{
  public partial class PresentationModelTreeManager : DesignTreeManager
  {
    /// <summary>
    /// Top node of the tree, recreated by each RescanTree; its Tag is the view manager's AppEnv
    /// object rather than a marker string.
    /// </summary>
    private TreeNode _root;
    private TreeNode _contentAreaRoot;
    readonly AlfaClassPropSettingsArray CLASS_SETTINGS_PROPERTIES_TAG = new AlfaClassPropSettingsArray();
    readonly AlfaClassPropSettingsArray CLASS_SETTINGS_CALCULATED_PROPERTIES_TAG = new AlfaClassPropSettingsArray();

    /// <summary>
    /// Category root nodes, reassigned on every RescanTree; the Create...Tree and Rescan... methods
    /// add children to these fields, so they are only usable after a RescanTree has run.
    /// </summary>
    private TreeNode applRoot;
    private TreeNode editViewRoot;
    private TreeNode classSettingsRoot;
    private TreeNode presentationRoot;
    private TreeNode monitorRoot;
    private TreeNode styleRoot;
    private TreeNode xmlObjectRoot;
    private TreeNode objManagerRoot;
    private TreeNode viewsRoot;
    private TreeNode explorersRoot;
    private TreeNode customEditorRoot;
    private TreeNode textTemplateRoot;
    private TreeNode iconGroupRoot;
    private TreeNode wizardRoot;
    private TreeNode viewSchemeRoot;
    private TreeNode selectorRoot;
    private TreeNode widgetRoot;
    private TreeNode conditionRoot;
    private TreeNode actionRoot;
    private TreeNode visualizationRoot;
    private TreeNode guidedDataViewRoot;
    private TreeNode categorizedVisualItemRoot;
    private Dictionary<string, TreeNode> viewsByLetter;
    private string previousCopiedClassName = string.Empty;
    /// <summary>
    /// Starts as true and is read and written only through EnableCreateAsCopy in the code shown.
    /// </summary>
    private bool bEnableCreateAsCopy = true;


    /// <summary>
    /// Enable/Disable create as copy option
    /// </summary>
    public bool EnableCreateAsCopy
    {
      get { return bEnableCreateAsCopy; }
      set { bEnableCreateAsCopy = value; }
    }

    #region ctor & properties


    public PresentationModelTreeManager(AlfaModelSource aMS, AlfaDesignExplorer aTree)
      : base(aMS, aTree)
    {
    }

    /// <summary>
    /// Every builder below reads its definitions through this shortcut to the model source's view
    /// manager.
    /// </summary>
    public AlfaViewManager VM
    {
      get { return this.ms.ViewManager; }
    }

    public string PreviousCopiedClassName
    {
      get { return previousCopiedClassName; }
      set { previousCopiedClassName = value; }
    }
    #endregion

    #region Saving
    /// <summary>
    /// Saving is refused while a transaction stays open, so a half-applied edit is never written.
    /// </summary>
    public override void SaveMetaModel()
    {
      AlfaViewManager vm = VM;
      AlfaModelSource msrc = MS;

      if (msrc.GetActiveTransaction() != null)
      {
        // Answering yes ends the transaction with both flags false, as the rollback prompt
        // describes; answering no returns before anything is saved.
        if (AlfaGui.ShowWarningYesNo("Transaction is open!\r\nRollback transaction?"))
          msrc.EndInMemoryTransaction(false, false);
        else
          return;
      }

      // The view manager is written first and the multiple-config manager second.
      vm.SaveIntoDatabase();
      msrc.SourceManager.MultipleConfigManager.SaveIntoDatabase();
    }
    #endregion

    #region Tree initialization

    public override void RescanTree(object anObj)
    {
      // The current cursor is kept so it can be put back once the rebuild ends.
      Cursor cur = this.Cursor;

      Cursor = Cursors.WaitCursor;

      // Repainting is suspended while the whole tree is rebuilt and is resumed by the EndUpdate at
      // the end of the method.
      BeginUpdate();

      Nodes.Clear();

      AlfaViewManager vm = VM;
      // Sorting before any nodes are built makes the builders below add their children in sorted
      // order.
      vm.Sort();

      _root = Nodes.Add(Tr.Translate("Application Environment"));
      _root.ImageKey = GROUP;
      _root.SelectedImageKey = GROUP;
      _root.Tag = vm.AppEnv;

      // The Applications node exists only outside design light mode; applRoot is read later only
      // inside the IsDesignMode branch.
      if (!IsDesignLightMode)
      {
        applRoot = _root.Nodes.Add(Tr.Translate("Applications"));
        // Category nodes carry a fixed string Tag, which tells them apart from item nodes whose
        // Tag is a definition object.
        applRoot.Tag = "Applications";
        applRoot.ImageKey = GROUP;
        applRoot.SelectedImageKey = GROUP;
      }

      editViewRoot = _root.Nodes.Add(Tr.Translate("Editors"));
      editViewRoot.Tag = "Editors";
      editViewRoot.ImageKey = GROUP;
      editViewRoot.SelectedImageKey = GROUP;

      customEditorRoot = _root.Nodes.Add(Tr.Translate("Custom Editors"));
      customEditorRoot.Tag = "CustomEditors";
      customEditorRoot.ImageKey = GROUP;
      customEditorRoot.SelectedImageKey = GROUP;

      classSettingsRoot = _root.Nodes.Add(Tr.Translate("Class Settings"));
      classSettingsRoot.Tag = "ClassSettings";
      classSettingsRoot.ImageKey = GROUP;
      classSettingsRoot.SelectedImageKey = GROUP;

      viewSchemeRoot = _root.Nodes.Add(Tr.Translate("View Schemes"));
      viewSchemeRoot.Tag = "ViewSchemes";
      viewSchemeRoot.ImageKey = GROUP;
      viewSchemeRoot.SelectedImageKey = GROUP;

      presentationRoot = _root.Nodes.Add(Tr.Translate("Presentation Objects"));
      presentationRoot.Tag = "PresentationObjects";
      presentationRoot.ImageKey = GROUP;
      presentationRoot.SelectedImageKey = GROUP;

      RescanContentAreaTree(null);

      if (IsDesignMode)
      {   // design objekty jen pro design. pro runtime je to k nicemu
        viewsRoot = _root.Nodes.Add(Tr.Translate("Views"));
        viewsRoot.Tag = "AllViews";
        viewsRoot.ImageKey = GROUP;
        viewsRoot.SelectedImageKey = GROUP;

        explorersRoot = _root.Nodes.Add(Tr.Translate("Explorers"));
        explorersRoot.Tag = "AllExplorers";
        explorersRoot.ImageKey = GROUP;
        explorersRoot.SelectedImageKey = GROUP;
      }

      objManagerRoot = _root.Nodes.Add(Tr.Translate("Solution Managers"));
      objManagerRoot.Tag = "SolutionManagers";
      objManagerRoot.ImageKey = GROUP;
      objManagerRoot.SelectedImageKey = GROUP;

      wizardRoot = _root.Nodes.Add(Tr.Translate("Wizards"));
      wizardRoot.Tag = "Wizards";
      wizardRoot.ImageKey = GROUP;
      wizardRoot.SelectedImageKey = GROUP;


      styleRoot = _root.Nodes.Add(Tr.Translate("GUI Schemes"));
      styleRoot.Tag = "StyleObjects";
      styleRoot.ImageKey = GROUP;
      styleRoot.SelectedImageKey = GROUP;

      textTemplateRoot = _root.Nodes.Add(Tr.Translate("Text Templates"));
      textTemplateRoot.Tag = "TextTemplates";
      textTemplateRoot.ImageKey = GROUP;
      textTemplateRoot.SelectedImageKey = GROUP;

      monitorRoot = _root.Nodes.Add(Tr.Translate("Monitor Templates"));
      monitorRoot.Tag = "Monitor Templates";
      monitorRoot.ImageKey = GROUP;
      monitorRoot.SelectedImageKey = GROUP;

      // The Icon Gallery category is added only when the IconDesigner expand module is present.
      if (ms.ExpandManager.HasExpandModule(ExpandModule.Types.IconDesigner, true))
      {
        iconGroupRoot = _root.Nodes.Add(Tr.Translate("Icon Gallery"));
        iconGroupRoot.Tag = "Icon Gallery";
        iconGroupRoot.ImageKey = GROUP;
        iconGroupRoot.SelectedImageKey = GROUP;
      }

      selectorRoot = _root.Nodes.Add(Tr.Translate("Selectors"));
      selectorRoot.Tag = "Selectors";
      selectorRoot.ImageKey = GROUP;
      selectorRoot.SelectedImageKey = GROUP;

      visualizationRoot = _root.Nodes.Add(Tr.Translate("Visualization Items"));
      visualizationRoot.Tag = "VisualizationItems";
      visualizationRoot.ImageKey = GROUP;
      visualizationRoot.SelectedImageKey = GROUP;

      widgetRoot = _root.Nodes.Add(Tr.Translate("Widgets"));
      widgetRoot.Tag = "Widgets";
      widgetRoot.ImageKey = GROUP;
      widgetRoot.SelectedImageKey = GROUP;

      conditionRoot = _root.Nodes.Add(Tr.Translate("Conditions"));
      conditionRoot.Tag = "Condition";
      conditionRoot.ImageKey = GROUP;
      conditionRoot.SelectedImageKey = GROUP;

      actionRoot = _root.Nodes.Add(Tr.Translate("Actions"));
      actionRoot.Tag = "Actions";
      actionRoot.ImageKey = GROUP;
      actionRoot.SelectedImageKey = GROUP;

      guidedDataViewRoot = _root.Nodes.Add(Tr.Translate("Guided Data Views"));
      guidedDataViewRoot.Tag = "GuidedDataViews";
      guidedDataViewRoot.ImageKey = GROUP;
      guidedDataViewRoot.SelectedImageKey = GROUP;

      categorizedVisualItemRoot = _root.Nodes.Add(Tr.Translate("Categorized Visual Items"));
      categorizedVisualItemRoot.Tag = "CategorizedVisualItems";
      categorizedVisualItemRoot.ImageKey = GROUP;
      categorizedVisualItemRoot.SelectedImageKey = GROUP;

      xmlObjectRoot = _root.Nodes.Add(Tr.Translate("XML Objects"));
      xmlObjectRoot.Tag = "XmlObjects";
      xmlObjectRoot.ImageKey = GROUP;
      xmlObjectRoot.SelectedImageKey = GROUP;

      // Each application gets a node, and each explorer it lists becomes a child node holding one
      // class node per explorer node definition.
      if (IsDesignMode)
      {
        for (int i = 0; i < vm.Applications.Count; i++)
        {
          AlfaAppDef appl = vm.Applications[i];

          TreeNode anodeApp = applRoot.Nodes.Add(appl.Name);
          anodeApp.Tag = appl;
          anodeApp.ImageKey = "Application";
          anodeApp.SelectedImageKey = "Application";

          ArrayList explorers = new ArrayList();

          // Explorer names are resolved through GetExplorerDef, and names that resolve to null are
          // dropped, so the application node gets fewer children than it has names.
          for (int j = 0; j < appl.Explorers.Count; j++)
          {
            AlfaExplorerDef expl = vm.GetExplorerDef(appl.Explorers[j]);
            if (!(expl == null))
            {
              explorers.Add(expl);
            }
          }

          // ArrayList.Sort compares the elements through IComparable, so AlfaExplorerDef must
          // support that comparison for this call to succeed.
          explorers.Sort();

          for (int j = 0; j < explorers.Count; j++)
          {
            AlfaExplorerDef expl = (AlfaExplorerDef)explorers[j];
            string text = expl.Name;
            TreeNode treeNodeExpl = anodeApp.Nodes.Add(text);
            treeNodeExpl.ImageKey = "Explorer";
            treeNodeExpl.SelectedImageKey = "Explorer";
            if (!(expl == null))
            {
              treeNodeExpl.Tag = expl;
              // This sorts the explorer's own node list in place, so the order changes in the
              // model as well as in the tree.
              expl.Nodes.Sort();

              for (int k = 0; k < expl.Nodes.Count; k++)
              {
                AlfaExplNodeDef def = expl.Nodes[k];

                CreateExplorerClassNode(treeNodeExpl, def);
              }
            }
          }
        }
      }
      // Each builder is passed null as the object to select, so a full rescan selects no node.
      // Editors and Custom Editors are collapsed once filled, and _root is expanded so its
      // categories show.
      RescanEditViews(null);
      editViewRoot.Collapse();

      RescanCustomEditors(null);
      customEditorRoot.Collapse();

      RescanSolutionManagers(null);
      _root.Expand();

      CreateXmlObjectsTree(null);
      CreateTextTemplateTree(null);
      CreateMonitorsTree(null);
      CreateIconGroupTree(null);
      CreatePresentationTree(null);
      // These two builders run under the same design-mode condition that created viewsRoot and
      // explorersRoot above.
      if (IsDesignMode)
      {
        CreateAllExplorersTree();
        CreateAllViewsTree();
      }
      CreateClassSettingsTree(null);

      CreateViewSchemesTree(null);

      CreateSelectorsTree(null);
      CreateVisualizationItemsTree(null);
      CreateWizardTree(null);
      CreateGuiSchemes(null);
      CreateWidgetsTree(null);
      CreateConditionTree(null);
      CreateActionTree(null);
      CreateGuidedDataViewTree(null);
      CreateCategorizedVisualItemsTree(null);

      // Painting resumes and the saved cursor comes back only after every category has been
      // filled.
      EndUpdate();
      Cursor = cur;
    }

    #region Condition visibility rule
    /// <summary>
    /// Adds one leaf per visibility rule, with the rule as its Tag and the "VisibilityRule" image;
    /// an empty array adds nothing.
    /// </summary>
    private void CreateVisibilityRuleNodes(TreeNode aParentNode, AlfaVisibilityRuleArray rules)
    {
      for (int i = 0; i < rules.Count; i++)
      {
        var rule = rules[i];
        var node = aParentNode.Nodes.Add(rule.Name);
        node.Tag = rule;
        node.ImageKey = "VisibilityRule";
        node.SelectedImageKey = node.ImageKey;
      }
    }
    #endregion

    /// <summary>
    /// The label is the class name plus "/" and the type when the type is not empty. For example,
    /// ClassName "Order" with Type "Detail" gives "Order/Detail", and Type "" gives just "Order".
    /// Each view entry becomes a child node, and no selection is passed down.
    /// </summary>
    private TreeNode CreateExplorerClassNode(TreeNode aParentNode, AlfaExplNodeDef aNodeDef)
    {
      AlfaViewManager vm = VM;
      string nodeName = aNodeDef.ClassName;
      if (aNodeDef.Type != "")
      {
        nodeName += "/" + aNodeDef.Type;
      }
      TreeNode nodeClass = aParentNode.Nodes.Add(nodeName);
      nodeClass.ImageKey = "PresentationItem";
      nodeClass.SelectedImageKey = "PresentationItem";
      nodeClass.Tag = aNodeDef;

      //---------- vztahy podřízenosti
      for (int i = 0; i < aNodeDef.Entries.Count; i++)
      {
        AlfaViewEntry ent = aNodeDef.Entries[i];
        CreateViewEntryNode(nodeClass, ent, null);
      }
      return nodeClass;
    }

    /// <summary>
    /// Only the children are rebuilt, from the AlfaExplNodeDef in the node's Tag; the node's text
    /// and image stay as they are. A Tag of any other type makes the cast throw.
    /// </summary>
    private void RescanExplorerClassNode(TreeNode aNode)
    {
      aNode.Nodes.Clear();

      AlfaExplNodeDef def = (AlfaExplNodeDef)aNode.Tag;
      AlfaViewManager vm = VM;
      for (int i = 0; i < def.Entries.Count; i++)
      {
        AlfaViewEntry ent = def.Entries[i];
        CreateViewEntryNode(aNode, ent, null);
      }
    }

    #endregion

    #region Widgets tree

    /// <summary>
    /// Group nodes are created first from GetWidgetsGroups, and each is filled with the widgets
    /// whose Group matches exactly. Widgets with an empty Group are then added straight under
    /// widgetRoot, after the groups. A widget whose group is neither empty nor in that list gets no
    /// node. The root is not cleared here; RescanTree has already emptied the whole tree.
    /// </summary>
    private void CreateWidgetsTree(object aSelObj)
    {
      AlfaViewManager vm = VM;

      // The category text is reset to the translated caption on each build.
      widgetRoot.Text = Tr.Translate("Widgets");

      AlfaStrArray widgetGroups = vm.GetWidgetsGroups();

      // Widgety v grupách
      for (int i = 0; i < widgetGroups.Count; i++)
      {
        TreeNode grNode = widgetRoot.Nodes.Add(widgetGroups[i]);
        grNode.Tag = GROUP;
        grNode.ImageKey = GROUP;
        grNode.SelectedImageKey = GROUP;

        for (int ii = 0; ii < vm.Widgets.Count; ii++)
        {
          AlfaWidget def = vm.Widgets[ii];
          if (def.Group != widgetGroups[i])
            continue;

          CreateWidgetNode(grNode, def, aSelObj);
        }
      }

      // Widgety bez grupy
      for (int i = 0; i < vm.Widgets.Count; i++)
      {
        AlfaWidget def = vm.Widgets[i];
        if (def.Group != "")
          continue;

        CreateWidgetNode(widgetRoot, def, aSelObj);
      }
    }

    /// <summary>
    /// Vytvoří strom widgetu
    /// </summary>
    public TreeNode CreateWidgetNode(TreeNode aParentNode, AlfaWidget aWidget, object aSelObj)
    {
      // The widget's content hash is recomputed each time its node is built, before the node takes
      // the widget as its Tag.
      AlfaViewManager vm = VM;

      TreeNode node = aParentNode.Nodes.Add(aWidget.Name);
      aWidget.ComputeContentHash();
      node.Tag = aWidget;
      node.SelectedImageKey = node.ImageKey = "Widget";

      foreach (var item in aWidget.Items)
      {
        CreateWidgetItemNode(node, item, aSelObj);
      }

      //---------------------
      if (aWidget == aSelObj)
      {
        this.SelectedNode = node;
        node.Expand();
        node.EnsureVisible();
      }

      return node;
    }

    /// <summary>
    /// Creates the node for a widget item and adds one child per mapped property; the item is
    /// selected when it is the very instance passed as aSelObj.
    /// </summary>
    private TreeNode CreateWidgetItemNode(TreeNode aParentNode, AlfaWidgetItem anItem, object aSelObj)
    {
      TreeNode node = aParentNode.Nodes.Add(anItem.Name);
      node.Tag = anItem;
      node.SelectedImageKey = node.ImageKey = "PresentationItem";

      if (anItem.MappedProperties.Any())
      {
        foreach (var mappedProperty in anItem.MappedProperties)
        {
          CreateWidgetItemMappedPropertyNode(node, mappedProperty, aSelObj);
        }
      }

      if (anItem == aSelObj)
      {
        this.SelectedNode = node;
        node.Expand();
        node.EnsureVisible();
      }

      return node;
    }

    /// <summary>
    /// A mapped property is always a leaf, selected only when it is the very instance passed as
    /// aSelObj.
    /// </summary>
    private TreeNode CreateWidgetItemMappedPropertyNode(TreeNode aParentNode, AlfaWidgetItemMappedProperty anItem, object aSelObj)
    {
      TreeNode node = aParentNode.Nodes.Add(anItem.Name);
      node.Tag = anItem;
      node.SelectedImageKey = node.ImageKey = "PresentationItem";

      if (anItem == aSelObj)
      {
        this.SelectedNode = node;
        node.Expand();
        node.EnsureVisible();
      }

      return node;
    }

    #endregion

    #region Conditions tree
    /// <summary>
    /// The nodes are cleared, rebuilt and expanded, and the selection that CreateConditionTree may
    /// have set is then scrolled into view. Expand and EnsureVisible run after EndUpdate.
    /// </summary>
    private void RescanConditions(object anObj)
    {
      BeginUpdate();
      conditionRoot.Nodes.Clear();
      AlfaViewManager vm = VM;
      CreateConditionTree(anObj);
      EndUpdate();
      conditionRoot.Expand();

      if (this.SelectedNode != null)
        this.SelectedNode.EnsureVisible();
    }

    /// <summary>
    /// vm.Conditions is sorted in place. Grouped conditions are added group by group, before the
    /// ungrouped ones, so group nodes come before loose conditions under conditionRoot. Group nodes
    /// are made on demand by CreateConditionNode, so a group whose conditions are all skipped gets
    /// no node.
    /// </summary>
    private void CreateConditionTree(object aSelObj)
    {
      AlfaViewManager vm = VM;

      conditionRoot.Nodes.Clear();

      vm.Conditions.Sort();
      AlfaStrArray groups = vm.Conditions.GetAllGroups(IsDesignMode);

      for (int i = 0; i < groups.Count; i++)
      {     // conditions v grupách
        for (int ii = 0; ii < vm.Conditions.Count; ii++)
        {
          AlfaConditionDef def = vm.Conditions[ii];
          if (def.Group != groups[i])
            continue;

          CreateConditionNode(def, aSelObj);
        }
      }
      for (int ii = 0; ii < vm.Conditions.Count; ii++)
      {   // conditions bez grupy
        AlfaConditionDef def = vm.Conditions[ii];
        if (def.Group != "")
          continue;

        CreateConditionNode(def, aSelObj);
      }
    }
    /// <summary>
    /// In design light mode only Visible conditions get a node. A grouped condition is placed under
    /// the existing child of conditionRoot whose Tag is "ConditionGroup" and whose Text equals the
    /// group name; if there is none, that group node is created. For example, the first condition
    /// in group "Sales" creates the "Sales" node, and later ones reuse it. The match is exact and
    /// case-sensitive, and it works because group node text is never translated.
    /// </summary>
    public void CreateConditionNode(AlfaConditionDef anObj, object aSelObj)
    {
      if (IsDesignLightMode)
      {
        if (anObj.Visibility != Visibility.Visible)
          return;
      }

      TreeNode parent = null;
      if (anObj.Group != "")
      {
        if (conditionRoot.Nodes != null)
        {
          for (int i = 0; i < conditionRoot.Nodes.Count; i++)
          {
            if ("ConditionGroup".Equals(conditionRoot.Nodes[i].Tag))
            {
              if (anObj.Group.Equals(conditionRoot.Nodes[i].Text))
              {
                parent = conditionRoot.Nodes[i];
                break;
              }
            }
          }
        }
        if (parent == null)
        {
          parent = conditionRoot.Nodes.Add(anObj.Group);
          parent.Tag = "ConditionGroup";
          parent.ImageKey = GROUP;
          parent.SelectedImageKey = GROUP;
        }
      }
      else
      {
        parent = conditionRoot;
      }

      AlfaViewManager vm = VM;
      TreeNode node = parent.Nodes.Add(anObj.Name);

      node.Tag = anObj;
      // The node image is chosen by SetNodeImage from the node's Tag, so the Tag must be set
      // first.
      SetNodeImage(node);

      if (anObj == aSelObj)
      {
        this.SelectedNode = node;
        node.Expand();
        node.EnsureVisible();
      }
    }

    #endregion

    #region Action tree

    /// <summary>
    /// Works like RescanConditions, but for the Actions category.
    /// </summary>
    private void RescanActions(object anObj)
    {
      BeginUpdate();
      actionRoot.Nodes.Clear();
      CreateActionTree(anObj);
      EndUpdate();
      actionRoot.Expand();

      if (this.SelectedNode != null)
        this.SelectedNode.EnsureVisible();
    }

    /// <summary>
    /// Works like CreateConditionTree: vm.Actions is sorted in place, and grouped actions are added
    /// before ungrouped ones.
    /// </summary>
    private void CreateActionTree(object aSelObj)
    {
      AlfaViewManager vm = VM;

      actionRoot.Nodes.Clear();

      vm.Actions.Sort();
      AlfaStrArray groups = vm.Actions.GetAllGroups(IsDesignMode);

      for (int i = 0; i < groups.Count; i++)
      {     // actions v grupách
        for (int ii = 0; ii < vm.Actions.Count; ii++)
        {
          AlfaActionDef def = vm.Actions[ii];
          if (def.Group != groups[i])
            continue;

          CreateActionNode(def, aSelObj);
        }
      }
      for (int ii = 0; ii < vm.Actions.Count; ii++)
      {   // actions bez grupy
        AlfaActionDef def = vm.Actions[ii];
        if (def.Group != "")
          continue;

        CreateActionNode(def, aSelObj);
      }
    }
    /// <summary>
    /// Works like CreateConditionNode, but matches and creates group nodes tagged "ActionGroup"
    /// under actionRoot; in design light mode only Visible actions get a node.
    /// </summary>
    public void CreateActionNode(AlfaActionDef anObj, object aSelObj)
    {
      if (IsDesignLightMode)
      {
        if (anObj.Visibility != Visibility.Visible)
          return;
      }

      TreeNode parent = null;
      if (anObj.Group != "")
      {
        if (actionRoot.Nodes != null)
        {
          for (int i = 0; i < actionRoot.Nodes.Count; i++)
          {
            if ("ActionGroup".Equals(actionRoot.Nodes[i].Tag))
            {
              if (anObj.Group.Equals(actionRoot.Nodes[i].Text))
              {
                parent = actionRoot.Nodes[i];
                break;
              }
            }
          }
        }
        if (parent == null)
        {
          parent = actionRoot.Nodes.Add(anObj.Group);
          parent.Tag = "ActionGroup";
          parent.ImageKey = GROUP;
          parent.SelectedImageKey = GROUP;
        }
      }
      else
      {
        parent = actionRoot;
      }

      AlfaViewManager vm = VM;
      TreeNode node = parent.Nodes.Add(anObj.Name);

      node.Tag = anObj;
      SetNodeImage(node);

      if (anObj == aSelObj)
      {
        this.SelectedNode = node;
        node.Expand();
        node.EnsureVisible();
      }
    }
    #endregion

    #region Guided data views tree
    /// <summary>
    /// Clears and rebuilds the guided data views, expands the category after EndUpdate and scrolls
    /// any selected node into view.
    /// </summary>
    private void RescanGuidedDataViews(object anObj)
    {
      BeginUpdate();
      guidedDataViewRoot.Nodes.Clear();
      CreateGuidedDataViewTree(anObj);
      EndUpdate();
      guidedDataViewRoot.Expand();

      if (this.SelectedNode != null)
        this.SelectedNode.EnsureVisible();
    }

    /// <summary>
    /// Unlike conditions, a group node is created for every group name before it is filled. Outside
    /// design mode only Visible definitions get nodes. In design light mode the groups left empty
    /// are then removed.
    /// </summary>
    private void CreateGuidedDataViewTree(object aSelObj)
    {
      AlfaViewManager vm = VM;

      guidedDataViewRoot.Nodes.Clear();

      vm.GuidedDataViews.Sort();

      // In design mode the caption adds the total number of definitions, visible or not. For
      // example, 12 definitions give "Guided Data Views  - 12".
      if (IsDesignMode)
      {
        guidedDataViewRoot.Text = Tr.Translate("Guided Data Views") + "  - " + vm.GuidedDataViews.Count.ToString();
      }
      else
      {
        guidedDataViewRoot.Text = Tr.Translate("Guided Data Views");
      }

      AlfaStrArray groups = vm.GuidedDataViews.GetAllGroups(IsDesignMode);

      for (int i = 0; i < groups.Count; i++)
      {     // guidedDataViews v grupách
        TreeNode grNode = guidedDataViewRoot.Nodes.Add(groups[i]);
        grNode.Tag = "GuidedDataViewGroup";

        grNode.ImageKey = GROUP;
        grNode.SelectedImageKey = GROUP;

        for (int ii = 0; ii < vm.GuidedDataViews.Count; ii++)
        {
          GuidedDataViewDef def = vm.GuidedDataViews[ii];
          if (def.Group != groups[i])
            continue;

          if (IsDesignMode || def.Visibility == Visibility.Visible)
            CreateGuidedDataViewNode(grNode, def, aSelObj);
        }
      }
      for (int ii = 0; ii < vm.GuidedDataViews.Count; ii++)
      {   // guidedDataViews bez grupy
        GuidedDataViewDef def = vm.GuidedDataViews[ii];
        if (def.Group != "")
          continue;

        if (IsDesignMode || def.Visibility == Visibility.Visible)
          CreateGuidedDataViewNode(guidedDataViewRoot, def, aSelObj);
      }

      if (IsDesignLightMode)
      {   // remove empty groups
        // The loop walks backwards so that removing a node does not shift the indexes still to be
        // visited.
        for (int i = guidedDataViewRoot.Nodes.Count - 1; i >= 0; i--)
        {
          var childNode = guidedDataViewRoot.Nodes[i];
          if (childNode.Nodes.Count > 0)
            continue;

          // Only group nodes are removed, found by their "GuidedDataViewGroup" string Tag; a
          // definition node with no children keeps its place because its Tag is not a string.
          if (childNode.Tag is string)
          {
            if (((string)childNode.Tag).Equals("GuidedDataViewGroup"))
              childNode.Remove();
          }
        }
      }
    }

    /// <summary>
    /// Create treenode with subnodes. 
    /// </summary>
    /// <remarks>Method for GuidedDataViewDef only</remarks>
    public TreeNode CreateGuidedDataViewNode(TreeNode aParentNode, GuidedDataViewDef aDef, object aSelObj)
    {
      // The definition is selected before its children are built, and the child builder may then
      // select an entry instead; unlike the other builders, it does not expand the node or scroll
      // it into view.
      AlfaViewManager vm = VM;
      TreeNode node = aParentNode.Nodes.Add(aDef.Name);
      node.Tag = aDef;

      if (aSelObj == aDef)
        SelectedNode = node;

      RescanGuidedDataViewNode(node, aSelObj);

      return node;
    }

    /// <summary>
    /// Scan treenode for subnodes. 
    /// </summary>
    /// <remarks>Method for GuidedDataViewDef only</remarks>
    public void RescanGuidedDataViewNode(TreeNode aNode, object aSelObj)
    {
      aNode.Nodes.Clear();

      GuidedDataViewDef def = (GuidedDataViewDef)aNode.Tag;

      for (int i = 0; i < def.Entries.Count; i++)
      {
        CreateViewEntryNode(aNode, def.Entries[i], aSelObj);
      }

      if (def.TechInfo.Warning)
      {
        aNode.ImageKey = "Warning";
      }
      else
      {
        aNode.ImageKey = string.Concat("ObjectView", def.Accessibility.ToString());
      }
      aNode.SelectedImageKey = aNode.ImageKey;
    }

    #endregion
  }
}
