/*
 * Pastes clipboard XML into the presentation-model design tree and deletes workspaces, graphic
 * views, widgets and editor views from the view manager. The paste methods scan the XmlReader for
 * a matching element, read it into a model object, record it with SetChanges, and then rebuild the
 * affected tree nodes between BeginUpdate and EndUpdate. The delete methods remove the object from
 * the view manager's list and object store, then delete by an AlfaViewEntry of the matching type.
 * RemoveNodes prunes every tree node tagged with an equal entry. If the reader ends without a
 * matching element, the paste methods show an error.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;
using QuanoLix;
using QuanoLix.Widgets;
using AlfaCore;
using BellaTra;
using ZendeLin;

namespace AlfaDesign;

public partial class PresentationModelTreeManager : DesignTreeManager
{
    /// <summary>
    /// Adds only the first VisualizationItem element as a new item in aGroup, because the method
    /// returns right after handling it.
    /// </summary>
    private void PasteInVisualizationItemRoot(XmlReader xmlReader, TreeNode aNode, string aGroup)
    {
        var viewManager = VM;

        while (xmlReader.Read())
        {
            if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name == "VisualizationItem")
            {
                var vizItem = new VisualizationItem();
                vizItem.ReadXml(xmlReader);
                // Passes the pasted name through GetVisualizationItemUniqueName so it doesn't
                // collide with an item already in the view manager, such as the copy source.
                vizItem.Name = viewManager.GetVisualizationItemUniqueName(vizItem.Name);
                vizItem.Group = aGroup;
                vizItem.TechInfo.ChangeTechInfoAsCreated(false);
                viewManager.VisualizationItems.Add(vizItem);
                // Sorting after every add keeps VisualizationItems ordered for later lookups and
                // display.
                viewManager.VisualizationItems.Sort();

                // In design light mode, a pasted item is always forced to protected and visible,
                // whatever the XML said.
                if (IsDesignLightMode)
                {
                    vizItem.Accessibility = AlfaAccessibility.Protected;
                    vizItem.Visibility = Visibility.Visible;
                }

                SetChanges(vizItem);
                // Bracketing node creation with BeginUpdate and EndUpdate means the tree is
                // updated once, not per node.
                BeginUpdate();
                CreateVisualizationItemNode(aNode, vizItem, vizItem);
                EndUpdate();
                return;
            }
        }

        // Reached only when the reader runs out without finding a VisualizationItem element.
        AlfaGui.ShowError(Tr.Translate("Clipboard does not contain a visualization item definition."));
    }

    /// <summary>
    /// Inserts or overwrites each AlfaViewEntry from the clipboard in the class settings tagged on
    /// aNode's parent, then rebuilds aNode's children.
    /// </summary>
    private void PasteInSystemRepoClassSettingsNode(XmlReader xmlReader, TreeNode aNode)
    {
        var currentClassSettings = aNode.Parent.Tag as AlfaClassSettings;

        var changes = false;

        var grNode = aNode;
        while (xmlReader.Read())
        {
            if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name == "AlfaViewEntry")
            {
                var definition = new AlfaViewEntry();
                definition.ReadXml(xmlReader);

                // check if it belongs by the class
                if (definition.ClassName != currentClassSettings.ClassName)
                {
                    AlfaGui.ShowInfo(Tr.Translate(AlfaInfo.AlfaDesignTree_WarningInfoheritanceClass.GetDescription()));
                    return;
                }

                if (definition.Type == AlfaViewEntry.Types.CDFUSER)
                {
                    AlfaGui.ShowInfo(Tr.Translate(AlfaInfo.AlfaDesignTree_WarningInfoheritanceCDF.GetDescription()));
                    return;
                }

                // find if there is an entry with same name in the class settings
                // if true, the existing entry is overwritten by the pasted one
                // otherwise a new entry is created
                var classDef = currentClassSettings.SystemContentRepoItems.Find(c => c.Name == definition.Name);
                if (classDef == null)
                {
                    classDef = new AlfaViewEntry();
                    currentClassSettings.SystemContentRepoItems.Add(classDef);
                }

                // ClassName is used only by the check above, and it is cleared before the copy
                // into the stored entry.
                definition.ClassName = null;
                definition.CopyTo(classDef);
                changes = true;
            }
        }

        if (changes)
        {
            SetChanges(currentClassSettings);
            BeginUpdate();
            // All child nodes are cleared and recreated from the full list, so overwritten entries
            // show their new data and new entries appear.
            grNode.Nodes.Clear();
            currentClassSettings.SystemContentRepoItems.ForEach(s => CreateClassSystemContentRepoItemsNode(grNode, s, aNode));
            EndUpdate();
            SelectedNode = grNode;
        }
        else
        {
            AlfaGui.ShowError(Tr.Translate("Clipboard does not contain a content repository entry definition."));
        }
    }

    /// <summary>
    /// Replaces the definition of the item tagged on aNode in place, after confirmation, keeping
    /// its current name and tech info.
    /// </summary>
    private void PasteInVisualizationItem(XmlReader xmlReader, TreeNode aNode)
    {
        var vizItem = (VisualizationItem)aNode.Tag;
        var currentName = vizItem.Name;
        // The copy is taken before ReadXml so the restore below uses the values the item had
        // before the paste.
        var currentTechInfo = new IxviDexInfo(vizItem.TechInfo);

        while (xmlReader.Read())
        {
            if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name == "VisualizationItem")
            {
                // Declining returns silently, without the error shown at the end.
                if (!AlfaGui.ShowWarningYesNo(Tr.Translate("Would you like to replace the visualization item definition?")))
                    return;

                vizItem.ReadXml(xmlReader);
                vizItem.Name = currentName;
                vizItem.TechInfo = currentTechInfo;
                vizItem.TechInfo.ChangeTechInfo();

                if (IsDesignLightMode)
                {
                    vizItem.Accessibility = AlfaAccessibility.Protected;
                    vizItem.Visibility = Visibility.Visible;
                }

                SetChanges(vizItem);
                BuildVisualizationItemNode(aNode, vizItem, vizItem);
                return;
            }
        }

        AlfaGui.ShowError(Tr.Translate("Clipboard does not contain a visualization item definition."));
    }

    /// <summary>
    /// Does nothing if no node is selected or the selection has no workspace. Otherwise it prunes
    /// matching nodes under whichever of the three roots exist.
    /// </summary>
    private void CmDeleteWorkSpace(AlfaUniEntry anEntry)
    {
        if (SelectedNode == null)
            return;

        var anodo = SelectedNode;
        var viewManager = VM;

        var aws = GetWorkspace(anodo);

        if (aws == null)
            return; 

        viewManager.WorkSpaces.Remove(aws);
        viewManager.RemoveObject(aws);

        SetChanges(null);

        var viewEntry = new AlfaViewEntry(aws.Name, AlfaViewEntry.Types.WORKSPACE);
        viewManager.DeleteObjectByViewEntry(viewEntry);

        BeginUpdate();

        if ( explorersRoot != null ) RemoveNodes(explorersRoot, viewEntry);
        if ( applRoot != null ) RemoveNodes(applRoot, viewEntry);
        if ( _contentAreaRoot != null ) RemoveNodes(_contentAreaRoot, viewEntry);
        
        EndUpdate();
    }


    /// <summary>
    /// Only the explorers and content-area roots are pruned for views. The application root is left
    /// as it is.
    /// </summary>
    private void CmDeleteGraphicView(AlfaUniEntry anEntry)
    {
        if (SelectedNode == null)
            return;

        var viewManager = VM;
        var result = GetGraphicView(SelectedNode);

        viewManager.Views.Remove(result);
        viewManager.RemoveObject(result);

        SetChanges(null);

        var viewEntry = new AlfaViewEntry(result.Name, AlfaViewEntry.Types.VIEW);
        viewManager.DeleteObjectByViewEntry(viewEntry);

        BeginUpdate();

        RemoveNodes(explorersRoot, viewEntry);
        RemoveNodes(_contentAreaRoot, viewEntry);

        EndUpdate();
    }

    private void CmDeleteWidget(AlfaUniEntry anEntry)
    {
        if (SelectedNode == null)
            return;

        var viewManager = VM;
        var widget = SelectedNode.Tag as AlfaWidget;

        viewManager.Widgets.Remove(widget);
        viewManager.RemoveObject(widget);

        SetChanges(null);

        CmRemoveGraphicView(anEntry);
    }

    /// <summary>
    /// Works depth-first. A matching node is removed with its whole subtree and is not searched
    /// further. Children are walked backwards so a removal doesn't shift unvisited indices: for
    /// children A, B, C with B matching, it visits C, removes B, then visits A.
    /// </summary>
    private void RemoveNodes(TreeNode aNode, AlfaViewEntry anEntry)
    {
        if (aNode == null)
            return;

        if (aNode.Tag is AlfaViewEntry && aNode.Tag.Equals(anEntry))
            aNode.Remove();
        else 
            for (int i = aNode.Nodes.Count - 1; i >= 0; i--) 
                RemoveNodes(aNode.Nodes[i], anEntry);
    }

    /// <summary>
    /// An editor view is in either CustomEditors or EditViews, so it checks CustomEditors first to
    /// remove the view from the right list.
    /// </summary>
    private void CmDeleteEditorView(AlfaUniEntry anEntry)
    {
        if (SelectedNode == null)
            return;

        var viewManager = VM;
        var result = (AlfaViewDef)SelectedNode.Tag;

        if (viewManager.CustomEditors.Contains(result))
        {
            viewManager.CustomEditors.Remove(result);
        }
        else
        {
            viewManager.EditViews.Remove(result);
        }

        viewManager.RemoveObject(result);

        SetChanges(null);

        CmRemoveGraphicView(anEntry);
    }
}
