/*
 * Builds the right-click menu for a node of the theme designer tree as a list of
 * ThemeContextMenuModel entries, each with a display name and a command string. ContextMenuBuilder
 * asks the grid model for a UIContextMenu through GetContextMenuBuilder, keeps it in _builder and
 * hands it the TreeNode. Each UIContextMenu subclass then reads the owning style group or theme
 * from the node's Tag or an ancestor's Tag and picks its entries. While
 * _aMS.ExpandManager.IsExpand is set, entries are cut back according to whether that group or
 * theme is private, public or accessible. The returned list is only data; nothing here runs the
 * commands.
 */
using AlfaCore;
using QuanoLix;
using System;
using System.Windows.Forms;
using AlfaCore.UIThemes.Models;
using PrideRen.UIThemes.Models;


namespace PrideRen.UIThemes
{
    public class ContextMenuBuilder
    {
      
        /// <summary>
        /// Overwritten on every CreateContextMenu call, so it holds only the builder for the most
        /// recent grid.
        /// </summary>
        UIContextMenu _builder;
        AlfaModelSource _aMS;
        public ContextMenuBuilder(AlfaModelSource aMS)
        {
            _aMS = aMS;
        }

        /// <summary>
        /// A null result means the grid type supplies no builder, as the base UIGrid does. An empty
        /// list means a builder ran and left every entry out.
        /// </summary>
        public ThemeContextMenuModelList CreateContextMenu(TreeNode node, UIGrid grid)
        {
            _builder = grid.GetContextMenuBuilder(_aMS);

            if (_builder != null)
            {
                var contextMenus = _builder.CreateContextMenu(node);
                return contextMenus;
            }
            return null;
        }
    }
    /// <summary>
    /// Base for the per-grid menu builders; the model source gives subclasses the ExpandManager
    /// that switches them into restricted mode.
    /// </summary>
    public abstract class UIContextMenu   
    {
        public UIContextMenu(AlfaModelSource aMS)
        {
            _aMS = aMS;
        }
        public AlfaModelSource _aMS { get; set; }
        public abstract ThemeContextMenuModelList CreateContextMenu(TreeNode node);

    }

    public class UIStyleGroupContextMenuBuilder : UIContextMenu
    {
        UIStyleGroupGrid _uiGrid;
        public UIStyleGroupContextMenuBuilder(AlfaModelSource aMS, UIStyleGroupGrid uiGrid) : base(aMS)
        {
            _uiGrid = uiGrid;
        }

        /// <summary>
        /// Reads the group from node.Tag, so the node must be a style group node. Example: in
        /// expand mode, a public group of a defined, non-private type yields Create Style,
        /// separator, Delete. A private group yields an empty list.
        /// </summary>
        public override ThemeContextMenuModelList CreateContextMenu(TreeNode node)
        {
            var alfaRefs = new ThemeContextMenuModelList();
            var grid = node.Tag as UIStyleGroupGrid;
            if (_aMS.ExpandManager.IsExpand && grid.IsPrivate())
            {
                return alfaRefs;
            }
            // An Undefined group type gets no Create Style entry but still gets the separator.
            if (grid.Type != UIStyleGroupType.Undefined)
            {
                ThemeContextMenuModel cm = new ThemeContextMenuModel
                {
                    Name = "Create Style",
                    Command = "CmNewUIStyle"
                };
                alfaRefs.Add(cm);
            }

            var cmTest = new ThemeContextMenuModel
            {
                Command = "CmSeparator",
                CommandType = ThemeContextMenuCommandType.Separator
            };

            alfaRefs.Add(cmTest);
            // Outside expand mode Delete is always offered; in expand mode it needs both a
            // non-private group type and a public group.
            if (!_aMS.ExpandManager.IsExpand || (!UIStyleGroup.IsPrivateGroup(grid.Type) && grid.IsPublic()))
            {           
                ThemeContextMenuModel cm = new ThemeContextMenuModel
                {
                    Name = "Delete",
                    Command = "CmDelete"
                };
                alfaRefs.Add(cm);
            }

            return alfaRefs;
        }

    }
    public class UIStyleContextMenuBuilder : UIContextMenu
    {
        UIStyleGrid _uiStyleGrid;
        public UIStyleContextMenuBuilder(AlfaModelSource aMS, UIStyleGrid uiStyleGrid) : base(aMS)
        {
            _uiStyleGrid = uiStyleGrid;
        }

        /// <summary>
        /// The style group is taken from the parent node, so this expects a style node directly
        /// under a group node.
        /// </summary>
        public override ThemeContextMenuModelList CreateContextMenu(TreeNode node)
        {
            var alfaRefs = new ThemeContextMenuModelList();
            var grid = node.Parent.Tag as UIStyleGroupGrid;
            if (_aMS.ExpandManager.IsExpand && grid.IsPrivate())
            {
                return alfaRefs;
            }

            ThemeContextMenuModel cm = null;
            // Outside expand mode, or for custom attribute groups, both the create-attribute entry
            // and the update-default-style entry are added with their normal commands.
            if (!_aMS.ExpandManager.IsExpand || (UIStyleGroup.IsCustomAttributeGroup(grid.Type)))
            {
                cm = new ThemeContextMenuModel
                {
                    Name = AlfaUIControlTexts.UI_Create_StyleAttribute.GetDescription(),
                    Command = "CmNewStyleAttribute"
                };
                ThemeContextMenuModel defaultAttributeMenu = new ThemeContextMenuModel
                {
                    Name = "Update Default Style",
                    Command = "CmUpdateDefaultStyle"
                };


                alfaRefs.Add(cm);
                alfaRefs.Add(defaultAttributeMenu);
            }
            else
            {
                // In expand mode for other group types, a create entry appears only on a style
                // that has no attributes yet, and it issues CmDefaultUIItems instead of
                // CmNewStyleAttribute.
                if (_uiStyleGrid.UIStyleAttributes.Count == 0)
                {
                    cm = new ThemeContextMenuModel
                    {
                        Name = AlfaUIControlTexts.UI_Create_StyleAttribute.GetDescription(),
                        Command = "CmDefaultUIItems"
                    };
                    alfaRefs.Add(cm);
                }
            }

            // Only the create entry held in cm is greyed out when the group type has no enum name;
            // the update-default-style entry stays enabled.
            if (cm != null && grid.Type.GetEnumName() == null)
            {
                cm.Enabled = false;
            }

            var cmTest = new ThemeContextMenuModel
            {
                Command = "CmSeparator",
                CommandType = ThemeContextMenuCommandType.Separator
            };
            alfaRefs.Add(cmTest);
            if (!_aMS.ExpandManager.IsExpand || (!UIStyleGroup.IsPrivateGroup(grid.Type) && grid.IsPublic()))
            {
                ThemeContextMenuModel cmDel = new ThemeContextMenuModel
                {
                    Name = "Delete",
                    Command = "CmDelete"
                };
                alfaRefs.Add(cmDel);
            }
            return alfaRefs;
        }
    }

    public class UIStyleAttributeGridContextMenuBuilder : UIContextMenu
    {
        UIStyleAttributeGrid _uiItemGrid;
        public UIStyleAttributeGridContextMenuBuilder(AlfaModelSource aMS, UIStyleAttributeGrid uiItemGrid) : base(aMS)
        {
            _uiItemGrid = uiItemGrid;
        }

        /// <summary>
        /// The group is two levels up: attribute node, then style node, then group node.
        /// </summary>
        public override ThemeContextMenuModelList CreateContextMenu(TreeNode node)
        {
            var alfaRefs = new ThemeContextMenuModelList();
            var grid = node.Parent.Parent.Tag as UIStyleGroupGrid;
            if (_aMS.ExpandManager.IsExpand && grid.IsPrivate())
            {
                return alfaRefs;
            }

            // Delete is the only possible entry, and in expand mode it is offered only for custom
            // attribute groups, so the list may come back empty.
            if (!_aMS.ExpandManager.IsExpand || (_aMS.ExpandManager.IsExpand && UIStyleGroup.IsCustomAttributeGroup(grid.Type)))
            {
                ThemeContextMenuModel cm = new ThemeContextMenuModel
                {
                    Name = "Delete",
                    Command = "CmDelete"
                };
                alfaRefs.Add(cm);
            }
            return alfaRefs;
        }

    }
    public class UIThemeGridContextMenuBuilder : UIContextMenu
    {
        UIThemeGrid _uiThemeGrid;
        public UIThemeGridContextMenuBuilder(AlfaModelSource aMS, UIThemeGrid uiThemeGrid) : base(aMS)
        {
            _uiThemeGrid = uiThemeGrid;
        }

        public override ThemeContextMenuModelList CreateContextMenu(TreeNode node)
        {
            var alfaRefs = new ThemeContextMenuModelList();
            // Set-as-default is added before the accessibility check. A not-accessible theme in
            // expand mode can therefore still be made default, as long as it has a reference and
            // is not already the default.
            if (!AlfaReference.IsNullOrEmpty(_uiThemeGrid.Reference) && !_uiThemeGrid.Default)
            {
                var cmSetAsDefaultTheme = new ThemeContextMenuModel
                {
                    Name = AlfaUIControlTexts.UI_Set_DefaultTheme.GetDescription(),
                    Command = "CmSetAsDefaultTheme"
                };
                alfaRefs.Add(cmSetAsDefaultTheme);
            }
            if (_aMS.ExpandManager.IsExpand && _uiThemeGrid.Accessibility == AlfaAccessibility.NotAccessible)
            {
                return alfaRefs;
            }
          
            var cm = new ThemeContextMenuModel
            {
                Name = AlfaUIControlTexts.UI_Add_StyleGroup.GetDescription(),
                Command = "CmAddGroup"
            };
            alfaRefs.Add(cm);
            var cmTest = new ThemeContextMenuModel
            {
                Command = "CmSeparator",
                CommandType = ThemeContextMenuCommandType.Separator
            };
            alfaRefs.Add(cmTest);
            ThemeContextMenuModel cmDel = new ThemeContextMenuModel
            {
                Name = "Delete",
                Command = "CmDelete"
            };
            alfaRefs.Add(cmDel);
            return alfaRefs;
        }

    }
    public class UIThemeStyleGroupGridContextMenuBuilder : UIContextMenu
    {
        UIThemeStyleGroupGrid _uiThemeGroupGrid;
        public UIThemeStyleGroupGridContextMenuBuilder(AlfaModelSource aMS, UIThemeStyleGroupGrid uiThemeGroupGrid) : base(aMS)
        {
            _uiThemeGroupGrid = uiThemeGroupGrid;
        }

        public override ThemeContextMenuModelList CreateContextMenu(TreeNode node)
        {
            var alfaRefs = new ThemeContextMenuModelList();
            // The owning theme comes from the parent node, and in expand mode a theme that is not
            // public gets no entries. Otherwise the menu is update attributes followed by Delete,
            // with no separator.
            var grid = node.Parent.Tag as UIThemeGrid;
            if (_aMS.ExpandManager.IsExpand && !grid.IsPublic())
            {
                return alfaRefs;
            }
            var cm = new ThemeContextMenuModel
            {
                Name = AlfaUIControlTexts.UI_Update_ThemeStyleGroupAttribute.GetDescription(),
                Command = "CmUpdateThemeGroupAttributes"
            };
            alfaRefs.Add(cm);
            var cmDel = new ThemeContextMenuModel
            {
                Name = "Delete",
                Command = "CmDelete"
            };
            alfaRefs.Add(cmDel);
            return alfaRefs;
        }
    }
}
