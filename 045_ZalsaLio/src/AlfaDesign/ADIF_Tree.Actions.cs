/*
 * Context-menu handlers for the ADIF tree designer. Most of them follow one pattern: walk up from
 * the selected tree node to the owning scheme (and, for import items, the import entry), add a new
 * model object, call Save on the scheme, and only then add tree nodes inside a
 * BeginUpdate/EndUpdate block and point the property grid at the current selection. The two
 * class-based export handlers generate SQL SELECT commands from the persistent simple properties
 * of classes picked in a dialog. The XML editor handler round-trips a whole scheme through XML,
 * and the save, validate and merge handlers work on schemes without changing the tree. Exceptions
 * are caught in each handler and shown as an error message, not rethrown.
 */
using System;
using System.Text;
using System.Windows.Forms;
using QuanoLix;
using QuanoLix.Cryptography;
using AlfaCore;
using BellaTra;

namespace AlfaDesign
{
    public partial class ADIF_Tree
    {
        /// <summary>
        /// Adds an empty index to the import entry that encloses the selected node. If there is no
        /// selection, no enclosing import scheme or no enclosing import entry, it returns without a
        /// message. The model is changed and saved first; the tree node is then built under the
        /// import entry node, so if Save throws, the catch reports the message and no node is built
        /// for the index already added to Indexes.
        /// </summary>
        protected void CmCreateIndex(AlfaUniEntry anEntry)
        {
	        try
	        {
                if (SelectedNode == null)
                { return; }
                ADIF_ImportScheme importScheme = GetCurrentImportScheme(SelectedNode);
                if (importScheme == null)
                { return; }
                ADIF_ImportEntry importEntry = GetCurrentImportEntry(SelectedNode);
                if (importEntry == null)
                { return; }
                TreeNode importEntryNode = GetCurrentImportEntryNode(SelectedNode);
                ADIF_Index index = new ADIF_Index();
                importEntry.Indexes.Add(index);
                Save(importScheme);
                // BeginUpdate stops the TreeView from repainting until EndUpdate, so building the
                // new node and scrolling to the selection show up as one redraw.
                BeginUpdate();
                CreateEntryItemNode(importEntryNode, importEntry.Indexes, index, index);
                if (SelectedNode != null)
                { SelectedNode.EnsureVisible(); }
                EndUpdate();
                // Refreshes the property grid from whatever node is selected now, which need not
                // be the node the command started from.
                SetPropertyGridObject(SelectedNode);
	        }
	        catch (Exception ex)
	        { AlfaGui.ShowError(ex.Message); }
        }

        /// <summary>
        /// Same sequence as CmCreateIndex, but a new empty indicator is appended to the enclosing
        /// import entry's Indicators and shown under the import entry node.
        /// </summary>
        protected void CmCreateIndicator(AlfaUniEntry anEntry)
        {
            try
            {
                if (SelectedNode == null)
                { return; }
                ADIF_ImportScheme importScheme = GetCurrentImportScheme(SelectedNode);
                if (importScheme == null)
                { return; }
                ADIF_ImportEntry importEntry = GetCurrentImportEntry(SelectedNode);
                if (importEntry == null)
                { return; }
                TreeNode importEntryNode = GetCurrentImportEntryNode(SelectedNode);
                ADIF_Indicator indicator = new ADIF_Indicator();
                importEntry.Indicators.Add(indicator);
                Save(importScheme);
                BeginUpdate();
                CreateEntryItemNode(importEntryNode, importEntry.Indicators, indicator, indicator);
                if (SelectedNode != null)
                { SelectedNode.EnsureVisible(); }
                EndUpdate();
                SetPropertyGridObject(SelectedNode);
            }
            catch (Exception ex)
            { AlfaGui.ShowError(ex.Message); }
        }

        /// <summary>
        /// Same sequence as CmCreateIndex, but a new empty role is appended to the enclosing import
        /// entry's Roles and shown under the import entry node.
        /// </summary>
        protected void CmCreateRole(AlfaUniEntry anEntry)
        {
            try
            {
                if (SelectedNode == null)
                { return; }
                ADIF_ImportScheme importScheme = GetCurrentImportScheme(SelectedNode);
                if (importScheme == null)
                { return; }
                ADIF_ImportEntry importEntry = GetCurrentImportEntry(SelectedNode);
                if (importEntry == null)
                { return; }
                TreeNode importEntryNode = GetCurrentImportEntryNode(SelectedNode);
                ADIF_Role role = new ADIF_Role();
                importEntry.Roles.Add(role);
                Save(importScheme);
                BeginUpdate();
                CreateEntryItemNode(importEntryNode, importEntry.Roles, role, role);
                if (SelectedNode != null)
                { SelectedNode.EnsureVisible(); }
                EndUpdate();
                SetPropertyGridObject(SelectedNode);
            }
            catch (Exception ex)
            { AlfaGui.ShowError(ex.Message); }
        }

        /// <summary>
        /// Adds a SQL command to the command group the user selected. It acts only when the
        /// selected node's Tag is an ADIF_CommandGroup; otherwise it does nothing. The command
        /// takes its Type from the group and is registered with the nearest command container,
        /// which can be an entry, an import or export set, or a workflow or event entry.
        /// </summary>
        protected void CmCreateSqlCommand(AlfaUniEntry anEntry)
        {
	        try
	        {
		        if (SelectedNode == null)
		        { return; }
		        // The group check comes before the scheme lookup, so right-clicking any other node
		        // type does nothing and shows no message.
		        if (SelectedNode.Tag is not ADIF_CommandGroup)
		        { return; }
		        ADIF_Scheme scheme = GetCurrentScheme(SelectedNode);
		        if (scheme == null)
		        { return; }
		        TreeNode cmdsNode = GetCurrentCommandContainerNode(SelectedNode);
		        // The direct cast throws InvalidCastException if the container node's Tag is some
		        // other type, and a null cmdsNode throws NullReferenceException; the catch reports
		        // both. A null Tag passes the cast and is stopped by the null check that follows.
		        ADIF_ICommandContainer container = (ADIF_ICommandContainer)cmdsNode.Tag;
		        if (container == null)
		        { return; }
		        ADIF_CommandGroup cmdGroup = (ADIF_CommandGroup)SelectedNode.Tag;
                ADIF_SqlCommand newCmd = new ADIF_SqlCommand();
		        // The group's Type is copied so the new command is listed under the group it was
		        // created from.
		        newCmd.Type = cmdGroup.Type;
		        // The name is unique among the container's existing SqlCommands and built from the
		        // "CMD_" prefix.
		        newCmd.Name = container.SqlCommands.GetUniqueName("CMD_");
		        container.AddCommand(newCmd);
                Save(scheme);
		        BeginUpdate();
		        // Entry, workflow and event containers get their node through CreateEntryItemNode
		        // under the container node, with the group passed as the collection. Import and
		        // export sets instead get a node directly under the selected group node. A
		        // container that matches none of these types gets no node, although the command
		        // has already been added and saved.
		        if (container is ADIF_Entry)
		        {
                    CreateEntryItemNode(cmdsNode, cmdGroup, newCmd, newCmd);
		        }
		        if (container is ADIF_ImportSet)
		        {
                    CreateSqlCommandNode(SelectedNode, newCmd);
		        }
                if (container is ADIF_ExportSet)
		        {
                    CreateSqlCommandNode(SelectedNode, newCmd);
		        }
		        if (container is ADIF_WorkflowEntry)
		        {
                    CreateEntryItemNode(cmdsNode, cmdGroup, newCmd, newCmd);
		        }
		        if (container is ADIF_EventEntry)
		        {
                    CreateEntryItemNode(cmdsNode, cmdGroup, newCmd, newCmd);
		        }
		        if (SelectedNode != null)
                { SelectedNode.EnsureVisible(); }
		        EndUpdate();
		        SetPropertyGridObject(SelectedNode);
	        }
	        catch (Exception ex)
	        { AlfaGui.ShowError(ex.Message); }
        }

        /// <summary>
        /// Adds a child command under the selected SQL command. It acts only when the selected
        /// node's Tag is an ADIF_SqlCommand. The parent creates the child; its name is unique
        /// within the parent's SqlCommands and based on "SQL_CMD".
        /// </summary>
        protected void CmCreateSqlSubCommand(AlfaUniEntry aMenuEntry)
        {
	        try
	        {
		        if (SelectedNode == null)
		        { return; }
		        if (SelectedNode.Tag is not ADIF_SqlCommand)
		        { return; }
		        ADIF_Scheme scheme = GetCurrentScheme(SelectedNode);
		        if (scheme == null)
		        { return; }
                ADIF_SqlCommand baseCommand = (ADIF_SqlCommand)SelectedNode.Tag;
                ADIF_SqlCommand subCommand = baseCommand.CreateSubCommand();
                subCommand.Name = baseCommand.SqlCommands.GetUniqueName("SQL_CMD");
                Save(scheme);
                BeginUpdate();
                // The node is added directly with the command name as its text and then made the
                // selection, so the property grid shows the new sub-command instead of its parent.
                TreeNode subCmdNode = SelectedNode.Nodes.Add(subCommand.Name);
                SetNodeImage(subCmdNode, subCommand);
                SelectedNode = subCmdNode;
                SelectedNode.EnsureVisible();
                EndUpdate();
                SetPropertyGridObject(SelectedNode);
	        }
	        catch (Exception ex)
	        { AlfaGui.ShowError(ex.Message); }
        }

        /// <summary>
        /// Adds an XML export set to the export scheme that encloses the selected node, named
        /// uniquely within the scheme's Items from "NewXmlExport". When ms.ExpandManager.IsExpand
        /// is true, the set is made Public and Visible before it is added.
        /// </summary>
        protected void CmCreateXMLExportSet(AlfaUniEntry anEntry)
        {
   	        try
	        {
                if (SelectedNode == null)
                {return;}
		        ADIF_ExportScheme scheme = GetCurrentExportScheme(SelectedNode);
		        if (scheme == null)
		        {return;}
                ADIF_XmlExportSet xmlSet = new ADIF_XmlExportSet(scheme);
                xmlSet.Name = scheme.Items.GetUniqueName("NewXmlExport");
                if (ms.ExpandManager.IsExpand)
                {
                    xmlSet.Accessibility = AlfaAccessibility.Public;
                    xmlSet.Visibility = Visibility.Visible;
                }
		        // The set is added to Items before Save, so the saved scheme contains it when the
		        // tree is rebuilt through BuildExportSchemeNode.
		        scheme.Items.Add(xmlSet);
                Save(scheme);
                BeginUpdate();
                BuildExportSchemeNode(SelectedNode, scheme, xmlSet);
                if (SelectedNode != null)
                { SelectedNode.EnsureVisible(); }
                EndUpdate();
                SetPropertyGridObject(SelectedNode);
	        }
	        catch (Exception ex)
	        { AlfaGui.ShowError(ex.Message); }
        }

        /// <summary>
        /// Same as CmCreateXMLExportSet, but creates a database export set whose unique name is
        /// based on "New DB Export".
        /// </summary>
        protected void CmCreateDBExportSet(AlfaUniEntry anEntry)
        {
   	        try
	        {
                if (SelectedNode == null)
                {return;}
		        ADIF_ExportScheme scheme = GetCurrentExportScheme(SelectedNode);
		        if (scheme == null)
		        {return;}
                ADIF_DatabaseExportSet xmlSet = new ADIF_DatabaseExportSet(scheme);
                xmlSet.Name = scheme.Items.GetUniqueName("New DB Export");
                if (ms.ExpandManager.IsExpand)
                {
                    xmlSet.Accessibility = AlfaAccessibility.Public;
                    xmlSet.Visibility = Visibility.Visible;
                }
                scheme.Items.Add(xmlSet);
                Save(scheme);
                BeginUpdate();
                BuildExportSchemeNode(SelectedNode, scheme, xmlSet);
                if (SelectedNode != null)
                { SelectedNode.EnsureVisible(); }
                EndUpdate();
                SetPropertyGridObject(SelectedNode);
	        }
	        catch (Exception ex)
	        { AlfaGui.ShowError(ex.Message); }
        }

        /// <summary>
        /// Same as CmCreateXMLExportSet, but creates a file export set whose unique name is based
        /// on "New Files Export".
        /// </summary>
        protected void CmCreateFileExportSet(AlfaUniEntry anEntry)
        {
   	        try
	        {
                if (SelectedNode == null)
                {return;}
		        ADIF_ExportScheme scheme = GetCurrentExportScheme(SelectedNode);
		        if (scheme == null)
		        {return;}
                ADIF_FileExportSet xmlSet = new ADIF_FileExportSet(scheme);
                xmlSet.Name = scheme.Items.GetUniqueName("New Files Export");
                if (ms.ExpandManager.IsExpand)
                {
                    xmlSet.Accessibility = AlfaAccessibility.Public;
                    xmlSet.Visibility = Visibility.Visible;
                }
                scheme.Items.Add(xmlSet);
                Save(scheme);
                BeginUpdate();
                BuildExportSchemeNode(SelectedNode, scheme, xmlSet);
                if (SelectedNode != null)
                { SelectedNode.EnsureVisible(); }
                EndUpdate();
                SetPropertyGridObject(SelectedNode);
	        }
	        catch (Exception ex)
	        { AlfaGui.ShowError(ex.Message); }
        }

        /// <summary>
        /// Adds an export entry either to the selected export set or directly to the enclosing
        /// export scheme. A DB set sets ExportType to DB and an XML set sets it to XML; for any
        /// other selection ExportType keeps the value the constructor gave it.
        /// </summary>
        protected void CmCreateExportEntry(AlfaUniEntry aMenuEntry)
        {
	        try
	        {
		        if (SelectedNode == null)
		        { return; }
		        ADIF_ExportScheme scheme = GetCurrentExportScheme(SelectedNode);
		        if (scheme == null)
		        { return; }
		        ADIF_ExportEntry entry = new ADIF_ExportEntry(scheme);
		        if (ms.ExpandManager.IsExpand)
		        {
			        entry.Accessibility = AlfaAccessibility.Public;
			        entry.Visibility = Visibility.Visible;
		        }		
		        if (SelectedNode.Tag is ADIF_DatabaseExportSet)
		        { entry.ExportType = ADIF_ExportType.DB; }
		        if (SelectedNode.Tag is ADIF_XmlExportSet)
		        { entry.ExportType = ADIF_ExportType.XML; }
		        // When the selected Tag is an export set, the entry goes into that set's Entries,
		        // and the unique name is checked only against those entries. Otherwise it goes
		        // into scheme.Items. For example, selecting an XML set that already holds an entry
		        // called "New Entry" gives ExportType XML and a name that differs from it.
		        if (SelectedNode.Tag is ADIF_ExportSet)
		        {
                    ADIF_ExportEntryArray entries = ((ADIF_ExportSet)SelectedNode.Tag).Entries;
                    entry.Name = entries.GetUniqueName("New Entry");
			        entries.Add(entry);
		        }
		        else
                {
                    ADIF_IBaseArray items = scheme.Items;
                    entry.Name = items.GetUniqueName("New Entry");
                    items.Add(entry);
		        }
                Save(scheme);
                BeginUpdate();
                CreateExportEntryNode(SelectedNode, entry, entry);
                if (SelectedNode != null)
                { SelectedNode.EnsureVisible(); }
                EndUpdate();
                SetPropertyGridObject(SelectedNode);
	        }
	        catch (Exception ex)
	        { AlfaGui.ShowError(ex.Message); }
        }

        /// <summary>
        /// Builds an Excel export from model classes. After the user picks classes, it creates one
        /// file export set and, for each selected class that has a table and at least one
        /// qualifying property, adds an XLSX entry with a single SELECT command over that class's
        /// table. Cancel or an empty selection returns before the scheme is touched.
        /// </summary>
        protected void CmCreateClassExcelExportEntry(AlfaUniEntry aMenuEntry)
        {
   	        try
	        {
		        if (SelectedNode == null)
		        {return;}
                ClassesSelectDlg dlg = new ClassesSelectDlg(ModelSource);
                DialogResult dlgResult = dlg.ShowDialog(this);
                // The dialog result is stored before Dispose so the OK check does not need the
                // dialog object.
                dlg.Dispose();
		        if (dlgResult != DialogResult.OK)
		        {return;}
		        AlfaClassArray classes = dlg.Selection;
		        if (classes == null || classes.Count == 0)
		        {return;}
                // The scheme is looked up only after the dialog closes, so with no export scheme
                // above the selection the chosen classes are discarded without a message.
                ADIF_ExportScheme scheme = GetCurrentExportScheme(SelectedNode);
                if (scheme == null)
                {return;}
                ADIF_IBaseArray items = scheme.Items;
                ADIF_FileExportSet xmlSet = new ADIF_FileExportSet(scheme);
                xmlSet.Name = items.GetUniqueName("Excel Export");
                if (ms.ExpandManager.IsExpand)
                {
                    xmlSet.Accessibility = AlfaAccessibility.Public;
                    xmlSet.Visibility = Visibility.Visible;
                }
                // The set is added to Items before the loop. A selection where no class qualifies
                // still leaves an empty "Excel Export" set in the scheme.
                items.Add(xmlSet);
 		        for (int i = 0; i < classes.Count; i++)
		        {
                    AlfaClass class_type = classes[i];
                    if (class_type.HasTable)
                    {
                          AlfaStrArray propertyNames = new AlfaStrArray();
                          for (int j = 0; j < class_type.GlobalProperties.Count; j++)
                          {
                              AlfaProperty property = class_type.GlobalProperties[j];
                              // Only simple, non-static, persistent properties become columns;
                              // others have no plain column to select.
                              if (property.IsSimple() && !property.IsStatic && property.IsPersistent)
                              {
                                  // Each column is the database field name followed by a quoted
                                  // alias of the property name, and Boolean and Date properties
                                  // get a type tag in the alias. For example, if DBFieldName
                                  // returns F_ACTIVE for a Boolean property Active, the column
                                  // text is F_ACTIVE "Active[boolean]".
                                  String s = class_type.DBFieldName(property);
                                  if (property.Type == AlfaValueType.Boolean)
                                  {
                                      s += " \"" + property.Name + "[boolean]\"";
                                  }
                                  else
                                  {
                                      if (property.Type == AlfaValueType.Date)
                                      {
                                          s += " \"" + property.Name + "[date]\"";
                                      }
                                      else
                                      {
                                          s += " \"" + property.Name + "\"";
                                      }
                                  }
                                  propertyNames.Add(s);
                              }
                          }
                          // A class whose properties all fail the filter gets no entry, because a
                          // SELECT with no columns would be empty.
                          if (propertyNames.Count > 0)
                          {
                              ADIF_ExportEntry entry = new ADIF_ExportEntry(scheme);
                              entry.ExportType = ADIF_ExportType.XLSX;
                              // The unique name is drawn from scheme.Items, while the entry itself
                              // is added to the new set's Entries. ExportTable is that name plus
                              // ".xlsx".
                              entry.Name = items.GetUniqueName(class_type.Name);
                              entry.ExportTable = entry.Name + ".xlsx";
                              if (ms.ExpandManager.IsExpand)
                              {
                                  entry.Accessibility = AlfaAccessibility.Public;
                                  entry.Visibility = Visibility.Visible;
                              }
                              xmlSet.Entries.Add(entry);
                              ADIF_SqlCommand cmd = new ADIF_SqlCommand();
                              cmd.CommandType = ADIF_SqlCommandType.DMLStatement;
                              cmd.Name = "Export " + class_type.Name;
                              cmd.Type = "DataExport";
                              cmd.XmlTagName = class_type.Name;
                              // Columns are joined with a comma and a line break. For example, two
                              // columns A "a" and B "b" on table T give "SELECT A \"a\",\r\nB
                              // \"b\" FROM T".
                              cmd.Text = String.Format("SELECT {0} FROM {1}", propertyNames.ToText(",\r\n"), class_type.DBTableName);
                              entry.AddCommand(cmd);
                          }
                    }
		        }
                Save(scheme);
                BeginUpdate();
                // The whole set subtree, including all generated entries, is built in one call
                // after the loop, then expanded so the new entries are visible.
                CreateExportSetNode(SelectedNode, xmlSet, xmlSet);
                if (SelectedNode != null)
                { 
                    SelectedNode.Expand();
                    SelectedNode.EnsureVisible(); 
                }
                EndUpdate();
                SetPropertyGridObject(SelectedNode);
	        }
	        catch (Exception ex)
	        { AlfaGui.ShowError(ex.Message); }
        }

        /// <summary>
        /// Builds a single XML export entry from model classes. The entry has root tag "Objects"
        /// and an ExportTable equal to its name plus ".xml". It gets one DML command per selected
        /// class that has a table and at least one qualifying property, and each command's
        /// XmlTagName is the class name. The entry is added to scheme.Items even when no class
        /// yields a command.
        /// </summary>
        protected void CmCreateClassXmlExportEntry(AlfaUniEntry aMenuEntry)
        {
   	        try
	        {
		        if (SelectedNode == null)
		        { return; }
                ClassesSelectDlg dlg = new ClassesSelectDlg(ModelSource);
                DialogResult dlgResult = dlg.ShowDialog(this);
                dlg.Dispose();
		        if (dlgResult != DialogResult.OK)
		        { return; }
		        AlfaClassArray classes = dlg.Selection;
		        if (classes == null || classes.Count == 0)
		        { return; }
		        ADIF_ExportScheme scheme = GetCurrentExportScheme(SelectedNode);
		        if (scheme == null)
		        { return; }
                ADIF_IBaseArray items = scheme.Items;
                ADIF_ExportEntry entry = new ADIF_ExportEntry(scheme);
                entry.ExportType = ADIF_ExportType.XML;
                entry.XmlRootTag = "Objects";
                entry.Name = items.GetUniqueName("XML Export");
                entry.ExportTable = entry.Name + ".xml";
                if (ms.ExpandManager.IsExpand)
                {
                    entry.Accessibility = AlfaAccessibility.Public;
                    entry.Visibility = Visibility.Visible;
                }
                items.Add(entry);
		        for (int i = 0; i < classes.Count; i++)
		        {
                    AlfaClass class_type = classes[i];
                    // Unlike the Excel variant, null items in the selection are skipped here
                    // rather than dereferenced.
                    if ((class_type != null) && class_type.HasTable)
                    {
                        AlfaStrArray propertyNames = new AlfaStrArray();
                        for (int j = 0; j < class_type.GlobalProperties.Count; j++)
                        {
                            AlfaProperty property = class_type.GlobalProperties[j];
                            if (property.IsSimple() && !property.IsStatic && property.IsPersistent)
                            {
                                // Column text is built the same way as in
                                // CmCreateClassExcelExportEntry: field name plus quoted alias,
                                // with [boolean] or [date] on Boolean and Date properties.
                                String s = class_type.DBFieldName(property);
                                if (property.Type == AlfaValueType.Boolean)
                                {
                                    s += " \"" + property.Name + "[boolean]\"";
                                }
                                else
                                {
                                    if (property.Type == AlfaValueType.Date)
                                    {
                                        s += " \"" + property.Name + "[date]\"";
                                    }
                                    else
                                    {
                                        s += " \"" + property.Name + "\"";
                                    }
                                }
                                propertyNames.Add(s);
                            }
                        }
                        if (propertyNames.Count > 0)
                        {
                            ADIF_SqlCommand cmd = new ADIF_SqlCommand();
                            cmd.CommandType = ADIF_SqlCommandType.DMLStatement;
                            cmd.Name = "Export " + class_type.Name;
                            cmd.Type = "DataExport";
                            cmd.XmlTagName = class_type.Name;
                            // The XML variant always selects REFSTR as the first column, before
                            // the generated property columns.
                            cmd.Text = String.Format("SELECT REFSTR,\r\n{0} FROM {1}", propertyNames.ToText(",\r\n"), class_type.DBTableName);
                            entry.AddCommand(cmd);
                        }
                    }
		        }
                Save(scheme);
                BeginUpdate();
                CreateExportEntryNode(SelectedNode, entry, entry);
                if (SelectedNode != null)
                { 
                    SelectedNode.Expand();
                    SelectedNode.EnsureVisible(); 
                }
                EndUpdate();
                SetPropertyGridObject(SelectedNode);
	        }
	        catch (Exception ex)
	        { AlfaGui.ShowError(ex.Message); }
        }

        /// <summary>
        /// Lets the user edit the whole enclosing scheme as XML. The scheme is serialized, shown in
        /// an editor that validates against the import or export XSD depending on the scheme's
        /// kind, and reloaded only if the text changed. After a reload the scheme node's children
        /// are rebuilt from scratch.
        /// </summary>
        protected void CmOpenXmlEditor(AlfaUniEntry anEntry)
        {
	        Cursor oldCursor = Cursor.Current;
	        try
	        {
		        if (SelectedNode == null)
		        {return;}
                ADIF_Scheme scheme = GetCurrentScheme(SelectedNode);
                if (scheme == null)
                {return;}
		        // When ms.ExpandManager.IsExpand is true, only Public schemes can be opened in the
		        // editor.
		        if (ms.ExpandManager.IsExpand && scheme.Accessibility != AlfaAccessibility.Public)
		        {return;}
		        TreeNode curNode = GetCurrentSchemeNode(SelectedNode);
		        String strXml = XmlSerializableUtils.WriteXml(scheme);
		        XmlEditorForm dlg = new XmlEditorForm();
		        dlg.ShowErrors = true;
                dlg.Content = strXml;
                if (scheme is ADIF_ImportScheme)
                { dlg.Xsd = GetImportSchemeXSD(); }
                else
                { dlg.Xsd = GetExportSchemeXSD(); }
		        dlg.ShowDialog(this);
		        dlg.Dispose();
		        // The wait cursor is set only after the dialog closes, for the reload work. The
		        // finally block restores the previous cursor on every path.
		        Cursor.Current = Cursors.WaitCursor;
		        // Comparing the text against the original skips the reload, save and tree rebuild
		        // when the user closed the editor without changing anything.
		        if (dlg.Content != strXml)
		        {
                    ADIF_Scheme newScheme = null;
                    if (scheme is ADIF_ImportScheme)
                    { newScheme = new ADIF_ImportScheme(); }
                    else
                    { newScheme = new ADIF_ExportScheme(); }
			        // newScheme is not used afterwards. Parsing into it first means malformed XML
			        // throws before scheme.Clear empties the live scheme, so a bad edit leaves the
			        // existing scheme unchanged.
			        newScheme.ReadFromXml(dlg.Content);
			        scheme.Clear();
			        scheme.ReadFromXml(dlg.Content);
			        Save(scheme);
			        BeginUpdate();
			        // All child nodes are removed and rebuilt from the reloaded scheme, because
			        // after Clear and ReadFromXml the scheme's content has been replaced.
			        curNode.Nodes.Clear();
                    BuildSchemeNode(curNode, scheme, scheme);
			        if (SelectedNode != null)
			        { SelectedNode.EnsureVisible(); }
			        EndUpdate();
			        SetPropertyGridObject(SelectedNode);
		        }
	        }
	        catch (Exception ex)
	        {
		        Cursor.Current = oldCursor;
		        AlfaGui.ShowError(ex.Message);
		        return;
	        }
	        finally
	        { Cursor.Current = oldCursor; }
        }

        protected void CmCreateParameter(AlfaUniEntry anEntry)
        {
	        try
	        {
                TreeNode schemeNode = GetCurrentSchemeNode(SelectedNode);
                if (schemeNode == null)
                {return;}
                ADIF_Scheme scheme = schemeNode.Tag as ADIF_Scheme;
                if (scheme == null)
                {return;}
                if (schemeNode.Nodes == null || schemeNode.Nodes.Count == 0)
                {return;}
                TreeNode curNode = SelectedNode;
                // Tag has the static type object, so this is a reference comparison with
                // _paramsNode, not a value comparison.
                if (curNode.Tag != _paramsNode)
                {return;}
		        AlfaParameterDef paramDef = new AlfaParameterDef();
		        paramDef.Name = scheme.Parameters.CreateUniqueName("@Parameter");
                // Only Accessibility is set here; unlike sets and entries, parameters get no
                // Visibility assignment.
                if (ms.ExpandManager.IsExpand)
                {
                    paramDef.Accessibility = AlfaAccessibility.Public;
                }
                scheme.Parameters.Add(paramDef);
                Save(scheme);
                BeginUpdate();
                CreateParameterNode(curNode, paramDef, paramDef);
                if (SelectedNode != null)
                { SelectedNode.EnsureVisible(); }
                EndUpdate();
                SetPropertyGridObject(SelectedNode);
	        }
	        catch (Exception ex)
	        { AlfaGui.ShowError(ex.Message); }
        }

        /// <summary>
        /// Runs ValidateScheme against ModelSource for the enclosing scheme. An empty result list
        /// means valid and produces an info message; otherwise every message is shown in an 800 by
        /// 500 text dialog. Only the validation call is inside the try block, so its exceptions are
        /// reported and end the command.
        /// </summary>
        protected void CmValidateScheme(AlfaUniEntry anEntry)
        {
	        if (SelectedNode == null)
	        { return; }
            ADIF_Scheme scheme = GetCurrentScheme(SelectedNode);
            if (scheme == null)
            { return; }
	        TreeNode curNode = SelectedNode;
	        AlfaStrArray result = new AlfaStrArray();
	        Cursor oldCursor = Cursor.Current;
	        try
	        {
		        Cursor.Current = Cursors.WaitCursor;
                result = scheme.ValidateScheme(ModelSource);
		        // The cursor is restored on both the success path and the catch path, because this
		        // method has no finally block.
		        Cursor.Current = oldCursor;
	        }
	        catch (Exception ex)
	        {
		        Cursor.Current = oldCursor;
		        AlfaGui.ShowError(this, ex);
		        return;
	        }		
	        if (result.Count == 0)
	        {
                AlfaGui.ShowInfo(Tr.Translate("ADIF Scheme is valid"));
		        return;
	        }
	        AlfaTextDlg resView = new AlfaTextDlg();
	        resView.Width = 800;
	        resView.Height = 500;
	        resView.Content = result.ToText();
	        resView.ShowDialog();
	        resView.Dispose();
        }

        /// <summary>
        /// Writes the selected part of the tree to a user-chosen UTF-8 XML file under one ADIF root
        /// element. The tree root writes every scheme, a group node writes each child node's
        /// scheme, and any other node whose Tag is IAlfaXmlSerializable writes only that object.
        /// Any other node produces an empty ADIF element.
        /// </summary>
        private void CmSaveAs(AlfaUniEntry anEntry)
        {
	        AlfaXmlWriter xwriter = null;
	        try
	        {
		        TreeNode node = SelectedNode;
		        // A null selection throws here, and the catch shows the message. The suggested
		        // file name comes from the node text plus the current time, with an xml extension.
		        String sFileName = Utils.CreateFileNameWithTime(node.Text, "xml");
		        SaveFileDialog ofd = new SaveFileDialog();
		        ofd.Filter = "xml files (*.xml)|*.xml";
		        ofd.RestoreDirectory = true;
		        ofd.FileName = sFileName;
		        DialogResult dlgResult = ofd.ShowDialog();
		        ofd.Dispose();
		        if (dlgResult != DialogResult.OK)
		        { return; }
		        xwriter = new AlfaXmlWriter(ofd.FileName, Encoding.UTF8);
		        xwriter.WriteStartDocument();
		        xwriter.WriteStartElement("ADIF");
		        if (node == adifRoot)
		        {
			        for (int i = 0; i < schemes.Count; i++)
			        { schemes[i].WriteXml(xwriter); }
		        }
                else if (GROUP.Equals(node.Tag))
                {
                    for (int i = 0; i < node.Nodes.Count; i++)
                    { ((ADIF_Scheme)node.Nodes[i].Tag).WriteXml(xwriter); }
                }
		        else if (node.Tag is IAlfaXmlSerializable)
		        { ((IAlfaXmlSerializable)node.Tag).WriteXml(xwriter); }
		        xwriter.WriteEndElement();
		        xwriter.WriteEndDocument();
	        }
	        catch (Exception ex)
	        { AlfaGui.ShowError(ex.Message); }
	        finally
	        {
		        // The writer exists only if the user confirmed the dialog, so a cancelled save
		        // leaves nothing to close.
		        if (xwriter != null)
		        {
			        xwriter.Close();
		        }
	        }	
        }

        /// <summary>
        /// Calls MergeFromFile with false. This flag is the only difference from CmReplaceFromFile;
        /// any exception it throws is shown as a message.
        /// </summary>
        private void CmMergeFromFile(AlfaUniEntry anEntry)
        {
	        try
	        {
		        MergeFromFile(false);
	        }
	        catch (Exception ex)
	        { AlfaGui.ShowError(ex.Message); }
        }

        /// <summary>
        /// Calls MergeFromFile with true, the opposite flag from CmMergeFromFile; any exception it
        /// throws is shown as a message.
        /// </summary>
        private void CmReplaceFromFile(AlfaUniEntry anEntry)
        {
	        try
	        {
		        MergeFromFile(true);
	        }
	        catch (Exception ex)
	        { AlfaGui.ShowError(ex.Message); }
        }
    }
}
