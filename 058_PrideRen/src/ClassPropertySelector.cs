/*
 * Shows a tree of classes and their properties and lets the user collect chosen properties into a
 * dataset, with a toolbar for removing and reordering them. Both the selector and the dialog that
 * opens it work on a ClassPropertySelectorData object stored in the view activator's Globals under
 * GlobVarTag. The constructor builds the tree and toolbar from that object. ExecuteEvent resets
 * the Response, routes each event to a handler, and maps command names to private methods by
 * reflection through EventType. Handlers that change something set the event type to
 * ClassPropSelector_Cmd, and only then is the Response passed back in ev.Arg.
 */
using PrideRen.Expand;

namespace PrideRen
{
    using QuanoLix;
    using AlfaCore;
    using ObdaLix;
    using PrideRen;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Security.Cryptography;

    public class ClassPropertySelector : AlfaPresentationObject
    {
    
        // Members 
        public const string EventXmlAttributeName = "cmd";
        private AlfaExplorer propsExplorer;
        private SelectedQueryPropsDataset presProps;
        /// <summary>
        /// Prefix on the text of nodes that can still be added. RescanPropExplorer strips every
        /// occurrence of it and then re-adds one, so it must not appear in real property names.
        /// </summary>
        private string menuMark = "[+] ";
        private ClassPropertySelectorData selectorData;
        /// <summary>
        /// Value-type result of the current event. Handlers change its fields in place, and
        /// ExecuteEvent recreates it on every call.
        /// </summary>
        private Response response;
        /// <summary>
        /// Holds the tree's scroll offset from the last event whose "scrolltop" attribute parsed as
        /// an integer.
        /// </summary>
        private int lastTreeScroll;
        /// <summary>
        /// Result handed to the caller in ev.Arg. Because it is a struct, ev.Arg receives a boxed
        /// copy, so later changes to the field do not reach a caller that already holds it.
        /// </summary>
        public struct Response
        {
            private bool bEnableDatasetToolbar;
            private bool bRebuildPropTree;
            private bool bUpdateDataset;
            private PrideRen.Expand.WebDesignerMenu menu;
            private ClassPropertySelector selector;
            private List<AlfaExplNode> nodesToRebuild;
            public bool UpdateDataset
            {
                get { return bUpdateDataset; }
                set { bUpdateDataset = value; }
            }
            public bool EnableDatasetToolbar
            {
                get { return bEnableDatasetToolbar; }
                set { bEnableDatasetToolbar = value; }
            }
            public ClassPropertySelector Selector
            {
                get { return selector; }
            }
            public PrideRen.Expand.WebDesignerMenu Menu
            {
                get { return menu; }
                set { menu = value; }
            }
            public List<AlfaExplNode> NodesToRebuild
            {
                get { return nodesToRebuild; }
                set { nodesToRebuild = value; }
            }

            public bool RebuildPropTree { get => bRebuildPropTree; set => bRebuildPropTree = value; }

            /// <summary>
            /// A default struct would leave nodesToRebuild null. Create gives an empty list and all
            /// flags false, so callers can enumerate NodesToRebuild without a null check.
            /// </summary>
            internal static Response Create(ClassPropertySelector aSelector)
            {
                return new Response()
                {
                    nodesToRebuild = new List<AlfaExplNode>(),
                    selector = aSelector,
                    bEnableDatasetToolbar = false,
                    bUpdateDataset = false,
                    bRebuildPropTree = false,
                    menu = null
                };
            }
        }

        /// <summary>
        /// Order matters here. The explorer and dataset must exist before SetChildObjIds.
        /// selectorData must be read from Globals before BuildPropsExplorer, which enumerates its
        /// Classes. A missing Globals entry casts to null, and the build then throws.
        /// </summary>
        public ClassPropertySelector(AlfaView aView, AlfaControl aControl)
        : base(aView, aControl)
        {
            bHandleAfterEditEvent = true;
            propsExplorer = new AlfaExplorer(ModelSource);
            presProps = new SelectedQueryPropsDataset(this, "_selprop");
            SetChildObjIds(this.id);
            ClassPropertySelectorData aSelectorData = (ClassPropertySelectorData)(aView.Activator.Globals[ClassPropertySelectorData.GlobVarTag]);
            selectorData = aSelectorData;
            BuildPropsExplorer();
            CreatePropDsToolbar();
        }

        public AlfaExplorer PropsExplorer
        {
            get { return this.propsExplorer; }
        }

        public AlfaPresentationDataSet PropsDataset
        {
            get { return this.presProps; }
        }

        public int LastTreeScroll
        {
            get { return this.lastTreeScroll; }
        }

        /// <summary>
        /// Keeps the dataset id derived from the selector id: id "sel1" gives the dataset
        /// "sel1_selprop".
        /// </summary>
        public override void SetId(string anId)
        {
            base.SetId(anId);
            SetChildObjIds(this.id);
        }

        private void SetChildObjIds(string anId)
        {
            presProps.SetId(anId + "_selprop");
        }

        /// <summary>
        /// Lists the selector first and then its dataset, in the same order TraverseChildObjects
        /// yields them.
        /// </summary>
        public override void GetChildObjects(PresentationObjectArray anArray)
        {
            anArray.Add(this);
            anArray.Add(this.presProps);
        }

        public override IEnumerable<IPresentationObject> TraverseChildObjects()
        {
            yield return this;
            yield return this.presProps;
        }

        /// <summary>
        /// Discards every node and rebuilds from the current Classes. It replaces the pending
        /// Response with a fresh one that asks for a full tree rebuild.
        /// </summary>
        public void RebuildPropsExplorer()
        {
            propsExplorer.rootNode.Clear();
            BuildPropsExplorer();
            Response rsp = ClassPropertySelector.Response.Create(this);
            rsp.RebuildPropTree = true;
            response = rsp;
        }

        /// <summary>
        /// Creates one top-level node per Classes entry, in the SortedList's key order. The key
        /// becomes the node text and the AlfaClass becomes its tag. When there is exactly one
        /// class, that node is expanded.
        /// </summary>
        private void BuildPropsExplorer()
        {
            IDictionaryEnumerator de = selectorData.Classes.GetEnumerator();
            while (de.MoveNext())
            {
                AlfaExplNode newNode = this.propsExplorer.RootNode.CreateNode((string)de.Key) as AlfaExplNode;
                newNode.Tag = (AlfaClass)de.Value;
                AlfaPresentationAQLBuilder.SetPropertyTreeNodeImage(newNode);
                BuildChildren(newNode);
            }
            if (((AlfaExplNode)this.propsExplorer.RootNode).HasSubNodes && ((AlfaExplNode)this.propsExplorer.RootNode).Nodes.Count == 1)
            {
                ((AlfaExplNode)this.propsExplorer.RootNode).Nodes[0].IsExpanded = true;
            }
        }

        /// <summary>
        /// Only class nodes get children. Either the filter supplies the whole list, or the class's
        /// sorted global properties are shown, filtered through CanShow, followed by the filter's
        /// additional entries.
        /// </summary>
        private void BuildChildren(AlfaExplNode aParNode)
        {
            if (aParNode.Tag is AlfaClass)
            {
                AlfaClass cl = (AlfaClass)aParNode.Tag;
                AlfaPropertyArray props = new AlfaPropertyArray(cl.GlobalProperties);
                props.Sort();
                if (cl.HasMandates) 
                {
                    // Inserting MANDATEMASK and then REFSTR at index 0 gives the order REFSTR,
                    // MANDATEMASK, then the sorted properties.
                    props.Insert(0, cl.GetProperty("MANDATEMASK"));
                }
                props.Insert(0, cl.GetProperty("REFSTR"));
                string qryClassAlias = "";
                // A key that differs from the class name acts as an alias: key "Buyer" on class
                // "Person" gives qryClassAlias "Buyer", while key "Person" leaves it empty.
                if (aParNode.Text != cl.Name)
                {
                    qryClassAlias = aParNode.Text;
                }
                AlfaPropPickerFilter filter = selectorData.Filter;
                if (filter.CanProvideProperetiesList)
                {
                    // On this path the filter's keys are used directly as node texts, and the
                    // sorted props list is not used.
                    foreach(KeyValuePair<string, AlfaQueryProperty> item in filter.GetEligibleClassProperties(this.ms, cl, qryClassAlias))
                    {
                        this.CreatePropertyNode(item.Key, aParNode, item.Value);
                    }
                   
                }
                else
                {
                    for (int i = 0; i < props.Count; i++)
                    {
                        AlfaProperty p = props[i];
                        // Non-reference properties are always candidates; reference properties
                        // only when HasRefSupport is set.
                        if ((p.Type != AlfaValueType.Reference) || (p.HasRefSupport))
                        {
                            AlfaQueryProperty propertyToShow = new AlfaQueryProperty(cl.Name, p.Name);
                            propertyToShow.ClassAlias = qryClassAlias;

                            if (filter.CanShow(ms, propertyToShow))
                            {
                                // Node text is the name plus the type, for example "Code
                                // (String)".
                                this.CreatePropertyNode(p.Name + " (" + p.Type.ToString() + ")", aParNode, propertyToShow);
                            }
                            
                        }
                    }
                    // Additional entries are appended after the regular properties and do not go
                    // through CanShow.
                    AlfaQueryPropArray additionalEntries = this.selectorData.Filter.GetAdditionalEntries(this.ms, cl, qryClassAlias, null);
                    for (int k = 0; k < additionalEntries.Count; k++)
                    {
                        AlfaQueryProperty item = additionalEntries[k];
                        this.CreatePropertyNode(item.Name + " (" + item.Type + ")", aParNode, item);
                    }

                }
                
            }
        }

        /// <summary>
        /// Comment keeps the unmarked text. The tag and HasMenu are both derived from the same
        /// query property, so the menu prefix and the flag agree when the node is created.
        /// </summary>
        private AlfaExplNode CreatePropertyNode(String aNodeText, AlfaExplNode aParNode, AlfaCore.AlfaQueryProperty qp)
        {
            string mark = NodeHasMenu(qp) ? menuMark : "";
            AlfaExplNode newNode = aParNode.CreateNode(mark + aNodeText) as AlfaExplNode;
            newNode.Comment = aNodeText;
            newNode.Tag = qp;
            newNode.HasMenu = NodeHasMenu(newNode.Tag);
            AlfaPresentationAQLBuilder.SetPropertyTreeNodeImage(newNode);
            return newNode;
        }

        // Static methods
        public static bool IsSelectorEvent(PresentationEvent ev)
        {
            // True for events raised by a selector, or by a SelectedQueryPropsDataset whose parent
            // is a selector. ExecuteEvent sets Sender to this, so handled events keep matching.
            return
                (ev.Sender is ClassPropertySelector)
            || (
                    ev.Sender is SelectedQueryPropsDataset
                && ((SelectedQueryPropsDataset)ev.Sender).ParentObject is ClassPropertySelector
                );
        }

        public override void ExecuteEvent(PresentationEvent ev)
        {
            response = ClassPropertySelector.Response.Create(this);
            // A missing or non-numeric value leaves lastTreeScroll unchanged.
            string smtop = ev.XmlAttributes["scrolltop"];
            int scrollTop;
            if (int.TryParse(smtop, out scrollTop))
            {
                lastTreeScroll = scrollTop;
            }
            switch (ev.Type)
            {
                case PresentationEventType.Explorer_SelectNode:
                    OnSelectTreeNode(ev);
                    break;
                case PresentationEventType.Explorer_ExpandNode:
                    ToggleTreeNode(ev, true);
                    break;
                case PresentationEventType.Explorer_CollapseNode:
                    ToggleTreeNode(ev, false);
                    break;
                case PresentationEventType.Explorer_GetCntxMenu:
                    OnGetTreeContextMenu(ev);
                    break;
                case PresentationEventType.Explorer_MenuCmd:
                    ExecuteCommand(ev);
                    break;
              
                // Runs any command and then forces ClassPropSelector_Cmd, so a Response is
                // attached even if no command matched.
                case PresentationEventType.Editor_Close:
                    ExecuteCommand(ev);
                    ev.Type = PresentationEventType.ClassPropSelector_Cmd;
                    break;

                case PresentationEventType.Message_Close:

                    break;
                // Toolbar clicks and other unlisted types are resolved through ExecuteCommand by
                // command or button name.
                default:
                    ExecuteCommand(ev);
                    break;
            }
            if (ev.ActionInfo != null)
            {
                ev.ActionInfo.RescanAfterExecution = false;
            }
            ev.Sender = this;
            // Only handlers that changed something set this type; other events carry no Response.
            if (ev.Type == PresentationEventType.ClassPropSelector_Cmd)
            {
                ev.Arg = response;
            }
        }

        /// <summary>
        /// Button names are EventType names. Names that fail to parse leave Unknown, so the button
        /// stays enabled.
        /// </summary>
        public override bool IsButtonEnabled(QuanoLix.AlfaButton aBtn) 
        {
            bool bFlag = true; EventType anEventType = EventType.Unknown;
            Enum.TryParse<EventType>(aBtn.Name, out anEventType);
            
            switch (anEventType)
            {
                case EventType.OnDelete:
                    bFlag = presProps.IsDeleteButtonEnabled();
                    break;
                case EventType.OnMoveDown:
                    bFlag = presProps.IsMoveDownButtonEnabled();
                    break;
                case EventType.OnMoveUp:
                    bFlag = presProps.IsMoveUpButtonEnabled();
                    break;

            }
            return bFlag;
        }
        /// <summary>
        /// Assumes a node is already selected. The single item's command "OnAdd" matches
        /// EventType.OnAdd and the private method of that name, which ExecuteCommand calls.
        /// </summary>
        private void OnGetTreeContextMenu(PresentationEvent ev)
        {
            if (NodeHasMenu(propsExplorer.SelectedNode.Tag))
            {
                ev.Type = PresentationEventType.ClassPropSelector_Cmd;
                response.Menu = new PrideRen.Expand.WebDesignerMenu();
                response.Menu.AddItem(Tr.Translate("Add to Selection"), "OnAdd");
            }
        }

        private void OnSelectTreeNode(PresentationEvent ev)
        {
            // ev.Arg carries the node id. A class node sets SelectedExplorerProp to null, so
            // GetSelection cannot fall back to a class.
            String nodeId = (String)ev.Arg;
            AlfaExplNode selNode = ((AlfaExplNode)this.propsExplorer.RootNode).FindNodeById(nodeId);
            this.propsExplorer.SelectedNode = selNode;
            selectorData.SelectedExplorerProp = selNode.Tag is AlfaQueryProperty ? selNode.Tag as AlfaQueryProperty : null;
        }

        private void ToggleTreeNode(PresentationEvent ev, bool bExpand)
        {
            String nodeId = (String)ev.Arg;
            AlfaExplNode selNode = ((AlfaExplNode)this.propsExplorer.RootNode).FindNodeById(nodeId);
            selNode.IsExpanded = bExpand;
        }

        /// <summary>
        /// The name comes from the "cmd" attribute first, then from a button on the selector's
        /// toolbar, then from the dataset toolbar. The name must be a defined EventType that has an
        /// instance method of the same name taking one PresentationEvent; otherwise nothing
        /// happens.
        /// </summary>
        private void ExecuteCommand(PresentationEvent ev)
        {
            string aCmd = ev.XmlAttributes[ClassPropertySelector.EventXmlAttributeName];
            
            if (string.IsNullOrEmpty(aCmd))
            {
                QuanoLix.AlfaButton aButton = this.rootButton.FindButtonById(ev.ButtonId);
                if (aButton == null)
                {
                    aButton = this.presProps.ToolbarRoot.FindButtonById(ev.ButtonId);
                }
                if (aButton != null)
                {
                    aCmd = aButton.Name;
                }
            }
            System.Reflection.MethodInfo method = null;
            EventType aCmdType;
            // Enum.TryParse also accepts numeric strings. IsDefined rejects values such as "7",
            // which parse but name no member.
            if (Enum.TryParse<EventType>(aCmd, out aCmdType)
                && aCmdType != EventType.Unknown
                && Enum.IsDefined(typeof(EventType), aCmdType))
            {
                method = this.GetType().GetMethod(aCmdType.ToString(), System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, new Type[] { typeof(PresentationEvent) }, null);
            }
            if (method != null)
            {
                object[] paramsArray = new object[1];
                paramsArray[0] = ev;
                method.Invoke(this, paramsArray);
            }
        }
        /// <summary>
        /// Buttons are named after EventType members so that ExecuteCommand and IsButtonEnabled can
        /// map clicks back to them.
        /// </summary>
        private void CreatePropDsToolbar()
        {
            int imgIndex = 0;
            presProps.CreateToolbarButton(EventType.OnDelete.ToString(), SelectedQueryPropsDataset.DeleteBtnPicture, Tr.Translate("Remove Property"), ref imgIndex);
            presProps.CreateToolbarButton(EventType.OnMoveUp.ToString(), SelectedQueryPropsDataset.MoveUpBtnPicture, Tr.Translate("Move Up"), ref imgIndex);
            presProps.CreateToolbarButton(EventType.OnMoveDown.ToString(), SelectedQueryPropsDataset.MoveDownBtnPicture, Tr.Translate("Move Down"), ref imgIndex);
            
        }
        /// <summary>
        /// The dataset is created on the first add. Because NodeHasMenu depends on the dataset's
        /// contents, every node's menu state is rescanned after the row is added.
        /// </summary>
        private void OnAdd(PresentationEvent ev)
        {
            AlfaQueryProperty qp = propsExplorer.SelectedNode.Tag as AlfaQueryProperty;
            if ((presProps.DataSet == null) || (presProps.DataSet.Columns.Count == 0))
            {
                CreatePropDataset();
            }
            AddPropDsRow(qp);
            response.NodesToRebuild = RescanPropExplorer();
            response.UpdateDataset = true;
            ev.Type = PresentationEventType.ClassPropSelector_Cmd;
        }
        /// <summary>
        /// Removing a row can give nodes their menu back, so the tree is rescanned as it is after
        /// OnAdd.
        /// </summary>
        private void OnDelete(PresentationEvent ev)
        {
            this.presProps.DeleteRow();
            response.NodesToRebuild = RescanPropExplorer();
            response.UpdateDataset = true;
            ev.Type = PresentationEventType.ClassPropSelector_Cmd;
        }

        /// <summary>
        /// Moving a row changes only the order, not which properties are present, so the tree is
        /// not rescanned.
        /// </summary>
        private void OnMoveUp(PresentationEvent ev)
        {
            presProps.MoveRowUp();
            response.UpdateDataset = true;
            ev.Type = PresentationEventType.ClassPropSelector_Cmd;
        }
        private void OnMoveDown(PresentationEvent ev)
        {
            presProps.MoveRowDown();
            response.UpdateDataset = true;
            ev.Type = PresentationEventType.ClassPropSelector_Cmd;
        }
       
        /// <summary>
        /// Reuses an existing dataset, resets its Info and adds the single string column
        /// "Property". It then hands the dataset to selectorData so GetSelection can read its rows.
        /// </summary>
        private void CreatePropDataset()
        {
            presProps.DataSet = presProps.DataSet != null ? presProps.DataSet : new AlfaDataSet();
            presProps.DataSet.Info = null;
            presProps.DataSet.AddColumn("Property", AlfaValueType.String, false);
            presProps.DataSet.CreateDefaultInfo();
            presProps.DataSet.ModelSource = ms;
            selectorData.Dataset = presProps.DataSet;
        }

        private void AddPropDsRow(AlfaQueryProperty qp)
        {
            // The row shows qp.ToString(), and its Tag keeps the query property that GetSelection
            // returns.
            presProps.DataSet.AddRow(qp.ToString()).Tag = qp;
        }
        /// <summary>
        /// Walks every node breadth-first, recomputes HasMenu, and fixes the menu prefix on each
        /// text. Only nodes whose HasMenu flag changed are returned.
        /// </summary>
        private List<AlfaExplNode> RescanPropExplorer()
        {
            List<AlfaExplNode> nodesToRebuild = new List<AlfaExplNode>();
            if (this.propsExplorer.rootNode.HasSubNodes)
            {
                List<AlfaExplNode> nodesToCheck = new List<AlfaExplNode>();
                for (int i = 0; i < this.propsExplorer.rootNode.Nodes.Count; i++)
                {
                    nodesToCheck.Add(this.propsExplorer.rootNode.Nodes[i]);
                }
                while (nodesToCheck.Count > 0)
                {
                    AlfaExplNode node = nodesToCheck[0];
                    nodesToCheck.RemoveAt(0);
                    bool bHadMenu = node.HasMenu;
                    node.HasMenu = this.NodeHasMenu(node.Tag);
                    if (bHadMenu != node.HasMenu)
                    {
                        nodesToRebuild.Add(node);
                    }
                    // Removing the prefix before conditionally adding it back keeps at most one
                    // prefix per text.
                    node.Text = node.Text.Replace(menuMark, "");
                    if (node.HasMenu)
                    {
                        node.Text = menuMark + node.Text;
                    }
                    if (node.HasSubNodes)
                    {
                        for (int i = 0; i < node.Nodes.Count; i++)
                        {
                            nodesToCheck.Add(node.Nodes[i]);
                        }
                    }
                }
            }
            
            return nodesToRebuild;
        }

        /// <summary>
        /// Class nodes and null tags never get a menu, and any property can be added while the
        /// dataset is empty. After that, single-select mode disables every node, and multi-select
        /// disables only properties already present. For example, with one row "A" and Multiple
        /// false, both "A" and "B" return false.
        /// </summary>
        private bool NodeHasMenu(object aNodeTag)
        {
            bool bAdd = true;
            if (aNodeTag!=null && aNodeTag is AlfaQueryProperty)
            {
                AlfaQueryProperty aQp = aNodeTag as AlfaQueryProperty;
                if (!AlfaDataSet.IsNullOrEmpty(presProps.DataSet))
                {
                    if (!selectorData.Multiple)
                    {
                        bAdd = false;
                    }
                    else
                    {
                        bAdd = !presProps.HasProp(aQp);
                    }
                }
                
            }
            else
            {
                bAdd = false;
            }
            return bAdd;
        }
        /// <summary>
        /// Member names must match the handler method names. Unknown is the zero default that
        /// failed parses fall back to.
        /// </summary>
        public enum EventType
        {
            Unknown, OnAdd, OnDelete, OnMoveUp, OnMoveDown
        }
        /// <summary>
        /// Dialog data shared through Globals under GlobVarTag; the selector's constructor reads it
        /// from there.
        /// </summary>
        public class ClassPropertySelectorData : SystemDialogData
        {
            public const string GlobVarTag = "classpropertyselectordlg";

            // Data fields are also stored in the Activator.Globals structure
            private SortedList classesToShow;
            private AlfaDataSet ds;
            private AlfaQueryProperty selectedExplorerProp;
            /// <summary>
            /// The constructor replaces this initial filter with aFilter.
            /// </summary>
            private AlfaPropPickerFilter filter = new AlfaPropPickerFilter();
            private bool bMultiple;    
           
            public ClassPropertySelectorData(string dlgCaption, SortedList aCLassArray, AlfaPropPickerFilter aFilter, bool bMultiSelect) : base(dlgCaption)
            {
                filter = aFilter;
                classesToShow = aCLassArray;
                bMultiple = bMultiSelect;
            }
            public SortedList Classes
            {
                get { return this.classesToShow; }
                set { classesToShow = value; }
            }
            public AlfaPropPickerFilter Filter
            {
                get { return this.filter; }
            }
            public AlfaDataSet Dataset
            {
                set { ds = value; }
            }
            public AlfaQueryProperty SelectedExplorerProp
            {
                set { selectedExplorerProp = value; }
            }
            public SortedList OriginalClassesList { get; set; }

            /// <summary>
            /// Returns the dataset rows' properties in row order, which reflects any moves. If
            /// there are no rows, it returns the property node last selected in the tree, or an
            /// empty array if there is none.
            /// </summary>
            public AlfaQueryPropArray GetSelection()
            {
                AlfaQueryPropArray aColl = new AlfaQueryPropArray();
                if (!AlfaDataSet.IsNullOrEmpty(ds))
                {
                    for (int i = 0; i < ds.Count; i++)
                    {
                        AlfaQueryProperty p = ds[i].Tag as AlfaQueryProperty;
                        aColl.Add(p);
                    }
                }
                else if (selectedExplorerProp != null)
                {
                    aColl.Add(selectedExplorerProp);
                }

                return aColl;
            }
            /// <summary>
            /// In single-select mode NodeHasMenu allows only one row, while GetSelection still
            /// reads the dataset the same way.
            /// </summary>
            public bool Multiple
            {
                get { return bMultiple; }
                set { bMultiple = value; }
            }
        }
    }
}
