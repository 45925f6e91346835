/*
 * Copies design-tree definitions to the Windows clipboard as XML and pastes clipboard XML back
 * into the selected tree node. The copy commands serialize what lies behind the selected node (a
 * graphic view, a workspace or an entry's profile). CmPaste wraps the clipboard text in an
 * XmlTextReader with DTD processing prohibited. It then picks a handler by the selected node's Tag
 * type, or by reference identity with known root nodes. Each handler scans the XML for element
 * names it accepts, edits the view manager's collections, marks the changed definition with
 * SetChanges and rebuilds the affected nodes between BeginUpdate and EndUpdate, while exceptions
 * from any handler surface in CmPaste's catch.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using QuanoLix;
using QuanoLix.Widgets;
using AlfaCore;
using BellaTra;

namespace AlfaDesign;

/// <summary>Application model tree manager.</summary>
public partial class PresentationModelTreeManager : DesignTreeManager
{
#region Methods

  /// <summary>Copy the source view from the view node to the clipboard.</summary>
  void CmCopyGraphicView(AlfaUniEntry aMenuEntry)
  {
    TreeNode node = SelectedNode;
    AlfaViewDef viewDef = GetGraphicView(node);
    // A node with no graphic view behind it copies nothing and leaves the clipboard as it was.
    if (viewDef == null)
      return;
    // Passing true as the second argument keeps the XML on the clipboard after the application
    // exits.
    Clipboard.SetDataObject(XmlSerializableUtils.WriteXml(viewDef), true);
  }

  /// <summary>Copy the workspace from the workspace node to the clipboard.</summary>
  void CmCopyWorkspace(AlfaUniEntry aMenuEntry)
  {
    TreeNode node = SelectedNode;
    AlfaWorkSpaceDef workSpaceDef = GetWorkspace(node);
    // The workspace behind the node is serialized whole and stored so it stays on the clipboard
    // after the application exits.
    Clipboard.SetDataObject(XmlSerializableUtils.WriteXml(workSpaceDef), true);
  }

  /// <summary>Copy the contents of the attribute tree into the clipboard.</summary>
  void CmCopyProfile(AlfaUniEntry aMenuEntry)
  {
    // The cast assumes the selected node's Tag is an AlfaViewEntry; an entry whose Profile is null
    // copies nothing.
    AlfaViewEntry entry = (AlfaViewEntry)SelectedNode.Tag;
    if (entry.Profile != null)
      Clipboard.SetDataObject(XmlSerializableUtils.WriteXml(entry.Profile), true);
  }

  // Paste the clipboard 
  internal void CmPaste(AlfaUniEntry anEntry)
  {
    TreeNode node = SelectedNode;
    // Without a selected node there is no target, so the paste does nothing.
    if (node == null)
      return;
    // Declared outside the try so the finally block can close whichever reader was created.
    XmlTextReader xmlReader = null;

    try
    {
      IDataObject iData = Clipboard.GetDataObject();
      // Unicode text is preferred and read directly as a string; plain text is the fallback, and
      // any other clipboard content ends the paste silently.
      if (iData.GetDataPresent(DataFormats.UnicodeText))
        xmlReader = new XmlTextReader(new StringReader((string)iData.GetData(DataFormats.UnicodeText)));
      else if (iData.GetDataPresent(DataFormats.Text))
      {
        string txt = (string)iData.GetData(DataFormats.Text);
        // Plain text is re-encoded as UTF-8 bytes into a memory stream so the reader can consume
        // it as a stream.
        MemoryStream stream = new MemoryStream(1024);
        byte[] buf = System.Text.Encoding.UTF8.GetBytes(txt);
        stream.Write(buf, 0, buf.Length);
        // The stream must be rewound after writing, or the reader would start at the end and find
        // no XML.
        stream.Seek(0, SeekOrigin.Begin);
        xmlReader = new XmlTextReader(stream);
      }
      else
        return; // Unknown data
      // Set before the first Read, so a clipboard document with a DOCTYPE makes the reader throw,
      // and that error is shown by the catch below.
      xmlReader.DtdProcessing = DtdProcessing.Prohibit;

      // The order of these tests matters. View, workspace and content-repository nodes can carry a
      // TorlafenViewEntry tag, so they must be matched before the general TorlafenViewEntry test
      // further down.
      if (node.Tag is AlfaViewDef || IsViewEntryGraphicView(node))
      {
        // A test followed by return ends the dispatch; tests without return let checking go on,
        // and a later handler would read from wherever the shared reader was left.
        PasteInView(xmlReader, node);
        return;
      }
      if (node.Tag is AlfaVisibilityRule)
      {
        // A visibility rule node takes the pasted rule's settings in place rather than getting a
        // new child.
        PasteInVisibilityRules(xmlReader, node);
        return;
      }
      if (node.Tag is AlfaWorkSpaceDef || IsViewEntryWorkspace(node))
      {
        PasteInWorkSpace(xmlReader, node);
        return;
      }
      // This must come before the plain TorlafenViewEntry test, or a repository entry would be
      // handled as an ordinary view entry.
      if (IsContentRepositoryEntry(node))
      {
        PasteInContentRepoViewEntry(xmlReader, node);
        return;
      }
      if (node.Tag is AlfaViewEntry)
      {
        PasteInViewEntry(xmlReader, node);
        return;
      }
      if (node.Tag is ProfileGroupDef)
      {
        PasteInProfileGroup(xmlReader, node);
        return;
      }
      if (node.Tag is ProfilePropertyDef)
      {
        PasteInProfileProperty(xmlReader, node);
        return;
      }
      // These three type tests do not return, so dispatch continues, but a later test matches only
      // if the same Tag also has that later type or the node is one of the root nodes.
      if (node.Tag is AlfaExplNodeDef)
        PasteInExplorerNode(xmlReader, node);
      if (node.Tag is AlfaExplorerDef)
        PasteInExplorer(xmlReader, node);
      if (node.Tag is AlfaAppDef)
        PasteInApplication(xmlReader, node);
      if (node.Tag is AlfaPresentationDef)
      {
        PasteInPresentationObject(xmlReader, node);
        return;
      }
      if (node.Tag is AlfaButton)
      {
        PasteInPresentationButton(xmlReader, node);
        return;
      }
      if (node.Tag is AlfaXmlObject)
      {
        PasteInXmlObject(xmlReader, node);
        return;
      }

      // Folder related 
      if (node == classSettingsRoot)
        PasteInClassSettingsRoot(xmlReader, node);

      // Root folders are matched by reference against the stored root nodes, not by their Tag.
      if (node == viewSchemeRoot)
        PasteInViewSchemeRoot(xmlReader, node);

      if (node.Tag is AlfaStateMonitorDef)
        PasteInStateMonitor(xmlReader, node);

      if (node.Tag is AlfaStateMonitorItemDef)
        PasteInStateMonitorItem(xmlReader, node);

      if (node.Tag is AlfaClassSettings)
        PasteInClassSettings(xmlReader, node);

      if (node.Tag is AlfaViewScheme)
        PasteInViewScheme(xmlReader, node);

      if (node == styleRoot)
        PasteInStyleObject(xmlReader, node);

      if (node.Tag is AlfaGuiScheme)
        PasteInStyleObject(xmlReader, node);

      if (node.Tag is AlfaObjectViewDef)
        PasteInObjectView(xmlReader, node);

      if (node.Tag is AlfaObjectCockpitDef)
      {
        PasteInObjectCockpit(xmlReader, node);
        return;
      }

      if (node.Tag is SecondaryViewDef)
      {
        PasteInSecondaryView(xmlReader, node);
        return;
      }

      if (node.Tag is AlfaConditionDef)
      {
        PasteInCondition(xmlReader, node);
        return;
      }

      // The conditions and actions roots get only the reader, not the node.
      if (node == conditionRoot)
      {
        PasteInConditionsRoot(xmlReader);
        return;
      }

      if (node.Tag is AlfaActionDef)
      {
        PasteInAction(xmlReader, node);
        return;
      }

      if (node == actionRoot)
      {
        PasteInActionRoot(xmlReader);
        return;
      }

      if (node == guidedDataViewRoot)
      {
        // An empty group name is passed for the top-level guided data view root; a named group
        // passes its node text further down.
        PasteInGuidedDataViewRoot(xmlReader, node, "");
        return;
      }

      if (node == categorizedVisualItemRoot)
        PasteInCategorizedVisualItemRoot(xmlReader, node);

      // String tags name folder nodes. Each root key passes an empty group name, while each group
      // key passes node.Text, so pasting into a group folder named "Sales" hands "Sales" to the
      // handler. The return after the switch means an unlisted string tag does nothing and skips
      // every test below.
      if (node.Tag is string)
      {
        string lTag = (string)node.Tag;
        switch (lTag)
        {
          case "Applications":
            PasteInApplicationRoot(xmlReader, node);
            break;
          case "PresentationObjects":
            PasteInPresentationRoot(xmlReader, node, "");
            break;
          case "PresentationGroup":
            PasteInPresentationRoot(xmlReader, node, node.Text);
            break;
          case "XmlObjects":
            PasteInXmlObjectRoot(xmlReader, node, "");
            break;
          case "XmlObjectGroup":
            PasteInXmlObjectRoot(xmlReader, node, node.Text);
            break;
          case "Editors":
            PasteInEditViewRoot(xmlReader, node);
            break;
          case "CustomEditors":
            PasteInCustomEditorRoot(xmlReader, node);
            break;
          case "Monitor Templates":
            PasteInStateMonitorRoot(xmlReader, node, "");
            break;
          case "MonitorGroup":
            PasteInStateMonitorRoot(xmlReader, node, node.Text);
            break;
          case "ObjectViews":
            PasteInObjectViewRoot(xmlReader, node, "");
            break;
          case "ObjectViewGroup":
            PasteInObjectViewRoot(xmlReader, node, node.Text);
            break;

          case "TextTemplates":
            PasteInTextTemplateRoot(xmlReader, node, "");
            break;
          case "TextTemplatesGroup":
            PasteInTextTemplateRoot(xmlReader, node, node.Text);
            break;
          case "Widgets":
            PasteInWidgetsRoot(xmlReader, node);
            break;
          case "VisualizationItems":
            PasteInVisualizationItemRoot(xmlReader, node, node.Text);
            break;
          case "GuidedDataViewGroup":
            PasteInGuidedDataViewRoot(xmlReader, node, node.Text);
            break;
        }
        return;
      }

      // These type tests run in sequence without returning; only the handler whose type matches
      // the Tag does any work.
      if (node.Tag is GuidedDataViewDef)
        PasteInGuidedDataView(xmlReader, node);

      if (node.Tag is CategorizedVisualItem)
        PasteInCategorizedVisualItem(xmlReader, node);

      if (node.Tag is AlfaTextTemplate)
        PasteInTextTemplate(xmlReader, node);

      if (node.Tag is AlfaLocaleTextTemplate)
        PasteInLocaleTextTemplate(xmlReader, node);

      if (node.Tag is AlfaTextTemplateQuery)
        PasteInTextTemplateQuery(xmlReader, node);

      if (node.Tag is AlfaIconGroupDef)
        PasteInIconGroupDef(xmlReader, node);

      // The wizard root is matched by reference, while the wizard definition, steps, checks,
      // conditions, actions and their arrays are matched by Tag type.
      if (node == wizardRoot)
        PasteInWizardRoot(xmlReader, node);
      if (node.Tag is AlfaWizardDef)
        PasteInWizardDef(xmlReader, node);
      if (node.Tag is AlfaWizardStep)
        PasteInWizardStepDef(xmlReader, node);
      if (node.Tag is AlfaWizardCheck)
        PasteInWizardCheck(xmlReader, node);
      if (node.Tag is AlfaWizardCondition)
        PasteInWizardCondition(xmlReader, node);
      if (node.Tag is AlfaWizardAction)
        PasteInWizardAction(xmlReader, node);
      if (node.Tag is AlfaWizardActionArray)
        PasteInWizardStepActions(xmlReader, node);
      if (node.Tag is AlfaWizardCheckArray)
        PasteInWizardStepPostConditions(xmlReader, node);
      if (node.Tag is AlfaWizardConditionArray)
        PasteInWizardStepPreConditions(xmlReader, node);

      if (node == selectorRoot)
        PasteInSelectorRoot(xmlReader, node);
      if (node.Tag is AlfaSelectorDef)
        PasteInSelectorDef(xmlReader, node);
      if (node.Tag is AlfaSelectorClassEntry)
        PasteInSelectorClassEntry(xmlReader, node);

      if (node.Tag is VisualizationItem)
        PasteInVisualizationItem(xmlReader, node);
      if (node.Tag is AlfaWidget)
        PasteInWidget(xmlReader, node);

      // Repository entry arrays under class settings are recognized by
      // IsContentRepositoryEntryArray rather than by Tag type.
      if (IsContentRepositoryEntryArray(node))
        PasteInSystemRepoClassSettingsNode(xmlReader, node);

      // This else-if chain runs at most one class-settings handler. The two property-tag
      // comparisons share a handler and differ only in the boolean, which is true for the
      // calculated-properties tag.
      if (node.Tag is ClassOperSettings)
        PasteInClassOperSettings(xmlReader, node);
      else if (node.Tag is ClassOperSettingsArray)
        PasteInClassOperSettingsRoot(xmlReader, node);
      else if (node.Tag is ClassPOSettingsArray)
        PasteInPOSettingsRoot(xmlReader, node);
      else if (node.Tag is ClassPOSettings)
        PasteInPOSetting(xmlReader, node);
      else if (node.Tag is ClassContentAreaSettings)
        PasteInClassContentAreaSettingsRoot(xmlReader, node);
      else if (CLASS_SETTINGS_PROPERTIES_TAG == node.Tag)
        PasteInClassPropSettingsRoot(xmlReader, node, false);
      else if (CLASS_SETTINGS_CALCULATED_PROPERTIES_TAG == node.Tag)
        PasteInClassPropSettingsRoot(xmlReader, node, true);
      else if (node.Tag is AlfaClassPropGroupsArray)
        PasteInClassPropGroupsRoot(xmlReader, node);
      else if (node.Tag is ClassContentAreaSettingsArrays)
        PasteInClassContentAreaSettingsArrayRoot(xmlReader, node);
      else if (node.Tag is ClassViewSettingsArray)
        PasteInClassViewSettingsArrayRoot(xmlReader, node);
      else if (node.Tag is ClassReportSettingsArray)
        PasteIsClassReportSettingRoot(xmlReader, node);
      else if (node.Tag is ClassEditorSettingsArray)
        PasteIsClassEditorSettingRoot(xmlReader, node);
      else if (node.Tag is ClassCustomEditorSettingsArray)
        PasteInClassCustomEditorSettingRoot(xmlReader, node);
      else if (node.Tag is AlfaClassExtReportSettingsArray)
        PasteInClassExtReportSettingRoot(xmlReader, node);
    }
    catch (Exception error)
    {
      // Any exception from reading or from a handler, including XML parse errors and the
      // exceptions thrown by PasteContentRepoViewEntry, ends the paste with its message shown;
      // changes already applied before the exception are kept.
      AlfaGui.ShowError(error.Message);
    }
    finally
    {
      // The reader is closed whether the paste succeeded, returned early or failed.
      if (xmlReader != null)
        xmlReader.Close();
    }
  }

  /// <summary>
  /// Returns true when FindDuplicatedNames returns an empty string. Otherwise that string is split
  /// on commas, so "btnOk,lblName" becomes two names, which are listed under the error message, and
  /// false is returned so the caller aborts before changing anything.
  /// </summary>
  bool CheckViewDuplicatedNames(AlfaViewDef aViewDef)
  {
    string controlNames = aViewDef.FindDuplicatedNames();
    if (controlNames == "")
      return true;
    AlfaStrArray names = new AlfaStrArray(controlNames, ',');
    AlfaGui.ShowError(Tr.Translate("View contains duplicated interface control names. Action cannot be executed.") + "\r\n" + names.ToText());
    return false;
  }

  // Paste in a view
  void PasteInView(XmlReader xmlReader, TreeNode aNode)
  {
    // Records whether any element was applied, so the closing error appears only when the whole
    // clipboard document yielded nothing usable.
    bool ok = false;
    AlfaViewManager vm = VM;
    // Name and Guid are saved from the target view so a replacing definition keeps the target's
    // identity.
    AlfaViewDef oldView = GetGraphicView(aNode);
    if (oldView == null)
      return;
    string name = oldView.Name;
    string guid = oldView.Guid;

    // The whole document is scanned, so several VisibilityRule or AlfaPresentationObject elements
    // are each added in turn.
    while (xmlReader.Read() == true)
    {
      if (xmlReader.NodeType == XmlNodeType.Element)
      {
        // A view entry reference is handed to PasteViewEntry and ends the paste at once, skipping
        // the closing ok check.
        if (xmlReader.Name == "AlfaViewEntry")
        {
          // This is a view entry reference to a xmlView file. Stop reading here
          AlfaViewEntry entry = new AlfaViewEntry();
          entry.ReadXml(xmlReader);
          PasteViewEntry(entry, aNode);
          return;
        }

        // This is an editable view definition
        if (xmlReader.Name == "AlfaView")
        {
          // Declining the replacement returns with the view untouched and no error message.
          if (AlfaGui.ShowWarningYesNo(Tr.Translate("Would you like to replace the view definition?")) == false)
            return;
          AlfaViewDef aView = new AlfaViewDef();
          aView.ReadXml(xmlReader);
          // Duplicate control names abort the paste before any collection or node is modified.
          if (this.CheckViewDuplicatedNames(aView) == false)
            return;
          // Only the content comes from the clipboard; type, name, guid, reference and tech info
          // are taken from the replaced view, and the reused TechInfo is then updated by
          // ChangeTechInfo.
          aView.Type = oldView.Type;
          aView.Name = name;
          aView.Guid = guid;
          aView.Reference = oldView.Reference;
          aView.TechInfo = oldView.TechInfo;
          aView.TechInfo.ChangeTechInfo();

          // Replace the view node in the object container
          switch (aView.Type)
          {
            case AlfaViewDef.Types.InstanceEditor:
              if (oldView.Type != AlfaViewDef.Types.InstanceEditor)
              {
                AlfaGui.ShowError(Tr.Translate("Cannot paste into instance editor"));
                return;
              }
              // Removing and reinserting at the same index replaces the view without changing the
              // order of the editor list.
              int idy = vm.EditViews.IndexOf(oldView);
              vm.EditViews.RemoveAt(idy);
              vm.EditViews.Insert(idy, aView);
              aNode.Tag = aView;
              break;

            case AlfaViewDef.Types.CustomEditor:
              if (oldView.Type != AlfaViewDef.Types.CustomEditor)
              {
                AlfaGui.ShowError(Tr.Translate("Cannot paste into custom editor"));
                return;
              }
              int ide = vm.CustomEditors.IndexOf(oldView);
              vm.CustomEditors.RemoveAt(ide);
              vm.CustomEditors.Insert(ide, aView);
              aNode.Tag = aView;
              break;

            default:
              // A view under a selector class entry is owned by that entry rather than by the view
              // list, so it is attached to the entry and its owner tag is set from the grandparent
              // node.
              if (aNode.Parent.Tag is AlfaSelectorClassEntry)
              {
                ((AlfaSelectorClassEntry)aNode.Parent.Tag).ViewDef = aView;
                aView.OwnerTag = aNode.Parent.Parent.Tag;
                aNode.Tag = aView;
              }
              else
              {
                // A view not found in the view list (index -1) has only its tree node's Tag
                // replaced.
                int idx = vm.Views.IndexOf(oldView);
                if (idx != -1)
                {
                  vm.Views.RemoveAt(idx);
                  vm.Views.Insert(idx, aView);
                }
                aNode.Tag = aView;
              }
              break;
          }

          BeginUpdate();
          SelectedNode = null; // this is just to refresh the prop grid (otherwise, SetChanges does not reset the changed property ...)
          // The view's child nodes are rebuilt from the new definition before the node is
          // reselected.
          RescanViewNode(aNode, null);
          SelectedNode = aNode;
          EndUpdate();
          ok = true;
          SetChanges(aView);
        }

        // This is a view visibility rule
        if (xmlReader.Name == "VisibilityRule")
        {
          // A pasted rule is appended to the view's rules and gets a new child node, which is made
          // visible and selected.
          AlfaVisibilityRule rule = new AlfaVisibilityRule();
          rule.ReadXml(xmlReader);
          oldView.ControlVisibilityRules.Add(rule);
          SetChanges(oldView);
          ok = true;

          TreeNode node = aNode.Nodes.Add(rule.Name);
          node.Tag = rule;
          node.ImageKey = "VisibilityRule";
          node.SelectedImageKey = "VisibilityRule";
          node.EnsureVisible();
          SelectedNode = node;
        }

        if (xmlReader.Name == "AlfaPresentationObject")
        {
          AlfaPresentationDef presentationObject = new AlfaPresentationDef();
          presentationObject.ReadXml(xmlReader);
          // The pasted presentation object is renamed with a unique name built from the "PO"
          // prefix, so it cannot collide with an existing object in the view.
          presentationObject.Name = oldView.GetPOUniqueName("PO");
          oldView.PresentationObjects.Add(presentationObject);
          SetChanges(oldView);
          ok = true;
          CreatePresentationObjectNode(aNode, presentationObject, presentationObject);
        }
      }
    }

    if (!ok)
      AlfaGui.ShowError(Tr.Translate("Clipboard does not contain a view definition."));
  }

  void PasteInVisibilityRules(XmlReader xmlReader, TreeNode aNode)
  {
    // The rule's current name is kept because the paste overwrites every other property.
    AlfaVisibilityRule oldRule = (AlfaVisibilityRule)aNode.Tag;
    string oldName = oldRule.Name;
    // The parent node's Tag is assumed to be the view that owns the rule.
    AlfaViewDef aView = (AlfaViewDef)aNode.Parent.Tag;
    while (xmlReader.Read() == true)
    {
      if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name == "VisibilityRule")
      {
        AlfaVisibilityRule rule = new AlfaVisibilityRule();
        rule.ReadXml(xmlReader);
        // The pasted rule's serialized properties are copied into the existing rule object, so
        // references to it stay valid; with several rule elements on the clipboard, the last one
        // wins.
        XmlSerializableUtils.Copy(rule, "VisibilityRule", oldRule);
        oldRule.Name = oldName; // Name should not be copied
        SetChanges(aView);
        // The property grid is refreshed to show the updated rule.
        this.SetPropertyGridObject(aNode);
      }
    }
  }

  // Paste in a work space
  void PasteInWorkSpace(XmlReader xmlReader, TreeNode aNode)
  {
    // Name and Guid are saved so a replacing workspace keeps the target's identity.
    AlfaWorkSpaceDef oldWSD = GetWorkspace(aNode);
    TreeNode wsroot = aNode.Parent;
    AlfaViewManager vm = VM;
    string name = oldWSD.Name;
    string guid = oldWSD.Guid;

    while (xmlReader.Read() == true)
    {
      if (xmlReader.NodeType == XmlNodeType.Element)
      {
        // A view entry reference is handed to PasteViewEntry and ends the paste.
        if (xmlReader.Name == "AlfaViewEntry")
        {
          // This is a view entry reference to a xmlView file. Stop reading here
          AlfaViewEntry entry = new AlfaViewEntry();
          entry.ReadXml(xmlReader);
          PasteViewEntry(entry, aNode);
          return;
        }

        // This is an editable workspace definition
        if (xmlReader.Name == "AlfaWorkSpace")
        {
          // Declining returns with the workspace untouched.
          if (AlfaGui.ShowWarningYesNo(Tr.Translate("Would you like to replace the workspace definition?")) == false)
            return;
          AlfaWorkSpaceDef aView = new AlfaWorkSpaceDef();
          aView.ReadXml(xmlReader);
          aView.Name = name;
          aView.Guid = guid;
          aView.Reference = oldWSD.Reference;
          aView.TechInfo = oldWSD.TechInfo;
          aView.TechInfo.ChangeTechInfo();

          // Replace the workspace node in the object container
          int idx = vm.WorkSpaces.IndexOf(oldWSD);
          // Removing and reinserting at the same index keeps the workspace's position in the list.
          vm.WorkSpaces.RemoveAt(idx);
          vm.WorkSpaces.Insert(idx, aView);
          SetChanges(aView);

          // We cannot rescan the only this node, because this function reset SelectedNode 
          // creating a conflict in the looping test in the main loop  ...
          BeginUpdate();
          SelectedNode = null;
          // The whole workspace node is rebuilt from the new definition.
          RescanWorkSpaceNode(aNode, true);
          EndUpdate();
          return;
        }

        // This is an editable view definition
        if (xmlReader.Name == "AlfaView")
        {
          AlfaViewDef aView = new AlfaViewDef();
          aView.ReadXml(xmlReader);
          if (this.CheckViewDuplicatedNames(aView) == false)
            return;
          // Only graphic views can be pasted into a workspace; other view types are reported and
          // rejected.
          if (aView.Type != AlfaViewDef.Types.GraphicView)
          {
            AlfaGui.ShowError(string.Format(Tr.Translate("Cannot paste a view of type '{0}'"), aView.Type));
            return;
          }
          // The pasted view becomes a new copy: it gets a unique name and a fresh guid, is added
          // to the sorted view list and is referenced from the workspace by that name.
          aView.Name = vm.GetViewUniqueName(aView.Name);
          aView.Guid = AlfaGuid.New();
          vm.Views.Add(aView);
          vm.Views.Sort();
          AlfaViewEntry entry = oldWSD.Entries.AddGraphicView(aView.Name);
          BeginUpdate();
          CreateViewEntryNode(aNode, entry, entry);
          EndUpdate();

          // Both the workspace, which gained an entry, and the new view are marked as changed.
          SetChanges(oldWSD);
          SetChanges(aView);
          return;
        }
      }
    }
    // Reached only when the document holds none of the handled elements, since every handled
    // branch returns.
    AlfaGui.ShowError(Tr.Translate("Clipboard does not contain a workspace/view definition."));
  }

  // Paste in a view entry
  void PasteInViewEntry(XmlReader xmlReader, TreeNode aNode)
  {
    AlfaViewManager vm = VM;
    AlfaViewEntry oldNode = (AlfaViewEntry)aNode.Tag;

    // If no recognized element appears, the loop ends and nothing is pasted, with no error shown.
    while (xmlReader.Read())
    {
      // This is an editable view definition
      if (xmlReader.NodeType == XmlNodeType.Element)
      {
        if (xmlReader.Name == "AlfaViewEntry")
        {
          // This is a view entry reference to a xmlView file. 
          AlfaViewEntry entry = new AlfaViewEntry();
          entry.ReadXml(xmlReader);
          PasteViewEntry(entry, aNode);
          return;
        }

        // Handle copy/paste of root node in attribute settings tree

        if (xmlReader.Name == "ObjectProfileDef")
        {
          // A whole attribute profile is wrapped in a new Profile-type entry titled "Attribute
          // Section" and pasted through PasteViewEntry.
          ObjectProfileDef profile = new ObjectProfileDef();
          profile.ReadXml(xmlReader);
          AlfaViewEntry entry = new AlfaViewEntry("Attribute Section", AlfaViewEntry.Types.Profile);
          entry.Profile = profile;
          PasteViewEntry(entry, aNode);
          return;
        }

        if (xmlReader.Name == "ProfileGroupDef")
        {
          // Profile groups and properties can only go into a Profile entry whose profile is
          // already defined; each check reports and returns before anything changes.
          if (oldNode.Type != AlfaViewEntry.Types.Profile)
          {
            AlfaGui.ShowError(string.Format(Tr.Translate(AlfaError.OperationNotAllowedForEntryType), Tr.TranslateMM(oldNode.Type.GetDescription())) + " " + Tr.Translate(AlfaError.OnlyAllowedForProfileEntries));
            return;
          }

          if (oldNode.Profile == null)
          {
            AlfaGui.ShowError(Tr.Translate("The user profile has not been defined."));
            return;
          }

          ProfileGroupDef newNode = new ProfileGroupDef();
          newNode.ReadXml(xmlReader);
          // The new group is appended to the end of the profile, and the change is recorded on the
          // object view behind the content area node.
          oldNode.Profile.Entries.Add(newNode);
          SetChanges((AlfaObjectViewDef)GetContentAreaNode(aNode).Tag);

          BeginUpdate();
          // The profile node is rebuilt and given the new group.
          RescanProfileNode(aNode, newNode);
          EndUpdate();
          return;
        }

        if (xmlReader.Name == "ProfilePropDef")
        {
          if (oldNode.Type != AlfaViewEntry.Types.Profile)
          {
            AlfaGui.ShowError(string.Format(Tr.Translate(AlfaError.OperationNotAllowedForEntryType), Tr.TranslateMM(oldNode.Type.GetDescription())) + " " + Tr.Translate(AlfaError.OnlyAllowedForProfileEntries));
            return;
          }

          if (oldNode.Profile == null)
          {
            AlfaGui.ShowError(Tr.Translate("The user profile has not been defined."));
            return;
          }

          ProfilePropertyDef newNode = new ProfilePropertyDef();
          newNode.ReadXml(xmlReader);
          // The new property is appended in the same way as a group and recorded on the content
          // area's object view.
          oldNode.Profile.Entries.Add(newNode);
          SetChanges((AlfaObjectViewDef)GetContentAreaNode(aNode).Tag);

          BeginUpdate();
          RescanProfileNode(aNode, newNode);
          EndUpdate();
          return;
        }
      }
    }
  }

  void PasteInContentRepoViewEntry(XmlReader xmlReader, TreeNode aNode)
  {
    AlfaViewManager vm = VM;
    AlfaViewEntry oldNode = (AlfaViewEntry)aNode.Tag;

    // Only the first AlfaViewEntry element is used; anything else on the clipboard is ignored
    // silently.
    while (xmlReader.Read())
    {
      // This is an editable view definition
      if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name == "AlfaViewEntry")
      {
        AlfaViewEntry entry = new AlfaViewEntry();
        entry.ReadXml(xmlReader);
        PasteContentRepoViewEntry(entry, aNode);
        return;
      }
    }
  }

  void PasteContentRepoViewEntry(AlfaViewEntry srcEntry, TreeNode aNode)
  {
    AlfaViewEntry destEntry = null;
    // The destination is taken only when the node is a content repository entry; otherwise the
    // final error is shown.
    if (this.IsContentRepositoryEntry(aNode))
      destEntry = (AlfaViewEntry)aNode.Tag;
    TreeNode parentNode = aNode.Parent;
    if (destEntry != null)
    {
      // The pasted entry must have the same type as the one it replaces; a mismatch throws, and
      // CmPaste shows the message.
      if (destEntry.Type == srcEntry.Type)
      {
        if (!AlfaGui.ShowWarningYesNo(Tr.Translate(AlfaInfo.ReplaceItem.GetDescription())))
          return;
        // The replacement happens only when the grandparent node holds class settings; otherwise
        // nothing changes after the confirmation.
        if (parentNode.Parent != null && parentNode.Parent.Tag is AlfaClassSettings)
        {
          AlfaClassSettings classSettings = (AlfaClassSettings)parentNode.Parent.Tag;
          // An entry already found in the system repository list is rejected with an exception.
          int destIndex = classSettings.SystemContentRepoItems.IndexOf(srcEntry);
          if (destIndex != -1)
            throw new Exception(Tr.Translate(AlfaError.ENTRY_ALREADY_EXISTS.GetDescription()));
          destIndex = classSettings.SystemContentRepoItems.IndexOf(destEntry);
          if (destIndex != -1)
          {
            // The pasted entry is marked as a system repository item and takes the destination's
            // slot, so list order is kept, before its node is rebuilt.
            srcEntry.IsSystemRepoItem = true;
            classSettings.SystemContentRepoItems[destIndex] = srcEntry;
            SetChanges(classSettings);
            BeginUpdate();
            RescanClassSettingsRepoItemsNode(aNode, srcEntry);
            EndUpdate();
          }
        }
      }
      else
        throw new Exception(string.Format(Tr.Translate(AlfaError.CONTENTREPOSITORY_PASTE_TYPE_ERROR.GetDescription()), srcEntry.Type, destEntry.Type));
    }
    else
      AlfaGui.ShowError(Tr.Translate(AlfaError.ReplaceOnlyAllowedInRepositoryItems.GetDescription()));
  }
#endregion

}
