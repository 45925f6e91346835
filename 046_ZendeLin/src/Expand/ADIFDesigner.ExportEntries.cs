/*
 * Pastes export definitions from clipboard XML into the export designer tree, and builds Excel or
 * XML export definitions for model classes the user picks. The paste methods walk the XML element
 * by element: a set or entry element replaces the object tagged on the tree node at the same list
 * index, while entry, attribute and SQL command elements are added with a unique name. Each create
 * command first opens a multi-selector editor listing the classes with public properties.
 * ExecuteAfterEditEvent then runs the matching builder, which writes one SELECT command per chosen
 * class. After each change the scheme is saved, then the node is rebuilt and PrepareTreeUpdate is
 * called.
 */
using System;
using System.Data.OleDb;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;
using QuanoLix;
using AlfaCore;
using static AlfaCore.Data;
using PrideRen;
using PrideRen.Expand;
namespace ZendeLin.Expand
{
    public partial class ADIFDesigner : ExpandDesigner
    {
        /// <summary>
        /// The cast requires aNode.Tag to be an ADIF_ExportSet. Every element the reader reaches is
        /// checked against the known tag names, so one XML stream can replace the set and also add
        /// entries and commands to it.
        /// </summary>
        void PasteInExportSource(XmlReader reader, AlfaExplNode aNode)
        {
            ADIF_ExportScheme expScheme = this.GetCurrentExportScheme(aNode);
            ADIF_ExportSet eSet = (ADIF_ExportSet)aNode.Tag;
            while ( reader.Read()) 
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    if (reader.Name == "XMLExportSet")
                    {
                        // ReadXml fills the new set from the current element; the replacement then
                        // takes the name of the set it replaces.
                        ADIF_XmlExportSet xes = new ADIF_XmlExportSet(expScheme);
                        xes.ReadXml(reader);
                        xes.Name = eSet.Name;
                        // In expand mode pasted objects are forced to public and visible, whatever
                        // the XML held.
                        if (this.ms.ExpandManager.IsExpand)
                        {
                            xes.Accessibility = AlfaAccessibility.Public;
                            xes.Visibility = Visibility.Visible;
                            xes.PropagateAccessibility();
                        }
                        // Removing and inserting at the same index keeps the replacement in the
                        // old set's place in the scheme's item list.
                        int index = expScheme.Items.IndexOfObject(eSet);
                        expScheme.Items.RemoveAt(index);
                        expScheme.Items.Insert(index,xes);
                        // eSet now points at the replacement, so any ExportEntry or SqlCommand
                        // elements later in the same XML are added to it rather than to the
                        // discarded set.
                        eSet = xes;
                        // The scheme is saved before the node is rebuilt, so the tree shows the
                        // saved state.
                        this.Save(expScheme);
                        this.BuildExportSetNode(aNode, xes);
                        this.PrepareTreeUpdate(aNode, xes);
                    }
                    else
                        if (reader.Name == "DBExportSet")
                    {
                        ADIF_DatabaseExportSet dbes = new ADIF_DatabaseExportSet(expScheme);
                        dbes.ReadXml(reader);
                        if (this.ms.ExpandManager.IsExpand)
                        {
                            dbes.Accessibility = AlfaAccessibility.Public;
                            dbes.Visibility = Visibility.Visible;
                            dbes.PropagateAccessibility();
                        }
                        dbes.Name = eSet.Name;
                        int index = expScheme.Items.IndexOfObject(eSet);
                        expScheme.Items.RemoveAt(index);
                        expScheme.Items.Insert(index, dbes);
                        eSet = dbes;
                        this.Save(expScheme);
                        this.BuildExportSetNode(aNode, dbes);
                        this.PrepareTreeUpdate(aNode, dbes);
                    }
                    // File export sets follow the same replace-in-place steps as the XML and
                    // database sets above.
                    if (reader.Name == "FileExportSet")
                    {
                        ADIF_FileExportSet xfes = new ADIF_FileExportSet(expScheme);
                        xfes.ReadXml(reader);
                        if (this.ms.ExpandManager.IsExpand)
                        {
                            xfes.Accessibility = AlfaAccessibility.Public;
                            xfes.Visibility = Visibility.Visible;
                            xfes.PropagateAccessibility();
                        }
                        xfes.Name = eSet.Name;
                        int index = expScheme.Items.IndexOfObject(eSet);
                        expScheme.Items.RemoveAt(index);
                        expScheme.Items.Insert(index, xfes);
                        eSet = xfes;
                        this.Save(expScheme);
                        this.BuildExportSetNode(aNode, xfes);
                        this.PrepareTreeUpdate(aNode, xfes);
                    }
                    else 
                        if (reader.Name == "ExportEntry")
                    {
                        ADIF_ExportEntry eEntry = new ADIF_ExportEntry(expScheme);
                        eEntry.ReadXml(reader);
                        if (this.ms.ExpandManager.IsExpand)
                        {
                            eEntry.Accessibility = AlfaAccessibility.Public;
                            eEntry.Visibility = Visibility.Visible;
                        }
                        // The name is made unique within this set's entries, so pasting the same
                        // entry twice does not give two entries with one name.
                        eEntry.Name = eSet.Entries.GetUniqueName(eEntry.Name);
                        eSet.Entries.Add(eEntry);
                        this.Save(expScheme);
                        this.BuildExportSetNode(aNode, eSet);
                        this.PrepareTreeUpdate(aNode, eEntry);
                    }
                    if (reader.Name == "SqlCommand")
                    {
                        ADIF_SqlCommand command = new ADIF_SqlCommand();
                        command.ReadXml(reader);
                        command.Name = eSet.SqlCommands.GetUniqueName(command.Name);
                        // Whatever ReadXml loaded for these three fields is overwritten: a pasted
                        // command always becomes an OnActivate, external, DML statement command.
                        command.Type = "OnActivate";
                        command.ApplyTo = ADIF_SqlCommandObject.external;
                        command.CommandType = ADIF_SqlCommandType.DMLStatement;
                        eSet.AddCommand(command);
                        this.Save(expScheme);
                        this.BuildExportSetNode(aNode, eSet);
                        this.PrepareTreeUpdate(aNode, command);
                    }
                }
            }
        }
        /// <summary>
        /// The cast requires aNode.Tag to be an ADIF_ExportEntry. An ExportEntry element replaces
        /// that entry in place, and an Attribute element adds a column to it.
        /// </summary>
        void PasteInExportEntry(XmlReader reader, AlfaExplNode aNode)
        {
            ADIF_ExportScheme expScheme = this.GetCurrentExportScheme(aNode);
            ADIF_ExportEntry eEntry = (ADIF_ExportEntry)aNode.Tag;
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    if (reader.Name == "ExportEntry")
                    {
                        ADIF_ExportEntry eE = new ADIF_ExportEntry(expScheme);
                        eE.ReadXml(reader);
                        if (this.ms.ExpandManager.IsExpand)
                        {
                            eE.Accessibility = AlfaAccessibility.Public;
                            eE.Visibility = Visibility.Visible;
                        }
                        eE.Name = eEntry.Name;
                        // The entry can sit inside an export set (its parent node is tagged with
                        // the set) or directly in the scheme's item list. The swap is done in
                        // whichever list holds it.
                        if (aNode.Parent.Tag is ADIF_ExportSet)
                        {
                            ADIF_ExportEntryArray entries =((ADIF_ExportSet)aNode.Parent.Tag).Entries;
                            int index = entries.IndexOfObject(eEntry);
                            entries.RemoveAt(index);
                            entries.Insert(index, eE);
                        }
                        else
                        {
                            ADIF_IBaseArray items = expScheme.Items;
                            int index = items.IndexOfObject(eEntry);
                            items.RemoveAt(index);
                            items.Insert(index,eE);
                        }
                        // Reassigning eEntry makes later Attribute elements in the same XML go
                        // into the replacement entry.
                        eEntry = eE;
                        this.Save(expScheme);
                        this.BuildExportEntryNode(aNode, eE);
                        this.PrepareTreeUpdate(aNode, eE);
                    }
                    else
                        if (reader.Name == "Attribute")
                        {
                            ADIF_Attribute at = new ADIF_Attribute();
                            at.ReadXml(reader);
                            // Attributes are kept unique by DBColumn, not by a separate name.
                            at.DBColumn = eEntry.Attributes.GetUniqueName(at.DBColumn);
                            eEntry.Attributes.Add(at);
                            this.Save(expScheme);
                            // Only a node for the new attribute is added; the entry node is not
                            // rebuilt.
                            this.CreateEntryItemNode(aNode, eEntry.Attributes, at);
                            this.PrepareTreeUpdate(aNode, at);
                        }
                }
            }
        }
        /// <summary>
        /// Builds the path of the HTML help page for the selected node's class and returns it
        /// through ev.Arg. An AlfaClass supplies its Name and an import entry its ClassName. For
        /// any other tag className stays empty, so the file name becomes MetaModel_.html.
        /// </summary>
        protected void CmShowClassDocumentation(PresentationEvent ev)
        {
            string className = "";
            if ((this.SelectedNode.Tag is AlfaClass))
            {
                className = ((AlfaClass)this.SelectedNode.Tag).Name;
            }
            if ((this.SelectedNode.Tag is ADIF_ImportEntry))
            {
                className = ((ADIF_ImportEntry)this.SelectedNode.Tag).ClassName;
            }
            // Backslashes are turned into forward slashes after combining. For example, class
            // Order gives a path ending in MetaModel_Help/MetaModel_Order.html.
            string fileName = Path.Combine(AlfaHelpManager.GetHelpPath(this.ms, true), ("MetaModel_Help\\MetaModel_" + (className + ".html"))).Replace("\\", "/");
            ev.Arg = fileName;
        }

        /// <summary>
        /// Once the assistant finishes, the ADIF root's child nodes are cleared and the scheme tree
        /// is rebuilt, so no stale nodes remain.
        /// </summary>
        protected override void StartAssistant_Complete(PresentationEvent e)
        {
            if (this.adifRoot.Nodes != null)
            {
                this.adifRoot.Nodes.Clear();
            }
            this.CreateSchemeTree(this.adifRoot);
        }
        #region "Export create actions"
        /// <summary>
        /// The command name given to CreateEditEvent comes back as aCmd in ExecuteAfterEditEvent,
        /// which uses it to choose the builder. The selector's range is the sorted names of classes
        /// with public properties.
        /// </summary>
        protected void CmCreateClassExcelExportEntry(PresentationEvent ev)
        {
            this.CreateEditEvent(ev, "CmCreateClassExcelExportEntry", "PM_Multi_Selector", DefaultEditorType.SimpleEditor, true);
            AlfaStrArray cls = new AlfaStrArray();
            for (int i = 0; (i < this.ms.Classes.Count); i++)
            {
                AlfaClass cls1 = this.ms.Classes[i];
                if (cls1.HasPublicProperties)
                {
                    cls.Add(cls1.Name);
                }
            }
            cls.Sort();
            this.Globals["PM_Selector_Range"] = cls;
        }
        /// <summary>
        /// Fills the same sorted class-name range as the Excel command; only the command name
        /// passed to the editor differs.
        /// </summary>
        protected void CmCreateClassXmlExportEntry(PresentationEvent ev)
        {
            this.CreateEditEvent(ev, "CmCreateClassXmlExportEntry", "PM_Multi_Selector", DefaultEditorType.SimpleEditor, true);
            AlfaStrArray cls = new AlfaStrArray();
            for (int i = 0; (i < this.ms.Classes.Count); i++)
            {
                AlfaClass cls1 = this.ms.Classes[i];
                if (cls1.HasPublicProperties)
                {
                    cls.Add(cls1.Name);
                }
            }
            cls.Sort();
            this.Globals["PM_Selector_Range"] = cls;
        }
        /// <summary>
        /// Nothing happens unless the editor was confirmed (bRes true). Unknown command names are
        /// ignored.
        /// </summary>
        public override void ExecuteAfterEditEvent(PresentationEvent ev, string aCmd, bool bRes)
        {
            if ((!bRes))
            {
                return;
            }
            if ((aCmd == "CmStartAssistant"))
            {
                this.StartAssistant_Complete(ev);
                return;
            }
            else if ((aCmd == "CmCreateClassExcelExportEntry"))
            {
                this.CreateClassExcelExportEntry(ev, bRes);
                return;
            }
            else if ((aCmd == "CmCreateClassXmlExportEntry"))
            {
                this.CreateClassXmlExportEntry(ev, bRes);
                return;
            }
            else
            {
                return;
            }
        }
        /// <summary>
        /// Adds one file export set, uniquely named from "Excel Export", to the scheme. For each
        /// chosen class with a table and at least one exportable column, it adds a SYSTEM entry
        /// that writes an .xlsx file through one SELECT command.
        /// </summary>
        protected void CreateClassExcelExportEntry(PresentationEvent ev, bool bRes)
        {
            try
            {
                if ((this.SelectedNode == null))
                {
                    return;
                }
                // The chosen names are read from the event instance's StringArray value. Names
                // that match no class are skipped.
                AlfaStrArray argArray = this.ms.Context.GetStrArrayValue(ev.ActionInfo.Instance, "StringArray");
                AlfaClassArray classes = new AlfaClassArray();
                for (int i = 0; (i < argArray.Count); i++)
                {
                    AlfaClass amClass = this.ms.FindClassByName(argArray[i]);
                    if ((amClass != null))
                    {
                        classes.Add(amClass);
                    }
                }
                ADIF_ExportScheme expScheme = this.GetCurrentExportScheme(this.SelectedNode);
                // With no scheme the method returns before anything is created.
                if ((expScheme == null))
                {
                    return;
                }
                ADIF_IBaseArray items = expScheme.Items;
                ADIF_FileExportSet eSet = new ADIF_FileExportSet(expScheme);
                eSet.Name = items.GetUniqueName("Excel Export");
                if (this.ms.ExpandManager.IsExpand)
                {
                    eSet.Accessibility = AlfaAccessibility.Public;
                    eSet.Visibility = Visibility.Visible;
                }
                // The set is added before the classes are scanned, so it stays in the scheme even
                // if no class gives an entry.
                items.Add(eSet);
                for (int j = 0; (j < classes.Count); j++)
                {
                    AlfaClass acl = classes[j];
                    if (!acl.HasTable)
                    {
                        continue;
                    }
                    argArray = new AlfaStrArray();
                    for (int i = 0; (i < acl.GlobalProperties.Count); i++)
                    {
                        AlfaProperty prop = acl.GlobalProperties[i];
                        // Only simple, non-static, persistent properties become columns.
                        if (((prop.IsSimple()
                                    && (!prop.IsStatic)) 
                                    && prop.IsPersistent))
                        {
                            // Each column is the database field followed by the property name as a
                            // quoted alias, with [boolean] or [date] added for those types. For
                            // example, if DBFieldName gives ACTIVE for a Boolean property Active,
                            // the column reads ACTIVE "Active[boolean]".
                            string field = acl.DBFieldName(prop);
                            if ((prop.Type == AlfaValueType.Boolean))
                            {
                                field = (field + (" \"" + (prop.Name + "[boolean]\"")));
                            }
                            else
                            {
                                if ((prop.Type == AlfaValueType.Date))
                                {
                                    field = (field + (" \"" + (prop.Name + "[date]\"")));
                                }
                                else
                                {
                                    field = (field + (" \"" + (prop.Name + "\"")));
                                }
                            }
                            argArray.Add(field);
                        }
                    }
                    if ((argArray.Count > 0))
                    {
                        ADIF_ExportEntry eEntry = new ADIF_ExportEntry(expScheme);
                        eEntry.ExportType = ADIF_ExportType.SYSTEM;
                        // The entry name is made unique against the scheme's item list. A class
                        // Customer gives entry Customer and export file Customer.xlsx unless that
                        // name is taken.
                        eEntry.Name = items.GetUniqueName(acl.Name);
                        eEntry.ExportTable = (eEntry.Name + ".xlsx");
                        if (this.ms.ExpandManager.IsExpand)
                        {
                            eEntry.Accessibility = AlfaAccessibility.Public;
                            eEntry.Visibility = Visibility.Visible;
                        }
                        eSet.Entries.Add(eEntry);
                        ADIF_SqlCommand command = new ADIF_SqlCommand();
                        command.CommandType = ADIF_SqlCommandType.DMLStatement;
                        command.Name = ("Export " + acl.Name);
                        command.Type = "DataExport";
                        command.XmlTagName = acl.Name;
                        // Columns are joined with a comma and line break. Two columns give SELECT
                        // A "a",\r\nB "b" FROM followed by the class's table name.
                        command.Text = string.Format("SELECT {0} FROM {1}", argArray.ToText(",\r\n"), acl.DBTableName);
                        eEntry.AddCommand(command);
                    }
                }
                this.Save(expScheme);
                // A node for the new set is created under the selected node.
                this.CreateExportSetNode(this.SelectedNode, eSet);
                this.PrepareTreeUpdate(this.SelectedNode, eSet);
            }
            catch (Exception ex)
            {
                this.ShowErrorMessage(ev, ex);
            }
        }
        /// <summary>
        /// Builds a single XML export entry, uniquely named from "XML Export" with root tag
        /// Objects. Each chosen class with a table and exportable columns adds one SELECT command
        /// to it, tagged with the class name. The selection is read from this.tmpInstance.
        /// </summary>
        protected void CreateClassXmlExportEntry(PresentationEvent ev, bool bRes)
        {
            try
            {
                if ((this.SelectedNode == null))
                {
                    return;
                }
                AlfaStrArray argArray = this.ms.Context.GetStrArrayValue(this.tmpInstance, "StringArray");
                AlfaClassArray classes = new AlfaClassArray();
                for (int i = 0; (i < argArray.Count); i++)
                {
                    AlfaClass amClass = this.ms.FindClassByName(argArray[i]);
                    if ((amClass != null))
                    {
                        classes.Add(amClass);
                    }
                }
                ADIF_ExportScheme expScheme = this.GetCurrentExportScheme(this.SelectedNode);
                if ((expScheme == null))
                {
                    return;
                }
                ADIF_IBaseArray items = expScheme.Items;
                ADIF_ExportEntry eEntry = new ADIF_ExportEntry(expScheme);
                eEntry.ExportType = ADIF_ExportType.XML;
                // Each command added below has its XmlTagName set to its class name.
                eEntry.XmlRootTag = "Objects";
                eEntry.Name = items.GetUniqueName("XML Export");
                eEntry.ExportTable = (eEntry.Name + ".xml");
                if (this.ms.ExpandManager.IsExpand)
                {
                    eEntry.Accessibility = AlfaAccessibility.Public;
                    eEntry.Visibility = Visibility.Visible;
                }
                // The entry goes into the scheme's item list before the loop, so it exists even
                // with no commands.
                items.Add(eEntry);
                for (int j = 0; (j < classes.Count); j++)
                {
                    AlfaClass acl = classes[j];
                    if (acl == null)
                    {
                        continue;
                    }
                    if (!acl.HasTable)
                    {
                        continue;
                    }
                    argArray = new AlfaStrArray();
                    for (int i = 0; (i < acl.GlobalProperties.Count); i++)
                    {
                        AlfaProperty prop = acl.GlobalProperties[i];
                        if (((prop.IsSimple()
                                    && (!prop.IsStatic)) 
                                    && prop.IsPersistent))
                        {
                            string field = acl.DBFieldName(prop);
                            if ((prop.Type == AlfaValueType.Boolean))
                            {
                                field = (field + (" \"" + (prop.Name + "[boolean]\"")));
                            }
                            else
                            {
                                if ((prop.Type == AlfaValueType.Date))
                                {
                                    field = (field + (" \"" + (prop.Name + "[date]\"")));
                                }
                                else
                                {
                                    field = (field + (" \"" + (prop.Name + "\"")));
                                }
                            }
                            argArray.Add(field);
                        }
                    }
                    if ((argArray.Count > 0))
                    {
                        ADIF_SqlCommand command = new ADIF_SqlCommand();
                        command.CommandType = ADIF_SqlCommandType.DMLStatement;
                        command.Name = ("Export " + acl.Name);
                        command.Type = "DataExport";
                        command.XmlTagName = acl.Name;
                        // REFSTR is always the first column, ahead of the property columns. For
                        // example: SELECT REFSTR,\r\nA "a" FROM T.
                        command.Text = string.Format("SELECT REFSTR,\r\n{0} FROM {1}", argArray.ToText(",\r\n"), acl.DBTableName);
                        eEntry.AddCommand(command);
                    }
                }
                // Errors go to ShowErrorMessage, and on failure the scheme is not saved.
                this.Save(expScheme);
                // A node for the new entry is created under the selected node.
                this.CreateExportEntryNode(this.SelectedNode, eEntry);
                this.PrepareTreeUpdate(this.SelectedNode, eEntry);
            }
            catch (Exception ex)
            {
                this.ShowErrorMessage(ev, ex);
            }
        }
        #endregion
    }
}
