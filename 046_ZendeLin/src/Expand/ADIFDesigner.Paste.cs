/*
 * Applies an XML fragment, read element by element from an XmlReader, to the designer object
 * behind a selected explorer node. Each PasteIn method handles one kind of target node. Matching
 * elements either replace the node's object or are added as new children. A replacement is put
 * back at the same list index and keeps the old identifying name; an added child gets a name made
 * unique in its collection. After every pasted element the owning scheme is saved, the node is
 * rebuilt, and PrepareTreeUpdate is called. When ms.ExpandManager.IsExpand is set, pasted objects
 * are forced public and visible.
 */
using System;
using System.Runtime.CompilerServices;
using System.Xml;
using System.Xml.Schema;
using QuanoLix;
using AlfaCore;
using PrideRen;
using PrideRen.Expand;

namespace ZendeLin.Expand;
public partial class ADIFDesigner : ExpandDesigner
{
	/// <summary>
	/// Expects aNode.Tag to be an ADIF_ImportSet. Set elements replace that set, while ImportEntry
	/// and SqlCommand elements are added to it. Because iSet is reassigned on replacement, later
	/// elements in the same fragment act on the newest set.
	/// </summary>
	private void PasteInImportSource(XmlReader reader, AlfaExplNode aNode)
	{
		// The scheme is resolved once before the loop. Every Save in the loop targets it,
		// including saves after the set inside it has been replaced.
		ADIF_ImportScheme currentImportScheme = GetCurrentImportScheme(aNode);
		ADIF_ImportSet iSet = (ADIF_ImportSet)aNode.Tag;
		while (reader.Read())
		{
			// Text, whitespace and end-tag nodes are skipped, so only start elements are
			// dispatched by name.
			if (reader.NodeType != XmlNodeType.Element)
			{
				continue;
			}
			if (reader.Name == "XMLImportSet")
			{
				ADIF_XmlImportSet aDIF_XmlImportSet = new ADIF_XmlImportSet(currentImportScheme);
				aDIF_XmlImportSet.ReadXml(reader);
				// In expand mode the pasted set is made public and visible before
				// PropagateAccessibility is called on it.
				if (ms.ExpandManager.IsExpand)
				{
					aDIF_XmlImportSet.Accessibility = AlfaAccessibility.Public;
					aDIF_XmlImportSet.Visibility = Visibility.Visible;
					aDIF_XmlImportSet.PropagateAccessibility();
				}
				// The pasted set takes the old set's name and slot. For example, pasting a set
				// read as "Orders" onto a set named "Customers" at index 2 leaves a set named
				// "Customers" at index 2.
				aDIF_XmlImportSet.Name = iSet.Name;
				int index = currentImportScheme.Items.IndexOfObject(iSet);
				// Removing and then inserting at the same index keeps the order of the scheme's
				// other items.
				currentImportScheme.Items.RemoveAt(index);
				currentImportScheme.Items.Insert(index, aDIF_XmlImportSet);
				// Later elements must find this new object in Items, because the old set is no
				// longer there.
				iSet = aDIF_XmlImportSet;
				// The scheme is saved before the node is rebuilt, so the tree reflects stored
				// state.
				Save(currentImportScheme);
				BuildImportSetNode(aNode, aDIF_XmlImportSet);
				PrepareTreeUpdate(aNode, aDIF_XmlImportSet);
			}
			else if (reader.Name == "DBImportSet")
			{
				// Same replace-in-place steps as the XML set branch, for a database set.
				ADIF_DatabaseImportSet aDIF_DatabaseImportSet = new ADIF_DatabaseImportSet(currentImportScheme);
				aDIF_DatabaseImportSet.ReadXml(reader);
				if (ms.ExpandManager.IsExpand)
				{
					aDIF_DatabaseImportSet.Accessibility = AlfaAccessibility.Public;
					aDIF_DatabaseImportSet.Visibility = Visibility.Visible;
					aDIF_DatabaseImportSet.PropagateAccessibility();
				}
				aDIF_DatabaseImportSet.Name = iSet.Name;
				int index2 = currentImportScheme.Items.IndexOfObject(iSet);
				currentImportScheme.Items.RemoveAt(index2);
				currentImportScheme.Items.Insert(index2, aDIF_DatabaseImportSet);
				iSet = aDIF_DatabaseImportSet;
				Save(currentImportScheme);
				BuildImportSetNode(aNode, aDIF_DatabaseImportSet);
				PrepareTreeUpdate(aNode, aDIF_DatabaseImportSet);
			}
			else if (reader.Name == "ADImportSet")
			{
				// Same replace-in-place steps, for an ADImportSet element.
				ADIF_ADImportSet aDIF_ADImportSet = new ADIF_ADImportSet(currentImportScheme);
				aDIF_ADImportSet.ReadXml(reader);
				if (ms.ExpandManager.IsExpand)
				{
					aDIF_ADImportSet.Accessibility = AlfaAccessibility.Public;
					aDIF_ADImportSet.Visibility = Visibility.Visible;
					aDIF_ADImportSet.PropagateAccessibility();
				}
				aDIF_ADImportSet.Name = iSet.Name;
				int index3 = currentImportScheme.Items.IndexOfObject(iSet);
				currentImportScheme.Items.RemoveAt(index3);
				currentImportScheme.Items.Insert(index3, aDIF_ADImportSet);
				iSet = aDIF_ADImportSet;
				Save(currentImportScheme);
				BuildImportSetNode(aNode, aDIF_ADImportSet);
				PrepareTreeUpdate(aNode, aDIF_ADImportSet);
			}
			else if (reader.Name == "FileImportSet")
			{
				// Same replace-in-place steps, for a file set.
				ADIF_FileImportSet aDIF_FileImportSet = new ADIF_FileImportSet(currentImportScheme);
				aDIF_FileImportSet.ReadXml(reader);
				if (ms.ExpandManager.IsExpand)
				{
					aDIF_FileImportSet.Accessibility = AlfaAccessibility.Public;
					aDIF_FileImportSet.Visibility = Visibility.Visible;
					aDIF_FileImportSet.PropagateAccessibility();
				}
				aDIF_FileImportSet.Name = iSet.Name;
				int index4 = currentImportScheme.Items.IndexOfObject(iSet);
				currentImportScheme.Items.RemoveAt(index4);
				currentImportScheme.Items.Insert(index4, aDIF_FileImportSet);
				iSet = aDIF_FileImportSet;
				Save(currentImportScheme);
				BuildImportSetNode(aNode, aDIF_FileImportSet);
				PrepareTreeUpdate(aNode, aDIF_FileImportSet);
			}
			else if (reader.Name == "ImportEntry")
			{
				// Unlike set elements, an ImportEntry is added as a new child of the current set
				// rather than replacing anything.
				ADIF_ImportEntry aDIF_ImportEntry = new ADIF_ImportEntry(currentImportScheme);
				aDIF_ImportEntry.ReadXml(reader);
				// Entries get public and visible in expand mode but, unlike sets,
				// PropagateAccessibility is not called.
				if (ms.ExpandManager.IsExpand)
				{
					aDIF_ImportEntry.Accessibility = AlfaAccessibility.Public;
					aDIF_ImportEntry.Visibility = Visibility.Visible;
				}
				// The name is made unique within the set's Entries, so pasting the same entry
				// twice yields two entries with distinct names.
				aDIF_ImportEntry.Name = iSet.Entries.GetUniqueName(aDIF_ImportEntry.Name);
				// The back-reference to the owning set is assigned before the entry joins the
				// set's Entries.
				aDIF_ImportEntry.ImportSet = iSet;
				iSet.Entries.Add(aDIF_ImportEntry);
				Save(currentImportScheme);
				BuildImportSetNode(aNode, iSet);
				PrepareTreeUpdate(aNode, iSet);
			}
			else
			{
				// Any other element name is ignored.
				if (!(reader.Name == "SqlCommand"))
				{
					continue;
				}
				ADIF_SqlCommand aDIF_SqlCommand = new ADIF_SqlCommand();
				aDIF_SqlCommand.ReadXml(reader);
				// The name is made unique among the set's SqlCommands.
				aDIF_SqlCommand.Name = iSet.SqlCommands.GetUniqueName(aDIF_SqlCommand.Name);
				// These three properties are set after ReadXml, so whatever type, target and
				// command type the XML carried is overwritten.
				aDIF_SqlCommand.Type = "OnActivate";
				aDIF_SqlCommand.ApplyTo = ADIF_SqlCommandObject.external;
				aDIF_SqlCommand.CommandType = ADIF_SqlCommandType.DMLStatement;
				iSet.AddCommand(aDIF_SqlCommand);
				Save(currentImportScheme);
				BuildImportSetNode(aNode, iSet);
				PrepareTreeUpdate(aNode, aDIF_SqlCommand);
			}
		}
	}

	/// <summary>
	/// Expects aNode.Tag to be an ADIF_ImportEntry. An ImportEntry element replaces it, while
	/// SqlCommand, Attribute, Relation and Index elements are appended to the current entry.
	/// </summary>
	private void PasteInImportEntry(XmlReader reader, AlfaExplNode aNode)
	{
		ADIF_ImportScheme currentImportScheme = GetCurrentImportScheme(aNode);
		ADIF_ImportEntry currentEntry = (ADIF_ImportEntry)aNode.Tag;
		while (reader.Read())
		{
			if (reader.NodeType != XmlNodeType.Element)
			{
				continue;
			}
			if (reader.Name == "ImportEntry")
			{
				ADIF_ImportEntry aDIF_ImportEntry = new ADIF_ImportEntry(currentImportScheme);
				aDIF_ImportEntry.ReadXml(reader);
				// The replacement keeps the old entry's name.
				aDIF_ImportEntry.Name = currentEntry.Name;
				// Where the entry lives depends on the parent node. Under a set node it sits in
				// that set's Entries; otherwise it sits directly in the scheme's Items.
				if (aNode.Parent.Tag is ADIF_ImportSet)
				{
					ADIF_ImportEntryArray entries = ((ADIF_ImportSet)aNode.Parent.Tag).Entries;
					int index = entries.IndexOfObject(currentEntry);
					entries.RemoveAt(index);
					entries.Insert(index, aDIF_ImportEntry);
				}
				else
				{
					int index2 = currentImportScheme.Items.IndexOfObject(currentEntry);
					currentImportScheme.Items.RemoveAt(index2);
					currentImportScheme.Items.Insert(index2, aDIF_ImportEntry);
				}
				// Later elements in the fragment are added to the replacement entry.
				currentEntry = aDIF_ImportEntry;
				Save(currentImportScheme);
				BuildImportEntryNode(aNode, aDIF_ImportEntry);
				PrepareTreeUpdate(aNode, aDIF_ImportEntry);
			}
			else if (reader.Name == "SqlCommand")
			{
				ADIF_SqlCommand aDIF_SqlCommand = new ADIF_SqlCommand();
				aDIF_SqlCommand.ReadXml(reader);
				// The command keeps the Type it was read with; only its name is made unique.
				aDIF_SqlCommand.Name = currentEntry.SqlCommands.GetUniqueName(aDIF_SqlCommand.Name);
				currentEntry.AddCommand(aDIF_SqlCommand);
				Save(currentImportScheme);
				// A group is built from the command's own Type so the new node is placed under the
				// matching group of the entry node.
				ADIF_CommandGroup cmdGroup = new ADIF_CommandGroup(currentEntry, aDIF_SqlCommand.Type);
				CreateEntryItemNode(aNode, cmdGroup, aDIF_SqlCommand);
				PrepareTreeUpdate(aNode, aDIF_SqlCommand);
			}
			else if (reader.Name == "Attribute")
			{
				ADIF_Attribute aDIF_Attribute = new ADIF_Attribute();
				aDIF_Attribute.ReadXml(reader);
				// Attributes are made unique by DBColumn, not by Name.
				aDIF_Attribute.DBColumn = currentEntry.Attributes.GetUniqueName(aDIF_Attribute.DBColumn);
				currentEntry.Attributes.Add(aDIF_Attribute);
				Save(currentImportScheme);
				CreateEntryItemNode(aNode, currentEntry.Attributes, aDIF_Attribute);
				PrepareTreeUpdate(aNode, aDIF_Attribute);
			}
			else if (reader.Name == "Relation")
			{
				ADIF_Relation aDIF_Relation = new ADIF_Relation();
				aDIF_Relation.ReadXml(reader);
				// Relations and indexes are appended with no name de-duplication.
				currentEntry.Relations.Add(aDIF_Relation);
				Save(currentImportScheme);
				CreateEntryItemNode(aNode, currentEntry.Relations, aDIF_Relation);
				PrepareTreeUpdate(aNode, aDIF_Relation);
			}
			else if (reader.Name == "Index")
			{
				ADIF_Index aDIF_Index = new ADIF_Index();
				aDIF_Index.ReadXml(reader);
				currentEntry.Indexes.Add(aDIF_Index);
				Save(currentImportScheme);
				CreateEntryItemNode(aNode, currentEntry.Indexes, aDIF_Index);
				PrepareTreeUpdate(aNode, aDIF_Index);
			}
		}
	}

	/// <summary>
	/// Returns true only for an export entry whose ExportType is SYSTEM. Null, import entries and
	/// other export types give false, and any exception while checking is swallowed and also gives
	/// false.
	/// </summary>
	private bool PasteSubCommandsAllowedInEntry(ADIF_Entry anEntry)
	{
		bool result = false;
		try
		{
			if (anEntry is ADIF_ExportEntry aDIF_ExportEntry && aDIF_ExportEntry.ExportType == ADIF_ExportType.SYSTEM)
			{
				result = true;
			}
		}
		catch (Exception)
		{
		}
		return result;
	}

	/// <summary>
	/// aNode is a command group node, and its parent node's Tag is the command container. Each
	/// pasted SqlCommand is added to that container under the group's type.
	/// </summary>
	private void PasteInSqlCommandGroup(XmlReader reader, AlfaExplNode aNode)
	{
		ADIF_CommandGroup cmdGroup = (ADIF_CommandGroup)aNode.Tag;
		ADIF_Scheme currentScheme = GetCurrentScheme(aNode);
		ADIF_ICommandContainer currentCommandContainer = (ADIF_ICommandContainer)aNode.Parent.Tag;
		while (reader.Read())
		{
			if (reader.NodeType != XmlNodeType.Element || !(reader.Name == "SqlCommand"))
			{
				continue;
			}
			ADIF_SqlCommand aDIF_SqlCommand = new ADIF_SqlCommand();
			aDIF_SqlCommand.ReadXml(reader);
			// Overwriting Type with the group's Type makes the command land in the group it was
			// pasted on, whatever type the XML carried.
			aDIF_SqlCommand.Type = cmdGroup.Type;
			aDIF_SqlCommand.Name = currentCommandContainer.SqlCommands.GetUniqueName(aDIF_SqlCommand.Name);
			ADIF_Entry currentEntry = GetCurrentEntry(aNode);
			// This check runs before AddCommand, so a rejected command leaves the container
			// unchanged. Commands from earlier elements in the fragment stay saved, because the
			// throw ends the loop.
			if (aDIF_SqlCommand.SqlCommands.Count > 0 && !PasteSubCommandsAllowedInEntry(currentEntry))
			{
				throw new AlfaSolutionException(Tr.Translate("SQL sub-commands are not allowed in the selected entry."));
			}
			currentCommandContainer.AddCommand(aDIF_SqlCommand);
			Save(currentScheme);
			AlfaExplNode aNode2 = CreateEntryGroupItemNode(aNode, aDIF_SqlCommand);
			// The new node's image is set from the pasted command.
			SetNodeImage(aNode2, aDIF_SqlCommand);
			PrepareTreeUpdate(aNode, aDIF_SqlCommand);
		}
	}

	/// <summary>
	/// aNode is a group node under an entry. Each element kind is accepted only when the node's Tag
	/// is the matching collection type; otherwise it is skipped.
	/// </summary>
	private void PasteInEntryGroup(XmlReader reader, AlfaExplNode aNode)
	{
		ADIF_Scheme currentScheme = GetCurrentScheme(aNode);
		ADIF_Entry currentEntry = GetCurrentEntry(aNode);
		AlfaExplNode currentEntryNode = GetCurrentEntryNode(aNode);
		while (reader.Read())
		{
			if (reader.NodeType != XmlNodeType.Element)
			{
				continue;
			}
			if (reader.Name == "Attribute")
			{
				// An Attribute pasted on a group other than the attributes group is ignored.
				if (!(aNode.Tag is ADIF_AttributeArray))
				{
					continue;
				}
				ADIF_Attribute aDIF_Attribute = new ADIF_Attribute();
				aDIF_Attribute.ReadXml(reader);
				// Attributes are accepted for import and export entries. For any other entry type
				// the attribute is read but then discarded.
				if (currentEntry is ADIF_ImportEntry || currentEntry is ADIF_ExportEntry)
				{
					aDIF_Attribute.DBColumn = currentEntry.Attributes.GetUniqueName(aDIF_Attribute.DBColumn);
					currentEntry.Attributes.Add(aDIF_Attribute);
					Save(currentScheme);
					CreateEntryGroupItemNode(aNode, aDIF_Attribute);
					PrepareTreeUpdate(aNode, aDIF_Attribute);
				}
			}
			else if (reader.Name == "Relation")
			{
				if (!(aNode.Tag is ADIF_RelationArray))
				{
					continue;
				}
				ADIF_Relation aDIF_Relation = new ADIF_Relation();
				aDIF_Relation.ReadXml(reader);
				// Relations and indexes are kept only for import entries; for export entries they
				// are read and dropped.
				if (currentEntry is ADIF_ImportEntry aDIF_ImportEntry)
				{
					aDIF_ImportEntry.Relations.Add(aDIF_Relation);
					Save(currentScheme);
					CreateEntryGroupItemNode(aNode, aDIF_Relation);
					PrepareTreeUpdate(aNode, aDIF_Relation);
				}
			}
			else if (reader.Name == "Index")
			{
				if (!(aNode.Tag is ADIF_IndexArray))
				{
					continue;
				}
				ADIF_Index aDIF_Index = new ADIF_Index();
				aDIF_Index.ReadXml(reader);
				if (currentEntry is ADIF_ImportEntry aDIF_ImportEntry2)
				{
					aDIF_ImportEntry2.Indexes.Add(aDIF_Index);
					Save(currentScheme);
					CreateEntryGroupItemNode(aNode, aDIF_Index);
					PrepareTreeUpdate(aNode, aDIF_Index);
				}
			}
			else if (reader.Name == "SqlCommand" && aNode.Tag is ADIF_CommandGroup)
			{
				ADIF_CommandGroup cmdGroup = (ADIF_CommandGroup)aNode.Tag;
				ADIF_SqlCommand aDIF_SqlCommand = new ADIF_SqlCommand();
				aDIF_SqlCommand.ReadXml(reader);
				aDIF_SqlCommand.Type = cmdGroup.Type;
				aDIF_SqlCommand.Name = currentEntry.SqlCommands.GetUniqueName(aDIF_SqlCommand.Name);
				currentEntry.AddCommand(aDIF_SqlCommand);
				Save(currentScheme);
				CreateEntryItemNode(currentEntryNode, cmdGroup, aDIF_SqlCommand);
				PrepareTreeUpdate(currentEntryNode, aDIF_SqlCommand);
			}
		}
	}

	/// <summary>
	/// Replaces the attribute behind aNode at its index in the entry's Attributes. The old DBColumn
	/// is kept, so the pasted attribute's column name is discarded.
	/// </summary>
	private void PasteInAttribute(XmlReader reader, AlfaExplNode aNode)
	{
		ADIF_Scheme currentScheme = GetCurrentScheme(aNode);
		ADIF_Entry currentEntry = GetCurrentEntry(aNode);
		ADIF_Attribute attr = (ADIF_Attribute)aNode.Tag;
		while (reader.Read())
		{
			if (reader.NodeType == XmlNodeType.Element && reader.Name == "Attribute")
			{
				ADIF_Attribute aDIF_Attribute = new ADIF_Attribute();
				aDIF_Attribute.ReadXml(reader);
				aDIF_Attribute.DBColumn = attr.DBColumn;
				int index = currentEntry.Attributes.IndexOfObject(attr);
				currentEntry.Attributes.RemoveAt(index);
				currentEntry.Attributes.Insert(index, aDIF_Attribute);
				// Further Attribute elements in the fragment then replace the one just inserted.
				attr = aDIF_Attribute;
				Save(currentScheme);
				BuildEntryGroupItemNode(aNode, aDIF_Attribute);
				PrepareTreeUpdate(aNode, aDIF_Attribute);
			}
		}
	}

	/// <summary>
	/// Replaces the relation behind aNode in the current import entry's Relations at the same
	/// index. Nothing from the old relation is carried over.
	/// </summary>
	private void PasteInRelation(XmlReader reader, AlfaExplNode aNode)
	{
		ADIF_ImportScheme currentImportScheme = GetCurrentImportScheme(aNode);
		ADIF_ImportEntry currentImportEntry = GetCurrentImportEntry(aNode);
		ADIF_Relation relation = (ADIF_Relation)aNode.Tag;
		while (reader.Read())
		{
			if (reader.NodeType == XmlNodeType.Element && reader.Name == "Relation")
			{
				ADIF_Relation aDIF_Relation = new ADIF_Relation();
				aDIF_Relation.ReadXml(reader);
				int index = currentImportEntry.Relations.IndexOfObject(relation);
				currentImportEntry.Relations.RemoveAt(index);
				currentImportEntry.Relations.Insert(index, aDIF_Relation);
				// Keeps the index lookup for the next Relation element pointing at the newly
				// inserted relation.
				relation = aDIF_Relation;
				Save(currentImportScheme);
				BuildEntryGroupItemNode(aNode, aDIF_Relation);
				PrepareTreeUpdate(aNode, aDIF_Relation);
			}
		}
	}

	/// <summary>
	/// Same in-place replacement as relations, for the import entry's Indexes.
	/// </summary>
	private void PasteInIndex(XmlReader reader, AlfaExplNode aNode)
	{
		ADIF_ImportScheme currentImportScheme = GetCurrentImportScheme(aNode);
		ADIF_ImportEntry currentImportEntry = GetCurrentImportEntry(aNode);
		ADIF_Index index = (ADIF_Index)aNode.Tag;
		while (reader.Read())
		{
			if (reader.NodeType == XmlNodeType.Element && reader.Name == "Index")
			{
				ADIF_Index aDIF_Index = new ADIF_Index();
				aDIF_Index.ReadXml(reader);
				int index2 = currentImportEntry.Indexes.IndexOfObject(index);
				currentImportEntry.Indexes.RemoveAt(index2);
				currentImportEntry.Indexes.Insert(index2, aDIF_Index);
				index = aDIF_Index;
				Save(currentImportScheme);
				BuildEntryGroupItemNode(aNode, aDIF_Index);
				PrepareTreeUpdate(aNode, aDIF_Index);
			}
		}
	}

	/// <summary>
	/// Replaces the command behind aNode while keeping its Type and Name. The command may be a
	/// sub-command of another SqlCommand or a top-level command of the container.
	/// </summary>
	private void PasteInSqlCommand(XmlReader reader, AlfaExplNode aNode)
	{
		ADIF_Scheme currentScheme = GetCurrentScheme(aNode);
		ADIF_ICommandContainer currentCommandContainer = GetCurrentCommandContainer(aNode);
		ADIF_SqlCommand sqlCmd = (ADIF_SqlCommand)aNode.Tag;
		while (reader.Read())
		{
			if (reader.NodeType == XmlNodeType.Element && reader.Name == "SqlCommand")
			{
				ADIF_SqlCommand aDIF_SqlCommand = new ADIF_SqlCommand();
				aDIF_SqlCommand.ReadXml(reader);
				aDIF_SqlCommand.Type = sqlCmd.Type;
				aDIF_SqlCommand.Name = sqlCmd.Name;
				// The entry is taken from the command being replaced. The sub-command rule is
				// checked before any list is modified.
				ADIF_Entry parentEntry = sqlCmd.GetParentEntry();
				if (aDIF_SqlCommand.SqlCommands.Count > 0 && !PasteSubCommandsAllowedInEntry(parentEntry))
				{
					throw new AlfaSolutionException(Tr.Translate("SQL sub-commands are not allowed in the selected entry."));
				}
				// When the parent node holds a SqlCommand, the replaced command is a sub-command
				// and lives in that parent's SqlCommands.
				if (aNode.Parent.Tag is ADIF_SqlCommand aDIF_SqlCommand2)
				{
					int index = aDIF_SqlCommand2.SqlCommands.IndexOfObject(sqlCmd);
					// A missing command raises a translated error instead of calling RemoveAt with
					// -1.
					if (index < 0)
					{
						throw new AlfaSolutionException(Tr.Translate("The SQL command to replace was not found."));
					}
					aDIF_SqlCommand2.SqlCommands.RemoveAt(index);
					aDIF_SqlCommand2.SqlCommands.Insert(index, aDIF_SqlCommand);
					aDIF_SqlCommand2.SqlCommands[index].SqlCommands = aDIF_SqlCommand.SqlCommands;
					// Sub-commands are linked through Parent; top-level commands are linked
					// through Owner.
					aDIF_SqlCommand.Parent = aDIF_SqlCommand2;
				}
				else
				{
					int index2 = currentCommandContainer.SqlCommands.IndexOfObject(sqlCmd);
					if (index2 < 0)
					{
						throw new AlfaSolutionException(Tr.Translate("The SQL command to replace was not found."));
					}
					currentCommandContainer.SqlCommands.RemoveAt(index2);
					currentCommandContainer.SqlCommands.Insert(index2, aDIF_SqlCommand);
					currentCommandContainer.SqlCommands[index2].SqlCommands = aDIF_SqlCommand.SqlCommands;
					aDIF_SqlCommand.Owner = currentCommandContainer;
				}
				Save(currentScheme);
				sqlCmd = aDIF_SqlCommand;
				SetNodeImage(aNode, aDIF_SqlCommand);
				// Child nodes are cleared and rebuilt with one node per sub-command of the pasted
				// command. Nodes is null-checked before clearing.
				aNode.Nodes?.Clear();
				for (int i = 0; i < aDIF_SqlCommand.SqlCommands.Count; i++)
				{
					CreateSqlSubCommandNode(aNode, aDIF_SqlCommand.SqlCommands[i]);
				}
				PrepareTreeUpdate(aNode, aDIF_SqlCommand);
			}
		}
	}

	/// <summary>
	/// Unlike the other replace methods, this reads the Workflow element into the existing entry
	/// object. The entry's position and references stay as they are, and only its contents change.
	/// </summary>
	private void PasteInWorkflowEntry(XmlReader reader, AlfaExplNode aNode)
	{
		ADIF_Scheme currentScheme = GetCurrentScheme(aNode);
		ADIF_WorkflowEntry aDIF_WorkflowEntry = (ADIF_WorkflowEntry)aNode.Tag;
		while (reader.Read())
		{
			if (reader.NodeType != XmlNodeType.Element || !(reader.Name == "Workflow"))
			{
				continue;
			}
			// The current name is captured first and restored after ReadXml, so any name in the
			// XML is discarded.
			string name = aDIF_WorkflowEntry.Name;
			aDIF_WorkflowEntry.ReadXml(reader);
			if (ms.ExpandManager.IsExpand)
			{
				aDIF_WorkflowEntry.Accessibility = AlfaAccessibility.Public;
				aDIF_WorkflowEntry.Visibility = Visibility.Visible;
			}
			aDIF_WorkflowEntry.Name = name;
			Save(currentScheme);
			BuildWorkflowEntryNode(aNode, aDIF_WorkflowEntry);
			PrepareTreeUpdate(aNode, aDIF_WorkflowEntry);
		}
	}

	/// <summary>
	/// Same in-place reload as for workflows, for an Event element. Expand mode does not change
	/// accessibility here.
	/// </summary>
	private void PasteInEventEntry(XmlReader reader, AlfaExplNode aNode)
	{
		ADIF_Scheme currentScheme = GetCurrentScheme(aNode);
		ADIF_EventEntry aDIF_EventEntry = (ADIF_EventEntry)aNode.Tag;
		while (reader.Read())
		{
			if (reader.NodeType == XmlNodeType.Element && reader.Name == "Event")
			{
				string name = aDIF_EventEntry.Name;
				aDIF_EventEntry.ReadXml(reader);
				aDIF_EventEntry.Name = name;
				Save(currentScheme);
				BuildEventEntryNode(aNode, aDIF_EventEntry);
				PrepareTreeUpdate(aNode, aDIF_EventEntry);
			}
		}
	}

	/// <summary>
	/// Expects aNode.Tag to be an ADIF_ExportScheme. An ADIF_ExportScheme element replaces the
	/// scheme in ADIFManager.Schemes, while set and entry elements are appended to the scheme's
	/// Items with unique names.
	/// </summary>
	private void PasteInExportScheme(XmlReader reader, AlfaExplNode aNode)
	{
		ADIF_ExportScheme aDIF_ExportScheme = (ADIF_ExportScheme)aNode.Tag;
		while (reader.Read())
		{
			if (reader.NodeType != XmlNodeType.Element)
			{
				continue;
			}
			if (reader.Name == "ADIF_ExportScheme")
			{
				ADIF_ExportScheme aDIF_ExportScheme2 = new ADIF_ExportScheme();
				aDIF_ExportScheme2.ReadXml(reader);
				// Name and Reference are both carried over from the replaced scheme.
				aDIF_ExportScheme2.Name = aDIF_ExportScheme.Name;
				aDIF_ExportScheme2.Reference = aDIF_ExportScheme.Reference;
				if (ms.ExpandManager.IsExpand)
				{
					aDIF_ExportScheme2.Accessibility = AlfaAccessibility.Public;
					aDIF_ExportScheme2.Visibility = Visibility.Visible;
					aDIF_ExportScheme2.PropagateAccessibility();
				}
				// The scheme is swapped at the same index in the manager's scheme list.
				int index = ms.ExpandManager.ADIFManager.Schemes.IndexOfObject(aDIF_ExportScheme);
				ms.ExpandManager.ADIFManager.Schemes.RemoveAt(index);
				ms.ExpandManager.ADIFManager.Schemes.Insert(index, aDIF_ExportScheme2);
				aDIF_ExportScheme = aDIF_ExportScheme2;
				// Here the scheme itself is what gets saved, because there is no enclosing scheme
				// above it.
				Save(aDIF_ExportScheme2);
				BuildExportSchemeNode(aNode, aDIF_ExportScheme2);
				PrepareTreeUpdate(aNode, aDIF_ExportScheme2);
			}
			else if (reader.Name == "XMLExportSet")
			{
				// Later elements in the same fragment are added to the scheme that replaced the
				// original one, if any.
				ADIF_XmlExportSet aDIF_XmlExportSet = new ADIF_XmlExportSet(aDIF_ExportScheme);
				aDIF_XmlExportSet.ReadXml(reader);
				if (ms.ExpandManager.IsExpand)
				{
					aDIF_XmlExportSet.Accessibility = AlfaAccessibility.Public;
					aDIF_XmlExportSet.Visibility = Visibility.Visible;
					aDIF_XmlExportSet.PropagateAccessibility();
				}
				aDIF_XmlExportSet.Name = aDIF_ExportScheme.Items.GetUniqueName(aDIF_XmlExportSet.Name);
				aDIF_ExportScheme.Items.Add(aDIF_XmlExportSet);
				Save(aDIF_ExportScheme);
				BuildExportSchemeNode(aNode, aDIF_ExportScheme);
				PrepareTreeUpdate(aNode, aDIF_XmlExportSet);
			}
			else if (reader.Name == "DBExportSet")
			{
				// Added like an XML set: made unique by name within Items and saved with the
				// scheme.
				ADIF_DatabaseExportSet aDIF_DatabaseExportSet = new ADIF_DatabaseExportSet(aDIF_ExportScheme);
				aDIF_DatabaseExportSet.ReadXml(reader);
				if (ms.ExpandManager.IsExpand)
				{
					aDIF_DatabaseExportSet.Accessibility = AlfaAccessibility.Public;
					aDIF_DatabaseExportSet.Visibility = Visibility.Visible;
					aDIF_DatabaseExportSet.PropagateAccessibility();
				}
				aDIF_DatabaseExportSet.Name = aDIF_ExportScheme.Items.GetUniqueName(aDIF_DatabaseExportSet.Name);
				aDIF_ExportScheme.Items.Add(aDIF_DatabaseExportSet);
				Save(aDIF_ExportScheme);
				BuildExportSchemeNode(aNode, aDIF_ExportScheme);
				PrepareTreeUpdate(aNode, aDIF_DatabaseExportSet);
			}
			else if (reader.Name == "FileExportSet")
			{
				ADIF_FileExportSet aDIF_FileExportSet = new ADIF_FileExportSet(aDIF_ExportScheme);
				aDIF_FileExportSet.ReadXml(reader);
				if (ms.ExpandManager.IsExpand)
				{
					aDIF_FileExportSet.Accessibility = AlfaAccessibility.Public;
					aDIF_FileExportSet.Visibility = Visibility.Visible;
					aDIF_FileExportSet.PropagateAccessibility();
				}
				aDIF_FileExportSet.Name = aDIF_ExportScheme.Items.GetUniqueName(aDIF_FileExportSet.Name);
				aDIF_ExportScheme.Items.Add(aDIF_FileExportSet);
				Save(aDIF_ExportScheme);
				BuildExportSchemeNode(aNode, aDIF_ExportScheme);
				PrepareTreeUpdate(aNode, aDIF_FileExportSet);
			}
			else if (reader.Name == "ExportEntry")
			{
				// Export entries get expand-mode accessibility without PropagateAccessibility,
				// like import entries.
				ADIF_ExportEntry aDIF_ExportEntry = new ADIF_ExportEntry(aDIF_ExportScheme);
				aDIF_ExportEntry.ReadXml(reader);
				if (ms.ExpandManager.IsExpand)
				{
					aDIF_ExportEntry.Accessibility = AlfaAccessibility.Public;
					aDIF_ExportEntry.Visibility = Visibility.Visible;
				}
				aDIF_ExportEntry.Name = aDIF_ExportScheme.Items.GetUniqueName(aDIF_ExportEntry.Name);
				aDIF_ExportScheme.Items.Add(aDIF_ExportEntry);
				Save(aDIF_ExportScheme);
				BuildExportSchemeNode(aNode, aDIF_ExportScheme);
				PrepareTreeUpdate(aNode, aDIF_ExportEntry);
			}
		}
	}
}
