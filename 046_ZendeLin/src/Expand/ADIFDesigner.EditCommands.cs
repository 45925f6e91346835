/*
 * Implements the Delete, Cut, Copy and Paste commands of the ADIF designer's explorer tree, where
 * each node's Tag holds the scheme object it shows. Copy serialises the selected object, or every
 * scheme when the ADIF root is selected, into an XML document with an ADIF root element and keeps
 * it as a string in the shared ExpandManager.Clipboard. Paste reads that string back and picks a
 * PasteIn... handler from the Tag type of the selected node. Delete removes the object from its
 * owning collection, removes its node and then saves the affected scheme. Cut is a Copy followed
 * by a Delete, and the Delete runs only if the Copy put something on the clipboard.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using QuanoLix;
using AlfaCore;
using PrideRen;
using PrideRen.Expand;


namespace ZendeLin.Expand;

public partial class ADIFDesigner : ExpandDesigner
{
    /// <summary>
    /// Deletes the selected object from the model and from the tree. Each branch removes the object
    /// from the collection that owns it. In most branches the selection then moves to the parent
    /// before the node is removed. When a removal leaves a parent node with no children, that
    /// parent is removed too and the root is selected. At the end, the import scheme is saved if
    /// one is still set; otherwise the export scheme is saved if one is still set.
    /// </summary>
    private void CmDelete(PresentationEvent ev)
    {
        var vm = ms.ViewManager;
        try
        {
            var node = SelectedNode;
            if (node == null)
                return;
            var parent = node.Parent as AlfaExplNode;
            // Both schemes are resolved before anything is removed, while the node is still
            // attached to the tree. A branch sets one of them to null so that the final save does
            // not run for it.
            var importScheme = GetCurrentImportScheme(node);
            var exportScheme = GetCurrentExportScheme(node);
            if (node.Tag is AlfaCore.DatabaseTableUsageModel.DatabaseTableUsageEntry)
            {
                var entry = (AlfaCore.DatabaseTableUsageModel.DatabaseTableUsageEntry)(node.Tag);
                // Only manually added table usage entries can be deleted. Any other usage entry
                // falls through to the final save and nothing is removed.
                if (entry.IsManualEntry)
                {
                    var usage = parent.Tag as AlfaCore.DatabaseTableUsageModel.DatabaseTablesUsage;
                    if (usage == null)
                        return;
                    // The owning scheme sits two levels up: entry node, then usage node, then
                    // scheme node.
                    var scheme = parent.Parent?.Tag as ADIF_Scheme;
                    if (scheme == null)
                        return;
                    if (!usage.RemoveEntry(entry))
                        return;
                    SelectNode(parent);
                    node.Remove();
                    // This branch saves the owning scheme itself, so both scheme variables are
                    // cleared to skip the final save.
                    Save(scheme);
                    importScheme = null;
                    exportScheme = null;
                }
            }
            else if (node.Tag is ADIF_ImportScheme)
            {
                // The stored scheme is deleted by its Reference and the scheme is also removed
                // from the in-memory list. Clearing importScheme afterwards stops the final save
                // from writing the deleted scheme back.
                ADIF_SchemeManager.DeleteScheme(ms, importScheme.Reference);
                ms.ExpandManager.ADIFManager.Schemes.RemoveObject(importScheme);
                SelectNode(parent);
                node.Remove();
                if (parent != null && parent.Nodes.Count == 0)
                {
                    parent.Remove();
                    SelectNode(Explorer.RootNode);
                }

                importScheme = null;
            }
            else if (node.Tag is ADIF_ExportScheme)
            {
                ADIF_SchemeManager.DeleteScheme(ms, exportScheme.Reference);
                ms.ExpandManager.ADIFManager.Schemes.RemoveObject(exportScheme);
                SelectNode(parent);
                node.Remove();
                if (parent != null && parent.Nodes.Count == 0)
                {
                    parent.Remove();
                    SelectNode(Explorer.RootNode);
                }

                exportScheme = null;
            }
            else if (node.Tag is ADIF_ImportSet)
            {
                var importSet = (ADIF_ImportSet)node.Tag;
                // Without an owning import scheme the removal cannot be persisted, so the method
                // returns and leaves both model and tree unchanged.
                if (importScheme == null)
                    return;
                importScheme.Items.RemoveObject(importSet);
                SelectNode(parent);
                node.Remove();
                if (parent != null && parent.Nodes.Count == 0)
                {
                    parent.Remove();
                    SelectNode(Explorer.RootNode);
                }
            }
            else if (node.Tag is ADIF_ImportEntry)
            {
                var entry = (ADIF_ImportEntry)node.Tag;
                // An entry can sit either inside an import set or directly in the scheme's Items.
                // The node's parent decides which collection to remove it from.
                if (node.Parent.Tag is ADIF_ImportSet)
                    ((ADIF_ImportSet)node.Parent.Tag).Entries.RemoveObject(entry);
                else
                {
                    if (importScheme == null)
                        return;
                    importScheme.Items.RemoveObject(entry);
                }

                SelectNode(parent);
                node.Remove();
                if (parent != null && parent.Nodes.Count == 0)
                {
                    parent.Remove();
                    SelectNode(Explorer.RootNode);
                }
            }
            else if (node.Tag is ADIF_WorkflowEntry)
            {
                var entry = (ADIF_WorkflowEntry)node.Tag;
                if (importScheme == null)
                    return;
                // Only the model's Workflows collection changes in this branch. The tree is
                // refreshed later through NeedRescan.
                importScheme.Workflows.RemoveObject(entry);
            }
            else if (node.Tag is ADIF_EventEntry)
            {
                var item = GetCurrentEntry(node);
                var evEntry = (ADIF_EventEntry)node.Tag;
                ((ADIF_ImportEntry)item).Events.RemoveObject(evEntry);
                SelectNode(parent);
                node.Remove();
            }
            else if (node.Tag is ADIF_Attribute)
            {
                var item = GetCurrentEntry(node);
                var attribute = (ADIF_Attribute)node.Tag;
                item.Attributes.RemoveObject(attribute);
                SelectNode(parent);
                node.Remove();
            }
            else if (node.Tag is ADIF_XmlAttribute)
            {
                // An XML attribute node always has its ADIF_Attribute as the parent Tag, and the
                // removal goes to that attribute's XmlAttributes.
                var attribute = ((ADIF_Attribute)(node.Parent.Tag));
                var xmlAttribute = (ADIF_XmlAttribute)(node.Tag);
                attribute.XmlAttributes.Remove(xmlAttribute);
                SelectNode(parent);
                node.Remove();
                if (parent != null && parent.Nodes.Count == 0)
                {
                    parent.Remove();
                    SelectNode(Explorer.RootNode);
                }
            }
            else if (node.Tag is ADIF_Relation)
            {
                var entry = GetCurrentImportEntry(node);
                var item = (ADIF_Relation)node.Tag;
                entry.Relations.RemoveObject(item);
                SelectNode(parent);
                node.Remove();
            }
            else if (node.Tag is ADIF_Index)
            {
                var entry = GetCurrentImportEntry(node);
                var item = (ADIF_Index)node.Tag;
                entry.Indexes.RemoveObject(item);
                SelectNode(parent);
                node.Remove();
            }
            else if (node.Tag is ADIF_Indicator)
            {
                var entry = GetCurrentImportEntry(node);
                var item = (ADIF_Indicator)node.Tag;
                entry.Indicators.RemoveObject(item);
                SelectNode(parent);
                node.Remove();
            }
            else if (node.Tag is ADIF_Role)
            {
                var entry = GetCurrentImportEntry(node);
                var item = (ADIF_Role)node.Tag;
                entry.Roles.RemoveObject(item);
                SelectNode(parent);
                node.Remove();
            }
            else if (node.Tag is ADIF_SqlCommand)
            {
                // SQL commands can nest. A child command is removed from its parent command; a
                // top-level command is removed from the command container found by
                // GetCurrentCommandContainer.
                if (node.Parent.Tag is ADIF_SqlCommand)
                    ((ADIF_SqlCommand)node.Parent.Tag).SqlCommands.RemoveObject(node.Tag);
                else
                    GetCurrentCommandContainer(node).SqlCommands.RemoveObject(node.Tag);
                SelectNode(parent);
                node.Remove();
            }
            else if (node.Tag is ADIF_ExportSet)
            {
                var exportSet = (ADIF_ExportSet)node.Tag;
                if (exportScheme == null)
                    return;
                exportScheme.Items.RemoveObject(exportSet);
                SelectNode(parent);
                node.Remove();
                if (parent != null && parent.Nodes.Count == 0)
                {
                    parent.Remove();
                    SelectNode(Explorer.RootNode);
                }
            }
            else if (node.Tag is ADIF_ExportEntry)
            {
                var entry = (ADIF_ExportEntry)node.Tag;
                if (node.Parent.Tag is ADIF_ExportSet)
                    ((ADIF_ExportSet)node.Parent.Tag).Entries.RemoveObject(entry);
                else
                {
                    if (exportScheme == null)
                        return;
                    exportScheme.Items.RemoveObject(entry);
                }

                SelectNode(parent);
                node.Remove();
                if (parent != null && parent.Nodes.Count == 0)
                {
                    parent.Remove();
                    SelectNode(Explorer.RootNode);
                }
            }

            // Both variables can still be set, for example for an entry inside a scheme. Only one
            // save runs, and the import scheme takes precedence.
            if (importScheme != null)
            {
                Save(importScheme);
            }
            else if (exportScheme != null)
            {
                Save(exportScheme);
            }

        }
        catch (Exception e)
        {
            ShowErrorMessage(ev, e);
        }

        // This line is reached after an error or after a completed branch, but not after the early
        // returns inside the try.
        ev.NeedRescan = true;
    }

    private void CmCut(PresentationEvent ev)
    {
        // If the copy fails, the node is kept.
        var previousClipboard = ms.ExpandManager.Clipboard;
        // The clipboard is emptied first so that an empty value after CmCopy means nothing was
        // copied. CmCopy swallows its exceptions and returns early for a missing node, so this
        // check is the only signal of failure.
        ms.ExpandManager.Clipboard = "";
        CmCopy(ev);
        if (string.IsNullOrEmpty(ms.ExpandManager.Clipboard))
        {
            ms.ExpandManager.Clipboard = previousClipboard;
            return;
        }
        CmDelete(ev);
    }


    /// <summary>
    /// Serialises the selected object into an XML document and stores it as a string in
    /// ExpandManager.Clipboard. If an exception is thrown, the clipboard keeps its previous value
    /// and an error message is shown.
    /// </summary>
    private void CmCopy(PresentationEvent ev)
    {
        try
        {
            var node = SelectedNode;
            if (node == null || node.Tag == null)
                return;
            var sb = "";
            using (var stream = new MemoryStream())
            {
                using (var xhelper = new AlfaXmlWriter(stream, Encoding.UTF8))
                {
                    xhelper.WriteStartDocument();
                    xhelper.WriteStartElement("ADIF");
                    // On the ADIF root node, every scheme is written one after another under the
                    // single ADIF element.
                    if (node == adifRoot)
                    {
                        foreach (var scheme in ms.ExpandManager.ADIFManager.Schemes)
                        {
                            scheme.WriteXml(xhelper);
                        }
                    }
                    else if (node.Tag is IAlfaXmlSerializable)
                    {
                        ((IAlfaXmlSerializable)node.Tag).WriteXml(xhelper);
                    }

                    xhelper.WriteEndElement();
                    xhelper.WriteEndDocument();
                    // The writer is flushed before reading so that all buffered XML has reached
                    // the memory stream. The position is then rewound, because reading starts from
                    // the current offset.
                    xhelper.Flush();
                    stream.Position = 0;
                    using (var sr = new StreamReader(stream, Encoding.UTF8))
                    {
                        sb = sr.ReadToEnd();
                    }
                }
            }

            ms.ExpandManager.Clipboard = sb;
        }
        catch (Exception e)
        {
            ShowErrorMessage(ev, e);
        }
    }

    /// <summary>
    /// Parses the clipboard XML and passes the reader to a handler chosen by the type of the
    /// selected node. The order of the checks matters. For example, an attribute or relation node
    /// is matched by its own type before the later test that the parent's Tag is an ADIF_Entry,
    /// which catches the remaining child group nodes.
    /// </summary>
    private void CmPaste(PresentationEvent ev)
    {
        var node = SelectedNode;
        if (node == null)
            return;
        var xml = ms.ExpandManager.Clipboard;
        if (string.IsNullOrWhiteSpace(xml))
        {
            ShowInfoMessage(ev, AlfaCore.Tr.Translate("Clipboard is empty"));
            return;
        }
        MemoryStream stream = null;
        try
        {
            stream = new MemoryStream(1024);
            // The clipboard string is written into a memory stream as UTF-8, because XmlTextReader
            // is constructed here from a stream. The stream is rewound before parsing.
            var sw = new StreamWriter(stream, Encoding.UTF8);
            sw.Write(xml);
            sw.Flush();
            stream.Position = 0;
            var reader = new XmlTextReader(stream);
            // DTDs are rejected, so the pasted text cannot declare entities or refer to external
            // definitions.
            reader.DtdProcessing = DtdProcessing.Prohibit;
            // Schemes can be pasted onto the ADIF root or onto a group node, which is a node whose
            // Tag is the string "Group".
            if (node == adifRoot || (node.Tag is string && "Group".Equals(node.Tag)))
            {
                PasteInRootOrGroup(reader, node);
                return;
            }

            if (node.Tag is ADIF_ImportScheme)
            {
                PasteInImportScheme(reader, node);
                return;
            }

            if (node.Tag is ADIF_ImportSet)
            {
                PasteInImportSource(reader, node);
                return;
            }

            if (node.Tag is ADIF_ImportEntry)
            {
                PasteInImportEntry(reader, node);
                return;
            }

            if (node.Tag is ADIF_Attribute)
            {
                PasteInAttribute(reader, node);
                return;
            }

            if (node.Tag is ADIF_Relation)
            {
                PasteInRelation(reader, node);
                return;
            }

            if (node.Tag is ADIF_Index)
            {
                PasteInIndex(reader, node);
                return;
            }

            if (node.Tag is ADIF_CommandGroup)
            {
                PasteInSqlCommandGroup(reader, node);
                return;
            }

            if (node.Tag is ADIF_SqlCommand)
            {
                PasteInSqlCommand(reader, node);
                return;
            }

            if (node.Parent != null && node.Parent.Tag is ADIF_Entry)
            {
                PasteInEntryGroup(reader, node);
                return;
            }

            if (node.Tag is ADIF_WorkflowEntry)
            {
                PasteInWorkflowEntry(reader, node);
                return;
            }

            if (node.Tag is ADIF_EventEntry)
            {
                PasteInEventEntry(reader, node);
                return;
            }

            if (node.Tag is ADIF_ExportScheme)
            {
                PasteInExportScheme(reader, node);
                return;
            }

            if (node.Tag is ADIF_ExportSet)
            {
                PasteInExportSource(reader, node);
                return;
            }

            if (node.Tag is ADIF_ExportEntry)
            {
                PasteInExportEntry(reader, node);
                return;
            }
        }
        catch (Exception e)
        {
            // Other exception types are wrapped so the error display always receives a
            // TorlafenSolutionException.
            if (!(e is AlfaSolutionException))
                e = new AlfaSolutionException(e);
            ShowErrorMessage(ev, e);
        }
        finally
        {
            if (stream != null)
                stream.Close();
            // Runs after any handler, return or exception inside the try. The early returns above
            // the try skip it.
            ev.NeedRescan = true;
        }

    }
    
    /// <summary>
    /// Pastes only the first import or export scheme element found, then returns, so any other
    /// schemes in the clipboard are ignored. The name is made unique among the existing schemes.
    /// The Reference is reset to AlfaReference.Empty so that the copy does not share the source
    /// scheme's reference, which Delete uses to remove a stored scheme.
    /// </summary>
    private void PasteInRootOrGroup(XmlReader reader, AlfaExplNode aNode)
    {
        while (reader.Read())
        {
            if (reader.NodeType == XmlNodeType.Element)
            {
                if (reader.Name == "ADIF_ImportScheme" || reader.Name == "ADIF_ExportScheme")
                {
                    var scheme = ADIF_Scheme.CreateScheme(reader.Name);
                    scheme.ReadXml(reader);
                    // In Expand mode, pasted objects are made public and visible.
                    // PropagateAccessibility is called on the new scheme after these settings
                    // change.
                    if (ms.ExpandManager.IsExpand)
                    {
                        scheme.Accessibility = AlfaAccessibility.Public;
                        scheme.Visibility = QuanoLix.Visibility.Visible;
                        if (scheme is ADIF_ImportScheme)
                            ((ADIF_ImportScheme)scheme).PropagateAccessibility();
                        else if (scheme is ADIF_ExportScheme)
                            ((ADIF_ExportScheme)scheme).PropagateAccessibility();
                    }

                    scheme.Name = ms.ExpandManager.ADIFManager.Schemes.GetUniqueName(scheme.Name);
                    scheme.Reference = AlfaReference.Empty;
                    // Pasting onto a group node puts the new scheme into that group, using the
                    // node's text as the group name.
                    if (aNode.Tag is string && "Group".Equals(aNode.Tag))
                        scheme.Group = aNode.Text;
                    // The scheme is saved before it is added to the in-memory list and given a
                    // tree node.
                    Save(scheme);
                    ms.ExpandManager.ADIFManager.Schemes.Add(scheme);
                    CreateSchemeNode(scheme);
                    PrepareTreeUpdate(aNode, scheme);
                    return;
                }


            }
        }
    }

    /// <summary>
    /// Unlike the root paste, this loop does not return after a match, so every recognised element
    /// the reader reaches is pasted into the selected import scheme. Each set or entry gets a name
    /// that is unique within scheme.Items, is added there, and the scheme is saved and its node
    /// rebuilt.
    /// </summary>
    private void PasteInImportScheme(XmlReader reader, AlfaExplNode aNode)
    {
        var scheme = (ADIF_ImportScheme)aNode.Tag;
        while (reader.Read())
            if (reader.NodeType == XmlNodeType.Element)
            {
                // A whole import scheme pasted onto an existing one replaces it. The replacement
                // keeps the old scheme's Name and Reference and takes its index in the scheme
                // list, so the stored scheme is overwritten in place rather than duplicated.
                if (reader.Name == "ADIF_ImportScheme")
                {
                    var newScheme = new ADIF_ImportScheme();
                    newScheme.ReadXml(reader);
                    newScheme.Name = scheme.Name;
                    newScheme.Reference = scheme.Reference;
                    if (ms.ExpandManager.IsExpand)
                    {
                        newScheme.Accessibility = AlfaAccessibility.Public;
                        newScheme.Visibility = QuanoLix.Visibility.Visible;
                        newScheme.PropagateAccessibility();
                    }

                    var index = ms.ExpandManager.ADIFManager.Schemes.IndexOfObject(scheme);
                    ms.ExpandManager.ADIFManager.Schemes.RemoveAt(index);
                    ms.ExpandManager.ADIFManager.Schemes.Insert(index, newScheme);
                    Save(newScheme);
                    BuildImportSchemeNode(aNode, newScheme);
                    PrepareTreeUpdate(aNode, newScheme);
                    // Later elements in the same clipboard are added to the replacement scheme,
                    // not the discarded one.
                    scheme = newScheme;
                }
                else if (reader.Name == "XMLImportSet")
                {
                    // The new set is constructed with the scheme as its owner before ReadXml fills
                    // in its settings.
                    var importSet = new ADIF_XmlImportSet(scheme);
                    importSet.ReadXml(reader);
                    if (ms.ExpandManager.IsExpand)
                    {
                        importSet.Accessibility = AlfaAccessibility.Public;
                        importSet.Visibility = QuanoLix.Visibility.Visible;
                        importSet.PropagateAccessibility();
                    }

                    importSet.Name = scheme.Items.GetUniqueName(importSet.Name);
                    scheme.Items.Add(importSet);
                    Save(scheme);
                    BuildImportSchemeNode(aNode, scheme);
                    PrepareTreeUpdate(aNode, importSet);
                }
                else if (reader.Name == "DBImportSet")
                {
                    var importSet = new ADIF_DatabaseImportSet(scheme);
                    importSet.ReadXml(reader);
                    if (ms.ExpandManager.IsExpand)
                    {
                        importSet.Accessibility = AlfaAccessibility.Public;
                        importSet.Visibility = QuanoLix.Visibility.Visible;
                        importSet.PropagateAccessibility();
                    }

                    importSet.Name = scheme.Items.GetUniqueName(importSet.Name);
                    scheme.Items.Add(importSet);
                    Save(scheme);
                    BuildImportSchemeNode(aNode, scheme);
                    PrepareTreeUpdate(aNode, importSet);
                }
                else if (reader.Name == "ADImportSet")
                {
                    var importSet = new ADIF_ADImportSet(scheme);
                    importSet.ReadXml(reader);
                    if (ms.ExpandManager.IsExpand)
                    {
                        importSet.Accessibility = AlfaAccessibility.Public;
                        importSet.Visibility = QuanoLix.Visibility.Visible;
                        importSet.PropagateAccessibility();
                    }

                    importSet.Name = scheme.Items.GetUniqueName(importSet.Name);
                    scheme.Items.Add(importSet);
                    Save(scheme);
                    BuildImportSchemeNode(aNode, scheme);
                    PrepareTreeUpdate(aNode, importSet);
                }
                else if (reader.Name == "FileImportSet")
                {
                    var fileImportSet = new ADIF_FileImportSet(scheme);
                    fileImportSet.ReadXml(reader);
                    if (ms.ExpandManager.IsExpand)
                    {
                        fileImportSet.Accessibility = AlfaAccessibility.Public;
                        fileImportSet.Visibility = QuanoLix.Visibility.Visible;
                        fileImportSet.PropagateAccessibility();
                    }

                    fileImportSet.Name = scheme.Items.GetUniqueName(fileImportSet.Name);
                    scheme.Items.Add(fileImportSet);
                    Save(scheme);
                    BuildImportSchemeNode(aNode, scheme);
                    PrepareTreeUpdate(aNode, fileImportSet);
                }
                else if (reader.Name == "ImportEntry")
                {
                    // Import entries get public visibility in Expand mode but, unlike the sets, no
                    // PropagateAccessibility call.
                    var entry = new ADIF_ImportEntry(scheme);
                    entry.ReadXml(reader);
                    if (ms.ExpandManager.IsExpand)
                    {
                        entry.Accessibility = AlfaAccessibility.Public;
                        entry.Visibility = QuanoLix.Visibility.Visible;
                    }

                    entry.Name = scheme.Items.GetUniqueName(entry.Name);
                    scheme.Items.Add(entry);
                    Save(scheme);
                    BuildImportSchemeNode(aNode, scheme);
                    PrepareTreeUpdate(aNode, entry);
                }
                else if (reader.Name == "Workflow")
                {
                    var workflow = new ADIF_WorkflowEntry(scheme);
                    workflow.ReadXml(reader);
                    if (ms.ExpandManager.IsExpand)
                    {
                        workflow.Accessibility = AlfaAccessibility.Public;
                        workflow.Visibility = QuanoLix.Visibility.Visible;
                    }

                    // The workflow name is made unique against scheme.Workflows, where the
                    // workflow is added.
                    workflow.Name = scheme.Workflows.GetUniqueName(workflow.Name);
                    scheme.Workflows.Add(workflow);
                    Save(scheme);
                    BuildImportSchemeNode(aNode, scheme);
                    PrepareTreeUpdate(aNode, workflow);
                }
            }
    }

}
