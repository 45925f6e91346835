/*
 * Handles pasting a clipboard definition, read through an XmlReader, onto a selected node of the
 * design explorer tree, with one handler for each kind of node. Each handler reads forward to the
 * first element whose name it accepts. It then builds a new model object with ReadXml, or for
 * workflow and event entries reads into the existing one, and either replaces the node's own
 * object at the same position or adds to one of its collections. The model is changed first, then
 * Save is called on the affected scheme, then the tree is rebuilt between BeginUpdate and
 * EndUpdate. A reader that ends without an accepted element leads to a warning.
 */
using System;
using System.Windows.Forms;
using System.Xml;
using QuanoLix;
using QuanoLix.Cryptography;
using AlfaCore;
using BellaTra;

namespace AlfaDesign
{
  public partial class ADIF_Tree : AlfaDesignExplorer
  {
    /// <summary>
    /// Handles a paste onto an import entry node: an ImportEntry element replaces the entry itself,
    /// while SqlCommand, Attribute, Relation and Index elements are added under it. Other element
    /// names are skipped, so the first recognised element in the clipboard decides the action.
    /// </summary>
    private void PasteInImportEntry(XmlReader reader, TreeNode aNode)
    {
      // The scheme is looked up from the node so that every branch can pass it to Save after
      // changing the entry or its collections.
      ADIF_ImportScheme    scheme = GetCurrentImportScheme(aNode);
      ADIF_ImportEntry     entry = (ADIF_ImportEntry)aNode.Tag;

      while (reader.Read())
      {
        if (reader.NodeType == XmlNodeType.Element)
        {
          if (reader.Name == "ImportEntry")
          {
            // Declining the prompt returns at once with nothing changed and no further warning.
            if (!AlfaGui.ShowWarningYesNo("Would you like to replace the entry definition?"))
              return;

            // A fresh entry bound to the same scheme is built rather than overwriting the existing
            // one, and the old object leaves its collection only in the swap below.
            ADIF_ImportEntry newEntry = new ADIF_ImportEntry(scheme);
            newEntry.ReadXml(reader);
            // With the expand mode on, the pasted entry is forced to public and visible whatever
            // the clipboard carried.
            if (ms.ExpandManager.IsExpand)
            {
              newEntry.Accessibility = AlfaAccessibility.Public;
              newEntry.Visibility    = Visibility.Visible;
            }
            // The existing name is kept, so the replacement takes the old entry's place under the
            // same name rather than the one in the clipboard.
            newEntry.Name = entry.Name;
            // An entry whose tree parent is an import set lives in that set's Entries list,
            // otherwise it sits directly in the scheme's Items, so the swap must target the
            // matching collection.
            if (aNode.Parent.Tag is ADIF_ImportSet)
            {
              ADIF_ImportSet set   = (ADIF_ImportSet)aNode.Parent.Tag;
              ADIF_ImportEntryArray entries = set.Entries;
              int y = entries.IndexOfObject(entry);
              // Removing and then inserting at the same index keeps the order: with five entries
              // and the old one at 2, RemoveAt shifts entries 3 and 4 down to 2 and 3, and Insert
              // puts the new entry at 2 and pushes them back up.
              entries.RemoveAt(y);
              entries.Insert(y, newEntry);
            }
            else
            {
              int    index = (int)scheme.Items.IndexOfObject(entry);
              scheme.Items.RemoveAt(index);
              scheme.Items.Insert(index, newEntry);
            }
            Save(scheme);
            BeginUpdate();
            // The existing node is rebuilt for the new entry rather than replaced, so its place in
            // the tree is kept.
            BuildImportEntryNode(aNode, newEntry, newEntry);
            EndUpdate();
            SetPropertyGridObject(SelectedNode);
            return;
          }
          else if (reader.Name == "SqlCommand")
          {
            ADIF_SqlCommand sqlCommand = new ADIF_SqlCommand();
            sqlCommand.ReadXml(reader);
            // The clipboard name is replaced by what GetUniqueName of the entry's command list
            // returns for it, so the name is chosen against the commands already there.
            sqlCommand.Name = entry.SqlCommands.GetUniqueName(sqlCommand.Name);
            entry.AddCommand(sqlCommand);
            Save(scheme);
            BeginUpdate();
            // A command group for the command's type is built here only to pass that grouping to
            // CreateEntryItemNode along with the new command.
            ADIF_CommandGroup group = new ADIF_CommandGroup(entry, sqlCommand.Type);
            CreateEntryItemNode(aNode, group, sqlCommand, sqlCommand);
            EndUpdate();
            SetPropertyGridObject(SelectedNode);
            return;
          }
          else if (reader.Name == "Attribute")
          {
            ADIF_Attribute newAttribute = new ADIF_Attribute();
            newAttribute.ReadXml(reader);
            // For attributes it is the DBColumn, not a name, that goes through GetUniqueName of
            // the entry's attribute list.
            newAttribute.DBColumn = entry.Attributes.GetUniqueName(newAttribute.DBColumn);
            entry.Attributes.Add(newAttribute);
            Save(scheme);
            BeginUpdate();
            CreateEntryItemNode(aNode, entry.Attributes, newAttribute, newAttribute);
            EndUpdate();
            SetPropertyGridObject(SelectedNode);
            return;
          }
          else if (reader.Name == "Relation")
          {
            ADIF_Relation newRelation = new ADIF_Relation();
            newRelation.ReadXml(reader);
            // Relations, and indexes below, are added exactly as read, with no unique-name step.
            entry.Relations.Add(newRelation);
            Save(scheme);
            BeginUpdate();
            CreateEntryItemNode(aNode, entry.Relations, newRelation, newRelation);
            EndUpdate();
            SetPropertyGridObject(SelectedNode);
            return;
          }
          else if (reader.Name == "Index")
          {
            ADIF_Index newIndex = new ADIF_Index();
            newIndex.ReadXml(reader);
            entry.Indexes.Add(newIndex);
            Save(scheme);
            BeginUpdate();
            CreateEntryItemNode(aNode, entry.Indexes, newIndex, newIndex);
            EndUpdate();
            SetPropertyGridObject(SelectedNode);
            return;
          }
        }
      }
      // Reached only when the reader runs out without a recognised element; every branch that acts
      // or is declined returns before this.
      AlfaGui.ShowWarning(Tr.Translate("Clipboard does not contain a valid definition."));
    }

    /// <summary>
    /// Adds a pasted SqlCommand to the command container that holds this group node's commands,
    /// giving it the group's command type.
    /// </summary>
    private void PasteInSqlCommandGroup(XmlReader reader, TreeNode aNode)
    {
      ADIF_CommandGroup group = (ADIF_CommandGroup)aNode.Tag;
      ADIF_Scheme       scheme = GetCurrentScheme(aNode);
      // The group node itself only carries the type; the container that actually holds the
      // commands is taken from the node's tree parent.
      ADIF_ICommandContainer container = (ADIF_ICommandContainer)aNode.Parent.Tag;

      while (reader.Read())
      {
        if ((reader.NodeType == XmlNodeType.Element) && (reader.Name == "SqlCommand"))
        {
          ADIF_SqlCommand sqlCommand = new ADIF_SqlCommand();
          sqlCommand.ReadXml(reader);
          // The type is overwritten with the group's type, so the command belongs to the group it
          // was pasted on whatever type the clipboard carried.
          sqlCommand.Type = group.Type;
          sqlCommand.Name = container.SqlCommands.GetUniqueName(sqlCommand.Name);

          ADIF_Entry entry = GetCurrentEntry(aNode);
          // Nested sub-commands are accepted only where PasteSubCommandsAllowed allows them, and
          // the check comes before AddCommand so a refused paste leaves the container unchanged.
          if ((sqlCommand.SqlCommands.Count > 0) && (!PasteSubCommandsAllowed(entry)))
          {
            AlfaGui.ShowWarning(Tr.Translate("SQL sub-commands are not allowed in the selected entry."));
            return;
          }
          container.AddCommand(sqlCommand);
          Save(scheme);
          BeginUpdate();
          // Unlike most handlers, the new node is given its image, selected and scrolled into
          // view, and SetPropertyGridObject is not called.
          TreeNode node = CreateEntryGroupItemNode(aNode, sqlCommand, sqlCommand);
          SetNodeImage(node, sqlCommand);
          this.SelectedNode = node;
          node.EnsureVisible();
          EndUpdate();
          return;
        }
      }
      AlfaGui.ShowWarning(Tr.Translate("Clipboard does not contain a valid definition."));
    }

    /// <summary>
    /// Returns true only for an export entry whose ExportType is XML. A null entry or any other
    /// entry kind yields false, and an exception thrown during the check is swallowed and also
    /// yields false.
    /// </summary>
    private bool PasteSubCommandsAllowed(ADIF_Entry anEntry)
    {
      bool retVal = false;
      try
      {
        ADIF_ExportEntry exportEntry = anEntry as ADIF_ExportEntry;
        if ((exportEntry != null) && (exportEntry.ExportType == ADIF_ExportType.XML))
        {
          retVal = true;
        }
      }
      catch (Exception)
      {
      }
      return retVal;
    }

    /// <summary>
    /// Handles a paste onto one of an entry's group nodes. The element name must match the kind of
    /// collection in the node's Tag; otherwise the element is skipped and reading continues.
    /// </summary>
    private void PasteInEntryGroup(XmlReader reader, TreeNode aNode)
    {
      ADIF_Scheme scheme = GetCurrentScheme(aNode);
      // The entry node is needed only by the SqlCommand branch, which builds its node from the
      // entry node rather than from the group node.
      ADIF_Entry  entry = GetCurrentEntry(aNode);
      TreeNode    entryNode = GetCurrentEntryNode(aNode);
      while (reader.Read())
      {
        if (reader.NodeType == XmlNodeType.Element)
        {
          if (reader.Name == "Attribute")
          {
            if (aNode.Tag is ADIF_AttributeArray)
            {
              ADIF_Attribute newAttribute = new ADIF_Attribute();
              newAttribute.ReadXml(reader);
              // Attributes are accepted only for import and export entries; for any other entry
              // kind the method returns without adding anything and without a warning.
              if ((entry is ADIF_ImportEntry) || (entry is ADIF_ExportEntry))
              {
                newAttribute.DBColumn = entry.Attributes.GetUniqueName(newAttribute.DBColumn);
                entry.Attributes.Add(newAttribute);
                Save(scheme);
                BeginUpdate();
                CreateEntryGroupItemNode(aNode, newAttribute, newAttribute);
                EndUpdate();
                SetPropertyGridObject(SelectedNode);
              }
              return;
            }
          }
          else if (reader.Name == "Relation")
          {
            if (aNode.Tag is ADIF_RelationArray)
            {
              ADIF_Relation newRelation = new ADIF_Relation();
              newRelation.ReadXml(reader);
              // Relations, and indexes below, are kept only on import entries, so the entry is
              // cast to reach those lists; other entry kinds return silently.
              if (entry is ADIF_ImportEntry)
              {
                ((ADIF_ImportEntry)entry).Relations.Add(newRelation);
                Save(scheme);
                BeginUpdate();
                CreateEntryGroupItemNode(aNode, newRelation, newRelation);
                EndUpdate();
                SetPropertyGridObject(SelectedNode);
              }
              return;
            }
          }
          else if (reader.Name == "Index")
          {
            if (aNode.Tag is ADIF_IndexArray)
            {
              ADIF_Index newIndex = new ADIF_Index();
              newIndex.ReadXml(reader);
              if (entry is ADIF_ImportEntry)
              {
                ((ADIF_ImportEntry)entry).Indexes.Add(newIndex);
                Save(scheme);
                BeginUpdate();
                CreateEntryGroupItemNode(aNode, newIndex, newIndex);
                EndUpdate();
                SetPropertyGridObject(SelectedNode);
              }
              return;
            }
          }
          else if (reader.Name == "SqlCommand")
          {
            if (aNode.Tag is ADIF_CommandGroup)
            {
              ADIF_CommandGroup group = (ADIF_CommandGroup)aNode.Tag;
              ADIF_SqlCommand sqlCommand = new ADIF_SqlCommand();
              sqlCommand.ReadXml(reader);
              // As when pasting onto a command group node, the command takes the group's type and
              // a name from GetUniqueName of the entry's command list.
              sqlCommand.Type = group.Type;
              sqlCommand.Name = entry.SqlCommands.GetUniqueName(sqlCommand.Name);
              entry.AddCommand(sqlCommand);
              Save(scheme);
              BeginUpdate();
              // Here the node is created under the entry node with the group passed in, while the
              // other branches build directly under the selected group node.
              CreateEntryItemNode(entryNode, group, sqlCommand, sqlCommand);
              EndUpdate();
              SetPropertyGridObject(SelectedNode);
              return;
            }
          }
        }
      }
      AlfaGui.ShowWarning(Tr.Translate("Clipboard does not contain a valid definition."));
    }

    /// <summary>
    /// Replaces the selected attribute with the pasted one at the same position in the entry's
    /// attribute list.
    /// </summary>
    private void PasteInAttribute(XmlReader reader, TreeNode aNode)
    {
      ADIF_Scheme scheme = GetCurrentScheme(aNode);
      ADIF_Entry  entry = GetCurrentEntry(aNode);
      ADIF_Attribute attribute = (ADIF_Attribute)aNode.Tag;
      while (reader.Read())
      {
        if ((reader.NodeType == XmlNodeType.Element) && (reader.Name == "Attribute"))
        {
          if (!AlfaGui.ShowWarningYesNo("Would you like to replace the attribute definition?"))
            return;

          ADIF_Attribute newAttribute = new ADIF_Attribute();
          newAttribute.ReadXml(reader);
          // The old DBColumn is carried over, so the replacement keeps the column of the attribute
          // it replaces rather than the one in the clipboard.
          newAttribute.DBColumn = attribute.DBColumn;
          int y = entry.Attributes.IndexOfObject(attribute);
          entry.Attributes.RemoveAt(y);
          entry.Attributes.Insert(y, newAttribute);
          Save(scheme);
          BeginUpdate();
          // The existing node is rebuilt in place for the new object.
          BuildEntryGroupItemNode(aNode, newAttribute, newAttribute);
          EndUpdate();
          SetPropertyGridObject(SelectedNode);
          return;
        }
      }
      AlfaGui.ShowWarning(Tr.Translate("Clipboard does not contain a valid definition."));
    }

    /// <summary>
    /// Replaces the selected relation within its import entry's Relations list at the same
    /// position; unlike attributes, nothing from the old relation is carried over.
    /// </summary>
    private void PasteInRelation(XmlReader reader, TreeNode aNode)
    {
      ADIF_ImportScheme    scheme = GetCurrentImportScheme(aNode);
      ADIF_ImportEntry     entry = GetCurrentImportEntry(aNode);
      ADIF_Relation relation = (ADIF_Relation)aNode.Tag;
      while (reader.Read())
      {
        if ((reader.NodeType == XmlNodeType.Element) && (reader.Name == "Relation"))
        {
          if (!AlfaGui.ShowWarningYesNo("Would you like to replace the relation definition?"))
            return;

          ADIF_Relation newRelation = new ADIF_Relation();
          newRelation.ReadXml(reader);
          int y = entry.Relations.IndexOfObject(relation);
          entry.Relations.RemoveAt(y);
          entry.Relations.Insert(y, newRelation);
          Save(scheme);
          BeginUpdate();
          BuildEntryGroupItemNode(aNode, newRelation, newRelation);
          EndUpdate();
          SetPropertyGridObject(SelectedNode);
          return;
        }
      }
      AlfaGui.ShowWarning(Tr.Translate("Clipboard does not contain a valid definition."));
    }

    /// <summary>
    /// Replaces the selected index within the import entry's Indexes list at the same position,
    /// keeping the pasted index as read.
    /// </summary>
    private void PasteInIndex(XmlReader reader, TreeNode aNode)
    {
      ADIF_ImportScheme    scheme = GetCurrentImportScheme(aNode);
      ADIF_ImportEntry     entry = GetCurrentImportEntry(aNode);
      ADIF_Index index = (ADIF_Index)aNode.Tag;
      while (reader.Read())
      {
        if ((reader.NodeType == XmlNodeType.Element) && (reader.Name == "Index"))
        {
          if (!AlfaGui.ShowWarningYesNo("Would you like to replace the index definition?"))
            return;

          ADIF_Index newIndex = new ADIF_Index();
          newIndex.ReadXml(reader);
          int y = entry.Indexes.IndexOfObject(index);
          entry.Indexes.RemoveAt(y);
          entry.Indexes.Insert(y, newIndex);
          Save(scheme);
          BeginUpdate();
          BuildEntryGroupItemNode(aNode, newIndex, newIndex);
          EndUpdate();
          SetPropertyGridObject(SelectedNode);
          return;
        }
      }
      AlfaGui.ShowWarning(Tr.Translate("Clipboard does not contain a valid definition."));
    }

    /// <summary>
    /// Replaces a command or sub-command in place. The old command's Type and Name are kept, the
    /// sub-command rule is checked against the entry that owns the old command, and the replacement
    /// goes into whichever list holds the old one.
    /// </summary>
    private void PasteInSqlCommand(XmlReader reader, TreeNode aNode)
    {
      ADIF_Scheme          scheme = GetCurrentScheme(aNode);
      ADIF_ICommandContainer container = GetCurrentCommandContainer(aNode);
      ADIF_SqlCommand      sqlCommand = (ADIF_SqlCommand)aNode.Tag;
      while (reader.Read())
      {
        if ((reader.NodeType == XmlNodeType.Element) && (reader.Name == "SqlCommand"))
        {
          if (!AlfaGui.ShowWarningYesNo("Would you like to replace the SQL command definition?"))
            return;

          ADIF_SqlCommand newSqlCommand = new ADIF_SqlCommand();
          newSqlCommand.ReadXml(reader);
          newSqlCommand.Type = sqlCommand.Type;
          newSqlCommand.Name = sqlCommand.Name;

          // The owning entry is taken from the old command, since the new one is not yet attached
          // to any list.
          ADIF_Entry entry = sqlCommand.GetParentEntry();
          if ((newSqlCommand.SqlCommands.Count > 0) && (!PasteSubCommandsAllowed(entry)))
          {
            AlfaGui.ShowWarning(Tr.Translate("SQL sub-commands are not allowed in the selected entry."));
            return;
          }

          // A tree parent tagged with a command means the selected node is a sub-command, held in
          // that parent's SqlCommands list rather than in the container.
          if (aNode.Parent.Tag is ADIF_SqlCommand)
          {
            ADIF_SqlCommand parentSqlCommand = (ADIF_SqlCommand)aNode.Parent.Tag;

            // find existing sql command
            int command_index = parentSqlCommand.SqlCommands.IndexOfObject(sqlCommand);
            // Returning here, before any removal or Save, leaves both the model and the tree
            // untouched.
            if (command_index < 0)
            {
              // unable to identify the sql command to replace
              AlfaGui.ShowWarning(Tr.Translate("The SQL command to replace was not found."));
              return;
            }

            // remove the old command from the array and insert the new command
            parentSqlCommand.SqlCommands.RemoveAt(command_index);
            parentSqlCommand.SqlCommands.Insert(command_index, newSqlCommand);

            // update runtime aspects of the sql command
            parentSqlCommand.SqlCommands[command_index].SqlCommands = newSqlCommand.SqlCommands;
          }
          else
          {
            // update owner
            newSqlCommand.Owner = container;

            // find existing sql command
            int command_index = container.SqlCommands.IndexOfObject(sqlCommand);
            if (command_index < 0)
            {
              // unable to identify the sql command to replace
              AlfaGui.ShowWarning(Tr.Translate("The SQL command to replace was not found."));
              return;
            }

            // remove the old command from the array and insert the new command
            container.SqlCommands.RemoveAt(command_index);
            container.SqlCommands.Insert(command_index, newSqlCommand);

            // update runtime aspects of the sql command
            container.SqlCommands[command_index].SqlCommands = newSqlCommand.SqlCommands;
          }

          // save changes
          Save(scheme);

          // step through tree UI and update sql comnands
          BeginUpdate();
          // The node itself is kept and only its image and children are refreshed, since the
          // replacement may carry a different set of sub-commands.
          SetNodeImage(aNode, newSqlCommand);
          if (aNode.Nodes != null)
          {
            // remove existing child nodes
            aNode.Nodes.Clear();
          }

          // add new child nodes
          for (int i = 0; i < newSqlCommand.SqlCommands.Count; i++)
          {
            // One child node is made for each sub-command of the new command, in list order; a
            // command with no sub-commands ends with no children.
            CreateSqlSubCommandNode(aNode, newSqlCommand.SqlCommands[i]);
          }
          EndUpdate();
          SetPropertyGridObject(SelectedNode);
          return;
        }
      }
      AlfaGui.ShowWarning(Tr.Translate("Clipboard does not contain a valid definition."));
    }

    /// <summary>
    /// Unlike the other replacement handlers, the Workflow element is read into the existing entry
    /// object, so no collection swap is needed.
    /// </summary>
    private void PasteInWorkflowEntry(XmlReader reader, TreeNode aNode)
    {
      ADIF_Scheme    scheme = GetCurrentScheme(aNode);
      ADIF_WorkflowEntry entry = (ADIF_WorkflowEntry)aNode.Tag;

      while (reader.Read())
      {
        if ((reader.NodeType == XmlNodeType.Element) && (reader.Name == "Workflow"))
        {
          if (!AlfaGui.ShowWarningYesNo("Would you like to replace the workflow entry definition?"))
            return;

          // The name is captured before ReadXml and restored after it and after the expand-mode
          // overrides, so the entry keeps its current name whatever the clipboard carries.
          string name = entry.Name;
          entry.ReadXml(reader);
          if (ms.ExpandManager.IsExpand)
          {
            entry.Accessibility = AlfaAccessibility.Public;
            entry.Visibility    = Visibility.Visible;
          }
          entry.Name = name;
          Save(scheme);
          BeginUpdate();
          BuildWorkflowEntryNode(aNode, entry, entry);
          EndUpdate();
          SetPropertyGridObject(SelectedNode);
          return;
        }
      }
      AlfaGui.ShowWarning(Tr.Translate("Clipboard does not contain a valid definition."));
    }

    /// <summary>
    /// Uses the same in-place pattern as workflow entries, for an Event element read into the
    /// existing event entry.
    /// </summary>
    private void PasteInEventEntry(XmlReader reader, TreeNode aNode)
    {
      ADIF_Scheme    scheme = GetCurrentScheme(aNode);
      ADIF_EventEntry entry = (ADIF_EventEntry)aNode.Tag;

      while (reader.Read())
      {
        if ((reader.NodeType == XmlNodeType.Element) && (reader.Name == "Event"))
        {
          if (!AlfaGui.ShowWarningYesNo("Would you like to replace the event entry definition?"))
            return;

          string name = entry.Name;
          entry.ReadXml(reader);
          if (ms.ExpandManager.IsExpand)
          {
            entry.Accessibility = AlfaAccessibility.Public;
            entry.Visibility    = Visibility.Visible;
          }
          entry.Name = name;
          Save(scheme);
          BeginUpdate();
          BuildEventEntryNode(aNode, entry, entry);
          EndUpdate();
          SetPropertyGridObject(SelectedNode);
          return;
        }
      }
      AlfaGui.ShowWarning(Tr.Translate("Clipboard does not contain a valid definition."));
    }

    /// <summary>
    /// Handles a paste onto an export scheme node. A whole scheme replaces this one in the
    /// explorer's scheme list, while XML, database and file export sets and export entries are
    /// added to the scheme's Items under names from GetUniqueName.
    /// </summary>
    private void PasteInExportScheme(XmlReader reader, TreeNode aNode)
    {
      ADIF_ExportScheme scheme = (ADIF_ExportScheme)aNode.Tag;

      while (reader.Read())
      {
        if (reader.NodeType == XmlNodeType.Element)
        {
          if (reader.Name == "ADIF_ExportScheme")
          {
            if (!AlfaGui.ShowWarningYesNo("Would you like to replace the scheme definition?"))
              return;

            ADIF_ExportScheme newExportScheme = new ADIF_ExportScheme();
            newExportScheme.ReadXml(reader);
            // Name and Reference are kept from the scheme being replaced, so the replacement keeps
            // the same identity.
            newExportScheme.Name      = scheme.Name;
            newExportScheme.Reference = scheme.Reference;
            if (ms.ExpandManager.IsExpand)
            {
              newExportScheme.Accessibility = AlfaAccessibility.Public;
              newExportScheme.Visibility    = Visibility.Visible;
              // For schemes and export sets the expand-mode overrides are also pushed down with
              // PropagateAccessibility, while an export entry only gets its own two values set.
              newExportScheme.PropagateAccessibility();
            }
            // The scheme is swapped at the same index in this.schemes, keeping the order, and the
            // new scheme object is the one passed to Save.
            int index = schemes.IndexOfObject(scheme);
            this.schemes.RemoveAt(index);
            this.schemes.Insert(index, newExportScheme);
            this.Save(newExportScheme);
            BeginUpdate();
            BuildExportSchemeNode(aNode, newExportScheme, newExportScheme);
            EndUpdate();
            SetPropertyGridObject(SelectedNode);
            return;
          }
          else if (reader.Name == "XMLExportSet")
          {
            ADIF_XmlExportSet exportSet = new ADIF_XmlExportSet(scheme);
            exportSet.ReadXml(reader);
            if (ms.ExpandManager.IsExpand)
            {
              exportSet.Accessibility = AlfaAccessibility.Public;
              exportSet.Visibility    = Visibility.Visible;
              exportSet.PropagateAccessibility();
            }
            exportSet.Name = scheme.Items.GetUniqueName(exportSet.Name);
            scheme.Items.Add(exportSet);
            Save(scheme);
            BeginUpdate();
            // The whole scheme node is rebuilt, with the new set passed as the third argument.
            BuildExportSchemeNode(aNode, scheme, exportSet);
            EndUpdate();
            SetPropertyGridObject(SelectedNode);
            return;
          }
          else if (reader.Name == "DBExportSet")
          {
            ADIF_DatabaseExportSet exportSet = new ADIF_DatabaseExportSet(scheme);
            exportSet.ReadXml(reader);
            if (ms.ExpandManager.IsExpand)
            {
              exportSet.Accessibility = AlfaAccessibility.Public;
              exportSet.Visibility    = Visibility.Visible;
              exportSet.PropagateAccessibility();
            }
            exportSet.Name = scheme.Items.GetUniqueName(exportSet.Name);
            scheme.Items.Add(exportSet);
            Save(scheme);
            BeginUpdate();
            BuildExportSchemeNode(aNode, scheme, exportSet);
            EndUpdate();
            SetPropertyGridObject(SelectedNode);
            return;
          }
          else if (reader.Name == "FileExportSet")
          {
            ADIF_FileExportSet exportSet = new ADIF_FileExportSet(scheme);
            exportSet.ReadXml(reader);
            if (ms.ExpandManager.IsExpand)
            {
              exportSet.Accessibility = AlfaAccessibility.Public;
              exportSet.Visibility    = Visibility.Visible;
              exportSet.PropagateAccessibility();
            }
            exportSet.Name = scheme.Items.GetUniqueName(exportSet.Name);
            scheme.Items.Add(exportSet);
            Save(scheme);
            BeginUpdate();
            BuildExportSchemeNode(aNode, scheme, exportSet);
            EndUpdate();
            SetPropertyGridObject(SelectedNode);
            return;
          }
          else if (reader.Name == "ExportEntry")
          {
            ADIF_ExportEntry exportEntry = new ADIF_ExportEntry(scheme);
            exportEntry.ReadXml(reader);
            if (ms.ExpandManager.IsExpand)
            {
              exportEntry.Accessibility = AlfaAccessibility.Public;
              exportEntry.Visibility    = Visibility.Visible;
            }
            exportEntry.Name = scheme.Items.GetUniqueName(exportEntry.Name);
            scheme.Items.Add(exportEntry);
            Save(scheme);
            BeginUpdate();
            BuildExportSchemeNode(aNode, scheme, exportEntry);
            EndUpdate();
            SetPropertyGridObject(SelectedNode);
            return;
          }
        }
      }
      AlfaGui.ShowWarning(Tr.Translate("Clipboard does not contain a valid definition."));
    }
  }
}
