/*
 * Defines what a theme grid must do: respond when a tree node is selected, build a context menu
 * from a model source, and delete a node from a model source.
 */
using AlfaCore;
using AlfaCore.UIThemes;
using AlfaCore.UIThemes.Models;
using PrideRen.UIThemes.Models;
using System;
using System.Text.Json.Serialization;
using System.Windows.Forms;

namespace PrideRen.UIThemes
{
    public interface IUIGrid
    {
        void NodeChange(AlfaDEventArgs e, TreeNode selectedNode, UIStyleGroupGridList uiGroupList);
        UIContextMenu GetContextMenuBuilder(AlfaModelSource aMS);
        AlfaRefArray NodeDelete(AlfaModelSource aMS);
    }

    /// <summary>
    /// Each derived contract adds only a settable Type: a style group type here, and an attribute
    /// value type below.
    /// </summary>
    public interface IUIStyleGroupGrid : IUIGrid
    {
        UIStyleGroupType Type { get; set; }
    }
    public interface IUIStyleAttributeGrid : IUIGrid
    {
        UIStyleAttributeValueType Type { get; set; }
    }
}
