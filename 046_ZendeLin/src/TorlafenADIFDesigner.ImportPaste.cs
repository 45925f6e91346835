/*
 * Handles pasting clipboard XML onto import-scheme nodes of the designer tree and onto the nodes
 * below them. Each method reads the XML for the node the paste targets. For every recognised
 * element it either replaces the object behind that node or adds a new child to it. A replacement
 * is built fresh from the XML, keeps the old object's list position (and its name or DB column
 * where the code copies it), and becomes the target for later elements of the same paste. After
 * each change the owning scheme is saved, the tree node is rebuilt or extended, and
 * PrepareTreeUpdate is called for the changed object, in that order.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using System;
using System.Data;
using System.IO;
using System.Xml;

namespace ZendeLin
{
	public partial class AlfaADIFDesigner : ExpandDesignerBase
	{
		/// <summary>
		/// Pastes onto an import-scheme node. An ADIF_ImportScheme element replaces the whole
		/// scheme, while set, entry and workflow elements are added to it. Several elements in one
		/// paste are handled in document order.
		/// </summary>
		private void PasteInImportScheme(XmlReader reader, AlfaExplNode aNode)
		{
			// The node's Tag must hold an ADIF_ImportScheme, or this cast throws before anything
			// is read.
			ADIF_ImportScheme importScheme = (ADIF_ImportScheme)aNode.Tag;
			
			// Read walks the whole pasted XML, and ReadXml consumes each recognised element. Text
			// nodes and unknown element names are passed over.
			while (reader.Read())
			{
				switch (reader.NodeType)
				{
					case XmlNodeType.Element:
						if (reader.Name == "ADIF_ImportScheme")
						{
							ADIF_ImportScheme newScheme = new ADIF_ImportScheme();
							newScheme.ReadXml(reader);
							// The replacement keeps the old scheme's Name and Reference, so only
							// its content comes from the clipboard.
							newScheme.Name = importScheme.Name;
							newScheme.Reference = importScheme.Reference;
							// In expand mode pasted objects become read-only and hidden.
							// PropagateAccessibility is called for schemes and sets, but not in
							// the entry and workflow branches below.
							if (ms.ExpandManager.IsExpand)
							{
								newScheme.Accessibility = QuanoLix.AlfaAccessibility.ReadOnly;
								newScheme.Visibility = QuanoLix.Visibility.Hidden;
								newScheme.PropagateAccessibility();
							}
							// Swapping at the same index keeps list order. With schemes [A, B, C]
							// and B replaced, RemoveAt(1) gives [A, C] and Insert(1, new) gives
							// [A, new, C].
							int index = schemes.IndexOfObject(importScheme);
							schemes.RemoveAt(index);
							schemes.Insert(index, newScheme);
							// Re-pointing the local makes later set, entry or workflow elements of
							// the same paste go into the new scheme rather than the removed one.
							importScheme = newScheme;
							Save(newScheme);
							BuildImportSchemeNode(aNode, newScheme);
							PrepareTreeUpdate(aNode, newScheme);
						}
						else if (reader.Name == "XMLImportSet")
						{
							// The set is constructed with the current scheme. After a scheme
							// replacement earlier in this paste, that is the new scheme.
							ADIF_XmlImportSet importSet = new ADIF_XmlImportSet(importScheme);
							importSet.ReadXml(reader);
							if (ms.ExpandManager.IsExpand)
							{
								importSet.Accessibility = QuanoLix.AlfaAccessibility.ReadOnly;
								importSet.Visibility = QuanoLix.Visibility.Hidden;
								importSet.PropagateAccessibility();
							}
							// The name is made unique in the scheme's Items, the same list that
							// the entry branch below adds to.
							importSet.Name = importScheme.Items.GetUniqueName(importSet.Name);
							importScheme.Items.Add(importSet);
							Save(importScheme);
							BuildImportSchemeNode(aNode, importScheme);
							PrepareTreeUpdate(aNode, importSet);
						}
						else if (reader.Name == "DBImportSet")
						{
							ADIF_DatabaseImportSet importSet = new ADIF_DatabaseImportSet(importScheme);
							importSet.ReadXml(reader);
							if (ms.ExpandManager.IsExpand)
							{
								importSet.Accessibility = QuanoLix.AlfaAccessibility.ReadOnly;
								importSet.Visibility = QuanoLix.Visibility.Hidden;
								importSet.PropagateAccessibility();
							}
							importSet.Name = importScheme.Items.GetUniqueName(importSet.Name);
							importScheme.Items.Add(importSet);
							Save(importScheme);
							BuildImportSchemeNode(aNode, importScheme);
							PrepareTreeUpdate(aNode, importSet);
						}
						else if (reader.Name == "ADImportSet")
						{
							ADIF_ADImportSet importSet = new ADIF_ADImportSet(importScheme);
							importSet.ReadXml(reader);
							if (ms.ExpandManager.IsExpand)
							{
								importSet.Accessibility = QuanoLix.AlfaAccessibility.ReadOnly;
								importSet.Visibility = QuanoLix.Visibility.Hidden;
								importSet.PropagateAccessibility();
							}
							importSet.Name = importScheme.Items.GetUniqueName(importSet.Name);
							importScheme.Items.Add(importSet);
							Save(importScheme);
							BuildImportSchemeNode(aNode, importScheme);
							PrepareTreeUpdate(aNode, importSet);
						}
						else if (reader.Name == "FileImportSet")
						{
							ADIF_FileImportSet importSet = new ADIF_FileImportSet(importScheme);
							importSet.ReadXml(reader);
							if (ms.ExpandManager.IsExpand)
							{
								importSet.Accessibility = QuanoLix.AlfaAccessibility.ReadOnly;
								importSet.Visibility = QuanoLix.Visibility.Hidden;
								importSet.PropagateAccessibility();
							}
							importSet.Name = importScheme.Items.GetUniqueName(importSet.Name);
							importScheme.Items.Add(importSet);
							Save(importScheme);
							BuildImportSchemeNode(aNode, importScheme);
							PrepareTreeUpdate(aNode, importSet);
						}
						else if (reader.Name == "ImportEntry")
						{
							// A pasted entry joins the scheme's Items directly, not the Entries of
							// any import set.
							ADIF_ImportEntry importEntry = new ADIF_ImportEntry(importScheme);
							importEntry.ReadXml(reader);
							if (ms.ExpandManager.IsExpand)
							{
								importEntry.Accessibility = QuanoLix.AlfaAccessibility.ReadOnly;
								importEntry.Visibility = QuanoLix.Visibility.Hidden;
							}
							importEntry.Name = importScheme.Items.GetUniqueName(importEntry.Name);
							importScheme.Items.Add(importEntry);
							Save(importScheme);
							BuildImportSchemeNode(aNode, importScheme);
							PrepareTreeUpdate(aNode, importEntry);
						}
						else if (reader.Name == "Workflow")
						{
							ADIF_WorkflowEntry workflow = new ADIF_WorkflowEntry(importScheme);
							workflow.ReadXml(reader);
							if (ms.ExpandManager.IsExpand)
							{
								workflow.Accessibility = QuanoLix.AlfaAccessibility.ReadOnly;
								workflow.Visibility = QuanoLix.Visibility.Hidden;
							}
							// The name is made unique against Workflows, where the workflow is
							// added.
							workflow.Name = importScheme.Workflows.GetUniqueName(workflow.Name);
							importScheme.Workflows.Add(workflow);
							Save(importScheme);
							BuildImportSchemeNode(aNode, importScheme);
							PrepareTreeUpdate(aNode, workflow);
						}
						break;
				}
			}
		}
		
		/// <summary>
		/// Pastes onto an import-set node. Any of the four set kinds replaces the set inside the
		/// scheme's Items, while ImportEntry and SqlCommand elements are added to the set.
		/// </summary>
		private void PasteInImportSource(XmlReader reader, AlfaExplNode aNode)
		{
			// The owning scheme is looked up from the node, because both the Items list and Save
			// belong to it.
			ADIF_ImportScheme scheme = GetCurrentImportScheme(aNode);
			ADIF_ImportSet importSet = (ADIF_ImportSet)aNode.Tag;

			while (reader.Read())
			{
				switch (reader.NodeType)
				{
					case XmlNodeType.Element:
						if (reader.Name == "XMLImportSet")
						{
							ADIF_XmlImportSet newSet = new ADIF_XmlImportSet(scheme);
							newSet.ReadXml(reader);
							if (ms.ExpandManager.IsExpand)
							{
								newSet.Accessibility = QuanoLix.AlfaAccessibility.ReadOnly;
								newSet.Visibility = QuanoLix.Visibility.Hidden;
								newSet.PropagateAccessibility();
							}
							// Only the old set's name is carried over here. Everything else comes
							// from the pasted XML.
							newSet.Name = importSet.Name;
							int index = scheme.Items.IndexOfObject(importSet);
							scheme.Items.RemoveAt(index);
							scheme.Items.Insert(index, newSet);
							// Later elements of the same paste act on the new set. Without this,
							// IndexOfObject would look for an object already removed from Items.
							importSet = newSet;
							Save(scheme);
							BuildImportSetNode(aNode, newSet);
							PrepareTreeUpdate(aNode, newSet);
						}
						else if (reader.Name == "DBImportSet")
						{
							ADIF_DatabaseImportSet newSet = new ADIF_DatabaseImportSet(scheme);
							newSet.ReadXml(reader);
							if (ms.ExpandManager.IsExpand)
							{
								newSet.Accessibility = QuanoLix.AlfaAccessibility.ReadOnly;
								newSet.Visibility = QuanoLix.Visibility.Hidden;
								newSet.PropagateAccessibility();
							}
							newSet.Name = importSet.Name;
							int index = scheme.Items.IndexOfObject(importSet);
							scheme.Items.RemoveAt(index);
							scheme.Items.Insert(index, newSet);
							importSet = newSet;
							Save(scheme);
							BuildImportSetNode(aNode, newSet);
							PrepareTreeUpdate(aNode, newSet);
						}
						else if (reader.Name == "ADImportSet")
						{
							ADIF_ADImportSet newSet = new ADIF_ADImportSet(scheme);
							newSet.ReadXml(reader);
							if (ms.ExpandManager.IsExpand)
							{
								newSet.Accessibility = QuanoLix.AlfaAccessibility.ReadOnly;
								newSet.Visibility = QuanoLix.Visibility.Hidden;
								newSet.PropagateAccessibility();
							}
							newSet.Name = importSet.Name;
							int index = scheme.Items.IndexOfObject(importSet);
							scheme.Items.RemoveAt(index);
							scheme.Items.Insert(index, newSet);
							importSet = newSet;
							Save(scheme);
							BuildImportSetNode(aNode, newSet);
							PrepareTreeUpdate(aNode, newSet);
						}
						else if (reader.Name == "FileImportSet")
						{
							ADIF_FileImportSet newSet = new ADIF_FileImportSet(scheme);
							newSet.ReadXml(reader);
							if (ms.ExpandManager.IsExpand)
							{
								newSet.Accessibility = QuanoLix.AlfaAccessibility.ReadOnly;
								newSet.Visibility = QuanoLix.Visibility.Hidden;
								newSet.PropagateAccessibility();
							}
							newSet.Name = importSet.Name;
							int index = scheme.Items.IndexOfObject(importSet);
							scheme.Items.RemoveAt(index);
							scheme.Items.Insert(index, newSet);
							importSet = newSet;
							Save(scheme);
							BuildImportSetNode(aNode, newSet);
							PrepareTreeUpdate(aNode, newSet);
						}
						else if (reader.Name == "ImportEntry")
						{
							ADIF_ImportEntry importEntry = new ADIF_ImportEntry(scheme);
							importEntry.ReadXml(reader);
							if (ms.ExpandManager.IsExpand)
							{
								importEntry.Accessibility = QuanoLix.AlfaAccessibility.ReadOnly;
								importEntry.Visibility = QuanoLix.Visibility.Hidden;
							}
							// Here the entry goes into the set's Entries and is made unique there,
							// and it gets a back-reference to the set on the next line.
							importEntry.Name = importSet.Entries.GetUniqueName(importEntry.Name);
							importEntry.ImportSet = importSet;
							importSet.Entries.Add(importEntry);
							Save(scheme);
							BuildImportSetNode(aNode, importSet);
							PrepareTreeUpdate(aNode, importSet);
						}
						else if (reader.Name == "SqlCommand")
						{
							// The Type, ApplyTo and CommandType read from the XML are overwritten.
							// Under an import set, a pasted command is always an OnActivate DML
							// statement applied locally.
							ADIF_SqlCommand sqlCommand = new ADIF_SqlCommand();
							sqlCommand.ReadXml(reader);
							sqlCommand.Name = importSet.SqlCommands.GetUniqueName(sqlCommand.Name);
							sqlCommand.Type = "OnActivate";
							sqlCommand.ApplyTo = ADIF_SqlCommandObject.local;
							sqlCommand.CommandType = ADIF_SqlCommandType.DMLStatement;
							importSet.AddCommand(sqlCommand);
							Save(scheme);
							BuildImportSetNode(aNode, importSet);
							PrepareTreeUpdate(aNode, sqlCommand);
                        }
						break;
				}
			}
		}
		
		/// <summary>
		/// Pastes onto an import-entry node. An ImportEntry element replaces the entry where it
		/// lives, and SqlCommand, Attribute, Relation and Index elements are added to it.
		/// </summary>
		private void PasteInImportEntry(XmlReader reader, AlfaExplNode aNode)
		{
			ADIF_ImportScheme scheme = GetCurrentImportScheme(aNode);
			ADIF_ImportEntry importEntry = (ADIF_ImportEntry)aNode.Tag;

			while (reader.Read())
			{
				switch (reader.NodeType)
				{
					case XmlNodeType.Element:
						if (reader.Name == "ImportEntry")
						{
							ADIF_ImportEntry newEntry = new ADIF_ImportEntry(scheme);
							newEntry.ReadXml(reader);
							newEntry.Name = importEntry.Name;
							// An entry lives either in its parent set's Entries or directly in the
							// scheme's Items. The parent node's tag decides which list is
							// searched, and the swap keeps the entry's position in that list.
							if (aNode.Parent.Tag is ADIF_ImportSet)
							{
								ADIF_ImportEntryArray entries = ((ADIF_ImportSet)aNode.Parent.Tag).Entries;
								int index = entries.IndexOfObject(importEntry);
								entries.RemoveAt(index);
								entries.Insert(index, newEntry);
							}
							else
							{
								int index = scheme.Items.IndexOfObject(importEntry);
								scheme.Items.RemoveAt(index);
								scheme.Items.Insert(index, newEntry);
							}
							// Later child elements in the same paste are then added to the new
							// entry.
							importEntry = newEntry;
							
							Save(scheme);
							BuildImportEntryNode(aNode, newEntry);
							PrepareTreeUpdate(aNode, newEntry);
						}
						else if (reader.Name == "SqlCommand")
						{
							ADIF_SqlCommand sqlCommand = new ADIF_SqlCommand();
							sqlCommand.ReadXml(reader);
							// Unlike under an import set, the command keeps the Type and other
							// settings read from the XML.
							sqlCommand.Name = importEntry.SqlCommands.GetUniqueName(sqlCommand.Name);
							importEntry.AddCommand(sqlCommand);
							Save(scheme);
							// A command group is built from the command's own Type, so the tree
							// node is created under the group matching that type.
							ADIF_CommandGroup sqlCommandGroup = new ADIF_CommandGroup(importEntry, sqlCommand.Type);
							CreateEntryItemNode(aNode, sqlCommandGroup, sqlCommand);
							PrepareTreeUpdate(aNode, sqlCommand);
						}
						else if (reader.Name == "Attribute")
						{
							ADIF_Attribute attribute = new ADIF_Attribute();
							attribute.ReadXml(reader);
							// Attributes are made unique by DBColumn, not by name, within the
							// entry's Attributes.
							attribute.DBColumn = importEntry.Attributes.GetUniqueName(attribute.DBColumn);
							importEntry.Attributes.Add(attribute);
							Save(scheme);
							CreateEntryItemNode(aNode, importEntry.Attributes, attribute);
							PrepareTreeUpdate(aNode, attribute);
						}
						else if (reader.Name == "Relation")
						{
							// Relations and indexes are added without renaming, so copies equal to
							// existing ones are kept as pasted.
							ADIF_Relation relation = new ADIF_Relation();
							relation.ReadXml(reader);
							importEntry.Relations.Add(relation);
							Save(scheme);
							CreateEntryItemNode(aNode, importEntry.Relations, relation);
							PrepareTreeUpdate(aNode, relation);
						}
						else if (reader.Name == "Index")
						{
							ADIF_Index index = new ADIF_Index();
							index.ReadXml(reader);
							importEntry.Indexes.Add(index);
							Save(scheme);
							CreateEntryItemNode(aNode, importEntry.Indexes, index);
							PrepareTreeUpdate(aNode, index);
						}
						break;
				}
			}
		}
		
		/// <summary>
		/// Method to indicate if sub-commands are allowed in the entry. In particular, sub-commands are allowed
		/// in export entries with *type* equal to `File`.
		/// </summary>
		/// <param name="anEntry">The related entry.</param>
		/// <returns>true if sub-commands are allowed, false otherwise.</returns>
		private bool PasteSubCommandsAllowedInEntry(ADIF_Entry anEntry)
        {
			// The result starts false and stays false on any exception. The as-cast gives null for
			// anything that is not an ADIF_ExportEntry, so only export entries whose ExportType is
			// CSV return true.
			bool status = false;
			try
            {
				ADIF_ExportEntry exportEntry = anEntry as ADIF_ExportEntry;
				if (exportEntry != null && exportEntry.ExportType == ADIF_ExportType.CSV)
                    status = true;
			}
			catch (Exception) { }
			return status;
		}
		
		/// <summary>
		/// Pastes SqlCommand elements onto a command-group node. Each command gets the group's Type
		/// and is added to the container shown as the group's parent node.
		/// </summary>
		private void PasteInSqlCommandGroup(XmlReader reader, AlfaExplNode aNode)
		{
			ADIF_CommandGroup cGroup = (ADIF_CommandGroup)aNode.Tag;
			ADIF_Scheme scheme = GetCurrentScheme(aNode);
			// The parent node's tag must implement ADIF_ICommandContainer, or this cast throws.
			ADIF_ICommandContainer cServer = (ADIF_ICommandContainer)aNode.Parent.Tag;
			
			while (reader.Read())
			{
				switch (reader.NodeType)
				{
					case XmlNodeType.Element:
						if (reader.Name == "SqlCommand")
						{
							ADIF_SqlCommand sqlCommand = new ADIF_SqlCommand();
							sqlCommand.ReadXml(reader);
							sqlCommand.Type = cGroup.Type;
							sqlCommand.Name = cServer.SqlCommands.GetUniqueName(sqlCommand.Name);
							ADIF_Entry entry = GetCurrentEntry(aNode);
							// A command that carries sub-commands is refused unless the current
							// entry allows them. The throw comes before AddCommand and Save, so
							// that command is not stored, but commands from earlier elements of
							// the same paste are already saved.
							if(sqlCommand.SqlCommands.Count > 0 && !PasteSubCommandsAllowedInEntry(entry))
                            {
								throw new QuanoLix.AlfaSolutionException(Tr.Translate("SQL sub-commands are not allowed in the selected entry."));
							}
							cServer.AddCommand(sqlCommand);
							Save(scheme);
							AlfaExplNode newNode = CreateEntryGroupItemNode(aNode, sqlCommand);
							SetNodeImage(newNode, sqlCommand);
							PrepareTreeUpdate(aNode, sqlCommand);
						}
						break;
				}
			}
		}
		
		/// <summary>
		/// Pastes onto a group node below an entry. Each element kind is used only when the node's
		/// tag is the matching array or command-group type.
		/// </summary>
		private void PasteInEntryGroup(XmlReader reader, AlfaExplNode aNode)
		{
			ADIF_Scheme scheme = GetCurrentScheme(aNode);
			ADIF_Entry entry = GetCurrentEntry(aNode);
			// The entry node is needed for commands, whose tree nodes are built under the entry
			// node rather than under this group node.
			AlfaExplNode entryNode = GetCurrentEntryNode(aNode);
			
			while (reader.Read())
			{
				switch (reader.NodeType)
				{
					case XmlNodeType.Element:
						if (reader.Name == "Attribute")
						{
							// continue moves on to the next Read of the while loop. The skipped
							// element is not consumed, so reading goes on into its child nodes.
							if (! (aNode.Tag is ADIF_AttributeArray))
								continue;
							
							ADIF_Attribute attribute = new ADIF_Attribute();
							attribute.ReadXml(reader);
							// Attributes are added only for import and export entries. For any
							// other entry, the element is read and then dropped, and nothing is
							// saved.
							if (entry is ADIF_ImportEntry || entry is ADIF_ExportEntry)
							{
								attribute.DBColumn = entry.Attributes.GetUniqueName(attribute.DBColumn);
								entry.Attributes.Add(attribute);
								Save(scheme);
								CreateEntryGroupItemNode(aNode, attribute);
								PrepareTreeUpdate(aNode, attribute);
							}
						}
						else if (reader.Name == "Relation")
						{
							if (! (aNode.Tag is ADIF_RelationArray))
								continue;
							
							ADIF_Relation relation = new ADIF_Relation();
							relation.ReadXml(reader);
							// Relations, like the indexes below, are kept only for import entries.
							if (entry is ADIF_ImportEntry)
							{
								((ADIF_ImportEntry)entry).Relations.Add(relation);
								Save(scheme);
								CreateEntryGroupItemNode(aNode, relation);
								PrepareTreeUpdate(aNode, relation);
							}
						}
						else if (reader.Name == "Index")
						{
							if (! (aNode.Tag is ADIF_IndexArray))
								continue;
							
							ADIF_Index index = new ADIF_Index();
							index.ReadXml(reader);
							if (entry is ADIF_ImportEntry)
							{
								((ADIF_ImportEntry)entry).Indexes.Add(index);
								Save(scheme);
								CreateEntryGroupItemNode(aNode, index);
								PrepareTreeUpdate(aNode, index);
							}
						}
						else if (reader.Name == "SqlCommand")
						{
							if (! (aNode.Tag is ADIF_CommandGroup))
								continue;
							
							ADIF_CommandGroup cGroup = (ADIF_CommandGroup)aNode.Tag;
							ADIF_SqlCommand sqlCommand = new ADIF_SqlCommand();
							sqlCommand.ReadXml(reader);
							// The command takes the group's Type, whatever the XML said, and its
							// name is made unique in the entry's SqlCommands.
							sqlCommand.Type = cGroup.Type;
							sqlCommand.Name = entry.SqlCommands.GetUniqueName(sqlCommand.Name);
							entry.AddCommand(sqlCommand);
							Save(scheme);
							CreateEntryItemNode(entryNode, cGroup, sqlCommand);
							PrepareTreeUpdate(entryNode, sqlCommand);
						}
						
						break;
				}
			}
		}
		
		/// <summary>
		/// Pastes Attribute elements onto an attribute node, replacing it at the same position in
		/// the current entry's Attributes.
		/// </summary>
		private void PasteInAttribute(XmlReader reader, AlfaExplNode aNode)
		{
			ADIF_Scheme scheme = GetCurrentScheme(aNode);
			ADIF_Entry entry = GetCurrentEntry(aNode);
			ADIF_Attribute attribute = (ADIF_Attribute)aNode.Tag;

			while (reader.Read())
			{
				switch (reader.NodeType)
				{
					case XmlNodeType.Element:
						if (reader.Name == "Attribute")
						{
							ADIF_Attribute newAttribute = new ADIF_Attribute();
							newAttribute.ReadXml(reader);
							// The new attribute keeps the old DBColumn, the field attributes are
							// made unique by, so the column does not change.
							newAttribute.DBColumn = attribute.DBColumn;
							int index = entry.Attributes.IndexOfObject(attribute);
							entry.Attributes.RemoveAt(index);
							entry.Attributes.Insert(index, newAttribute);
							// A later Attribute in the same paste replaces this new one in turn,
							// so with several of them the last one wins.
							attribute = newAttribute;
							Save(scheme);
							BuildEntryGroupItemNode(aNode, newAttribute);
							PrepareTreeUpdate(aNode, newAttribute);
						}
						break;
				}
			}
		}
		
		/// <summary>
		/// Pastes Relation elements onto a relation node, swapping each in place within the current
		/// import entry's Relations. Unlike the attribute case, nothing from the old relation is
		/// kept.
		/// </summary>
		private void PasteInRelation(XmlReader reader, AlfaExplNode aNode)
		{
			ADIF_ImportScheme scheme = GetCurrentImportScheme(aNode);
			ADIF_ImportEntry importEntry = GetCurrentImportEntry(aNode);
			ADIF_Relation relation = (ADIF_Relation)aNode.Tag;

			while (reader.Read())
			{
				switch (reader.NodeType)
				{
					case XmlNodeType.Element:
						if (reader.Name == "Relation")
						{
							ADIF_Relation newRelation = new ADIF_Relation();
							newRelation.ReadXml(reader);
							int index = importEntry.Relations.IndexOfObject(relation);
							importEntry.Relations.RemoveAt(index);
							importEntry.Relations.Insert(index, newRelation);
							// Re-pointing lets a later Relation in the same paste find and replace
							// this one, so the last pasted relation ends up in the list.
							relation = newRelation;
							Save(scheme);
							BuildEntryGroupItemNode(aNode, newRelation);
							PrepareTreeUpdate(aNode, newRelation);
						}
						break;
				}
			}
		}
		
		/// <summary>
		/// Pastes Index elements onto an index node, replacing the index at the same position in
		/// the import entry's Indexes. Nothing from the old index is kept.
		/// </summary>
		private void PasteInIndex(XmlReader reader, AlfaExplNode aNode)
		{
			ADIF_ImportScheme scheme = GetCurrentImportScheme(aNode);
			ADIF_ImportEntry importEntry = GetCurrentImportEntry(aNode);
			ADIF_Index index = (ADIF_Index)aNode.Tag;

			while (reader.Read())
			{
				switch (reader.NodeType)
				{
					case XmlNodeType.Element:
						if (reader.Name == "Index")
						{
							ADIF_Index newIndex = new ADIF_Index();
							newIndex.ReadXml(reader);
							// objIndex is the list position, because the name index already holds
							// the ADIF_Index object being replaced.
							int objIndex = importEntry.Indexes.IndexOfObject(index);
							importEntry.Indexes.RemoveAt(objIndex);
							importEntry.Indexes.Insert(objIndex, newIndex);
							index = newIndex;
							Save(scheme);
							BuildEntryGroupItemNode(aNode, newIndex);
							PrepareTreeUpdate(aNode, newIndex);
						}
						break;
				}
			}
		}
	}
}
