/*
 * These methods paste XML from a reader onto the object behind a selected designer tree node. Each
 * method reads forward through the reader and acts only on elements whose names it knows. An
 * element either replaces or overwrites the node's object, keeping its name and its slot, or adds
 * a new child under a unique name. Each handled element is followed by Save, a rebuild of the
 * node's tree part, and PrepareTreeUpdate. When ms.ExpandManager.IsExpand is set, pasted objects
 * become Public and Visible. After a replacement the local reference points at the new object, so
 * later elements in the same paste attach to it.
 */
using System;
using System.Xml;
using System.Data;
using System.Drawing.Drawing2D;
using System.Security;
using System.Security.Cryptography;
using System.Resources;

using AlfaCore;
using QuanoLix;
using PrideRen;
namespace ZendeLin {
  public partial class AlfaADIFDesigner : ExpandDesignerBase {
    /// <summary>
    /// Replaces the SQL command behind aNode with one built from each SqlCommand element. The new
    /// command sits at the same index, either in the parent command's SqlCommands or in the current
    /// container's SqlCommands.
    /// </summary>
    private void PasteInSqlCommand(XmlReader reader, AlfaExplNode aNode) {
      ADIF_Scheme aScheme = GetCurrentScheme(aNode);
      ADIF_ICommandContainer aContainer = GetCurrentCommandContainer(aNode);
      ADIF_SqlCommand oldCommand = (ADIF_SqlCommand) aNode.Tag;
      AlfaExplNode parentNode = aNode.Parent as AlfaExplNode;
            
      while ( reader.Read() ) {
        switch ( reader.NodeType ) {
          case XmlNodeType.Element :
            if ( reader.Name == "SqlCommand" ) {
              ADIF_SqlCommand command = new ADIF_SqlCommand();
              command.ReadXml(reader);
              // The pasted command takes over the replaced command's Type and Name, so only its
              // body and subcommands come from the clipboard.
              command.Type = oldCommand.Type;
              command.Name = oldCommand.Name;
              ADIF_Entry parentEntry = oldCommand.GetParentEntry();

              // The check runs before any list is touched, so a rejected paste throws and leaves
              // the model and the tree unchanged.
              if ( command.SqlCommands.Count > 0 && ! PasteSubCommandsAllowedInEntry(parentEntry) )
                throw new AlfaSolutionException(Tr.Translate("SQL sub-commands are not allowed in the selected entry."));
                                
              // проверка ссылки на родительский объект
              if ( aNode.Parent.Tag is ADIF_SqlCommand ) { // каскадирование
                ADIF_SqlCommand parentCommand = ( ADIF_SqlCommand ) aNode.Parent.Tag;
                // A remove-then-insert at the same index keeps sibling order. For example, [a, b,
                // old, c] with old at index 2 becomes [a, b, new, c].
                int oldIndex = parentCommand.SqlCommands.IndexOfObject(oldCommand);
                if ( oldIndex < 0 ) throw new AlfaSolutionException(Tr.Translate("The SQL command to replace was not found."));
                parentCommand.SqlCommands.RemoveAt(oldIndex);
                parentCommand.SqlCommands.Insert(oldIndex, command);
                parentCommand.SqlCommands[oldIndex].SqlCommands = command.SqlCommands;
                command.Parent = parentCommand;
              } else {
                // A top-level command is looked up and replaced in the container found for aNode.
                // A miss throws before anything is removed.
                int oldIndex = aContainer.SqlCommands.IndexOfObject(oldCommand);
                if ( oldIndex < 0 ) throw new AlfaSolutionException(Tr.Translate("The SQL command to replace was not found."));
                aContainer.SqlCommands.RemoveAt(oldIndex);
                aContainer.SqlCommands.Insert(oldIndex, command);
                aContainer.SqlCommands[oldIndex].SqlCommands = command.SqlCommands;
                // The top-level branch sets Owner to the container; the nested branch sets Parent
                // to the parent command.
                command.Owner = aContainer;
              }              
              
              // The whole scheme is saved, not just the command, since the command lives inside
              // it.
              Save(aScheme);
                            
              // The next SqlCommand element in the same paste must find the command just inserted.
              // The removed one is no longer in the list, so IndexOfObject would return -1 and the
              // method would throw.
              oldCommand = command;
              // обработка вставленных подузлов
              SetNodeImage(aNode, command);
              // Child nodes are cleared and then recreated one per subcommand, so the tree mirrors
              // command.SqlCommands in order.
              if ( aNode.Nodes != null ) aNode.Nodes.Clear();
              for ( int i = 0; i < command.SqlCommands.Count; i++ )
                CreateSqlSubCommandNode(aNode, command.SqlCommands[i]);
              
              // The property grid is refreshed for SelectedNode, whichever node that is, not for
              // aNode directly.
              SetPropertyGridObject(SelectedNode);
              PrepareTreeUpdate(aNode, command);
            }
            break;
        }
      }      
    }
    
    /// <summary>
    /// Unlike the replacing methods, this one reads the Workflow element into the existing entry
    /// object. References to the entry stay valid.
    /// </summary>
    private void PasteInWorkflowEntry(XmlReader reader, AlfaExplNode aNode) {
      ADIF_Scheme aScheme = GetCurrentScheme(aNode);
      ADIF_WorkflowEntry entry = (ADIF_WorkflowEntry) aNode.Tag;

      while ( reader.Read() ) {
        switch ( reader.NodeType ) {
          case XmlNodeType.Element :
            if ( reader.Name == "Workflow" ) {
              // The name is captured before ReadXml and restored after it. The entry keeps its
              // name whatever the pasted XML holds.
              string tmpName = entry.Name;
              entry.ReadXml(reader);
              
              // In expand mode the entry is forced to Public and Visible after reading, overriding
              // values from the XML.
              if ( ms.ExpandManager.IsExpand ) {
                entry.Accessibility = AlfaAccessibility.Public;
                entry.Visibility = Visibility.Visible;
              }

              entry.Name = tmpName;
              
              Save(aScheme);
              BuildWorkflowEntryNode(aNode, entry);
              PrepareTreeUpdate(aNode, entry);
            }
            break;
        }
      }
    }

    /// <summary>
    /// Reads an Event element into the existing event entry and keeps the entry's name. There is no
    /// expand-mode adjustment here, unlike the workflow paste.
    /// </summary>
    private void PasteInEventEntry(XmlReader reader, AlfaExplNode aNode) {
      ADIF_Scheme aScheme = GetCurrentScheme(aNode);
      ADIF_EventEntry entry = (ADIF_EventEntry) aNode.Tag;

      while ( reader.Read() ) {
        switch ( reader.NodeType ) {
          case XmlNodeType.Element :
            if ( reader.Name == "Event" ) {
              string tmpName = entry.Name;
              entry.ReadXml(reader);
              entry.Name = tmpName;
              Save(aScheme);
              BuildEventEntryNode(aNode, entry);
              PrepareTreeUpdate(aNode, entry);
            }
            break;
        }
      }
    }

    /// <summary>
    /// Handles pastes onto an export scheme node. An ADIF_ExportScheme element replaces the whole
    /// scheme in the schemes list. Set and ExportEntry elements are added as new items of the
    /// current scheme.
    /// </summary>
    private void PasteInExportScheme(XmlReader reader, AlfaExplNode aNode) {
      ADIF_ExportScheme parentScheme = (ADIF_ExportScheme) aNode.Tag;

      while ( reader.Read() ) {
        switch ( reader.NodeType ) {
          case XmlNodeType.Element :
            if ( reader.Name == "ADIF_ExportScheme" ) {
              ADIF_ExportScheme newScheme = new ADIF_ExportScheme();
              newScheme.ReadXml(reader);
              // Name and Reference come from the scheme being replaced, so the new object takes
              // over its identity.
              newScheme.Name = parentScheme.Name;
              newScheme.Reference = parentScheme.Reference;
              
              if ( ms.ExpandManager.IsExpand ) {
                newScheme.Accessibility = AlfaAccessibility.Public;
                newScheme.Visibility = Visibility.Visible;
                // PropagateAccessibility is called after the scheme's own flags are set, so the
                // expand-mode values reach its contents.
                newScheme.PropagateAccessibility();
              }

              // The replacement goes in at the old position, so the scheme list order is
              // unchanged.
              int oldPosition = schemes.IndexOfObject(parentScheme);
              schemes.RemoveAt(oldPosition);
              schemes.Insert(oldPosition, newScheme);
              parentScheme = newScheme;
              
              // Saves the new object; later elements of the paste are added to it.
              Save(newScheme);
              BuildExportSchemeNode(aNode, newScheme);
              PrepareTreeUpdate(aNode, newScheme);
            }
            else if ( reader.Name == "XMLExportSet" ) {

              // The set is constructed with the current scheme. If a scheme element came earlier
              // in this paste, that is the newly inserted scheme.
              ADIF_XmlExportSet xmlExportSet = new ADIF_XmlExportSet(parentScheme);
              xmlExportSet.ReadXml(reader);
              
              if ( ms.ExpandManager.IsExpand ) {
                xmlExportSet.Accessibility = AlfaAccessibility.Public;
                xmlExportSet.Visibility = Visibility.Visible;
                xmlExportSet.PropagateAccessibility();
              }
              
              // GetUniqueName runs before Add, so a pasted set never collides with an existing
              // item name in the scheme.
              xmlExportSet.Name = parentScheme.Items.GetUniqueName(xmlExportSet.Name);
              parentScheme.Items.Add(xmlExportSet);

              Save(parentScheme);
              // The whole scheme node is rebuilt, while PrepareTreeUpdate receives the added set
              // itself.
              BuildExportSchemeNode(aNode, parentScheme);
              PrepareTreeUpdate(aNode, xmlExportSet);
            }
            else if ( reader.Name == "DBExportSet" ) {

              ADIF_DatabaseExportSet dbExportSet = new ADIF_DatabaseExportSet(parentScheme);
              dbExportSet.ReadXml(reader);
              
              if ( ms.ExpandManager.IsExpand ) {
                dbExportSet.Accessibility = AlfaAccessibility.Public;
                dbExportSet.Visibility = Visibility.Visible;
                dbExportSet.PropagateAccessibility();
              }
              
              dbExportSet.Name = parentScheme.Items.GetUniqueName(dbExportSet.Name);
              parentScheme.Items.Add(dbExportSet);

              Save(parentScheme);
              BuildExportSchemeNode(aNode, parentScheme);
              PrepareTreeUpdate(aNode, dbExportSet);
            }
            else if ( reader.Name == "FileExportSet" ) {

              ADIF_FileExportSet fileExportSet = new ADIF_FileExportSet(parentScheme);
              fileExportSet.ReadXml(reader);
              
              if ( ms.ExpandManager.IsExpand ) {
                fileExportSet.Accessibility = AlfaAccessibility.Public;
                fileExportSet.Visibility = Visibility.Visible;
                fileExportSet.PropagateAccessibility();
              }
              
              fileExportSet.Name = parentScheme.Items.GetUniqueName(fileExportSet.Name);
              parentScheme.Items.Add(fileExportSet);

              Save(parentScheme);
              BuildExportSchemeNode(aNode, parentScheme);
              PrepareTreeUpdate(aNode, fileExportSet);
            }            
            else if ( reader.Name == "ExportEntry" ) {

              // Export entries get expand-mode flags but no PropagateAccessibility call, unlike
              // the three export set kinds.
              ADIF_ExportEntry exportEntry = new ADIF_ExportEntry(parentScheme);
              exportEntry.ReadXml(reader);

              if ( ms.ExpandManager.IsExpand ) {
                exportEntry.Accessibility = AlfaAccessibility.Public;
                exportEntry.Visibility = Visibility.Visible;
              }

              exportEntry.Name = parentScheme.Items.GetUniqueName(exportEntry.Name);
              parentScheme.Items.Add(exportEntry);
              Save(parentScheme);
              BuildExportSchemeNode(aNode, parentScheme);
              PrepareTreeUpdate(aNode, exportEntry);
            }
            break;
        }
      }
    }
    
    /// <summary>
    /// Handles pastes onto an export set node. A set element of any of the three kinds replaces the
    /// set, keeping its name and its index in the scheme's Items. ExportEntry and SqlCommand
    /// elements are added to the current set.
    /// </summary>
    private void PasteInExportSource(XmlReader reader, AlfaExplNode aNode) {
      ADIF_ExportScheme aScheme = GetCurrentExportScheme(aNode);
      ADIF_ExportSet exportSet = (ADIF_ExportSet) aNode.Tag;
      
      while ( reader.Read() ) {
        switch ( reader.NodeType ) {
          case XmlNodeType.Element :
            if ( reader.Name == "XMLExportSet" ) {
              ADIF_XmlExportSet newExportSet = new ADIF_XmlExportSet(aScheme);
              newExportSet.ReadXml(reader);
              // The replacement keeps the old set's name, so entries elsewhere naming the set by
              // its name still match.
              newExportSet.Name = exportSet.Name;
              if ( ms.ExpandManager.IsExpand ) {
                newExportSet.Accessibility = AlfaAccessibility.Public;
                newExportSet.Visibility = Visibility.Visible;
                newExportSet.PropagateAccessibility();
              }
              int oldIndex = aScheme.Items.IndexOfObject(exportSet);
              aScheme.Items.RemoveAt(oldIndex);
              aScheme.Items.Insert(oldIndex, newExportSet);
              // Following ExportEntry or SqlCommand elements in the same paste are added to this
              // new set, not to the removed one.
              exportSet = newExportSet;
              Save(aScheme);
              
              BuildExportSetNode(aNode, newExportSet);
              PrepareTreeUpdate(aNode, newExportSet);
            }
            else if ( reader.Name == "DBExportSet" ) {
              ADIF_DatabaseExportSet newExportSet = new ADIF_DatabaseExportSet(aScheme);
              newExportSet.ReadXml(reader);
              if ( ms.ExpandManager.IsExpand ) {
                newExportSet.Accessibility = AlfaAccessibility.Public;
                newExportSet.Visibility = Visibility.Visible;
                newExportSet.PropagateAccessibility();
              }              
              // Here the name is assigned after the expand-mode block; the result is the same as
              // in the XML branch.
              newExportSet.Name = exportSet.Name;
              int oldIndex = aScheme.Items.IndexOfObject(exportSet);
              aScheme.Items.RemoveAt(oldIndex);
              aScheme.Items.Insert(oldIndex, newExportSet);
              exportSet = newExportSet;
              Save(aScheme);
              
              BuildExportSetNode(aNode, newExportSet);
              PrepareTreeUpdate(aNode, newExportSet);
            }
            if ( reader.Name == "FileExportSet" ) {
              ADIF_FileExportSet newExportSet = new ADIF_FileExportSet(aScheme);
              newExportSet.ReadXml(reader);
              if ( ms.ExpandManager.IsExpand ) {
                newExportSet.Accessibility = AlfaAccessibility.Public;
                newExportSet.Visibility = Visibility.Visible;
                newExportSet.PropagateAccessibility();
              }              
              newExportSet.Name = exportSet.Name;
              int oldIndex = aScheme.Items.IndexOfObject(exportSet);
              aScheme.Items.RemoveAt(oldIndex);
              aScheme.Items.Insert(oldIndex, newExportSet);
              exportSet = newExportSet;
              Save(aScheme);
              
              BuildExportSetNode(aNode, newExportSet);
              PrepareTreeUpdate(aNode, newExportSet);
            }            
            else if ( reader.Name == "ExportEntry" ) {
              ADIF_ExportEntry newEntry = new ADIF_ExportEntry(aScheme);
              newEntry.ReadXml(reader);

              if ( ms.ExpandManager.IsExpand ) {
                newEntry.Accessibility = AlfaAccessibility.Public;
                newEntry.Visibility = Visibility.Visible;
              }
              
              // The name is made unique only within this set's Entries, not across the scheme's
              // Items.
              newEntry.Name = exportSet.Entries.GetUniqueName(newEntry.Name);
              exportSet.Entries.Add(newEntry);
              Save(aScheme);
              BuildExportSetNode(aNode, exportSet);
              PrepareTreeUpdate(aNode, newEntry);
            }
            if ( reader.Name == "SqlCommand" ) {
              ADIF_SqlCommand command = new ADIF_SqlCommand();
              command.ReadXml(reader);
              command.Name = exportSet.SqlCommands.GetUniqueName(command.Name);
              // Type, ApplyTo and CommandType are fixed after reading. A pasted command always
              // becomes an OnActivate external DML statement, whatever the XML said.
              command.Type = "OnActivate";
              command.ApplyTo = ADIF_SqlCommandObject.external;
              command.CommandType = ADIF_SqlCommandType.DMLStatement;
              // AddCommand is used instead of adding to SqlCommands directly. The set decides how
              // the command is attached.
              exportSet.AddCommand(command);
              Save(aScheme);
              
              BuildExportSetNode(aNode, exportSet);
              PrepareTreeUpdate(aNode, command);
            }
            break;
        }
      }
    }
    
    /// <summary>
    /// Handles pastes onto an export entry node. An ExportEntry element replaces the entry with one
    /// read from XML under the same name. An Attribute element adds a new attribute to the current
    /// entry.
    /// </summary>
    private void PasteInExportEntry(XmlReader reader, AlfaExplNode aNode) {
      ADIF_ExportScheme aScheme = GetCurrentExportScheme(aNode);
      ADIF_ExportEntry entry = (ADIF_ExportEntry) aNode.Tag;
      
      while ( reader.Read() ) {
        switch ( reader.NodeType ) {
          case XmlNodeType.Element :
            if ( reader.Name == "ExportEntry" ) {
              ADIF_ExportEntry newEntry = new ADIF_ExportEntry(aScheme);
              newEntry.ReadXml(reader);

              if ( ms.ExpandManager.IsExpand ) {
                newEntry.Accessibility = AlfaAccessibility.Public;
                newEntry.Visibility = Visibility.Visible;
              }
              
              newEntry.Name = entry.Name;
              // Where the entry lives is decided by its parent node. Under a set node it is in
              // that set's Entries; otherwise it is one of the scheme's Items.
              if ( aNode.Parent.Tag is ADIF_ExportSet ) {
                ADIF_ExportEntryArray tmpEntries = ((ADIF_ExportSet)aNode.Parent.Tag).Entries;
                int oldIndex = tmpEntries.IndexOfObject(entry);
                tmpEntries.RemoveAt(oldIndex);
                tmpEntries.Insert(oldIndex, newEntry);
              }
              else {
                ADIF_IBaseArray tmpEntries = aScheme.Items;
                int oldIndex = tmpEntries.IndexOfObject(entry);
                tmpEntries.RemoveAt(oldIndex);
                tmpEntries.Insert(oldIndex, newEntry);
              }
              // Attribute elements later in the same paste are added to the replacement entry.
              entry = newEntry;
              Save(aScheme);
              BuildExportEntryNode(aNode, newEntry);
              PrepareTreeUpdate(aNode, newEntry);
            }
            else if ( reader.Name == "Attribute" ) {
              ADIF_Attribute attr = new ADIF_Attribute();
              attr.ReadXml(reader);
              // Uniqueness is enforced on DBColumn rather than on a name, so two pasted attributes
              // never map to the same column.
              attr.DBColumn = entry.Attributes.GetUniqueName(attr.DBColumn);
              entry.Attributes.Add(attr);
              Save(aScheme);
              // Only one node is added for the new attribute; the rest of the entry's subtree is
              // not rebuilt.
              CreateEntryItemNode(aNode, entry.Attributes, attr);
              PrepareTreeUpdate(aNode, attr);
            }
            break;
        }
      }
    }
  }
}
