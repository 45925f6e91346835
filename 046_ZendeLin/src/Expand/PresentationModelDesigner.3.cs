using QuanoLix;
using TorlafenCore;
using TorlafenCore.Design;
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
    private void CreateMonitorNode(TorlafenExplNode aParentNode, TorlafenStateMonitorDef aDef, object aSelObj)
    {
      // In light design mode, only protected monitors are shown.
      if (IsDesignLightMode && aDef.Visibility != QuanoLix.Visibility.Protected)
        return;
      TorlafenExplNode node = aParentNode.CreateNode(aDef.Name) as TorlafenExplNode;
      node.Tag = aDef;
      node.Text = aDef.Name;
      node.Picture = "StateMonitor";
      node.HasMenu = true;
      if (aDef == aSelObj)
        SelectNode(node);
      for (int i = 0; i < aDef.Items.Count; i++)
        CreateMonitorItemNode(node, aDef.Items[i], aSelObj);
    }

    private void CreateMonitorItemNode(TorlafenExplNode aParentNode, TorlafenStateMonitorItemDef aDef, object aSelObj)
    {
      TorlafenExplNode node = aParentNode.CreateNode(aDef.Name) as TorlafenExplNode;
      node.Tag = aDef;
      node.Text = aDef.Name;
      node.Picture = "Presentation";
      node.HasMenu = true;
      if (aDef == aSelObj)
        SelectNode(node);
    }

    private void RescanMonitorNode(TorlafenExplNode aNode)
    {
      TorlafenStateMonitorDef monDef = aNode.Tag as TorlafenStateMonitorDef;
      aNode.Text = monDef.Name;
      // Item nodes are rebuilt from scratch so they match the current item list. The monitor node
      // keeps its own place.
      aNode.ClearNodes();
      for (int i = 0; i < monDef.Items.Count; i++)
        CreateMonitorItemNode(aNode, monDef.Items[i], null);
      aNode.IsExpanded = true;
    }

    private void CreateTextTemplateTree(object aSelObj)
    {
      textTemplateRoot.Text = Tr.Translate("Text Templates");
      TorlafenViewManager vm = ms.ViewManager;
      TorlafenStrArray groups = vm.GetTextTemplatesGroups();
      for (int g = 0; g < groups.Count; g++)
      {
        TorlafenExplNode groupNode = textTemplateRoot.CreateNode(groups[g]) as TorlafenExplNode;
        groupNode.Tag = "TextTemplateGroup";
        groupNode.Picture = "Group";
        groupNode.HasMenu = true;
        for (int i = 0; i < vm.TextTemplates.Count; i++)
        {
          TorlafenTextTemplate od = vm.TextTemplates[i];
          if (od.Group != groups[g])
            continue;
          CreateTextTemplateNode(groupNode, od, aSelObj);
        }
      }
      // Templates with an empty group are placed directly under the root, after all the group
      // nodes.
      for (int i = 0; i < vm.TextTemplates.Count; i++)
      {
        TorlafenTextTemplate od = vm.TextTemplates[i];
        if (od.Group != "")
          continue;
        CreateTextTemplateNode(textTemplateRoot, od, aSelObj);
      }
    }

    private void CreateTextTemplateNode(TorlafenExplNode aParentNode, TorlafenTextTemplate aDef, object aSelObj)
    {
      if (IsDesignLightMode && aDef.Visibility != QuanoLix.Visibility.Protected)
        return;
      TorlafenExplNode node = aParentNode.CreateNode(aDef.Name) as TorlafenExplNode;
      node.Tag = aDef;
      node.Text = aDef.Name;
      node.HasMenu = true;
      node.Picture = "TextTemplate" + aDef.Accessibility.ToString();
      if (aDef == aSelObj)
        SelectNode(node);
      for (int i = 0; i < aDef.LocaleTexts.Count; i++)
      {
        TorlafenLocaleTextTemplate localDef = aDef.LocaleTexts[i];
        CreateLocaleTextNode(node, localDef, aSelObj);
      }
      for (int i = 0; i < aDef.Queries.Count; i++)
      {
        TorlafenTextTemplateQuery qDef = aDef.Queries[i];
        // Query nodes never receive the selection object, so a selected query is not highlighted
        // on build.
        CreateTextTemplateQueryNode(node, qDef, null);
      }

    }

    private void RescanTextTemplateNode(TorlafenExplNode aNode)
    {
      TorlafenTextTemplate ttDef = aNode.Tag as TorlafenTextTemplate;
      aNode.Text = ttDef.Name;
      aNode.ClearNodes();
      for (int i = 0; i < ttDef.LocaleTexts.Count; i++)
      {
        TorlafenLocaleTextTemplate localDef = ttDef.LocaleTexts[i];
        CreateLocaleTextNode(aNode, localDef, null);
      }
      for (int i = 0; i < ttDef.Queries.Count; i++)
      {
        TorlafenTextTemplateQuery qDef = ttDef.Queries[i];
        CreateTextTemplateQueryNode(aNode, qDef, null);
      }
    }

    private void CreateLocaleTextNode(TorlafenExplNode aParentNode, TorlafenLocaleTextTemplate aTextDef, object aSelObj)
    {
      if (IsDesignLightMode && aTextDef.Visibility != QuanoLix.Visibility.Protected)
        return;
      TorlafenExplNode node = aParentNode.CreateNode(aTextDef.DisplayName) as TorlafenExplNode;
      node.Tag = aTextDef;
      node.Picture = "TextTemplateLocale";
      node.HasMenu = true;
      if (aTextDef == aSelObj)
        SelectNode(node);
    }

    private void CreateTextTemplateQueryNode(TorlafenExplNode aParentNode, TorlafenTextTemplateQuery aDef, object aSelObj)
    {
      TorlafenExplNode node = aParentNode.CreateNode(aDef.Name) as TorlafenExplNode;
      node.Tag = aDef;
      node.Picture = "SqlQuery";
      node.HasMenu = true;
      if (aDef == aSelObj)
        SelectNode(node);
    }

    /// <summary>
    /// Removes every node in the subtree whose Tag equals the entry, and does not descend below a
    /// removed node.
    /// </summary>
    private void RemoveNodes(TorlafenExplNode aNode, TorlafenViewEntry anEntry)
    {
      if (aNode == null)
        return;
      if (aNode.Tag is TorlafenViewEntry && ((TorlafenViewEntry)aNode.Tag).Equals(anEntry))
      {
        aNode.Remove();
        return;
      }
      // Removing a child while looping shifts the later children down by one, so the child right
      // after a removed one is not visited in this pass.
      if (aNode.HasSubNodes)
        for (int i = 0; i < aNode.Nodes.Count; i++)
        {
          RemoveNodes(aNode.Nodes[i], anEntry);
        }
    }


    /// <summary>
    /// Walks the whole subtree and renames each node whose Tag is the very object passed in
    /// (reference equality). Renamed app and explorer nodes are removed and re-added so they move
    /// to the end of their parent's node list.
    /// </summary>
    private void RescanNodeNames(TorlafenExplNode aNode, object anObj)
    {
      if (aNode.Tag != null)
      {
        TorlafenExplNode parentNode = aNode.Parent as TorlafenExplNode;
        if (anObj is TorlafenAppDef && anObj == aNode.Tag && aNode.Text != ((TorlafenAppDef)aNode.Tag).Name)
        {
          aNode.Remove();
          aNode.Text = ((TorlafenAppDef)aNode.Tag).Name;
          parentNode.Nodes.Add(aNode);
        }
        // After the re-add, the parent app's Explorers list is rebuilt from the node texts in
        // their current order, so the model's explorer order follows the tree order.
        if (anObj is TorlafenExplorerDef && anObj == aNode.Tag && aNode.Text != ((TorlafenExplorerDef)aNode.Tag).Name)
        {
          aNode.Remove();
          aNode.Text = ((TorlafenExplorerDef)aNode.Tag).Name;
          parentNode.Nodes.Add(aNode);
          TorlafenAppDef aapp = (TorlafenAppDef)parentNode.Tag;
          aapp.Explorers.Clear();
          for (int i = 0; i < parentNode.Nodes.Count; i++)
            aapp.Explorers.Adjoin(parentNode.Nodes[i].Text);
        }
        if (anObj is TorlafenExplNodeDef && anObj == aNode.Tag)
        {
          TorlafenExplNodeDef enDef = (TorlafenExplNodeDef)anObj;
          string nm = enDef.ClassName;
          if (enDef.Type != "")
            nm += "/" + enDef.Type;
          aNode.Text = nm;
        }
        // The parent's entry is looked up by the node's old text, so the lookup must run before
        // the node text is changed. If the parent is not an explorer node definition, the node
        // text is left unchanged.
        if (anObj is TorlafenWorkSpaceDef && anObj == aNode.Tag)
        {
          TorlafenWorkSpaceDef wsDef = (TorlafenWorkSpaceDef)aNode.Tag;
          if (parentNode.Tag is TorlafenExplNodeDef)
          {
            TorlafenExplNodeDef pen = (TorlafenExplNodeDef)parentNode.Tag;
            // A negative index means no workspace entry has the old name, and no entry is renamed.
            int ind = pen.Entries.IndexOf(TorlafenViewEntry.Types.WorkSpace, aNode.Text);
            if (ind >= 0)
              pen.Entries[ind].Name = wsDef.Name;
            aNode.Text = wsDef.Name;
          }
        }
        if (anObj is TorlafenViewDef && anObj == aNode.Tag)
          aNode.Text = ((TorlafenViewDef)aNode.Tag).Name;
        if (anObj is TorlafenViewScheme && anObj == aNode.Tag)
          aNode.Text = ((TorlafenViewScheme)aNode.Tag).Name;
      }
      if (aNode.HasSubNodes)
      {
        for (int i = 0; i < aNode.Nodes.Count; i++)
          RescanNodeNames(aNode.Nodes[i], anObj);
      }
    }

    public void RescanEditViews(object anObj)
    {
      if (editViewRoot == null)
        return;
      editViewRoot.ClearNodes();
      TorlafenViewManager vm = ms.ViewManager;
      vm.EditViews.Sort();
      TorlafenStrArray gNames = new TorlafenStrArray();
      for (int i = 0; i < vm.EditViews.Count; i++)
      {
        TorlafenViewDef od = vm.EditViews[i];
        // Private views are hidden in light design mode, so they must not contribute group names
        // either. Otherwise empty group nodes would appear.
        if (IsDesignLightMode && od.Visibility == QuanoLix.Visibility.Private)
          continue;
        if (od.Group != "")
          gNames.Add(od.Group);
      }
      // Each view adds its group once, so duplicates are removed before group nodes are created.
      // Sorting keeps the groups alphabetical.
      gNames.RemoveDuplications();
      gNames.Sort();
      for (int j = 0; j < gNames.Count; j++)
      {
        TorlafenExplNode groupNode = editViewRoot.CreateNode(gNames[j]) as TorlafenExplNode;
        groupNode.Tag = "GROUP";
        groupNode.HasMenu = true;
        for (int i = 0; i < vm.EditViews.Count; i++)
        {
          TorlafenViewDef od = vm.EditViews[i];
          if (od.Group != gNames[j])
            continue;
          if (IsDesignLightMode && od.Visibility == QuanoLix.Visibility.Private)
            continue;
          CreateEditViewNode(groupNode, od, anObj);
        }
      }
      // Ungrouped views are added after all the group nodes, so they follow the groups under the
      // root.
      for (int i = 0; i < vm.EditViews.Count; i++)
      {
        TorlafenViewDef od = vm.EditViews[i];
        if (od.Group != "")
          continue;
        if (IsDesignLightMode && od.Visibility == QuanoLix.Visibility.Private)
          continue;
        CreateEditViewNode(editViewRoot, od, anObj);
      }
      editViewRoot.IsExpanded = true;
      // Selects the root only when no node was selected by the passes above.
      if (SelectedNode == null)
        SelectNode(editViewRoot);
    }

    public void RescanCustomEditors(object anObj)
    {
      if (customEditorRoot == null)
        return;

      TorlafenViewManager vm = ms.ViewManager;
      customEditorRoot.ClearNodes();
      vm.CustomEditors.Sort();

      TorlafenStrArray groupNames = new TorlafenStrArray();
      // Editors are bucketed by group in one pass. The empty-group bucket exists in the dictionary
      // but is kept out of groupNames, so it is not created as a group node.
      Dictionary<string, List<TorlafenViewDef>> groups = new Dictionary<string, List<TorlafenViewDef>>();

      for (int i = 0; i < vm.CustomEditors.Count; i++)
      {
        TorlafenViewDef od = vm.CustomEditors[i];
        List<TorlafenViewDef> gbgb;
        if (!groups.TryGetValue(od.Group, out gbgb))
        {
          gbgb = new List<TorlafenViewDef>();
          groups.Add(od.Group, gbgb);
          if (od.Group != "")
            groupNames.Add(od.Group);
        }
        gbgb.Add(od);
      }
      groupNames.Sort();

      for (int i = 0; i < groupNames.Count; i++)
      {
        List<TorlafenViewDef> gbgb;
        if (groups.TryGetValue(groupNames[i], out gbgb))
        {
          TorlafenExplNode groupNode = customEditorRoot.CreateNode(groupNames[i]) as TorlafenExplNode;
          groupNode.Tag = "CE_GROUP";
          foreach (TorlafenViewDef od in gbgb)
          {
            CreateEditViewNode(groupNode, od, anObj);
          }
        }
      }
      // Ungrouped editors are added last, after the sorted group nodes. Unlike edit views, custom
      // editors are not filtered by visibility.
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

    public void RescanClassSettingsTree(object anObj)
    {
      // The class settings root is created lazily on the first rescan.
      if (classSettingsRoot == null)
      {
        classSettingsRoot = CreateSubNode(RootNode, "ClassSettings", Tr.Translate("Class Settings"), "ClassSettings", "Group") as TorlafenExplNode;
        classSettingsRoot.HasMenu = true;
      }
      classSettingsRoot.ClearNodes();
      TorlafenViewManager vm = ms.ViewManager;
      TorlafenStrArray clNames = null;
      if (IsDesignMode)
        clNames = ms.GetAllClassNames(true);
      else
        clNames = ms.GetAllClassNames(true, true);
      TorlafenStrArray arr2 = vm.ClassSettingsArray.GetAllClasses();
      // Classes that only have settings are merged in, so settings for classes missing from the
      // model still show. Such classes get the warning picture.
      clNames.Adjoin(arr2);
      clNames.Sort();

      for (int i = 0; i < clNames.Count; i++)
      {
        string stereotype = "";
        string cName = TorlafenClass.ParseClassName(clNames[i], ref stereotype);
        bool stOk = true;
        TorlafenClass cls = ms.FindClassByName(cName);
        if (cls == null)
        {
          stOk = false;
        }
        else
        {
          // An empty stereotype always passes. A named one must exist on the class, or the group
          // is flagged with a warning.
          if (!String.IsNullOrWhiteSpace(stereotype))
          {
            if (cls.Stereotypes.Find(stereotype) == null)
            {
              stOk = false;
            }
          }
        }
        TorlafenClassSettingsArray arr = new TorlafenClassSettingsArray();
        vm.ClassSettingsArray.FindByClass(cName, stereotype, arr);
        // Classes with no settings get no group node.
        if (arr.Count == 0)
          continue;
        string nm = cName;
        // The node label joins the class name and the stereotype, for example "Order:Draft". The
        // Tag adds the "ClassSettings_" prefix to that label.
        if (stereotype != "")
          nm += ":" + stereotype;
        TorlafenExplNode groupNode = classSettingsRoot.CreateNode(nm) as TorlafenExplNode;
        groupNode.Tag = "ClassSettings_" + nm;
        groupNode.HasMenu = true;
        if (stOk)
          groupNode.Picture = "Group";
        else
          groupNode.Picture = "Warning";
        for (int j = 0; j < arr.Count; j++)
        {
          TorlafenClassSettings od = arr[j];
          TorlafenExplNode cNode = CreateClassSettingsNode(groupNode, od, anObj);
          if (!stOk)
            cNode.Picture = "Warning";
        }
      }
    }

    private void RescanViewScheme(object aSelNode)
    {
      viewSchemeRoot.ClearNodes();
      TorlafenViewManager vm = ms.ViewManager;
      for (int i = 0; i < vm.ViewSchemes.Count; i++)
      {
        TorlafenViewScheme od = vm.ViewSchemes[i];
        CreateViewSchemeNode(viewSchemeRoot, od, aSelNode);
      }
    }

    private void RescanWidgets(object aSelNode)
    {
      widgetRoot.ClearNodes();
      foreach (TorlafenViewDef vd in ms.ViewManager.Widgets.Cast<TorlafenViewDef>())
      {
        TorlafenExplNode vNode = widgetRoot.CreateNode(vd.Name) as TorlafenExplNode;
        vNode.Tag = vd;
        vNode.Picture = "Widget.png";
        vNode.HasMenu = true;
        if (vd.Equals(aSelNode))
          SelectNode(vNode);
      }
    }

    /// <summary>
    /// Conditions are sorted first so that each group lists them in order. Group nodes are created
    /// on demand by CreateConditionNode in the order the groups are returned.
    /// </summary>
    public void RescanConditions(object aSelObj)
    {
      if (conditionRoot.Nodes != null)
        conditionRoot.Nodes.Clear();
      ms.ViewManager.Conditions.Sort();
      TorlafenStrArray groups = ms.ViewManager.Conditions.GetAllGroups(IsDesignMode);
      for (int j = 0; j < groups.Count; j++)
      {
        for (int i = 0; i < ms.ViewManager.Conditions.Count; i++)
        {
          TorlafenConditionDef od = ms.ViewManager.Conditions[i];
          if (od.Group == groups[j])
            CreateConditionNode(od, aSelObj);
        }
      }
      // Ungrouped conditions come after the grouped ones.
      for (int i = 0; i < ms.ViewManager.Conditions.Count; i++)
      {
        TorlafenConditionDef od = ms.ViewManager.Conditions[i];
        if (od.Group == "")
          CreateConditionNode(od, aSelObj);
      }
    }

    /// <summary>
    /// Reuses an existing group node that has the same text and the "ConditionGroup" tag, and
    /// creates one only when none exists yet. This keeps one node per group.
    /// </summary>
    public void CreateConditionNode(TorlafenConditionDef anObj, object aSelObj)
    {
      if (IsDesignLightMode && anObj.Visibility != QuanoLix.Visibility.Protected)
        return;
      TorlafenExplNode parentNode = null;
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
          parentNode = conditionRoot.CreateNode(anObj.Group) as TorlafenExplNode;
          parentNode.HasMenu = true;
          parentNode.Tag = "ConditionGroup";
          parentNode.Picture = "Group";
        }
      }
      else
        parentNode = conditionRoot;
      TorlafenExplNode node = parentNode.CreateNode(anObj.Name) as TorlafenExplNode;
      node.Tag = anObj;
      SetNodeImage(node);
      node.HasMenu = true;
    }

    private void SetNodeImage(TorlafenExplNode aNode)
    {
      TorlafenExecObjectDef scObj = aNode.Tag as TorlafenExecObjectDef;
      if (scObj != null)
      {
        aNode.Picture = ExpandUtils.GetObjectExplNodePicture(scObj);
        // The helper's result may lack an extension, and ".png" is then appended. The check for
        // "gif" has no dot.
        if (!aNode.Picture.EndsWith("gif") && !aNode.Picture.EndsWith(".png"))
          aNode.Picture += ".png";
      }
    }

    /// <summary>
    /// The new condition joins a group only when a group node is selected. Any other selection adds
    /// it ungrouped.
    /// </summary>
    void CmNewCondition(PresentationEvent ec)
    {
      state.Clear();
      if (SelectedNode == null)
        return;
      try
      {
        TorlafenViewManager vm = ModelSource.ViewManager;
        TorlafenExplNode n = SelectedNode;
        TorlafenConditionDef cd = new TorlafenConditionDef();
        // A unique name avoids clashing with an existing condition that has the default name.
        cd.Name = vm.Conditions.GetUniqueName("Condition");
        if (IsDesignLightMode)
          cd.Accessibility = TorlafenAccessibility.Protected;
        cd.TechInfo.ChangeTechInfoAsCreated(false);
        // A Tag that is a definition object rather than a string makes this cast throw, and the
        // catch below reports it as an error.
        if ((string)n.Tag == "ConditionGroup")
          cd.Group = n.Text;
        vm.Conditions.Add(cd);
        vm.Conditions.Sort();
        // The rescan rebuilds the condition subtree and selects the new condition.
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
    /// With a definition selected, only that definition is set to Active. With the condition root
    /// selected, every condition is set to Active, except private ones in light design mode.
    /// </summary>
    void CmSetStateToActive(PresentationEvent ev)
    {
      state.Clear();
      try
      {
        TorlafenExecObjectDef eod = SelectedNode.Tag as TorlafenExecObjectDef;
        if (eod != null)
        {
          eod.State = DefStates.Active;
          eod.Changed = true;
          // Saves right after the state change, so the stored state matches the tree before the
          // picture refresh.
          ms.ViewManager.SaveIntoDatabase();
          SetNodeImage(SelectedNode);
        }
        else if (SelectedNode == conditionRoot)
        {
          for (int i = 0; i < ms.ViewManager.Conditions.Count; i++)
          {
            if (!ms.ViewManager.Conditions[i].IsPrivate || !IsDesignLightMode)
            {
              ms.ViewManager.Conditions[i].State = DefStates.Active;
              ms.ViewManager.Conditions[i].Changed = true;
            }
          }
          ms.ViewManager.SaveIntoDatabase();
          // Only the direct children of the root are refreshed. Their group nodes carry no
          // definition, so SetNodeImage leaves them unchanged.
          for (int i=0;i<SelectedNode.Nodes.Count;i++)
            SetNodeImage(SelectedNode.Nodes[i]);
        }
        SetPropertyGridObject(SelectedNode);
        TorlafenMMChangesTracker.SaveMMChangesTracking();
        PrepareTreeUpdate(SelectedNode, SelectedNode);
      }
      catch (Exception e)
      {
        state.SetError(e);
      }
    }

    /// <summary>
    /// Same as activation but sets Inactive (planned). Unlike CmSetStateToActive, it does not clear
    /// the state first.
    /// </summary>
    void CmSetStateToPlan(PresentationEvent ev)
    {
      try
      {
        TorlafenExecObjectDef eod = SelectedNode.Tag as TorlafenExecObjectDef;
        if (eod != null)
        {
          eod.State = DefStates.Inactive;
          eod.Changed = true;
          ms.ViewManager.SaveIntoDatabase();
          SetNodeImage(SelectedNode);
        }
        else if (SelectedNode == conditionRoot)
        {
          for (int i = 0; i < ms.ViewManager.Conditions.Count; i++)
          {
            if (!ms.ViewManager.Conditions[i].IsPrivate || !IsDesignLightMode)
            {
              ms.ViewManager.Conditions[i].State = DefStates.Inactive;
              ms.ViewManager.Conditions[i].Changed = true;
            }
          }
          ms.ViewManager.SaveIntoDatabase();
          for (int i = 0; i < SelectedNode.Nodes.Count; i++)
            SetNodeImage(SelectedNode.Nodes[i]);
        }
        SetPropertyGridObject(SelectedNode);
        TorlafenMMChangesTracker.SaveMMChangesTracking();
        PrepareTreeUpdate(SelectedNode, SelectedNode);
      }
      catch (Exception e)
      {
        state.SetError(e);
      }
    } 
  }


}
