/*
 * Menu commands that add new items to an import or export scheme and show them in the tree. Most
 * commands follow one path: find the scheme from the selected node, build or parse the new item,
 * add it, usually under a name from GetUniqueName on its target collection, and mark it Private
 * and Visible when the expand manager is on. They then save the scheme and create the tree node
 * between BeginUpdate and EndUpdate before refreshing the property grid from the selected node. A
 * missing selection, scheme or file ends a command silently before anything is added, and any
 * exception is caught per command with only its message shown.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using QuanoLix;
using QuanoLix.Cryptography;
using AlfaCore;
using BellaTra;
using System.Xml.Schema;
using System.Drawing.Imaging;
using System.DirectoryServices;
using System.DirectoryServices.Protocols;
using System.Xml;
using Microsoft.Data.SqlClient;
using System.Xml.Linq;

namespace AlfaDesign
{
	public partial class ADIF_Tree : AlfaDesignExplorer
	{
		//**********************************************
		//                 Edit Scheme
		//**********************************************
		protected void CmCreateImportEntryFromFile(AlfaUniEntry aMenuEntry)
		{
			// Every step sits in this try, so any failure, from file access to a bad cast, ends in
			// an error dialog with just the exception's message instead of escaping the menu
			// handler.
			try
			{
				// With no selected node there is nothing to resolve a scheme from, so the command
				// exits before touching anything.
				if(SelectedNode == null)
					return;
				ADIF_ImportScheme impScheme = GetCurrentImportScheme(SelectedNode);
				if(impScheme == null)
					return;
				// An empty name from GetSourceFile ends the command before any file is opened or
				// any item is added.
				string fileName = this.GetSourceFile(ImportFileType.TXT);
				if(fileName == "")
					return;
				// The hash comes from the target scheme and is passed into the parse, so the entry
				// is built against that scheme's temp tables even though it is placed only
				// afterwards.
				Hashtable tempTablesHash = impScheme.GetTempTablesHash();
				ADIF_ImportEntry importEntry;
				// The stream is disposed when this block ends, so CreateEntryFromFile has to
				// finish reading before it returns; the entry is used only after the file is
				// closed.
				using (Stream strm = System.IO.File.OpenRead(fileName))
				{
					AlfaFileStream alfaStr = new AlfaFileStream(fileName, strm);
					importEntry = impScheme.CreateEntryFromFile(alfaStr, tempTablesHash);
				}
				// Placement depends on the selection: if the node's tag is an import set, the
				// entry joins that set's Entries; otherwise it goes into the scheme's Items. The
				// name goes through GetUniqueName on the same collection it is added to, so
				// clashes are checked only against its future siblings.
				if(SelectedNode.Tag is ADIF_ImportSet)
				{
					ADIF_ImportEntryArray importEntries = ((ADIF_ImportSet) SelectedNode.Tag).Entries;
					importEntry.Name = importEntries.GetUniqueName(importEntry.Name);
					importEntries.Add(importEntry);
				}
				else
				{
					ADIF_IBaseArray items = impScheme.Items;
					importEntry.Name = items.GetUniqueName(importEntry.Name);
					items.Add(importEntry);
				}
				// With the expand manager on, the entry is marked Private and Visible before Save,
				// so these values are part of what gets saved.
				if (ms.ExpandManager.IsExpand) 
				{
					importEntry.Accessibility = AlfaAccessibility.Private;
					importEntry.Visibility = QuanoLix.Visibility.Visible;
				}
				// Saving comes before the tree work, so a failure while building nodes still
				// leaves the new entry in the saved scheme.
				Save(impScheme);
				BeginUpdate();
				// SelectedNode is read again after CreateImportEntryNode, and the property grid
				// then shows whatever node is selected at that point.
				this.CreateImportEntryNode(SelectedNode, importEntry, importEntry);
				if(SelectedNode != null)
					SelectedNode.EnsureVisible();
				EndUpdate();
                SetPropertyGridObject(base.SelectedNode);
			}
			catch(Exception exc)
			{
				AlfaGui.ShowError(exc.Message);
			}
		}
		/// <summary>
		/// Same path as the plain-text command with two differences: GetCsvSourceFile returns the
		/// file name together with a separator, and the entry is parsed by CreateCsvEntryFromFile
		/// using that separator.
		/// </summary>
		protected void CmCreateCsvImportEntryFromFile(AlfaUniEntry aMenuEntry)
		{
			try
			{
				if(SelectedNode == null)
					return;
				ADIF_ImportScheme impScheme = GetCurrentImportScheme(SelectedNode);
				if(impScheme == null)
					return;
				// Only the file name is checked; the separator is passed on to
				// CreateCsvEntryFromFile as returned.
				var (csvSourceFile,separator) = GetCsvSourceFile();
				if(csvSourceFile == "")
					return;
				Hashtable tempTablesHash = impScheme.GetTempTablesHash();
				ADIF_ImportEntry importEntry;
				using (Stream strm = System.IO.File.OpenRead(csvSourceFile))
				{
					AlfaFileStream alfaStr = new AlfaFileStream(csvSourceFile,strm);
					importEntry = impScheme.CreateCsvEntryFromFile(alfaStr,separator, tempTablesHash);
				}
				// As in the plain-text command, the target is the selected import set's Entries
				// when the node's tag is an import set, and the scheme's Items otherwise.
				if(SelectedNode.Tag is ADIF_ImportSet)
				{
					ADIF_ImportEntryArray importEntries = ((ADIF_ImportSet) SelectedNode.Tag).Entries;
					importEntry.Name = importEntries.GetUniqueName(importEntry.Name);
					importEntries.Add(importEntry);
				}
				else
				{
					ADIF_IBaseArray items = impScheme.Items;
					importEntry.Name = items.GetUniqueName(importEntry.Name);
					items.Add(importEntry);
				}
				if (ms.ExpandManager.IsExpand) 
				{
					importEntry.Accessibility = AlfaAccessibility.Private;
					importEntry.Visibility = QuanoLix.Visibility.Visible;
				}
				Save(impScheme);
				BeginUpdate();
				this.CreateImportEntryNode(SelectedNode, importEntry, importEntry);
				if(SelectedNode != null)
					SelectedNode.EnsureVisible();
				EndUpdate();
                SetPropertyGridObject(base.SelectedNode);
			}
			catch(Exception exc)
			{
				AlfaGui.ShowError(exc.Message);
			}
		}
		/// <summary>
		/// Parses an XML file into a throwaway scheme and moves the first import set it produces
		/// into the current scheme.
		/// </summary>
		protected void CmCreateXMLImportSetFromFile(AlfaUniEntry anEntry)
		{
			try
			{
				if(SelectedNode == null)
					return;
				ADIF_ImportScheme impScheme = GetCurrentImportScheme(SelectedNode);
				if(impScheme == null)
					return;
				string fileName = this.GetSourceFile(ADIF_Tree.ImportFileType.XML);
				if(fileName == "")
					return;
				// Mouse capture and the wait cursor cover only the parse; the finally block
				// restores both even when reading or parsing throws, before the outer catch shows
				// the error.
				this.Capture = true;
				Cursor = Cursors.WaitCursor;
				// The parse runs against a new, empty scheme, so a file that yields nothing or
				// fails halfway leaves the target's Items untouched. Xslt is copied first so the
				// temporary scheme has the target's value during AddXmlSource.
				ADIF_ImportScheme tempScheme = new ADIF_ImportScheme();
				tempScheme.Xslt = impScheme.Xslt;
				try
				{
					Hashtable tempTablesHash = impScheme.GetTempTablesHash();
					using (Stream strm = System.IO.File.OpenRead(fileName))
					{
						AlfaFileStream alfaStr = new AlfaFileStream(fileName, strm);
						tempScheme.AddXmlSource(alfaStr, tempTablesHash);
					}
				}
				finally
				{
					this.Cursor = Cursors.Default;
					this.Capture = false;
				}
				// If the parse produced no items the command ends here, with nothing added or
				// saved.
				if(tempScheme.Items.Count == 0)
				{
					return;
				}
				// Only the first item is taken; any further items are dropped with the temporary
				// scheme. If that item is not an ADIF_ImportSet the cast throws and the outer
				// catch reports it.
				ADIF_ImportSet impXmlSet = (ADIF_ImportSet) tempScheme.Items[0]; 
				// PropagateAccessibility is called after the set's own flags are set, so it starts
				// from Private and Visible.
				if (ms.ExpandManager.IsExpand) 
				{
					impXmlSet.Accessibility = AlfaAccessibility.Private;
					impXmlSet.Visibility = QuanoLix.Visibility.Visible;
					impXmlSet.PropagateAccessibility();
				}
				// The set was built under the temporary scheme, so its Scheme reference is pointed
				// at the target before it is added there.
				impXmlSet.Scheme = impScheme;
				impScheme.Items.Add(impXmlSet);
				Save(impScheme);
				BeginUpdate();
				BuildImportSchemeNode(SelectedNode, impScheme, impXmlSet);
				if(SelectedNode != null)
					SelectedNode.EnsureVisible();
				EndUpdate();
                SetPropertyGridObject(base.SelectedNode);
			}
			catch(Exception exc)
			{
				AlfaGui.ShowError(exc.Message);
			}
		}
		/// <summary>
		/// Same flow as the XML command, read through AddBPMNSource; the target's Xslt is again
		/// copied onto the temporary scheme before parsing.
		/// </summary>
		protected void CmCreateBPMNImportSetFromFile(AlfaUniEntry anEntry)
		{
			try
			{
				if(SelectedNode == null)
					return;
				ADIF_ImportScheme impScheme = GetCurrentImportScheme(SelectedNode);
				if(impScheme == null)
					return;
				string fileName = this.GetSourceFile(ADIF_Tree.ImportFileType.BPMN);
				if(fileName == "")
					return;
				this.Capture = true;
				Cursor = Cursors.WaitCursor;
				ADIF_ImportScheme tempScheme = new ADIF_ImportScheme();
				tempScheme.Xslt = impScheme.Xslt;
				try
				{
					Hashtable tempTablesHash = impScheme.GetTempTablesHash();
					using (Stream strm = System.IO.File.OpenRead(fileName))
					{
						AlfaFileStream alfaStr = new AlfaFileStream(fileName, strm);
						tempScheme.AddBPMNSource(alfaStr, tempTablesHash);
					}
				}
				finally
				{
					this.Cursor = Cursors.Default;
					this.Capture = false;
				}
				if(tempScheme.Items.Count == 0)
				{
					return;
				}
				ADIF_ImportSet impXmlSet = (ADIF_ImportSet) tempScheme.Items[0]; 
				if (ms.ExpandManager.IsExpand) 
				{
					impXmlSet.Accessibility = AlfaAccessibility.Private;
					impXmlSet.Visibility = QuanoLix.Visibility.Visible;
					impXmlSet.PropagateAccessibility();
				}
				impXmlSet.Scheme = impScheme;
				impScheme.Items.Add(impXmlSet);
				Save(impScheme);
				BeginUpdate();
				BuildImportSchemeNode(SelectedNode, impScheme, impXmlSet);
				if(SelectedNode != null)
					SelectedNode.EnsureVisible();
				EndUpdate();
                SetPropertyGridObject(base.SelectedNode);
			}
			catch(Exception exc)
			{
				AlfaGui.ShowError(exc.Message);
			}
		}
		/// <summary>
		/// Same flow as the XML command, read through AddJsonSource; here no Xslt is copied onto
		/// the temporary scheme.
		/// </summary>
		protected void CmCreateJSONImportSetFromFile(AlfaUniEntry anEntry)
		{
			try
			{
				if(SelectedNode == null)
					return;
				ADIF_ImportScheme impScheme = GetCurrentImportScheme(SelectedNode);
				if(impScheme == null)
					return;
				string fileName = this.GetSourceFile(ADIF_Tree.ImportFileType.JSON);
				if(fileName == "")
					return;
				this.Capture = true;
				Cursor = Cursors.WaitCursor;
				ADIF_ImportScheme tempScheme = new ADIF_ImportScheme();
				try
				{
					Hashtable tempTablesHash = impScheme.GetTempTablesHash();
					using (Stream strm = System.IO.File.OpenRead(fileName))
					{
						AlfaFileStream alfaStr = new AlfaFileStream(fileName, strm);
						tempScheme.AddJsonSource(alfaStr, tempTablesHash);
					}					
				}
				finally
				{
					this.Cursor = Cursors.Default;
					this.Capture = false;
				}
				if (tempScheme.Items.Count == 0)
				{
					return;
				}
				// The rules match the XML case: first item only, cast to ADIF_ImportSet, Scheme
				// reset to the target before the add.
				ADIF_ImportSet impJsonSet = (ADIF_ImportSet) tempScheme.Items[0]; 
				if (ms.ExpandManager.IsExpand) 
				{
					impJsonSet.Accessibility = AlfaAccessibility.Private;
					impJsonSet.Visibility = QuanoLix.Visibility.Visible;
					impJsonSet.PropagateAccessibility();
				}
				impJsonSet.Scheme = impScheme;
				impScheme.Items.Add(impJsonSet);
				Save(impScheme);
				BeginUpdate();
				BuildImportSchemeNode(SelectedNode, impScheme, impJsonSet);
				if(SelectedNode != null)
					SelectedNode.EnsureVisible();
				EndUpdate();
                SetPropertyGridObject(base.SelectedNode);
			}
			catch(Exception exc)
			{
				AlfaGui.ShowError(exc.Message);
			}
		}
		/// <summary>
		/// Creates an empty XML import set with no file to read, so nothing can end the command
		/// between the scheme lookup and Save.
		/// </summary>
		protected void CmCreateXMLImportSet(AlfaUniEntry anEntry)
		{
			try
			{
				if(SelectedNode == null)
					return;
				ADIF_ImportScheme impScheme = GetCurrentImportScheme(SelectedNode);
				if(impScheme == null)
					return;
				ADIF_XmlImportSet virIXML = new ADIF_XmlImportSet(impScheme);
				virIXML.Name = impScheme.Items.GetUniqueName("New Xml Source");
				// Here the set is added before the expand flags are set; both happen before Save,
				// so the order does not change what is saved.
				impScheme.Items.Add(virIXML);
				if (ms.ExpandManager.IsExpand) 
				{
					virIXML.Accessibility = AlfaAccessibility.Private;
					virIXML.Visibility = QuanoLix.Visibility.Visible;
				}
				Save(impScheme);
				BeginUpdate();
				BuildImportSchemeNode(SelectedNode, impScheme, virIXML);
				if(SelectedNode != null)
					SelectedNode.EnsureVisible();
				EndUpdate();
                SetPropertyGridObject(base.SelectedNode);
			}
			catch(Exception exc)
			{
				AlfaGui.ShowError(exc.Message);
			}
		}
		/// <summary>
		/// Builds the same ADIF_XmlImportSet type as the XML command; only the default name
		/// differs.
		/// </summary>
		protected void CmCreateJSONImportSet(AlfaUniEntry anEntry)
		{
			try
			{
				if(SelectedNode == null)
					return;
				ADIF_ImportScheme impScheme = GetCurrentImportScheme(SelectedNode);
				if(impScheme == null)
					return;
				ADIF_XmlImportSet virIXML = new ADIF_XmlImportSet(impScheme);
				virIXML.Name = impScheme.Items.GetUniqueName("New JSON Source");
				impScheme.Items.Add(virIXML);
				if (ms.ExpandManager.IsExpand) 
				{
					virIXML.Accessibility = AlfaAccessibility.Private;
					virIXML.Visibility = QuanoLix.Visibility.Visible;
				}
				Save(impScheme);
				BeginUpdate();
				BuildImportSchemeNode(SelectedNode, impScheme, virIXML);
				if(SelectedNode != null)
					SelectedNode.EnsureVisible();
				EndUpdate();
                SetPropertyGridObject(base.SelectedNode);
			}
			catch(Exception exc)
			{
				AlfaGui.ShowError(exc.Message);
			}
		}
		/// <summary>
		/// Empty database import set, constructed with the target scheme and added directly to its
		/// Items, with no file step.
		/// </summary>
		protected void CmCreateDBImportSet(AlfaUniEntry anEntry)
		{
			try
			{
				if(SelectedNode == null)
					return;
				ADIF_ImportScheme impScheme = GetCurrentImportScheme(SelectedNode);
				if(impScheme == null)
					return;
				ADIF_DatabaseImportSet virIDB = new ADIF_DatabaseImportSet(impScheme);
				virIDB.Name = impScheme.Items.GetUniqueName("New DB Source");
				impScheme.Items.Add(virIDB);
				if (ms.ExpandManager.IsExpand) 
				{
					virIDB.Accessibility = AlfaAccessibility.Private;
					virIDB.Visibility = QuanoLix.Visibility.Visible;
				}
				Save(impScheme);
				BeginUpdate();
				BuildImportSchemeNode(SelectedNode, impScheme, virIDB);
				if(SelectedNode != null)
					SelectedNode.EnsureVisible();
				EndUpdate();
                SetPropertyGridObject(base.SelectedNode);
			}
			catch(Exception exc)
			{
				AlfaGui.ShowError(exc.Message);
			}
		}
		/// <summary>
		/// Same pattern as the database command, using ADIF_ADImportSet.
		/// </summary>
		protected void CmCreateLDAPImportSet(AlfaUniEntry anEntry)
		{
			try
			{
				if(SelectedNode == null)
					return;
				ADIF_ImportScheme impScheme = GetCurrentImportScheme(SelectedNode);
				if(impScheme == null)
					return;
				ADIF_ADImportSet virIAD = new ADIF_ADImportSet(impScheme);
				virIAD.Name = impScheme.Items.GetUniqueName("New LDAP Import Set");
				impScheme.Items.Add(virIAD);
				if (ms.ExpandManager.IsExpand) 
				{
					virIAD.Accessibility = AlfaAccessibility.Private;
					virIAD.Visibility = QuanoLix.Visibility.Visible;
				}
				Save(impScheme);
				BeginUpdate();
				BuildImportSchemeNode(SelectedNode, impScheme, virIAD);
				if(SelectedNode != null)
					SelectedNode.EnsureVisible();
				EndUpdate();
                SetPropertyGridObject(base.SelectedNode);
			}
			catch(Exception exc)
			{
				AlfaGui.ShowError(exc.Message);
			}
		}
		/// <summary>
		/// Builds one import set from the list of streams AlfaFileStream.OpenFromDir returns for
		/// the chosen folder, again through a temporary scheme.
		/// </summary>
		protected void CmCreateFileImportSetFromDirectory(AlfaUniEntry anEntry)
		{
			try
			{
				if(SelectedNode == null)
					return;
				ADIF_ImportScheme impScheme = GetCurrentImportScheme(SelectedNode);
				if(impScheme == null)
					return;
				string path = this.GetSourceDirectory();
				if(path == "")
					return;
				// Focus is taken before capturing the mouse and showing the wait cursor for the
				// directory read.
				Focus();
				this.Capture = true;
				Cursor = Cursors.WaitCursor;
				ADIF_ImportScheme tempScheme = new ADIF_ImportScheme();
				// Starts as null so the finally block can tell whether OpenFromDir returned; if it
				// threw, there is no list to close.
				List<AlfaFileStream> astreams= null;
				try
				{
					Hashtable tempTablesHash = impScheme.GetTempTablesHash();
					astreams = AlfaFileStream.OpenFromDir(path);
					tempScheme.AddFileSourceFromDirectory(astreams, tempTablesHash);
				}
				finally
				{
					// Close runs after AddFileSourceFromDirectory and even if it throws, so the
					// temporary scheme's result is used only after the streams have been closed.
					if(astreams!=null)AlfaFileStream.Close(astreams);
					this.Cursor = Cursors.Default;
					this.Capture = false;
				}
				if(tempScheme.Items.Count == 0)
				{
					return;
				}
				
				ADIF_ImportSet impFlatSet = (ADIF_ImportSet) tempScheme.Items[0]; 
				if (ms.ExpandManager.IsExpand) 
				{
					impFlatSet.Accessibility = AlfaAccessibility.Private;
					impFlatSet.Visibility = QuanoLix.Visibility.Visible;
					impFlatSet.PropagateAccessibility();
				}
				// As in the XML, BPMN and JSON commands, Scheme is reassigned to the target scheme.
				impFlatSet.Scheme = impScheme;
				impScheme.Items.Add(impFlatSet);
				Save(impScheme);
				BeginUpdate();
				BuildImportSchemeNode(SelectedNode, impScheme, impFlatSet);
				if(SelectedNode != null)
					SelectedNode.EnsureVisible();
				EndUpdate();
                SetPropertyGridObject(base.SelectedNode);
			}
			catch(Exception exc)
			{
				AlfaGui.ShowError(exc.Message);
			}
		}
		/// <summary>
		/// Adds an empty file import set with no directory read, unlike
		/// CmCreateFileImportSetFromDirectory, which fills one from files.
		/// </summary>
		protected void CmCreateFileImportSet(AlfaUniEntry anEntry)
		{
			try
			{
				if(SelectedNode == null)
					return;
				ADIF_ImportScheme impScheme = GetCurrentImportScheme(SelectedNode);
				if(impScheme == null)
					return;
				ADIF_FileImportSet virIF = new ADIF_FileImportSet(impScheme);
				virIF.Name = impScheme.Items.GetUniqueName("NewFileSource");
				impScheme.Items.Add(virIF);
				if (ms.ExpandManager.IsExpand) 
				{
					virIF.Accessibility = AlfaAccessibility.Private;
					virIF.Visibility = QuanoLix.Visibility.Visible;
				}
				Save(impScheme);
				BeginUpdate();
				BuildImportSchemeNode(SelectedNode, impScheme, virIF);
				if(SelectedNode != null)
					SelectedNode.EnsureVisible();
				EndUpdate();
                SetPropertyGridObject(base.SelectedNode);
			}
			catch(Exception exc)
			{
				AlfaGui.ShowError(exc.Message);
			}
		}
		/// <summary>
		/// Creates a blank import entry, placed like the file-based entries: into the selected
		/// import set's Entries when an import set node is selected, otherwise into the scheme's
		/// Items.
		/// </summary>
		protected void CmCreateImportEntry(AlfaUniEntry anEntry)
		{
			try
			{
				if(SelectedNode == null)
					return;
				ADIF_ImportScheme impScheme = GetCurrentImportScheme(SelectedNode);
				if(impScheme == null)
					return;
				ADIF_ImportEntry importEntry = new ADIF_ImportEntry(impScheme);
				if (ms.ExpandManager.IsExpand) 
				{
					importEntry.Accessibility = AlfaAccessibility.Private;
					importEntry.Visibility = QuanoLix.Visibility.Visible;
				}
				// Only in this branch does the entry get its ImportSet, the selected set; it was
				// constructed with the scheme in either case.
				if(SelectedNode.Tag is ADIF_ImportSet)
				{
					ADIF_ImportEntryArray importEntries = ((ADIF_ImportSet) SelectedNode.Tag).Entries;
					importEntry.Name = importEntries.GetUniqueName("NewEntry");
					importEntry.ImportSet = (ADIF_ImportSet) SelectedNode.Tag;
					importEntries.Add(importEntry);
				}
				else
				{ 
					importEntry.Name = impScheme.Items.GetUniqueName("NewEntry");
					impScheme.Items.Add(importEntry);
				}
				Save(impScheme);
				BeginUpdate();
				this.CreateImportEntryNode(SelectedNode, importEntry, importEntry);
				if(SelectedNode != null)
					SelectedNode.EnsureVisible();
				EndUpdate();
                SetPropertyGridObject(base.SelectedNode);
			}
			catch(Exception exc)
			{
				AlfaGui.ShowError(exc.Message);
			}
		}
		protected void CmCreateHierarchicalJsonImportEntry(AlfaUniEntry entry)
		{
			try
			{
				if(SelectedNode == null)
					return;
				ADIF_ImportScheme impScheme = GetCurrentImportScheme(SelectedNode);
				if(impScheme == null)
					return;
				// The entry comes back from the scheme's CreateHierarchicalJsonEntry; this command
				// neither names it nor adds it to a collection, and passes it straight to
				// CreateImportEntryNode under the selected node.
				ADIF_ImportEntry importEntry = impScheme.CreateHierarchicalJsonEntry();
				if (ms.ExpandManager.IsExpand) 
				{
					importEntry.Accessibility = AlfaAccessibility.Private;
					importEntry.Visibility = QuanoLix.Visibility.Visible;
				}
				Save(impScheme);
				BeginUpdate();
				this.CreateImportEntryNode(SelectedNode, importEntry, importEntry);
				if(SelectedNode != null)
					SelectedNode.EnsureVisible();
				EndUpdate();
                SetPropertyGridObject(base.SelectedNode);
			}
			catch(Exception exc)
			{
				AlfaGui.ShowError(exc.Message);
			}
		}
		/// <summary>
		/// Adds an event to the import entry found from the selected node; both the scheme and the
		/// entry must be found, or the command stops.
		/// </summary>
		protected void CmCreateEventEntry(AlfaUniEntry anEntry)
		{
			try
			{
				if(SelectedNode == null)
					return;
				ADIF_Scheme Scheme = null;
				Scheme = GetCurrentImportScheme(SelectedNode);
				if(Scheme == null)
					return;
				ADIF_Entry entry = null;
				entry = GetCurrentImportEntry(SelectedNode);
				if(entry == null)
					return;
				// The parent for the new node is the entry's node, found from the selection, which
				// need not be the selected node itself.
				TreeNode parent = GetCurrentEntryNode(SelectedNode);
				// The entry is typed ADIF_Entry but comes from GetCurrentImportEntry, so the casts
				// to ADIF_ImportEntry hold; the event name is made unique within that entry's
				// Events.
				ADIF_EventEntry eventEntry = new ADIF_EventEntry((ADIF_ImportEntry)entry);
				eventEntry.Name = ((ADIF_ImportEntry)entry).Events.GetUniqueName("Event");
				if (ms.ExpandManager.IsExpand) 
				{
					eventEntry.Accessibility = AlfaAccessibility.Private;
					eventEntry.Visibility = QuanoLix.Visibility.Visible;
				}
				((ADIF_ImportEntry)entry).Events.Add(eventEntry);
				Save(Scheme);
				BeginUpdate();
				this.CreateEntryItemNode(parent, ((ADIF_ImportEntry)entry).Events, eventEntry, eventEntry);
				if(SelectedNode != null)
					SelectedNode.EnsureVisible();
				EndUpdate();
                SetPropertyGridObject(base.SelectedNode);
			}
			catch(Exception exc)
			{
				AlfaGui.ShowError(exc.Message);
			}

		}
		/// <summary>
		/// Workflows live in their own collection on the scheme, separate from Items.
		/// </summary>
		protected void CmCreateWorkflowEntry(AlfaUniEntry aMenuItem)
		{
			try
			{
				if(SelectedNode == null)
					return;
				ADIF_ImportScheme impScheme = GetCurrentImportScheme(SelectedNode);
				if(impScheme == null)
					return;
				ADIF_WorkflowEntry workflow = new ADIF_WorkflowEntry(impScheme);
				// Workflows is cast to ArrayList for the add; if its runtime type is not an
				// ArrayList the cast throws after the name is chosen but before anything is added,
				// and the error is shown.
				workflow.Name = impScheme.Workflows.GetUniqueName("Workflow");
				((ArrayList)impScheme.Workflows).Add(workflow);
				if (ms.ExpandManager.IsExpand) 
				{
					workflow.Accessibility = AlfaAccessibility.Private;
					workflow.Visibility = QuanoLix.Visibility.Visible;
				}
				Save(impScheme);
				BeginUpdate();
				CreateWorkflowEntryNode(SelectedNode, workflow, workflow);
				if(SelectedNode != null)
					SelectedNode.EnsureVisible();
				EndUpdate();
                SetPropertyGridObject(base.SelectedNode);
			}
			catch(Exception exc)
			{
				AlfaGui.ShowError(exc.Message);
			}
		}



		//**********************************************
		//           Edit Scheme Params
		//**********************************************
		protected void CmCreateAttribute(AlfaUniEntry anEntry)
		{
			// Works for both import and export schemes: each lookup tries the import side first
			// and falls back to the export side only when it returns null.
			try
			{
				if(SelectedNode == null)
					return;
				ADIF_Scheme Scheme = null;
				Scheme = GetCurrentImportScheme(SelectedNode);
				if(Scheme == null)
					Scheme = GetCurrentExportScheme(SelectedNode);
				if(Scheme == null)
					return;
				ADIF_Entry entry = null;
				entry = GetCurrentImportEntry(SelectedNode);
				if(entry == null)
					entry = GetCurrentExportEntry(SelectedNode);
				if(entry == null)
					return;
				// As for events, the new node goes under the entry's node rather than under the
				// selected node.
				TreeNode parent = GetCurrentEntryNode(SelectedNode);
				ADIF_Attribute attribute = new ADIF_Attribute();
				// No Name is set here; the attribute's DBColumn gets the unique name, checked
				// against the entry's Attributes.
				attribute.DBColumn = entry.Attributes.GetUniqueName("NewColumn");
				entry.Attributes.Add(attribute);
				Save(Scheme);
				BeginUpdate();
				this.CreateEntryItemNode(parent, entry.Attributes, attribute, attribute);
				if(SelectedNode != null)
					SelectedNode.EnsureVisible();
				EndUpdate();
                SetPropertyGridObject(base.SelectedNode);
			}
			catch(Exception exc)
			{
				AlfaGui.ShowError(exc.Message);
			}
		}
		/// <summary>
		/// Adds an XML attribute under the selected attribute node. The node's tag must be an
		/// ADIF_Attribute; any other tag makes the cast throw and only the error is shown.
		/// </summary>
		protected void CmCreateXmlAttribute(AlfaUniEntry anEntry)
		{
			try
			{
				if(SelectedNode == null)
					return;
				ADIF_Scheme Scheme = null;
				Scheme = GetCurrentImportScheme(SelectedNode);
				if(Scheme == null)
					Scheme = GetCurrentExportScheme(SelectedNode);
				if(Scheme == null)
					return;
				ADIF_Attribute attribute = (ADIF_Attribute) SelectedNode.Tag;
				ADIF_XmlAttribute xmlAttribute = new ADIF_XmlAttribute();
				// The name is set after the add, and the fixed name "NewXmlAttr" is used as is,
				// without GetUniqueName.
				attribute.XmlAttributes.Add(xmlAttribute);
				xmlAttribute.Name = "NewXmlAttr";
				Save(Scheme);
				BeginUpdate();
                // The tree node is built by hand: a child with empty text, given its image from
                // the XML attribute, then selected so the property grid afterwards shows the new
                // node.
                TreeNode Node = SelectedNode.Nodes.Add("");
				SetNodeImage(Node, xmlAttribute);
				this.SelectedNode = Node;
				SelectedNode.EnsureVisible();
				EndUpdate();
                SetPropertyGridObject(base.SelectedNode);
			}
			catch(Exception exc)
			{
				AlfaGui.ShowError(exc.Message);
			}
		}
		/// <summary>
		/// Relations belong to import entries only: there is no export fallback here, and the new
		/// relation is given no name.
		/// </summary>
		protected void CmCreateRelation(AlfaUniEntry anEntry)
		{
			try
			{
				if(SelectedNode == null)
					return;
				ADIF_ImportScheme impScheme = GetCurrentImportScheme(SelectedNode);
				if(impScheme == null)
					return;
				ADIF_ImportEntry importEntry = GetCurrentImportEntry(SelectedNode);
				if(importEntry == null)
					return;
				// GetCurrentImportEntryNode finds the node the relation should sit under, which
				// can differ from the selected node.
				TreeNode parentImportEntryNode = GetCurrentImportEntryNode(SelectedNode);
				ADIF_Relation relation = new ADIF_Relation();
				importEntry.Relations.Add(relation);
				Save(impScheme);
				BeginUpdate();
				this.CreateEntryItemNode(parentImportEntryNode, importEntry.Relations, relation, relation);
				if(SelectedNode != null)
					SelectedNode.EnsureVisible();
				EndUpdate();
                SetPropertyGridObject(base.SelectedNode);
			}
			catch(Exception exc)
			{
				AlfaGui.ShowError(exc.Message);
			}
		}
	}
}
