using TorlafenCore;
using TorlafenCore.UIThemes;
using TorlafenCore.UIThemes.Models;
using PrideRen.UIThemes.Models;
using System;
using System.Text.Json.Serialization;
using System.Windows.Forms;

namespace PrideRen.UIThemes
{
    public interface IUIGrid
    {
        /// <summary>
        /// Called when the tree selection changes so the grid can show the selected node.
        /// </summary>
        void NodeChange(TorlafenDEventArgs e, TreeNode selectedNode, UIStyleGroupGridList uiGroupList);
        UIContextMenu GetContextMenuBuilder(TorlafenModelSource aMS);
        /// <summary>
        /// Returns the references removed by the delete.
        /// </summary>
        TorlafenRefArray NodeDelete(TorlafenModelSource aMS);
    }

    public interface IUIStyleGroupGrid : IUIGrid
    {
        /// <summary>
        /// Style group kind this grid edits, settable to retarget it.
        /// </summary>
        UIStyleGroupType Type { get; set; }
    }
    public interface IUIStyleAttributeGrid : IUIGrid
    {
        UIStyleAttributeValueType Type { get; set; }
    }
}
