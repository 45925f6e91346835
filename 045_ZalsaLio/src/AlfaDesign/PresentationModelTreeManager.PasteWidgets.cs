/*
 * Pastes copied design definitions into a design tree. Each handler reads the pasted XML with an
 * XmlReader, moving forward until it finds an element with the name it expects. It then either
 * creates a new definition under a root or folder node, or overwrites the definition held in the
 * selected node's Tag. New definitions get a unique name from the view manager, have their tech
 * info marked as created, and are added to the right collection before the tree is rescanned.
 * Replacements usually ask for confirmation, keep the target's name and tech info across ReadXml,
 * and mark the tech info as changed. Every touched definition goes through SetChanges, and when no
 * matching element turns up the user gets an error or a warning.
 */
using QuanoLix;
using QuanoLix.Widgets;
using AlfaCore;
using ZendeLin.PropGridDescriptors;
using PrideRen;
using BellaTra;
using AlfaWin;
using System.Windows.Forms;
using System.Xml;

namespace AlfaDesign;

public partial class PresentationModelTreeManager : DesignTreeManager
{
    /// <summary>
    /// Replaces a monitor item in its parent monitor definition with the pasted one. The parent
    /// node's Tag must be the AlfaStateMonitorDef that owns this item.
    /// </summary>
    private void PasteInStateMonitorItem(XmlReader xmlReader, TreeNode aNode)
    {
        AlfaStateMonitorItemDef monitoritemdef = (AlfaStateMonitorItemDef)aNode.Tag;
        TreeNode parent = aNode.Parent;
        AlfaStateMonitorDef monitordef = (AlfaStateMonitorDef)parent.Tag;

        // Elements with other names are skipped, so only the first MonitorItem element found is
        // used and the handler returns right after it.
        while (xmlReader.Read())
        {
            if (xmlReader.NodeType == XmlNodeType.Element)
            {
                if (xmlReader.Name == "MonitorItem")
                {
                    // If the user declines, the method returns at once and shows no error, because
                    // a matching element was found.
                    if (!AlfaGui.ShowWarningYesNo("Would you like to replace the monitor item definition?"))
                        return;

                    AlfaStateMonitorItemDef newitemdef = new AlfaStateMonitorItemDef();
                    newitemdef.ReadXml(xmlReader);

                    // The old item must still be in monitordef.Items so that the index is valid.
                    // Removing and inserting at the same index keeps the new item in the old
                    // item's position, so its order among its siblings stays the same.
                    int index = monitordef.Items.IndexOf(monitoritemdef);
                    monitordef.Items.RemoveAt(index);
                    monitordef.Items.Insert(index, newitemdef);

                    // The node's Tag is pointed at the new object so that later actions on this
                    // node work on the replacement and not on the removed instance.
                    aNode.Tag = newitemdef;
                    // The parent monitor node is rescanned, not just this node, because the
                    // parent's Items list has changed.
                    RescanMonitorNode(parent);
                    SetChanges(monitordef);
                    return;
                }
            }
        }

        // This is reached only when the reader runs out of input without finding a MonitorItem
        // element.
        AlfaGui.ShowError(Tr.Translate("Clipboard does not contain a monitor item definition."));
    }

    /// <summary>
    /// Adds a pasted class settings definition as a new entry under the class settings root. aNode
    /// is not read.
    /// </summary>
    private void PasteInClassSettingsRoot(XmlReader xmlReader, TreeNode aNode)
    {
        AlfaViewManager viewmanager = VM;

        while (xmlReader.Read())
        {
            if (xmlReader.NodeType == XmlNodeType.Element)
            {
                if (xmlReader.Name == "AlfaClassSettings")
                {
                    AlfaClassSettings classsettings = new AlfaClassSettings();
                    classsettings.ReadXml(xmlReader);
                    // The pasted copy is marked as newly created, so it does not carry over the
                    // creation tech info of the source it was copied from.
                    classsettings.TechInfo.ChangeTechInfoAsCreated();
                    // A clash with an existing name gets a unique variant from the view manager.
                    // This is done before the add, so the uniqueness check runs against the
                    // entries that already exist.
                    classsettings.Name = viewmanager.GetClassSettingsUniqueName(classsettings.Name);
                    // The copy never becomes the default, even when the copied settings were the
                    // default.
                    classsettings.IsDefault = false;
                    viewmanager.ClassSettingsArray.Add(classsettings);
                    // The array is re-sorted right after the add, so the new entry takes its
                    // sorted place before the tree is built.
                    viewmanager.ClassSettingsArray.Sort();

                    // In design light mode the pasted copy is forced to read-only and visible,
                    // whatever the XML held.
                    if (IsDesignLightMode)
                    {
                        classsettings.Accessibility = AlfaAccessibility.ReadOnly;
                        classsettings.Visibility = Visibility.Visible;
                    }

                    SetChanges(classsettings);

                    // The new settings get their own subtree. The selected root node is not
                    // rebuilt by this method.
                    CreateClassSettingsTree(classsettings);
                    return;
                }
            }
        }

        AlfaGui.ShowError(Tr.Translate("Clipboard does not contain an object view definition."));
    }

    /// <summary>
    /// Overwrites the selected class settings definition with pasted content. Its identity and
    /// access fields stay as they were.
    /// </summary>
    private void PasteInClassSettings(XmlReader xmlReader, TreeNode aNode)
    {
        AlfaClassSettings curClassSettings = (AlfaClassSettings)aNode.Tag;

        // The name, default flag, accessibility, visibility, tech info and class name are captured
        // before ReadXml so they can be put back after it. Only the other settings come from the
        // XML.
        string name = curClassSettings.Name;
        bool isdefault = curClassSettings.IsDefault;
        AlfaAccessibility accessibility = curClassSettings.Accessibility;
        Visibility visibility = curClassSettings.Visibility;
        // This keeps the reference to the existing tech info object. After the paste the same
        // object is put back and marked as changed.
        IxviDexInfo tinfo = curClassSettings.TechInfo;
        string shownclassname = curClassSettings.ClassName;

        while (xmlReader.Read())
        {
            if (xmlReader.NodeType == XmlNodeType.Element)
            {
                if (xmlReader.Name == "AlfaClassSettings")
                {
                    if (!AlfaGui.ShowWarningYesNo("Would you like to replace the class settings definition?"))
                        return;

                    // A paste is only allowed into settings for the class whose settings were
                    // copied last, which is stored in PreviousCopiedClassName. For example,
                    // settings copied from class "Order" cannot be pasted into settings shown for
                    // "Customer". This check runs after the user has already confirmed.
                    if (shownclassname != PreviousCopiedClassName)
                    {
                        AlfaGui.ShowInfo(Tr.Translate(AlfaInfo.AlfaCanNotDisplayTheDefinitionWhenYouPasteItInAClassSettingsDefinitionWithAnotherClassName.GetDescription()));
                        return;
                    }

                    // ReadXml fills the existing object in place, so every other holder of this
                    // instance sees the pasted content.
                    curClassSettings.ReadXml(xmlReader);
                    // The captured values are restored here. As an example, a default settings
                    // entry named "Main" stays "Main" and stays the default after the paste.
                    curClassSettings.Name = name;
                    curClassSettings.IsDefault = isdefault;
                    curClassSettings.Accessibility = accessibility;
                    curClassSettings.Visibility = visibility;
                    curClassSettings.TechInfo = tinfo;
                    curClassSettings.TechInfo.ChangeTechInfo();
                    SetChanges(curClassSettings);
                    // Only this node is rebuilt from the updated settings. Its Tag is the same
                    // instance, so no rescan of the root is needed.
                    BuildClassSettingsNode(aNode, curClassSettings);
                    return;
                }
            }
        }

        AlfaGui.ShowError(Tr.Translate("Clipboard does not contain a class settings definition."));
    }

    /// <summary>
    /// Adds a pasted view scheme as a new entry under the view scheme root. It works like the class
    /// settings root paste, but the unique name is set before the tech info is marked as created.
    /// </summary>
    private void PasteInViewSchemeRoot(XmlReader xmlReader, TreeNode aNode)
    {
        AlfaViewManager viewmanager = VM;

        while (xmlReader.Read())
        {
            if (xmlReader.NodeType == XmlNodeType.Element)
            {
                if (xmlReader.Name == "AlfaViewScheme")
                {
                    AlfaViewScheme viewscheme = new AlfaViewScheme();
                    viewscheme.ReadXml(xmlReader);
                    viewscheme.Name = viewmanager.GetViewSchemeUniqueName(viewscheme.Name);
                    viewscheme.TechInfo.ChangeTechInfoAsCreated();
                    viewmanager.ViewSchemes.Add(viewscheme);
                    // The list is sorted after the add so that the tree built next shows the new
                    // scheme in sorted order.
                    viewmanager.ViewSchemes.Sort();

                    if (IsDesignLightMode)
                    {
                        viewscheme.Accessibility = AlfaAccessibility.ReadOnly;
                        viewscheme.Visibility = Visibility.Visible;
                    }

                    SetChanges(viewscheme);

                    CreateViewSchemesTree(viewscheme);
                    return;
                }
            }
        }

        AlfaGui.ShowError(Tr.Translate("Clipboard does not contain an object view definition."));
    }

    /// <summary>
    /// Overwrites the selected view scheme with pasted content. Its name and tech info stay as they
    /// were.
    /// </summary>
    private void PasteInViewScheme(XmlReader xmlReader, TreeNode aNode)
    {
        AlfaViewScheme curViewScheme = (AlfaViewScheme)aNode.Tag;
        string name = curViewScheme.Name;

        // A new IxviDexInfo is built from the current tech info before ReadXml runs. Whatever
        // ReadXml leaves in TechInfo is then replaced by this snapshot and marked as changed.
        IxviDexInfo tinfo = new IxviDexInfo(curViewScheme.TechInfo);

        while (xmlReader.Read())
        {
            if (xmlReader.NodeType == XmlNodeType.Element)
            {
                if (xmlReader.Name == "AlfaViewScheme")
                {
                    if (!AlfaGui.ShowWarningYesNo("Would you like to replace the view scheme definition?"))
                        return;

                    curViewScheme.ReadXml(xmlReader);
                    curViewScheme.Name = name;

                    curViewScheme.TechInfo = tinfo;
                    curViewScheme.TechInfo.ChangeTechInfo();

                    // Accessibility and visibility are not restored from the old scheme. Outside
                    // design light mode they keep whatever values ReadXml set.
                    if (IsDesignLightMode)
                    {
                        curViewScheme.Accessibility = AlfaAccessibility.ReadOnly;
                        curViewScheme.Visibility = Visibility.Visible;
                    }

                    SetChanges(curViewScheme);

                    // The tree is rebuilt for this scheme through the same routine used when a
                    // scheme is added at the root.
                    CreateViewSchemesTree(curViewScheme);
                    return;
                }
            }
        }

        AlfaGui.ShowError(Tr.Translate("Clipboard does not contain a view scheme definition."));
    }

    /// <summary>
    /// One handler covers two cases. Pasting on the style root creates a new GUI scheme, and
    /// pasting on a scheme node overwrites that scheme.
    /// </summary>
    private void PasteInStyleObject(XmlReader xmlReader, TreeNode aNode)
    {
        _ = VM;

        AlfaGuiScheme? scheme = null;

        // foldervalue records whether the target is the style root. It decides whether a new
        // scheme is built, which access fields are kept, and whether the scheme is added to
        // VM.GuiSchemes.
        bool foldervalue = aNode == styleRoot;

        if (foldervalue)
        {
            // At the root a fresh scheme with a generated name is created. The name, default flag
            // and tech info captured below therefore come from this new object, not from the XML.
            scheme = new AlfaGuiScheme(AlfaGuiScheme.GetNewName());
        }
        else
        {
            scheme = (AlfaGuiScheme)aNode.Tag;
        }

        string name = scheme.Name;
        bool defvalue = scheme.Default;
        var accessibility = scheme.Accessibility;
        var visibility = scheme.Visibility;
        // A snapshot of the tech info is taken before ReadXml, so the pasted content cannot change
        // it.
        var tinfo = new IxviDexInfo(scheme.TechInfo);
        // read becomes true as soon as an AlfaGuiScheme element is seen, even when the user
        // declines to replace. Declining therefore ends the loop without showing the "not found"
        // error.
        bool read = false;

        while (xmlReader.Read())
        {
            if (xmlReader.NodeType == XmlNodeType.Element)
            {
                if (xmlReader.Name == "AlfaGuiScheme")
                {
                    // Pasting on the root creates a scheme instead of replacing one, so no
                    // confirmation is asked there.
                    if (aNode == styleRoot || AlfaGui.ShowWarningYesNo("Would you like to replace the GUI scheme definition?"))
                    {
                        scheme.ReadXml(xmlReader);

                        scheme.Name = name;
                        scheme.Default = defvalue;
                        scheme.TechInfo = tinfo;
                        scheme.TechInfo.ChangeTechInfo();

                        // A new scheme keeps the pasted accessibility and visibility unless design
                        // light mode forces read-only and visible. A replaced scheme gets back its
                        // own earlier values.
                        if (foldervalue)
                        {
                            if (IsDesignLightMode)
                            {
                                scheme.Accessibility = AlfaAccessibility.ReadOnly;
                                scheme.Visibility = Visibility.Visible;
                            }
                        }
                        else
                        {
                            scheme.Accessibility = accessibility;
                            scheme.Visibility = visibility;
                        }

                        SetChanges(scheme);

                        // Only a new scheme is added to the manager and given a node. For a
                        // replacement the node already exists and is just selected again.
                        if (foldervalue)
                        {
                            VM.GuiSchemes.Add(scheme);
                            CreateGuiSchemeNode(scheme, scheme);
                        }
                        else
                        {
                            SelectedNode = aNode;
                        }
                    }
                    read = true;
                }

                // The loop stops after the first AlfaGuiScheme element, so any later schemes in
                // the XML are ignored.
                if (read)
                    break;
            }
        }

        // The error is shown only when the input held no AlfaGuiScheme element at all.
        if (!read)
            AlfaGui.ShowError(Tr.Translate("The clipboard does not contain a GUI scheme definition."));
    }

    /// <summary>
    /// Adds a pasted object view under the root and places it in the group passed in by the caller,
    /// replacing any group read from the XML.
    /// </summary>
    private void PasteInObjectViewRoot(XmlReader xmlReader, TreeNode aNode, string aGroup)
    {
        AlfaViewManager viewmanager = VM;

        while (xmlReader.Read())
        {
            if (xmlReader.NodeType == XmlNodeType.Element)
            {
                if (xmlReader.Name == "AlfaObjectView")
                {
                    AlfaObjectViewDef objectview = new AlfaObjectViewDef();
                    objectview.ReadXml(xmlReader);
                    objectview.Name = viewmanager.GetObjectViewUniqueName(objectview.Name);
                    // The group is set from aGroup after ReadXml, so the group in the pasted data
                    // is not used.
                    objectview.Group = aGroup;
                    objectview.TechInfo.ChangeTechInfoAsCreated();
                    viewmanager.ObjectViews.Add(objectview);
                    viewmanager.ObjectViews.Sort();

                    SetChanges(objectview);

                    // The object view tree is rescanned with the new view passed in, so the
                    // refresh covers the newly added definition.
                    RescanObjectViews(objectview);
                    return;
                }
            }
        }

        AlfaGui.ShowError(Tr.Translate("Clipboard does not contain an object view definition."));
    }

    /// <summary>
    /// Adds a pasted widget under the widgets root with a unique name. Unlike the other root
    /// pastes, a missing widget element shows a warning, not an error.
    /// </summary>
    private void PasteInWidgetsRoot(XmlReader xmlReader, TreeNode aNode)
    {
        AlfaViewManager viewmanager = VM;

        while (xmlReader.Read())
        {
            if (xmlReader.NodeType == XmlNodeType.Element)
            {
                if (xmlReader.Name == "AlfaWidget")
                {
                    AlfaWidget widget = new AlfaWidget();
                    widget.ReadXml(xmlReader);
                    widget.Name = viewmanager.GetWidgetUniqueName(widget.Name);
                    widget.TechInfo.ChangeTechInfoAsCreated();
                    viewmanager.Widgets.Add(widget);
                    viewmanager.Widgets.Sort();

                    SetChanges(widget);

                    RescanWidgets(widget);
                    return;
                }
            }
        }

        AlfaGui.ShowWarning(Tr.Translate("Clipboard does not contain a widget definition."));
    }

    /// <summary>
    /// Overwrites the selected widget with pasted content after the user confirms. Its name and
    /// tech info stay as they were.
    /// </summary>
    private void PasteInWidget(XmlReader xmlReader, TreeNode aNode)
    {
        _ = VM;

        AlfaWidget widget = (AlfaWidget)aNode.Tag;

        while (xmlReader.Read())
        {
            if (xmlReader.NodeType == XmlNodeType.Element)
            {
                if (xmlReader.Name == "AlfaWidget")
                {
                    if (!AlfaGui.ShowWarningYesNo("Would you like to replace the widget definition?"))
                        return;

                    // The name and tech info are read only after confirmation and just before
                    // ReadXml. The same tech info object is put back afterwards and marked as
                    // changed.
                    string name = widget.Name;
                    var tinfo = widget.TechInfo;
                    widget.ReadXml(xmlReader);

                    widget.Name = name;
                    widget.TechInfo = tinfo;
                    widget.TechInfo.ChangeTechInfo();

                    if (IsDesignLightMode)
                    {
                        widget.Accessibility = AlfaAccessibility.ReadOnly;
                        widget.Visibility = Visibility.Visible;
                    }

                    SetChanges(widget);

                    RescanWidgets(widget);
                    return;
                }
            }
        }

        AlfaGui.ShowWarning(Tr.Translate("The clipboard does not contain a widget definition."));
    }

    /// <summary>
    /// Overwrites the selected condition with a pasted Condition element. Its name and tech info
    /// stay as they were.
    /// </summary>
    private void PasteInCondition(XmlReader xmlReader, TreeNode aNode)
    {
        _ = VM;

        AlfaConditionDef condition = (AlfaConditionDef)aNode.Tag;
        _ = aNode.Parent;

        string name = condition.Name;
        // The tech info is copied before reading, so it survives ReadXml and is then marked as
        // changed.
        IxviDexInfo tinfo = new IxviDexInfo(condition.TechInfo);

        while (xmlReader.Read())
        {
            if (xmlReader.NodeType == XmlNodeType.Element)
            {
                if (xmlReader.Name == "Condition")
                {
                    if (!AlfaGui.ShowWarningYesNo(Tr.Translate(AlfaInfo.ThisWillReplaceTheConditionInformationUsedOrAttached.GetDescription())))
                        return;

                    condition.ReadXml(xmlReader);
                    condition.Name = name;
                    condition.TechInfo = tinfo;
                    condition.TechInfo.ChangeTechInfo();

                    if (IsDesignLightMode)
                    {
                        condition.Accessibility = AlfaAccessibility.ReadOnly;
                        condition.Visibility = Visibility.Visible;
                    }

                    SetChanges(condition);

                    // The property grid is refreshed for this node so it shows the replaced
                    // condition values. The tree itself is not rescanned.
                    SetPropertyGridObject(aNode);
                    return;
                }
            }
        }

        AlfaGui.ShowError("The clipboard does not contain a condition definition.");
    }

    /// <summary>
    /// Unlike most root pastes, this one keeps reading after a match and adds every Condition
    /// element in the input, each with its own unique name.
    /// </summary>
    private void PasteInConditionsRoot(XmlReader xmlReader)
    {
        // This flag records whether at least one condition was added. The tree is rescanned once
        // after the loop, and the error is shown only when the flag is still false.
        bool containsconnasdition = false;
        AlfaViewManager viewmanager = VM;

        while (xmlReader.Read())
        {
            if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name == "Condition")
            {
                var condition = new AlfaConditionDef();
                condition.ReadXml(xmlReader);
                // The unique name is worked out against Conditions as it stands at this point.
                // Conditions pasted earlier in the same run are already in the list, so two pasted
                // items with the same name still end up with different names.
                condition.Name = viewmanager.Conditions.GetUniqueName(condition.Name);
                condition.TechInfo.ChangeTechInfoAsCreated();

                if (IsDesignLightMode)
                {
                    condition.Accessibility = AlfaAccessibility.ReadOnly;
                    condition.Visibility = Visibility.Visible;
                }

                viewmanager.Conditions.Add(condition);

                SetChanges(condition);
                containsconnasdition = true;
            }
        }

        if (containsconnasdition)
        {
            // One rescan of the conditions root refreshes the tree for every added condition
            // together.
            RescanConditions(conditionRoot);
        }
        else
        {
            AlfaGui.ShowError(Tr.Translate("The clipboard does not contain a condition definition."));
        }
    }

    /// <summary>
    /// Overwrites the selected action definition with a pasted AlfaActionDef element. Its name and
    /// tech info stay as they were.
    /// </summary>
    private void PasteInAction(XmlReader xmlReader, TreeNode aNode)
    {
        // The node's tag is expected to be a TorlafenActionDef. Its name and tech info are read
        // straight away.
        AlfaActionDef? action = aNode.Tag as AlfaActionDef;
        TreeNode _ = aNode.Parent;

        string name = action.Name;
        // The tech info is copied before ReadXml so the action keeps its own history and only gets
        // marked as changed.
        IxviDexInfo tinfo = new IxviDexInfo(action.TechInfo);

        while (xmlReader.Read())
        {
            if (xmlReader.NodeType == XmlNodeType.Element)
            {
                if (xmlReader.Name == "AlfaActionDef")
                {
                    // The confirmation text reuses the same shared message as the condition,
                    // guided data view and categorized item replacements.
                    if (!AlfaGui.ShowWarningYesNo(Tr.Translate(AlfaInfo.ThisWillReplaceTheConditionInformationUsedOrAttached.GetDescription())))
                        return;

                    action.ReadXml(xmlReader);
                    action.Name = name;
                    action.TechInfo = tinfo;
                    action.TechInfo.ChangeTechInfo();

                    if (IsDesignLightMode)
                    {
                        action.Accessibility = AlfaAccessibility.ReadOnly;
                        action.Visibility = Visibility.Visible;
                    }

                    SetChanges(action);

                    // Only the property grid is refreshed, because the node keeps the same action
                    // instance in its Tag.
                    SetPropertyGridObject(aNode);
                    return;
                }
            }
        }

        AlfaGui.ShowError("The clipboard does not contain any action definitions.");
    }

    /// <summary>
    /// Every TorlafenActionDef element in the clipboard is added, each with a unique name. The tree
    /// is rescanned once after the loop.
    /// </summary>
    private void PasteInActionRoot(XmlReader xmlReader)
    {
        bool containsactions = false;

        while (xmlReader.Read())
        {
            if (xmlReader.NodeType == XmlNodeType.Element)
            {
                if (xmlReader.Name == "AlfaActionDef")
                {
                    var action = new AlfaActionDef();
                    action.ReadXml(xmlReader);
                    // VM is read for each element, so each unique name is checked against the
                    // actions added earlier in the loop.
                    action.Name = VM.Actions.GetUniqueName(action.Name);
                    action.TechInfo.ChangeTechInfoAsCreated();

                    if (IsDesignLightMode)
                    {
                        action.Accessibility = AlfaAccessibility.ReadOnly;
                        action.Visibility = Visibility.Visible;
                    }

                    VM.Actions.Add(action);
                    SetChanges(action);
                    containsactions = true;
                }
            }
        }

        if (containsactions)
        {
            // One rescan of the actions root is done after the loop and covers every action added.
            RescanActions(actionRoot);
        }
        else
        {
            AlfaGui.ShowError(Tr.Translate("The clipboard does not contain any action definitions."));
        }
    }

    /// <summary>
    /// Adds a pasted guided data view under the root with a unique name, and puts it in the group
    /// given by the caller rather than the one in the XML.
    /// </summary>
    private void PasteInGuidedDataViewRoot(XmlReader xmlReader, TreeNode aNode, string aGroup)
    {
        AlfaViewManager viewmanager = VM;

        while (xmlReader.Read())
        {
            if (xmlReader.NodeType == XmlNodeType.Element)
            {
                if (xmlReader.Name == "GuidedDataView")
                {
                    GuidedDataViewDef guidedDataView = new GuidedDataViewDef();
                    guidedDataView.ReadXml(xmlReader);
                    guidedDataView.Name = viewmanager.GetGuidedDataViewUniqueName(guidedDataView.Name);
                    guidedDataView.Group = aGroup;
                    guidedDataView.TechInfo.ChangeTechInfoAsCreated();
                    viewmanager.GuidedDataViews.Add(guidedDataView);
                    viewmanager.GuidedDataViews.Sort();

                    SetChanges(guidedDataView);

                    RescanGuidedDataViews(guidedDataView);
                    return;
                }
            }
        }

        AlfaGui.ShowError(Tr.Translate("Clipboard does not contain an object view definition."));
    }

    /// <summary>
    /// Handles two kinds of paste on a guided data view node. A GuidedDataView element replaces the
    /// whole definition, and an AlfaViewEntry element is added as an entry through PasteViewEntry.
    /// </summary>
    private void PasteInGuidedDataView(XmlReader xmlReader, TreeNode aNode)
    {
        GuidedDataViewDef curView = (GuidedDataViewDef)aNode.Tag;
        TreeNode _ = aNode.Parent;
        string name = curView.Name;
        // The tech info snapshot is taken before the loop and put back after ReadXml, then marked
        // as changed.
        IxviDexInfo tinfo = new IxviDexInfo(curView.TechInfo);

        while (xmlReader.Read())
        {
            if (xmlReader.NodeType == XmlNodeType.Element)
            {
                if (xmlReader.Name == "GuidedDataView")
                {
                    if (!AlfaGui.ShowWarningYesNo(Tr.Translate(AlfaInfo.ThisWillReplaceTheConditionInformationUsedOrAttached.GetDescription())))
                        return;

                    curView.ReadXml(xmlReader);
                    curView.Name = name;
                    curView.TechInfo = tinfo;
                    curView.TechInfo.ChangeTechInfo();

                    if (IsDesignLightMode)
                    {
                        curView.Accessibility = AlfaAccessibility.ReadOnly;
                        curView.Visibility = Visibility.Visible;
                    }

                    SetChanges(curView);

                    // The selection is cleared while this node is rebuilt and set back to aNode
                    // afterwards. BeginUpdate and EndUpdate bracket the whole rebuild.
                    BeginUpdate();
                    SelectedNode = null;
                    RescanGuidedDataViewNode(aNode, null);
                    SelectedNode = aNode;
                    EndUpdate();
                    return;
                }
                else if (xmlReader.Name == "AlfaViewEntry")
                {
                    AlfaViewEntry entry = new AlfaViewEntry();
                    entry.ReadXml(xmlReader);
                    PasteViewEntry(entry, aNode);
                    return;
                }
            }
        }

        AlfaGui.ShowError("The clipboard does not contain Object View definition.");
    }

    /// <summary>
    /// Adds a pasted categorized visual item under the root with a unique name. It is sorted into
    /// CategorizedVisualItems before the tree is rescanned.
    /// </summary>
    private void PasteInCategorizedVisualItemRoot(XmlReader xmlReader, TreeNode aNode)
    {
        AlfaViewManager viewmanager = VM;

        while (xmlReader.Read())
        {
            if (xmlReader.NodeType == XmlNodeType.Element)
            {
                if (xmlReader.Name == "CategorizedVisualItem")
                {
                    CategorizedVisualItem categorizedVisualItem = new CategorizedVisualItem();
                    categorizedVisualItem.ReadXml(xmlReader);
                    categorizedVisualItem.Name = viewmanager.GetCategorizedVisualItemUniqueName(categorizedVisualItem.Name);
                    categorizedVisualItem.TechInfo.ChangeTechInfoAsCreated();
                    viewmanager.CategorizedVisualItems.Add(categorizedVisualItem);
                    viewmanager.CategorizedVisualItems.Sort();

                    SetChanges(categorizedVisualItem);

                    RescanCategorizedVisualItems(categorizedVisualItem);
                    return;
                }
            }
        }

        AlfaGui.ShowError(Tr.Translate("Clipboard does not contain an object view definition."));
    }

    /// <summary>
    /// Does the same as the guided data view paste for a categorized visual item. The whole item is
    /// replaced after confirmation, or a pasted AlfaViewEntry is added as an entry.
    /// </summary>
    private void PasteInCategorizedVisualItem(XmlReader xmlReader, TreeNode aNode)
    {
        CategorizedVisualItem curView = (CategorizedVisualItem)aNode.Tag;
        TreeNode _ = aNode.Parent;
        string name = curView.Name;
        IxviDexInfo tinfo = new IxviDexInfo(curView.TechInfo);

        while (xmlReader.Read())
        {
            if (xmlReader.NodeType == XmlNodeType.Element)
            {
                if (xmlReader.Name == "CategorizedVisualItem")
                {
                    if (!AlfaGui.ShowWarningYesNo(Tr.Translate(AlfaInfo.ThisWillReplaceTheConditionInformationUsedOrAttached.GetDescription())))
                        return;

                    curView.ReadXml(xmlReader);
                    curView.Name = name;
                    curView.TechInfo = tinfo;
                    curView.TechInfo.ChangeTechInfo();

                    if (IsDesignLightMode)
                    {
                        curView.Accessibility = AlfaAccessibility.ReadOnly;
                        curView.Visibility = Visibility.Visible;
                    }

                    SetChanges(curView);

                    // The node is rebuilt with the selection cleared and then restored to aNode,
                    // inside a single BeginUpdate/EndUpdate pair.
                    BeginUpdate();
                    SelectedNode = null;
                    RescanCategorizedVisualItemNode(aNode, null);
                    SelectedNode = aNode;
                    EndUpdate();
                    return;
                }
                else if (xmlReader.Name == "AlfaViewEntry")
                {
                    AlfaViewEntry entry = new AlfaViewEntry();
                    entry.ReadXml(xmlReader);
                    PasteViewEntry(entry, aNode);
                    return;
                }
            }
        }

        AlfaGui.ShowError("The clipboard does not contain Object View definition.");
    }

    /// <summary>
    /// Accepts several element kinds on an object view node, and the first recognized element
    /// decides what happens. These are a whole object view, a workspace, a view entry, a cockpit or
    /// a button.
    /// </summary>
    private void PasteInObjectView(XmlReader xmlReader, TreeNode aNode)
    {
        AlfaObjectViewDef curView = (AlfaObjectViewDef)aNode.Tag;
        TreeNode _ = aNode.Parent;
        string name = curView.Name;
        IxviDexInfo tinfo = new IxviDexInfo(curView.TechInfo);

        while (xmlReader.Read())
        {
            if (xmlReader.NodeType == XmlNodeType.Element)
            {
                // The object view is replaced in place with no confirmation. Its name and tech
                // info snapshot are restored after ReadXml.
                if (xmlReader.Name == "AlfaObjectView")
                {
                    curView.ReadXml(xmlReader);
                    curView.Name = name;
                    curView.TechInfo = tinfo;
                    curView.TechInfo.ChangeTechInfo();

                    if (IsDesignLightMode)
                    {
                        curView.Accessibility = AlfaAccessibility.ReadOnly;
                        curView.Visibility = Visibility.Visible;
                    }

                    SetChanges(curView);

                    RescanContentAreaNode(aNode, curView);
                    return;
                }
                else if (xmlReader.Name == "AlfaWorkSpace")
                {
                    AlfaWorkSpaceDef work = new AlfaWorkSpaceDef();
                    work.ReadXml(xmlReader);
                    // The entry created below refers to the workspace by name. The unique name has
                    // to be set first so that the entry points at the name actually stored in
                    // WorkSpaces.
                    work.Name = VM.GetWorkSpaceUniqueName(work.Name);
                    work.TechInfo.ChangeTechInfoAsCreated();
                    VM.WorkSpaces.Add(work);
                    // The workspace and the object view each get their own SetChanges call,
                    // because both definitions change.
                    SetChanges(work);

                    // Only Type and Name are set on the new entry. Every other entry field keeps
                    // its default value.
                    AlfaViewEntry entry = new AlfaViewEntry();
                    entry.Type = AlfaViewEntry.Types.Workspace;
                    entry.Name = work.Name;
                    curView.Entries.Add(entry);

                    SetChanges(curView);

                    RescanContentAreaNode(aNode, curView);
                    return;
                }
                else if (xmlReader.Name == "AlfaViewEntry")
                {
                    AlfaViewEntry entry = new AlfaViewEntry();
                    entry.ReadXml(xmlReader);
                    PasteViewEntry(entry, aNode);
                    return;
                }
                else if (xmlReader.Name == "AlfaObjectCockpit")
                {
                    AlfaObjectCockpitDef obj = new AlfaObjectCockpitDef();
                    obj.ReadXml(xmlReader);

                    if (curView.ClassName != obj.ClassName)
                    {
                        AlfaGui.ShowError(Tr.Translate("The cockpit and the object view are defined for different classes."));
                        return;
                    }
                    else
                    {
                        // The cockpit's name comes from the object view's unique cockpit name, so
                        // any name in the XML is dropped.
                        obj.Name = curView.GetUniqueCockpitName();
                        curView.Cockpits.Add(obj);
                        SetChanges(curView);
                        // Only a new cockpit node is created under aNode. The rest of the content
                        // area is not rescanned.
                        CreateObjectCockpitNode(aNode, obj, obj);
                    }

                    return;
                }
                else if (xmlReader.Name == "Button")
                {
                    AlfaButton b = new AlfaButton();
                    b.ReadXml(xmlReader);
                    curView.Buttons.Add(b);
                    SetChanges(curView);
                    RescanContentAreaNode(aNode, curView);
                    return;
                }
            }
        }

        // This is shown when none of the five element names appears anywhere in the input.
        AlfaGui.ShowError("The clipboard does not contain Object View definition.");
    }
}
