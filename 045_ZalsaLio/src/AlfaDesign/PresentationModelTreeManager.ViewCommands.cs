/*
 * Holds the design tree's commands for adding and removing view content. Each command starts from
 * the selected tree node and returns at once when nothing is selected. Most commands then fill a
 * selection dialog with candidates, add the chosen item to the model object behind the node, and
 * pass that object to SetChanges. The affected nodes are then rebuilt between BeginUpdate and
 * EndUpdate. Last, the original node is expanded, reselected and scrolled into view, so the node
 * is captured in a local before SelectedNode is reassigned.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using QuanoLix;
using AlfaCore;
using PrideRen;
using BellaTra;
using PrideRen.UIThemes;

namespace AlfaDesign
{
  using NamedEvaluationType = NamedTObject<EvaluationType>;
  using NamedIndicatorType = NamedTObject<IndicatorType>;
  
  public partial class PresentationModelTreeManager : DesignTreeManager
  {
    /// <summary>
    /// Lets the user add one indicator type under the view entry of the selected node. Which
    /// candidates are offered depends on the content area's class name. An empty name offers only
    /// global indicators. A name whose second parsed part is non-empty is passed straight to the
    /// evaluation manager. Any other name is resolved to a class, whose stereotypes decide the
    /// candidates.
    /// </summary>
    void CmAddIndicator(AlfaUniEntry anEntry)
    {
      // Each row's Tag is cast to IndicatorType. The sequence is lazy, so a failing cast surfaces
      // only when it is enumerated at the sort below.
      IEnumerable<NamedIndicatorType> getElementsToAdd(AlfaDataSet ds)
      {
        return ds.Rows.Enumerate().Select(u => u.Tag).Cast<IndicatorType>().Select(createNamedObject);
      }

      // The display name is the evaluation type name, a slash and the indicator name, such as
      // "Cost/Total". Because the list is sorted by this string, indicators end up grouped by
      // evaluation type.
      NamedIndicatorType createNamedObject(IndicatorType indType)
      {
        return new NamedIndicatorType()
        { Name = indType.EvaluationType.Name + "/" + indType.Name, Object = indType };
      }

      if (SelectedNode == null)
        return;

      TreeNode node = SelectedNode;
      AlfaObjectViewDef ovdef = GetContentArea(node);
      AlfaViewEntry entry = (SelectedNode.Tag as AlfaViewEntry);

      EvaluationManager em = new EvaluationManager(ms.Context);

      string ovClassName = ovdef.ClassName;
      string ovSecondName = AlfaClass.ParseClassName(ovClassName).Item2;
      // A null or empty class name means the content area is bound to no class, so only global
      // indicator types are offered.
      bool bSelectGlobalIndicators = string.IsNullOrEmpty(ovClassName);
      IEnumerable<NamedIndicatorType> elementsToAdd = null;

      // With an empty class name the predicate keeps only global types. With a name like one whose
      // second part is set, bSelectGlobalIndicators is false, so the predicate accepts every type
      // the manager returns.
      if (bSelectGlobalIndicators || !string.IsNullOrEmpty(ovSecondName))
      {
        // The ?? fallback turns a null result into an empty data set, so the dialog opens with no
        // items instead of failing on null.
        elementsToAdd = getElementsToAdd(
          em.GetAvaliableIndicatorTypes(ovClassName, indType => !bSelectGlobalIndicators || indType.EvaluationType.IsGlobal)
          ?? new AlfaDataSet());
      }
      else
      {
        // The class must exist in the model. If it does not, a translated exception is thrown and
        // is not caught in this method.
        AlfaClass theClass = ms.FindClassByName(ovClassName);
        if (theClass == null)
          throw new AlfaCoreException(string.Format(Tr.Translate("Class '{0}' does not exist."), ovClassName));

        AlfaStereotypeArray stereotypes = theClass.Stereotypes;

        // Without stereotypes, only indicator types flagged AddToContentRepository are offered.
        if (stereotypes.Count == 0)
        {
          elementsToAdd = getElementsToAdd(
            em.GetAvaliableIndicatorTypes(ovClassName, indType => indType.AddToContentRepository)
            ?? new AlfaDataSet());
        }
        else
        {
          (from el in stereotypes.Cast<AlfaStereotype>().Select(strt => strt.Name).Append(string.Empty)
           from indType in em.GetAvaliableIndicatorTypes(el)
           select indType).ToArray();

          // With stereotypes, types are collected for each stereotype name plus the empty name.
          // For stereotypes A and B the names queried are "A", "B" and "". DistinctBy on Reference
          // keeps the first copy of a type reached through several names.
          elementsToAdd = (from el in stereotypes.Cast<AlfaStereotype>().Select(strt => strt.Name).Append(string.Empty)
                           from indType in em.GetAvaliableIndicatorTypes(el)
                           select indType)
                           .DistinctBy(el => el.Reference)
                           .Select(createNamedObject);
        }
      }

      List<NamedIndicatorType> all = elementsToAdd.OrderBy(el => el.Name).ToList();
      // The loop runs backwards so that RemoveAt does not shift the indices still to be visited.
      for (int i = all.Count - 1; i >= 0; i--)// Remove indicators that are already included
      {
        // A candidate is dropped when any sub-entry's ClearIndicatorReference equals its
        // Reference, so the same indicator cannot be added twice.
        if (entry.SubEntries.Find(e => e.ClearIndicatorReference == all[i].Object.Reference) != null)
          all.RemoveAt(i);
      }

      AlfaObjSelectComboDlg dlg = new AlfaObjSelectComboDlg();
      dlg.Text = Tr.Translate("Select Indicator Type");
      dlg.Items = all;
      dlg.SelectionMode = SelectionMode.One;

      DialogResult res = dlg.ShowDialog();
      dlg.Dispose();

      // Cancelling, or confirming with nothing chosen, leaves the model and the tree untouched.
      if (res != System.Windows.Forms.DialogResult.OK || dlg.SelectionCount == 0)
        return;

      NamedIndicatorType selectedIndicatorType = dlg.Selection[0] as NamedIndicatorType;

      if (selectedIndicatorType == null)
        return;

      // The new sub-entry stores the indicator's invariant name, and Parameter stores its
      // evaluation type's invariant name. Together they identify the indicator within its
      // evaluation type.
      AlfaViewEntry newViewEntry = entry.SubEntries.AddIndicator(selectedIndicatorType.Object.NameInvariant);
      newViewEntry.Parameter = selectedIndicatorType.Object.EvaluationType.NameInvariant;

      // The content-area layout is adapted for the new entry before its tree node is created.
      ContentAreaRepository.CA_ExpandCustomizationManager.AdaptCaLayout(ovdef, entry, newViewEntry, true);

      BeginUpdate();
      CreateViewEntryNode(node, newViewEntry, newViewEntry);
      EndUpdate();

      // Marks the content area definition, which owns the entry tree, as modified.
      SetChanges(ovdef);

      node.Expand();
      SelectedNode = node;
      SelectedNode.EnsureVisible();
    }

    /// <summary>
    /// Works like CmAddIndicator, but for evaluation types. Candidates are EvaluationType objects
    /// shown under their own name. The chosen one is added with AddEvaluation, and no Parameter is
    /// set.
    /// </summary>
    void CmAddEvaluationType(AlfaUniEntry anEntry)
    {
      IEnumerable<NamedEvaluationType> getElementsToAdd(IEnumerable<EvaluationType> source)
      {
        return source.Select(evt => new NamedEvaluationType(evt.Name, evt));
      }

      if (SelectedNode == null)
        return;

      TreeNode node = SelectedNode;
      AlfaObjectViewDef ovdef = GetContentArea(node);
      AlfaViewEntry entry = (SelectedNode.Tag as AlfaViewEntry);

      EvaluationManager em = new EvaluationManager(ms.Context);

      string ovClassName = ovdef.ClassName;
      string ovSecondName = AlfaClass.ParseClassName(ovClassName).Item2;
      bool bSelectGlobalEvaluationTypes = string.IsNullOrEmpty(ovClassName);
      IEnumerable<NamedEvaluationType> elementsToAdd = null;

      if (bSelectGlobalEvaluationTypes || !string.IsNullOrEmpty(ovSecondName))
      {
        var avaliable = em.GetAvailableIndicatorTypeObjects(ovClassName, evt => !bSelectGlobalEvaluationTypes || evt.IsGlobal);
        
        // filtered keeps only global types when the content area has no class. When a class name
        // is set, every returned type passes.
        List<EvaluationType> filtered = new List<EvaluationType>();

        var allAvailable = avaliable.ToList();
        for (int i = 0; i < allAvailable.Count; i++)
        {
          if (!bSelectGlobalEvaluationTypes || allAvailable[i].IsGlobal)
            filtered.Add(allAvailable[i]);
        }

        elementsToAdd = getElementsToAdd(filtered);
      }
      else
      {
        AlfaClass theClass = ms.FindClassByName(ovClassName);
        if (theClass == null)
          throw new AlfaCoreException(string.Format(Tr.Translate("Class '{0}' does not exist."), ovClassName));

        AlfaStereotypeArray stereotypes = theClass.Stereotypes;

        if (stereotypes.Count == 0)
        {
          elementsToAdd = getElementsToAdd(
            em.GetAvailableIndicatorTypeObjects(ovClassName, evt => evt.AddToContentRepository));
        }
        else
        {
          // Stereotype names plus the empty name are queried, as for indicators. Duplicates are
          // removed by Reference.
          elementsToAdd = (from el in stereotypes.Cast<AlfaStereotype>().Select(strt => strt.Name).Append(string.Empty)
                           from evT in em.GetAvailableIndicatorTypeObjects(el)
                           select evT)
                           .DistinctBy(el => el.Reference)
                           .Select(evt => new NamedEvaluationType(evt.Name, evt));
        }
      }

      List<NamedEvaluationType> all = elementsToAdd.OrderBy(el => el.Name).ToList();
      for (int i = all.Count - 1; i >= 0; i--)// Remove evaluations that are already included
      {
        // Evaluations already present are matched through ClearEvaluationTypeReference.
        if (entry.SubEntries.Find(e => e.ClearEvaluationTypeReference == all[i].Object.Reference) != null)
          all.RemoveAt(i);
      }

      AlfaObjSelectComboDlg dlg = new AlfaObjSelectComboDlg();
      dlg.Text = Tr.Translate("Select Evaluation Type");
      dlg.Items = all;
      dlg.SelectionMode = SelectionMode.One;

      DialogResult res = dlg.ShowDialog();
      dlg.Dispose();

      if (res != System.Windows.Forms.DialogResult.OK || dlg.SelectionCount == 0)
        return;

      NamedEvaluationType selectedEvaluationType = dlg.Selection[0] as NamedEvaluationType;

      if (selectedEvaluationType == null)
        return;

      AlfaViewEntry newViewEntry = entry.SubEntries.AddEvaluation(selectedEvaluationType.Object.NameInvariant);

      ContentAreaRepository.CA_ExpandCustomizationManager.AdaptCaLayout(ovdef, entry, newViewEntry, true);

      BeginUpdate();
      CreateViewEntryNode(node, newViewEntry, newViewEntry);
      EndUpdate();

      SetChanges(ovdef);

      node.Expand();
      SelectedNode = node;
      SelectedNode.EnsureVisible();
    }

    /// <summary>
    /// Adds one or more categorized visual items as sub-entries of a page entry. Hidden items are
    /// never offered.
    /// </summary>
    void CmAddCategorizedVisualItemView(AlfaUniEntry anEntry)
    {
      if (SelectedNode == null)
        return;

      TreeNode node = SelectedNode;

      AlfaViewManager vm = VM;
      CategorizedVisualItemArray all = new CategorizedVisualItemArray();
      AlfaObjectViewDef ovdef = GetContentArea(node);

      all.AddRange(vm.CategorizedVisualItems);
      for (int i = all.Count - 1; i >= 0; i--)
      {
        if (all[i].Visibility == QuanoLix.Visibility.Hidden)
        {
          all.RemoveAt(i);
          continue;
        }

        AlfaViewEntry entry = SelectedNode.Tag as AlfaViewEntry;
        if (entry != null && entry.Type == AlfaViewEntry.Types.Page)
        {

          // On a page, an item is withheld only when an entry has the same name, an empty
          // ConfigName and the type CategorizedVisualItemView. An entry for that item with a
          // ConfigName does not hide it.
          if (entry.SubEntries.Find(
              e => e.Name == all[i].Name && string.IsNullOrEmpty(e.ConfigName)
                           && e.Type == AlfaViewEntry.Types.CategorizedVisualItemView) != null)
          {
            all.RemoveAt(i);
          }
        }
      }

      all.Sort();

      AlfaObjSelectComboDlg dlg = new AlfaObjSelectComboDlg();
      dlg.Text = Tr.Translate(AlfaUIControlTexts.SelectCategorizedVisualItem);
      dlg.Items = all;
      // MultiExtended lets the user pick several items in one go.
      dlg.SelectionMode = SelectionMode.MultiExtended;
      DialogResult res = dlg.ShowDialog();
      dlg.Dispose();

      if (res != System.Windows.Forms.DialogResult.OK || dlg.SelectionCount == 0)
        return;

      AlfaViewEntryArray newEntries = new AlfaViewEntryArray();

      for (int i = 0; i < dlg.Selection.Count; i++)
      {
        // The direct cast relies on the dialog items all coming from the
        // CategorizedVisualItemArray built above.
        CategorizedVisualItem item = (CategorizedVisualItem)dlg.Selection[i];
        newEntries.AddCategorizedVisualItem(item.Name);
      }

      if (newEntries.Count == 0)
        return;

      AlfaViewEntry curEntry = SelectedNode.Tag as AlfaViewEntry;
      // New entries are attached only when the node is a page. For other nodes the dialog still
      // runs, but nothing is added.
      if (curEntry != null && curEntry.IsPage)
      {
        // The whole batch is adjoined to the page's sub-entries before any tree node is created
        // for them.
        curEntry.SubEntries.Adjoin(newEntries);
        SetChanges(ovdef);

        BeginUpdate();
        for (int i = 0; i < dlg.Selection.Count; i++)
          CreateViewEntryNode(SelectedNode, newEntries[i], anEntry);
        EndUpdate();
      }

      node.Expand();
      SelectedNode = node;
      SelectedNode.EnsureVisible();
    }

    /// <summary>
    /// Creates a graphic view definition with a unique name based on "View" and a new Guid, and
    /// registers it with the view manager. It then links the view to its context. A workspace node
    /// or workspace entry gets a graphic-view entry. A content area gets an entry too. Any other
    /// node gets a standalone node under viewsRoot.
    /// </summary>
    void CmNewGraphicView(AlfaUniEntry anEntry)
    {
      if (SelectedNode == null)
        return;

      AlfaViewManager vm = VM;
      TreeNode node = SelectedNode;

      AlfaViewDef vdef = new AlfaViewDef();

      vdef.Name = vm.GetViewUniqueName("View");
      vdef.Guid = AlfaGuid.New();
      vdef.Type = AlfaViewDef.Types.GraphicView;

      // In design light mode the new view is made public and visible right away.
      if (IsDesignLightMode)
      {
        vdef.Accessibility = AlfaAccessibility.Public;
        vdef.Visibility = QuanoLix.Visibility.Visible;
      }

      vm.Views.Add(vdef);
      vm.Views.Sort();

      // The view definition is marked changed on its own. The container that receives an entry is
      // marked separately below.
      SetChanges(vdef);

      if (node.Tag is AlfaWorkSpaceDef || IsViewEntryWorkspace(node))
      {
        AlfaWorkSpaceDef space = GetWorkspace(SelectedNode);
        AlfaViewEntry viewEntry = space.Entries.AddGraphicView(vdef.Name);
        SetChanges(space);

        BeginUpdate();
        RescanWorkSpaceNode(SelectedNode, viewEntry);
        EndUpdate();
      }
      else if (SelectedNode.Tag is AlfaObjectViewDef)
      {
        AlfaObjectViewDef ovdef = (AlfaObjectViewDef)SelectedNode.Tag;
        AlfaViewEntry viewEntry = ovdef.Entries.AddGraphicView(vdef.Name);
        SetChanges(ovdef);

        BeginUpdate();
        RescanContentAreaNode(SelectedNode, viewEntry);
        EndUpdate();
      }
      else
      {
        SelectedNode = CreateGraphicViewNode(viewsRoot, vdef, null);
      }
    }

    /// <summary>
    /// Adds a visibility rule to the selected view definition or view entry.
    /// </summary>
    void CmNewVisibilityRule(AlfaUniEntry anEntry)
    {
      if (SelectedNode == null)
        return;

      AlfaViewManager vm = VM;
      TreeNode node = SelectedNode;

      if (node.Tag is AlfaViewDef)
      {
        AlfaViewDef vdef = (AlfaViewDef)node.Tag;

        BeginUpdate();

        AlfaVisibilityRule rule = new AlfaVisibilityRule();

        // Picks the first free "Name" + number. With Name1 and Name2 taken, the loop stops at
        // Name3.
        int ndx = 1;
        rule.Name = "Name" + ndx.ToString();
        while (vdef.ControlVisibilityRules.Contains(rule.Name))
          rule.Name = "Name" + (++ndx).ToString();

        vdef.ControlVisibilityRules.Add(rule);
        SetChanges(vdef);
        RescanViewNode(node, rule);
        EndUpdate();
      }
      else if (node.Tag is AlfaViewEntry)
      {
        AlfaViewEntry entry = node.Tag as AlfaViewEntry;
        AlfaVisibilityRule rule = new AlfaVisibilityRule();
        // For an entry, the rule name is made unique from the entry name plus "_Visibility".
        // Changes are recorded on the parent node's Tag, which owns the entry.
        rule.Name = entry.VisibilityRules.GetUniqueName(entry.Name + "_Visibility");
        entry.VisibilityRules.Add(rule);
        SetChanges(node.Parent.Tag);
        BeginUpdate();
        EndUpdate();
      }
    }

    /// <summary>
    /// Removes the selected node. A view entry is first removed from the entries of its owner: a
    /// workspace, a content area or a cockpit. Any other node is removed only from the tree, and no
    /// model object is changed.
    /// </summary>
    void CmRemoveGraphicView(AlfaUniEntry anEntry)
    {
      if (SelectedNode == null)
        return;

      AlfaViewManager vm = VM;
      TreeNode node = SelectedNode;

      if (node.Tag is AlfaViewEntry)
      {
        AlfaViewEntry entry = (AlfaViewEntry)node.Tag;
        TreeNode parentNode = node.Parent;

        if (parentNode.Tag is AlfaWorkSpaceDef || IsViewEntryWorkspace(parentNode))
        {
          AlfaWorkSpaceDef space = GetWorkspace(parentNode);
          space.Entries.RemoveObject(entry);

          SetChanges(space);
        }
        else if (parentNode.Tag is AlfaObjectViewDef)
        {
          AlfaObjectViewDef ovdef = (AlfaObjectViewDef)parentNode.Tag;
          ovdef.Entries.RemoveObject(entry);
          SetChanges(ovdef);
        }
        else if (parentNode.Tag is AlfaObjectCockpitDef)
        {
          ((AlfaObjectCockpitDef)parentNode.Tag).Entries.RemoveObject(entry);
          // A cockpit sits below its content area, so changes go to the grandparent's
          // AlfaObjectViewDef. Since parentNode is reassigned, that grandparent is also what gets
          // selected afterwards.
          parentNode = parentNode.Parent;
          SetChanges((AlfaObjectViewDef)parentNode.Tag);
        }

        BeginUpdate();
        node.Remove();
        EndUpdate();

        SelectedNode = parentNode;
        SelectedNode.EnsureVisible();
      }
      else
      {
        TreeNode parentNode = node.Parent;
        BeginUpdate();
        parentNode.Nodes.Remove(node);
        EndUpdate();

        SelectedNode = parentNode;
        SelectedNode.EnsureVisible();
      }
    }

    /// <summary>
    /// Asks the user for a class and creates an edit view for it through CreateEditView.
    /// </summary>
    void CmNewEditView(AlfaUniEntry anEntry)
    {
      if (SelectedNode == null)
        return;

      AlfaViewManager vm = VM;

      AlfaObjSelectComboDlg dlg = new AlfaObjSelectComboDlg();
      dlg.Text = Tr.Translate("Select Class");

      AlfaStrArray all = AlfaRunTimeEnv.ModelSource.GetAllClassNames();

      all.Sort();
      dlg.Items = all;

      DialogResult res = dlg.ShowDialog();

      dlg.Dispose();

      if (res != System.Windows.Forms.DialogResult.OK || dlg.SelectionCount == 0)
        return;

      string className = (string)dlg.Selection[0];
      string groupName = "";

      // When the selected node is a group node, its Tag is the string "GROUP", and its text
      // becomes the new view's group name.
      if (SelectedNode.Tag is string && SelectedNode.Tag.ToString() == "GROUP")
        groupName = SelectedNode.Text;

      AlfaViewDef vdef = CreateEditView(className, groupName);

      RescanEditViews(vdef);

      SetChanges(vdef);
    }

    /// <summary>
    /// Copies the selected edit view. Set copies the content. The copy then gets a unique name
    /// derived from the source name, a fresh Guid, the same OriginalView and tech info marked as
    /// created. It also gets an empty Reference, and AddCustomEditor is set to false. Any exception
    /// is shown through AlfaGui.ShowError, including a failed cast when the selected Tag is not an
    /// AlfaViewDef.
    /// </summary>
    void CmNewEditViewAsCopy(AlfaUniEntry anEntry)
    {
      try
      {
        if (SelectedNode == null)
          return;

        AlfaViewManager vm = VM;
        AlfaViewDef vdef = (AlfaViewDef)SelectedNode.Tag;
        AlfaViewDef ncvdef = new AlfaViewDef();

        ncvdef.Set(vdef);
        ncvdef.Name = vdef.Name;
        ncvdef.Name = vm.GetEditViewUniqueName(ncvdef.Name);
        ncvdef.Guid = AlfaGuid.New();

        ncvdef.OriginalView = vdef.OriginalView;
        ncvdef.TechInfo.ChangeTechInfoAsCreated(false);

        if (IsDesignLightMode)
        {
          ncvdef.Accessibility = AlfaAccessibility.Public;
          ncvdef.Visibility = QuanoLix.Visibility.Visible;
          ncvdef.PropagateDesignLightInfo();
        }

        ncvdef.AddCustomEditor = false;
        ncvdef.Reference = AlfaReference.Empty;

        vm.EditViews.Add(ncvdef);
        vm.EditViews.Sort();

        RescanEditViews(ncvdef);
        SetChanges(ncvdef);
      }
      catch (Exception ex)
      {
        AlfaGui.ShowError(tree, ex);
      }

    }

    /// <summary>
    /// Creates an edit view for the fixed class "ADIF_Assistant" in group "ADIF_Assistants" without
    /// showing a dialog.
    /// </summary>
    void CmNewAdifAssistant(AlfaUniEntry anEntry)
    {
      if (SelectedNode == null)
        return;

      AlfaViewManager vm = VM;

      const string className = "ADIF_Assistant";
      const string groupName = "ADIF_Assistants";

      AlfaViewDef vdef = CreateEditView(className, groupName);

      RescanEditViews(vdef);

      SetChanges(vdef);
    }

    /// <summary>
    /// Offers, sorted, only the classes that have public properties. It creates a public custom
    /// editor named after the class plus "_CustomEditor", made unique, and then opens the view
    /// designer on it.
    /// </summary>
    void CmNewCustomEditor(AlfaUniEntry anEntry)
    {
      try
      {
        if (SelectedNode == null)
          return;

        AlfaViewManager vm = VM;
        AlfaClass theClass = null;
        AlfaStrArray allClassNames = new AlfaStrArray();

        for (int i = 0; i < vm.ModelSource.Classes.Count; i++)
        {
          theClass = vm.ModelSource.Classes[i];

          if (theClass.HasPublicProperties)
            allClassNames.Add(theClass.Name);
        }

        allClassNames.Sort();

        AlfaObjSelectComboDlg dlg = new AlfaObjSelectComboDlg();
        dlg.Text = Tr.Translate("Select Class");
        dlg.Items = allClassNames;

        DialogResult res = dlg.ShowDialog();
        dlg.Dispose();
        if (res != System.Windows.Forms.DialogResult.OK || dlg.SelectionCount == 0)
          return;

        string className = (string)dlg.Selection[0];

        // The chosen name is looked up again. If no class is found, nothing is created.
        theClass = vm.ModelSource.FindClassByName(className);
        if (theClass == null)
          return;

        AlfaViewDef cedef = new AlfaViewDef();

        cedef.Accessibility = QuanoLix.AlfaAccessibility.Public;
        cedef.Type = AlfaViewDef.Types.CustomEditor;
        cedef.ClassName = className;
        cedef.Guid = AlfaGuid.New();
        cedef.Name = vm.GetCustomEditorUniqueName(className + "_CustomEditor");
        cedef.TechInfo.ChangeTechInfoAsCreated(false);

        vm.CustomEditors.Add(cedef);
        vm.CustomEditors.Sort();

        SetChanges(cedef);

        BeginUpdate();
        RescanCustomEditors(cedef);
        EndUpdate();

        // The designer opens only after the editor has been registered, marked changed and given
        // its tree node.
        OpenViewDesigner(cedef);
      }
      catch (Exception ex)
      {
        AlfaGui.ShowError(tree, ex);
      }
    }
  }


}
