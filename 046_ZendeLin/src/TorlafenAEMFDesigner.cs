/*
 * Presents the event templates of ms.EventManager as an explorer tree and lets the user edit them.
 * The tree runs root, then group nodes, then template nodes, and under each template a Table Usage
 * group and an optional Parameters folder. Selecting a node puts a matching descriptor into the
 * property grid, and grid edits come back through OnNodeChanged, which rebuilds the affected part
 * of the tree and marks the owning template as changed. Menu commands create, copy, cut, paste,
 * delete, save, merge, change state and build a sample JSON request, and they report problems
 * through `state`. A ResourceBundleDesigner shares the same tree and is asked first for menus,
 * copy, paste and delete. Init must run before any command, because it creates the explorer, the
 * grid, the tree and the prototype list.
 */
using QuanoLix;
using AlfaCore;
using AlfaCore.Design;
using AlfaCore.Events;
using AlfaCore.DatabaseTableUsageModel;
using ZendeLin.ExpandWeb_Old;
using PrideRen;
using PrideRen.Expand;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Text;
using System.Xml;

using static AlfaCore.Events.AEMF_EventTemplate;
using static AlfaCore.DatabaseTableUsageModel.DatabaseTableUsageEntry;

namespace ZendeLin {
    /// <summary>
    /// Designer for event templates that also hosts a resource bundle designer inside its tree.
    /// Tree nodes carry their model object in Tag, and most methods decide what to do by testing
    /// that Tag's type.
    /// </summary>
    public class AlfaAEMFDesigner : ExpandDesignerBase_OLD {
        /// <summary>
        /// Used both as the settings key set in the constructor and as the value
        /// GetExpandModuleName returns.
        /// </summary>
        public const string ModuleName = "AEMFDesigner";

        /// <summary>
        /// The "Event Templates" node placed under explorer.rootNode. Its Tag is eventMan, and
        /// RescanTree replaces it with a fresh node each time it runs.
        /// </summary>
        private AlfaExplNode root;
        /// <summary>
        /// Taken from ms.EventManager in the constructor. Later code reaches the same template list
        /// both through this field and through ms.EventManager directly.
        /// </summary>
        private EventManager eventMan;
        /// <summary>
        /// Read in RescanTree. The position of each entry is written into its menu command, so the
        /// list must not be reordered between building the menu and running the command.
        /// </summary>
        private AEMF_EventTemplateArray prototypes;

        /// <summary>
        /// Backing field for the lazily created ordering provider.
        /// </summary>
        private DatabaseTableUsageOrderingProvider _tableUsageOrderingProvider;
        /// <summary>
        /// Creates the provider on first access and returns the same instance afterwards.
        /// </summary>
        private DatabaseTableUsageOrderingProvider TableUsageOrderingProvider {
            get {
                _tableUsageOrderingProvider ??= new DatabaseTableUsageOrderingProvider(ms);

                return _tableUsageOrderingProvider;
            }
        }

        /// <summary>
        /// One shared tag object for every Parameters folder node. Because it is not an event
        /// template, code that starts at a parameter node reaches its template through
        /// Parent.Parent.
        /// </summary>
        private NamedTObject<string> _paramsNode = new NamedTObject<string>("Parameters", "Parameters");
        /// <summary>
        /// Shares this designer's tree and grid. Menu, copy, paste and delete are offered to it
        /// before this designer handles them.
        /// </summary>
        private ResourceBundleDesigner anResourceBundleDesign;

        /// <summary>
        /// eventMan is captured here from ms.EventManager. The bundle designer receives this
        /// designer as its owner.
        /// </summary>
        public AlfaAEMFDesigner(AlfaView aView, AlfaControl aControl) : base(aView, aControl) {
            settingsKey = ModuleName;
            eventMan = ms.EventManager;
            anResourceBundleDesign = new ResourceBundleDesigner(aView, this, aControl);
        }

        public override string GetExpandModuleName() {
            return ModuleName;
        }

        public override string GetExpandCaption() {
            return Tr.Translate("Reusable Elements Designer");
        }

        /// <summary>
        /// Order matters: the explorer and the grid must exist before RescanTree assigns
        /// explorer.rootNode and builds the event part. The bundle designer then adds its part, and
        /// runtime settings are restored last.
        /// </summary>
        public override void Init() {
            base.Init();

            explorer = new AlfaExplorer(ms);
            grid = new AlfaPresentationPropertyGrid(ms, this);
            grid.Id = id + "_grid";
            RescanTree(null);
            anResourceBundleDesign.RescanTreeResBundle(null);
            RestoreRunTimeSettings();
        }

        /// <summary>
        /// After the base call, a template whose Reference is still empty is stamped as created,
        /// and any other template as modified. Example: a pasted template that kept an old
        /// Reference takes the modified path. Null and non-template arguments only reach the base.
        /// </summary>
        public override void SetChanges(object anObj) {
            base.SetChanges(anObj);
            if (anObj is AEMF_EventTemplate at) {
                if (at.Reference.IsEmpty) {
                    at.TechInfo.ChangeTechInfoAsCreated();
                } else {
                    at.TechInfo.ChangeTechInfo();
                }
                at.Changed = true;
            }
        }

        /// <summary>
        /// Clears state, then prepares two explorer commands before the base dispatches them. An
        /// explorer menu event with no cmd attribute returns here and never reaches the base.
        /// </summary>
        public override void PreprocessEvent(PresentationEvent e) {
            state.Clear();
            if (e.Type == PresentationEventType.Explorer_MenuCmd) {
                String cmd = e.XmlAttributes["cmd"];
                if (String.IsNullOrEmpty(cmd)) return;

                switch (cmd) {
                    case "CmSaveChangesByDate": {
                            CreateEditEvent(e, cmd, "SaveChangesByDate");
                            // Gives the edit dialog created just above a default Date of today.
                            tmpInstance.PutValue("Date", DateTime.Today);
                            break;
                        }
                    case "CmStartAssistant": {
                            anResourceBundleDesign.UpdateBeforeAssistantLaunch();
                            break;
                        }
                    default:
                        break;
                }
            }
            base.PreprocessEvent(e);
        }

        /// <summary>
        /// The menu is also stored in state.Menu, so it travels with the response state as well as
        /// being returned.
        /// </summary>
        protected override WebDesignerMenu GetTreeNodeMenu(AlfaExplNode aNode) {
            WebDesignerMenu menu = new WebDesignerMenu();

            FillContextMenu(menu, aNode);

            state.Menu = menu;
            return menu;
        }

        /// <summary>
        /// Clears the grid before choosing a descriptor by the node's Tag type, so no descriptor
        /// from the previous node stays shown when nothing matches. GridChanged is set even when
        /// the node or grid is null.
        /// </summary>
        public override void SetPropertyGridObject(AlfaExplNode aNode) {
            state.GridChanged = true;
            if (aNode == null || grid == null) return;

            grid.SelectedObject = null;
            AlfaObjDescriptor descr = null;
            if (aNode.Tag is AEMF_WorkflowEventTemplate) {
                descr = new AEMF_WorkflowEventDescriptor(grid, aNode.Tag as AEMF_WorkflowEventTemplate);
            } else if (aNode.Tag is AEMF_AdifImportEventTemplate) {
                // The ADIF schemes are read from the database on every selection of an ADIF
                // template, so the descriptor always lists the current schemes.
                ADIF_SchemeArray schemes = ADIF_SchemeManager.ReadFromDatabase(ms.Context);
                descr = new AEMF_AdifImportEventDescriptor(grid, aNode.Tag as AEMF_AdifImportEventTemplate, schemes);
            } else if (aNode.Tag is AEMF_AdifExportEventTemplate) {
                ADIF_SchemeArray schemes = ADIF_SchemeManager.ReadFromDatabase(ms.Context);
                descr = new AEMF_AdifExportEventDescriptor(grid, aNode.Tag as AEMF_AdifExportEventTemplate, schemes);
            } else if (aNode.Tag is AEMF_RESTCallEventTemplate) {
                descr = new AEMF_RESTCallEventDescriptor(grid, aNode.Tag as AEMF_RESTCallEventTemplate);
            } else if (aNode.Tag is AEMF_TaskEventTemplate) {
                descr = new AEMF_TaskEventDescriptor(grid, aNode.Tag as AEMF_TaskEventTemplate);
            } else if (aNode.Tag is AEMF_PublicationEventTemplate) {
                descr = new AEMF_PublicationEventDescriptor(grid, aNode.Tag as AEMF_PublicationEventTemplate);
            } else if (aNode.Tag is AlfaParameterDef) {
                AlfaParameterDef def = aNode.Tag as AlfaParameterDef;

                // Tree shape is template, then Parameters folder, then parameter, so the
                // grandparent is the template. The last argument is false only for the ADIF import
                // start event type.
                AEMF_EventTemplate parent = aNode.Parent.Parent.Tag as AEMF_EventTemplate;
                if (parent != null) {
                    descr = new AlfaParameterDefDescriptor(grid, def, parent.Parameters, true, parent.EventType != EventTypes.Briritor_StartAdifImport);
                }
            } else if (aNode.Tag is DatabaseTableUsageEntry) {
                // Entry nodes sit under the template's Table Usage group, so the grandparent is
                // the template. The method stops without touching the grid state further when the
                // grandparent is not a template.
                AEMF_EventTemplate parent = aNode.Parent?.Parent?.Tag as AEMF_EventTemplate;
                if (parent == null) return;

                bool isExpManagerActivated = ms.ExpandManager.IsExpand;

                DatabaseTablesUsage tablesUsageGroup = aNode.Parent.Tag as DatabaseTablesUsage;
                if (tablesUsageGroup != null) {
                    // An entry can be edited only when the expand manager is in expand mode and
                    // the owning template is not Public.
                    bool canModifyEntry = isExpManagerActivated && parent.Accessibility != AlfaAccessibility.Public;
                    bool isAdifTemplate = parent is AEMF_AdifEventTemplate;

                    descr = new TableUsageDesignDescriptor(grid, aNode.Tag as DatabaseTableUsageEntry,
                        tablesUsageGroup, canModifyEntry, isExpManagerActivated, isAdifTemplate);
                }
            } else
                descr = null;

            // Always called, even after a descriptor was found, so the bundle designer can react
            // to its own node types.
            this.anResourceBundleDesign.SetPropertyGridObject(aNode);

            if (descr != null) {
                grid.SelectedObject = descr;
                // Both member and method edits on the new descriptor come back to OnNodeChanged.
                descr.OnMemberChangeEvent += OnNodeChanged;
                descr.OnMethodChangeEvent += OnNodeChanged;
            }
        }

        /// <summary>
        /// Runs after a grid edit of the selected node and reacts by the Tag type of that node.
        /// Nodes tagged with a string, such as group nodes, are ignored.
        /// </summary>
        public void OnNodeChanged(object sender, AlfaDEventArgs e) {
            state.Clear();
            state.GridChanged = true;
            AlfaExplNode node = SelectedNode;
            if (node == null || node.Tag is string) return;
            state.Node = node;

            object obj = node.Tag;
            // Objects that carry tech info are stamped as modified on every edit.
            if (obj is IIxviDexInfo) {
                ((IIxviDexInfo)obj).TechInfo.ChangeTechInfo();
            }
            IDefAttributes definition = node.Tag as IDefAttributes;
            // Keeps the object's name in line with the node caption: RenameObject is called when
            // they differ.
            if (definition != null) {
                if (!definition.Name.Equals(node.Text))
                    RenameObject(definition, node.Text);
            }

            AEMF_EventTemplate anObj = obj as AEMF_EventTemplate;
            if (anObj != null) {
                // A rename rebuilds the whole tree with the template selected, then returns early,
                // so the generic SetChanges and rebuild at the end of this branch are skipped.
                if (e.Property.Name == "Name") {
                    if (SelectedNode.Text != anObj.Name) {
                        SelectedNode.Text = anObj.Name;
                        CreateEventTemplateTree(anObj);

                        state.TreeChanged = true;
                        state.Node = root;
                        if (SelectedNode != null) {
                            SelectedNode.EnsureVisible();
                        }

                        SetChanges(anObj);
                        return;
                    }
                } else if (e.Property.Name == GROUP) {
                    AlfaExplNode itsParent = CreateEventNode(anObj, anObj);
                    if (itsParent != null) {
                        node.Remove();
                        SelectedNode = itsParent;
                    }
                    CreateEventTemplateTree(anObj);

                    state.TreeChanged = true;
                    state.Node = root;
                    if (SelectedNode != null) {
                        SelectedNode.EnsureVisible();
                    }

                    SetChanges(anObj);
                    return;
                } else if (e.Property.Name == "Scheme") {
                    AEMF_AdifEventTemplate adifEvent = anObj as AEMF_AdifEventTemplate;
                    ms.EventManager.UpdateTableUsageFromAdifScheme(adifEvent);
                    ms.EventManager.UpdateParametersFromAdifScheme(adifEvent);

                    BuildEventNode(node, adifEvent, adifEvent);

                    state.TreeChanged = true;
                    state.Node = node;
                    PrepareTreeUpdate(node, anObj);
                } else if (e.Property.Name == "SupportParameters") {
                    AEMF_AdifEventTemplate adifEvent = anObj as AEMF_AdifEventTemplate;
                    ms.EventManager.UpdateParametersFromAdifScheme(adifEvent);

                    node.Nodes?.Clear();

                    CreateParameterGroup(node, adifEvent);

                    state.TreeChanged = true;
                    state.Node = node;
                    PrepareTreeUpdate(node, anObj);
                } else if (e.Property.Name == "State") {
                    SetNodeImage(node);
                    PrepareTreeUpdate(node, anObj);
                }

                // Every edit other than Name and Group ends here: the template is marked changed,
                // SetChanges(null) reaches the base alone, and the tree is rebuilt with the
                // template selected.
                SetChanges(anObj);
                SetChanges(null);
                CreateEventTemplateTree(anObj);
            } else if (obj is AlfaParameterDef) {
                AlfaParameterDef parameter = obj as AlfaParameterDef;
                // The owning template is the parameter node's grandparent, through the Parameters
                // folder. It is marked changed before the property name is checked.
                AEMF_EventTemplate anParent = SelectedNode.Parent.Parent.Tag as AEMF_EventTemplate;

                SetChanges(anParent);
                if (e.Property.Name == "Name") {
                    // A parameter rename updates the caption and rebuilds the tree, keeping the
                    // template selected.
                    SelectedNode.Text = parameter.Name;
                    CreateEventTemplateTree(anParent);

                    state.TreeChanged = true;
                    state.Node = root;
                    if (SelectedNode != null) {
                        SelectedNode.EnsureVisible();
                    }

                    SetChanges(anParent);
                    return;
                }
            } else if (obj is DatabaseTableUsageEntry) {
                // Marks the template two levels up as changed and refreshes the entry's caption
                // and picture, since the table name or mode may have changed.
                SetChanges(SelectedNode.Parent.Parent.Tag as AEMF_EventTemplate);
                SetTableUsageEntryNodeProperties(SelectedNode, obj as DatabaseTableUsageEntry);
            }
        }

        /// <summary>
        /// When the bundle designer claims the node, only the navigation entries are added after
        /// its items, and the event items and clipboard items are skipped.
        /// </summary>
        public void FillContextMenu(WebDesignerMenu aMenu, AlfaExplNode aNode) {
            if (aNode == null) return;

            if (this.anResourceBundleDesign.FillContextMenu(aMenu, aNode)) {
                aMenu.CreateNavigationMenu();
                return;
            }

            FillObjectContextMenu(aMenu, aNode);

            if (CanCreateCutEntry(aNode)) {
                aMenu.CreateCutItem();
            }
            if (CanCreateCopyEntry(aNode)) {
                aMenu.CreateCopyItem();
            }
            if (CanCreatePasteEntry(aNode)) {
                aMenu.CreatePasteItem();
            }
            if (CanCreateDeleteEntry(aNode)) {
                aMenu.CreateDeleteItem();
            }

            aMenu.CreateNavigationMenu();
        }

        /// <summary>
        /// Copy is offered on every node that reaches this point.
        /// </summary>
        public bool CanCreateCopyEntry(AlfaExplNode aNode) {
            return true;
        }

        /// <summary>
        /// Design mode allows cut everywhere. Otherwise parameters and table usage groups are
        /// refused, and the rest depends on the template in SelectedNode: it must be Public and not
        /// Active.
        /// </summary>
        public bool CanCreateCutEntry(AlfaExplNode aNode) {
            if (IsDesignMode) return true;

            //cannot delete parameters of events
            if (aNode.Tag is AlfaParameterDef) return false;

            //cannot delete tables usage
            if (aNode.Tag is DatabaseTablesUsage) return false;

            AEMF_EventTemplate anObj = SelectedNode.Tag as AEMF_EventTemplate;
            if (anObj == null) return false;

            return (anObj.Accessibility == AlfaAccessibility.Public && anObj.State != DefStates.Active);
        }

        /// <summary>
        /// Follows the same rule as cut. A manually added table usage entry can be deleted when
        /// design mode is on or when its template, two levels up, is Public.
        /// </summary>
        public bool CanCreateDeleteEntry(AlfaExplNode aNode) {
            if (IsDesignMode) return true;

            //cannot delete parameters of events
            if (aNode.Tag is AlfaParameterDef) return false;

            DatabaseTableUsageEntry usageEntry = aNode.Tag as DatabaseTableUsageEntry;
            if (usageEntry != null && usageEntry.IsManualEntry) {
                return IsDesignMode || (aNode.Parent.Parent.Tag as AEMF_EventTemplate).Accessibility == AlfaAccessibility.Public;
            }

            AEMF_EventTemplate anObj = SelectedNode.Tag as AEMF_EventTemplate;
            if (anObj == null) return false;

            return (anObj.Accessibility == AlfaAccessibility.Public && anObj.State != DefStates.Active);
        }

        /// <summary>
        /// A blank clipboard disables paste in every mode. Outside design mode, the selected
        /// template must be Public and not Active.
        /// </summary>
        public bool CanCreatePasteEntry(AlfaExplNode aNode) {
            if (String.IsNullOrWhiteSpace(this.ModelSource.ExpandManager.Clipboard)) {
                return false;
            }
            if (IsDesignMode) {
                return true;
            }

            AEMF_EventTemplate anObj = SelectedNode.Tag as AEMF_EventTemplate;
            if (anObj == null) return false;

            return (anObj.Accessibility == AlfaAccessibility.Public && anObj.State != DefStates.Active);
        }

        /// <summary>
        /// Root and group nodes get the create commands and one entry per prototype. For prototype
        /// 3 the command is "__protoIndex__3__protoCmd__CmCreateEventTemplateFromPrototype", and
        /// CmCreateEventTemplateFromPrototype reads the index back from the "__protoIndex__"
        /// attribute.
        /// </summary>
        private void FillObjectContextMenu(WebDesignerMenu aMenu, AlfaExplNode aNode) {
            if (aNode == root || GROUP.Equals(aNode.Tag)) {
                aMenu.AddItem(Tr.Translate("Create New ADIF Import Event Template"), "CmCreateAdifImportEventTemplate");
                aMenu.AddItem(Tr.Translate("Create New ADIF Export Event Template"), "CmCreateAdifExportEventTemplate");
                aMenu.AddItem(Tr.Translate("Create New Workflow Event Template"), "CmCreateWorkflowEventTemplate");
                aMenu.AddItem(Tr.Translate("Create New REST API Call Event Template"), "CmCreateRestEventTemplate");
                aMenu.AddItem(Tr.Translate("Create New Task Event Template"), "CmCreateTaskEventTemplate");
                for (int i = 0; i < prototypes.Count; i++) {
                    aMenu.AddItem(Tr.Translate("Create New ") + prototypes[i].Name, "__protoIndex__" + i.ToString() + "__protoCmd__CmCreateEventTemplateFromPrototype");
                }
                aMenu.AddSeparator();

                // Only the root carries eventMan as its Tag, so merge and replace from file are
                // offered on the root alone.
                if (aNode.Tag == eventMan) {
                    aMenu.AddItem(Tr.Translate("Merge from File..."), "CmMergeFromFile");
                    aMenu.AddItem(Tr.Translate("Replace from File..."), "CmReadFromFile");
                    aMenu.AddSeparator();
                }

                // On root and group nodes all three state commands are listed without checking the
                // current state.
                aMenu.AddItem(Tr.Translate("Set Event State to 'Plan'"), "CmSetStateToPlan");
                aMenu.AddItem(Tr.Translate("Set Event State to 'Active'"), "CmSetStateToActive");
                aMenu.AddItem(Tr.Translate("Set Event State to 'Retired'"), "CmSetStateToRetired");

                aMenu.AddSeparator();
            }
            aMenu.AddItem(Tr.Translate("Save As..."), "CmSaveAs");
            aMenu.AddSeparator();

            // On a template node, only states other than the current one are offered. Example: a
            // Plan template gets Active and Retired.
            AEMF_EventTemplate mainNodeOfSelectedNode = aNode.Tag as AEMF_EventTemplate;
            if (mainNodeOfSelectedNode != null) {
                aMenu.AddItem(Tr.Translate("Show Usage..."), "CmShowObjectUsage");

                aMenu.AddSeparator();

                // CanChangeState can hide the state commands when design light mode is on.
                if (CanChangeState()) {
                    if (mainNodeOfSelectedNode.State != DefStates.Plan) {
                        aMenu.AddItem(Tr.Translate("Set Event State to 'Plan'"), "CmSetStateToPlan");
                    }
                    if (mainNodeOfSelectedNode.State != DefStates.Active) {
                        aMenu.AddItem(Tr.Translate("Set Event State to 'Active'"), "CmSetStateToActive");
                    }
                    if (mainNodeOfSelectedNode.State != DefStates.Retired) {
                        aMenu.AddItem(Tr.Translate("Set Event State to 'Retired'"), "CmSetStateToRetired");
                    }
                }

                if (aNode.Tag is AEMF_RESTCallEventTemplate) {
                    aMenu.AddSeparator();
                    aMenu.AddItem(Tr.Translate("Generate JSON Request"), "CmGenerateJsonRequest");
                }
            }

            //Add Table Usage
            DatabaseTablesUsage tableUsageGroup = aNode.Tag as DatabaseTablesUsage;
            if (tableUsageGroup != null) {
                var parent = aNode.Parent.Tag as AEMF_EventTemplate;
                if (parent.State == DefStates.Plan && (IsDesignMode || AlfaDesignLightInfoUtiliies.IsPublic(parent))) {
                    aMenu.AddItem(Tr.Translate("Add Table Usage..."), "CmAddTableUsageManually");
                    aMenu.AddSeparator();
                }
            }
        }

        /// <summary>
        /// Inserted at index 0, so the group sits above the Parameters folder that BuildEventNode
        /// adds after it.
        /// </summary>
        private void CreateTablesUsageGroup(AlfaExplNode aParentNode, DatabaseTablesUsage aUsage, object aSelObj) {
            AlfaExplNode node = aParentNode.CreateInsertNode(0, Tr.Translate("Table Usage")) as AlfaExplNode;

            node.Tag = aUsage;
            node.Picture = "TableUsage.png";
            node.HasMenu = true;

            BuildTableUsageNode(node, aUsage, aSelObj);
            // Selects the group itself when it is the requested selection, for example after an
            // entry was deleted.
            if (aUsage == aSelObj) {
                SelectedNode = node;
            }
        }

        /// <summary>
        /// Clears the group's children and adds one node per entry, in the order the ordering
        /// provider returns.
        /// </summary>
        private void BuildTableUsageNode(AlfaExplNode aUsageNode, DatabaseTablesUsage aUsage, object aSelObj) {
            aUsageNode.Nodes?.Clear();
            List<DatabaseTableUsageEntry> orderedTableUsageList = TableUsageOrderingProvider.GetOrderedTableUsageEntries(aUsage);

            foreach (var tableUsage in orderedTableUsageList) {
                AlfaExplNode anodeTableUsage = aUsageNode.CreateNode(String.Empty) as AlfaExplNode;
                SetTableUsageEntryNodeProperties(anodeTableUsage, tableUsage);
            }
        }

        /// <summary>
        /// The caption reads like "TableName (Write)". The picture has three cases: a Read entry
        /// gets TableReadUsage.png, a Write entry that rebuilds indices gets TableUsage.png, and
        /// any other Write entry gets TableWriteUsage.png. Only manual entries get a menu, which is
        /// where delete is offered.
        /// </summary>
        private void SetTableUsageEntryNodeProperties(AlfaExplNode entryNode, DatabaseTableUsageEntry entry) {
            string modeCaption = entry.UsageMode == TableUsageMode.Write ? Tr.Translate("Write") : Tr.Translate("Read");
            String tableUsageText = entry.TableName + " (" + modeCaption + ")";
            entryNode.Text = tableUsageText;
            entryNode.Tag = entry;
            entryNode.Picture = entry.UsageMode == TableUsageMode.Read
                ? "TableReadUsage.png"
                : entry.RebuildIndicesAfterUsage ? "TableUsage.png" : "TableWriteUsage.png";
            entryNode.HasMenu = entry.IsManualEntry;
        }

        /// <summary>
        /// Called on a Table Usage group node, whose parent is the template. It adds an empty,
        /// editable Read entry, marks the template changed and rebuilds the group so the new entry
        /// appears.
        /// </summary>
        private void CmAddTableUsageManually(PresentationEvent ev) {
            if (SelectedNode == null) return;

            DatabaseTablesUsage tablesUsageGroup = SelectedNode.Tag as DatabaseTablesUsage;
            AEMF_EventTemplate parentEvent = SelectedNode.Parent?.Tag as AEMF_EventTemplate;

            DatabaseTableUsageEntry anEntry = new DatabaseTableUsageEntry {
                TableName = String.Empty,
                IsManualEntry = true,
                UsageMode = TableUsageMode.Read,
                RebuildIndicesAfterUsage = false,
                TableNameEditable = true
            };
            tablesUsageGroup.Add(anEntry);

            SetChanges(parentEvent);

            BuildTableUsageNode(SelectedNode, tablesUsageGroup, anEntry);
            PrepareTreeUpdate(SelectedNode, anEntry);
        }

        /// <summary>
        /// Each lookup up the tree returns silently when the node is not of the expected kind. The
        /// tree is rebuilt only when RemoveEntry reports that the entry was actually removed.
        /// </summary>
        private void DeleteTableUsage(PresentationEvent ev) {
            DatabaseTableUsageEntry anEntry = SelectedNode.Tag as DatabaseTableUsageEntry;
            if (anEntry == null) return;

            AlfaExplNode anParentNode = SelectedNode.Parent as AlfaExplNode;

            DatabaseTablesUsage tablesUsageGroup = anParentNode?.Tag as DatabaseTablesUsage;
            if (tablesUsageGroup == null) return;

            AEMF_EventTemplate parentEvent = anParentNode.Parent?.Tag as AEMF_EventTemplate;
            if (parentEvent == null) return;

            if (!tablesUsageGroup.RemoveEntry(anEntry)) return;

            SetChanges(parentEvent);

            // After the rebuild the old entry node is gone, so the group node becomes the
            // selection and the grid is refreshed for it.
            BuildTableUsageNode(anParentNode, tablesUsageGroup, tablesUsageGroup);
            SelectedNode = anParentNode;
            SetPropertyGridObject(SelectedNode);

            PrepareTreeUpdate(anParentNode, tablesUsageGroup);
        }

        /// <summary>
        /// Copy runs first so the clipboard holds the object before CmDelete removes it. CmDelete
        /// clears state again at its start.
        /// </summary>
        internal void CmCut(PresentationEvent ev) {
            CmCopy(ev);
            CmDelete(ev);
        }

        /// <summary>
        /// The bundle designer is tried first. A blank result means the selection belongs to the
        /// event part, so the template XML is produced instead. The result is stored in the
        /// clipboard even when it is blank.
        /// </summary>
        internal void CmCopy(PresentationEvent ev) {
            state.Clear();

            string clipboardBuffer = "";
            try {
                clipboardBuffer = anResourceBundleDesign.CmCopyResBundle();
                if (String.IsNullOrWhiteSpace(clipboardBuffer)) {
                    clipboardBuffer = CmCopyEventTemplate();
                }
                this.ModelSource.ExpandManager.Clipboard = clipboardBuffer;
            } catch (Exception ee) {
                state.SetError(ee);
            }
        }

        /// <summary>
        /// The clipboard text is turned into a UTF-8 stream and read with an XmlTextReader.
        /// XmlResolver is null, so no external resources are resolved. Inside this method the local
        /// `ms` is the memory stream, not the field.
        /// </summary>
        internal void CmPaste(PresentationEvent ev) {
            state.Clear();

            AlfaExplNode aNode = SelectedNode;
            if (aNode == null) return;

            string buff = this.ModelSource.ExpandManager.Clipboard;
            if (String.IsNullOrWhiteSpace(buff)) {
                state.InfoMessage = Tr.Translate("Clipboard is empty");
                return;
            }

            MemoryStream ms = null;
            try {
                ms = new MemoryStream(1024);
                StreamWriter writer = new StreamWriter(ms, Encoding.UTF8);
                writer.Write(buff);
                writer.Flush();
                ms.Position = 0;
                XmlTextReader reader = new XmlTextReader(ms);
                reader.XmlResolver = null;

                // The same reader is offered to the bundle designer first, and the template paste
                // reads it only when the bundle designer declines.
                if (!anResourceBundleDesign.CmPasteResBundle(reader)) {
                    CmPasteEventTemplate(reader, aNode);
                } else {
                    PrepareTreeUpdateResBundle();
                }

            } catch (Exception ee) {
                // Every failure reaches the state as a TorlafenSolutionException. Other exception
                // types are wrapped first.
                if (!(ee is AlfaSolutionException)) ee = new AlfaSolutionException(ee);
                state.SetError(ee);
            } finally {
                if (ms != null) ms.Close();
            }
        }

        /// <summary>
        /// A template is removed from the event manager, and the selection moves to the parent
        /// before the node is removed. Table usage entries go to DeleteTableUsage. The bundle
        /// designer is then tried as well, and finally group nodes left without children are
        /// removed.
        /// </summary>
        internal void CmDelete(PresentationEvent ev) {
            state.Clear();
            try {
                AlfaExplNode aNode = SelectedNode;
                if (aNode == null) return;

                AlfaExplNode parent = aNode.Parent as AlfaExplNode;

                if (aNode.Tag is AEMF_EventTemplate) {
                    AEMF_EventTemplate obj = (AEMF_EventTemplate)aNode.Tag;

                    eventMan.RemoveObject(obj);

                    SelectNode(parent);
                    aNode.Remove();

                    SetChanges(obj);
                } else if (aNode.Tag is DatabaseTableUsageEntry) {
                    DeleteTableUsage(ev);
                }

                if (this.anResourceBundleDesign.CmDeleteResBundle()) {
                    SelectNode(anResourceBundleDesign.PreviousNode);
                }

                RemoveEmptyGroups();

            } catch (Exception ee) {
                state.SetError(ee);
            }
        }

        /// <summary>
        /// Writes the selection inside one AlfaEventManager element and returns the text. The root
        /// writes every template, a group writes the Tag of each child node, and any other
        /// serializable Tag writes itself. With no selection the result is "".
        /// </summary>
        private string CmCopyEventTemplate() {
            string buff = "";

            AlfaXmlWriter writer = null;
            StreamReader reader = null;

            try {
                AlfaExplNode aNode = SelectedNode;
                if (aNode == null) return buff;

                MemoryStream ms = null;
                ms = new MemoryStream();
                writer = new AlfaXmlWriter(ms, Encoding.UTF8);

                writer.WriteStartDocument();
                writer.WriteStartElement("AlfaEventManager");

                if (aNode == root) {
                    for (int i = 0; i < eventMan.EventTemplates.Count; i++) {
                        eventMan.EventTemplates[i].WriteXml(writer);
                    }
                } else if (GROUP.Equals(aNode.Tag)) {
                    for (int i = 0; i < aNode.Nodes.Count; i++) {
                        ((IAlfaXmlSerializable)(aNode.Nodes[i].Tag)).WriteXml(writer);
                    }
                } else if (aNode.Tag is IAlfaXmlSerializable) {
                    ((IAlfaXmlSerializable)(aNode.Tag)).WriteXml(writer);
                }

                writer.WriteEndElement();
                writer.WriteEndDocument();
                writer.Flush();

                // Rewinds the stream after the writer's flush so ReadToEnd returns the whole
                // document.
                ms.Position = 0;
                reader = new StreamReader(ms, Encoding.UTF8);
                buff = reader.ReadToEnd();
            } finally {
                if (writer != null) writer.Close();
                if (reader != null) reader.Close();
            }
            return buff;
        }

        /// <summary>
        /// Scans every element in the reader and builds a template for each known element name.
        /// Other element names are skipped. The target node then decides what happens with the
        /// templates found.
        /// </summary>
        private void CmPasteEventTemplate(XmlTextReader reader, AlfaExplNode aNode) {
            AEMF_EventTemplateArray anArray = new AEMF_EventTemplateArray();
            while (reader.Read()) {
                if (reader.NodeType == XmlNodeType.Element) {
                    AEMF_EventTemplate obj = null;
                    switch (reader.Name) {
                        case "AdifImportEventTemplate":
                            obj = new AEMF_AdifImportEventTemplate();
                            break;

                        case "AdifExportEventTemplate":
                            obj = new AEMF_AdifExportEventTemplate();
                            break;

                        case "WorkflowEventTemplate":
                            obj = new AEMF_WorkflowEventTemplate();
                            break;

                        case "RESTCallEventTemplate":
                            obj = new AEMF_RESTCallEventTemplate();
                            break;

                        case "AdifTaskEventTemplate":
                            obj = new AEMF_TaskEventTemplate();
                            break;

                        case "PublicationEventTemplate":
                            obj = new AEMF_PublicationEventTemplate();
                            break;
                    }
                    if (obj != null) {
                        obj.ReadXml(reader);

                        // In design light mode pasted templates become Public and Hidden.
                        if (IsDesignLightMode) {
                            obj.Accessibility = AlfaAccessibility.Public;
                            obj.Visibility = Visibility.Hidden;
                        }

                        // Pasted templates never arrive Active: Active is reset to Plan, and other
                        // states are kept.
                        if (obj.State == DefStates.Active) {
                            obj.State = DefStates.Plan;
                        }

                        anArray.Add(obj);
                    }
                }
            }
            if (anArray.Count == 0) {
                state.InfoMessage = Tr.Translate("No event templates have been found.");
            } else if (aNode == root) {
                foreach (AEMF_EventTemplate obj in anArray) {
                    obj.Name = eventMan.EventTemplates.GetUniqueName(obj.Name);

                    obj.TechInfo.ChangeTechInfoAsCreated();

                    eventMan.EventTemplates.Add(obj);
                }
                PrepareTreeUpdate(aNode, anArray[0]);
                SetChanges(anArray[0]);
            } else if (GROUP.Equals(aNode.Tag)) {
                foreach (AEMF_EventTemplate obj in anArray) {
                    obj.Name = eventMan.EventTemplates.GetUniqueName(obj.Name);

                    obj.TechInfo.ChangeTechInfoAsCreated();

                    obj.Group = aNode.Text;
                    eventMan.EventTemplates.Add(obj);
                }
                PrepareTreeUpdate(aNode, anArray[0]);
                SetChanges(anArray[0]);
            } else if (aNode.Tag is AEMF_EventTemplate) {
                AEMF_EventTemplate newObj = anArray[0];
                AEMF_EventTemplate oldobj = aNode.Tag as AEMF_EventTemplate;

                newObj.Name = oldobj.Name;
                // Keeping the old Reference makes SetChanges take the modified path instead of the
                // created path.
                newObj.Reference = oldobj.Reference;

                eventMan.EventTemplates.Remove(oldobj);
                eventMan.EventTemplates.Add(newObj);

                aNode.Remove();

                this.CreateEventNode(newObj, newObj);
                PrepareTreeUpdate(aNode, newObj);

                SetChanges(newObj);
            }
        }

        /// <summary>
        /// Rebuilds the root from the sorted template list: one node per group with its templates,
        /// then the ungrouped templates directly under the root. This path creates template nodes
        /// without Table Usage or Parameters children.
        /// </summary>
        private void CreateEventTemplateTree(object aSelObj) {
            root.ClearNodes();
            ms.EventManager.EventTemplates.Sort();
            AlfaStrArray groupArr = ms.EventManager.EventTemplates.GetAllGroups();
            for (int i = 0; i < groupArr.Count; i++) {
                AlfaExplNode nodeGroup = root.CreateNode(groupArr[i]) as AlfaExplNode;
                nodeGroup.Tag = GROUP;
                nodeGroup.Picture = "EventTemplates.png";
                nodeGroup.HasMenu = true;

                for (int j = 0; j < ms.EventManager.EventTemplates.Count; j++) {
                    if (ms.EventManager.EventTemplates[j].Group == groupArr[i]) {
                        CreateEventTemplateNode(nodeGroup, ms.EventManager.EventTemplates[j], aSelObj);
                    }
                }
            }

            for (int i = 0; i < ms.EventManager.EventTemplates.Count; i++) {
                if (ms.EventManager.EventTemplates[i].Group == "") {
                    CreateEventTemplateNode(root, ms.EventManager.EventTemplates[i], aSelObj);
                }
            }

            if (aSelObj == root) {
                SelectedNode = root;
                SelectedNode.EnsureVisible();
            }
        }

        /// <summary>
        /// Replaces the explorer's root with a new node, so any node references held from before no
        /// longer belong to the tree. Exceptions are written to the debug log and not rethrown.
        /// </summary>
        public void RescanTree(object aSelObj) {
            try {
                explorer.rootNode = new AlfaExplNode();
                root = explorer.rootNode.CreateNode(Tr.Translate("Event Templates")) as AlfaExplNode;
                root.HasMenu = true;
                root.Tag = eventMan;
                root.Picture = "EventTemplates2.png";
                root.IsExpanded = true;
                try {
                    // If the prototypes can't be read, the tree is still built. The prototype menu
                    // entries then keep the prototypes already read, or none.
                    prototypes = ms.EventManager.ReadEventPrototypes();
                } catch {
                    prototypes ??= new AEMF_EventTemplateArray();

                }

                CreateTreeNodes(aSelObj);

            } catch (Exception ex) {
                LogHelper.WriteDebug(LogSubjects.General, ex.Message, ex);
            }
        }

        /// <summary>
        /// Builds the same layout as CreateEventTemplateTree, but through CreateEventNode, which
        /// also finds or creates group nodes and builds each template's children.
        /// </summary>
        private void CreateTreeNodes(object aSelObj) {
            root.Nodes?.Clear();

            ms.EventManager.EventTemplates.Sort();
            AlfaStrArray groupArr = ms.EventManager.EventTemplates.GetAllGroups();
            for (int i = 0; i < groupArr.Count; i++) {
                for (int j = 0; j < ms.EventManager.EventTemplates.Count; j++) {
                    if (ms.EventManager.EventTemplates[j].Group == groupArr[i]) {

                        CreateEventNode(ms.EventManager.EventTemplates[j], aSelObj);
                    }
                }
            }

            for (int i = 0; i < ms.EventManager.EventTemplates.Count; i++) {
                if (ms.EventManager.EventTemplates[i].Group == "") {
                    CreateEventNode(ms.EventManager.EventTemplates[i], aSelObj);
                }
            }

            if (aSelObj == root) {
                SelectedNode = root;
                SelectedNode.EnsureVisible();
            }
        }

        /// <summary>
        /// Looks for a root child tagged GROUP whose caption equals the template's group and
        /// creates it when missing. A template with an empty group goes straight under the root.
        /// Returns the new template node, not its parent.
        /// </summary>
        private AlfaExplNode CreateEventNode(AEMF_EventTemplate anObj, object aSelObj) {
            AlfaExplNode retVal = null;
            AlfaExplNode itsParent = null;
            if (anObj.Group != "") {
                if (root.Nodes != null) {
                    for (int i = 0; i < root.Nodes.Count; i++) {
                        if (GROUP.Equals(root.Nodes[i].Tag) && anObj.Group.Equals(root.Nodes[i].Text)) {
                            itsParent = root.Nodes[i];
                            break;
                        }
                    }
                }
                if (itsParent == null) {
                    itsParent = root.CreateNode(anObj.Group) as AlfaExplNode;
                    itsParent.Tag = GROUP;
                    itsParent.Picture = "EventTemplates.png";
                    itsParent.HasMenu = true;
                }
            } else {
                itsParent = root;
            }

            retVal = CreateEventNode(itsParent, anObj, aSelObj);
            BuildEventNode(retVal, anObj, aSelObj);
            return retVal;
        }

        /// <summary>
        /// Does nothing unless the node holds a template with SupportParameters set. Otherwise it
        /// adds one child node per parameter under a new Parameters folder.
        /// </summary>
        private void CreateParameterGroup(AlfaExplNode aNode, object aSelObj) {
            var anEvent = aNode.Tag as AEMF_EventTemplate;

            if (anEvent == null || anEvent.SupportParameters == false) return;

            AlfaExplNode paramNode = aNode.CreateNode(Tr.Translate("Parameters")) as AlfaExplNode;
            paramNode.Tag = _paramsNode;
            paramNode.Picture = "Folder";

            anEvent.Parameters.ForEach(p => {
                this.CreateParameterNode(paramNode, p, aSelObj);
            });
        }

        private void CreateParameterNode(AlfaExplNode aParentNode, AlfaParameterDef aDef, object aSelObj) {
            AlfaExplNode node = aParentNode.CreateNode(aDef.Name) as AlfaExplNode;
            node.Tag = aDef;
            node.Picture = "";

            if (aDef == aSelObj) {
                SelectedNode = node;
            }
        }

        /// <summary>
        /// The template that matches aSelObj becomes the selection and is expanded.
        /// </summary>
        internal AlfaExplNode CreateEventNode(AlfaExplNode aParentNode, AEMF_EventTemplate anObj, object aSelObj) {
            AlfaExplNode node = aParentNode.CreateNode(anObj.Name) as AlfaExplNode;
            node.Tag = anObj;
            node.HasMenu = true;
            SetNodeImage(node);
            if (anObj == aSelObj) {
                SelectedNode = node;
                node.IsExpanded = true;
            }
            return node;
        }

        /// <summary>
        /// Clears the template's children first, so calling it again does not duplicate the Table
        /// Usage or Parameters nodes.
        /// </summary>
        internal void BuildEventNode(AlfaExplNode aNode, AEMF_EventTemplate anObj, object aSelObj) {
            aNode.Nodes?.Clear();

            CreateTablesUsageGroup(aNode, anObj.TablesUsage, aSelObj);
            CreateParameterGroup(aNode, aSelObj);
        }

        /// <summary>
        /// A template node gets its picture from its object with ".png" appended. Any other node,
        /// such as the root or a group, is walked recursively, so every template picture below it
        /// is refreshed.
        /// </summary>
        private void SetNodeImage(AlfaExplNode aNode) {
            AEMF_EventTemplate anObj = aNode.Tag as AEMF_EventTemplate;
            if (anObj != null) {
                aNode.Picture = ExpandUtils.GetObjectExplNodePicture(anObj) + ".png";
            } else {
                foreach (AlfaExplNode child in aNode.Nodes) {
                    SetNodeImage(child);
                }
            }
        }

        /// <summary>
        /// Walks backwards so that removing a node does not shift the nodes still to be checked.
        /// Example: with groups at 0, 1 and 2, removing 2 leaves 0 and 1 in place.
        /// </summary>
        private void RemoveEmptyGroups() {
            if (root == null) return;

            for (int i = root.Nodes.Count - 1; i >= 0; i--) {
                AlfaExplNode anode = root.Nodes[i];
                if (GROUP.Equals(anode.Tag)) {
                    if (anode.Nodes == null || anode.Nodes.Count == 0) anode.Remove();
                }
            }
        }

        /// <summary>
        /// The file name is built from the node caption with a time added, made valid, and placed
        /// in the temporary folder. It is registered in TmpFiles and returned through ev.Result
        /// before anything is written.
        /// </summary>
        private void CmSaveAs(PresentationEvent ev) {
            state.Clear();

            AlfaXmlWriter writer = null;
            try {
                AlfaExplNode aNode = SelectedNode;

                String fileName = Utils.CreateFileNameWithTime(aNode.Text, "xml");
                fileName = Utils.ToValidFileName(fileName);
                fileName = Path.Combine(AlfaRunTimeEnv.TmpPhysicalPath, fileName);
                TmpFiles.Add(fileName);
                ev.Result = fileName;

                writer = new AlfaXmlWriter(fileName, Encoding.UTF8);

                writer.WriteStartDocument();

                writer.WriteStartElement("AlfaEventManager");

                // Uses the same element layout as CmCopyEventTemplate, so a saved file can be read
                // back by MergeFromFile.
                if (aNode == root) {
                    for (int i = 0; i < ms.EventManager.EventTemplates.Count; i++) {
                        ms.EventManager.EventTemplates[i].WriteXml(writer);
                    }
                } else if (GROUP.Equals(aNode.Tag)) {
                    for (int i = 0; i < aNode.Nodes.Count; i++) {
                        ((IAlfaXmlSerializable)(aNode.Nodes[i].Tag)).WriteXml(writer);
                    }
                } else {
                    IAlfaXmlSerializable obj = aNode.Tag as IAlfaXmlSerializable;
                    if (obj != null) obj.WriteXml(writer);
                }
                writer.WriteEndElement();
                writer.WriteEndDocument();
            } catch (Exception ee) {
                if (!(ee is AlfaSolutionException)) ee = new AlfaSolutionException(ee);
                state.SetError(ee);
            } finally {
                if (writer != null) writer.Close();
            }
        }

        /// <summary>
        /// Replace mode: passes true as the substitute flag to the merge manager.
        /// </summary>
        public void CmReadFromFile(PresentationEvent ev, Stream stream) {
            MergeFromFile(ev, stream, true);
        }

        /// <summary>
        /// Merge mode: passes false, so the merge manager combines the file with the existing
        /// templates.
        /// </summary>
        public void CmMergeFromFile(PresentationEvent ev, Stream stream) {
            MergeFromFile(ev, stream, false);
        }

        /// <summary>
        /// Only the ADIF import, ADIF export and workflow element names produce templates here. If
        /// none are found, an exception is thrown to the caller before anything is merged.
        /// </summary>
        private void MergeFromFile(PresentationEvent ev, Stream stream, bool bSubstitute) {
            AEMF_EventTemplateArray anArray = new AEMF_EventTemplateArray();
            XmlTextReader reader = null;
            try {
                reader = new XmlTextReader(new StreamReader(stream, Encoding.UTF8));
                reader.XmlResolver = null;

                while (reader.Read()) {
                    if (reader.NodeType == XmlNodeType.Element) {
                        switch (reader.Name) {
                            case "AdifImportEventTemplate":
                                AEMF_AdifImportEventTemplate import = new AEMF_AdifImportEventTemplate();
                                import.ReadXml(reader);
                                anArray.Add(import);
                                break;
                            case "AdifExportEventTemplate":
                                AEMF_AdifExportEventTemplate export = new AEMF_AdifExportEventTemplate();
                                export.ReadXml(reader);
                                anArray.Add(export);
                                break;
                            case "WorkflowEventTemplate":
                                AEMF_WorkflowEventTemplate workflow = new AEMF_WorkflowEventTemplate();
                                workflow.ReadXml(reader);
                                anArray.Add(workflow);
                                break;
                            default:
                                break;
                        }
                    }
                }
            } finally {
                if (reader != null) reader.Close();
            }

            if (anArray.Count == 0) {
                throw new Exception(Tr.Translate("No event templates have been found."));
            }

            // The merge manager applies the templates with the substitute flag and design mode,
            // after which the whole tree is rebuilt with no selection.
            AlfaMMDesignManager anMgr = new AlfaMMDesignManager(ms);
            anMgr.MergeAEMFEventTemplates(anArray, bSubstitute, IsDesignMode, null);

            SetChanges(null);
            CreateEventTemplateTree(null);
        }

        /// <summary>
        /// Same as the internal CreateEventNode overload, except that the selection goes through
        /// SelectNode, and the node is not returned.
        /// </summary>
        private void CreateEventTemplateNode(AlfaExplNode aParentNode, AEMF_EventTemplate anObj, object aSelObj) {
            AlfaExplNode node = aParentNode.CreateNode(anObj.Name) as AlfaExplNode;
            node.Tag = anObj;
            node.HasMenu = true;
            SetNodeImage(node);
            if (anObj == aSelObj) {
                SelectNode(node);
                node.IsExpanded = true;
            }
        }

        /// <summary>
        /// The new template gets a unique name and takes the group of a selected group node. It
        /// becomes Public in design light mode. SetChanges stamps it before it is added, and the
        /// new node becomes the selection.
        /// </summary>
        internal void CmCreateWorkflowEventTemplate(PresentationEvent ev) {
            try {
                AEMF_EventTemplate anObj = new AEMF_WorkflowEventTemplate();
                anObj.Name = eventMan.EventTemplates.GetUniqueName("WorkflowEvent");

                AlfaExplNode aNode = SelectedNode;
                if (aNode.Tag is string && GROUP.Equals(aNode.Tag)) {
                    anObj.Group = aNode.Text;
                }

                if (IsDesignLightMode) {
                    anObj.Accessibility = AlfaAccessibility.Public;
                }

                SetChanges(anObj);

                ms.EventManager.EventTemplates.Add(anObj);
                CreateEventNode(anObj, anObj);
                PrepareTreeUpdate(aNode, anObj);
            } catch (Exception ee) {
                state.SetError(ee);
            }
        }

        /// <summary>
        /// Same steps as the workflow command, for an ADIF import template.
        /// </summary>
        internal void CmCreateAdifImportEventTemplate(PresentationEvent ev) {
            try {
                AEMF_EventTemplate anObj = new AEMF_AdifImportEventTemplate();
                anObj.Name = eventMan.EventTemplates.GetUniqueName("ADIFImportEvent");

                AlfaExplNode aNode = SelectedNode;
                if (aNode.Tag is string && GROUP.Equals(aNode.Tag)) {
                    anObj.Group = aNode.Text;
                }

                if (IsDesignLightMode) {
                    anObj.Accessibility = AlfaAccessibility.Public;
                }

                SetChanges(anObj);

                ms.EventManager.EventTemplates.Add(anObj);
                CreateEventNode(anObj, anObj);
                PrepareTreeUpdate(aNode, anObj);
            } catch (Exception ee) {
                state.SetError(ee);
            }
        }

        /// <summary>
        /// Same steps as the workflow command, for an ADIF export template.
        /// </summary>
        internal void CmCreateAdifExportEventTemplate(PresentationEvent ev) {
            try {
                AEMF_EventTemplate anObj = new AEMF_AdifExportEventTemplate();
                anObj.Name = eventMan.EventTemplates.GetUniqueName("ADIFExportEvent");

                AlfaExplNode aNode = SelectedNode;
                if (aNode.Tag is string && GROUP.Equals(aNode.Tag)) {
                    anObj.Group = aNode.Text;
                }

                if (IsDesignLightMode) {
                    anObj.Accessibility = AlfaAccessibility.Public;
                }

                SetChanges(anObj);

                ms.EventManager.EventTemplates.Add(anObj);
                CreateEventNode(anObj, anObj);
                PrepareTreeUpdate(aNode, anObj);
            } catch (Exception ee) {
                state.SetError(ee);
            }
        }

        /// <summary>
        /// Same steps as the workflow command, for a REST call template.
        /// </summary>
        private void CmCreateRestEventTemplate(PresentationEvent ev) {
            try {
                AEMF_RESTCallEventTemplate anObj = new AEMF_RESTCallEventTemplate();
                anObj.Name = eventMan.EventTemplates.GetUniqueName("REST_API_CALL");

                AlfaExplNode aNode = SelectedNode;
                if (aNode.Tag is string && GROUP.Equals(aNode.Tag)) {
                    anObj.Group = aNode.Text;
                }

                if (IsDesignLightMode) {
                    anObj.Accessibility = AlfaAccessibility.Public;
                }

                SetChanges(anObj);

                ms.EventManager.EventTemplates.Add(anObj);
                CreateEventNode(anObj, anObj);
                PrepareTreeUpdate(aNode, anObj);
            } catch (Exception ee) {
                state.SetError(ee);
            }
        }

        /// <summary>
        /// The index comes from the "__protoIndex__" attribute. A missing or invalid index, or one
        /// outside the list, returns quietly. Example: with two prototypes, index 2 fails the Count
        /// check.
        /// </summary>
        private void CmCreateEventTemplateFromPrototype(PresentationEvent ev) {
            try {
                int protoInd = -1;
                string pi = ev.XmlAttributes["__protoIndex__"];
                if (!int.TryParse(pi, out protoInd)) protoInd = -1;
                AEMF_EventTemplate proto = null;
                if (prototypes != null && prototypes.Count > 0 && prototypes.Count > protoInd && protoInd >= 0)
                    proto = prototypes[protoInd];
                if (proto == null) return;

                // A template of the prototype's element type is created and filled from the
                // prototype. The unique name is then derived from the prototype's name.
                AEMF_EventTemplate anObj = EventManager.CreateTemplate(proto.XmlElementTag);
                XmlSerializableUtils.Copy(proto, proto.XmlElementTag, anObj);
                anObj.Name = eventMan.EventTemplates.GetUniqueName(anObj.Name);

                AlfaExplNode aNode = SelectedNode;
                if (aNode.Tag is string && GROUP.Equals(aNode.Tag)) {
                    anObj.Group = aNode.Text;
                }

                SetChanges(anObj);

                eventMan.EventTemplates.Add(anObj);
                CreateEventNode(anObj, anObj);
                this.PrepareTreeUpdate(aNode, anObj);
            } catch (Exception ee) {
                state.SetError(ee);
            }
        }

        /// <summary>
        /// Same steps as the workflow command, for a task template.
        /// </summary>
        private void CmCreateTaskEventTemplate(PresentationEvent ev) {
            try {
                AEMF_TaskEventTemplate anEvent = new AEMF_TaskEventTemplate();
                anEvent.Name = eventMan.EventTemplates.GetUniqueName("Task");

                AlfaExplNode aNode = SelectedNode;
                if (aNode.Tag is string && GROUP.Equals(aNode.Tag)) {
                    anEvent.Group = aNode.Text;
                }

                if (IsDesignLightMode) {
                    anEvent.Accessibility = AlfaAccessibility.Public;
                }

                SetChanges(anEvent);

                ms.EventManager.EventTemplates.Add(anEvent);
                CreateEventNode(anEvent, anEvent);
                PrepareTreeUpdate(aNode, anEvent);
            } catch (Exception ee) {
                state.SetError(ee);
            }
        }

        /// <summary>
        /// On a template node only that template changes. On the root every template changes,
        /// except private ones while design light mode is on. Each path saves to the database at
        /// once, and change tracking is saved afterwards.
        /// </summary>
        private void CmSetStateToActive(PresentationEvent ev) {
            try {
                if (SelectedNode.Tag is AEMF_EventTemplate) {
                    var etObj = (AEMF_EventTemplate)SelectedNode.Tag;

                    etObj.State = DefStates.Active;
                    etObj.Changed = true;
                    eventMan.SaveIntoDatabase();
                } else if (SelectedNode == root) {

                    for (int i = 0; i < eventMan.EventTemplates.Count; i++) {
                        if (AlfaDesignLightInfoUtiliies.IsPrivate(eventMan.EventTemplates[i]) && IsDesignLightMode) continue;

                        eventMan.EventTemplates[i].State = DefStates.Active;
                        eventMan.EventTemplates[i].Changed = true;
                    }
                    eventMan.SaveIntoDatabase();
                }
                SetNodeImage(SelectedNode);

                AlfaMMChangesTracker.SaveMMChangesTracking();

                this.PrepareTreeUpdate(root, SelectedNode.Tag);
            } catch (Exception ee) {
                state.SetError(ee);
            }
        }

        /// <summary>
        /// Outside design light mode this always returns true. In design light mode a selected
        /// template must not be private and must match the licensed workspaces.
        /// </summary>
        internal bool CanChangeState() {
            if (IsDesignLightMode) {
                AEMF_EventTemplate templ = SelectedNode.Tag as AEMF_EventTemplate;
                if (templ != null) {
                    return !AlfaDesignLightInfoUtiliies.IsPrivate(templ) && ms.LicenseManager.IsMatchWorkspaces_Design(templ);
                }
            }
            return true;
        }

        /// <summary>
        /// Same flow as CmSetStateToActive, setting Plan.
        /// </summary>
        private void CmSetStateToPlan(PresentationEvent ev) {
            try {
                if (SelectedNode.Tag is AEMF_EventTemplate) {
                    var etObj = (AEMF_EventTemplate)SelectedNode.Tag;

                    etObj.State = DefStates.Plan;
                    etObj.Changed = true;
                    eventMan.SaveIntoDatabase();
                } else if (SelectedNode == root) {

                    for (int i = 0; i < eventMan.EventTemplates.Count; i++) {
                        if (AlfaDesignLightInfoUtiliies.IsPrivate(eventMan.EventTemplates[i]) && IsDesignLightMode) continue;

                        eventMan.EventTemplates[i].State = DefStates.Plan;
                        eventMan.EventTemplates[i].Changed = true;
                    }
                    eventMan.SaveIntoDatabase();
                }
                SetNodeImage(SelectedNode);

                AlfaMMChangesTracker.SaveMMChangesTracking();

                this.PrepareTreeUpdate(root, SelectedNode.Tag);
            } catch (Exception ee) {
                state.SetError(ee);
            }
        }

        /// <summary>
        /// Same flow as CmSetStateToActive, setting Retired.
        /// </summary>
        private void CmSetStateToRetired(PresentationEvent ev) {
            try {
                if (SelectedNode.Tag is AEMF_EventTemplate) {
                    var etObj = (AEMF_EventTemplate)SelectedNode.Tag;

                    etObj.State = DefStates.Retired;
                    etObj.Changed = true;
                    eventMan.SaveIntoDatabase();
                } else if (SelectedNode == root) {

                    for (int i = 0; i < eventMan.EventTemplates.Count; i++) {
                        if (AlfaDesignLightInfoUtiliies.IsPrivate(eventMan.EventTemplates[i]) && IsDesignLightMode) continue;

                        eventMan.EventTemplates[i].State = DefStates.Retired;
                        eventMan.EventTemplates[i].Changed = true;
                    }
                    eventMan.SaveIntoDatabase();
                }
                SetNodeImage(SelectedNode);

                AlfaMMChangesTracker.SaveMMChangesTracking();

                this.PrepareTreeUpdate(root, SelectedNode.Tag);
            } catch (Exception ee) {
                state.SetError(ee);
            }
        }

        internal void CmNewBundleGroup(PresentationEvent ev) {
            this.anResourceBundleDesign.CmNewBundleGroup(ev);
            PrepareTreeUpdateResBundle();
        }

        protected override void CmStartAssistant(PresentationEvent ev) {
            anResourceBundleDesign.UpdateAfterAssistantLaunch(ev);
            PrepareTreeUpdateResBundle();
        }

        /// <summary>
        /// Refreshes from the parent of the current selection, keeping the selected object
        /// selected.
        /// </summary>
        private void PrepareTreeUpdateResBundle() {
            PrepareTreeUpdate(SelectedNode.Parent as AlfaExplNode, SelectedNode.Tag);
        }

        /// <summary>
        /// Runs the query of the report named by the REST template, turns the rows into JSON
        /// objects and empties out nested empty objects. The result, a whole list or only its first
        /// item when IsList is false, is shown as an info message.
        /// </summary>
        private void CmGenerateJsonRequest(PresentationEvent ev) {
            state.Clear();

            if (SelectedNode == null) return;

            try {
                AEMF_RESTCallEventTemplate requestEvent = SelectedNode.Tag as AEMF_RESTCallEventTemplate;

                AlfaReport report = ms.ReportManager.GetReport(requestEvent.Report);
                if (report == null) {
                    throw new AlfaSolutionException(string.Format(Tr.Translate("An attempt to fetch a non-existent report was made."), requestEvent.Report));
                }

                GeneralQueryExecutor gqe = new GeneralQueryExecutor(ms, AlfaDbRestrictedUserType.Undefined, null);
                AlfaDataSet dsObjs = gqe.ExecuteQuery(report.Query, "", AlfaReference.Empty, AlfaReference.Empty);
                List<JsonGenericObject> joList = JsonGenericUtils.WriteGenericDataSet(dsObjs);

                joList.ForEach(item => {
                    SetNullValues(item);
                });

                string aout;
                if (requestEvent.IsList) {
                    aout = JsonUtils.SerializeObject(joList, false, false);
                } else {
                    aout = JsonUtils.SerializeObject(joList[0], false, false);
                }

                this.state.InfoMessage = aout;

            } catch (Exception ex) {
                state.SetError(ex);
            }
        }

        /// <summary>
        /// The keys are copied first because values are assigned while looping. Empty nested
        /// objects become null, and other nested objects are handled recursively. Example:
        /// {"a":{},"b":{"c":{}}} becomes {"a":null,"b":{"c":null}}.
        /// </summary>
        private void SetNullValues(JsonGenericObject jgObject) {
            List<string> keySet = new List<string>(jgObject.Keys);
            for (int i = 0; i < keySet.Count; i++) {
                string key = keySet[i];
                object cvObj = jgObject[key];
                var joCellVal = cvObj as JsonGenericObject;
                if (joCellVal != null && joCellVal.Count == 0) {
                    jgObject[key] = null;
                }
                if (cvObj != null) {
                    var joArray = cvObj as JsonGenericObject;
                    if (joArray != null) {
                        SetNullValues(joArray);
                    }
                }
            }
        }

        private AlfaExplNode FindNodeByTag(object aTag) {
            return this.FindNodeByTag(root.Nodes, aTag);
        }

        /// <summary>
        /// Depth-first search by reference equality of Tag, returning the first match.
        /// </summary>
        private AlfaExplNode FindNodeByTag(AlfaExplNodeArray nodes, object aTag) {
            for (int i = 0; i < nodes.Count; i++) {
                AlfaExplNode n = nodes[i];
                if (n.Tag == aTag) return n;
                else if (n.Nodes != null && n.Nodes.Count > 0) {
                    AlfaExplNode subNode = this.FindNodeByTag(n.Nodes, aTag);
                    if (subNode != null) return subNode;
                }
            }
            return null;
        }

        /// <summary>
        /// Chooses the confirmation text for a command and returns an empty string when none
        /// applies. Paste on the root merges, and paste elsewhere replaces. Delete and cut look up
        /// the object's usage. The three state commands prompt only when the expand manager holds
        /// unsaved changes.
        /// </summary>
        public override string GetCommandPrompt(String aCmd) {
            AlfaExplNode aNode = SelectedNode;
            if (aNode == null || aNode.Tag == null) return "";

            string prompt = "";
            if (aCmd == "CmReadFromFile") {
                prompt = Tr.Translate("Are you sure that you want to replace the event templates?");
            } else if (aCmd == "CmMergeFromFile" || (aCmd == "CmPaste" && (aNode == root))) {
                prompt = Tr.Translate("Are you sure that you want to merge the event templates?");
            } else if (aCmd == "CmPaste") {
                prompt = Tr.Translate("Would you like to replace the selected object definition?");
            } else if (aCmd == "CmDelete" || aCmd == "CmCut") {
                prompt = Tr.Translate("Are you sure that you want to delete the selected object?");
                if (aNode.Tag is IDefAttributes) {
                    AlfaDataSet ds = new AlfaMMAnalyzer(ms).GetObjectUsage(aNode.Tag as IDefAttributes);
                    if (ds != null && ds.Count > 0) {
                        prompt = Tr.Translate("This object is still referenced in other configuration objects. Deleting it might result in an inconsistent configuration. Do you want to proceed?");
                    } else {
                        prompt = Tr.Translate("This object might be referenced in other configuration objects. Do you want to proceed?");
                    }
                }
            } else if (ms.ExpandManager.Changed) {
                if (aCmd == "CmSetStateToPlan" || aCmd == "CmSetStateToActive" || aCmd == "CmSetStateToRetired") {
                    prompt = Tr.Translate("The operation cannot be executed because changes to the meta-model have not been saved.  Save changes and continue with the execution of the operation?");
                }
            }

            return prompt;
        }
    }
}
