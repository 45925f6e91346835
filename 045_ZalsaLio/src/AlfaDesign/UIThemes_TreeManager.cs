/*
 * Lets a designer view and edit UI style groups and UI themes as a two-rooted subtree of the
 * design explorer, and saves the edits back through the model source's ThemeManager. ReadData
 * loads grid lists from the convertor, and RescanTree rebuilds the tree from them so that each
 * node's Tag holds the grid object it shows. Root nodes get fixed "create" menu entries, while
 * other nodes get entries from ContextMenuBuilder, each tied to a handler method by its name. The
 * command handlers change the grid lists and the tree nodes together and set Changed flags, and
 * CmDelete gathers removed references. SaveMetaModelChange converts the lists back to models,
 * writes them, deletes the removed references and then rescans.
 */
using QuanoLix;
using AlfaCore;
using AlfaCore.UIThemes;
using AlfaCore.UIThemes.Models;
using ZendeLin;
using ZendeLin.PropGridDescriptors.UIThemes;
using PrideRen;
using PrideRen.UIThemes;
using PrideRen.UIThemes.Models;
using BellaTra;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace AlfaDesign
{
    /// <summary>
    /// Serves as the ISubTree for UI themes; SubTreeType always reports UITheme, and the base
    /// DesignTreeManager supplies Nodes, SelectedNode, the property grid and the model source.
    /// </summary>
    public class UIThemes_TreeManager : DesignTreeManager, ISubTree
    {
        /// <summary>
        /// Cached from the base Nodes in the constructor; the two root nodes are added straight
        /// into this collection.
        /// </summary>
        private TreeNodeCollection _nodes;
        private TreeNode _themeRoot;
        /// <summary>
        /// In-memory style groups and themes that every command edits and that SaveMetaModelChange
        /// converts; ReadData assigns new lists to both fields on each rescan.
        /// </summary>
        private UIStyleGroupGridList _uiStyleGroupList = new UIStyleGroupGridList();
        private UIThemeGridList _uiThemeGridList = new UIThemeGridList();
        private AlfaCore.AlfaModelSource _aMS;
        UIThemeGridModelConvertor _uiThemeGridModelFactory;
        UIThemeModelFactory _uiThemeModelFactory;
        /// <summary>
        /// Collects the references returned by NodeDelete for each deleted node, so that they can
        /// be passed to DeleteFromDatabase on the next save.
        /// </summary>
        AlfaRefArray _removedObjects = new AlfaRefArray();
        private TreeNode _groupRoot;
        /// <summary>
        /// Node key that RescanTree looks up to decide whether the root nodes already exist.
        /// </summary>
        private const string GroupRootName = "RootUIG";
        /// <summary>
        /// Handlers that AddContextMenu searches by delegate method name, so a command string from
        /// ContextMenuBuilder only yields a menu item if a handler with exactly that method name is
        /// registered here.
        /// </summary>
        List<ActionHandler> _contectMenuList = new List<ActionHandler>();
        TreeNode _selectedNode;
        public SubTreeType SubTreeType => AlfaDesign.SubTreeType.UITheme;

        private ContextMenuBuilder _contextMenuBuilder;

        public UIThemes_TreeManager(AlfaCore.AlfaModelSource aMS, AlfaDesignExplorer aTree) : base(aMS, aTree)
        {
            _nodes = Nodes;
            _aMS = aMS;
            _uiThemeGridModelFactory = new UIThemeGridModelConvertor(_aMS);
            _uiThemeModelFactory = new UIThemeModelFactory();
            // Lookup is by name, not by position, so the order of these registrations does not
            // affect the menus; what matters is that each name the builder emits, such as
            // "CmAddGroup", matches one of these methods.
            _contectMenuList.Add(new ActionHandler(CmAddGroup));
            _contectMenuList.Add(new ActionHandler(CmNewStyleAttribute));
            _contectMenuList.Add(new ActionHandler(CmDefaultUIItems));
            _contectMenuList.Add(new ActionHandler(CmCopy));
            _contectMenuList.Add(new ActionHandler(CmPaste));
            _contectMenuList.Add(new ActionHandler(CmDelete));
            _contectMenuList.Add(new ActionHandler(CmNewUIStyle));
            _contectMenuList.Add(new ActionHandler(CmSetAsDefaultTheme));
            _contectMenuList.Add(new ActionHandler(CmSetAsCustomerConfigurable));
            _contectMenuList.Add(new ActionHandler(CmUpdateThemeGroupAttributes));
            _contectMenuList.Add(new ActionHandler(CmUpdateDefaultStyle));
            _contextMenuBuilder = new ContextMenuBuilder(this._aMS);
        }
        public void SaveMetaModelChange()
        {
            // A save cannot run inside an open in-memory transaction: the user either rolls it
            // back, via EndInMemoryTransaction(false, false), or the save is abandoned with
            // nothing written.
            if (ms.GetActiveTransaction() != null)
            {
                if (AlfaGui.ShowWarningYesNo("Transaction is open!\r\nRollback transaction?"))
                {
                    ms.EndInMemoryTransaction(false, false);
                }
                else
                {
                    return;
                }
            }
            // The conversion runs before the try block, so the warning handler below only covers
            // the database writes.
            UIStyleGroupList uiStyleGroupModelList = _uiThemeGridModelFactory.ConvertToUIStyleGroupList(_uiStyleGroupList);
            UIThemeList uIThemeModelList = _uiThemeGridModelFactory.ConvertToUIThemeList(_uiThemeGridList);
            try
            {
                // When any style group or theme already held by ThemeManager is flagged Changed,
                // the manager saves its own state; otherwise the converted lists are written and
                // the collected removals are deleted.
                if (_aMS.ThemeManager.StyleGroups.Any(g => g.Changed) || _aMS.ThemeManager.Themes.Any(t => t.Changed))
                {
                        _aMS.ThemeManager.SaveIntoDatabase(_aMS);
                } else
                {
                    _aMS.ThemeManager.SaveIntoDatabase(uiStyleGroupModelList, _aMS);
                    _aMS.ThemeManager.SaveIntoDatabase(uIThemeModelList, _aMS);;
                    _aMS.ThemeManager.DeleteFromDatabase(_removedObjects, _aMS);
                }
                
            }
            catch (Exception ex)
            {
                // On failure the message is shown and the method returns without rescanning, so
                // the tree and the in-memory lists keep their edits.
                AlfaGui.ShowWarning(ex.Message);
                return;
            }
            // Rescanning after a successful save reloads everything from ThemeManager, so the tree
            // matches what was stored.
            RescanTree(this);
        }

        /// <summary>
        /// Rebuilds the subtree from freshly read data and then tries to select the node that had
        /// the same full path before the rebuild.
        /// </summary>
        public override void RescanTree(Object aSelObj)
        {
            // save selected node path
            string selectedNodePath = null;
            if(SelectedNode != null)
                selectedNodePath = SelectedNode.FullPath;

            ReadData();
            // Roots are created only on a first scan (aSelObj null) or when the group root is
            // missing; the commands pass this, so the existing roots are reused and only their
            // children are rebuilt.
            if (aSelObj == null || _nodes.Find(GroupRootName, false).Count() == 0)
            {
                _groupRoot = _nodes.Add((QuanoLix.AlfaUIControlTexts.UIGroupRootNode.GetDescription()));
                _groupRoot.Name = GroupRootName;
                _groupRoot.StateImageKey = SubTreeType.UITheme.GetEnumName();
                _themeRoot = _nodes.Add((QuanoLix.AlfaUIControlTexts.UIThemeRootNode.GetDescription()));
                _themeRoot.StateImageKey = SubTreeType.UITheme.GetEnumName();
            }
            // Both builders clear their root's children first, so running them repeatedly does not
            // duplicate nodes.
            CreateUIGroupTreeNodes(aSelObj);
            CreateUIThemeTreeNodes(aSelObj);

            // restore selected node from saved node path
            if (selectedNodePath != null)
            {
                // The group root is searched first and then the theme root; if neither holds the
                // saved path, SelectedNode is left as it is.
                TreeNode foundNode = GetNodeByPath(_groupRoot, selectedNodePath);
                if(foundNode == null)
                    foundNode = GetNodeByPath(_themeRoot, selectedNodePath);
                if (foundNode != null)
                {
                    SelectedNode = foundNode;
                }
                // EnsureVisible expands the ancestors and scrolls, so the restored selection can
                // be seen.
                SelectedNode?.EnsureVisible();
            }
        }

        /// <summary>
        /// Fills the context menu for a node and returns true when this subtree supplied the items;
        /// each root node gets just its single create entry and a separator.
        /// </summary>
        public bool FillContextMenu(AlfaContextMenu cMenu, TreeNode aNode)
        {
            if (aNode == _themeRoot)
            {
                cMenu.Add(QuanoLix.AlfaUIControlTexts.UI_Create_New_Theme.GetDescription(), new ActionHandler(CmNewUITheme));
                cMenu.AddSeparator();
                return true;
            }
            else if (aNode == _groupRoot)
            {
                cMenu.Add(QuanoLix.AlfaUIControlTexts.UI_Create_New_StyleGroup.GetDescription(), new ActionHandler(CmNewUIStyleGroup));
                cMenu.AddSeparator();
                return true;
            }

            // Every other node is handled through its Tag.
            return AddContextMenu(aNode, aNode.Tag, cMenu);
        }

        /// <summary>
        /// Returns false for a Tag that is not a UIGrid, null included, since `is` fails on null; a
        /// null list from the builder still returns true, with no items added.
        /// </summary>
        private bool AddContextMenu(TreeNode aNode, object value, AlfaContextMenu cMenu)
        {
            if (!(value is UIGrid))
            {
                return false;
            }


            ThemeContextMenuModelList menus = _contextMenuBuilder.CreateContextMenu(aNode, value as UIGrid);

            if (menus == null) return true;

            foreach (ThemeContextMenuModel menu in menus)
            {


                AlfaUniEntry contextMenuItem = null;

                switch (menu.CommandType)
                {
                    case ThemeContextMenuCommandType.Command:
                        // Compares the handler's method name with the builder's Command string; a
                        // command that has no matching handler is skipped without any message.
                        ActionHandler cmd = _contectMenuList.FirstOrDefault(h => h.Method.Name.Equals(menu.Command));
                        if (cmd != null)
                        {
                            contextMenuItem = CreateContextMenu(cMenu, menu, cmd);
                        }

                        break;
                    case ThemeContextMenuCommandType.Separator:
                        cMenu.AddSeparator();
                        break;
                }

                // The model's Enabled flag is applied after the item is created; separators
                // produce no entry and are left untouched.
                if (contextMenuItem != null)
                    contextMenuItem.Enabled = menu.Enabled;

            }



            return true;
        }

        /// <summary>
        /// Delete, Copy and Paste use the menu's own predefined items, each bound to a new delegate
        /// for the same method; any other command is added with menu.Name as its text and the
        /// handler found by name.
        /// </summary>
        private AlfaUniEntry CreateContextMenu(AlfaContextMenu cMenu, ThemeContextMenuModel menu, ActionHandler cmd)
        {
            AlfaUniEntry entry = null;
            switch (menu.Command)
            {
                case "CmDelete":
                    entry = cMenu.CreateDeleteItem(new ActionHandler(CmDelete));
                    break;
                case "CmCopy":
                    entry = cMenu.CreateCopyItem(new ActionHandler(CmCopy));
                    break;
                case "CmPaste":
                    entry = cMenu.CreatePasteItem(new ActionHandler(CmPaste));
                    break;
                default:
                    entry = cMenu.Add(menu.Name, cmd);
                    break;
            }

            return entry;

        }

        /// <summary>
        /// Picks a property-grid descriptor from the node's Tag type after clearing the grid; if a
        /// Tag passes more than one of the casts below, the last matching descriptor is the one
        /// used.
        /// </summary>
        public override void SetPropertyGridObject(TreeNode aNode)
        {
            AlfaObjDescriptor descr = null;
            if (propGrid == null)
            {
                return;
            }
            propGrid.SelectedObject = null;
            if (aNode == null)
            {
                return;
            }

            UIStyleGroupGrid uIStyleGroupGrid = aNode.Tag as UIStyleGroupGrid;
            if (uIStyleGroupGrid != null)
            {
                descr = new ZendeLin.PropGridDescriptors.UIThemes.UIStyleGroup_DesignDescriptor(propGrid, uIStyleGroupGrid);
            }

            UIStyleGrid uIStyleGrid = aNode.Tag as UIStyleGrid;
            if (uIStyleGrid != null)
            {
                // A style node sits directly under its style group node (see
                // CreateUIGroupTreeNodes), so the descriptor is given that group as context.
                UIStyleGroupGrid uIStyleGroupGridParent = aNode.Parent.Tag as UIStyleGroupGrid;
                descr = new ZendeLin.PropGridDescriptors.UIThemes.UIStyles_DesignDescriptor(propGrid, uIStyleGrid, uIStyleGroupGridParent);
            }

            UIThemeGrid uIThemeGrid = aNode.Tag as UIThemeGrid;
            if (uIThemeGrid != null)
            {
                descr = new ZendeLin.PropGridDescriptors.UIThemes.UIThemes_DesignDescriptor(propGrid, uIThemeGrid);
            }

            UIStyleAttributeGrid uIStyleAttributeGrid = aNode.Tag as UIStyleAttributeGrid;
            if (uIStyleAttributeGrid != null)
            {
                // Attribute nodes sit under a style node, which sits under the group node, so the
                // group is two levels up.
                UIStyleGroupGrid uIStyleGroupGridParent = aNode.Parent.Parent.Tag as UIStyleGroupGrid;
                descr = new ZendeLin.PropGridDescriptors.UIThemes.UIStyleAttributes_DesignDescriptor(propGrid, uIStyleAttributeGrid, uIStyleGroupGridParent);
            }

            UIThemeStyleAttributeValueGrid uIStyleAttributeValueGrid = aNode.Tag as UIThemeStyleAttributeValueGrid;
            if (uIStyleAttributeValueGrid != null)
            {
                // Attribute value nodes are the leaves of the theme branch built in
                // CreateUIThemeTreeNodes.
                descr = new ZendeLin.PropGridDescriptors.UIThemes.UIThemeStyleAttributeValueGrids_DesignDescriptor(propGrid, uIStyleAttributeValueGrid);
            }

            if (descr != null)
            {
                propGrid.SelectedObject = descr;
                // Each selection creates a new descriptor, and both its member and method change
                // events are routed to OnNodeChanged.
                descr.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
                descr.OnMethodChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
            }
        }

        /// <summary>
        /// Applies a property-grid edit to the selected node's UIGrid through NodeChangeHandler,
        /// which also receives the style group list, then marks the node as changed; the sender is
        /// not used, only SelectedNode.
        /// </summary>
        public void OnNodeChanged(Object sender, AlfaDEventArgs e)
        {
            UIGrid uiGrid = SelectedNode.Tag as UIGrid;
            if (uiGrid == null)
                return;
            NodeChangeHandler nodeChangeHandler = new NodeChangeHandler(_aMS, uiGrid);
            nodeChangeHandler.NodeChange(e, SelectedNode, _uiStyleGroupList);

            SetChanges(SelectedNode);

            // After a change to the field named "Type" the descriptor is rebuilt, so the grid
            // reflects the new type.
            if (e.Field.Name.Equals("Type"))
            {
                SetPropertyGridObject(SelectedNode);
            }
        }

        internal void CmCopy(AlfaUniEntry anEntry)
        {

        }



        internal void CmPaste(AlfaUniEntry anEntry)
        {

        }

        /// <summary>
        /// Removes the selected node and records what NodeChangeHandler reports as deleted, for
        /// removal on the next save.
        /// </summary>
        internal void CmDelete(AlfaUniEntry anEntry)
        {
            TreeNode node = SelectedNode;
            UIGrid uiGrid = node.Tag as UIGrid;
            SetChanges(null);
            BeginUpdate();
            // The parent is selected before the node is removed, so the selection never points at
            // a detached node; BeginUpdate/EndUpdate wrap the change to hold off repainting.
            SelectedNode = node.Parent;
            node.Remove();
            NodeChangeHandler nodeChange = new NodeChangeHandler(_aMS, uiGrid);
            _removedObjects.AddRange(nodeChange.NodeDelete());
            EndUpdate();
        }

        /// <summary>
        /// Adds a style group under the group root with a name from GetUniqueName, flagged Changed,
        /// and selects it; it is made Public when ExpandManager.IsExpand is set.
        /// </summary>
        private void CmNewUIStyleGroup(AlfaUniEntry anEntry)
        {
            string groupName = _uiStyleGroupList.GetUniqueName();
            TreeNode node = _groupRoot.Nodes.Add(groupName);
            UIStyleGroupGrid uIStyleGroup = new UIStyleGroupGrid
            {
                Name = groupName,
                Changed = true,
                Caption = groupName,
            };
            node.Tag = uIStyleGroup;
            node.Name = groupName;
            node.StateImageKey = SubTreeType.UITheme.GetEnumName();
            if (_aMS.ExpandManager.IsExpand)
            {
                uIStyleGroup.Accessibility = AlfaAccessibility.Public;
            }
            _uiStyleGroupList.Add(uIStyleGroup);
            // Sets the expand manager's Changed flag, as the other create commands do.
            _aMS.ExpandManager.Changed = true;
            SelectedNode = node;
        }

        /// <summary>
        /// Same pattern as CmNewUIStyleGroup, but for a theme under the theme root and in the theme
        /// list.
        /// </summary>
        private void CmNewUITheme(AlfaUniEntry anEntry)
        {
            string uIThemeGridName = _uiThemeGridList.GetUniqueName();
            TreeNode node = _themeRoot.Nodes.Add(uIThemeGridName);
            UIThemeGrid uIThemeGrid = new UIThemeGrid
            {
                Name = uIThemeGridName,
                Changed = true,
                Caption = uIThemeGridName
            };
            node.Tag = uIThemeGrid;
            node.Name = uIThemeGridName;
            node.StateImageKey = SubTreeType.UITheme.GetEnumName();
            if (_aMS.ExpandManager.IsExpand)
            {
                uIThemeGrid.Accessibility = AlfaAccessibility.Public;
            }
            _uiThemeGridList.Add(uIThemeGrid);
            _aMS.ExpandManager.Changed = true;
            SelectedNode = node;
        }

        /// <summary>
        /// Copies a style group into the selected theme: each of its styles becomes a theme style,
        /// and each style attribute becomes a theme attribute value that starts from the
        /// attribute's Value.
        /// </summary>
        private void CmAddGroup(AlfaUniEntry anEntry)
        {
            if (SelectedNode == null) return;
            UIThemeGrid selectedGrid = SelectedNode.Tag as UIThemeGrid;
            List<string> existingGroup = selectedGrid.UIThemeStyleGroupGrids.Select(g => g.Name).ToList();
            AlfaObjSelectComboDlg alfaObjSelectComboDlg = new AlfaObjSelectComboDlg()
            {
                SelectionMode = System.Windows.Forms.SelectionMode.One,
                Text = AlfaCore.Tr.Translate("Select Style Group"),
            };
            // Offers only groups that the theme does not already contain by name and that have a
            // non-empty Reference.
            alfaObjSelectComboDlg.Items = _uiStyleGroupList.Where(ng => existingGroup.Contains(ng.Name) == false && AlfaReference.IsNullOrEmpty(ng.Reference) == false).Select(g => g.Name).ToList();

            DialogResult res = alfaObjSelectComboDlg.ShowDialog();
            alfaObjSelectComboDlg.Dispose();
            if (res != DialogResult.OK || alfaObjSelectComboDlg.SelectionCount == 0)
                return;

            string selectedGroup = null;
            // The loop keeps the last selected entry; with SelectionMode.One that is the only
            // entry.
            for (int i = 0; i < alfaObjSelectComboDlg.Selection.Count; i++)
            {
                selectedGroup = alfaObjSelectComboDlg.Selection[i].ToString();
            }

            UIStyleGroupGrid styleGroup = _uiStyleGroupList.FirstOrDefault(g => g.Name == selectedGroup);
            TreeNode groupNode = SelectedNode.Nodes.Add(styleGroup.Name);
            groupNode.Name = styleGroup.Name;

            UIThemeStyleGroupGrid themeStyleGroup = new UIThemeStyleGroupGrid
            {
                Name = styleGroup.Name,
                Reference = styleGroup.Reference,
                Type = styleGroup.Type,
                Theme = selectedGrid.Reference,
                Caption = styleGroup.Caption,
            };

            foreach (UIStyleGrid uiStyleGrid in styleGroup.UIStyles)
            {
                UIThemeStyleGrid uIThemeStyle = new UIThemeStyleGrid
                {
                    Name = uiStyleGrid.Name,
                    Changed = true,
                    StyleGroup = styleGroup.Reference,
                    Caption = uiStyleGrid.Caption,
                };

                themeStyleGroup.UIThemeStyleGrids.Add(uIThemeStyle);

                // Each tree node mirrors the object it is given as Tag, so the branch looks the
                // same as what CreateUIThemeTreeNodes would build from the lists.
                TreeNode node = groupNode.Nodes.Add(uiStyleGrid.Name);
                node.Name = uiStyleGrid.Name;
                node.Tag = uIThemeStyle;
                node.Name = uIThemeStyle.Name;
                node.StateImageKey = SubTreeType.UITheme.GetEnumName();

                foreach (UIStyleAttributeGrid uiStyleAttribute in uiStyleGrid.UIStyleAttributes)
                {

                    UIThemeStyleAttributeValueGrid uIThemeStyleAttributeValue = new UIThemeStyleAttributeValueGrid
                    {
                        Name = uiStyleAttribute.Name,
                        Changed = true,
                        Type = uiStyleAttribute.Type,
                        Style = uiStyleGrid.Reference,
                        StyleAttribute = uiStyleAttribute.Reference,
                        Theme = selectedGrid.Reference,
                        Value = uiStyleAttribute.Value
                    };

                    uIThemeStyle.UIStyleAttributeValues.Add(uIThemeStyleAttributeValue);

                    TreeNode newNode = node.Nodes.Add(uIThemeStyleAttributeValue.Name);
                    newNode.Name = uIThemeStyleAttributeValue.Name;
                    newNode.Tag = uIThemeStyleAttributeValue;
                    newNode.Name = uIThemeStyleAttributeValue.Name;
                    newNode.StateImageKey = SubTreeType.UITheme.GetEnumName();

                }


            }

            // The group is added to the theme found in _uiThemeGridList by Reference, the list
            // that the save converts; the group node's Tag is set only after all its children have
            // been built.
            _uiThemeGridList.FirstOrDefault(g => g.Reference.Equals(selectedGrid.Reference)).UIThemeStyleGroupGrids.Add(themeStyleGroup);
            groupNode.Tag = themeStyleGroup;
            SetChanges(selectedGrid);
        }

        /// <summary>
        /// Brings a theme style group in line with its source style group by adding any styles and
        /// attribute values that are missing by name; existing entries keep their values, and
        /// nothing is removed. Example: the source style "Header" has attributes A and B while the
        /// theme's Header has only A, so B is added with the source's default Value.
        /// </summary>
        private void CmUpdateThemeGroupAttributes(AlfaUniEntry anEntry)
        {
            if (SelectedNode == null) return;
            // The selected node is a theme style group, so its parent node holds the owning theme,
            // whose Reference is stamped on each new value.
            UIThemeGrid themeGrid = SelectedNode.Parent.Tag as UIThemeGrid;
            UIThemeStyleGroupGrid selectedGrid = SelectedNode.Tag as UIThemeStyleGroupGrid;

            UIStyleGroupGrid styleGroup = _uiStyleGroupList.FirstOrDefault(g => g.Reference.Equals(selectedGrid.Reference));

            foreach (UIStyleGrid uiStyleGrid in styleGroup.UIStyles)
            {
                UIThemeStyleGrid themeStyleGrid = selectedGrid.UIThemeStyleGrids.FirstOrDefault(s => s.Name.Equals(uiStyleGrid.Name));

                TreeNode themeStyleNode = null;
                if (themeStyleGrid == null)
                {
                    themeStyleGrid = new UIThemeStyleGrid
                    {
                        Name = uiStyleGrid.Name,
                        Changed = true,
                        StyleGroup = styleGroup.Reference,
                        Caption = uiStyleGrid.Caption,
                    };
                    selectedGrid.UIThemeStyleGrids.Add(themeStyleGrid);
                    themeStyleNode = SelectedNode.Nodes.Add(uiStyleGrid.Name);
                    themeStyleNode.Name = uiStyleGrid.Name;
                    themeStyleNode.Tag = themeStyleGrid;
                    themeStyleNode.Name = themeStyleGrid.Name;
                    themeStyleNode.StateImageKey = SubTreeType.UITheme.GetEnumName();
                }
                else
                {
                    // An existing style is found by node key, which matches the grid Name because
                    // every builder sets node.Name to it.
                    themeStyleNode = SelectedNode.Nodes.Find(themeStyleGrid.Name, false).FirstOrDefault();
                }

                foreach(UIStyleAttributeGrid uiStyleAttributeGrid in uiStyleGrid.UIStyleAttributes)
                {
                    UIThemeStyleAttributeValueGrid themeStyleAttributeValueGrid = themeStyleGrid.UIStyleAttributeValues.FirstOrDefault(s => s.Name.Equals(uiStyleAttributeGrid.Name));
                    if (themeStyleAttributeValueGrid == null)
                    {
                        themeStyleAttributeValueGrid = new UIThemeStyleAttributeValueGrid
                        {
                            Name = uiStyleAttributeGrid.Name,
                            Changed = true,
                            Type = uiStyleAttributeGrid.Type,
                            Style = uiStyleGrid.Reference,
                            StyleAttribute = uiStyleAttributeGrid.Reference,
                            Theme = themeGrid.Reference,
                            Value = uiStyleAttributeGrid.Value,
                            Caption = uiStyleAttributeGrid.Caption
                        };

                        themeStyleGrid.UIStyleAttributeValues.Add(themeStyleAttributeValueGrid);

                        TreeNode newNode = themeStyleNode.Nodes.Add(themeStyleAttributeValueGrid.Name);
                        newNode.Name = themeStyleAttributeValueGrid.Name;
                        newNode.Tag = themeStyleAttributeValueGrid;
                        newNode.Name = themeStyleAttributeValueGrid.Name;
                        newNode.StateImageKey = SubTreeType.UITheme.GetEnumName();
                    }
                }
            }

            SetChanges(selectedGrid);
        }

        /// <summary>
        /// Adds a uniquely named style under the selected style group and selects it; for protected
        /// or private group types it is filled with the default attributes at once.
        /// </summary>
        private void CmNewUIStyle(AlfaUniEntry anEntry)
        {
            if (SelectedNode == null) return;
            UIStyleGroupGrid styleGroup = SelectedNode.Tag as UIStyleGroupGrid;
            string name = styleGroup.GetUniqueStyleName();
            TreeNode node = SelectedNode.Nodes.Add(name);
            UIStyleGrid uIStyle = new UIStyleGrid
            {
                Name = name,
                Changed = true,
                Caption = name,
                StyleGroup = styleGroup.Reference,
            };
            node.Tag = uIStyle;
            node.Name = name;
            node.StateImageKey = SubTreeType.UITheme.GetEnumName();
            styleGroup.UIStyles.Add(uIStyle);
            _aMS.ExpandManager.Changed = true;
            SelectedNode = node;
            // CreateDefaultItems reads the group from node.Parent.Tag, which is the selected group
            // node here because the new node was just added under it.
            if (UIStyleGroup.IsProtectedGroupType(styleGroup.Type) || UIStyleGroup.IsPrivateGroup(styleGroup.Type))
            {
                CreateDefaultItems(node);
            }
        }

        /// <summary>
        /// Sets ExpandManager.Changed only when UpdateDefaultItems actually added at least one
        /// attribute.
        /// </summary>
        private void CmUpdateDefaultStyle(AlfaUniEntry anEntry)
        {
            if (SelectedNode == null) return;
            if (UpdateDefaultItems(SelectedNode) > 0)
            {
                _aMS.ExpandManager.Changed = true;
            }

        }

        /// <summary>
        /// Adds the default attributes to the selected style node and then marks the expand manager
        /// as changed.
        /// </summary>
        private void CmDefaultUIItems(AlfaUniEntry anEntry)
        {
            if (SelectedNode == null) return;
            CreateDefaultItems(SelectedNode);
            _aMS.ExpandManager.Changed = true;
        }

        /// <summary>
        /// Makes the selected theme the default through ThemeManager, then rescans so that the tree
        /// shows the reloaded state.
        /// </summary>
        private void CmSetAsDefaultTheme(AlfaUniEntry anEntry)
        {
            if (SelectedNode == null) return;
            UIThemeGrid uIThemeGrid = SelectedNode.Tag as UIThemeGrid;
            _aMS.ThemeManager.UpdateDefaultTheme(uIThemeGrid.Reference, _aMS);
            RescanTree(this);
        }

        /// <summary>
        /// Marks the selected theme as customer configurable and then rescans the tree.
        /// </summary>
        private void CmSetAsCustomerConfigurable(AlfaUniEntry anEntry)
        {
            if (SelectedNode == null) return;
            UIThemeGrid uIThemeGrid = SelectedNode.Tag as UIThemeGrid;
            UIThemeUtility.UpdateCustomerConfigurable(this._aMS, uIThemeGrid.Reference);
            RescanTree(this);
        }

        /// <summary>
        /// Appends every default attribute for the parent group's type, named by GetEnumName, to
        /// the style on this node, giving each one a tree node and setting Changed; unlike
        /// UpdateDefaultItems, it does not check for names already present.
        /// </summary>
        private void CreateDefaultItems(TreeNode node)
        {
            UIStyleGrid uIStyle = node.Tag as UIStyleGrid;
            UIStyleGroupGrid uIStyleGroupGrid = node.Parent.Tag as UIStyleGroupGrid;
            List<UIStyleAttribute> defaultUIStyleAttributeList = _uiThemeModelFactory.GetDefaultStyleAttributes(uIStyleGroupGrid.Type.GetEnumName());
            UIStyleGroupGrid styleGroup = _uiStyleGroupList.FirstOrDefault(g => g.Reference.Equals(uIStyleGroupGrid.Reference));
            foreach (UIStyleAttribute attrItem in defaultUIStyleAttributeList)
            {
                TreeNode newNode = node.Nodes.Add(attrItem.Name);
                UIStyleAttributeGrid newUIStyleAttributeGrid = new UIStyleAttributeGrid
                {
                    Name = attrItem.Name,
                    Value = attrItem.Value,
                    Style = uIStyle.Reference,
                    Caption = attrItem.Caption,
                    Changed = true,
                    Type = attrItem.Type
                };
                newNode.Tag = newUIStyleAttributeGrid;
                newNode.Name = attrItem.Name;
                newNode.StateImageKey = SubTreeType.UITheme.GetEnumName();
                uIStyle.UIStyleAttributes.Add(newUIStyleAttributeGrid);
            }
        }

        /// <summary>
        /// Adds only the default attributes whose names are not yet child node keys and returns how
        /// many were added. Example: the defaults are X, Y and Z and the node already has X, so Y
        /// and Z are added and the method returns 2.
        /// </summary>
        private int UpdateDefaultItems(TreeNode node)
        {
            UIStyleGrid uIStyle = node.Tag as UIStyleGrid;
            UIStyleGroupGrid uIStyleGroupGrid = node.Parent.Tag as UIStyleGroupGrid;
            List<UIStyleAttribute> defaultUIStyleAttributeList = _uiThemeModelFactory.GetDefaultStyleAttributes(uIStyleGroupGrid.Type.GetEnumName());
            UIStyleGroupGrid styleGroup = _uiStyleGroupList.FirstOrDefault(g => g.Reference.Equals(uIStyleGroupGrid.Reference));
            int count = 0;
            foreach (UIStyleAttribute attrItem in defaultUIStyleAttributeList)
            {
                if (node.Nodes.ContainsKey(attrItem.Name) == false)
                {
                    count++;
                    TreeNode newNode = node.Nodes.Add(attrItem.Name);
                    UIStyleAttributeGrid newUIStyleAttributeGrid = new UIStyleAttributeGrid
                    {
                        Name = attrItem.Name,
                        Value = attrItem.Value,
                        Caption = attrItem.Caption,
                        Style = uIStyle.Reference,
                        Changed = true,
                        Type = attrItem.Type
                    };
                    newNode.Tag = newUIStyleAttributeGrid;
                    newNode.Name = attrItem.Name;
                    newNode.StateImageKey = SubTreeType.UITheme.GetEnumName();
                    uIStyle.UIStyleAttributes.Add(newUIStyleAttributeGrid);
                }

            }

            return count;

        }

        /// <summary>
        /// Runs the same missing-defaults check as UpdateDefaultItems across every style under
        /// every group node and returns the total number of attributes added.
        /// </summary>
        int UpdateAllDefaultItems(TreeNode node)
        {
            int count = 0;
            foreach (TreeNode groupNode in _groupRoot.Nodes)
            {
                UIStyleGroupGrid uIStyleGroupGrid = groupNode.Tag as UIStyleGroupGrid;
                foreach (TreeNode childNode in groupNode.Nodes)
                {
                    UIStyleGrid uIStyle = childNode.Tag as UIStyleGrid;

                    List<UIStyleAttribute> defaultUIStyleAttributeList = _uiThemeModelFactory.GetDefaultStyleAttributes(uIStyleGroupGrid.Type.GetEnumName());
                    UIStyleGroupGrid styleGroup = _uiStyleGroupList.FirstOrDefault(g => g.Reference.Equals(uIStyleGroupGrid.Reference));
                    foreach (UIStyleAttribute attrItem in defaultUIStyleAttributeList)
                    {
                        if (childNode.Nodes.ContainsKey(attrItem.Name) == false)
                        {
                            count++;
                            TreeNode newNode = childNode.Nodes.Add(attrItem.Name);
                            UIStyleAttributeGrid newUIStyleAttributeGrid = new UIStyleAttributeGrid
                            {
                                Name = attrItem.Name,
                                Value = attrItem.Value,
                                Caption = attrItem.Caption,
                                Style = uIStyle.Reference,
                                Changed = true,
                                Type = attrItem.Type
                            };
                            newNode.Tag = newUIStyleAttributeGrid;
                            newNode.Name = attrItem.Name;
                            newNode.StateImageKey = SubTreeType.UITheme.GetEnumName();
                            uIStyle.UIStyleAttributes.Add(newUIStyleAttributeGrid);
                        }
                    }
                }
            }

            return count;
        }

        /// <summary>
        /// Adds a uniquely named attribute to the selected style, using the template from
        /// GetStyleAttribute for the style's group type; only Name, Caption and Type are taken from
        /// the template.
        /// </summary>
        private void CmNewStyleAttribute(AlfaUniEntry anEntry)
        {
            if (SelectedNode == null) return;
            UIStyleGrid selectedUIStyleGrid = SelectedNode.Tag as UIStyleGrid;

            // The owning group is found through the style's StyleGroup reference, not through the
            // parent node.
            UIStyleGroupGrid styleGroup = _uiStyleGroupList.FirstOrDefault(g => g.Reference.Equals(selectedUIStyleGrid.StyleGroup));
            UIStyleAttribute styleAttribute = _uiThemeModelFactory.GetStyleAttribute(styleGroup.Type.GetEnumName());
            styleAttribute.Name = selectedUIStyleGrid.GetUniqueStyleAttributeName();
            TreeNode node = SelectedNode.Nodes.Add(styleAttribute.Name);
            UIStyleAttributeGrid uIStyleAttribute = new UIStyleAttributeGrid
            {
                Name = styleAttribute.Name,
                Changed = true,
                Caption = styleAttribute.Caption,
                Style = selectedUIStyleGrid.Reference,
                Type = styleAttribute.Type
            };
            node.Tag = uIStyleAttribute;
            node.Name = styleAttribute.Name;
            node.StateImageKey = SubTreeType.UITheme.GetEnumName();
            selectedUIStyleGrid.UIStyleAttributes.Add(uIStyleAttribute);
            _aMS.ExpandManager.Changed = true;
        }

        /// <summary>
        /// Rebuilds the group branch on three levels (group, style, attribute), with each node
        /// keyed and tagged by its grid object; attributes are listed in ascending Order.
        /// </summary>
        private void CreateUIGroupTreeNodes(Object aSelObj)
        {
            _groupRoot.Nodes.Clear();
            foreach (UIStyleGroupGrid uIStyleGroupGrid in _uiStyleGroupList)
            {
                TreeNode node = _groupRoot.Nodes.Add(uIStyleGroupGrid.Name);
                node.Name = uIStyleGroupGrid.Name;
                node.Tag = uIStyleGroupGrid;
                node.StateImageKey = SubTreeType.UITheme.GetEnumName();
                foreach (UIStyleGrid uIStyleGrid in uIStyleGroupGrid.UIStyles)
                {
                    TreeNode childStyleNode = node.Nodes.Add(uIStyleGrid.Name);
                    childStyleNode.Name = uIStyleGrid.Name;
                    childStyleNode.Tag = uIStyleGrid;
                    childStyleNode.StateImageKey = SubTreeType.UITheme.GetEnumName();
                    foreach (UIStyleAttributeGrid attr in uIStyleGrid.UIStyleAttributes.OrderBy(itm => itm.Order).ToList())
                    {
                        TreeNode childAttrNode = childStyleNode.Nodes.Add(attr.Name);
                        childAttrNode.Name = attr.Name;
                        childAttrNode.Tag = attr;
                        childAttrNode.StateImageKey = SubTreeType.UITheme.GetEnumName();
                    }
                }
            }

        }

        /// <summary>
        /// Rebuilds the theme branch on four levels (theme, style group, style, attribute value);
        /// hidden themes are skipped while ExpandManager.IsExpand is set.
        /// </summary>
        private void CreateUIThemeTreeNodes(Object aSelObj)
        {
            _themeRoot.Nodes.Clear();
            foreach (UIThemeGrid uIThemeGrid in _uiThemeGridList)
            {
                if (ms.ExpandManager.IsExpand && uIThemeGrid.Visibility == Visibility.Hidden)
                    continue;

                TreeNode node = _themeRoot.Nodes.Add(uIThemeGrid.Name);
                node.Name = uIThemeGrid.Name;
                node.Tag = uIThemeGrid;
                node.StateImageKey = SubTreeType.UITheme.GetEnumName();
                foreach (UIThemeStyleGroupGrid uIThemeStyleGroupGrid in uIThemeGrid.UIThemeStyleGroupGrids)
                {
                    TreeNode childStyleNode = node.Nodes.Add(uIThemeStyleGroupGrid.Name);
                    childStyleNode.Name = uIThemeStyleGroupGrid.Name;
                    childStyleNode.Tag = uIThemeStyleGroupGrid;
                    childStyleNode.StateImageKey = SubTreeType.UITheme.GetEnumName();
                    foreach (UIThemeStyleGrid uIStyleGrid in uIThemeStyleGroupGrid.UIThemeStyleGrids)
                    {
                        TreeNode childAttrValueNode = childStyleNode.Nodes.Add(uIStyleGrid.Name);
                        childAttrValueNode.Name = uIStyleGrid.Name;
                        childAttrValueNode.Tag = uIStyleGrid;
                        childAttrValueNode.StateImageKey = SubTreeType.UITheme.GetEnumName();
                        foreach (UIThemeStyleAttributeValueGrid attr in uIStyleGrid.UIStyleAttributeValues)
                        {
                            TreeNode childAttrNode = childAttrValueNode.Nodes.Add(attr.Name);
                            childAttrNode.Name = attr.Name;
                            childAttrNode.Tag = attr;
                            childAttrNode.StateImageKey = SubTreeType.UITheme.GetEnumName();
                        }
                    }
                }
            }

        }

        /// <summary>
        /// ThemeManager is initialized from the model source before the convertor builds the grid
        /// lists, and both list fields are then replaced by what it returns; edits kept only in the
        /// previous lists are not carried over by this method.
        /// </summary>
        private void ReadData()
        {
            _aMS.ThemeManager.Initialize(_aMS);
            _uiStyleGroupList = _uiThemeGridModelFactory.GetUIStyleGroupGridList();
            _uiThemeGridList = _uiThemeGridModelFactory.GetUIThemeGridList();
        }
        /// <summary>
        /// Searches depth-first in pre-order for the first node whose FullPath equals the given
        /// path, returning null when none matches.
        /// </summary>
        private TreeNode GetNodeByPath(TreeNode treeNode, string path)
        {
            TreeNode foundNode = null;
            if (treeNode.FullPath.Equals(path))
            {
                return treeNode;
            }

            foreach (TreeNode childNode in treeNode.Nodes)
            {
                foundNode = GetNodeByPath(childNode, path);
                if (foundNode != null)
                    break;
            }

            return foundNode;
        }
    }

}
