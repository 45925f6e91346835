/*
 * Adds the ADIF designer's command handlers and its property-grid wiring.
 * CmCreateClassXmlExportEntry builds an XML export entry from a list of class names, with one
 * SELECT command per class. CmOpenXmlEditor replaces the selected scheme with XML text. Both
 * handlers save through Save and then refresh the tree; they report errors through state rather
 * than throwing. GetCommandPrompt returns the confirmation text for a command.
 * SetPropertyGridObject picks a descriptor for the selected node's Tag type, and OnNodeChanged is
 * subscribed to most descriptors so that grid edits reach the designer.
 */
using System;
using System.Data;

using FlexCel.Core;

using AlfaCore;
using PrideRen;
using QuanoLix;
using static AlfaCore.ADIF_SchemeManager;
using AlfaCore.DatabaseTableUsageModel;

namespace ZendeLin
{
    public partial class AlfaADIFDesigner : ExpandDesignerBase
    {
        #region Commands

        /// <summary>
        /// Turns the class names held in the "StringArray" value of tmpInstance into a new XML
        /// export entry on the selected export scheme. The entry is saved, and a tree node is added
        /// for it. state.Clear runs first, so a failure here replaces any earlier error and is not
        /// added to it.
        /// </summary>
        protected void CmCreateClassXmlExportEntry(PresentationEvent ev)
        {
            state.Clear();
            try
            {
                // With no selection there is no scheme to attach to, so the command does nothing.
                if (SelectedNode == null) return;

                // Names that FindClassByName cannot resolve are dropped. A name listed twice is
                // added twice, which later yields two commands for that class.
                AlfaStrArray columns = ms.Context.GetStrArrayValue (tmpInstance, "StringArray");
                AlfaClassArray classes = new AlfaClassArray();
                for (int i = 0; i < columns.Count; i++)
                {
                    AlfaClass cls = ms.FindClassByName(columns[i]);
                    if (cls != null)
                        classes.Add(cls);
                }
                // The class lookup has already run by this point, but nothing is changed before
                // this check, so a null scheme still leaves the model untouched.
                ADIF_ExportScheme scheme = GetCurrentExportScheme(SelectedNode);
                if (scheme == null) return;
                ADIF_IBaseArray arr = scheme.Items;
                ADIF_ExportEntry entry = new ADIF_ExportEntry(scheme);
                entry.ExportType = ADIF_ExportType.XML;
                entry.XmlRootTag = "Objects";
                // GetUniqueName derives a name from "XML Export" that is unique within the
                // scheme's items. ExportTable reuses that name, so the entry's file name follows
                // its unique name with ".xml" appended.
                entry.Name = arr.GetUniqueName("XML Export");
                entry.ExportTable = entry.Name + ".xml";
                // In expand mode the new entry is made Private and Visible.
                if (ms.ExpandManager.IsExpand)
                {
                    entry.Accessibility = AlfaAccessibility.Private;
                    entry.Visibility = Visibility.Visible;
                }
                // The entry joins the scheme before any command is added. An entry whose classes
                // yield no columns therefore stays in the scheme with no commands.
                arr.Add(entry);

                for (int i = 0; i < classes.Count; i++)
                {
                    AlfaClass cls = classes[i];
                    // Classes without a database table cannot be selected from, so they are
                    // skipped.
                    if (cls == null || !cls.HasTable)
                        continue;
                    // The columns array is reused here, so the class names read above are no
                    // longer needed past this point.
                    columns = new AlfaStrArray();
                    for (int j = 0; j < cls.GlobalProperties.Count; j++)
                    {
                        AlfaProperty prop = cls.GlobalProperties[j];
                        // Only simple, non-static, persistent properties become columns, since
                        // these are the ones mapped to a field of the class table.
                        if (!prop.IsSimple() || prop.IsStatic || !prop.IsPersistent)
                            continue;
                        string s = cls.DBFieldName(prop);
                        // Each column is the DB field name followed by a quoted alias. Booleans
                        // and DateTimes get a type marker in the alias. For a Boolean property
                        // Active stored in field ACTIVE, the column becomes ACTIVE
                        // "Active[boolean]"; a string property Name in NAME becomes NAME "Name".
                        if (prop.Type == AlfaValueType.Boolean)
                            s = s + " \"" + prop.Name + "[boolean]\"";
                        else if (prop.Type == AlfaValueType.DateTime)
                            s = s + " \"" + prop.Name + "[date]\"";
                        else
                            s = s + " \"" + prop.Name + "\"";
                        columns.Add(s);
                    }
                    // A class with no qualifying properties gets no command.
                    if (columns.Count > 0)
                    {
                        ADIF_SqlCommand cmd = new ADIF_SqlCommand();
                        // The command is marked as a "DataExport" DDL statement named "Export
                        // <class>". Its rows are written under the class name as XML tag.
                        cmd.CommandType = ADIF_SqlCommandType.DDLStatement;
                        cmd.Name = "Export " + cls.Name;
                        cmd.Type = "DataExport";
                        cmd.XmlTagName = cls.Name;
                        // REFSTR is always the first selected column. For a class with table
                        // T_PERSON and columns ACTIVE "Active[boolean]" and NAME "Name", the text
                        // is SELECT REFSTR, then ACTIVE "Active[boolean]", then NAME "Name" FROM
                        // T_PERSON, with each column joined by a comma and CRLF.
                        cmd.Text = string.Format(
                            "SELECT REFSTR,\r\n{0} FROM {1}", columns.ToText(",\r\n"), cls.DBTableName);
                        entry.AddCommand(cmd);
                    }
                }

                // Save stamps the scheme's tech info and persists it. Only after that are the tree
                // node and the refresh added under the still-selected node.
                Save(scheme);
                CreateExportEntryNode(SelectedNode, entry);
                PrepareTreeUpdate(SelectedNode, entry);
            }
            catch (Exception e)
            {
                // Any exception is stored in state instead of propagating. Steps already done,
                // such as adding the entry to the scheme, stay in place.
                state.SetError(e);
            }
        }

        /// <summary>
        /// Returns the confirmation prompt for a command name, translated through Tr. It returns an
        /// empty string when nothing is selected, when the node has no Tag, or when the command is
        /// not one of those listed.
        /// </summary>
        public override string GetCommandPrompt(string aCmd)
        {
            AlfaExplNode nd = SelectedNode;
            if (nd == null || nd.Tag == null) return "";
            string s = "";
            

            if (aCmd == "CmReadFromFile")
            {
                s = Tr.Translate("Are you sure that you want to replace the ADIF schemes?");
            }
            else if (aCmd == "CmMergeFromFile")
            {
                s = Tr.Translate("Are you sure that you want to merge the ADIF schemes?");
            }
            else if (aCmd == "CmPaste")
            {
                s = Tr.Translate("Are you sure that you want to replace the ADIF scheme definition?");
            }
            else if (aCmd == "CmDelete" || aCmd == "CmCut")
            {
                // The type tests run in order and the first match wins. A Tag whose type matches
                // more than one listed type therefore gets the earliest message. Unmatched Tags
                // get the generic "selected object" text.
                if (nd.Tag is ADIF_Entry)
                    s = Tr.Translate("Are you sure that you want to delete the selected ADIF entry?");
                else if (nd.Tag is ADIF_WorkflowEntry)
                    s = Tr.Translate("Are you sure that you want to delete the selected ADIF workflow entry?");
                else if (nd.Tag is ADIF_EventEntry)
                    s = Tr.Translate("Are you sure that you want to delete the selected event entry?");
                else if (nd.Tag is ADIF_ImportSet)
                    s = Tr.Translate("Are you sure that you want to delete the selected ADIF import set?");
                else if (nd.Tag is ADIF_ExportSet)
                    s = Tr.Translate("Are you sure that you want to delete the selected ADIF export set?");
                else if (nd.Tag is ADIF_Scheme)
                    s = Tr.Translate("Are you sure that you want to delete the selected ADIF scheme?");
                else if (nd.Tag is ADIF_Attribute)
                    s = Tr.Translate("Are you sure that you want to delete the attribute?");
                else if (nd.Tag is ADIF_XmlAttribute)
                    s = Tr.Translate("Are you sure that you want to delete the XML attribute?");
                else if (nd.Tag is ADIF_Relation)
                    s = Tr.Translate("Are you sure that you want to delete the relation?");
                else if (nd.Tag is ADIF_Index)
                    s = Tr.Translate("Are you sure that you want to delete the index?");
                else if (nd.Tag is ADIF_Indicator)
                    s = Tr.Translate("Are you sure that you want to delete the indicator?");
                else if (nd.Tag is ADIF_Role)
                    s = Tr.Translate("Are you sure that you want to delete the role?");
                else if (nd.Tag is ADIF_SqlCommand)
                    s = Tr.Translate("Are you sure that you want to delete the SQL command?");
                else
                    s = Tr.Translate("Are you sure that you want to delete the selected object?");
            }
            else if (aCmd == "StartAssistant")
                s = Tr.Translate("Are you sure that you want to modify the object via the assistant?");
            return s;
        }

        /// <summary>
        /// Replaces the selected scheme's definition with the XML held in the "Text" value of
        /// tmpInstance, then saves and refreshes the node. Like the other commands, it clears state
        /// first and records any exception there.
        /// </summary>
        public void CmOpenXmlEditor(PresentationEvent ev)
        {
            state.Clear();
            try
            {
                string s = ms.Context.GetStrValue(tmpInstance, "Text");
                s = s.Trim();
                // Empty or whitespace-only text is ignored, so the scheme is never cleared without
                // a replacement.
                if (string.IsNullOrEmpty(s)) return;
                if (SelectedNode == null) return;
                ADIF_Scheme scheme = GetCurrentScheme(SelectedNode);
                if (scheme == null) return;
                // In expand mode only Private schemes may be replaced; any other scheme is left
                // unchanged without an error.
                if (ms.ExpandManager.IsExpand && scheme.Accessibility != AlfaAccessibility.Private) return;

                // The throwaway scheme matches the selected one's kind, so the XML is parsed as it
                // will be parsed below.
                ADIF_Scheme newScheme = null;
                if (scheme is ADIF_ImportScheme)
                    newScheme = new ADIF_ImportScheme();
                else
                    newScheme = new ADIF_ExportScheme();
                // If ReadFromXml throws on this text, the throw happens here, before scheme.Clear.
                // The selected scheme then keeps its current contents and the error goes to state.
                newScheme.ReadFromXml(s);

                // The existing scheme object is cleared and refilled rather than replaced, so the
                // node's Tag and other references to it remain valid.
                scheme.Clear();
                scheme.ReadFromXml(s);
                Save(scheme);
                
                AlfaExplNode nd = SelectedNode;
                PrepareTreeUpdate(nd, scheme);
            }
            catch (Exception e)
            {
                state.SetError(e);
            }

        }

        
        #endregion

        #region Private Methods

        /// <summary>
        /// Persists a scheme through ADIF_SchemeManager. Schemes with an empty Reference are
        /// stamped as created; all others are stamped as changed. Changed is set before the save
        /// call.
        /// </summary>
        private void Save(ADIF_Scheme aScheme)
        {
            if (aScheme.Reference.IsEmpty)
                aScheme.TechInfo.ChangeTechInfoAsCreated();
            else
                aScheme.TechInfo.ChangeTechInfo();
            aScheme.Changed = true;
            ADIF_SchemeManager.SaveIntoDatabase(ModelSource, aScheme, true);
        }

  
        /// <summary>
        /// Shows the selected node in the property grid by wrapping its Tag in the descriptor for
        /// that type. For an unmatched Tag it saves the node's scheme instead.
        /// </summary>
        public override void SetPropertyGridObject(AlfaExplNode aNode)
        {
            // GridChanged is set before the null checks, so it is raised even when the method
            // returns at once.
            state.GridChanged = true;
            if (aNode == null || grid == null) return;
            grid.SelectedObject = null;
            grid.SelectedObject = null;

            // The owning scheme is looked up once, before the type tests, and is shared by the set
            // descriptors, the parameter branch and the final save.
            ADIF_Scheme scheme = GetScheme(aNode);
            AlfaObjDescriptor obj = null;
            // Type tests run top to bottom and the first match wins, so a subtype must be tested
            // before any listed base type it derives from. Scheme, set, entry, workflow, event and
            // parameter descriptors also forward method changes to OnNodeChanged. The attribute,
            // XML attribute, command, relation, index, indicator, role, command group and
            // attribute array descriptors forward member changes only.
            if (aNode.Tag is ADIF_ImportScheme)
            {
                ADIF_ImportScheme schema = (ADIF_ImportScheme)aNode.Tag;
                obj = new ADIF_ImportSchemeDescriptor(grid, schema, schemes, astMan);
                grid.SelectedObject = obj;
                obj.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
                obj.OnMethodChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
            }
            else if (aNode.Tag is ADIF_XmlImportSet)
            {
                ADIF_XmlImportSet set = (ADIF_XmlImportSet)aNode.Tag;
                obj = new ADIF_XMLImportSetDescriptor(grid, set, scheme);
                grid.SelectedObject = obj;
                obj.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
                obj.OnMethodChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
            }
            else if (aNode.Tag is ADIF_DatabaseImportSet)
            {
                ADIF_DatabaseImportSet set = (ADIF_DatabaseImportSet)aNode.Tag;
                obj = new ADIF_DBImportSetDescriptor(grid, set, scheme);
                grid.SelectedObject = obj;
                obj.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
                obj.OnMethodChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
            }
            else if (aNode.Tag is ADIF_ADImportSet)
            {
                ADIF_ADImportSet set = (ADIF_ADImportSet)aNode.Tag;
                obj = new ADIF_ADImportSetDescriptor(grid, set, scheme);
                grid.SelectedObject = obj;
                obj.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
                obj.OnMethodChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
            }
            else if (aNode.Tag is ADIF_FileImportSet)
            {
                ADIF_FileImportSet set = (ADIF_FileImportSet)aNode.Tag;
                obj = new ADIF_FileImportSetDescriptor(grid, set, scheme);
                grid.SelectedObject = obj;
                obj.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
                obj.OnMethodChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
            }
            else if (aNode.Tag is ADIF_ImportEntry)
            {
                ADIF_ImportEntry entry = (ADIF_ImportEntry)aNode.Tag;
                obj = new ADIF_ImportEntryDescriptor(grid, entry);
                grid.SelectedObject = obj;
                obj.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
                obj.OnMethodChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
            }
            else if (aNode.Tag is ADIF_WorkflowEntry)
            {
                ADIF_WorkflowEntry entry = (ADIF_WorkflowEntry)aNode.Tag;
                obj = new ADIF_WorkflowEntryDescriptor(grid, entry);
                grid.SelectedObject = obj;
                obj.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
                obj.OnMethodChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
            }
            else if (aNode.Tag is ADIF_EventEntry)
            {
                ADIF_EventEntry entry = (ADIF_EventEntry)aNode.Tag;
                obj = new ADIF_EventEntryDescriptor(grid, entry);
                grid.SelectedObject = obj;
                obj.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
                obj.OnMethodChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
            }
            else if (aNode.Tag is ADIF_Attribute)
            {
                ADIF_Entry entry = GetCurrentEntry(aNode);
                ADIF_Attribute attr = (ADIF_Attribute)aNode.Tag;
                // Attributes under an import entry get the import descriptor. Any other entry,
                // null included, gets the export attribute descriptor.
                if (entry is ADIF_ImportEntry)
                    obj = new ADIF_AttributeDescriptor(grid, attr, entry);
                else
                    obj = new ADIF_ExportAttributeDescriptor(grid, attr, entry);
                grid.SelectedObject = obj;
                obj.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
            }
            else if (aNode.Tag is ADIF_XmlAttribute)
            {
                ADIF_Entry entry = GetCurrentEntry(aNode);
                // The parent node's Tag is cast directly to ADIF_Attribute, so an XML attribute
                // node must sit under an attribute node. A parent Tag of another type makes this
                // cast throw.
                ADIF_Attribute attr = (ADIF_Attribute)aNode.Parent.Tag;
                ADIF_XmlAttribute xattr = (ADIF_XmlAttribute)aNode.Tag;
                obj = new ADIF_XmlAttributeDescriptor(grid, xattr, attr, entry);
                grid.SelectedObject = obj;
                obj.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
            }
            else if (aNode.Tag is ADIF_SqlCommand)
            {
                ADIF_ICommandContainer container = GetCurrentCommandContainer(aNode);
                ADIF_SqlCommand cmd = (ADIF_SqlCommand)aNode.Tag;
                // The container is passed via "as", so a container that does not implement
                // IAlfaDesignLightInfo reaches the descriptor as null.
                obj = new ADIF_SqlCommandDescriptor(grid, cmd, container as IAlfaDesignLightInfo);
                grid.SelectedObject = obj;
                obj.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
            }
            else if (aNode.Tag is ADIF_Relation)
            {
                // Relations, indexes, indicators and roles take their import entry from
                // GetCurrentImportEntry, not GetCurrentEntry.
                ADIF_ImportEntry entry = GetCurrentImportEntry(aNode);
                ADIF_Relation rel = (ADIF_Relation)aNode.Tag;
                obj = new ADIF_RelationDescriptor(grid, rel, entry);
                grid.SelectedObject = obj;
                obj.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
            }
            else if (aNode.Tag is ADIF_Index)
            {
                ADIF_ImportEntry entry = GetCurrentImportEntry(aNode);
                ADIF_Index index = (ADIF_Index)aNode.Tag;
                obj = new ADIF_IndexDescriptor(grid, index, entry);
                grid.SelectedObject = obj;
                obj.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
            }
            else if (aNode.Tag is ADIF_Indicator)
            {
                ADIF_ImportEntry entry = GetCurrentImportEntry(aNode);
                ADIF_Indicator ind = (ADIF_Indicator)aNode.Tag;
                obj = new ADIF_IndicatorDescriptor(grid, ind, entry);
                grid.SelectedObject = obj;
                obj.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
            }
            else if (aNode.Tag is ADIF_Role)
            {
                ADIF_ImportEntry entry = GetCurrentImportEntry(aNode);
                ADIF_Role role = (ADIF_Role)aNode.Tag;
                obj = new ADIF_RoleDescriptor(grid, role, entry);
                grid.SelectedObject = obj;
                obj.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
            }
            else if (aNode.Tag is ADIF_CommandGroup)
            {
                ADIF_ICommandContainer container = GetCurrentCommandContainer(aNode);
                ADIF_CommandGroup cmd = (ADIF_CommandGroup)aNode.Tag;
                obj = new ADIF_CommandGroupDescriptor(grid, cmd, container as IAlfaDesignLightInfo);
                grid.SelectedObject = obj;
                obj.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
            }
            else if (aNode.Tag is ADIF_AttributeArray)
            {
                ADIF_Entry entry = GetCurrentEntry(aNode);
                ADIF_AttributeArray attr = (ADIF_AttributeArray)aNode.Tag;
                obj = new ADIF_AttributeArrayDescriptor(grid, attr, entry);
                grid.SelectedObject = obj;
                obj.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
            }
            else if (aNode.Tag is ADIF_ExportScheme)
            {
                ADIF_ExportScheme schema = (ADIF_ExportScheme)aNode.Tag;
                obj = new ADIF_ExportSchemeDescriptor(grid, schema, schemes, astMan);
                grid.SelectedObject = obj;
                obj.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
                obj.OnMethodChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
            }
            else if (aNode.Tag is ADIF_XmlExportSet)
            {
                ADIF_XmlExportSet set = (ADIF_XmlExportSet)aNode.Tag;
                obj = new ADIF_XMLExportSetDescriptor(grid, set, scheme);
                grid.SelectedObject = obj;
                obj.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
                obj.OnMethodChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
            }
            else if (aNode.Tag is ADIF_DatabaseExportSet)
            {
                ADIF_DatabaseExportSet set = (ADIF_DatabaseExportSet)aNode.Tag;
                obj = new ADIF_DBExportSetDescriptor(grid, set);
                grid.SelectedObject = obj;
                obj.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
                obj.OnMethodChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
            }
            else if (aNode.Tag is ADIF_FileExportSet)
            {
                ADIF_FileExportSet set = (ADIF_FileExportSet)aNode.Tag;
                obj = new ADIF_FileExportSetDescriptor(grid, set);
                grid.SelectedObject = obj;
                obj.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
                obj.OnMethodChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
            }
            else if (aNode.Tag is ADIF_ExportEntry)
            {
                ADIF_ExportEntry entry = (ADIF_ExportEntry)aNode.Tag;
                obj = new ADIF_ExportEntryDescriptor(grid, entry);
                grid.SelectedObject = obj;
                obj.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
                obj.OnMethodChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
            }
            else if (aNode.Tag is AlfaClass)
            {
                // Class, property, class key and enum nodes get a descriptor with no change
                // handlers, so edits made through them do not reach OnNodeChanged.
                AlfaClass entry = (AlfaClass)aNode.Tag;
                obj = new ADIF_ClassDescriptor(grid, entry);
                grid.SelectedObject = obj;
            }
            else if (aNode.Tag is AlfaProperty)
            {
                AlfaProperty entry = (AlfaProperty)aNode.Tag;
                obj = new ADIF_PropertyDescriptor(grid, entry);
                grid.SelectedObject = obj;
            }
            else if (aNode.Tag is AlfaClassKey)
            {
                AlfaClassKey entry = (AlfaClassKey)aNode.Tag;
                obj = new ADIF_ClassKeyDescriptor(grid, entry);
                grid.SelectedObject = obj;
            }
            else if (aNode.Tag is AlfaEnum)
            {
                AlfaEnum entry = (AlfaEnum)aNode.Tag;
                obj = new ADIF_EnumDescriptor(grid, entry);
                grid.SelectedObject = obj;
            }
            else if (aNode.Tag is AlfaParameterDef parameter)
            {
                // scheme.Parameters is read without a null check, so a parameter node must belong
                // to a scheme that GetScheme can find.
                obj = new AlfaParameterDefDescriptor(grid, parameter, scheme.Parameters, false, false);
                obj.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
                obj.OnMethodChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
                grid.SelectedObject = obj;
            }
            else
            {
                if (aNode.Tag is DatabaseTableUsageEntry tableUsageEntry)
                {
                    // A table usage entry is shown only when its grandparent node carries an
                    // ADIF_Scheme. Otherwise the method returns with the grid left empty, because
                    // SelectedObject was cleared above.
                    if (!(aNode.Parent?.Parent?.Tag is ADIF_Scheme showEntry))
                    {
                        obj = null;
                        return;
                    }

                    // isDesignMode holds the inverse of the IsDesignMode property. It feeds both
                    // enabled and the descriptor's fifth argument.
                    bool isDesignMode = !IsDesignMode;
                    if (aNode.Parent.Tag is DatabaseTablesUsage tableUsage)
                    {
                        // The descriptor's fourth argument is its read-only flag: the usage is read-only
                        // outside design mode (the flag above) unless the scheme is internal.
                        bool enabled = isDesignMode && showEntry.Accessibility != AlfaAccessibility.Private;
                        // The descriptor receives the entry together with its parent usage list.
                        // After subscribing, the method returns so the scheme is not saved for
                        // this node.
                        obj = new TableUsageDesignDescriptor(grid, tableUsageEntry, tableUsage, enabled, isDesignMode, true);
                        obj.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
                        obj.OnMethodChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
                        grid.SelectedObject = obj;
                        return;
                    }
                }

                // Reached for any Tag matched by no branch, including a table usage entry whose
                // parent is not a DatabaseTablesUsage. In those cases the owning scheme, if any,
                // is saved instead of being shown.
                if (scheme is not null)
                    Save(scheme);
            }
        }


        #endregion
    }
}
