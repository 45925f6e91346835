/*
 * Builds and rebuilds the designer's explorer tree branches for state monitors, text templates,
 * edit views, custom editors, class settings, view schemes, widgets and conditions. It also
 * handles commands that add a condition or switch condition states. Each node's Tag holds the
 * definition it shows, or a string marker on group nodes, and later code finds nodes by that Tag.
 * Rescan methods clear a branch root and rebuild it from ms.ViewManager; grouped branches place
 * ungrouped definitions after the groups, directly under the root. In most branches a passed
 * selection object is compared with each definition so the matching node is selected again after
 * the rebuild.
 */
using QuanoLix;
using AlfaCore;
using AlfaCore.Design;
using PrideRen;
using PrideRen.Expand;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace ZendeLin.Expand
{
  public partial class PresentationModelDesigner : ExpandDesigner, IPresentationModelDesigner
  {
    /// <summary>
    /// Adds a node for a state monitor under aParentNode and one child per monitor item. The node
    /// whose definition is the same object as aSelObj is selected, and the items receive the same
    /// aSelObj so a selected item is found too.
    /// </summary>
    private void CreateMonitorNode(AlfaExplNode aParentNode, AlfaStateMonitorDef aDef, object aSelObj)
    {
      if (IsDesignLightMode && aDef.Visibility != QuanoLix.Visibility.Hidden)
        return;
      AlfaExplNode node = aParentNode.CreateNode(aDef.Name) as AlfaExplNode;
      node.Tag = aDef;
      node.Text = aDef.Name;
      node.Picture = "StateMonitor";
      node.HasMenu = true;
      if (aDef == aSelObj)
        SelectNode(node);
      for (int i = 0; i < aDef.Items.Count; i++)
        CreateMonitorItemNode(node, aDef.Items[i], aSelObj);
    }

    private void CreateMonitorItemNode(AlfaExplNode aParentNode, AlfaStateMonitorItemDef aDef, object aSelObj)
    {
      AlfaExplNode node = aParentNode.CreateNode(aDef.Name) as AlfaExplNode;
      node.Tag = aDef;
      node.Text = aDef.Name;
      node.Picture = "Presentation";
      node.HasMenu = true;
      if (aDef == aSelObj)
        SelectNode(node);
    }

    /// <summary>
    /// Refreshes a monitor node after its definition changed: the label is reread and the item
    /// children are rebuilt from scratch. Passing null as the selection means no item is selected
    /// by the rebuild, and the node is expanded so the new items are visible.
    /// </summary>
    private void RescanMonitorNode(AlfaExplNode aNode)
    {
      // The node's Tag must hold an AlfaStateMonitorDef; any other Tag makes monDef null and the
      // next line throws.
      AlfaStateMonitorDef monDef = aNode.Tag as AlfaStateMonitorDef;
      aNode.Text = monDef.Name;
      aNode.ClearNodes();
      for (int i = 0; i < monDef.Items.Count; i++)
        CreateMonitorItemNode(aNode, monDef.Items[i], null);
      aNode.IsExpanded = true;
    }

    /// <summary>
    /// Fills the text template branch with one node per name from GetTextTemplatesGroups, each
    /// holding the templates whose Group equals that name. Templates with an empty Group then go
    /// directly under the root. A template whose Group is neither empty nor in the returned list
    /// gets no node.
    /// </summary>
    private void CreateTextTemplateTree(object aSelObj)
    {
      textTemplateRoot.Text = Tr.Translate("Text Templates");
      AlfaViewManager vm = ms.ViewManager;
      AlfaStrArray groups = vm.GetTextTemplatesGroups();
      for (int g = 0; g < groups.Count; g++)
      {
        AlfaExplNode groupNode = textTemplateRoot.CreateNode(groups[g]) as AlfaExplNode;
        groupNode.Tag = "TextTemplateGroup";
        groupNode.Picture = "Group";
        groupNode.HasMenu = true;
        // Every group scans the full template list, so the cost is groups times templates, and the
        // order inside a group follows TextTemplates.
        for (int i = 0; i < vm.TextTemplates.Count; i++)
        {
          AlfaTextTemplate od = vm.TextTemplates[i];
          if (od.Group != groups[g])
            continue;
          CreateTextTemplateNode(groupNode, od, aSelObj);
        }
      }
      for (int i = 0; i < vm.TextTemplates.Count; i++)
      {
        AlfaTextTemplate od = vm.TextTemplates[i];
        if (od.Group != "")
          continue;
        CreateTextTemplateNode(textTemplateRoot, od, aSelObj);
      }
    }

    /// <summary>
    /// Builds a template node with one child per locale text, followed by one child per query.
    /// </summary>
    private void CreateTextTemplateNode(AlfaExplNode aParentNode, AlfaTextTemplate aDef, object aSelObj)
    {
      if (IsDesignLightMode && aDef.Visibility != QuanoLix.Visibility.Hidden)
        return;
      AlfaExplNode node = aParentNode.CreateNode(aDef.Name) as AlfaExplNode;
      node.Tag = aDef;
      node.Text = aDef.Name;
      node.HasMenu = true;
      // The picture name is the accessibility value's enum name appended to TextTemplate, so the
      // image varies with the accessibility level.
      node.Picture = "TextTemplate" + aDef.Accessibility.ToString();
      if (aDef == aSelObj)
        SelectNode(node);
      for (int i = 0; i < aDef.LocaleTexts.Count; i++)
      {
        AlfaLocaleTextTemplate localDef = aDef.LocaleTexts[i];
        CreateLocaleTextNode(node, localDef, aSelObj);
      }
      for (int i = 0; i < aDef.Queries.Count; i++)
      {
        AlfaTextTemplateQuery qDef = aDef.Queries[i];
        CreateTextTemplateQueryNode(node, qDef, null);
      }

    }

    /// <summary>
    /// Rebuilds a template node's label and children after an edit, keeping the child order of
    /// CreateTextTemplateNode: locale texts first, then queries. No child is selected because null
    /// is passed as the selection.
    /// </summary>
    private void RescanTextTemplateNode(AlfaExplNode aNode)
    {
      AlfaTextTemplate ttDef = aNode.Tag as AlfaTextTemplate;
      aNode.Text = ttDef.Name;
      aNode.ClearNodes();
      for (int i = 0; i < ttDef.LocaleTexts.Count; i++)
      {
        AlfaLocaleTextTemplate localDef = ttDef.LocaleTexts[i];
        CreateLocaleTextNode(aNode, localDef, null);
      }
      for (int i = 0; i < ttDef.Queries.Count; i++)
      {
        AlfaTextTemplateQuery qDef = ttDef.Queries[i];
        CreateTextTemplateQueryNode(aNode, qDef, null);
      }
    }

    /// <summary>
    /// Locale text nodes are labelled with DisplayName rather than a name, and have no children.
    /// </summary>
    private void CreateLocaleTextNode(AlfaExplNode aParentNode, AlfaLocaleTextTemplate aTextDef, object aSelObj)
    {
      if (IsDesignLightMode && aTextDef.Visibility != QuanoLix.Visibility.Hidden)
        return;
      AlfaExplNode node = aParentNode.CreateNode(aTextDef.DisplayName) as AlfaExplNode;
      node.Tag = aTextDef;
      node.Picture = "TextTemplateLocale";
      node.HasMenu = true;
      if (aTextDef == aSelObj)
        SelectNode(node);
    }

    private void CreateTextTemplateQueryNode(AlfaExplNode aParentNode, AlfaTextTemplateQuery aDef, object aSelObj)
    {
      AlfaExplNode node = aParentNode.CreateNode(aDef.Name) as AlfaExplNode;
      node.Tag = aDef;
      node.Picture = "SqlQuery";
      node.HasMenu = true;
      if (aDef == aSelObj)
        SelectNode(node);
    }

    /// <summary>
    /// Walks the subtree under aNode and removes each node whose Tag is an AlfaViewEntry equal to
    /// anEntry by Equals. A matching node is removed with its whole subtree, so the walk does not
    /// descend into it; a null aNode ends the walk.
    /// </summary>
    private void RemoveNodes(AlfaExplNode aNode, AlfaViewEntry anEntry)
    {
      if (aNode == null)
        return;
      if (aNode.Tag is AlfaViewEntry && ((AlfaViewEntry)aNode.Tag).Equals(anEntry))
      {
        aNode.Remove();
        return;
      }
      // Children are walked from the last to the first, so removing a child does not shift the
      // siblings that are still to be visited.
      if (aNode.HasSubNodes)
        for (int i = aNode.Nodes.Count - 1; i >= 0; i--)
        {
          RemoveNodes(aNode.Nodes[i], anEntry);
        }
    }


    /// <summary>
    /// Updates labels in the subtree under aNode after anObj was renamed. Only a node whose Tag is
    /// the very same object as anObj changes, the type of anObj decides how the new label is built,
    /// and the walk then continues into all children.
    /// </summary>
    private void RescanNodeNames(AlfaExplNode aNode, object anObj)
    {
      if (aNode.Tag != null)
      {
        AlfaExplNode parentNode = aNode.Parent as AlfaExplNode;
        // An app node whose name changed is detached and added back under the same parent, which
        // places it at the end of the parent's list.
        if (anObj is AlfaAppDef && anObj == aNode.Tag && aNode.Text != ((AlfaAppDef)aNode.Tag).Name)
        {
          aNode.Remove();
          aNode.Text = ((AlfaAppDef)aNode.Tag).Name;
          parentNode.Nodes.Add(aNode);
        }
        if (anObj is AlfaExplorerDef && anObj == aNode.Tag && aNode.Text != ((AlfaExplorerDef)aNode.Tag).Name)
        {
          aNode.Remove();
          aNode.Text = ((AlfaExplorerDef)aNode.Tag).Name;
          parentNode.Nodes.Add(aNode);
          // The parent of an explorer node holds its AlfaAppDef. The app's explorer list is
          // rebuilt from the sibling labels in their current tree order, so it takes up both the
          // new name and the moved position.
          AlfaAppDef aapp = (AlfaAppDef)parentNode.Tag;
          aapp.Explorers.Clear();
          for (int i = 0; i < parentNode.Nodes.Count; i++)
            aapp.Explorers.Adjoin(parentNode.Nodes[i].Text);
        }
        if (anObj is AlfaExplNodeDef && anObj == aNode.Tag)
        {
          AlfaExplNodeDef enDef = (AlfaExplNodeDef)anObj;
          // The label is the class name, with the type appended after a slash when the type is
          // set: ClassName Order and Type Open give Order/Open.
          string nm = enDef.ClassName;
          if (enDef.Type != "")
            nm += "/" + enDef.Type;
          aNode.Text = nm;
        }
        if (anObj is AlfaWorkSpaceDef && anObj == aNode.Tag)
        {
          AlfaWorkSpaceDef wsDef = (AlfaWorkSpaceDef)aNode.Tag;
          // Workspace nodes are renamed only beneath a node whose Tag is an AlfaExplNodeDef;
          // elsewhere their label is left as it was.
          if (parentNode.Tag is AlfaExplNodeDef)
          {
            AlfaExplNodeDef pen = (AlfaExplNodeDef)parentNode.Tag;
            // The entry is looked up under the node's old label, so this lookup must run before
            // aNode.Text takes the new name. If no workspace entry has that name, only the label
            // changes.
            int ind = pen.Entries.IndexOf(AlfaViewEntry.Types.Workspace, aNode.Text);
            if (ind >= 0)
              pen.Entries[ind].Name = wsDef.Name;
            aNode.Text = wsDef.Name;
          }
        }
        if (anObj is AlfaViewDef && anObj == aNode.Tag)
          aNode.Text = ((AlfaViewDef)aNode.Tag).Name;
        if (anObj is AlfaViewScheme && anObj == aNode.Tag)
          aNode.Text = ((AlfaViewScheme)aNode.Tag).Name;
      }
      if (aNode.HasSubNodes)
      {
        for (int i = 0; i < aNode.Nodes.Count; i++)
          RescanNodeNames(aNode.Nodes[i], anObj);
      }
    }

    /// <summary>
    /// Rebuilds the edit view branch and does nothing when that root does not exist. Sorted group
    /// names each get a node tagged GROUP holding their views in sorted EditViews order, and
    /// ungrouped views follow directly under the root. The root becomes the selection when
    /// SelectedNode is null after the rebuild.
    /// </summary>
    public void RescanEditViews(object anObj)
    {
      if (editViewRoot == null)
        return;
      editViewRoot.ClearNodes();
      AlfaViewManager vm = ms.ViewManager;
      vm.EditViews.Sort();
      // Group names come only from views that pass the light mode filter, so in light mode a group
      // whose views are all hidden gets no node. RemoveDuplications leaves one entry per name
      // before the sort.
      AlfaStrArray gNames = new AlfaStrArray();
      for (int i = 0; i < vm.EditViews.Count; i++)
      {
        AlfaViewDef od = vm.EditViews[i];
        if (IsDesignLightMode && od.Visibility == QuanoLix.Visibility.Hidden)
          continue;
        if (od.Group != "")
          gNames.Add(od.Group);
      }
      gNames.RemoveDuplications();
      gNames.Sort();
      for (int j = 0; j < gNames.Count; j++)
      {
        AlfaExplNode groupNode = editViewRoot.CreateNode(gNames[j]) as AlfaExplNode;
        groupNode.Tag = "GROUP";
        groupNode.HasMenu = true;
        for (int i = 0; i < vm.EditViews.Count; i++)
        {
          AlfaViewDef od = vm.EditViews[i];
          if (od.Group != gNames[j])
            continue;
          if (IsDesignLightMode && od.Visibility == QuanoLix.Visibility.Hidden)
            continue;
          CreateEditViewNode(groupNode, od, anObj);
        }
      }
      for (int i = 0; i < vm.EditViews.Count; i++)
      {
        AlfaViewDef od = vm.EditViews[i];
        if (od.Group != "")
          continue;
        if (IsDesignLightMode && od.Visibility == QuanoLix.Visibility.Hidden)
          continue;
        CreateEditViewNode(editViewRoot, od, anObj);
      }
      editViewRoot.IsExpanded = true;
      if (SelectedNode == null)
        SelectNode(editViewRoot);
    }

    /// <summary>
    /// Rebuilds the custom editor branch in one pass over the sorted list, putting each editor into
    /// a bucket keyed by its Group. Named buckets become nodes tagged CE_GROUP in sorted name
    /// order, then the empty-group editors go directly under the root. Each bucket keeps the sorted
    /// order of CustomEditors.
    /// </summary>
    public void RescanCustomEditors(object anObj)
    {
      if (customEditorRoot == null)
        return;

      AlfaViewManager vm = ms.ViewManager;
      customEditorRoot.ClearNodes();
      vm.CustomEditors.Sort();

      AlfaStrArray groupNames = new AlfaStrArray();
      Dictionary<string, List<AlfaViewDef>> groups = new Dictionary<string, List<AlfaViewDef>>();

      for (int i = 0; i < vm.CustomEditors.Count; i++)
      {
        AlfaViewDef od = vm.CustomEditors[i];
        List<AlfaViewDef> gbgb;
        if (!groups.TryGetValue(od.Group, out gbgb))
        {
          gbgb = new List<AlfaViewDef>();
          groups.Add(od.Group, gbgb);
          // The empty group gets a bucket but no entry in groupNames, so it is never turned into a
          // group node below.
          if (od.Group != "")
            groupNames.Add(od.Group);
        }
        gbgb.Add(od);
      }
      groupNames.Sort();

      for (int i = 0; i < groupNames.Count; i++)
      {
        List<AlfaViewDef> gbgb;
        if (groups.TryGetValue(groupNames[i], out gbgb))
        {
          AlfaExplNode groupNode = customEditorRoot.CreateNode(groupNames[i]) as AlfaExplNode;
          groupNode.Tag = "CE_GROUP";
          foreach (AlfaViewDef od in gbgb)
          {
            CreateEditViewNode(groupNode, od, anObj);
          }
        }
      }
      if (groups.ContainsKey(""))
      {
        foreach (var od in groups[""])
        {
          CreateEditViewNode(customEditorRoot, od, anObj);
        }
      }

      customEditorRoot.IsExpanded = true;
      if (SelectedNode == null)
        SelectNode(customEditorRoot);
    }

    /// <summary>
    /// Rebuilds the class settings branch, creating its root under RootNode on first use. Class
    /// names from the model are merged with the classes named in the stored settings, so settings
    /// for a class the model no longer has still appear.
    /// </summary>
    public void RescanClassSettingsTree(object anObj)
    {
      if (classSettingsRoot == null)
      {
        classSettingsRoot = CreateSubNode(RootNode, "ClassSettings", Tr.Translate("Class Settings"), "ClassSettings", "Group") as AlfaExplNode;
        classSettingsRoot.HasMenu = true;
      }
      classSettingsRoot.ClearNodes();
      AlfaViewManager vm = ms.ViewManager;
      AlfaStrArray clNames = null;
      if (IsDesignMode)
        clNames = ms.GetAllClassNames(true);
      else
        clNames = ms.GetAllClassNames(true, true);
      AlfaStrArray arr2 = vm.ClassSettingsArray.GetAllClasses();
      clNames.Adjoin(arr2);
      clNames.Sort();

      for (int i = 0; i < clNames.Count; i++)
      {
        string stereotype = "";
        // Each entry is split into a class name and an optional stereotype. stOk turns false when
        // the class is unknown or the named stereotype is not among its stereotypes; the node is
        // still shown, with warning pictures on the group and its settings.
        string cName = AlfaClass.ParseClassName(clNames[i], ref stereotype);
        bool stOk = true;
        AlfaClass cls = ms.FindClassByName(cName);
        if (cls == null)
        {
          stOk = false;
        }
        else
        {
          if (!String.IsNullOrWhiteSpace(stereotype))
          {
            if (cls.Stereotypes.Find(stereotype) == null)
            {
              stOk = false;
            }
          }
        }
        AlfaClassSettingsArray arr = new AlfaClassSettingsArray();
        vm.ClassSettingsArray.FindByClass(cName, stereotype, arr);
        // Classes without any settings get no group node.
        if (arr.Count == 0)
          continue;
        // The label joins class and stereotype with a colon, and the Tag adds a prefix: Customer
        // with stereotype VIP gives label Customer:VIP and Tag ClassSettings_Customer:VIP.
        string nm = cName;
        if (stereotype != "")
          nm += ":" + stereotype;
        AlfaExplNode groupNode = classSettingsRoot.CreateNode(nm) as AlfaExplNode;
        groupNode.Tag = "ClassSettings_" + nm;
        groupNode.HasMenu = true;
        if (stOk)
          groupNode.Picture = "Group";
        else
          groupNode.Picture = "Warning";
        for (int j = 0; j < arr.Count; j++)
        {
          AlfaClassSettings od = arr[j];
          AlfaExplNode cNode = CreateClassSettingsNode(groupNode, od, anObj);
          if (!stOk)
            cNode.Picture = "Warning";
        }
      }
    }

    /// <summary>
    /// Rebuilds the view scheme branch in ViewSchemes order; viewSchemeRoot must already exist.
    /// </summary>
    private void RescanViewScheme(object aSelNode)
    {
      viewSchemeRoot.ClearNodes();
      AlfaViewManager vm = ms.ViewManager;
      for (int i = 0; i < vm.ViewSchemes.Count; i++)
      {
        AlfaViewScheme od = vm.ViewSchemes[i];
        CreateViewSchemeNode(viewSchemeRoot, od, aSelNode);
      }
    }

    /// <summary>
    /// Rebuilds the widget branch in Widgets order. Cast throws InvalidCastException if an element
    /// is not an AlfaViewDef, and here the selection is matched with Equals rather than by
    /// reference.
    /// </summary>
    private void RescanWidgets(object aSelNode)
    {
      widgetRoot.ClearNodes();
      foreach (AlfaViewDef vd in ms.ViewManager.Widgets.Cast<AlfaViewDef>())
      {
        AlfaExplNode vNode = widgetRoot.CreateNode(vd.Name) as AlfaExplNode;
        vNode.Tag = vd;
        vNode.Picture = "Widget.png";
        vNode.HasMenu = true;
        if (vd.Equals(aSelNode))
          SelectNode(vNode);
      }
    }

    /// <summary>
    /// Rebuilds the condition branch: conditions are sorted, placed group by group in the order
    /// GetAllGroups returns, and the ungrouped ones follow under the root. Group nodes are made by
    /// CreateConditionNode when the first condition of a group arrives, so a group with no shown
    /// condition gets no node.
    /// </summary>
    public void RescanConditions(object aSelObj)
    {
      if (conditionRoot.Nodes != null)
        conditionRoot.Nodes.Clear();
      ms.ViewManager.Conditions.Sort();
      AlfaStrArray groups = ms.ViewManager.Conditions.GetAllGroups(IsDesignMode);
      for (int j = 0; j < groups.Count; j++)
      {
        for (int i = 0; i < ms.ViewManager.Conditions.Count; i++)
        {
          AlfaConditionDef od = ms.ViewManager.Conditions[i];
          if (od.Group == groups[j])
            CreateConditionNode(od, aSelObj);
        }
      }
      for (int i = 0; i < ms.ViewManager.Conditions.Count; i++)
      {
        AlfaConditionDef od = ms.ViewManager.Conditions[i];
        if (od.Group == "")
          CreateConditionNode(od, aSelObj);
      }
    }

    /// <summary>
    /// Adds a node for one condition, under the group node whose text equals its Group, or directly
    /// under conditionRoot when Group is empty. The group node is searched among conditionRoot's
    /// direct children by the ConditionGroup marker and created on first need, so repeated calls
    /// for one group reuse a single group node.
    /// </summary>
    public void CreateConditionNode(AlfaConditionDef anObj, object aSelObj)
    {
      if (IsDesignLightMode && anObj.Visibility != QuanoLix.Visibility.Hidden)
        return;
      AlfaExplNode parentNode = null;
      if (anObj.Group != "")
      {
        if (conditionRoot.Nodes != null)
        {
          for (int i = 0; i < conditionRoot.Nodes.Count; i++)
            if ("ConditionGroup".Equals(conditionRoot.Nodes[i].Tag) && anObj.Group.Equals(conditionRoot.Nodes[i].Text))
            {
              parentNode = conditionRoot.Nodes[i];
              break;
            }
        }
        if (parentNode == null)
        {
          parentNode = conditionRoot.CreateNode(anObj.Group) as AlfaExplNode;
          parentNode.HasMenu = true;
          parentNode.Tag = "ConditionGroup";
          parentNode.Picture = "Group";
        }
      }
      else
        parentNode = conditionRoot;
      AlfaExplNode node = parentNode.CreateNode(anObj.Name) as AlfaExplNode;
      node.Tag = anObj;
      SetNodeImage(node);
      node.HasMenu = true;
    }

    /// <summary>
    /// Sets the picture only for nodes tagged with an executable definition and leaves other nodes
    /// as they are. A name without an image extension gets .png appended: Item becomes Item.png,
    /// while a name ending in .png or gif is kept.
    /// </summary>
    private void SetNodeImage(AlfaExplNode aNode)
    {
      AlfaExecObjectDef scObj = aNode.Tag as AlfaExecObjectDef;
      if (scObj != null)
      {
        aNode.Picture = ExpandUtils.GetObjectExplNodePicture(scObj);
        if (!aNode.Picture.EndsWith("gif") && !aNode.Picture.EndsWith(".png"))
          aNode.Picture += ".png";
      }
    }

    /// <summary>
    /// Refreshes the pictures of the children of aRoot and of the conditions inside its group
    /// nodes.
    /// </summary>
    private void SetConditionNodeImages(AlfaExplNode aRoot)
    {
      // Only two levels are visited, matching what RescanConditions builds: conditions directly
      // under the root, and conditions inside group nodes.
      for (int i = 0; i < aRoot.Nodes.Count; i++)
      {
        SetNodeImage(aRoot.Nodes[i]);
        if (aRoot.Nodes[i].HasSubNodes)
          for (int j = 0; j < aRoot.Nodes[i].Nodes.Count; j++)
            SetNodeImage(aRoot.Nodes[i].Nodes[j]);
      }
    }

    /// <summary>
    /// Creates a condition with a name made unique from Condition, adds it to the manager and
    /// rebuilds the branch so its node appears. Does nothing when no node is selected.
    /// </summary>
    void CmNewCondition(PresentationEvent ec)
    {
      state.Clear();
      if (SelectedNode == null)
        return;
      try
      {
        AlfaViewManager vm = ModelSource.ViewManager;
        AlfaExplNode n = SelectedNode;
        AlfaConditionDef cd = new AlfaConditionDef();
        cd.Name = vm.Conditions.GetUniqueName("Condition");
        if (IsDesignLightMode)
          cd.Accessibility = AlfaAccessibility.Protected;
        cd.TechInfo.ChangeTechInfoAsCreated(false);
        // When the selected node is a condition group, the new condition joins that group.
        if ((string)n.Tag == "ConditionGroup")
          cd.Group = n.Text;
        // Sort runs after Add so the rebuilt tree shows the new condition in its sorted place.
        vm.Conditions.Add(cd);
        vm.Conditions.Sort();
        RescanConditions(cd);
        SetChanges(cd);
        state.TreeChanged = true;
        PrepareTreeUpdate(conditionRoot, cd);
      }
      catch (Exception e)
      {
        state.SetError(e);
      }
    }

    /// <summary>
    /// Marks the selected definition as Active or, when the condition root is selected, every
    /// condition that light mode permits. Definitions are saved to the database before the node
    /// pictures are refreshed from their new state, then the property grid and change tracking are
    /// updated.
    /// </summary>
    void CmSetStateToActive(PresentationEvent ev)
    {
      state.Clear();
      try
      {
        AlfaExecObjectDef eod = SelectedNode.Tag as AlfaExecObjectDef;
        if (eod != null)
        {
          eod.State = DefStates.Active;
          eod.Changed = true;
          ms.ViewManager.SaveIntoDatabase();
          SetNodeImage(SelectedNode);
        }
        else if (SelectedNode == conditionRoot)
        {
          for (int i = 0; i < ms.ViewManager.Conditions.Count; i++)
          {
            // Outside light mode every condition changes; in light mode private conditions keep
            // their state.
            if (!ms.ViewManager.Conditions[i].IsPrivate() || !IsDesignLightMode)
            {
              ms.ViewManager.Conditions[i].State = DefStates.Active;
              ms.ViewManager.Conditions[i].Changed = true;
            }
          }
          ms.ViewManager.SaveIntoDatabase();
          // The direct children of the root and the conditions inside group nodes are
          // refreshed. Group nodes carry no definition, so SetNodeImage leaves them unchanged.
          SetConditionNodeImages(SelectedNode);
        }
        SetPropertyGridObject(SelectedNode);
        AlfaMMChangesTracker.SaveMMChangesTracking();
        PrepareTreeUpdate(SelectedNode, SelectedNode);
      }
      catch (Exception e)
      {
        state.SetError(e);
      }
    }

    /// <summary>
    /// Follows the same flow as CmSetStateToActive, but the state set is DefStates.Retired.
    /// </summary>
    void CmSetStateToPlan(PresentationEvent ev)
    {
      try
      {
        AlfaExecObjectDef eod = SelectedNode.Tag as AlfaExecObjectDef;
        if (eod != null)
        {
          eod.State = DefStates.Retired;
          eod.Changed = true;
          ms.ViewManager.SaveIntoDatabase();
          SetNodeImage(SelectedNode);
        }
        else if (SelectedNode == conditionRoot)
        {
          for (int i = 0; i < ms.ViewManager.Conditions.Count; i++)
          {
            if (!ms.ViewManager.Conditions[i].IsPrivate() || !IsDesignLightMode)
            {
              ms.ViewManager.Conditions[i].State = DefStates.Retired;
              ms.ViewManager.Conditions[i].Changed = true;
            }
          }
          ms.ViewManager.SaveIntoDatabase();
          SetConditionNodeImages(SelectedNode);
        }
        SetPropertyGridObject(SelectedNode);
        AlfaMMChangesTracker.SaveMMChangesTracking();
        PrepareTreeUpdate(SelectedNode, SelectedNode);
      }
      catch (Exception e)
      {
        state.SetError(e);
      }
    } 
  }


}
