/*
 * Implements paste, delete and create commands for a tree of ADIF import and export schemes, where
 * each node's Tag holds the model object it shows. Paste and delete change the model object first,
 * then call Save on the owning scheme, then rebuild or remove tree nodes between BeginUpdate and
 * EndUpdate, and finally refresh the property grid from SelectedNode. The owning scheme, set or
 * entry is never stored. It is found each time by the GetCurrent helpers, which walk up the node's
 * Parent chain by Tag type. When ms.ExpandManager.IsExpand is set, pasted objects are made public
 * and visible, and the delete command is enabled only for public objects.
 */
using System;
using System.Data;
using System.Windows.Forms;
using System.Xml;

using AlfaCore;
using Microsoft.Data.SqlClient;

using PrideRen;
using BellaTra;
using QuanoLix;
using ms = AlfaCore.ModelSource;
using System.Collections.Generic;

namespace AlfaDesign
{
	public partial class ADIF_Tree : AlfaDesignExplorer 
	{

		//===========================================================================
		#region Paste
		//===========================================================================
		void PasteInExportSource(XmlReader reader, TreeNode aNode)
		{
			// The scheme comes from the nearest ADIF_ExportScheme ancestor, and aNode.Tag must be
			// an ADIF_ExportSet or the cast throws.
			ADIF_ExportScheme scheme = GetCurrentExportScheme(aNode);
			ADIF_ExportSet aSource = (ADIF_ExportSet)aNode.Tag;
			// Elements with unrecognised names are skipped and reading goes on. The first
			// recognised element is handled and the method returns, so any later elements are
			// ignored.
			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.Element)
				{
					if (reader.Name == "XMLExportSet")
					{
						// Replacing a whole set asks for confirmation first, and declining returns
						// before the model is touched.
						if (
							!AlfaGui.ShowWarningYesNo("Would you like to replace the set definition?")
						)
						{
							return;
						}

						ADIF_XmlExportSet aNewSource = new(scheme);
						aNewSource.ReadXml(reader);

						// In expand mode the pasted set is forced public and visible, and
						// PropagateAccessibility is called once both values are set.
						if (ms.ExpandManager.IsExpand)
						{
							aNewSource.Accessibility = AlfaAccessibility.Public;
							aNewSource.Visibility = Visibility.Visible;
							aNewSource.PropagateAccessibility();
						}

						// The replacement takes the replaced set's name, not the name read from
						// the XML.
						aNewSource.Name = aSource.Name;

						// Removing at the old index and inserting at the same index keeps the
						// set's place in the scheme's item order.
						int i = scheme.Items.IndexOfObject(aSource);
						scheme.Items.RemoveAt(i);
						scheme.Items.Insert(i, aNewSource);

						// The scheme is saved before the tree is rebuilt, so the saved model and
						// the displayed nodes match.
						Save(scheme);

						BeginUpdate();
						// aNode is rebuilt from the new set, and the new set is also passed as the
						// third argument; the entry and command branches pass the pasted child
						// there instead.
						BuildExportSetNode(aNode, aNewSource, aNewSource);
						EndUpdate();
						// The property grid follows whichever node is selected once the rebuild is
						// done.
						SetPropertyGridObject(SelectedNode);
						return;

					}
					else if (reader.Name == "DBExportSet")
					{
						if (
							!AlfaGui.ShowWarningYesNo("Would you like to replace the set definition?")
						)
						{
							return;
						}

						// Database sets go through the same confirm, read, rename, splice, save
						// and rebuild steps as XML sets.
						ADIF_DatabaseExportSet aNewSource = new(scheme);
						aNewSource.ReadXml(reader);

						if (ms.ExpandManager.IsExpand)
						{
							aNewSource.Accessibility = AlfaAccessibility.Public;
							aNewSource.Visibility = Visibility.Visible;
							aNewSource.PropagateAccessibility();
						}
						aNewSource.Name = aSource.Name;

						int i = scheme.Items.IndexOfObject(aSource);
						scheme.Items.RemoveAt(i);
						scheme.Items.Insert(i, aNewSource);

						Save(scheme);

						BeginUpdate();
						BuildExportSetNode(aNode, aNewSource, aNewSource);
						EndUpdate();
						SetPropertyGridObject(SelectedNode);
						return;
					}
					else if (reader.Name == "FileExportSet")
					{
						if (
							!AlfaGui.ShowWarningYesNo("Would you like to replace the set definition?")
						)
						{
							return;
						}

						// File sets follow the same replacement steps as the other two set kinds.
						ADIF_FileExportSet aNewSource = new(scheme);
						aNewSource.ReadXml(reader);

						if (ms.ExpandManager.IsExpand)
						{
							aNewSource.Accessibility = AlfaAccessibility.Public;
							aNewSource.Visibility = Visibility.Visible;
							aNewSource.PropagateAccessibility();
						}
						aNewSource.Name = aSource.Name;

						int i = scheme.Items.IndexOfObject(aSource);
						scheme.Items.RemoveAt(i);
						scheme.Items.Insert(i, aNewSource);

						Save(scheme);

						BeginUpdate();
						BuildExportSetNode(aNode, aNewSource, aNewSource);
						EndUpdate();
						SetPropertyGridObject(SelectedNode);
						return;
					}
					else if (reader.Name == "ExportEntry")
					{
						// A pasted entry is added to the set rather than replacing anything, so no
						// confirmation is asked. In expand mode it is made public and visible, but
						// PropagateAccessibility is not called.
						ADIF_ExportEntry aNewEntry = new(scheme);
						aNewEntry.ReadXml(reader);
						if (ms.ExpandManager.IsExpand)
						{
							aNewEntry.Accessibility = AlfaAccessibility.Public;
							aNewEntry.Visibility = Visibility.Visible;
						}
						// GetUniqueName is checked against the set's existing entries, so pasting
						// the same entry twice gives two different names.
						aNewEntry.Name = aSource.Entries.GetUniqueName(aNewEntry.Name);
						aSource.Entries.Add(aNewEntry);

						Save(scheme);

						BeginUpdate();
						BuildExportSetNode(aNode, aSource, aNewEntry);
						EndUpdate();
						SetPropertyGridObject(SelectedNode);
						return;
					}
					else if (reader.Name == "SqlCommand")
					{
						ADIF_SqlCommand aCommand = new();
						aCommand.ReadXml(reader);
						// After the XML is read, Type, ApplyTo and CommandType are overwritten
						// with fixed values, so the pasted values for these three are discarded.
						aCommand.Name = aSource.SqlCommands.GetUniqueName(aCommand.Name);
						aCommand.Type = "OnActivate";
						aCommand.ApplyTo = ADIF_SqlCommandObject.local;
						aCommand.CommandType = ADIF_SqlCommandType.DMLStatement;

						aSource.AddCommand(aCommand);
						Save(scheme);

						BeginUpdate();
						BuildExportSetNode(aNode, aSource, aCommand);
						EndUpdate();
						SetPropertyGridObject(SelectedNode);
						return;
					}
				}
			}

			// Reached only when the reader runs out without meeting any recognised element, for
			// example when the clipboard holds unrelated XML.
			AlfaGui.ShowWarning(Tr.Translate("Clipboard does not contain a valid definition."));
		}

		void PasteInExportEntry(XmlReader reader, TreeNode aNode)
		{
			ADIF_ExportScheme scheme = GetCurrentExportScheme(aNode);
			// aNode.Tag must be an ADIF_ExportEntry. Pasting an entry replaces it, and pasting an
			// attribute adds to it.
			ADIF_ExportEntry entry = (ADIF_ExportEntry)aNode.Tag;
			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.Element)
				{
					if (reader.Name == "ExportEntry")
					{
						if (
							!AlfaGui.ShowWarningYesNo("Would you like to replace the entry definition?")
						)
						{
							return;
						}

						ADIF_ExportEntry aNewEntry = new(scheme);
						aNewEntry.ReadXml(reader);
						if (ms.ExpandManager.IsExpand)
						{
							aNewEntry.Accessibility = AlfaAccessibility.Public;
							aNewEntry.Visibility = Visibility.Visible;
						}
						// The replacement keeps the replaced entry's name.
						aNewEntry.Name = entry.Name;

						// An entry sits either inside an export set or directly in the scheme's
						// Items. The parent node's Tag decides which collection is spliced.
						if (aNode.Parent.Tag is ADIF_ExportSet)
						{
							ADIF_ExportEntryArray c = ((ADIF_ExportSet)(aNode.Parent.Tag)).Entries;
							int e = c.IndexOfObject(entry);
							c.RemoveAt(e);
							c.Insert(e, aNewEntry);
						}
						else
						{
							ADIF_IBaseArray c = scheme.Items;
							int e = c.IndexOfObject(entry);
							c.RemoveAt(e);
							c.Insert(e, aNewEntry);
						}


						Save(scheme);

						BeginUpdate();
						BuildExportEntryNode(aNode, aNewEntry, aNewEntry);
						EndUpdate();
						SetPropertyGridObject(SelectedNode);
						return;
					}
					else if (reader.Name == "Attribute")
					{
						ADIF_Attribute aNewAttribute = new();
						aNewAttribute.ReadXml(reader);
						// Attributes are made unique by DBColumn, not by a name field, within the
						// entry's attribute list.
						aNewAttribute.DBColumn = entry.Attributes.GetUniqueName(aNewAttribute.DBColumn);
						entry.Attributes.Add(aNewAttribute);

						Save(scheme);

						BeginUpdate();
						// Only the new attribute's node is created under aNode; the rest of the
						// entry's subtree is not rebuilt.
						CreateEntryItemNode(aNode, entry.Attributes, aNewAttribute, aNewAttribute);
						EndUpdate();
						SetPropertyGridObject(SelectedNode);
						return;
					}
				}
			}

			AlfaGui.ShowWarning(Tr.Translate("Clipboard does not contain a valid definition."));
		}


		#endregion
		//===========================================================================
		#region Delete
		//===========================================================================
		void CmDelete(AlfaUniEntry anEntry)
		{

			// The command acts on SelectedNode; the anEntry argument is not used.
			TreeNode aNode = SelectedNode;
			if (aNode == null)
				return;

			// Both scheme lookups run up front; the type checks below use whichever one matches
			// the node's branch.
			ADIF_ImportScheme importScheme = GetCurrentImportScheme(aNode);
			ADIF_ExportScheme exportScheme = GetCurrentExportScheme(aNode);
			// Deleting a scheme removes it through ADIF_SchemeManager and from the schemes list,
			// then returns early without calling Save.
			if (aNode.Tag is ADIF_ImportScheme)
			{
				if (!AlfaGui.ShowWarningYesNo(Tr.Translate("Are you sure that you want to delete the selected ADIF scheme?")))
					return;
				ADIF_ImportScheme aScheme = (ADIF_ImportScheme)aNode.Tag;
				ADIF_SchemeManager.DeleteScheme(ModelSource, aScheme.Reference);
				schemes.RemoveObject(aScheme);
				DeleteOneNode(aNode);
				return;
			}
			if (aNode.Tag is ADIF_ExportScheme)
			{
				if (!AlfaGui.ShowWarningYesNo(Tr.Translate("Are you sure that you want to delete the selected ADIF scheme?")))
					return;
				ADIF_ExportScheme aScheme = (ADIF_ExportScheme)aNode.Tag;
				ADIF_SchemeManager.DeleteScheme(ModelSource, aScheme.Reference);
				schemes.RemoveObject(aScheme);
				DeleteOneNode(aNode);
				return;
			}
			// From here the type checks are separate ifs, not else-ifs. Once a matching object is
			// removed, control falls through to Save and DeleteOneNode. Declining any confirmation
			// returns before anything is removed or saved.
			if (aNode.Tag is ADIF_ImportSet)
			{
				if (!AlfaGui.ShowWarningYesNo(Tr.Translate("Are you sure that you want to delete the selected ADIF import set?")))
					return;
				ADIF_ImportSet aSource = (ADIF_ImportSet)aNode.Tag;
				// A missing import scheme ends the command silently, after the user has already
				// confirmed.
				if (importScheme == null)
					return;
				importScheme.Items.RemoveObject(aSource);
			}
			if (aNode.Tag is ADIF_ImportEntry)
			{
				if (!AlfaGui.ShowWarningYesNo(Tr.Translate("Are you sure that you want to delete the selected ADIF entry?")))
					return;
				ADIF_ImportEntry aEntry = (ADIF_ImportEntry)aNode.Tag;
				// An import entry is removed from its parent set if it has one, otherwise from the
				// scheme's top-level Items.
				if (aNode.Parent.Tag is ADIF_ImportSet)
					((ADIF_ImportSet)aNode.Parent.Tag).Entries.RemoveObject(aEntry);
				else
				{
					if (importScheme == null)
						return;
					importScheme.Items.RemoveObject(aEntry);
				}
			}
			if (aNode.Tag is ADIF_WorkflowEntry)
			{
				if (!AlfaGui.ShowWarningYesNo(Tr.Translate("Are you sure that you want to delete the selected ADIF workflow entry?")))
					return;
				ADIF_WorkflowEntry aEntry = (ADIF_WorkflowEntry)aNode.Tag;
				if (importScheme == null)
					return;
				importScheme.Workflows.RemoveObject(aEntry);
			}
			if (aNode.Tag is ADIF_EventEntry)
			{
				// The owning import entry is found from the parent node, because the event node's
				// own Tag is not an import entry.
				ADIF_ImportEntry aImportEntry = GetCurrentImportEntry(aNode.Parent);
				if (!AlfaGui.ShowWarningYesNo(Tr.Translate("Are you sure that you want to delete the selected event entry?")))
					return;
				ADIF_EventEntry aEntry = (ADIF_EventEntry)aNode.Tag;
				if (importScheme == null)
					return;
				aImportEntry.Events.RemoveObject(aEntry);
			}
			if (aNode.Tag is ADIF_Attribute)
			{
				if (!AlfaGui.ShowWarningYesNo(Tr.Translate("Are you sure that you want to delete the attribute?")))
					return;
				// The owner is the nearest ADIF_Entry ancestor, so attributes are deleted the same
				// way under import and export entries.
				ADIF_Entry aEntry = GetCurrentEntry(aNode);
				ADIF_Attribute aAttribute = (ADIF_Attribute)aNode.Tag;
				aEntry.Attributes.RemoveObject(aAttribute);
			}
			if (aNode.Tag is ADIF_XmlAttribute)
			{
				if (!AlfaGui.ShowWarningYesNo(Tr.Translate("Are you sure that you want to delete the XML attribute?")))
					return;
				// An XML attribute's owner is read directly from the parent node, which must hold
				// an ADIF_Attribute.
				ADIF_Attribute aAttribute = (ADIF_Attribute)aNode.Parent.Tag;
				ADIF_XmlAttribute aXmlAttribute = (ADIF_XmlAttribute)aNode.Tag;
				aAttribute.XmlAttributes.Remove(aXmlAttribute);
			}
			if (aNode.Tag is ADIF_Relation)
			{
				if (!AlfaGui.ShowWarningYesNo(Tr.Translate("Are you sure that you want to delete the relation?")))
					return;
				// Relations, indexes, indicators and roles all belong to the nearest import entry
				// ancestor.
				ADIF_ImportEntry aEntry = GetCurrentImportEntry(aNode);
				ADIF_Relation aRelation = (ADIF_Relation)aNode.Tag;
				aEntry.Relations.RemoveObject(aRelation);
			}
			if (aNode.Tag is ADIF_Index)
			{
				if (!AlfaGui.ShowWarningYesNo(Tr.Translate("Are you sure that you want to delete the index?")))
					return;
				ADIF_ImportEntry aEntry = GetCurrentImportEntry(aNode);
				ADIF_Index aIndex = (ADIF_Index)aNode.Tag;
				aEntry.Indexes.RemoveObject(aIndex);
			}
			if (aNode.Tag is ADIF_Indicator)
			{
				if (!AlfaGui.ShowWarningYesNo(Tr.Translate("Are you sure that you want to delete the indicator?")))
					return;
				ADIF_ImportEntry aEntry = GetCurrentImportEntry(aNode);
				ADIF_Indicator aIndicator = (ADIF_Indicator)aNode.Tag;
				aEntry.Indicators.RemoveObject(aIndicator);
			}
			if (aNode.Tag is ADIF_Role)
			{
				if (!AlfaGui.ShowWarningYesNo(Tr.Translate("Are you sure that you want to delete the role?")))
					return;
				ADIF_ImportEntry aEntry = GetCurrentImportEntry(aNode);
				ADIF_Role aRole = (ADIF_Role)aNode.Tag;
				aEntry.Roles.RemoveObject(aRole);
			}
			if (aNode.Tag is ADIF_SqlCommand)
			{
				if (!AlfaGui.ShowWarningYesNo(Tr.Translate("Are you sure that you want to delete the SQL command?")))
					return;
				// A nested SQL command is removed from its parent command. Otherwise it is removed
				// from the nearest ancestor that implements ADIF_ICommandContainer.
				if (aNode.Parent.Tag is ADIF_SqlCommand)
				{
					((ADIF_SqlCommand)aNode.Parent.Tag).SqlCommands.RemoveObject(aNode.Tag);
				}
				else
				{
					ADIF_ICommandContainer aContainer = GetCurrentCommandContainer(aNode);
					aContainer.SqlCommands.RemoveObject(aNode.Tag);
				}
			}
			if (aNode.Tag is ADIF_ExportSet)
			{
				if (!AlfaGui.ShowWarningYesNo(Tr.Translate("Are you sure that you want to delete the selected ADIF export set?")))
					return;
				ADIF_ExportSet aSource = (ADIF_ExportSet)aNode.Tag;
				if (exportScheme == null)
					return;
				exportScheme.Items.RemoveObject(aSource);
			}
			if (aNode.Tag is ADIF_ExportEntry)
			{
				if (!AlfaGui.ShowWarningYesNo(Tr.Translate("Are you sure that you want to delete the selected ADIF entry?")))
					return;
				ADIF_ExportEntry aEntry = (ADIF_ExportEntry)aNode.Tag;
				if (aNode.Parent.Tag is ADIF_ExportSet)
					((ADIF_ExportSet)aNode.Parent.Tag).Entries.RemoveObject(aEntry);
				else
				{
					if (exportScheme == null)
						return;
					exportScheme.Items.RemoveObject(aEntry);
				}
			}
			// A parameter is removed from the import scheme if there is one, otherwise from the
			// export scheme.
			if  (aNode.Tag is AlfaParameterDef aParam)
				if (importScheme != null)
					importScheme.Parameters.Remove(aParam);
				else if (exportScheme != null)
					exportScheme.Parameters.Remove(aParam);

			// Whichever scheme the node belongs to is saved, and only then is its node removed
			// from the tree.
			if(importScheme != null)	
				Save(importScheme);
			if(exportScheme != null)	
				Save(exportScheme);
			DeleteOneNode(aNode);
		}

		/// <summary>
		/// Sets the Enabled state of the delete command for the selected node.
		/// </summary>
		void CeDelete(AlfaUniEntry entry)
		{
			TreeNode aNode = SelectedNode;
			// Deletion is disabled when nothing is selected, when the Tag is not
			// IAlfaXmlSerializable, or when it is one of the database table usage objects.
			if (aNode == null || aNode.Tag == null || !(aNode.Tag is QuanoLix.IAlfaXmlSerializable)
				|| aNode.Tag is AlfaCore.DatabaseTableUsageModel.DatabaseTablesUsage
				|| aNode.Tag is AlfaCore.DatabaseTableUsageModel.DatabaseTableUsageEntry)
			{
				entry.Enabled = false;
				return;
			}

			// режим расширенного доступа
			bool isEnabled = true; 
			// In expand mode only public objects may be deleted. The node's own object is checked
			// first, then the nearest entry, then the scheme.
			if (ms.ExpandManager.IsExpand)
			{
				ADIF_BaseObject o = SelectedNode.Tag as ADIF_BaseObject;
				if (o != null)
				{
					isEnabled = o.Accessibility == AlfaAccessibility.Public;
				}
				else
				{
					o = GetCurrentEntry(SelectedNode);
					if(o != null)
						isEnabled = o.Accessibility == AlfaAccessibility.Public;
					else
					{ 
						//Вроде нету, так схема.
						var s = GetScheme(aNode);
						if (s != null) 
						{ 
							isEnabled = s.Accessibility == AlfaAccessibility.Public;
						}
						if(isEnabled)
						{
							// Parameters, and the parameters node itself, can be deleted only when
							// the scheme's Assistant is blank or whitespace.
							if (aNode.Tag is AlfaParameterDef || aNode.Tag == _paramsNode)
							{
								//Проверка для параметров, что схема имеет Assistant
								isEnabled = string.IsNullOrWhiteSpace(s.Assistant);
							}
						}

					}
				}
			}
			entry.Enabled = isEnabled;
		}

		/// <summary>
		/// Selection moves to the next sibling, or to the parent when the node was last. Example:
		/// deleting the only scheme under a GROUP node picks that group; the group is now empty, so
		/// it is removed too and its own parent is selected.
		/// </summary>
		void DeleteOneNode(TreeNode aNode)
		{

			BeginUpdate();
			TreeNode aParent = aNode.NextNode;
			if (aParent == null)
				aParent = aNode.Parent;
			aNode.Remove();
			if (aParent != null)
			{
				if ((aParent.Tag.Equals(GROUP)) && (aParent.Nodes.Count == 0))
				{
					SelectedNode = aParent.Parent;
					aParent.Remove();
				}
				else
					SelectedNode = aParent;
				SelectedNode.EnsureVisible();
			}
			EndUpdate();
		}
		#endregion
		//-------------------
		#region Helpers
		//-------------------
		TreeNode GetCurrentTypeNode(TreeNode aNode, Type aType)
		{
			while (true)
			{
				// The search starts at aNode itself. IsInstanceOfType also matches subclasses and
				// interface implementations, and never matches a null Tag.
				if (aType.IsInstanceOfType(aNode.Tag))
					return aNode;
				// Reaching the root without a match returns null, which callers treat as having no
				// owner of that type.
				if (aNode.Parent == null)
					return null;
				aNode = aNode.Parent;
			}
		}

		TreeNode GetCurrentSchemeNode(TreeNode aNode)
		{
			return GetCurrentTypeNode(aNode, typeof(ADIF_Scheme));
		}
		/// <summary>
		/// Like the other typed wrappers below, returns the matching ancestor's Tag cast to the
		/// type, or null when no ancestor matches.
		/// </summary>
		ADIF_Scheme GetCurrentScheme(TreeNode aNode)
		{
			TreeNode aResult = GetCurrentTypeNode(aNode, typeof(ADIF_Scheme));
			if (aResult != null)
				return (ADIF_Scheme)aResult.Tag;
			return null;
		}
		TreeNode GetCurrentImportSchemeNode(TreeNode aNode)
		{
			return GetCurrentTypeNode(aNode, typeof(ADIF_ImportScheme));
		}
		ADIF_ImportScheme GetCurrentImportScheme(TreeNode aNode)
		{
			TreeNode aResult = GetCurrentTypeNode(aNode, typeof(ADIF_ImportScheme));
			if (aResult != null)
				return (ADIF_ImportScheme)aResult.Tag;
			return null;
		}
		TreeNode GetCurrentExportSchemeNode(TreeNode aNode)
		{
			return GetCurrentTypeNode(aNode, typeof(ADIF_ExportScheme));
		}
		ADIF_ExportScheme GetCurrentExportScheme(TreeNode aNode)
		{
			TreeNode aResult = GetCurrentTypeNode(aNode, typeof(ADIF_ExportScheme));
			if (aResult != null)
				return (ADIF_ExportScheme)aResult.Tag;
			return null;
		}
		TreeNode GetCurrentEntryNode(TreeNode aNode)
		{
			return GetCurrentTypeNode(aNode, typeof(ADIF_Entry));
		}
		ADIF_Entry GetCurrentEntry(TreeNode aNode)
		{
			TreeNode aResult = GetCurrentTypeNode(aNode, typeof(ADIF_Entry));
			if (aResult != null)
				return (ADIF_Entry)aResult.Tag;
			return null;
		}
		ADIF_ICommandContainer GetCurrentCommandContainer(TreeNode aNode)
		{
			TreeNode aResult = GetCurrentTypeNode(aNode, typeof(ADIF_ICommandContainer));
			if (aResult != null)
				return (ADIF_ICommandContainer)aResult.Tag;
			return null;
		}
		TreeNode GetCurrentCommandContainerNode(TreeNode aNode)
		{
			return GetCurrentTypeNode(aNode, typeof(ADIF_ICommandContainer));
		}
		TreeNode GetCurrentImportEntryNode(TreeNode aNode)
		{
			return GetCurrentTypeNode(aNode, typeof(ADIF_ImportEntry));
		}
		ADIF_ImportEntry GetCurrentImportEntry(TreeNode aNode)
		{
			TreeNode aResult = GetCurrentTypeNode(aNode, typeof(ADIF_ImportEntry));
			if (aResult != null)
				return (ADIF_ImportEntry)aResult.Tag;
			return null;
		}
		TreeNode GetCurrentImportSetNode(TreeNode aNode)
		{
			return GetCurrentTypeNode(aNode, typeof(ADIF_ImportSet));
		}
		/// <summary>
		/// Returns the nearest import set, which this code also calls an import source.
		/// </summary>
		ADIF_ImportSet GetCurrentImportSource(TreeNode aNode)
		{
			TreeNode aResult = GetCurrentTypeNode(aNode, typeof(ADIF_ImportSet));
			if (aResult != null)
				return (ADIF_ImportSet)aResult.Tag;
			return null;
		}
		TreeNode GetCurrentExportSetNode(TreeNode aNode)
		{
			return GetCurrentTypeNode(aNode, typeof(ADIF_ExportSet));
		}
		ADIF_ExportSet GetCurrentExportSource(TreeNode aNode)
		{
			TreeNode aResult = GetCurrentTypeNode(aNode, typeof(ADIF_ExportSet));
			if (aResult != null)
				return (ADIF_ExportSet)aResult.Tag;
			return null;
		}
		TreeNode GetCurrentExportEntryNode(TreeNode aNode)
		{
			return GetCurrentTypeNode(aNode, typeof(ADIF_ExportEntry));
		}

		ADIF_ExportEntry GetCurrentExportEntry(TreeNode aNode)
		{
			TreeNode aResult = GetCurrentTypeNode(aNode, typeof(ADIF_ExportEntry));
			if (aResult != null)
				return (ADIF_ExportEntry)aResult.Tag;
			return null;
		}
		#endregion

		#region Create
		/// <summary>
		/// Creates an import scheme with a unique default name. Its group is the selected node's
		/// text when that node is a GROUP node, otherwise empty. Any exception, including one from
		/// a null selection, is shown as an error message.
		/// </summary>
		protected void CmCreateImportScheme(AlfaUniEntry anEntry)
		{
			try
			{
				string aName = schemes.GetUniqueName("Import Scheme");
				TreeNode aNode = SelectedNode;
				string aGroup = "";
				if (aNode.Tag.Equals(GROUP))
					aGroup = aNode.Text;

				ADIF_ImportScheme aScheme = CreateNewImportScheme(aName, aGroup);
				if (aScheme != null)
				{
					// BlockProcessing is set to true only on new import schemes; the export
					// variant does not set it.
					aScheme.BlockProcessing = true;
					schemes.Add(aScheme);
					// добавить в дерево
					BeginUpdate();
					// The new scheme's node is added to the tree. After that, the current
					// selection, if any, is scrolled into view and shown in the property grid.
					CreateSchemeNode(aScheme, aScheme);
					if (SelectedNode != null)
						SelectedNode.EnsureVisible();
					EndUpdate();

					SetPropertyGridObject(SelectedNode);
				}
			}
			catch (Exception ex)
			{
				AlfaGui.ShowError(ex.Message);
			}
		}

		/// <summary>
		/// Works the same way as the import variant: a unique default name, the group taken from a
		/// selected GROUP node, a new tree node and an error message on failure.
		/// </summary>
		protected void CmCreateExportScheme(AlfaUniEntry anEntry)
		{
			try
			{
				string aName = schemes.GetUniqueName("Export Scheme");
				TreeNode aNode = SelectedNode;
				string aGroup = "";
				if (aNode.Tag.Equals(GROUP))
					aGroup = aNode.Text;

				ADIF_ExportScheme aScheme = CreateNewExportScheme(aName, aGroup);
				if (aScheme != null)
				{
					schemes.Add(aScheme);
					// добавить в дерево
					BeginUpdate();
					CreateSchemeNode(aScheme, aScheme);
					if (SelectedNode != null)
						SelectedNode.EnsureVisible();
					EndUpdate();

					SetPropertyGridObject(SelectedNode);
				}
			}
			catch (Exception ex)
			{
				AlfaGui.ShowError(ex.Message);
			}
		}
		#endregion
	}

}
