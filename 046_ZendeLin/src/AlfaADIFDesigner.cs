/*
 * Builds and drives an explorer tree for the ADIF designer, with one branch listing stored import
 * and export schemes and another browsing the meta-model's classes and enumerations. Init creates
 * the explorer and property grid and then calls RescanTree, which re-reads schemes from the
 * database and rebuilds both branches. Each scheme node is filled by a Create…Node method that
 * makes the node and a Build…Node method that clears it and fills in its tag, picture and
 * children, so a Build method alone can refresh one subtree in place. Menu commands are
 * intercepted in PreprocessEvent before the base class handles them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuanoLix;
using AlfaCore;
using PrideRen;
using AlfaCore.ADIF.ADIF_SchemeAnalysis;
using AlfaCore.DatabaseTableUsageModel;

namespace ZendeLin
{
    /// <summary>
    /// Designer for ADIF import and export schemes, including a browser of the meta-model.
    /// </summary>
    public partial class AlfaADIFDesigner : ExpandDesignerBase
    {
        const string ModuleName = "ADIFDesigner";
        /// <summary>
        /// Roots of the two branches. Both are null until RescanTree has run, and each rescan
        /// replaces them.
        /// </summary>
        AlfaExplNode adifRoot = null, mmRoot = null;
        private ADIF_SchemeManager manager = null;
        /// <summary>
        /// Replaced wholesale on each RescanTree and sorted in place by CreateSchemeTree.
        /// </summary>
        private ADIF_SchemeArray schemes = new ADIF_SchemeArray();
        string pasteErrorMsg = "";
        /// <summary>
        /// Collects exception messages from RescanTree instead of letting them propagate. The list
        /// is cleared at the start of each rescan.
        /// </summary>
        AlfaStrArray errors = new AlfaStrArray();
        /// <summary>
        /// One shared instance is used as the tag of every scheme's Parameters folder, so such
        /// folders can be recognised by reference whichever scheme they belong to.
        /// </summary>
        NamedTObject<string> _paramsNode = new NamedTObject<string>("Parameters", "Parameters");

        AlfaAssistantManager astMan = null;
        
        private ADIF_Scheme_TableUsageAnalyzer _tableUsageAnalyzer = null;
        private ADIF_Scheme_TableUsageAnalyzer TableUsageAnalyzer
        {
            // Created on first access from ModelSource and reused afterwards.
            get => _tableUsageAnalyzer ?? (_tableUsageAnalyzer = new ADIF_Scheme_TableUsageAnalyzer(ModelSource));
        }

        private DatabaseTableUsageOrderingProvider _tableUsageOrderingProvider = null;
        private DatabaseTableUsageOrderingProvider TableUsageOrderingProvider
        {
            // Created lazily like the analyzer above. BuildTableUsageNode uses it to order a
            // scheme's table usage entries.
            get => _tableUsageOrderingProvider ?? (_tableUsageOrderingProvider = new DatabaseTableUsageOrderingProvider(ModelSource));
        }

        public AlfaADIFDesigner(AlfaView aView, AlfaControl aControl): base(aView, aControl)
        {
            // The module name also serves as the settings key.
            settingsKey = ModuleName;
            pasteErrorMsg = Tr.Translate("Clipboard does not contain content that can be pasted here.");
            // Both helpers are built from ms here. RescanTree rebuilds astMan itself if it is
            // null.
            manager = new ADIF_SchemeManager(ms);
            astMan = new AlfaAssistantManager(ms);
        }

        public override string GetExpandModuleName()
        {
            return ModuleName;
        }

        public override string GetExpandCaption()
        {
            return Tr.Translate("ADIF Designer");
        }

        public override void PreprocessEvent(PresentationEvent e)
        {
            // State is cleared on every event, and only then is the menu command looked at.
            state.Clear();

            if (e.Type == PresentationEventType.Explorer_MenuCmd)
            {
                string cmd = e.XmlAttributes["cmd"];
                if (string.IsNullOrEmpty(cmd))
                    return;

                switch (cmd)
                {
                    case "CmShowClassDocumentation":
                        // If the selected node is neither a class nor an import entry, topicName
                        // stays empty and the page path ends in "MetaModel_.html".
                        string topicName = "";
                        if (SelectedNode.Tag is AlfaClass)
                            topicName = ((AlfaClass)SelectedNode.Tag).Name;
                        if (SelectedNode.Tag is ADIF_ImportEntry)
                            topicName = ((ADIF_ImportEntry)SelectedNode.Tag).ClassName;
                        // For example, a class named Customer gives help path +
                        // "MetaModel_Help/MetaModel_Customer.html". All backslashes are turned
                        // into forward slashes so that the result can serve as a URI.
                        string topicUri = System.IO.Path.Combine(AlfaHelpManager.GetHelpPath(ms, true), "MetaModel_Help\\MetaModel_" + topicName + ".html").Replace("\\", "/");
                        e.Arg = topicUri;
                        break;
                    case "CmGenerateUserHash":
                        CreateEditEvent(e, cmd, "RestAPIToken");
                        break;

                    case "CmOpenXmlEditor":
                        // The edit event is set up first. The scheme's XML is then stored under
                        // "Text" on e.ActionInfo.Instance so the text editor can read it.
                        CreateEditEvent(e, cmd, "TextEditor");
                        ADIF_Scheme scheme = GetScheme(SelectedNode);
						string xml = XmlSerializableUtils.WriteXml(scheme);
						ms.Context.PutValue(e.ActionInfo.Instance, "Text", xml);
						break;

                    case "CmCreateClassExcelExportEntry":
                    case "CmCreateClassXmlExportEntry":
                        CreateEditEvent(e, cmd, "PM_Multi_Selector");
                        // Only classes that have public properties are offered. Their names are
                        // sorted alphabetically and published through Globals for the
                        // multi-selector.
                        AlfaStrArray strings = new AlfaStrArray();
                        for (int i = 0; i < ms.Classes.Count; i++)
                        {
                            AlfaClass clsI = (AlfaClass)ms.Classes[i];
                            if (clsI.HasPublicProperties)
                                strings.Add(clsI.Name);
                        }
                        strings.Sort();
                        Globals["PM_Selector_Range"] = strings;
                        break;
                }
            }

            // The base handler runs after the cases above, including for events that are not menu
            // commands.
            base.PreprocessEvent(e);
        }

        protected override void CmStartAssistant(PresentationEvent ev)
        {
            ADIF_Scheme sch = SelectedNode.Tag as ADIF_Scheme;
            // Rebuilds only the scheme branch from the schemes already in memory, without
            // re-reading the database, and then asks the tree to update around the scheme that was
            // selected.
            if (adifRoot.Nodes != null)
                adifRoot.Nodes.Clear();
            CreateSchemeTree(adifRoot);
            PrepareTreeUpdate(adifRoot, sch);
        }

        public override void Init()
        {
            base.Init();
            // The explorer must exist before RescanTree, which assigns explorer.rootNode. Runtime
            // settings are restored only after the tree has been built.
            explorer = new AlfaExplorer(ms);
            // The grid id is derived from the designer id; for example, id "d1" gives "d1_grid".
            grid = new AlfaPresentationPropertyGrid(ms, this) { Id = this.id + "_grid" };
            RescanTree();
            this.RestoreRunTimeSettings();
        }

        public void RescanTree()
        {
            try
            {
                errors.Clear();
                if (astMan == null)
                    astMan = new AlfaAssistantManager(ms);
                astMan.ReadFromDatabase();
                // Every rescan builds a brand-new root, so nodes from earlier scans are discarded
                // rather than updated.
                explorer.rootNode = new AlfaExplNode(Tr.Translate("ADIF"));
                explorer.rootNode.Picture = "Folder";
                explorer.rootNode.HasMenu = true;
                adifRoot = explorer.rootNode.CreateNode(Tr.Translate("ADIF Schemes")) as AlfaExplNode;
                adifRoot.Tag = "ADIF";
                adifRoot.Picture = "Folder";
                adifRoot.HasMenu = true;

                mmRoot = explorer.rootNode.CreateNode(Tr.Translate("Meta-Model")) as AlfaExplNode;
                mmRoot.Tag = "METAMODEL";
                mmRoot.Picture = "Folder";
                mmRoot.HasMenu = true;

                // The in-memory scheme list is replaced with a fresh read from the database before
                // the scheme branch is built.
                schemes = ADIF_SchemeManager.ReadFromDatabase((IAlfaContext)ModelSource.Context);
                CreateSchemeTree(adifRoot);
                // Both the class model and the enumerations go under the Meta-Model root, class
                // model first.
                CreateClassTree(mmRoot);
                CreateEnumTree(mmRoot);
                adifRoot.EnsureVisible();
                SelectNode(adifRoot);
            } 
            catch (Exception e)
            {
                // Any failure ends the rebuild at that point and leaves a partially built tree.
                // Its message is kept in errors.
                errors.Add(e.Message);
            }
        }

        void CreateSchemeTree(AlfaExplNode aParentNode)
        {
            // Sorting happens in place, so the field keeps the sorted order afterwards.
            schemes.Sort();
            for (int i = 0; i < schemes.Count; i++)
            {
                ADIF_Scheme objI = schemes[i];
                // Developers see every scheme; other users see only schemes whose Visibility is
                // Visible.
                if (ms.ExpandManager.IsDeveloper || (objI.Visibility == Visibility.Visible)) {
                    CreateSchemeNode(objI);
                }
            }
        }

        void CreateClassTree(AlfaExplNode aParentNode)
        {
            // The Class Model folder is always hung under mmRoot. One subtree is then built for
            // each root class.
            AlfaExplNode classModelRoot = mmRoot.CreateNode(Tr.Translate("Class Model")) as AlfaExplNode;
            classModelRoot.Tag = "CLASSMODEL";
            classModelRoot.Picture = "Folder";
            classModelRoot.HasMenu = true;

            for (int i = 0; i < ModelSource.RootClasses.Count; i++)
                CreateClassNode(classModelRoot, (AlfaClass)ModelSource.RootClasses[i]);
        }

        /// <summary>
        /// Recursive: each child class is built under its parent's node, so the tree's depth
        /// follows the class hierarchy.
        /// </summary>
        void CreateClassNode(AlfaExplNode aParentNode, AlfaClass aClass)
        {
            AlfaExplNode classNode = aParentNode.CreateNode(aClass.Name) as AlfaExplNode;
            classNode.Tag = aClass;
            classNode.HasMenu = true;
            if (aClass.HasTable)
                classNode.Picture = "DataEntry";
            else
                classNode.Picture = "Folder";

            // The key group is created only when the class has keys.
            if (aClass.Keys.Count > 0)
            {
                AlfaExplNode grpNode = classNode.CreateNode(Tr.Translate("Class Key Group")) as AlfaExplNode;
                grpNode.Tag = "KEYS";
                grpNode.Picture = "Folder";
                for (int i = 0; i < aClass.Keys.Count; i++)
                {
                    AlfaClassKey keyI = aClass.Keys[i];
                    AlfaExplNode propNode = grpNode.CreateNode(keyI.Name) as AlfaExplNode;
                    propNode.Tag = keyI;
                    propNode.Picture = "Index";
                }
            }

            // The Properties group is created when the class has any global properties, but
            // non-persistent and static ones are skipped. The group can therefore end up empty.
            if (aClass.GlobalProperties.Count > 0)
            {
                AlfaExplNode grpNode = classNode.CreateNode(Tr.Translate("Properties")) as AlfaExplNode;
                grpNode.Tag = "PROPERTIES";
                grpNode.Picture = "Folder";
                for (int i = 0; i < aClass.GlobalProperties.Count; i++)
                {
                    AlfaProperty propI = aClass.GlobalProperties[i];
                    if (!propI.IsPersistent || propI.IsStatic)
                        continue;
                    AlfaExplNode propNode = grpNode.CreateNode(propI.Name) as AlfaExplNode;
                    propNode.Tag = propI;
                    if (propI.IsReference())
                        propNode.Picture = "Relation";
                    else
                        propNode.Picture = "Attribute";
                    if (propI.Mandatory)
                        propNode.TextSpanStyle = AlfaExplNode.TextSpanStyles.MandatoryProperty;
                }
            }

            for (int i = 0; i < aClass.Children.Count; i++)
                CreateClassNode(classNode, aClass.Children[i]);
        }

        void CreateEnumTree(AlfaExplNode aParentNode)
        {
            AlfaExplNode enumRoot = aParentNode.CreateNode(Tr.Translate("Enumerations")) as AlfaExplNode;
            enumRoot.Tag = "ENUMERATIONS";
            enumRoot.Picture = "Folder";
            for (int i = 0; i < ModelSource.EnumManager.Enums.Count; i++)
            {
                AlfaEnum enumI = ModelSource.EnumManager.Enums[i];
                AlfaExplNode en = enumRoot.CreateNode(enumI.Name) as AlfaExplNode;
                en.Tag = enumI;
                en.Picture = "Attribute";
            }
        }

        /// <summary>
        /// Removes group folders directly under adifRoot that have no children. It walks backwards
        /// so that removing a node does not shift the indices still to be visited.
        /// </summary>
        void RemoveEmptyGroups()
        {
            if (adifRoot.Nodes != null)
			{
				for (int i = adifRoot.Nodes.Count - 1; i >= 0; i--) 
				{
					AlfaExplNode n = adifRoot.Nodes[i];
					if (GROUP.Equals(n.Tag) && (n.Nodes.Count == 0))
					{
						n.Remove();
					}
				}
			}
        }

        void CreateSchemeNode(ADIF_Scheme anObj)
        {
            AlfaExplNode parentNode = null;
            // An empty group name puts the scheme directly under adifRoot. Otherwise it goes into
            // a folder tagged GROUP whose text matches exactly, case-sensitively; for example, two
            // schemes with group "Sales" share one folder.
            if (anObj.Group != "")
            {
                if (adifRoot.Nodes != null)
                {
                    for (int i = 0; i < adifRoot.Nodes.Count; i++)
                    {
                        if (GROUP.Equals(adifRoot.Nodes[i].Tag) && anObj.Group.Equals(adifRoot.Nodes[i].Text))
                        {
                            parentNode = adifRoot.Nodes[i];
                            break;
                        }
                    }
                }
                // No matching folder was found, so one is created on demand. Schemes met later
                // with the same group reuse it.
                if (parentNode == null)
                {
                    parentNode = adifRoot.CreateNode(anObj.Group) as AlfaExplNode;
                    parentNode.Tag = GROUP;
                    parentNode.Picture = "Folder";
                    parentNode.HasMenu = true;
                }
            }
            else
                parentNode = adifRoot;

            AlfaExplNode node = parentNode.CreateNode(anObj.Name) as AlfaExplNode;
            node.HasMenu = true;
            BuildSchemeNode(node, anObj);
        }

        void BuildSchemeNode(AlfaExplNode aNode, ADIF_Scheme aScheme)
        {
            // Only import and export schemes are built. A scheme of any other type keeps the bare
            // node created for it, with no tag or children.
            if (aScheme is ADIF_ImportScheme)
            {
                BuildImportSchemeNode(aNode, (ADIF_ImportScheme)aScheme);
            }
            else if (aScheme is ADIF_ExportScheme)
            {
                BuildExportSchemeNode(aNode, (ADIF_ExportScheme)aScheme);
            }
        }

        void SetNodeImage(AlfaExplNode aNode, object aSemObj)
		{
            aNode.Tag = aSemObj;
            // The text given at creation is overwritten with the object's ToString, so node labels
            // follow the object and not only its Name.
            aNode.Text = aSemObj.ToString();
            aNode.Picture = ExpandUtils.GetAdifExplNodePicture(aNode.Tag);
            SetRepositoryNodeImage(aNode);
		}

        /// <summary>
        /// Assumes the selected node is the one showing anObj. A changed scheme has its whole
        /// subtree rebuilt, while an unchanged one only gets its label and picture refreshed. The
        /// property grid is reloaded either way.
        /// </summary>
        public override void UpateFromRepository(IDefAttributes anObj)
        {
            try
            {
                AlfaExplNode node = SelectedNode;
                ADIF_Scheme scheme = anObj as ADIF_Scheme;
                if (scheme != null)
                {
                    if (scheme.Changed)
                        BuildSchemeNode(node, scheme);
                    else
                        SetNodeImage(node, scheme);
                    
                }
                SetPropertyGridObject(SelectedNode);
            }
            catch (Exception e)
            {
                errorState.SetError(e.Message);
            }
        }

        #region table usage handling

        void CreateTableUsageNode(AlfaExplNode aParentNode, DatabaseTablesUsage aUsage)
        {
            // Inserting at index 0 keeps Table Usage as the first child, ahead of parameters and
            // items.
            AlfaExplNode usageNode = aParentNode.CreateInsertNode(0, Tr.Translate("Table Usage")) as AlfaExplNode;
            BuildTableUsageNode(usageNode, aUsage);
        }

        void BuildTableUsageNode(AlfaExplNode aUsageNode, DatabaseTablesUsage aUsage)
        {
            // Clears the node first so it can be rebuilt in place. Entries are added in the order
            // the ordering provider returns.
            aUsageNode.ClearNodes();
            aUsageNode.Tag = aUsage;
            aUsageNode.Picture = "TableUsage.png";
            var tables = aUsage.ToArray();
            aUsageNode.HasMenu = true;

            var orderedTableUsage = TableUsageOrderingProvider.GetOrderedTableUsageEntries(aUsage);
            foreach (var tableUsage in orderedTableUsage)
            {
                AlfaExplNode entryNode = aUsageNode.CreateNode(string.Empty) as AlfaExplNode;
                SetTableUsageEntryNodeProperties(entryNode, tableUsage);
            }
        }

        private void SetTableUsageEntryNodeProperties(AlfaExplNode entryNode, DatabaseTableUsageEntry entry)
        {
            // Any mode other than Write is labelled Read; for example, table ORDERS in Write mode
            // shows "ORDERS (Write)".
            string suffix = " (" +
                (entry.UsageMode == DatabaseTableUsageEntry.TableUsageMode.Write
                    ? Tr.Translate("Write")
                    : Tr.Translate("Read")
                ) +
            ")";

            entryNode.Text = entry.TableName + suffix;
            entryNode.Tag = entry;
            // A read entry gets the read icon. A write entry shows the general usage icon when
            // indices are to be rebuilt afterwards, and the write icon otherwise.
            entryNode.Picture = entry.UsageMode == DatabaseTableUsageEntry.TableUsageMode.Read
                ? "TableReadUsage.png"
                : entry.RebuildIndicesAfterUsage
                    ? "TableUsage.png"
                    : "TableWriteUsage.png";
            // Only manually added entries get a context menu.
            entryNode.HasMenu = entry.IsManualEntry;
        }
        #endregion
        
        void BuildImportSchemeNode(AlfaExplNode aNode, ADIF_ImportScheme aScheme)
        {
            // Clearing first lets this method rebuild an existing scheme node, as
            // UpateFromRepository does.
            aNode.ClearNodes();

            SetNodeImage(aNode, aScheme);
            CreateTableUsageNode(aNode, aScheme.TablesUsage);
                        
            // The Parameters folder is left out entirely while the scheme is in parameter
            // backward-compatibility mode.
            if (!aScheme.ParamBackwardCompatibilityMode)
            {
                AlfaExplNode parNode = aNode.CreateNode(Tr.Translate("Parameters")) as AlfaExplNode;
                parNode.Tag = _paramsNode;
                parNode.Picture = "Folder";
                parNode.HasMenu = true;
                for (int i = 0; i < aScheme.Parameters.Count; i++)
                    CreateParameterNode(parNode, aScheme.Parameters[i]);
            }

            // Items keep their stored order. Sets and entries may be mixed at the top level, and
            // items of any other type are skipped.
            for (int i = 0; i < aScheme.Items.Count; i++)
            {
                if (aScheme.Items[i] is ADIF_ImportSet)
                {
                    ADIF_ImportSet setI = (ADIF_ImportSet)aScheme.Items[i];
                    CreateImportSetNode(aNode, setI);
                }
                else if (aScheme.Items[i] is ADIF_ImportEntry)
                {
                    ADIF_ImportEntry entI = (ADIF_ImportEntry)aScheme.Items[i];
                    CreateImportEntryNode(aNode, entI);
                }
                else
                    continue;
            }

            // Workflow nodes always come after all items. Export schemes have no workflow section.
            for (int i = 0; i < aScheme.Workflows.Count; i++)
            {
                ADIF_WorkflowEntry wfI = aScheme.Workflows[i];
                CreateWorkflowEntryNode(aNode, wfI);
            }
        }

        /// <summary>
        /// Mirrors BuildImportSchemeNode with export sets and entries. It stops after the items.
        /// </summary>
        void BuildExportSchemeNode(AlfaExplNode aNode, ADIF_ExportScheme aScheme)
        {
            aNode.ClearNodes();

            SetNodeImage(aNode, aScheme);
            CreateTableUsageNode(aNode, aScheme.TablesUsage);

            if (!aScheme.ParamBackwardCompatibilityMode)
            {
                AlfaExplNode parNode = aNode.CreateNode(Tr.Translate("Parameters")) as AlfaExplNode;
                parNode.Tag = _paramsNode;
                parNode.Picture = "Folder";
                parNode.HasMenu = true;
                for (int i = 0; i < aScheme.Parameters.Count; i++)
                    CreateParameterNode(parNode, aScheme.Parameters[i]);
            }

            for (int i = 0; i < aScheme.Items.Count; i++)
            {
                if (aScheme.Items[i] is ADIF_ExportSet)
                {
                    ADIF_ExportSet setI = (ADIF_ExportSet)aScheme.Items[i];
                    CreateExportSetNode(aNode, setI);
                }
                else if (aScheme.Items[i] is ADIF_ExportEntry)
                {
                    ADIF_ExportEntry entI = (ADIF_ExportEntry)aScheme.Items[i];
                    CreateExportEntryNode(aNode, entI);
                }
                else
                    continue;
            }
        }
        
        void CreateExportSetNode(AlfaExplNode aParentNode, ADIF_ExportSet anObj)
        {
            AlfaExplNode node = aParentNode.CreateNode(anObj.Name) as AlfaExplNode;
            node.HasMenu = true;
            BuildExportSetNode(node, anObj);
        }
        void BuildExportSetNode(AlfaExplNode aNode, ADIF_ExportSet anObj)
        {
            aNode.ClearNodes();

            SetNodeImage(aNode, anObj);

            // The set's OnActivate SQL nodes are placed before its entries.
            CreateSqlNodes(aNode, anObj.SqlCommands, "OnActivate");

            for (int i = 0; i < anObj.Entries.Count; i++)
            {
                ADIF_ExportEntry entI = anObj.Entries[i];
                CreateExportEntryNode(aNode, entI);
            }
        }

        void CreateImportSetNode(AlfaExplNode aParentNode, ADIF_ImportSet anObj)
        {
            AlfaExplNode node = aParentNode.CreateNode(anObj.Name) as AlfaExplNode;
            node.HasMenu = true;
            BuildImportSetNode(node, anObj);
        }
        void BuildImportSetNode(AlfaExplNode aNode, ADIF_ImportSet anObj)
        {
            aNode.ClearNodes();

            SetNodeImage(aNode, anObj);

            // As for export sets, OnActivate SQL comes before the import entries.
            CreateSqlNodes(aNode, anObj.SqlCommands, "OnActivate");

            for (int i = 0; i < anObj.Entries.Count; i++)
            {
                ADIF_ImportEntry entI = anObj.Entries[i];
                CreateImportEntryNode(aNode, entI);
            }

        }

        void CreateImportEntryNode(AlfaExplNode aParentNode, ADIF_ImportEntry anObj)
        {
            AlfaExplNode node = aParentNode.CreateNode(anObj.Name) as AlfaExplNode;
            node.HasMenu = true;
            BuildImportEntryNode(node, anObj);
        }
        void BuildImportEntryNode(AlfaExplNode aNode, ADIF_ImportEntry anObj)
        {
            aNode.ClearNodes();

            SetNodeImage(aNode, anObj);

            // Six group folders follow in fixed order: Attributes, Relations, Indexes, Indicators,
            // Roles and Events. Each is tagged with the matching collection of the entry.
            AlfaExplNode grpNode = null;
            grpNode = aNode.CreateNode(Tr.Translate("Attributes")) as AlfaExplNode;
            grpNode.Picture = "Folder";
            grpNode.Tag = anObj.Attributes;
            grpNode.HasMenu = true;

            BuildEntryAttributes(grpNode, anObj);

            grpNode = aNode.CreateNode(Tr.Translate("Relations")) as AlfaExplNode;
            grpNode.Picture = "Folder";
            grpNode.Tag = anObj.Relations;
            grpNode.HasMenu = true;
            for (int i = 0; i < anObj.Relations.Count; i++)
            {
                ADIF_Relation relI = anObj.Relations[i];
                CreateEntryGroupItemNode(grpNode, relI);
            }

            grpNode = aNode.CreateNode(Tr.Translate("Indexes")) as AlfaExplNode;
            grpNode.Picture = "Folder";
            grpNode.Tag = anObj.Indexes;
            grpNode.HasMenu = true;
            for (int i = 0; i < anObj.Indexes.Count; i++)
            {
                ADIF_Index indI = anObj.Indexes[i];
                CreateEntryGroupItemNode(grpNode, indI);
            }

            grpNode = aNode.CreateNode(Tr.Translate("Indicators")) as AlfaExplNode;
            grpNode.Picture = "Folder";
            grpNode.Tag = anObj.Indicators;
            grpNode.HasMenu = true;
            for (int i = 0; i < anObj.Indicators.Count; i++)
            {
                ADIF_Indicator indI = anObj.Indicators[i];
                CreateEntryGroupItemNode(grpNode, indI);
            }
            
            grpNode = aNode.CreateNode(Tr.Translate("Roles")) as AlfaExplNode;
            grpNode.Picture = "Folder";
            grpNode.Tag = anObj.Roles;
            grpNode.HasMenu = true;
            for (int i = 0; i < anObj.Roles.Count; i++)
            {
                ADIF_Role roleI = anObj.Roles[i];
                CreateEntryGroupItemNode(grpNode, roleI);
            }

            grpNode = aNode.CreateNode(Tr.Translate("Events")) as AlfaExplNode;
            grpNode.Picture = "Folder";
            grpNode.Tag = anObj.Events;
            grpNode.HasMenu = true;
            for (int i = 0; i < anObj.Events.Count; i++)
            {
                ADIF_EventEntry eventI = anObj.Events[i];
                CreateEventEntryNode(grpNode, eventI);
            }

            CreateSqlNodes(aNode, anObj.SqlCommands, "OnActivate");
            CreateSqlNodes(aNode, anObj.SqlCommands, "OnStart");
            // grpNode is now the Events folder, so its grandparent is the node holding this entry.
            // DataUpload SQL is shown only when that node is tagged with a database or AD import
            // set; an entry placed directly under a scheme gets none.
            if (grpNode.Parent.Parent.Tag is ADIF_DatabaseImportSet)
                CreateSqlNodes(aNode, anObj.SqlCommands, "DataUpload");
            if (grpNode.Parent.Parent.Tag is ADIF_ADImportSet)
                CreateSqlNodes(aNode, anObj.SqlCommands, "DataUpload");
            // The SQL categories appear in the order OnActivate, OnStart, DataUpload if shown,
            // DataBind and OnComplete.
            CreateSqlNodes(aNode, anObj.SqlCommands, "DataBind");
            CreateSqlNodes(aNode, anObj.SqlCommands, "OnComplete");
        }

		void CreateParameterNode(IAlfaExplNode aParentNode, AlfaParameterDef aDef)
		{
            IAlfaExplNode node = aParentNode.CreateNode(aDef.Name);
            node.Tag = aDef;
            // Parameter nodes get no picture and no menu, and have no children.
            node.Picture = "";
		}
		void BuildEntryAttributes(AlfaExplNode aNode, ADIF_Entry anEntry)
		{
            // Clears and refills the Attributes folder, so this method also works for refreshing
            // an existing folder.
            aNode.ClearNodes();
            for (int i = 0; i < anEntry.Attributes.Count; i++)
            {
                ADIF_Attribute attI = anEntry.Attributes[i];
                AlfaExplNode node = CreateEntryGroupItemNode(aNode, attI);
            }
        }

        void CreateWorkflowEntryNode(AlfaExplNode aParentNode, ADIF_WorkflowEntry anObj)
        {
            AlfaExplNode node = aParentNode.CreateNode(anObj.Name) as AlfaExplNode;
            node.HasMenu = true;
            BuildWorkflowEntryNode(node, anObj);
        }

        void CreateEventEntryNode(AlfaExplNode aParentNode, ADIF_EventEntry anObj)
        {
            AlfaExplNode node = aParentNode.CreateNode(anObj.Name) as AlfaExplNode;
            node.HasMenu = true;
            BuildEventEntryNode(node, anObj);
        }
        void BuildWorkflowEntryNode(AlfaExplNode aNode, ADIF_WorkflowEntry anObj)
        {
            // HasMenu is set here as well as in CreateWorkflowEntryNode, so a node rebuilt
            // directly keeps its menu.
            aNode.HasMenu = true;
            aNode.ClearNodes();

            SetNodeImage(aNode, anObj);
            CreateSqlNodes(aNode, anObj.SqlCommands, "OnActivate");
        }
        /// <summary>
        /// Event entries are leaf nodes: only their tag, label and picture are set, and no SQL
        /// nodes are added.
        /// </summary>
        void BuildEventEntryNode(AlfaExplNode aNode, ADIF_EventEntry anObj)
        {
            aNode.HasMenu = true;
            aNode.ClearNodes();

            SetNodeImage(aNode, anObj);
        }

        void CreateExportEntryNode(AlfaExplNode aParentNode, ADIF_ExportEntry anObj)
        {
            AlfaExplNode node = aParentNode.CreateNode(anObj.Name) as AlfaExplNode;
            node.HasMenu = true;
            BuildExportEntryNode(node, anObj);
        }
        /// <summary>
        /// Export entries have only an Attributes folder, followed by SQL nodes for OnActivate,
        /// OnStart, DataExport and OnComplete.
        /// </summary>
        void BuildExportEntryNode(AlfaExplNode aNode, ADIF_ExportEntry anObj)
        {
            aNode.ClearNodes();
            SetNodeImage(aNode, anObj);

            AlfaExplNode grpNode = null;
            grpNode = aNode.CreateNode(Tr.Translate("Attributes")) as AlfaExplNode;
            grpNode.HasMenu = true;
            grpNode.Picture = "Folder";
            grpNode.Tag = anObj.Attributes;
            BuildEntryAttributes(grpNode, anObj);
            
            CreateSqlNodes(aNode, anObj.SqlCommands, "OnActivate");
            CreateSqlNodes(aNode, anObj.SqlCommands, "OnStart");
            CreateSqlNodes(aNode, anObj.SqlCommands, "DataExport");
            CreateSqlNodes(aNode, anObj.SqlCommands, "OnComplete");
        }

    }
}
