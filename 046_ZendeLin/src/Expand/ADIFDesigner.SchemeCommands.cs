/*
 * Handles the scheme commands of the designer tree: each Cm method reads the selected node,
 * changes or reports on the schemes held by the scheme manager, and writes its outcome back into
 * the PresentationEvent as a message, an error or a NeedRescan flag. The create commands follow
 * one order: build the object, make it private and visible when IsExpand is set, add it to its
 * parent collection, Save the owning scheme, then build tree nodes and call PrepareTreeUpdate. The
 * file-driven commands run in two passes: with no uploaded files they set the allowed extensions
 * and start an upload under their own command name, and when called again with ResultFiles they
 * read the upload into a new entry or a temporary scheme. Failures inside the command bodies
 * become error messages on the event instead of propagating.
 */
using QuanoLix;
using AlfaCore;
using AlfaCore.DatabaseTableUsageModel;
using PrideRen;
using PrideRen.Expand;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;

namespace ZendeLin.Expand
{
	public partial class ADIFDesigner : ExpandDesigner
	{
		/// <summary>
		/// Shows the names of every auto-run import scheme, one per line, in dependency order, or a
		/// translated notice when there are none.
		/// </summary>
		private void CmShowAutoRunSequence(PresentationEvent ev)
		{
			try
			{
				IEnumerable<ADIF_Scheme> source = ms.ExpandManager.ADIFManager.Schemes;
				List<ADIF_ImportScheme> list = new List<ADIF_ImportScheme>();
				foreach (ADIF_Scheme scheme in source)
				{
					// Only import schemes with AutoRun set are kept; export schemes and any other
					// scheme type are skipped.
					if (scheme is ADIF_ImportScheme importScheme && importScheme.AutoRun)
					{
						list.Add(importScheme);
					}
				}
				// Sorting by name first gives the topological sort the same input order every
				// time, whatever order the manager's collection has.
				list.Sort((ADIF_ImportScheme s1, ADIF_ImportScheme s2) => s1.Name.CompareTo(s2.Name));
				// The pair predicate is true when scheme1 names scheme2 in AutoRunDependencies;
				// for example, if B lists "A", then the pair (B, A) is related and the sort orders
				// the two by that dependency.
				list = list.TopologicalSort(((ADIF_ImportScheme scheme1, ADIF_ImportScheme scheme2) => scheme1.AutoRunDependencies.Contains(scheme2.Name)));
				// The event type is set before the branch, so both the list and the "none found"
				// notice are shown as a message.
				ev.Type = PresentationEventType.Message_Show;
				if (list.Count > 0)
				{
					StringBuilder sb = new StringBuilder();
					list.ForEach(delegate(ADIF_ImportScheme s)
					{
						sb.AppendLine(s.Name);
					});
					// Each AppendLine adds a line break, so three schemes give three lines and the
					// text ends with a trailing break.
					ev.EventMessage = new EventMessage(sb.ToString(), MessageType.Info, MessageBoxButtons.OK, "");
				}
				else
				{
					ev.EventMessage = new EventMessage(Tr.Translate("No Auto-Run Schemes found"), MessageType.Info, MessageBoxButtons.OK, "");
				}
			}
			catch (Exception exceptionParam)
			{
				// Any failure, including one raised by the sort, is reported on the event instead
				// of being thrown.
				ShowErrorMessage(ev, exceptionParam);
			}
		}

		/// <summary>
		/// Forwards to Stream.CopyTo, which copies from the input's current position to its end and
		/// leaves both streams open.
		/// </summary>
		public static void CopyStream(Stream input, Stream output)
		{
			input.CopyTo(output);
		}

		/// <summary>
		/// Validates the scheme that owns the selected node. It does nothing when no node is
		/// selected or no scheme is found for it.
		/// </summary>
		public void CmValidateScheme(PresentationEvent ev)
		{
			try
			{
				if (base.SelectedNode == null)
				{
					return;
				}
				ADIF_Scheme currentScheme = GetCurrentScheme(base.SelectedNode);
				if (currentScheme == null)
				{
					return;
				}
				AlfaStrArray errors = new AlfaStrArray();
				errors = currentScheme.ValidateScheme(ms);
				// An empty error list means the scheme is valid; otherwise all errors are joined
				// by ToText into a single error message.
				if (errors.Count == 0)
				{
					ShowInfoMessage(ev, "ADIF Scheme is valid");
				}
				else
				{
					ShowErrorMessage(ev, errors.ToText());
				}
			}
			catch (Exception exceptionParam)
			{
				ShowErrorMessage(ev, exceptionParam);
			}
		}

		/// <summary>
		/// Writes the selected schemes into one XML file and hands it out as a download. The base
		/// file name is the scheme's name for a scheme node, the node text for a group node, and a
		/// fixed name for anything else, the root included.
		/// </summary>
		public void CmSaveAs(PresentationEvent ev)
		{
			try
			{
				string fileName = "";
				AlfaExplNode selectedNode = base.SelectedNode;
				if (selectedNode.Tag is ADIF_Scheme selectedScheme)
				{
					fileName = selectedScheme.Name;
				}
				else if ("Group".Equals(selectedNode.Tag))
				{
					fileName = selectedNode.Text;
				}
				else
				{
					fileName = "BriritorAdifSchemes";
				}
				// The time is added before the name is made valid, so the whole final name, the
				// added part included, passes through ToValidFileName.
				fileName = Utils.CreateFileNameWithTime(fileName, "xml");
				fileName = Utils.ToValidFileName(fileName);
				string fileUuid;
				using Stream stream = StartDownloadOperation(fileName, out fileUuid);
				AlfaXmlWriter aw = new AlfaXmlWriter(stream, Encoding.UTF8);
				((XmlWriter)aw).WriteStartDocument();
				((XmlWriter)aw).WriteStartElement("BriritorAdifSchemes");
				// The root node writes every scheme in the manager, a group node writes the tag of
				// each child node, and any other node is written only if its tag is serializable.
				// Otherwise the file holds just the empty root element.
				if (selectedNode == adifRoot)
				{
					IEnumerable<ADIF_Scheme> source = ms.ExpandManager.ADIFManager.Schemes;
					foreach (ADIF_Scheme item in source)
					{
						((ADIF_SchemeBase)item).WriteXml(aw);
					}
				}
				else if ("Group".Equals(selectedNode.Tag))
				{
					for (int i = 0; i < selectedNode.Nodes.Count; i++)
					{
						// Every child of a group node must carry a scheme tag; any other tag type
						// makes the cast throw InvalidCastException, which the catch below
						// reports.
						ADIF_Scheme groupScheme = (ADIF_Scheme)selectedNode.Nodes[i].Tag;
						((ADIF_SchemeBase)groupScheme).WriteXml(aw);
					}
				}
				else if (selectedNode.Tag is IAlfaXmlSerializable alfaXmlSerializable)
				{
					alfaXmlSerializable.WriteXml(aw);
				}
				((XmlWriter)aw).WriteEndElement();
				((XmlWriter)aw).WriteEndDocument();
				((XmlWriter)aw).Close();
				// The writer is closed first, so its buffered output is flushed into the stream
				// before the download is completed.
				CompleteDownloadOperation(ev, "SaveAs", fileName, fileUuid);
			}
			catch (Exception ex)
			{
				// Wrapping any other exception type means ShowErrorMessage always receives an
				// AlfaSolutionException from this command.
				if (!(ex is AlfaSolutionException))
				{
					ex = new AlfaSolutionException(ex);
				}
				ShowErrorMessage(ev, ex);
			}
		}

		/// <summary>
		/// Reads each file as a meta model and merges its schemes into the database, passing
		/// bReplace through. Files that hold no schemes are skipped. This method has no catch, so a
		/// read or merge failure stops the loop and goes to the caller.
		/// </summary>
		protected override void MergeFromFile(AlfaStrArray files, bool bReplace)
		{
			int mergedCount = 0;
			for (int i = 0; i < files.Count; i++)
			{
				AlfaMetaModel metaModel = new AlfaMetaModel();
				metaModel.ReadXml(files[i]);
				if (metaModel.ADIFSchemes != null && metaModel.ADIFSchemes.Count > 0)
				{
					ms.ExpandManager.ADIFManager.MergeSchemesInDatabase(metaModel.ADIFSchemes, bReplace);
					mergedCount++;
				}
			}
			// The tree is refreshed only once, after the loop, and only if at least one file held
			// schemes; for example, three files of which one holds schemes give mergedCount 1 and
			// one refresh.
			if (mergedCount > 0)
			{
				RescanTree(adifRoot);
				PrepareTreeUpdate(adifRoot, adifRoot.Tag);
				SetChanges(null);
			}
		}

		/// <summary>
		/// Adds one blank, manually editable table-usage entry under a usage node whose parent node
		/// belongs to a scheme.
		/// </summary>
		public void CmAddTableUsageManually(PresentationEvent ev)
		{
			try
			{
				_ = ms.Context;
				// The pattern check both tests the tag type and binds the usage list; with no
				// selected node the ?. yields null and the command returns.
				if (!(base.SelectedNode?.Tag is DatabaseTablesUsage databaseTablesUsage))
				{
					return;
				}
				if (!(base.SelectedNode.Parent?.Tag is ADIF_Scheme))
				{
					return;
				}
				// The entry starts with an empty table name and an editable name field, and its
				// usage mode defaults to Read.
				DatabaseTableUsageEntry entry = new DatabaseTableUsageEntry
				{
					TableName = string.Empty,
					IsManualEntry = true,
					UsageMode = DatabaseTableUsageEntry.TableUsageMode.Read,
					TableNameEditable = true
				};
				databaseTablesUsage.Add(entry);
				// The usage node is rebuilt from the whole list before PrepareTreeUpdate, so the
				// new entry has a node to point at.
				BuildTableUsageNode(base.SelectedNode, databaseTablesUsage);
				PrepareTreeUpdate(base.SelectedNode, entry);
			}
			catch (Exception exceptionParam)
			{
				ShowErrorMessage(ev, exceptionParam);
			}
		}

		/// <summary>
		/// Creates an import scheme whose unique name is built from "Import Scheme". If the
		/// selected node is a group node, the scheme takes that node's text as its Group; otherwise
		/// the Group stays empty.
		/// </summary>
		public void CmCreateImportScheme(PresentationEvent ev)
		{
			try
			{
				string uniqueName = ms.ExpandManager.ADIFManager.Schemes.GetUniqueName("Import Scheme");
				AlfaExplNode selectedNode = base.SelectedNode;
				AlfaExplNode parentNode = selectedNode.Parent as AlfaExplNode;
				string text = "";
				// The selected node's Tag must not be null here; a null Tag throws
				// NullReferenceException, which the catch reports.
				if (selectedNode.Tag.Equals("Group"))
				{
					text = selectedNode.Text;
				}
				ADIF_ImportScheme importScheme = new ADIF_ImportScheme
				{
					Name = uniqueName,
					Group = text,
					BlockProcessing = true
				};
				// When IsExpand is set, the new scheme is made private and visible.
				if (ms.ExpandManager.IsExpand)
				{
					importScheme.Accessibility = AlfaAccessibility.Private;
					importScheme.Visibility = Visibility.Visible;
				}
				// Save runs before the scheme enters the manager's list and the tree, so a failing
				// Save throws before either of them changes.
				Save(importScheme);
				ms.ExpandManager.ADIFManager.Schemes.Add(importScheme);
				CreateSchemeNode(importScheme);
				// The tree update targets the parent of the selected node, not the selected node
				// itself.
				PrepareTreeUpdate(parentNode, importScheme);
				ev.NeedRescan = true;
			}
			catch (Exception exceptionParam)
			{
				ShowErrorMessage(ev, exceptionParam);
			}
		}

		/// <summary>
		/// Creates an export scheme by the same steps as CmCreateImportScheme, with a name built
		/// from "Export Scheme" and without BlockProcessing.
		/// </summary>
		public void CmCreateExportScheme(PresentationEvent ev)
		{
			try
			{
				string uniqueName = ms.ExpandManager.ADIFManager.Schemes.GetUniqueName("Export Scheme");
				AlfaExplNode selectedNode = base.SelectedNode;
				AlfaExplNode parentNode = selectedNode.Parent as AlfaExplNode;
				string text = "";
				if (selectedNode.Tag.Equals("Group"))
				{
					text = selectedNode.Text;
				}
				ADIF_ExportScheme exportScheme = new ADIF_ExportScheme
				{
					Name = uniqueName,
					Group = text
				};
				if (ms.ExpandManager.IsExpand)
				{
					exportScheme.Accessibility = AlfaAccessibility.Private;
					exportScheme.Visibility = Visibility.Visible;
				}
				Save(exportScheme);
				ms.ExpandManager.ADIFManager.Schemes.Add(exportScheme);
				CreateSchemeNode(exportScheme);
				PrepareTreeUpdate(parentNode, exportScheme);
				ev.NeedRescan = true;
			}
			catch (Exception exceptionParam)
			{
				ShowErrorMessage(ev, exceptionParam);
			}
		}

		/// <summary>
		/// On the first call, with no uploaded files, it sets the allowed extensions and starts an
		/// upload under this command's name, then returns. A later call that carries ResultFiles
		/// creates the entry.
		/// </summary>
		public void CmCreateImportEntryFromFile(PresentationEvent ev)
		{
			if (ev.ActionInfo == null || ev.ActionInfo.ResultFiles.Count == 0)
			{
				ev.ModuleFileExt = ".TXT,.CSV,.XLS,.XLSX,.XLSM";
				StartUploadOperation(ev, "CmCreateImportEntryFromFile");
				return;
			}
			if (ev.ActionInfo == null || ev.ActionInfo.ResultFiles?.Count == 0)
			{
				return;
			}
			try
			{
				if (base.SelectedNode == null)
				{
					return;
				}
				ADIF_ImportScheme currentImportScheme = GetCurrentImportScheme(base.SelectedNode);
				if (currentImportScheme == null)
				{
					return;
				}
				// Only the first uploaded file is used.
				string fileName = ev.ActionInfo.ResultFiles.FirstOrDefault();
				ADIF_ImportEntry entry = null;
				// The entry is built while the file stream is open, and the stream is closed right
				// after.
				using (Stream fileStream = File.OpenRead(fileName))
				{
					AlfaFileStream file = new AlfaFileStream(fileName, fileStream);
					// The scheme's temp tables hash is passed to the creation call together with
					// the file.
					Hashtable tempTablesHash = currentImportScheme.GetTempTablesHash();
					entry = currentImportScheme.CreateEntryFromFile(file, tempTablesHash);
				}
				if (ms.ExpandManager.IsExpand)
				{
					entry.Accessibility = AlfaAccessibility.Private;
					entry.Visibility = Visibility.Visible;
				}
				// If the selected node is an import set, the entry joins that set's entries;
				// otherwise it joins the scheme's top-level items. Its name is made unique within
				// whichever collection receives it.
				if (base.SelectedNode.Tag is ADIF_ImportSet)
				{
					ADIF_ImportEntryArray entries = (base.SelectedNode.Tag as ADIF_ImportSet).Entries;
					entry.Name = entries.GetUniqueName(entry.Name);
					entries.Add(entry);
				}
				else
				{
					ADIF_IBaseArray items = ((ADIF_SchemeBase)currentImportScheme).Items;
					entry.Name = items.GetUniqueName(entry.Name);
					items.Add(entry);
				}
				// The whole owning scheme is saved after the entry is added, and only then is the
				// entry's node created under the selected node.
				Save(currentImportScheme);
				CreateImportEntryNode(base.SelectedNode, entry);
				PrepareTreeUpdate(base.SelectedNode, entry);
				ev.NeedRescan = true;
			}
			catch (Exception exceptionParam)
			{
				ShowErrorMessage(ev, exceptionParam);
			}
		}

		/// <summary>
		/// Same two-pass flow as CmCreateImportEntryFromFile, but only .csv files are accepted and
		/// they are parsed with a semicolon delimiter.
		/// </summary>
		public void CmCreateCsvSemicolonDelimitedImportEntryFromFile(PresentationEvent ev)
		{
			if (ev.ActionInfo == null || ev.ActionInfo.ResultFiles.Count == 0)
			{
				ev.ModuleFileExt = ".csv";
				StartUploadOperation(ev, "CmCreateCsvSemicolonDelimitedImportEntryFromFile");
				return;
			}
			if (ev.ActionInfo == null || ev.ActionInfo.ResultFiles?.Count == 0)
			{
				return;
			}
			try
			{
				if (base.SelectedNode == null)
				{
					return;
				}
				ADIF_ImportScheme currentImportScheme = GetCurrentImportScheme(base.SelectedNode);
				if (currentImportScheme == null)
				{
					return;
				}
				string fileName = ev.ActionInfo.ResultFiles.FirstOrDefault();
				ADIF_ImportEntry entry = null;
				using (Stream fileStream = File.OpenRead(fileName))
				{
					AlfaFileStream file = new AlfaFileStream(fileName, fileStream);
					Hashtable tempTablesHash = currentImportScheme.GetTempTablesHash();
					entry = currentImportScheme.CreateCsvEntryFromFile(file, CsvDelimiter.SEMICOLON, tempTablesHash);
				}
				if (ms.ExpandManager.IsExpand)
				{
					entry.Accessibility = AlfaAccessibility.Private;
					entry.Visibility = Visibility.Visible;
				}
				if (base.SelectedNode.Tag is ADIF_ImportSet)
				{
					ADIF_ImportEntryArray entries = (base.SelectedNode.Tag as ADIF_ImportSet).Entries;
					entry.Name = entries.GetUniqueName(entry.Name);
					entries.Add(entry);
				}
				else
				{
					ADIF_IBaseArray items = ((ADIF_SchemeBase)currentImportScheme).Items;
					entry.Name = items.GetUniqueName(entry.Name);
					items.Add(entry);
				}
				Save(currentImportScheme);
				CreateImportEntryNode(base.SelectedNode, entry);
				PrepareTreeUpdate(base.SelectedNode, entry);
				ev.NeedRescan = true;
			}
			catch (Exception exceptionParam)
			{
				ShowErrorMessage(ev, exceptionParam);
			}
		}

		/// <summary>
		/// Same two-pass flow as the semicolon variant, but the .csv file is parsed with a comma
		/// delimiter.
		/// </summary>
		public void CmCreateCsvCommaDelimitedImportEntryFromFile(PresentationEvent ev)
		{
			if (ev.ActionInfo == null || ev.ActionInfo.ResultFiles.Count == 0)
			{
				ev.ModuleFileExt = ".csv";
				StartUploadOperation(ev, "CmCreateCsvCommaDelimitedImportEntryFromFile");
				return;
			}
			if (ev.ActionInfo == null || ev.ActionInfo.ResultFiles?.Count == 0)
			{
				return;
			}
			try
			{
				if (base.SelectedNode == null)
				{
					return;
				}
				ADIF_ImportScheme currentImportScheme = GetCurrentImportScheme(base.SelectedNode);
				if (currentImportScheme == null)
				{
					return;
				}
				string fileName = ev.ActionInfo.ResultFiles.FirstOrDefault();
				ADIF_ImportEntry entry = null;
				using (Stream fileStream = File.OpenRead(fileName))
				{
					AlfaFileStream file = new AlfaFileStream(fileName, fileStream);
					Hashtable tempTablesHash = currentImportScheme.GetTempTablesHash();
					entry = currentImportScheme.CreateCsvEntryFromFile(file, CsvDelimiter.COMMA, tempTablesHash);
				}
				if (ms.ExpandManager.IsExpand)
				{
					entry.Accessibility = AlfaAccessibility.Private;
					entry.Visibility = Visibility.Visible;
				}
				if (base.SelectedNode.Tag is ADIF_ImportSet)
				{
					ADIF_ImportEntryArray entries = (base.SelectedNode.Tag as ADIF_ImportSet).Entries;
					entry.Name = entries.GetUniqueName(entry.Name);
					entries.Add(entry);
				}
				else
				{
					ADIF_IBaseArray items = ((ADIF_SchemeBase)currentImportScheme).Items;
					entry.Name = items.GetUniqueName(entry.Name);
					items.Add(entry);
				}
				Save(currentImportScheme);
				CreateImportEntryNode(base.SelectedNode, entry);
				PrepareTreeUpdate(base.SelectedNode, entry);
				ev.NeedRescan = true;
			}
			catch (Exception exceptionParam)
			{
				ShowErrorMessage(ev, exceptionParam);
			}
		}

		/// <summary>
		/// Parses an uploaded XML file into a throwaway scheme and moves only that scheme's first
		/// item, as an import set, into the current import scheme.
		/// </summary>
		public void CmCreateXMLImportSetFromFile(PresentationEvent ev)
		{
			if (ev.ActionInfo == null || ev.ActionInfo.ResultFiles.Count == 0)
			{
				ev.ModuleFileExt = ".xml";
				StartUploadOperation(ev, "CmCreateXMLImportSetFromFile");
				return;
			}
			if (ev.ActionInfo == null || ev.ActionInfo.ResultFiles?.Count == 0)
			{
				return;
			}
			try
			{
				if (base.SelectedNode == null)
				{
					return;
				}
				AlfaExplNode selectedNode = base.SelectedNode;
				ADIF_ImportScheme currentImportScheme = GetCurrentImportScheme(selectedNode);
				if (currentImportScheme == null)
				{
					return;
				}
				ADIF_ImportScheme tempScheme = new ADIF_ImportScheme();
				string fileName = ev.ActionInfo.ResultFiles.FirstOrDefault();
				using (Stream fileStream = File.OpenRead(fileName))
				{
					AlfaFileStream xmlFile = new AlfaFileStream(fileName, fileStream);
					Hashtable tempTablesHash = currentImportScheme.GetTempTablesHash();
					tempScheme.AddXmlSource(xmlFile, tempTablesHash);
				}
				// If parsing produced no items, the command returns without saving or changing the
				// tree.
				if (((ADIF_SchemeBase)tempScheme).Items.Count == 0)
				{
					return;
				}
				// The first item must be an import set; any other type makes the cast throw, which
				// the catch reports.
				ADIF_ImportSet importSet = (ADIF_ImportSet)((ADIF_SchemeBase)tempScheme).Items[0];
				if (ms.ExpandManager.IsExpand)
				{
					importSet.Accessibility = AlfaAccessibility.Private;
					importSet.Visibility = Visibility.Visible;
					// PropagateAccessibility is called only after both the accessibility and the
					// visibility have been set on the set.
					importSet.PropagateAccessibility();
				}
				// The set was built inside the temporary scheme, so it is pointed at the current
				// scheme before it joins that scheme's items.
				importSet.Scheme = currentImportScheme;
				((ADIF_SchemeBase)currentImportScheme).Items.Add(importSet);
				Save(currentImportScheme);
				// The whole import scheme node is rebuilt so that the new set shows under it.
				BuildImportSchemeNode(selectedNode, currentImportScheme);
				PrepareTreeUpdate(selectedNode, currentImportScheme);
				ev.NeedRescan = true;
			}
			catch (Exception exceptionParam)
			{
				ShowErrorMessage(ev, exceptionParam);
			}
		}

		/// <summary>
		/// Same flow as CmCreateXMLImportSetFromFile, but it accepts .json files and fills the
		/// temporary scheme through AddJsonSource.
		/// </summary>
		public void CmCreateJSONImportSetFromFile(PresentationEvent ev)
		{
			if (ev.ActionInfo == null || ev.ActionInfo.ResultFiles.Count == 0)
			{
				ev.ModuleFileExt = ".json";
				StartUploadOperation(ev, "CmCreateJSONImportSetFromFile");
				return;
			}
			if (ev.ActionInfo == null || ev.ActionInfo.ResultFiles?.Count == 0)
			{
				return;
			}
			try
			{
				if (base.SelectedNode == null)
				{
					return;
				}
				AlfaExplNode selectedNode = base.SelectedNode;
				ADIF_ImportScheme currentImportScheme = GetCurrentImportScheme(selectedNode);
				if (currentImportScheme == null)
				{
					return;
				}
				ADIF_ImportScheme tempScheme = new ADIF_ImportScheme();
				string fileName = ev.ActionInfo.ResultFiles.FirstOrDefault();
				using (Stream fileStream = File.OpenRead(fileName))
				{
					AlfaFileStream jsonFile = new AlfaFileStream(fileName, fileStream);
					Hashtable tempTablesHash = currentImportScheme.GetTempTablesHash();
					tempScheme.AddJsonSource(jsonFile, tempTablesHash);
				}
				if (((ADIF_SchemeBase)tempScheme).Items.Count == 0)
				{
					return;
				}
				ADIF_ImportSet importSet = (ADIF_ImportSet)((ADIF_SchemeBase)tempScheme).Items[0];
				if (ms.ExpandManager.IsExpand)
				{
					importSet.Accessibility = AlfaAccessibility.Private;
					importSet.Visibility = Visibility.Visible;
					importSet.PropagateAccessibility();
				}
				importSet.Scheme = currentImportScheme;
				((ADIF_SchemeBase)currentImportScheme).Items.Add(importSet);
				Save(currentImportScheme);
				BuildImportSchemeNode(selectedNode, currentImportScheme);
				PrepareTreeUpdate(selectedNode, currentImportScheme);
				ev.NeedRescan = true;
			}
			catch (Exception exceptionParam)
			{
				ShowErrorMessage(ev, exceptionParam);
			}
		}

		/// <summary>
		/// Unlike the single-file commands, this one passes every uploaded file together, as one
		/// list, to AddFileSourceFromDirectory.
		/// </summary>
		public void CmCreateFileImportSetFromDirectory(PresentationEvent ev)
		{
			if (ev.ActionInfo == null || ev.ActionInfo.ResultFiles.Count == 0)
			{
				ev.ModuleFileExt = ".TXT,.CSV,.XLS,.XLSX,.XLSM";
				StartUploadOperation(ev, "CmCreateFileImportSetFromDirectory");
				return;
			}
			if (ev.ActionInfo == null || ev.ActionInfo.ResultFiles?.Count == 0)
			{
				return;
			}
			try
			{
				if (base.SelectedNode == null)
				{
					return;
				}
				ADIF_ImportScheme currentImportScheme = GetCurrentImportScheme(base.SelectedNode);
				if (currentImportScheme == null)
				{
					return;
				}
				List<AlfaFileStream> streams = new List<AlfaFileStream>();
				// Each uploaded file becomes one AlfaFileStream, in upload order.
				ev.ActionInfo.ResultFiles.ForEach(delegate(string aFileName)
				{
					using (Stream fileStream = File.OpenRead(aFileName))
					{
						AlfaFileStream item = new AlfaFileStream(aFileName, fileStream);
						streams.Add(item);
					}
				});
				ADIF_ImportScheme tempScheme = new ADIF_ImportScheme();
				Hashtable tempTablesHash = currentImportScheme.GetTempTablesHash();
				tempScheme.AddFileSourceFromDirectory(streams, tempTablesHash);
				if (((ADIF_SchemeBase)tempScheme).Items.Count == 0)
				{
					return;
				}
				ADIF_ImportSet importSet = (ADIF_ImportSet)((ADIF_SchemeBase)tempScheme).Items[0];
				if (ms.ExpandManager.IsExpand)
				{
					importSet.Accessibility = AlfaAccessibility.Private;
					importSet.Visibility = Visibility.Visible;
					importSet.PropagateAccessibility();
				}
				importSet.Scheme = currentImportScheme;
				((ADIF_SchemeBase)currentImportScheme).Items.Add(importSet);
				Save(currentImportScheme);
				BuildImportSchemeNode(base.SelectedNode, currentImportScheme);
				// After the rebuild the selected node is scrolled into view; the ?. guards against
				// a null node.
				base.SelectedNode?.EnsureVisible();
				PrepareTreeUpdate(base.SelectedNode, currentImportScheme);
				ev.NeedRescan = true;
			}
			catch (Exception exceptionParam)
			{
				ShowErrorMessage(ev, exceptionParam);
			}
		}

		/// <summary>
		/// Adds an empty XML source to the current scheme without any upload; its name is made
		/// unique among the scheme's items, starting from "New Xml Source".
		/// </summary>
		protected void CmCreateXMLImportSet(PresentationEvent ev)
		{
			try
			{
				ADIF_ImportScheme currentImportScheme = GetCurrentImportScheme(base.SelectedNode);
				if (currentImportScheme == null)
				{
					return;
				}
				ADIF_XmlImportSet xmlImportSet = new ADIF_XmlImportSet(currentImportScheme);
				xmlImportSet.Name = ((ADIF_SchemeBase)currentImportScheme).Items.GetUniqueName("New Xml Source");
				if (ms.ExpandManager.IsExpand)
				{
					xmlImportSet.Accessibility = AlfaAccessibility.Private;
					xmlImportSet.Visibility = Visibility.Visible;
				}
				((ADIF_SchemeBase)currentImportScheme).Items.Add(xmlImportSet);
				Save(currentImportScheme);
				BuildImportSchemeNode(base.SelectedNode, currentImportScheme);
				PrepareTreeUpdate(base.SelectedNode, currentImportScheme);
				ev.NeedRescan = true;
			}
			catch (Exception exceptionParam)
			{
				ShowErrorMessage(ev, exceptionParam);
			}
		}

		/// <summary>
		/// Adds an empty source named from "New JSON Source", built with the same set type and the
		/// same steps as CmCreateXMLImportSet.
		/// </summary>
		protected void CmCreateJSONImportSet(PresentationEvent ev)
		{
			try
			{
				ADIF_ImportScheme currentImportScheme = GetCurrentImportScheme(base.SelectedNode);
				if (currentImportScheme == null)
				{
					return;
				}
				ADIF_XmlImportSet xmlImportSet = new ADIF_XmlImportSet(currentImportScheme);
				xmlImportSet.Name = ((ADIF_SchemeBase)currentImportScheme).Items.GetUniqueName("New JSON Source");
				if (ms.ExpandManager.IsExpand)
				{
					xmlImportSet.Accessibility = AlfaAccessibility.Private;
					xmlImportSet.Visibility = Visibility.Visible;
				}
				((ADIF_SchemeBase)currentImportScheme).Items.Add(xmlImportSet);
				Save(currentImportScheme);
				BuildImportSchemeNode(base.SelectedNode, currentImportScheme);
				PrepareTreeUpdate(base.SelectedNode, currentImportScheme);
				ev.NeedRescan = true;
			}
			catch (Exception exceptionParam)
			{
				ShowErrorMessage(ev, exceptionParam);
			}
		}

		/// <summary>
		/// Adds an empty database source named from "New DB Source", then saves the scheme and
		/// rebuilds its node, as the other source commands do.
		/// </summary>
		protected void CmCreateDBImportSet(PresentationEvent ev)
		{
			try
			{
				ADIF_ImportScheme currentImportScheme = GetCurrentImportScheme(base.SelectedNode);
				if (currentImportScheme == null)
				{
					return;
				}
				ADIF_DatabaseImportSet databaseImportSet = new ADIF_DatabaseImportSet(currentImportScheme);
				databaseImportSet.Name = ((ADIF_SchemeBase)currentImportScheme).Items.GetUniqueName("New DB Source");
				if (ms.ExpandManager.IsExpand)
				{
					databaseImportSet.Accessibility = AlfaAccessibility.Private;
					databaseImportSet.Visibility = Visibility.Visible;
				}
				((ADIF_SchemeBase)currentImportScheme).Items.Add(databaseImportSet);
				Save(currentImportScheme);
				BuildImportSchemeNode(base.SelectedNode, currentImportScheme);
				PrepareTreeUpdate(base.SelectedNode, currentImportScheme);
				ev.NeedRescan = true;
			}
			catch (Exception exceptionParam)
			{
				ShowErrorMessage(ev, exceptionParam);
			}
		}
	}
}
