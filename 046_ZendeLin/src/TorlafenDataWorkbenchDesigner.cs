/*
 * Backs a designer for data workbench definitions. It shows them as a tree: a root node, optional
 * group nodes, and one node per definition. A property grid edits the selected definition. Init
 * builds the explorer, the grid and the tree. Menu commands arrive as Cm* methods. Each one
 * changes the definition list behind dwMan, then rebuilds or patches the tree and reports through
 * the shared state object. Copy, cut and Save As write an AlfaDataWorkbenchManager wrapper element
 * around one WriteXml call per definition. Paste and the file merge or replace commands read
 * AlfaDataWorkbench elements back. SetChanges stamps tech info and marks each edited definition as
 * changed.
 */
using System.ComponentModel;
using System.Xml;
using System.Xml.Linq;
using QuanoLix;
using AlfaCore;
using AlfaCore.DataWorkbench;
using PrideRen;
using PrideRen.Expand;
using ZendeLin.ExpandWeb_Old;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace ZendeLin
{
    /// <summary>
    /// Designer whose tree and menus revolve around two fields: root, which RescanTree sets up, and
    /// dwMan, which the constructor sets up.
    /// </summary>
    public class AlfaDataWorkbenchDesigner : ExpandDesignerBase_OLD
    {
        /// <summary>
        /// Serves both as the settings key set in the constructor and as the module name returned
        /// to the base class.
        /// </summary>
        public const string ModuleName = "DataWorkbenchDesigner";
        /// <summary>
        /// Visible top node, rebuilt by RescanTree. Its Tag is dwMan, which is how
        /// FillObjectContextMenu tells it apart from group nodes when offering the file commands.
        /// </summary>
        private AlfaExplNode root;
        /// <summary>
        /// Cached once in the constructor. Several members read ms.DataWorkbenchManager directly
        /// instead, so both paths reach the same list only while they refer to the same manager
        /// object.
        /// </summary>
        DataWorkbenchManager dwMan;

        public AlfaDataWorkbenchDesigner(AlfaView aView, AlfaControl aControl)
            : base(aView, aControl)
        {
            settingsKey = ModuleName;
            dwMan = ms.DataWorkbenchManager;
        }

        public override string GetExpandModuleName()
        {
            return ModuleName;
        }

        public override string GetExpandCaption()
        {
            return Tr.Translate("Data Workbench Designer");
        }

        /// <summary>
        /// Order matters: explorer and grid must exist before RescanTree, which assigns
        /// explorer.rootNode. Runtime settings are restored only after the tree exists.
        /// </summary>
        public override void Init()
        {
            base.Init();
            explorer = new AlfaExplorer(ms);
            grid = new AlfaPresentationPropertyGrid(ms, this);

            // The grid id is derived from the designer id; for example, an id of "dw1" gives
            // "dw1_grid".
            grid.Id = id + "_grid";
            RescanTree(null);
            RestoreRunTimeSettings();
        }

        /// <summary>
        /// A null argument is allowed and only reaches the base call. A definition with an empty
        /// Reference is stamped as newly created; any other definition gets a change stamp. In both
        /// cases Changed is set so the definition counts as modified.
        /// </summary>
        public override void SetChanges(Object anObj)
        {
            base.SetChanges(anObj);

            AlfaCore.DataWorkbench.DataWorkbenchDef dwDef = anObj as AlfaCore.DataWorkbench.DataWorkbenchDef;
            if (dwDef != null)
            {
                if (dwDef.Reference.IsEmpty)
                    dwDef.TechInfo.ChangeTechInfoAsCreated(false);
                else
                    dwDef.TechInfo.ChangeTechInfo();
                dwDef.Changed = true;
            }
        }

        /// <summary>
        /// State is cleared before every event. A menu event whose cmd attribute is missing or
        /// empty returns before the base class sees it.
        /// </summary>
        public override void PreprocessEvent(PresentationEvent e)
        {
            state.Clear();
            if (e.Type == PresentationEventType.Explorer_MenuCmd)
            {
                String cmd = e.XmlAttributes["cmd"];

                if (String.IsNullOrEmpty(cmd))
                    return;

                // For this command an edit event is prepared and its temporary instance is given
                // today's date as the default, before base dispatch handles the event.
                if (cmd.Equals("CmSaveChangesByDate"))
                {
                    CreateEditEvent(e, cmd, "SaveChangesByDate");
                    tmpInstance.PutValue("Date", DateTime.Today);
                }
            }

            base.PreprocessEvent(e);
        }

        /// <summary>
        /// A fresh menu is built on each request and also kept in state.Menu alongside being
        /// returned.
        /// </summary>
        protected override WebDesignerMenu GetTreeNodeMenu(AlfaExplNode aNode)
        {
            WebDesignerMenu menu = new WebDesignerMenu();
            FillContextMenu(menu, aNode);
            state.Menu = menu;
            return menu;
        }

        /// <summary>
        /// GridChanged is set even when the method returns early, so the grid is redrawn after
        /// every selection.
        /// </summary>
        public override void SetPropertyGridObject(AlfaExplNode aNode)
        {
            state.GridChanged = true;

            if (aNode == null || grid == null)
                return;

            // The grid is emptied first so a group or root node never keeps showing the previously
            // selected definition; only DataWorkbenchDef nodes get a descriptor.
            grid.SelectedObject = null;
            AlfaObjDescriptor aObj = null;

            if (aNode.Tag is DataWorkbenchDef)
                aObj = new DataWorkbenchDefDescriptor(grid, aNode.Tag as DataWorkbenchDef);

            if (aObj != null)
            {
                grid.SelectedObject = aObj;
                // Member and method changes both route to OnNodeChanged, which reads the node from
                // SelectedNode rather than from the descriptor.
                aObj.OnMemberChangeEvent += OnNodeChanged;
                aObj.OnMethodChangeEvent += OnNodeChanged;
            }
        }

        /// <summary>
        /// Reacts to a grid edit on the selected node. Nodes tagged with a string are ignored. Any
        /// tech-info object gets a change stamp. If the object's name no longer matches the node
        /// text, RenameObject runs with the old text. For a definition, a Name or group edit
        /// rebuilds the tree around the edited definition and returns; other edits mark changes and
        /// rebuild.
        /// </summary>
        public void OnNodeChanged(Object sender, AlfaDEventArgs e)
        {
            state.Clear();
            state.GridChanged = true;
            AlfaExplNode node = SelectedNode;
            if ((node == null) || (node.Tag is String))
                return;

            state.Node = node;
            Object obj = node.Tag;

            if (obj is IIxviDexInfo)
                (obj as IIxviDexInfo).TechInfo.ChangeTechInfo();

            /* Object "Name" is the basic one to be eventually renamed */
            IDefAttributes aObj = node.Tag as IDefAttributes;
            if (aObj != null)
                if (!aObj.Name.Equals(node.Text))
                    RenameObject(aObj, node.Text);

            if(obj is DataWorkbenchDef aObjDef)
            {
                // Worked case: the node shows "A" and the user types "B". RenameObject has already
                // run with "A". Here the node text becomes "B", and the tree is rebuilt with
                // aObjDef as the selection object, so the new node for "B" is selected again.
                if (e.Property.Name == "Name")
                {
                    if (SelectedNode.Text != aObjDef.Name)
                    {
                        SelectedNode.Text = aObjDef.Name;
                        CreateDataWorkbenchTree(aObjDef);
                        state.TreeChanged = true;
                        // ClearNodes inside the rebuild has discarded the earlier nodes, so state
                        // points at root rather than at a stale node.
                        state.Node = root;
                        if (SelectedNode != null)
                            SelectedNode.EnsureVisible();
                        SetChanges(aObjDef);
                        return;
                    }
                }
                else if (e.Property.Name == GROUP)
                {
                    // Passing the definition as its own selection object makes the new node,
                    // placed under the group matching the new Group value, become SelectedNode.
                    // The old node is then removed.
                    AlfaExplNode newNode = CreateDataWorkbenchNode(aObjDef, aObjDef);
                    if (newNode != null)
                    {
                        node.Remove();
                        SelectedNode = newNode;
                    }
                    CreateDataWorkbenchTree(aObjDef);
                    state.TreeChanged = true;
                    state.Node = root;
                    if (SelectedNode != null)
                        SelectedNode.EnsureVisible();
                    SetChanges(aObjDef);
                    return;
                }

                // The first call stamps and flags the definition; the second passes null and so
                // only runs the base SetChanges.
                SetChanges(aObjDef);
                SetChanges(null);
                CreateDataWorkbenchTree(aObjDef);
            }
        }

        /// <summary>
        /// Menu order is fixed: object-specific items, then cut, copy, paste and delete as each
        /// check allows, then navigation.
        /// </summary>
        public void FillContextMenu(WebDesignerMenu aMenu, AlfaExplNode aNode)
        {
            if (aNode == null)
                return;

            FillObjectContextMenu(aMenu, aNode);

            /* Cut entry */
            if (CanCreateCutEntry(aNode))
                aMenu.CreateCutItem();

            /* Copy entry */
            if (CanCreateCopyEntry(aNode))
                aMenu.CreateCopyItem();

            /* Paste entry */
            if (CanCreatePasteEntry(aNode))
                aMenu.CreatePasteItem();

            /* Delete entry */
            if (CanCreateDeleteEntry(aNode))
                aMenu.CreateDeleteItem();

            aMenu.CreateNavigationMenu();
        }

        public Boolean CanCreateCopyEntry(AlfaExplNode aNode)
        {
            return true;
        }

        /// <summary>
        /// Outside design mode, cut is offered only for a public definition. Root and group nodes
        /// fail the cast and get no cut item. The check reads SelectedNode, not aNode.
        /// </summary>
        public Boolean CanCreateCutEntry(AlfaExplNode aNode)
        {
            if (IsDesignMode)
                return true;

            AlfaCore.DataWorkbench.DataWorkbenchDef dwDef = SelectedNode.Tag as AlfaCore.DataWorkbench.DataWorkbenchDef;
            return (dwDef != null) ? dwDef.Accessibility == AlfaAccessibility.Public : false;
        }

        /// <summary>
        /// Same rule as cut: any node in design mode, otherwise only a public definition found
        /// through SelectedNode.
        /// </summary>
        public Boolean CanCreateDeleteEntry(AlfaExplNode aNode)
        {
            if (IsDesignMode)
                return true;

            AlfaCore.DataWorkbench.DataWorkbenchDef dwDef = SelectedNode.Tag as AlfaCore.DataWorkbench.DataWorkbenchDef;
            return (dwDef != null) ? dwDef.Accessibility == AlfaAccessibility.Public : false;
        }

        /// <summary>
        /// A blank clipboard hides paste everywhere. In design mode any node accepts paste.
        /// Otherwise paste is offered on a public definition, on root, or on a group node.
        /// </summary>
        public Boolean CanCreatePasteEntry(AlfaExplNode aNode)
        {
            if (String.IsNullOrWhiteSpace(ModelSource.ExpandManager.Clipboard))
                return false;

            if (IsDesignMode)
                return true;

            if(SelectedNode.Tag is DataWorkbenchDef)
            {
                DataWorkbenchDef dwDef = SelectedNode.Tag as DataWorkbenchDef;
                if (dwDef != null)
                    return dwDef.Accessibility == AlfaAccessibility.Public;
            }
            else
            {
                if (aNode == root)
                    return true;

                //If group node selected
                if (GROUP.Equals(aNode.Tag))
                    return true;

            }

            return false;
        }

        /// <summary>
        /// Only root and group nodes offer creating a definition. Merge and replace from file need
        /// Tag == dwMan, which only root carries. Save As is always present, and usage lookup
        /// appears only for definitions.
        /// </summary>
        private void FillObjectContextMenu(WebDesignerMenu aMenu, AlfaExplNode aNode)
        {
            if (aNode == root || GROUP.Equals(aNode.Tag))
            {
                aMenu.AddItem(Tr.Translate("Create New Data Workbench"), "CmNewDataWorkbench");
                aMenu.AddSeparator();

                if (aNode.Tag == dwMan)
                {
                    aMenu.AddItem(Tr.Translate("Merge from File..."), "CmMergeFromFile");
                    aMenu.AddItem(Tr.Translate("Replace from File..."), "CmReadFromFile");
                    aMenu.AddSeparator();
                }
            }

            /* Save as */
            aMenu.AddItem(Tr.Translate("Save As..."), "CmSaveAs");
            aMenu.AddSeparator();

            if (aNode.Tag is DataWorkbenchDef)
            {
                aMenu.AddItem(Tr.Translate("Show Usage..."), "CmShowObjectUsage");
                aMenu.AddSeparator();
            }
        }

        /// <summary>
        /// Builds a new definition with a unique name derived from "DataWorkbench", the first class
        /// name if any exist, and the selected group's name when a group node is selected. The
        /// definition is then stamped, added to the list and given a tree node. Any exception,
        /// including one from a null selection, ends as a state error.
        /// </summary>
        internal void CmNewDataWorkbench(PresentationEvent ev)
        {
            try
            {
                DataWorkbenchDef dwDef = new DataWorkbenchDef();
                dwDef.Name = dwMan.DataWorkbenches.GetUniqueName("DataWorkbench");

                AlfaStrArray classNames = ms.GetAllClassNames(true, ms.ExpandManager.IsExpand, true, false);
                if (classNames.Count > 0)
                    dwDef.ClassName = classNames[0];

                AlfaExplNode oldNode = SelectedNode;

                if (oldNode.Tag is String && GROUP.Equals(oldNode.Tag))
                    dwDef.Group = oldNode.Text;

                //DWs created in the TorlafenWeb environment can only be internal ones.
                if (IsDesignLightMode)
                    dwDef.Accessibility = AlfaAccessibility.Public;

                SetChanges(dwDef);

                ms.DataWorkbenchManager.DataWorkbenches.Add(dwDef);
                // The definition is passed as its own selection object, so its new node becomes
                // SelectedNode.
                CreateDataWorkbenchNode(dwDef, dwDef);
                PrepareTreeUpdate(oldNode, dwDef);
            }
            catch (Exception exc)
            {
                state.SetError(exc);
            }
        }

        /// <summary>
        /// Both steps act on the same SelectedNode: it is serialized to the clipboard first, then
        /// deleted.
        /// </summary>
        internal void CmCut(PresentationEvent ev)
        {
            CmCopy(ev);
            CmDelete(ev);
        }

        internal void CmCopy(PresentationEvent ev)
        {
            state.Clear();
            try
            {
                // With no selection the helper returns "", which then replaces the clipboard
                // content.
                String outValue = CmCopyDataWorkbench();
                ms.ExpandManager.Clipboard = outValue;
            }
            catch (Exception exc)
            {
                state.SetError(exc);
            }
        }

        /// <summary>
        /// Parses the clipboard as XML and hands it to PasteInDataWorkbench. Any failure is wrapped
        /// as AlfaSolutionException before being stored in state, and the memory stream is closed
        /// in every case.
        /// </summary>
        internal void CmPaste(PresentationEvent ev)
        {
            state.Clear();

            AlfaExplNode node = SelectedNode;

            if (node == null)
                return;

            String input = ms.ExpandManager.Clipboard;
            // An empty clipboard only sets a message; nothing is parsed.
            if (String.IsNullOrWhiteSpace(input))
            {
                state.InfoMessage = Tr.Translate("Clipboard is empty");
                return;
            }

            MemoryStream aMemoryStream = null;

            try
            {
                // The clipboard string is written as UTF-8 and the stream is rewound to position
                // 0. Without the rewind the reader would start at the end and find no elements.
                aMemoryStream = new MemoryStream(1024);
                StreamWriter aStreamWriter = new StreamWriter(aMemoryStream, Encoding.UTF8);
                aStreamWriter.Write(input);
                aStreamWriter.Flush();
                aMemoryStream.Position = 0;

                XmlTextReader aReader = new XmlTextReader(aMemoryStream);
                // With no resolver, external references in the pasted XML are not fetched.
                aReader.XmlResolver = null;
                // Pasting parses when the root, a group or a definition node is selected.
                if (node == root || GROUP.Equals(node.Tag) || node.Tag is DataWorkbenchDef)
                    PasteInDataWorkbench(aReader, node);
            }
            catch (Exception exc)
            {
                if (exc is AlfaSolutionException == false)
                    exc = new AlfaSolutionException(exc);

                state.SetError(exc);
            }
            finally
            {
                if (aMemoryStream != null)
                    aMemoryStream.Close();
            }
        }

        /// <summary>
        /// Produces the clipboard text for the selection. Root yields every definition, a group
        /// yields its child nodes' tags, and any other serializable tag yields itself, all inside
        /// one AlfaDataWorkbenchManager element. A group with two definitions gives the wrapper
        /// plus two WriteXml outputs.
        /// </summary>
        private String CmCopyDataWorkbench()
        {
            String outValue = "";

            /* Serialize in xml */
            AlfaXmlWriter aWriter = null;
            StreamReader aSR = null;
            try
            {
                AlfaExplNode selected = SelectedNode;
                if (selected == null)
                    return outValue;

                MemoryStream outputStream = null;
                outputStream = new MemoryStream();
                aWriter = new AlfaXmlWriter(outputStream, Encoding.UTF8);

                aWriter.WriteStartDocument();
                aWriter.WriteStartElement("AlfaDataWorkbenchManager");

                //If root node selected
                if (selected == root)
                {
                    for (int i = 0; i < dwMan.DataWorkbenches.Count; i++)
                        dwMan.DataWorkbenches[i].WriteXml(aWriter);

                }
                //If group node selected
                else if (GROUP.Equals(selected.Tag))
                {
                    for (int i = 0; i < selected.Nodes.Count; i++)
                        (selected.Nodes[i].Tag as IAlfaXmlSerializable).WriteXml(aWriter);
                }
                else
                    if (selected.Tag is IAlfaXmlSerializable)
                    (selected.Tag as IAlfaXmlSerializable).WriteXml(aWriter);

                aWriter.WriteEndElement();
                aWriter.WriteEndDocument();
                // The writer is flushed and the stream rewound before reading it back as UTF-8;
                // skipping either would return an empty or partial string.
                aWriter.Flush();
                outputStream.Position = 0;

                aSR = new StreamReader(outputStream, Encoding.UTF8);
                outValue = aSR.ReadToEnd();
            }
            finally
            {
                if (aWriter != null)
                    aWriter.Close();
                if (aSR != null)
                    aSR.Close();
            }

            return outValue;
        }

        /// <summary>
        /// Collects every AlfaDataWorkbench element into a list, then applies it according to the
        /// target node. Root merges without substitution. A group adds renamed copies to that
        /// group. A definition node is replaced by the first pasted definition. In light design
        /// mode, every pasted definition is made public and visible.
        /// </summary>
        private void PasteInDataWorkbench(XmlTextReader reader, AlfaExplNode aNode)
        {
            DataWorkbenchDefArray dwDefArray = new DataWorkbenchDefArray();

            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    DataWorkbenchDef dwDef = null;
                    // Only TorlafenDataWorkbench elements become definitions. The wrapping
                    // TorlafenDataWorkbenchManager element and any other element are skipped.
                    if (reader.Name == "AlfaDataWorkbench")
                        dwDef = new DataWorkbenchDef();

                    if (dwDef != null)
                    {
                        dwDef.ReadXml(reader);
                        if (IsDesignLightMode)
                        {
                            dwDef.Accessibility = AlfaAccessibility.Public;
                            dwDef.Visibility = Visibility.Visible;
                        }
                        dwDefArray.Add(dwDef);
                    }
                }
            }

            // Nothing found sets an info message and leaves the list and tree untouched.
            if (dwDefArray.Count == 0)
            {
                state.InfoMessage = Tr.Translate("No data workbenches have been found.");
                return;
            }

            //If root node selected
            if (aNode == root)
            {
                // The false argument asks for a merge rather than a replacement, matching the
                // merge prompt GetCommandPrompt shows for paste on root.
                ms.DataWorkbenchManager.MergeContent(dwDefArray, false, ms.ExpandManager.IsDeveloper, null);
                SetChanges(null);
                CreateDataWorkbenchTree(null);
            }
            //If group node selected
            else if (GROUP.Equals(aNode.Tag))
            {
                AlfaExplNode xNode = null;
                foreach (DataWorkbenchDef aDefPart in dwDefArray)
                {
                    // Each pasted definition gets a name unique in the current list, a created
                    // stamp and the target group, so pasting the same text twice yields two
                    // separate entries.
                    aDefPart.Name = dwMan.DataWorkbenches.GetUniqueName(aDefPart.Name);
                    aDefPart.TechInfo.ChangeTechInfoAsCreated(false);
                    aDefPart.Group = aNode.Text;
                    dwMan.DataWorkbenches.Add(aDefPart);
                    xNode = CreateDataWorkbenchNode(aDefPart, aDefPart);

                    // After the loop, the node of the last pasted definition is the selected one.
                    if (xNode != null)
                        SelectedNode = xNode;
                }
                if (xNode != null)
                {
                    CreateDataWorkbenchTree(xNode);
                    state.TreeChanged = true;
                    state.Node = root;
                    if (SelectedNode != null)
                        SelectedNode.EnsureVisible();
                    return;
                }
            }
            else if (aNode.Tag is DataWorkbenchDef)
            {
                // Only the first parsed definition is used. It inherits the replaced definition's
                // name and Reference, so the swap keeps the identity under which the old
                // definition was known.
                DataWorkbenchDef newDef = dwDefArray[0];
                DataWorkbenchDef objDef = aNode.Tag as DataWorkbenchDef;
                newDef.Name = objDef.Name;
                newDef.Reference = objDef.Reference;
                dwMan.DataWorkbenches.Remove(objDef);
                dwMan.DataWorkbenches.Add(newDef);

                AlfaExplNode newNode = CreateDataWorkbenchNode(newDef, newDef);
                if (newNode != null)
                {
                    aNode.Remove();
                    SelectedNode = newNode;
                }
                CreateDataWorkbenchTree(newDef);
                state.TreeChanged = true;
                state.Node = root;
                if (SelectedNode != null)
                    SelectedNode.EnsureVisible();
                SetChanges(newDef);
            }
        }

        /// <summary>
        /// Only a definition node is actually removed. The parent is selected before the node is
        /// detached, and the removed definition is passed to SetChanges. Empty groups are pruned
        /// afterwards, so deleting the last definition of a group also drops the group node.
        /// Selecting root or a group only triggers that pruning.
        /// </summary>
        internal void CmDelete(PresentationEvent ev)
        {
            state.Clear();
            try
            {
                AlfaExplNode node = SelectedNode;
                if (node == null)
                    return;

                AlfaExplNode parentNode = node.Parent as AlfaExplNode;

                //If component is selected
                if (node.Tag is AlfaCore.DataWorkbench.DataWorkbenchDef)
                {
                    AlfaCore.DataWorkbench.DataWorkbenchDef dwDef = (AlfaCore.DataWorkbench.DataWorkbenchDef)node.Tag;
                    dwMan.RemoveObject(dwDef);
                    SelectNode(parentNode);
                    node.Remove();
                    SetChanges(dwDef);
                }

                RemoveEmptyGroups();
            }
            catch (Exception exc)
            {
                state.SetError(exc);
            }
        }

        /// <summary>
        /// Rebuilds root's children from the sorted list. Every group from GetAllGroups gets a node
        /// holding its definitions, then definitions with an empty Group go directly under root,
        /// after the groups. A definition equal to aSelObj is selected through SelectNode. Cost is
        /// groups times definitions.
        /// </summary>
        private void CreateDataWorkbenchTree(Object aSelObj)
        {
            //Clear all nodes
            root.ClearNodes();
         
            //Sort by name
            ms.DataWorkbenchManager.DataWorkbenches.Sort();

            var allGroups = ms.DataWorkbenchManager.DataWorkbenches.GetAllGroups();
            for (int i = 0; i < allGroups.Count; i++)
            {
                //Create not default node
                AlfaExplNode aNode = root.CreateNode(allGroups[i]) as AlfaExplNode;
                aNode.Tag = GROUP;
                aNode.Picture = GROUP;
                aNode.HasMenu = true;

                for (int j = 0; j < ms.DataWorkbenchManager.DataWorkbenches.Count; j++)
                {
                    if (ms.DataWorkbenchManager.DataWorkbenches[j].Group == allGroups[i])
                        CreateDataWorkbenchDefNode(aNode, ms.DataWorkbenchManager.DataWorkbenches[j], aSelObj);
                }
            }

            for (int j = 0; j < ms.DataWorkbenchManager.DataWorkbenches.Count; j++)
            {
                if (ms.DataWorkbenchManager.DataWorkbenches[j].Group == "")
                    CreateDataWorkbenchDefNode(root, ms.DataWorkbenchManager.DataWorkbenches[j], aSelObj);
            }

            // Comparison is by reference, so only passing root itself selects the root node here.
            if (aSelObj == root)
            {
                SelectedNode = root;
                SelectedNode.EnsureVisible();
            }
        }

        /// <summary>
        /// Replaces the explorer's top node with a fresh one and creates root under it, expanded
        /// and tagged with dwMan, before filling it. Exceptions are only logged, so a failure can
        /// leave a partly built tree without any state error.
        /// </summary>
        public override void RescanTree(object aSelObj)
        {
            try
            {
                //Clear tree
                explorer.rootNode = new AlfaExplNode();
                root = explorer.rootNode.CreateNode(Tr.Translate("Data Workbenches")) as AlfaExplNode;
                root.HasMenu = true;
                root.Tag = dwMan;
                root.Picture = GROUP;
                root.IsExpanded = true;

                CreateTreeNodes(aSelObj);
            }
            catch (Exception e)
            {
                LogHelper.WriteDebug(LogSubjects.Event, e.Message, e, false);
            }
        }

        /// <summary>
        /// Fills root like CreateDataWorkbenchTree but goes through CreateDataWorkbenchNode. Group
        /// nodes are therefore created lazily, when their first definition is placed, and selection
        /// uses the SelectedNode setter instead of SelectNode.
        /// </summary>
        private void CreateTreeNodes(Object aSelObj)
        {
            root.Nodes?.Clear();

            //Sort by name
            ms.DataWorkbenchManager.DataWorkbenches.Sort();

            var allGroups = ms.DataWorkbenchManager.DataWorkbenches.GetAllGroups();
            for (int i = 0; i < allGroups.Count; i++)
            {
                for (int j = 0; j < ms.DataWorkbenchManager.DataWorkbenches.Count; j++)
                {
                    if (ms.DataWorkbenchManager.DataWorkbenches[j].Group == allGroups[i])
                        CreateDataWorkbenchNode(ms.DataWorkbenchManager.DataWorkbenches[j], aSelObj);
                }
            }

            for (int j = 0; j < ms.DataWorkbenchManager.DataWorkbenches.Count; j++)
            {
                if (ms.DataWorkbenchManager.DataWorkbenches[j].Group == "")
                    CreateDataWorkbenchNode(ms.DataWorkbenchManager.DataWorkbenches[j], aSelObj);
            }

            if (aSelObj == root)
            {
                SelectedNode = root;
                SelectedNode.EnsureVisible();
            }
        }

        /// <summary>
        /// Finds the parent for a definition. An empty Group means root. Otherwise the first direct
        /// child of root tagged as a group whose text equals Group is used, and one is created if
        /// none exists. For Group "Sales" with no such node, a "Sales" group node is made and the
        /// definition is placed under it.
        /// </summary>
        private AlfaExplNode CreateDataWorkbenchNode(DataWorkbenchDef anObj, object aSelObj)
        {
            AlfaExplNode dwNode = null;
            AlfaExplNode parentNode = null;

            if (anObj.Group != "")
            {
                if (root.Nodes!=null)
                {
                    for (int i = 0; i < root.Nodes.Count; i++)
                    {
                        if (GROUP.Equals(root.Nodes[i].Tag) && anObj.Group.Equals(root.Nodes[i].Text))
                        {
                            parentNode = root.Nodes[i];
                            break;
                        }
                    }
                }
                //If group node not found then create it
                if (parentNode == null)
                {
                    //Create not default node
                    parentNode = root.CreateNode(anObj.Group) as AlfaExplNode;
                    parentNode.Tag = GROUP;
                    parentNode.Picture = GROUP;
                    parentNode.HasMenu = true;
                }
            }
            else
                parentNode = root;

            // The definition node is created and then emptied of children.
            dwNode = CreateDataWorkbenchNode(parentNode, anObj, aSelObj);
              BuildDataWorkbenchNode(dwNode, anObj, aSelObj);
            return dwNode;
        }

        /// <summary>
        /// Adds one definition node, captioned with the definition's Name, under the given parent.
        /// Because aSelObj is typed object, == compares references, so only that exact definition
        /// instance gets selected and expanded.
        /// </summary>
        internal AlfaExplNode CreateDataWorkbenchNode(AlfaExplNode aParentNode, AlfaCore.DataWorkbench.DataWorkbenchDef anObj, object aSelObj)
        {
            AlfaExplNode aNode = aParentNode.CreateNode(anObj.Name) as AlfaExplNode;
            aNode.Tag = anObj;
            aNode.HasMenu = true;
            SetNodeImage(aNode);

            if (anObj == aSelObj)
            {
                SelectedNode = aNode;
                aNode.IsExpanded = true;
            }
            return aNode;
        }

        /// <summary>
        /// Currently only clears the node's children, so a definition node ends up with none.
        /// </summary>
        internal void BuildDataWorkbenchNode(AlfaExplNode aNode, AlfaCore.DataWorkbench.DataWorkbenchDef anObj, object aSelObj)
        {
           //clear node
            aNode.Nodes?.Clear();            
        }

        /// <summary>
        /// Definition nodes get the workbench picture. For any other node the method recurses into
        /// the children, which a freshly created node does not yet have.
        /// </summary>
        private void SetNodeImage(AlfaExplNode aNode)
        {
            if (aNode.Tag is DataWorkbenchDef)
            {
                aNode.Picture = "DataWorkbench.png";
                return;
            }

            foreach (AlfaExplNode xNode in aNode.Nodes)
            {
                SetNodeImage(xNode);
            }
        }

        /// <summary>
        /// Walks root's direct children from last to first so that removing one does not shift the
        /// indices still to visit. Only group nodes with no children are removed.
        /// </summary>
        private void RemoveEmptyGroups()
        {
            if (root == null) return;
            for (int i = root.Nodes.Count - 1; i >= 0; i--)
            {
                AlfaExplNode aNode = root.Nodes[i];
                if (GROUP.Equals(aNode.Tag))
                {
                    if (aNode.Nodes == null || aNode.Nodes.Count == 0)
                    {
                        aNode.Remove();
                    }
                }
            }
        }

        /// <summary>
        /// Writes the selection to a timestamped XML file in the temporary folder and hands back
        /// its path through ev.Result. The file uses the same wrapper and selection rules as
        /// copying to the clipboard. The path is registered and set as the result before writing
        /// starts, so it stays set even when writing fails.
        /// </summary>
        private void CmSaveAs(PresentationEvent ev)
        {
            state.Clear();

            AlfaXmlWriter aWriter = null;
            try
            {
                AlfaExplNode selected = SelectedNode;
                String aFile = Utils.CreateFileNameWithTime(selected.Text, "xml");
                aFile = Utils.ToValidFileName(aFile);

                aFile = System.IO.Path.Combine(AlfaRunTimeEnv.TmpPhysicalPath, aFile);
                TmpFiles.Add(aFile);
                ev.Result = aFile;

                aWriter = new AlfaXmlWriter(aFile, Encoding.UTF8);
                aWriter.WriteStartDocument();
                aWriter.WriteStartElement("AlfaDataWorkbenchManager");

                //If root node selected
                if (selected == root)
                {
                    for (int i = 0; i < ms.DataWorkbenchManager.DataWorkbenches.Count; i++)
                        ms.DataWorkbenchManager.DataWorkbenches[i].WriteXml(aWriter);

                }
                //If group node selected
                else if (GROUP.Equals(selected.Tag))
                {
                    for (int i = 0; i < selected.Nodes.Count; i++)
                        (selected.Nodes[i].Tag as IAlfaXmlSerializable).WriteXml(aWriter);
                }
                else
                {
                    IAlfaXmlSerializable obj = selected.Tag as IAlfaXmlSerializable;
                    if (obj != null)
                        obj.WriteXml(aWriter);
                    
                }
                aWriter.WriteEndElement();
                aWriter.WriteEndDocument();
            }
            catch (Exception exc)
            {
                if (exc is AlfaSolutionException == false)
                    exc = new AlfaSolutionException(exc);

                state.SetError(exc);
            }
            finally
            {
                if (aWriter != null)
                    aWriter.Close();
            }
        }

        /// <summary>
        /// Substitute mode, true, replaces the current definitions with those in the file.
        /// </summary>
        public void CmReadFromFile(PresentationEvent ev, Stream stream)
        {
            MergeFromFile(ev, stream, true);
        }

        /// <summary>
        /// Merge mode, false, combines the file's definitions with the current ones.
        /// </summary>
        public void CmMergeFromFile(PresentationEvent ev, Stream stream)
        {
            MergeFromFile(ev, stream, false);
        }

        /// <summary>
        /// Reads every AlfaDataWorkbench element from the uploaded stream as UTF-8, with external
        /// resolution disabled, and closes the reader even on error. Unlike paste, an empty result
        /// throws instead of setting a message. A non-empty result is merged, flagged and redrawn
        /// from scratch.
        /// </summary>
        private void MergeFromFile(PresentationEvent ev, Stream stream, bool bSubstitute)
        {
            var aDefs = new DataWorkbenchDefArray();

            XmlTextReader reader = null;
            try
            {
                reader = new XmlTextReader(new StreamReader(stream, Encoding.UTF8));
                reader.XmlResolver = null;
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Element)
                        if (reader.Name == "AlfaDataWorkbench")
                            {
                            DataWorkbenchDef dwDef = new DataWorkbenchDef();
                            dwDef.ReadXml(reader);
                            aDefs.Add(dwDef);
                            }
                }
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }

            if (aDefs.Count == 0)
                throw new Exception(Tr.Translate("No data workbenches have been found."));

            ms.DataWorkbenchManager.MergeContent(aDefs, bSubstitute, ms.ExpandManager.IsDeveloper, null);
            SetChanges(null);
            CreateDataWorkbenchTree(null);
        }

        /// <summary>
        /// Does the same work as the node-creating overload, but selects the matching definition
        /// through SelectNode rather than by assigning SelectedNode.
        /// </summary>
        private void CreateDataWorkbenchDefNode(AlfaExplNode aParentNode, DataWorkbenchDef anObj, Object aSelObj)
        {
            AlfaExplNode uNode = aParentNode.CreateNode(anObj.Name) as AlfaExplNode;
            uNode.Tag = anObj;
            uNode.HasMenu = true;
           SetNodeImage(uNode);

            if (anObj == aSelObj)
            {
                SelectNode(uNode);
                uNode.IsExpanded = true;
            }
        }

        /// <summary>
        /// Searches depth-first from root's children, so root itself is never returned.
        /// </summary>
        AlfaExplNode FindNodeByTag(Object aTag)
        {
            return (FindNodeByTag(root.Nodes, aTag));
        }

        /// <summary>
        /// Returns the first node whose Tag is the same reference as aTag, checking each node
        /// before its descendants; null when nothing matches.
        /// </summary>
        AlfaExplNode FindNodeByTag(AlfaExplNodeArray nodes, Object aTag)
        {
            for (int i = 0; i < nodes.Count; i++)
            {
                AlfaExplNode node = nodes[i];
                if (node.Tag == aTag)
                    return node;
                if ((node.Nodes != null) && (node.Nodes.Count != 0))
                {
                    AlfaExplNode aNode = FindNodeByTag(node.Nodes, aTag);
                    if (aNode != null)
                        return aNode;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the confirmation text shown before a command runs, or "" when nothing is
        /// selected, the tag is null, or the command needs no prompt.
        /// </summary>
        public override string GetCommandPrompt(string aCmd)
        {
            var node = SelectedNode;
            if ((node == null) || (node.Tag == null))
                return "";

            String outValue = "";

            if (aCmd == "CmReadFromFile")
                outValue = Tr.Translate("Are you sure that you want to replace the data workbenches?");

            else if (aCmd == "CmMergeFromFile" || (aCmd == "CmPaste") && (node == root))
                outValue = Tr.Translate("Are you sure that you want to merge the data workbenches?");

            else if (aCmd == "CmPaste")
                outValue = Tr.Translate("Would you like to replace the selected object definition?");

            else if (aCmd == "CmDelete" || aCmd == "CmCut")
            {
                outValue = Tr.Translate("Are you sure that you want to delete the selected object?");
                // For a tag that implements IDefAttributes, a usage lookup picks between two
                // warnings. At least one usage gives the stronger one, and none or a null result
                // gives the softer one. Other tags keep the generic delete question.
                if (node.Tag is IDefAttributes)
                {
                    AlfaDataSet usages = new AlfaMMAnalyzer(ms).GetObjectUsage((IDefAttributes)node.Tag);
                    if (usages != null && usages.Count > 0)
                        outValue = Tr.Translate("This object is still referenced in other configuration objects. Deleting it might result in an inconsistent configuration. Do you want to proceed?");
                    else
                        outValue = Tr.Translate("This object might be referenced in other configuration objects. Do you want to proceed?");
                }
            }

            return outValue;
        }
    }
}
