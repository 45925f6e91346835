/*
 * Implements the design tree's clipboard and related menu commands: copy, cut, paste, their
 * enablers, and a view of the auto-run import order. Copy writes the selected node's object, or
 * every scheme when the root is selected, into a UTF-8 XML document wrapped in an ADIF element and
 * puts it on the clipboard as a string. Paste reads clipboard text as XML and picks a PasteIn*
 * handler by the type of the selected node's Tag. Each handler reads forward to the first element
 * name it recognizes, builds and reads the matching object, then saves it and rebuilds the tree
 * node. In expand mode (ms.ExpandManager.IsExpand), pasted objects are made ReadWrite and Visible,
 * and the enablers check accessibility on the selection or its enclosing scheme.
 */
using System;
using QuanoLix;
using QuanoLix.Cryptography;
using AlfaCore;
using ObdaLix;
using BellaTra;
using ADIF_Debugger;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml;
using PrideRen;
using AlfaDesign;

namespace AlfaDesign {
  public partial class ADIF_Tree : AlfaDesignExplorer {
    //============================================================
    // Menu Handlers
    //============================================================
    private void CmShowAutoRunSequence(AlfaUniEntry entry)
    {
      // Only import schemes with AutoRun set are gathered; export schemes and non-auto-run import
      // schemes are never shown in the sequence.
      try {
        List<ADIF_ImportScheme> autoRunSchemes = new List<ADIF_ImportScheme>();
        foreach (ADIF_Scheme scheme in schemes) {
          if ((scheme is ADIF_ImportScheme importScheme) && importScheme.AutoRun) {
            autoRunSchemes.Add(importScheme);
          }
        }
        // Sorting by name first means the dependency step below starts from alphabetical order.
        autoRunSchemes.Sort ((ADIF_ImportScheme s1, ADIF_ImportScheme s2) => s1.Name.CompareTo (s2.Name));
        // The predicate is true when scheme1 lists scheme2's name in its AutoRunDependencies,
        // which is how the dependency relation is fed into TopologicalSort.
        autoRunSchemes = autoRunSchemes.TopologicalSort ((scheme1, scheme2) => scheme1.AutoRunDependencies.Contains (scheme2.Name));
        if (autoRunSchemes.Count > 0) {
          StringBuilder autoRunSequenceB = new System.Text.StringBuilder ();
          // One scheme name per line, in the final sorted order.
          autoRunSchemes.ForEach (s => autoRunSequenceB.AppendLine (s.Name));
          string autoRunSequence = autoRunSequenceB.ToString ();
          AlfaGui.ShowText (this, Tr.Translate ("Auto-Run Schemes Sequence"), ref autoRunSequence, false);
        } else {
          AlfaGui.ShowInfo (Tr.Translate ("No Auto-Run Schemes found"));
        }
      } catch (Exception ex) {
        // Any exception from collecting or sorting, including one thrown by the dependency sort,
        // is shown as a warning instead of escaping the menu handler.
        AlfaGui.ShowWarning (ex.Message);
      }
    }

    private void CmCut(AlfaUniEntry anEntry) {
      // The object is serialized to the clipboard before it is deleted, so the order of these two
      // calls matters.
      CmCopy(anEntry);
      CmDelete(anEntry);
    }

    private void CeCut(AlfaUniEntry entry) {
      // Cut has no check of its own and is enabled exactly when delete is.
      CeDelete(entry);
    }

    private void CmCopy(AlfaUniEntry anEntry) {
      // Starts empty so the clipboard step below still has a value to set if serialization throws;
      // in that case an empty string ends up on the clipboard.
      string xmlString = "";
      AlfaXmlWriter xmlWriter = null;
      StreamReader reader = null;
      try {
        TreeNode aNode = SelectedNode;
        // With nothing selected it returns before touching the clipboard; the finally block still
        // runs and finds both resources null.
        if (aNode == null) return;
        Stream stream = null;
        stream = new MemoryStream();
        xmlWriter = new AlfaXmlWriter(stream, Encoding.UTF8);
        xmlWriter.WriteStartDocument();
        // The ADIF wrapper lets one document hold several schemes when the root is copied. The
        // paste handlers scan by element name, so they step past the wrapper.
        xmlWriter.WriteStartElement("ADIF");

        // The workspace read flag is set on the node's object while it is being written and reset
        // right after serialization.
        TreeManager.WorkspaceReadFlagSet(aNode.Tag);

        if (aNode == adifRoot) {
          // Copying the root writes every scheme in list order inside the one wrapper element.
          for (int i = 0; i < schemes.Count; i++) {
            schemes[i].WriteXml(xmlWriter);
          }
        } else {
          // Other nodes are written only if their Tag implements IAlfaXmlSerializable. Otherwise
          // the document holds just the empty ADIF element.
          if (aNode.Tag is IAlfaXmlSerializable)
             ((IAlfaXmlSerializable)aNode.Tag).WriteXml(xmlWriter);
        }

        TreeManager.WorkspaceReadFlagReSet(aNode.Tag);

        xmlWriter.WriteEndElement();
        xmlWriter.WriteEndDocument();
        // Flushing pushes buffered output into the memory stream before it is rewound and read
        // back.
        xmlWriter.Flush();

        // Rewinding to the start is required; otherwise ReadToEnd would begin at the end of the
        // written data and return nothing.
        stream.Position = 0;
        reader = new StreamReader(stream, Encoding.UTF8);
        xmlString = reader.ReadToEnd();

      } catch (Exception e) {
        AlfaGui.ShowWarning(e.Message);
      } finally {
        if (xmlWriter != null) xmlWriter.Close();
        if (reader != null)
           reader.Close();
      }
      try {
        // Passing true to SetDataObject keeps the text on the clipboard after the application
        // exits.
        System.Windows.Forms.Clipboard.SetDataObject(xmlString, true);
      } catch (Exception ex) {
        AlfaGui.ShowWarning(ex.Message);
      }
    }

    private ADIF_Scheme GetScheme(TreeNode aNode) {
      // Walks up the tree until a node's Tag is an ADIF_Scheme; for example, an entry under a set
      // under a scheme resolves to that scheme. It returns null when the top is reached without
      // finding one.
      if (aNode.Tag is ADIF_Scheme) {
        return (ADIF_Scheme)aNode.Tag;
      } else if (aNode.Parent != null) {
        return GetScheme(aNode.Parent);
      } else {
        return null;
      }
    }

    public void CeMenuEnabler(AlfaUniEntry entry) {
      // Outside expand mode, or with no selection, the entry stays enabled.
      bool enabled = true;
      if (ms.ExpandManager.IsExpand && SelectedNode != null) {
        ADIF_Scheme scheme = GetScheme(SelectedNode);
        if (scheme != null) {
          // A ReadOnly scheme disables the entry for every node below it. Otherwise the selected
          // object's own accessibility decides, then the parent's object, and finally the
          // scheme's.
          if (scheme.Accessibility == AlfaAccessibility.ReadOnly) {
            enabled = false;
          } else if (SelectedNode.Tag is ADIF_BaseObject && SelectedNode.Tag != scheme) {
            // Only ReadWrite enables here, so any other accessibility value on the selected object
            // disables the entry.
            enabled = ((ADIF_BaseObject)SelectedNode.Tag).Accessibility == AlfaAccessibility.ReadWrite;
          } else if ((SelectedNode.Parent.Tag is ADIF_BaseObject) && (SelectedNode.Parent.Tag != scheme)) {
            enabled = ((ADIF_BaseObject)SelectedNode.Parent.Tag).Accessibility == AlfaAccessibility.ReadWrite;
          } else {
            enabled = scheme.Accessibility != AlfaAccessibility.ReadOnly;
          }
        }
      }
      entry.Enabled = enabled;
    }
    private void CeCopy(AlfaUniEntry entry) {
      bool enabled = false;
      TreeNode aNode = SelectedNode;
      // Copy needs the root, which copies all schemes, or a node whose Tag can serialize itself.
      if (aNode != null && (aNode == adifRoot || aNode.Tag != null && aNode.Tag is IAlfaXmlSerializable)) {
        enabled = true;
      }
      // This result is combined with the serializable check made above.
      enabled = enabled && ADIFSchemeCheckForExpandEdit();
      entry.Enabled = enabled;
    }

    private void CePaste(AlfaUniEntry entry) {
      bool enabled = false;
      if (SelectedNode != null) {
        try {
          // This checks only for plain text; whether the text is valid XML is not checked until
          // paste runs.
          if (Clipboard.GetDataObject().GetDataPresent(DataFormats.Text)) {
            enabled = true;
          }
        } catch (Exception ex) {
          // A clipboard failure is only logged and leaves paste disabled.
          LogHelper.WriteDebug (LogSubjects.General, ex.Message, ex);
        }
        // This result is combined with the clipboard check made above.
        enabled = enabled && ADIFSchemeCheckForExpandEdit();
      }
      entry.Enabled = enabled;
    }

    private bool ADIFSchemeCheckForExpandEdit () {
      // Defaults to true, so edits are allowed outside expand mode and when no object or scheme
      // can be found for the selection.
      bool enabled = true;
      if (ms.ExpandManager.IsExpand) {
        TreeNode aNode = SelectedNode;
        if (aNode == null)
          return enabled;
        // The order of checks is: the selected node's own object, then the entry GetCurrentEntry
        // finds for the node, then the enclosing scheme. The first one found decides, and only
        // ReadWrite allows editing.
        ADIF_BaseObject schemeTemp = SelectedNode.Tag as ADIF_BaseObject;
        if (schemeTemp != null) {
          enabled = schemeTemp.Accessibility == AlfaAccessibility.ReadWrite;
        } else {
          schemeTemp = GetCurrentEntry (SelectedNode) as ADIF_BaseObject;
          if (schemeTemp != null) {
            enabled = schemeTemp.Accessibility == AlfaAccessibility.ReadWrite;
          } else {
            ADIF_Scheme scheme = GetScheme (aNode);
            if (scheme != null) {
              enabled = scheme.Accessibility == AlfaAccessibility.ReadWrite;
            }
          }
        }
      }
      return enabled;
    }

    private void CmPaste(AlfaUniEntry anEntry) {
      XmlTextReader reader = null;
      try {
        TreeNode aNode = SelectedNode;
        if (aNode == null) return;
        IDataObject iData = Clipboard.GetDataObject();
        // Unicode text is preferred over plain text; with neither format present, paste does
        // nothing.
        if (iData.GetDataPresent(DataFormats.UnicodeText)) {
          reader = new XmlTextReader(new StringReader((string)iData.GetData(DataFormats.UnicodeText)));
        } else if (iData.GetDataPresent(DataFormats.Text)) {
          reader = new XmlTextReader(new StringReader((string)iData.GetData(DataFormats.Text)));
        } else {
          return;
        }
        // A null resolver keeps the reader from fetching external resources, such as DTDs, that
        // the pasted text refers to.
        reader.XmlResolver = null;

        // && binds tighter than ||, so this matches the root or any node whose string Tag equals
        // GROUP. The branches are tried in order and the first match wins; a Tag of any other type
        // makes paste do nothing.
        if (aNode == adifRoot || aNode.Tag is string && GROUP.Equals(aNode.Tag)) {
          PasteInRootOrGroup(reader, aNode);
        } else if (aNode.Tag is ADIF_ImportScheme) {
          PasteInImportScheme(reader, aNode);
        } else if (aNode.Tag is ADIF_ImportSet) {
          PasteInImportSource(reader, aNode);
        } else if (aNode.Tag is ADIF_ImportEntry) {
          PasteInImportEntry(reader, aNode);
        } else if (aNode.Tag is ADIF_Attribute) {
          PasteInAttribute(reader, aNode);
        } else if (aNode.Tag is ADIF_Relation) {
          PasteInRelation(reader, aNode);
        } else if (aNode.Tag is ADIF_Index) {
          PasteInIndex(reader, aNode);
        } else if (aNode.Tag is ADIF_CommandGroup) {
          PasteInSqlCommandGroup(reader, aNode);
        } else if (aNode.Tag is ADIF_SqlCommand) {
          PasteInSqlCommand(reader, aNode);
        } else if (aNode.Parent != null && aNode.Parent.Tag is ADIF_Entry) {
          PasteInEntryGroup(reader, aNode);
        } else if (aNode.Tag is ADIF_WorkflowEntry) {
          PasteInWorkflowEntry(reader, aNode);
        } else if (aNode.Tag is ADIF_EventEntry) {
          PasteInEventEntry(reader, aNode);
        } else if (aNode.Tag is ADIF_ExportScheme) {
          PasteInExportScheme(reader, aNode);
        } else if (aNode.Tag is ADIF_ExportSet) {
          PasteInExportSource(reader, aNode);
        } else if (aNode.Tag is ADIF_ExportEntry) {
          PasteInExportEntry(reader, aNode);
        }
        return;
      } catch (Exception e) {
        AlfaGui.ShowWarning(e.Message);
      } finally {
        // Runs on the early returns as well, so the reader is closed on every exit path.
        if (reader != null) reader.Close();
      }
    }
    private void PasteInRootOrGroup(XmlReader reader, TreeNode aNode) {
      // Reads forward to the first scheme element. Only that one scheme is pasted, even if the
      // clipboard holds several from a root copy.
      while (reader.Read()) {
        if (reader.NodeType == XmlNodeType.Element) {
          if (reader.Name == "ADIF_ImportScheme" || reader.Name == "ADIF_ExportScheme") {
            ADIF_Scheme scheme = ADIF_Scheme.CreateScheme(reader.Name);

            // ReadXml reads the scheme from the element the reader is positioned on.
            scheme.ReadXml(reader);
            if (ms.ExpandManager.IsExpand) {
              scheme.Accessibility = AlfaAccessibility.ReadWrite;
              scheme.Visibility = Visibility.Visible;
              // PropagateAccessibility carries the scheme's new ReadWrite setting down to its
              // children.
              if (scheme is ADIF_ImportScheme) {
                ((ADIF_ImportScheme)scheme).PropagateAccessibility();
              } else if (scheme is ADIF_ExportScheme) {
                ((ADIF_ExportScheme)scheme).PropagateAccessibility();
              }
            }
            // The name is made unique against the existing schemes, and Reference is reset to
            // AlfaReference.Empty so the pasted scheme does not reuse the source's reference.
            scheme.Name = schemes.GetUniqueName(scheme.Name);
            scheme.Reference = AlfaReference.Empty;
            if (aNode.Tag is string && GROUP.Equals(aNode.Tag)) {
              // When pasting onto a group node, the scheme joins the group named by the node's
              // text.
              scheme.Group = aNode.Text;
            }

            // The scheme is saved before it is added to the list and before its tree node is
            // built.
            Save(scheme);
            schemes.Add(scheme);

            BeginUpdate();
            CreateSchemeNode(scheme, scheme);
            EndUpdate();
            SetPropertyGridObject(SelectedNode);

            return;
          }
        }
      }
      // Reached when no scheme element was found, for example after a copy that put an empty
      // string on the clipboard.
      AlfaGui.ShowWarning(Tr.Translate("Clipboard does not contain a valid definition."));
    }
    private void PasteInImportScheme(XmlReader reader, TreeNode aNode) {
      // A scheme element replaces the selected scheme after confirmation. Set, entry and workflow
      // elements are added to it under unique names.
      ADIF_ImportScheme currentScheme = (ADIF_ImportScheme)aNode.Tag;
      while (reader.Read()) {
        if (reader.NodeType == XmlNodeType.Element) {
          if (reader.Name == "ADIF_ImportScheme") {
            if (!AlfaGui.ShowWarningYesNo("Would you like to replace the scheme definition?")) {
              return;
            }
            ADIF_ImportScheme scheme = new ADIF_ImportScheme();
            scheme.ReadXml(reader);
            // The replacement takes the old scheme's name and reference, so it keeps the old
            // scheme's identity.
            scheme.Name = currentScheme.Name;
            scheme.Reference = currentScheme.Reference;
            // The index is looked up before removal so the new scheme goes back into the same
            // slot; for example, a scheme at position 2 is replaced at position 2.
            int index = schemes.IndexOfObject(currentScheme);
            if (ms.ExpandManager.IsExpand) {
              scheme.Accessibility = AlfaAccessibility.ReadWrite;
              scheme.Visibility = Visibility.Visible;
              scheme.PropagateAccessibility();
            }
            schemes.RemoveAt(index);
            schemes.Insert(index, scheme);
            Save(scheme);

            BeginUpdate();
            BuildImportSchemeNode(aNode, scheme, scheme);
            EndUpdate();
            SetPropertyGridObject(SelectedNode);
            return;
          } else if (reader.Name == "XMLImportSet") {
            // All four set kinds are handled the same way and differ only in the class built. Each
            // is built with the current scheme as owner, and PropagateAccessibility pushes
            // expand-mode settings down to its children.
            ADIF_XmlImportSet importSet = new ADIF_XmlImportSet(currentScheme);
            importSet.ReadXml(reader);
            importSet.Name = currentScheme.Items.GetUniqueName(importSet.Name);
            if (ms.ExpandManager.IsExpand) {
              importSet.Accessibility = AlfaAccessibility.ReadWrite;
              importSet.Visibility = Visibility.Visible;
              importSet.PropagateAccessibility();
            }
            currentScheme.Items.Add(importSet);
            Save(currentScheme);

            BeginUpdate();
            BuildImportSchemeNode(aNode, currentScheme, importSet);
            EndUpdate();
            SetPropertyGridObject(SelectedNode);
            return;
          } else if (reader.Name == "DBImportSet") {
            ADIF_DatabaseImportSet importSet = new ADIF_DatabaseImportSet(currentScheme);
            importSet.ReadXml(reader);
            importSet.Name = currentScheme.Items.GetUniqueName(importSet.Name);
            if (ms.ExpandManager.IsExpand) {
              importSet.Accessibility = AlfaAccessibility.ReadWrite;
              importSet.Visibility = Visibility.Visible;
              importSet.PropagateAccessibility();
            }
            currentScheme.Items.Add(importSet);
            Save(currentScheme);

            BeginUpdate();
            BuildImportSchemeNode(aNode, currentScheme, importSet);
            EndUpdate();
            SetPropertyGridObject(SelectedNode);
            return;
          } else if (reader.Name == "ADImportSet") {
            ADIF_ADImportSet importSet = new ADIF_ADImportSet(currentScheme);
            importSet.ReadXml(reader);
            importSet.Name = currentScheme.Items.GetUniqueName(importSet.Name);
            if (ms.ExpandManager.IsExpand) {
              importSet.Accessibility = AlfaAccessibility.ReadWrite;
              importSet.Visibility = Visibility.Visible;
              importSet.PropagateAccessibility();
            }
            currentScheme.Items.Add(importSet);
            Save(currentScheme);

            BeginUpdate();
            BuildImportSchemeNode(aNode, currentScheme, importSet);
            EndUpdate();
            SetPropertyGridObject(SelectedNode);
            return;
          } else if (reader.Name == "FileImportSet") {
            ADIF_FileImportSet importSet = new ADIF_FileImportSet(currentScheme);
            importSet.ReadXml(reader);
            importSet.Name = currentScheme.Items.GetUniqueName(importSet.Name);
            if (ms.ExpandManager.IsExpand) {
              importSet.Accessibility = AlfaAccessibility.ReadWrite;
              importSet.Visibility = Visibility.Visible;
              importSet.PropagateAccessibility();
            }
            currentScheme.Items.Add(importSet);
            Save(currentScheme);

            BeginUpdate();
            BuildImportSchemeNode(aNode, currentScheme, importSet);
            EndUpdate();
            SetPropertyGridObject(SelectedNode);
            return;

          } else if (reader.Name == "ImportEntry") {
            // Pasted import entries get their accessibility set but PropagateAccessibility is not
            // called for them.
            ADIF_ImportEntry entry = new ADIF_ImportEntry(currentScheme);
            entry.ReadXml(reader);
            entry.Name = currentScheme.Items.GetUniqueName(entry.Name);
            if (ms.ExpandManager.IsExpand) {
              entry.Accessibility = AlfaAccessibility.ReadWrite;
              entry.Visibility = Visibility.Visible;
            }
            currentScheme.Items.Add(entry);
            Save(currentScheme);

            BeginUpdate();
            BuildImportSchemeNode(aNode, currentScheme, entry);
            EndUpdate();
            SetPropertyGridObject(SelectedNode);
            return;

          } else if (reader.Name == "Workflow") {
            ADIF_WorkflowEntry entry = new ADIF_WorkflowEntry(currentScheme);
            entry.ReadXml(reader);
            // The workflow's name is made unique against Items, but the workflow itself is added
            // to Workflows.
            entry.Name = currentScheme.Items.GetUniqueName(entry.Name);
            if (ms.ExpandManager.IsExpand) {
              entry.Accessibility = AlfaAccessibility.ReadWrite;
              entry.Visibility = Visibility.Visible;
            }
            currentScheme.Workflows.Add(entry);
            Save(currentScheme);

            BeginUpdate();
            BuildImportSchemeNode(aNode, currentScheme, entry);
            EndUpdate();
            SetPropertyGridObject(SelectedNode);
            return;

          }
        }
      }
      AlfaGui.ShowWarning(Tr.Translate("Clipboard does not contain a valid definition."));
    }

    private void PasteInImportSource(XmlReader reader, TreeNode aNode) {
      // GetCurrentImportScheme gives the owning scheme; it is used to build the new objects and is
      // what gets saved.
      ADIF_ImportScheme scheme = GetCurrentImportScheme(aNode);
      ADIF_ImportSet currentSet = (ADIF_ImportSet)aNode.Tag;
      while (reader.Read()) {
        if (reader.NodeType == XmlNodeType.Element) {
          if (reader.Name == "XMLImportSet") {
            // Each of the four set elements replaces the selected set after confirmation.
            if (!AlfaGui.ShowWarningYesNo("Would you like to replace the set definition?")) {
              return;
            }
            ADIF_XmlImportSet importSet = new ADIF_XmlImportSet(scheme);
            importSet.ReadXml(reader);
            if (ms.ExpandManager.IsExpand) {
              importSet.Accessibility = AlfaAccessibility.ReadWrite;
              importSet.Visibility = Visibility.Visible;
              importSet.PropagateAccessibility();
            }
            // The replaced set's name is kept rather than made unique, because the new set takes
            // its position.
            importSet.Name = currentSet.Name;
            // Remove and insert at the same index, so the order of the scheme's items is
            // unchanged.
            int i = scheme.Items.IndexOfObject(currentSet);
            scheme.Items.RemoveAt(i);
            scheme.Items.Insert(i, importSet);
            Save(scheme);

            BeginUpdate();
            BuildImportSetNode(aNode, importSet, importSet);
            EndUpdate();
            SetPropertyGridObject(SelectedNode);
            return;
          } else if (reader.Name == "DBImportSet") {
            if (!AlfaGui.ShowWarningYesNo("Would you like to replace the set definition?")) {
              return;
            }
            ADIF_DatabaseImportSet importSet = new ADIF_DatabaseImportSet(scheme);
            importSet.ReadXml(reader);
            if (ms.ExpandManager.IsExpand) {
              importSet.Accessibility = AlfaAccessibility.ReadWrite;
              importSet.Visibility = Visibility.Visible;
              importSet.PropagateAccessibility();
            }
            importSet.Name = currentSet.Name;
            int i = scheme.Items.IndexOfObject(currentSet);
            scheme.Items.RemoveAt(i);
            scheme.Items.Insert(i, importSet);
            Save(scheme);

            BeginUpdate();
            BuildImportSetNode(aNode, importSet, importSet);
            EndUpdate();
            SetPropertyGridObject(SelectedNode);
            return;
          } else if (reader.Name == "ADImportSet") {
            if (!AlfaGui.ShowWarningYesNo("Would you like to replace the set definition?")) {
              return;
            }
            ADIF_ADImportSet importSet = new ADIF_ADImportSet(scheme);
            importSet.ReadXml(reader);
            if (ms.ExpandManager.IsExpand) {
              importSet.Accessibility = AlfaAccessibility.ReadWrite;
              importSet.Visibility = Visibility.Visible;
              importSet.PropagateAccessibility();
            }
            importSet.Name = currentSet.Name;
            int i = scheme.Items.IndexOfObject(currentSet);
            scheme.Items.RemoveAt(i);
            scheme.Items.Insert(i, importSet);
            Save(scheme);

            BeginUpdate();
            BuildImportSetNode(aNode, importSet, importSet);
            EndUpdate();
            SetPropertyGridObject(SelectedNode);
            return;
          } else if (reader.Name == "FileImportSet") {
            if (!AlfaGui.ShowWarningYesNo("Would you like to replace the set definition?")) {
              return;
            }
            ADIF_FileImportSet importSet = new ADIF_FileImportSet(scheme);
            importSet.ReadXml(reader);
            if (ms.ExpandManager.IsExpand) {
              importSet.Accessibility = AlfaAccessibility.ReadWrite;
              importSet.Visibility = Visibility.Visible;
              importSet.PropagateAccessibility();
            }
            importSet.Name = currentSet.Name;
            int i = scheme.Items.IndexOfObject(currentSet);
            scheme.Items.RemoveAt(i);
            scheme.Items.Insert(i, importSet);
            Save(scheme);

            BeginUpdate();
            BuildImportSetNode(aNode, importSet, importSet);
            EndUpdate();
            SetPropertyGridObject(SelectedNode);
            return;

          } else if (reader.Name == "ImportEntry") {
            ADIF_ImportEntry entry = new ADIF_ImportEntry(scheme);
            entry.ReadXml(reader);
            if (ms.ExpandManager.IsExpand) {
              entry.Accessibility = AlfaAccessibility.ReadWrite;
              entry.Visibility = Visibility.Visible;
            }
            // The entry's name is made unique within this set's Entries, and ImportSet is pointed
            // at the set so the entry belongs to it.
            entry.Name = currentSet.Entries.GetUniqueName(entry.Name);
            entry.ImportSet = currentSet;
            currentSet.Entries.Add(entry);
            Save(scheme);

            BeginUpdate();
            BuildImportSetNode(aNode, currentSet, entry);
            EndUpdate();
            SetPropertyGridObject(SelectedNode);
            return;

          } else if (reader.Name == "SqlCommand") {
            ADIF_SqlCommand command = new ADIF_SqlCommand();
            command.ReadXml(reader);
            command.Name = currentSet.SqlCommands.GetUniqueName(command.Name);
            // Type, ApplyTo and CommandType are overwritten whatever the clipboard held, so every
            // pasted command becomes an OnActivate, local DDL statement.
            command.Type = "OnActivate";
            command.ApplyTo = ADIF_SqlCommandObject.local;
            command.CommandType = ADIF_SqlCommandType.DDLStatement;
            // The command is added through AddCommand rather than by adding to SqlCommands
            // directly.
            currentSet.AddCommand(command);
            Save(scheme);

            BeginUpdate();
            BuildImportSetNode(aNode, currentSet, command);
            EndUpdate();
            SetPropertyGridObject(SelectedNode);
            return;
          }
        }
      }
      // Also shown when a set-level paste finds none of the element names handled above.
      AlfaGui.ShowWarning(Tr.Translate("Clipboard does not contain a valid definition."));
    }
  }
}
