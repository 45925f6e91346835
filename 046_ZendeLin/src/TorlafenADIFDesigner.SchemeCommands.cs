/*
 * Builds the context menu for the ADIF scheme tree and carries out the commands it offers.
 * FillObjectContextMenu picks menu items from the selected node's Tag, its parent chain, the
 * user's rights and the scheme's accessibility; each command name it adds matches one of the Cm
 * methods here. Most Cm methods clear state, act on SelectedNode, save the changed scheme and only
 * then update the tree. They catch every exception into state.SetError, so a failure shows up as
 * an error message and nothing is thrown to the caller. Merge and replace share one reader and
 * differ only in the substitute flag.
 */
using System;
using System.Collections;
using System.Xml.Serialization;
using System.Xml.XPath;
using QuanoLix;
using AlfaCore;
using AlfaCore.DatabaseTableUsageModel;
using PrideRen;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.IO;
using System.Linq;

namespace ZendeLin
{
	public partial class AlfaADIFDesigner : ExpandDesignerBase
	{
		/// <summary>
		/// The first three blocks are independent if statements, so a node can collect items from
		/// more than one of them. For example, an import scheme node gets Show Usage and the
		/// assistant item, then its own items from the else-if chain. Within that chain only the
		/// first matching branch runs. Root and group nodes stop there, so no type-specific items
		/// are added for them.
		/// </summary>
		public void FillObjectContextMenu(WebDesignerMenu aMenu, AlfaExplNode aNode)
		{
			// The scheme is looked up once and read only in the ADIF_Scheme block below; the
			// parameters branch looks it up again with its own call.
			ADIF_Scheme scheme = GetScheme(aNode);
			if (aNode.Tag is ADIF_Scheme)
			{
				aMenu.AddItem(Tr.Translate("Show Usage..."), "CmShowObjectUsage");
				aMenu.AddSeparator();
				// Non-developers see the assistant item only for public schemes.
				if (ms.ExpandManager.IsDeveloper || scheme.Accessibility == AlfaAccessibility.Public)
				{
					var currentScheme = aNode.Tag as ADIF_Scheme;
					if (!string.IsNullOrWhiteSpace(currentScheme.Assistant))
					{
						var viewDef = ms.ViewManager.GetEditViewDef(currentScheme.Assistant);
						if (viewDef is object)
						{
							// The caption depends on whether the scheme already has details:
							// "Modify" needs AssemblyName and AssemblyClass set and at least one
							// item. A missing value or an empty Items list gives "Create". Both
							// captions start the same command.
							if (!string.IsNullOrWhiteSpace(currentScheme.AssemblyName) &&
								!string.IsNullOrWhiteSpace(currentScheme.AssemblyClass) && currentScheme.Items.Count > 0)
							{
								var caption = string.Format(
									Tr.Translate("Modify ADIF Scheme Details Using the {0}..."), viewDef.Caption);
								aMenu.AddItem(caption, "CmStartAssistant");
							}
							else
							{
								var caption = string.Format(
									Tr.Translate("Create ADIF Scheme Details Using the {0}..."), viewDef.Caption);
								aMenu.AddItem(caption, "CmStartAssistant");
							}
						}
					}
				}
			}

			// "Add Table Usage" is offered only while no entry in the list has an editable name.
			// CmAddTableUsageManually adds an entry with TableNameEditable = true, so the item
			// stays hidden until that entry's name is no longer editable. Outside expand mode any
			// parent scheme qualifies; in expand mode it must be public.
			if (aNode.Tag is DatabaseTablesUsage databaseTablesUsage
				&& databaseTablesUsage.All(e => !e.TableNameEditable)
				&& aNode.Parent?.Tag is ADIF_Scheme adifScheme
				&& (!ms.ExpandManager.IsExpand || adifScheme.Accessibility == AlfaAccessibility.Public))
			{
				aMenu.AddItem(Tr.Translate("Add Table Usage"), "CmAddTableUsageManually");
				aMenu.AddSeparator();
			}

			// Only manual entries can be deleted; the scheme is two levels up because entries sit
			// under the table-usage node.
			if (aNode.Tag is DatabaseTableUsageEntry databaseTableUsageEntry
				&& aNode.Parent?.Parent?.Tag is ADIF_Scheme adifScheme2
				&& (!ms.ExpandManager.IsExpand || adifScheme2.Accessibility == AlfaAccessibility.Public)
				&& databaseTableUsageEntry.IsManualEntry)
			{
				aMenu.CreateDeleteItem();
				aMenu.AddSeparator();
			}

			if (aNode == adifRoot)
			{
				aMenu.AddItem(Tr.Translate("Show Auto-Run Sequence"), "CmShowAutoRunSequence");
				aMenu.AddSeparator();
			}

			// Group nodes are recognised by a Tag equal to GROUP rather than by type. Merge and
			// replace are offered only on the root, because they act on the whole scheme set.
			if (aNode == adifRoot || GROUP.Equals(aNode.Tag))
			{
				aMenu.AddItem(Tr.Translate("Create Import Scheme..."), "CmCreateImportScheme");
				aMenu.AddItem(Tr.Translate("Create Export Scheme..."), "CmCreateExportScheme");
				aMenu.AddSeparator();
				if (aNode == adifRoot)
				{
					aMenu.AddItem(Tr.Translate("Merge from Files..."), "CmMergeFromFile");
					aMenu.AddItem(Tr.Translate("Replace from File..."), "CmReadFromFile");
					aMenu.AddSeparator();
				}
			}
			else if (aNode.Tag is ADIF_ImportScheme && CanChangeScheme(aNode))
			{
				aMenu.AddItem(Tr.Translate("Create XML Import Set"), "CmCreateXMLImportSet");
				aMenu.AddItem(Tr.Translate("Create JSON Import Set"), "CmCreateJSONImportSet");
				aMenu.AddItem(Tr.Translate("Create Database Import Set"), "CmCreateDBImportSet");
				aMenu.AddItem(Tr.Translate("Create LDAP Import Set"), "CmCreateLDAPImportSet");
				aMenu.AddItem(Tr.Translate("Create File Import Set"), "CmCreateFileImportSet");
				aMenu.AddItem(Tr.Translate("Create Entry"), "CmCreateImportEntry");
				aMenu.AddItem(Tr.Translate("Create Entry for Hierarchical JSON"), "CmCreateHierarchicalJsonImportEntry");
				aMenu.AddItem(Tr.Translate("Create Workflow Entry"), "CmCreateWorkflowEntry");
				aMenu.AddSeparator();
				aMenu.AddItem(Tr.Translate("Create XML Set from File..."), "CmCreateXMLImportSetFromFile");
				aMenu.AddItem(Tr.Translate("Create JSON Set from File..."), "CmCreateJSONImportSetFromFile");
				aMenu.AddItem(Tr.Translate("Create File Set from Directory..."), "CmCreateFileImportSetFromDirectory");
				aMenu.AddItem(Tr.Translate("Create Entry from File..."), "CmCreateImportEntryFromFile");
				aMenu.AddItem(Tr.Translate("Create CSV Entry from File... (Delimiter ';')"), "CmCreateCsvSemicolonDelimitedImportEntryFromFile");
				aMenu.AddItem(Tr.Translate("Create CSV Entry from File... (Delimiter ',')"), "CmCreateCsvCommaDelimitedImportEntryFromFile");
				aMenu.AddSeparator();
				aMenu.AddItem(Tr.Translate("Validate Scheme..."), "CmValidateScheme");
				aMenu.AddItem(Tr.Translate("Open XML Editor..."), "CmOpenXmlEditor");
				aMenu.AddSeparator();
			}
			else if (aNode.Tag is ADIF_ImportSet && CanChangeScheme(aNode))
			{
				aMenu.AddItem(Tr.Translate("Create Entry"), "CmCreateImportEntry");
				aMenu.AddSeparator();
				aMenu.AddItem(Tr.Translate("Create Entry from File..."), "CmCreateImportEntryFromFile");
			}
			else if (aNode.Tag == _paramsNode)
			{
				var s = GetScheme(aNode);
				// Parameters may be created by hand when the scheme has no assistant, or when its
				// assistant allows manual parameters.
				if (String.IsNullOrWhiteSpace(s.Assistant) || astMan.ManualParametersEnabled(s.Assistant))
					aMenu.AddItem(Tr.Translate("Create Parameter..."), "CmCreateParameter");
			}
			else if (aNode.Tag is ADIF_ImportEntry && CanChangeScheme(aNode))
			{
				ADIF_ImportEntry entry = (ADIF_ImportEntry)aNode.Tag;
				aMenu.AddItem(Tr.Translate("Create Attribute"), "CmCreateAttribute");
				aMenu.AddItem(Tr.Translate("Create Index"), "CmCreateIndex");
				aMenu.AddItem(Tr.Translate("Create Relation"), "CmCreateRelation");
				// Indicators and roles can be created only by developers; the other entry children
				// are open to anyone who may change the scheme.
				if (ms.ExpandManager.IsDeveloper)
				{
					aMenu.AddItem(Tr.Translate("Create Indicator"), "CmCreateIndicator");
					aMenu.AddItem(Tr.Translate("Create Role"), "CmCreateRole");
				}
				aMenu.AddItem(Tr.Translate("Create Event Entry"), "CmCreateEventEntry");
				aMenu.AddSeparator();
				// The class tools need a class name to work with, so they appear only when the
				// entry has one.
				if (!String.IsNullOrEmpty(entry.ClassName))
				{
					aMenu.AddItem(Tr.Translate("Show Class Documentation"), "CmShowClassDocumentation");
					aMenu.AddItem(Tr.Translate("Show Class Navigator"), "CmShowClassNavigator");
					aMenu.AddSeparator();
				}
			}
			else if (aNode.Tag is ADIF_AttributeArray && CanChangeScheme(aNode))
			{
				aMenu.AddItem(Tr.Translate("Create Attribute"), "CmCreateAttribute");
				aMenu.AddSeparator();
			}
			else if (aNode.Tag is ADIF_EventEntryArray && CanChangeScheme(aNode))
			{
				aMenu.AddItem(Tr.Translate("Create Event Entry"), "CmCreateEventEntry");
				aMenu.AddSeparator();
			}
			else if (aNode.Tag is ADIF_Attribute && CanChangeScheme(aNode))
			{
				ADIF_Entry curEntry = GetCurrentEntry(aNode);
				// XML attributes apply only inside export entries of type XML; in other entries an
				// attribute node gets no items.
				if (curEntry is ADIF_ExportEntry &&
					((ADIF_ExportEntry)curEntry).ExportType == ADIF_ExportType.XML)
				{
					aMenu.AddItem(Tr.Translate("Create XML Attribute"), "CmCreateXmlAttribute");
					aMenu.AddSeparator();
				}
			}
			else if (aNode.Tag is ADIF_RelationArray && CanChangeScheme(aNode))
			{
				aMenu.AddItem(Tr.Translate("Create Relation"), "CmCreateRelation");
				aMenu.AddSeparator();
			}
			else if (aNode.Tag is ADIF_IndexArray && CanChangeScheme(aNode))
			{
				aMenu.AddItem(Tr.Translate("Create Index"), "CmCreateIndex");
				aMenu.AddSeparator();
			}
			else if (aNode.Tag is ADIF_IndicatorArray && CanChangeScheme(aNode))
			{
				aMenu.AddItem(Tr.Translate("Create Indicator"), "CmCreateIndicator");
				aMenu.AddSeparator();
			}
			else if (aNode.Tag is ADIF_RoleArray && CanChangeScheme(aNode))
			{
				aMenu.AddItem(Tr.Translate("Create Role"), "CmCreateRole");
				aMenu.AddSeparator();
			}
			else if (aNode.Tag is ADIF_CommandGroup && CanChangeScheme(aNode))
			{
				aMenu.AddItem(Tr.Translate("Create SQL Command"), "CmCreateSqlCommand");
				aMenu.AddSeparator();
			}
			else if (aNode.Tag is ADIF_SqlCommand && CanChangeScheme(aNode))
			{
				ADIF_SqlCommand cmd = (ADIF_SqlCommand)aNode.Tag;
				// Sub-commands are offered only for commands that allow them.
				if (cmd.CanHaveSubCommands)
				{
					aMenu.AddItem(Tr.Translate("Create SQL Sub-Command"), "CmCreateSqlSubCommand");
					aMenu.AddSeparator();
				}
			}
			else if (aNode.Tag is ADIF_ExportScheme && CanChangeScheme(aNode))
			{
				aMenu.AddItem(Tr.Translate("Create Database Export Set"), "CmCreateDBExportSet");
				aMenu.AddItem(Tr.Translate("Create Entry"), "CmCreateExportEntry");
				aMenu.AddItem(Tr.Translate("Create Export Set for Classes (Excel, CSV)"), "CmCreateClassExcelExportEntry");
				aMenu.AddItem(Tr.Translate("Create XML Entry for Classes"), "CmCreateClassXmlExportEntry");
				aMenu.AddSeparator();
				aMenu.AddItem(Tr.Translate("Validate Scheme..."), "CmValidateScheme");
				aMenu.AddItem(Tr.Translate("Open XML Editor..."), "CmOpenXmlEditor");
				aMenu.AddSeparator();
			}
			else if (aNode.Tag is ADIF_DatabaseExportSet && CanChangeScheme(aNode))
			{
				aMenu.AddItem(Tr.Translate("Create Entry"), "CmCreateExportEntry");
				aMenu.AddSeparator();
			}
			else if (aNode.Tag is AlfaClass)
			{
				aMenu.AddItem(Tr.Translate("Show Class Documentation"), "CmShowClassDocumentation");
				aMenu.AddItem(Tr.Translate("Show Class Navigator"), "CmShowClassNavigator");
			}
		}

		/// <summary>
		/// Lists the import schemes that have AutoRun set, in dependency order, as one name per
		/// line in the info message.
		/// </summary>
		void CmShowAutoRunSequence(PresentationEvent ev)
		{
			try
			{
				var list = new List<ADIF_ImportScheme>();

				foreach (ADIF_Scheme scheme in schemes)
				{
					if (scheme is ADIF_ImportScheme importScheme && importScheme.AutoRun)
					{
						list.Add(importScheme);
					}
				}

				// Sorting by name first gives the dependency sort a fixed input order. The
				// comparison uses string.CompareTo, which is culture-sensitive.
				list.Sort((s1, s2) => s1.Name.CompareTo(s2.Name));
				// The predicate is true when scheme1 lists scheme2's name in its
				// AutoRunDependencies; the order it yields comes from TopologicalSort. Any
				// exception from the sort goes to state.SetError.
				list = list.TopologicalSort((scheme1, scheme2) => scheme1.AutoRunDependencies.Contains(scheme2.Name));

				if (list.Count > 0)
				{
					var sb = new StringBuilder();
					list.ForEach(s => sb.AppendLine(s.Name));
					state.InfoMessage = sb.ToString();
				}
				else
				{
					state.InfoMessage = Tr.Translate("No Auto-Run Schemes found");
				}
			}
			catch (Exception x)
			{
				state.SetError(x);
			}
		}

		/// <summary>
		/// Copies from the input's current position to its end into the output; neither stream is
		/// closed.
		/// </summary>
		public static void CopyStream(Stream input, Stream output)
		{
			input.CopyTo(output);
		}

		/// <summary>
		/// Validates the scheme that contains the selected node against ModelSource. With no
		/// selection, or no scheme found for it, the method returns and leaves state empty.
		/// </summary>
		public void CmValidateScheme(PresentationEvent ev)
		{
			state.Clear();

			try
			{
				if (SelectedNode == null)
					return;

				ADIF_Scheme scheme = GetCurrentScheme(SelectedNode);
				if (scheme == null)
					return;

				AlfaStrArray errors = new AlfaStrArray();

				errors = scheme.ValidateScheme(ModelSource);

				// An empty error list counts as valid; otherwise all messages are shown together
				// as text.
				if (errors.Count == 0)
					state.InfoMessage = Tr.Translate("ADIF Scheme is valid");
				else
					state.InfoMessage = errors.ToText();
			}
			catch (Exception x)
			{
				state.SetError(x);
			}
		}

		/// <summary>
		/// Writes the selected scheme, group or whole set to a timestamped XML file in the temp
		/// directory.
		/// </summary>
		public void CmSaveAs(PresentationEvent ev)
		{
			state.Clear();

			AlfaXmlWriter writer = null;

			try
			{
				AlfaExplNode node = SelectedNode;
				String fileName = "";

				// The base file name is the scheme name, the group's display text, or a fixed
				// default for any other node, such as the root.
				if (node.Tag is ADIF_Scheme)
					fileName = ((ADIF_Scheme)node.Tag).Name;
				else if (GROUP.Equals(node.Tag))
					fileName = node.Text;
				else
					fileName = "BriritorAdifSchemes";

				// The time is added before the name is made valid, so characters from either part
				// are cleaned in one pass.
				fileName = Utils.CreateFileNameWithTime(fileName, "xml");
				fileName = Utils.ToValidFileName(fileName);
				fileName = Path.Combine(AlfaRunTimeEnv.TmpPhysicalPath, fileName);

				// The path is registered as a temp file and returned in ev.Result before anything
				// is written. A write failure therefore still leaves ev.Result set, pointing at a
				// partial file.
				TmpFiles.Add(fileName);
				ev.Result = fileName;

				writer = new AlfaXmlWriter(fileName, Encoding.UTF8);

				writer.WriteStartDocument();
				// Every export is wrapped in a single BriritorAdifSchemes root element, so a
				// scheme, a group or the whole set produce the same document shape that merge and
				// replace read back.
				writer.WriteStartElement("BriritorAdifSchemes");

				if (node == adifRoot)
				{
					for (int i = 0; i < schemes.Count; i++)
						schemes[i].WriteXml(writer);
				}
				else if (GROUP.Equals(node.Tag))
				{
					// Every child of a group node is cast to ADIF_Scheme. A child with any other
					// Tag throws InvalidCastException, which the catch turns into an error.
					for (int i = 0; i < node.Nodes.Count; i++)
						((ADIF_Scheme)node.Nodes[i].Tag).WriteXml(writer);
				}
				else if (node.Tag is IAlfaXmlSerializable alfaXmlSerializable)
				{
					// Any other node that can serialise itself is written alone; a node that
					// cannot leaves only the empty root element.
					alfaXmlSerializable.WriteXml(writer);
				}

				writer.WriteEndElement();
				writer.WriteEndDocument();
			}
			catch (Exception x)
			{
				// Errors are wrapped in TorlafenSolutionException unless they already are one, so
				// the reported error always has that type.
				if (!(x is AlfaSolutionException))
				{
					x = new AlfaSolutionException(x);
				}
				state.SetError(x);
			}
			finally
			{
				// Closing in finally releases the file whether the write succeeded or not.
				if (writer != null)
					writer.Close();
			}
		}

		/// <summary>
		/// Merges schemes from the uploaded files into the existing set (substitute flag false).
		/// </summary>
		public void CmMergeFromFile(PresentationEvent ev, List<Stream> streams)
		{
			state.Clear();
			try
			{
				MergeFromFile(ev, streams, false);
			}
			catch (Exception x)
			{
				state.SetError(x);
			}
		}

		/// <summary>
		/// As merge, the replace command clears the state before it runs.
		/// </summary>
		public void CmReadFromFile(PresentationEvent ev, List<Stream> streams)
		{
			state.Clear();
			try
			{
				MergeFromFile(ev, streams, true);
			}
			catch (Exception x)
			{
				state.SetError(x);
			}
		}

		/// <summary>
		/// Each stream is read into its own fresh AlfaMetaModel, and each file's schemes are
		/// written to the database before the next file is read. A file that holds no schemes is
		/// skipped and not counted. If reading file i throws, files 0 to i-1 are already merged,
		/// but the tree is not rescanned, because the exception leaves the method first.
		/// </summary>
		private void MergeFromFile(PresentationEvent ev, List<Stream> streams, bool bSubstitute)
		{
			int importSuccessfulFiles = 0;

			for (int i = 0; i < streams.Count; i++)
			{
				AlfaMetaModel model = new AlfaMetaModel();
				model.ReadXml(streams[i]);
				if (model.ADIFSchemes != null && model.ADIFSchemes.Count > 0)
				{
					ADIF_SchemeManager.MergeSchemesInDatabase(ms, model.ADIFSchemes, bSubstitute);
					importSuccessfulFiles++;
				}
			}

			// The tree is rebuilt only when at least one file added schemes; the refresh starts at
			// the root.
			if (importSuccessfulFiles > 0)
			{
				RescanTree();
				PrepareTreeUpdate(adifRoot, adifRoot.Tag);
			}
		}

		/// <summary>
		/// Adds a blank manual table-usage entry under a scheme's table-usage node. It checks the
		/// same two conditions as the menu and returns quietly if either fails.
		/// </summary>
		public void CmAddTableUsageManually(PresentationEvent ev)
		{
			state.Clear();
			try
			{
				var context = ModelSource.Context;
				if (SelectedNode?.Tag is not DatabaseTablesUsage databaseTablesUsage)
					return;

				if (SelectedNode.Parent?.Tag is not ADIF_Scheme)
					return;

				// The empty, editable name is what hides "Add Table Usage" again until the name
				// has been set. Write is the starting usage mode.
				var tableUsageEntry = new DatabaseTableUsageEntry()
				{
					TableName = string.Empty,
					IsManualEntry = true,
					UsageMode = DatabaseTableUsageEntry.TableUsageMode.Write,
					TableNameEditable = true
				};

				databaseTablesUsage.Add(tableUsageEntry);
				// The table-usage node is rebuilt from the list, so the new entry gets its own
				// node before the tree update targets it.
				BuildTableUsageNode(SelectedNode, databaseTablesUsage);
				PrepareTreeUpdate(SelectedNode, tableUsageEntry);
			}
			catch (Exception x)
			{
				state.SetError(x);
			}
		}

		/// <summary>
		/// Creates an import scheme with a unique name based on "Import Scheme" in the group of the
		/// selected node. When the root is selected, the group is empty.
		/// </summary>
		public void CmCreateImportScheme(PresentationEvent ev)
		{
			state.Clear();
			try
			{
				String newName = schemes.GetUniqueName("Import Scheme");
				AlfaExplNode selNode = SelectedNode;
				AlfaExplNode parentNode = selNode.Parent as AlfaExplNode;

				String group = "";
				if (selNode.Tag.Equals(GROUP))
					group = selNode.Text;

				ADIF_ImportScheme newScheme = new ADIF_ImportScheme();
				newScheme.Name = newName;
				newScheme.Group = group;

				// In expand mode new schemes are made public and visible. Other code here allows
				// non-developers to change public schemes only.
				if (ms.ExpandManager.IsExpand)
				{
					newScheme.Accessibility = AlfaAccessibility.Public;
					newScheme.Visibility = Visibility.Visible;
				}

				// The scheme is saved before it joins the list and the tree. If Save throws,
				// neither the list nor the tree changes.
				Save(newScheme);
				schemes.Add(newScheme);

				CreateSchemeNode(newScheme);
				PrepareTreeUpdate(parentNode, newScheme);
			}
			catch (Exception x)
			{
				state.SetError(x);
			}
		}

		/// <summary>
		/// Same as CmCreateImportScheme except for the scheme type and the base name.
		/// </summary>
		public void CmCreateExportScheme(PresentationEvent ev)
		{
			state.Clear();
			try
			{
				String newName = schemes.GetUniqueName("Export Scheme");
				AlfaExplNode selNode = SelectedNode;
				AlfaExplNode parentNode = selNode.Parent as AlfaExplNode;

				String group = "";
				if (selNode.Tag.Equals(GROUP))
					group = selNode.Text;

				ADIF_ExportScheme newScheme = new ADIF_ExportScheme();
				newScheme.Name = newName;
				newScheme.Group = group;

				if (ms.ExpandManager.IsExpand)
				{
					newScheme.Accessibility = AlfaAccessibility.Public;
					newScheme.Visibility = Visibility.Visible;
				}

				Save(newScheme);
				schemes.Add(newScheme);

				CreateSchemeNode(newScheme);
				PrepareTreeUpdate(parentNode, newScheme);
			}
			catch (Exception x)
			{
				state.SetError(x);
			}
		}

		/// <summary>
		/// Derives an import entry from an uploaded file and attaches it either to the selected
		/// import set or to the scheme's top-level items.
		/// </summary>
		public void CmCreateImportEntryFromFile(PresentationEvent ev, AlfaFileStream aStream)
		{
			state.Clear();
			try
			{
				if (SelectedNode == null)
					return;

				ADIF_ImportScheme scheme = GetCurrentImportScheme(SelectedNode);
				if (scheme == null)
					return;

				// The scheme's temp-table hash is passed to entry creation together with the file
				// stream.
				Hashtable tempTableHash = scheme.GetTempTablesHash();
				ADIF_ImportEntry entry = scheme.CreateEntryFromFile(aStream, tempTableHash);

				if (ms.ExpandManager.IsExpand)
				{
					entry.Accessibility = AlfaAccessibility.Public;
					entry.Visibility = Visibility.Visible;
				}

				// Whether an import set node is selected decides the target collection. The unique
				// name is checked only within that collection, so the same name can appear in
				// another set.
				if (SelectedNode.Tag is ADIF_ImportSet)
				{
					ADIF_ImportEntryArray entries = ((ADIF_ImportSet)SelectedNode.Tag).Entries;

					entry.Name = entries.GetUniqueName(entry.Name);
					entries.Add(entry);
				}
				else
				{
					ADIF_IBaseArray items = scheme.Items;

					entry.Name = items.GetUniqueName(entry.Name);
					items.Add(entry);
				}

				// The whole owning scheme is saved, even when the entry went into a nested set.
				Save(scheme);

				CreateImportEntryNode(SelectedNode, entry);
				PrepareTreeUpdate(SelectedNode, entry);
			}
			catch (Exception x)
			{
				state.SetError(x);
			}
		}

		/// <summary>
		/// Same flow as CmCreateImportEntryFromFile, but the entry is built as CSV with ';' as the
		/// delimiter.
		/// </summary>
		public void CmCreateCsvSemicolonDelimitedImportEntryFromFile(PresentationEvent ev, AlfaFileStream aStream)
		{
			state.Clear();
			try
			{
				if (SelectedNode == null)
					return;

				ADIF_ImportScheme scheme = GetCurrentImportScheme(SelectedNode);
				if (scheme == null)
					return;

				Hashtable tempTableHash = scheme.GetTempTablesHash();
				ADIF_ImportEntry entry = scheme.CreateCsvEntryFromFile(aStream, CsvDelimiter.SEMICOLON, tempTableHash);

				if (ms.ExpandManager.IsExpand)
				{
					entry.Accessibility = AlfaAccessibility.Public;
					entry.Visibility = Visibility.Visible;
				}

				if (SelectedNode.Tag is ADIF_ImportSet)
				{
					ADIF_ImportEntryArray entries = ((ADIF_ImportSet)SelectedNode.Tag).Entries;

					entry.Name = entries.GetUniqueName(entry.Name);
					entries.Add(entry);
				}
				else
				{
					ADIF_IBaseArray items = scheme.Items;

					entry.Name = items.GetUniqueName(entry.Name);
					items.Add(entry);
				}

				Save(scheme);

				CreateImportEntryNode(SelectedNode, entry);
				PrepareTreeUpdate(SelectedNode, entry);
			}
			catch (Exception x)
			{
				state.SetError(x);
			}
		}

		/// <summary>
		/// Same flow as CmCreateImportEntryFromFile, but the entry is built as CSV with ',' as the
		/// delimiter.
		/// </summary>
		public void CmCreateCsvCommaDelimitedImportEntryFromFile(PresentationEvent ev, AlfaFileStream aStream)
		{
			state.Clear();
			try
			{
				if (SelectedNode == null)
					return;

				ADIF_ImportScheme scheme = GetCurrentImportScheme(SelectedNode);
				if (scheme == null)
					return;

				Hashtable tempTableHash = scheme.GetTempTablesHash();
				ADIF_ImportEntry entry = scheme.CreateCsvEntryFromFile(aStream, CsvDelimiter.COMMA, tempTableHash);

				if (ms.ExpandManager.IsExpand)
				{
					entry.Accessibility = AlfaAccessibility.Public;
					entry.Visibility = Visibility.Visible;
				}

				if (SelectedNode.Tag is ADIF_ImportSet)
				{
					ADIF_ImportEntryArray entries = ((ADIF_ImportSet)SelectedNode.Tag).Entries;

					entry.Name = entries.GetUniqueName(entry.Name);
					entries.Add(entry);
				}
				else
				{
					ADIF_IBaseArray items = scheme.Items;

					entry.Name = items.GetUniqueName(entry.Name);
					items.Add(entry);
				}

				Save(scheme);

				CreateImportEntryNode(SelectedNode, entry);
				PrepareTreeUpdate(SelectedNode, entry);
			}
			catch (Exception x)
			{
				state.SetError(x);
			}
		}

		/// <summary>
		/// Builds an XML import set from an uploaded file and adds it to the import scheme that
		/// contains the selected node.
		/// </summary>
		public void CmCreateXMLImportSetFromFile(PresentationEvent ev, AlfaFileStream aStream)
		{
			state.Clear();
			try
			{
				if (SelectedNode == null)
					return;

				AlfaExplNode node = SelectedNode;
				ADIF_ImportScheme scheme = GetCurrentImportScheme(node);
				if (scheme == null)
					return;

				// The file is parsed into a throwaway scheme, using the real scheme's temp-table
				// hash. If parsing produces no items, the method returns without changing
				// anything.
				ADIF_ImportScheme newScheme = new ADIF_ImportScheme();
				Hashtable tempTableHash = scheme.GetTempTablesHash();
				newScheme.AddXmlSource(aStream, tempTableHash);
				if (newScheme.Items.Count == 0)
					return;

				// Only the first parsed item is used, and it is cast to ADIF_ImportSet; an item of
				// another type throws and is reported as an error.
				ADIF_ImportSet set = (ADIF_ImportSet)newScheme.Items[0];
				if (ms.ExpandManager.IsExpand)
				{
					set.Accessibility = AlfaAccessibility.Public;
					set.Visibility = Visibility.Visible;
					// In expand mode the set's public and visible settings are also passed on to
					// its contents.
					set.PropagateAccessibility();
				}

				// The set is re-parented to the real scheme before it is added, so it no longer
				// refers to the throwaway one.
				set.Scheme = scheme;

				scheme.Items.Add(set);
				Save(scheme);

				// The whole scheme node is rebuilt, rather than a single child node being added,
				// so the new set and all its entries appear.
				BuildImportSchemeNode(node, scheme);

				PrepareTreeUpdate(node, scheme);
			}
			catch (Exception x)
			{
				state.SetError(x);
			}
		}
	}
}
