/*
 * Holds the editable models behind the theme designer tree (themes, style groups, styles, style
 * attributes and theme attribute values) plus the menu entry model that the builders return. Each
 * model derives from UIGrid and may override its three hooks. NodeChange reacts to a property edit
 * by marking the model Changed, syncing the TreeNode text and, for styles and groups, rejecting
 * duplicates. GetContextMenuBuilder returns the matching menu builder, and NodeDelete returns the
 * references to remove. The NodeChange overrides read the edited object from selectedNode.Tag or
 * its parent rather than from this, and the list classes add Prefix_n name generators and removal
 * helpers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using QuanoLix.Dev;
using QuanoLix;
using AlfaCore;
using AlfaCore.UIThemes.Models;

namespace PrideRen.UIThemes.Models
{
    /// <summary>
    /// One menu entry. Enabled starts true and only a builder clears it; separators are marked
    /// through CommandType rather than through a Name.
    /// </summary>
    public class ThemeContextMenuModel
    {
        public string Name { get; set; }
        public string Command { get; set; }
        public ThemeContextMenuCommandType CommandType { get; set; }
        public bool Enabled { get; set; } = true;
    }

    public class ThemeContextMenuModelList : List<ThemeContextMenuModel>
    {
    }
   
    /// <summary>
    /// Base model for every tree node. A grid without overrides offers no context menu (null
    /// builder) and deletes nothing (empty AlfaRefArray).
    /// </summary>
    public class UIGrid : IUIGrid
    {
        public string Name { get; set; } = string.Empty;
        public string Caption { get; set; } = string.Empty;
        public AlfaReference Reference { get; set; } = AlfaReference.Empty;
        /// <summary>
        /// Set by each NodeChange override on the edited node's model.
        /// </summary>
        public bool Changed { get; set; }
       
        public virtual void NodeChange(AlfaDEventArgs e, TreeNode selectedNode, UIStyleGroupGridList uiGroupList)
        { }
     
        public virtual UIContextMenu GetContextMenuBuilder(AlfaModelSource aMS)
        {
            return null;
        }

        public virtual AlfaRefArray NodeDelete(AlfaModelSource aMS)
        {
            return new AlfaRefArray();
        }
    }

    public class UIStyleAttributeGrid : UIGrid, IUIStyleAttributeGrid
    {
        public UIStyleAttributeValueType Type { get; set; } = UIStyleAttributeValueType.String;
        public object Value { get; set; } = string.Empty;
        public string Description { get; set; } = string.Empty;
        public int Order { get; set; } = -1;
        public AlfaReference Style { get; set; }

        /// <summary>
        /// Falls back to the value type's name when Name is blank or whitespace.
        /// </summary>
        public override string ToString()
        {
            if (string.IsNullOrWhiteSpace(Name))
            {
                return Type.ToString();
            }
            return Name;
        }
        /// <summary>
        /// The Name property check is case-insensitive, but the Type check uses exact Equals.
        /// Changing the type resets Value to an empty string rather than keeping a value of the old
        /// type.
        /// </summary>
        public override void NodeChange(AlfaDEventArgs e, TreeNode selectedNode, UIStyleGroupGridList uiGroupList)
        {

            UIStyleAttributeGrid uiStyleAttribute = selectedNode.Tag as UIStyleAttributeGrid;
            uiStyleAttribute.Changed = true;


            if (e.Property.Name.EqualsIgnoreCase(nameof(UIStyleAttributeGrid.Name)) && (!selectedNode.Text.Equals(uiStyleAttribute.Name)))
            {
                selectedNode.Text = uiStyleAttribute.Name;
            }

            if (e.Property.Name.Equals(nameof(UIStyleAttributeGrid.Type)))
            {
                uiStyleAttribute.Value = String.Empty;
       
            }
        }
        public override UIContextMenu GetContextMenuBuilder(AlfaModelSource aMS)
        {
            return new UIStyleAttributeGridContextMenuBuilder(aMS, this);
        }
        /// <summary>
        /// Deleting an attribute removes only its own reference.
        /// </summary>
        public override AlfaRefArray NodeDelete(AlfaModelSource aMS)
        {
            AlfaRefArray arrReferences = new AlfaRefArray();
            arrReferences.Add(Reference);
            return arrReferences;
        }
    }
    public class UIStyleAttributeGridList : List<UIStyleAttributeGrid>
    {
    }
    public class UIStyleGrid : UIGrid
    {
        public UIStyleAttributeGridList UIStyleAttributes { get; set; } = new UIStyleAttributeGridList();

        public AlfaReference StyleGroup { get; set; }

        public AlfaAccessibility Accessibility { get; set; }

        public Visibility Visibility { get; set; }

        /// <summary>
        /// Prefix for generated attribute names, giving StyleAttribute_1, StyleAttribute_2 and so
        /// on.
        /// </summary>
        private string UIStyleSttributeNamePrefix = "StyleAttribute";

        /// <summary>
        /// Shows the owning group reference while the style has no name yet.
        /// </summary>
        public override string ToString()
        {
            if(string.IsNullOrWhiteSpace(Name))
            {
                return StyleGroup.ToString();
            }
            return Name;
        }

        public override void NodeChange(AlfaDEventArgs e, TreeNode selectedNode, UIStyleGroupGridList uiGroupList)
        {
            UIStyleGrid uiStyle = selectedNode.Tag as UIStyleGrid;
            uiStyle.Changed = true;
            // The parent node must be the style group whose UIStyles list is searched for
            // duplicates.
            UIStyleGroupGrid nodeStyle = selectedNode.Parent.Tag as UIStyleGroupGrid;


            if (e.Property.Name.EqualsIgnoreCase(nameof(UIStyleGrid.Name)))
            {
                // Only more than one match is rejected, so a single style carrying the new name,
                // such as the edited one, passes.
                if (nodeStyle.UIStyles.Where(s => s.Name.Equals(e.NewValue)).Count() > 1)
                {
                    throw new AlfaSolutionException("Can not add duplicate style.");
                }
                selectedNode.Text = uiStyle.Name;

            }
            // When the edited property is the attribute list, every attribute in the new list is
            // flagged Changed as well.
            var list = e.NewValue as UIStyleAttributeGridList;
            if (list != null) list.ForEach((item) => { item.Changed = true; });
        }
        /// <summary>
        /// Searches upward for the first free suffix. The first loop pass rebuilds the same _1
        /// candidate before i moves on. With _1 and _2 taken, the candidates checked are _1, _1,
        /// _2, _3, and _3 is returned.
        /// </summary>
        public string GetUniqueStyleAttributeName()
        {
            int i = 1;
            var tmp = UIStyleSttributeNamePrefix + "_" + i.ToString();
            while (UIStyleAttributes.Exists((t) => t.Name == tmp))
            {
                tmp = UIStyleSttributeNamePrefix + "_" + i.ToString();
                i++;
            }
            return tmp;
        }
        public override UIContextMenu GetContextMenuBuilder(AlfaModelSource aMS)
        {
            return new UIStyleContextMenuBuilder(aMS, this);
        }
        public override AlfaRefArray NodeDelete(AlfaModelSource aMS)
        {
            AlfaRefArray arrReferences = new AlfaRefArray();
            arrReferences.Add(Reference);
            return arrReferences;
        }
    }
    public class UIStyleGridList : List<UIStyleGrid>
    {
    }
    public class UIStyleGroupGrid : UIGrid, IUIStyleGroupGrid, IAlfaDesignLightInfo, IIxviDexInfo
    {
        private string UIStyleNamePrefix = "Style";
        public UIStyleGridList UIStyles { get; set; } = new UIStyleGridList();

        public AlfaAccessibility Accessibility { get; set; }

        public Visibility Visibility { get; set; }

        public UIStyleGroupType Type { get; set; }

        public IxviDexInfo TechInfo { get; set; } = new IxviDexInfo(true, true);

        /// <summary>
        /// Same search as the attribute name generator, run over this group's styles and yielding
        /// Style_n.
        /// </summary>
        public string GetUniqueStyleName()
        {
            int i = 1;
            var tmp = UIStyleNamePrefix + "_" + i.ToString();
            while (UIStyles.Exists((t) => t.Name == tmp))
            {
                tmp = UIStyleNamePrefix + "_" + i.ToString();
                i++;
            }
            return tmp;
        }

        public override UIContextMenu GetContextMenuBuilder(AlfaModelSource aMS)
        {
            return new UIStyleGroupContextMenuBuilder(aMS, this);
        }
        /// <summary>
        /// A group still used by any theme cannot be deleted. The check runs before any reference
        /// is collected, so in that case nothing is returned.
        /// </summary>
        public override AlfaRefArray NodeDelete(AlfaModelSource aMS)
        {
            if (aMS.ThemeManager.Themes.HasGroup(Reference))
            {
                throw new AlfaSolutionException(AlfaError.UI_Group_Delete.GetDescription());
            }

            AlfaRefArray arrReferences = new AlfaRefArray();
            arrReferences.Add(Reference);
            return arrReferences;
        }

        public override void NodeChange(AlfaDEventArgs e, TreeNode selectedNode, UIStyleGroupGridList uiGroupList)
        {
            UIStyleGroupGrid groupAttribute = selectedNode.Tag as UIStyleGroupGrid;
            groupAttribute.Changed = true;
            // Switching to a private group type is allowed only while at most one group in the
            // list has that type. The type's enum name and description then overwrite Name and
            // Caption, so a private group is named after its type.
            if (e.Property.Name.EqualsIgnoreCase(nameof(UIStyleGroupGrid.Type)) && UIStyleGroup.IsPrivateGroup(e.NewValue.ToString()))
            {
                if (uiGroupList.Where(g => g.Type.Equals(e.NewValue)).Count() > 1)
                {
                    throw new AlfaSolutionException("Can not add more than one private group.");
                }
                groupAttribute.Name = groupAttribute.Type.GetEnumName();
                groupAttribute.Caption = groupAttribute.Type.GetDescription();
                selectedNode.Text = groupAttribute.Name;

            }
            if (e.Property.Name.EqualsIgnoreCase(nameof(UIStyleGroupGrid.Name)))
            {
                // Same more-than-one duplicate rule as for styles, applied across all groups in
                // uiGroupList.
                if (uiGroupList.Where(g => g.Name.Equals(e.NewValue)).Count() > 1)
                {
                    throw new AlfaSolutionException("Can not add duplicate group.");
                }
                selectedNode.Text = groupAttribute.Name;
            }
            // Runs on this instance after either branch, but is skipped when a duplicate check
            // throws.
            this.TechInfo.ChangeTechInfo();
        }
    }


    /// <summary>
    /// Passed to NodeChange as uiGroupList for the duplicate and private-type checks; generated
    /// names follow Group_n.
    /// </summary>
    public class UIStyleGroupGridList : List<UIStyleGroupGrid>
    {
        private string UIGroupNamePrefix = "Group";
        public string GetUniqueName()
        {
            int i = 1;
            var tmp = UIGroupNamePrefix + "_" + i.ToString();
            while (Exists((t) => t.Name == tmp))
            {
                tmp = UIGroupNamePrefix + "_" + i.ToString();
                i++;
            }
            return tmp;

        }
        /// <summary>
        /// Removes the first group with an equal reference. When none matches, FirstOrDefault
        /// yields null and Remove returns false unless the list holds a null entry.
        /// </summary>
        public bool RemoveByReference(AlfaReference alfaReference)
        {
            return Remove(this.FirstOrDefault(g => g.Reference.Equals(alfaReference)));
        }
        /// <summary>
        /// The name match is case-sensitive, unlike the case-insensitive property-name checks in
        /// NodeChange.
        /// </summary>
        public bool RemoveByName(string name)
        {
            return Remove(this.FirstOrDefault(g => g.Name.Equals(name)));
        }

    }
    public class UIThemeGrid : UIGrid, IAlfaDesignLightInfo, IIxviDexInfo
    {
        public bool Default { get; set; }
        public bool IsActive { get; set; }
        public bool CustomerConfigurable { get; set; }
        public UIThemeType Type { get; set; }
        public AlfaAccessibility Accessibility { get; set; }
        public Visibility Visibility { get; set; }

        public UIThemeStyleGroupGridList UIThemeStyleGroupGrids { get; set; } = new UIThemeStyleGroupGridList();
        public IxviDexInfo TechInfo { get; set; } = new IxviDexInfo(true, true);

        /// <summary>
        /// Rewrites the node text only when it differs from the new Name, then refreshes tech info
        /// on this theme.
        /// </summary>
        public override void NodeChange(AlfaDEventArgs e, TreeNode selectedNode, UIStyleGroupGridList uiGroupList)
        {
            UIThemeGrid groupAttribute = selectedNode.Tag as UIThemeGrid;
            groupAttribute.Changed = true;
            if (e.Property.Name.EqualsIgnoreCase(nameof(UIThemeGrid.Name)) && (!selectedNode.Text.Equals(groupAttribute.Name)))
            {
                selectedNode.Text = groupAttribute.Name;
            }
            this.TechInfo.ChangeTechInfo();
        }
        public override UIContextMenu GetContextMenuBuilder(AlfaModelSource aMS)
        {
            return new UIThemeGridContextMenuBuilder(aMS, this);
        }

        public override AlfaRefArray NodeDelete(AlfaModelSource aMS)
        {
            AlfaRefArray arrReferences = new AlfaRefArray();
            arrReferences.Add(Reference);
            return arrReferences;
        }

    }

    public class UIThemeGridList : List<UIThemeGrid>
    {
        string UIThemeNamePrefix = "Theme";
        /// <summary>
        /// Produces Theme_n with the same first-free-suffix search as the other generators.
        /// </summary>
        public string GetUniqueName()
        {
            int i = 1;
            var tmp = UIThemeNamePrefix + "_" + i.ToString();
            while (Exists((t) => t.Name == tmp))
            {
                tmp = UIThemeNamePrefix + "_" + i.ToString();
                i++;
            }
            return tmp;

        }

    }
    public class UIThemeStyleAttributeValueGrid : UIGrid
    {
        public UIStyleAttributeValueType Type { get; set; }
        public object Value { get; set; } = string.Empty;
        public AlfaReference Style { get; set; }
        public AlfaReference Theme { get; set; }
        public AlfaReference StyleAttribute { get; set; }

        /// <summary>
        /// Only flags the edited value as Changed, with no node-text sync or duplicate check.
        /// </summary>
        public override void NodeChange(AlfaDEventArgs e, TreeNode selectedNode, UIStyleGroupGridList uiGroupList)
        {

            UIThemeStyleAttributeValueGrid themeValue = selectedNode.Tag as UIThemeStyleAttributeValueGrid;
            themeValue.Changed = true;
        }
        public override AlfaRefArray NodeDelete(AlfaModelSource aMS)
        {
            AlfaRefArray arrReferences = new AlfaRefArray();
            arrReferences.Add(Reference);
            return arrReferences;
        }
    }
    public class UIThemeStyleAttributeValueGridList : List<UIThemeStyleAttributeValueGrid>
    {
    }
    public class UIThemeStyleGrid : UIGrid
    {
        public UIThemeStyleAttributeValueGridList UIStyleAttributeValues { get; set; } =
            new UIThemeStyleAttributeValueGridList();
        public AlfaReference StyleGroup { get; set; }

        public override void NodeChange(AlfaDEventArgs e, TreeNode selectedNode, UIStyleGroupGridList uiGroupList)
        {
            UIThemeStyleAttributeValueGrid themeValue = selectedNode.Tag as UIThemeStyleAttributeValueGrid;
            themeValue.Changed = true;
        }
        public override AlfaRefArray NodeDelete(AlfaModelSource aMS)
        {
            AlfaRefArray arrReferences = new AlfaRefArray();
            arrReferences.Add(Reference);
            return arrReferences;
        }
    }
    public class UIThemeStyleGridList : List<UIThemeStyleGrid>
    {
    }
    public class UIThemeStyleGroupGrid : UIGrid, IAlfaDesignLightInfo
    {
        public AlfaReference Theme { get; set; } = AlfaReference.Empty;
        public UIThemeStyleGridList UIThemeStyleGrids { get; set; } = new UIThemeStyleGridList();

        public UIStyleGroupType Type { get; set; }
        public AlfaAccessibility Accessibility { get; set; }
        public Visibility Visibility { get; set; }

        public override void NodeChange(AlfaDEventArgs e, TreeNode selectedNode, UIStyleGroupGridList uiGroupList)
        {
            UIThemeGrid groupAttribute = selectedNode.Tag as UIThemeGrid;
            groupAttribute.Changed = true;
            if (e.Property.Name.EqualsIgnoreCase(nameof(UIThemeGrid.Name)) && (!selectedNode.Text.Equals(groupAttribute.Name)))
            {
                selectedNode.Text = groupAttribute.Name;
            }
        }
        public override UIContextMenu GetContextMenuBuilder(AlfaModelSource aMS)
        {
            return new UIThemeStyleGroupGridContextMenuBuilder(aMS, this);
        }
        /// <summary>
        /// Collects the references of every attribute value under every theme style of this group,
        /// not the group's own reference. Example: two theme styles holding three and two values
        /// give five references, and a group with no values gives an empty array.
        /// </summary>
        public override AlfaRefArray NodeDelete(AlfaModelSource aMS)
        {
            return new AlfaRefArray(this.UIThemeStyleGrids.SelectMany(s => s.UIStyleAttributeValues).Select(s => s.Reference));
        }
    }

    public class UIThemeStyleGroupGridList : List<UIThemeStyleGroupGrid>
    {
        string UIThemeNamePrefix = "Theme";
        /// <summary>
        /// Names entries Theme_n, using the same search as UIThemeGridList but over this list.
        /// </summary>
        public string GetUniqueName()
        {
            int i = 1;
            var tmp = UIThemeNamePrefix + "_" + i.ToString();
            while (Exists((t) => t.Name == tmp))
            {
                tmp = UIThemeNamePrefix + "_" + i.ToString();
                i++;
            }
            return tmp;

        }



    }
}
