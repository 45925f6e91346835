using System;
using System.Windows.Forms;
using QuanoLix;
using ObdaLix;
using PrideRen;
using BellaTra;

namespace ZalsaLio
{
    public partial class PresentationModelTreeManager : DesignTreeManager
    {
        /// <summary>
        /// Walks up from the parent, so the node itself is never returned even when its own Tag is
        /// an object view. Returns null when no ancestor holds one.
        /// </summary>
        private TorlafenObjectViewDef GetParentObjectView(TreeNode aNode)
        {
            TorlafenObjectViewDef theView = null;
            TreeNode theNode = aNode.Parent;
            while (theNode != null)
            {
                if (theNode.Tag is TorlafenObjectViewDef)
                {
                    theView = theNode.Tag as TorlafenObjectViewDef;
                    break;
                }
                theNode = theNode.Parent;
            }
            return theView;
        }
        /// <summary>
        /// Resolves at most two levels: a button directly under a presentation, or a button nested
        /// in one button. Deeper button nesting returns null.
        /// </summary>
        private TorlafenPresentationDef GetPresentationObjectFromNode(TreeNode aNode)
        {
            if (aNode is not null && aNode.Tag is not null)
            {
                if (aNode.Tag is TorlafenPresentationDef)
                    return (TorlafenPresentationDef)aNode.Tag;
                else if (aNode.Tag is TorlafenButton && aNode.Parent.Tag is TorlafenPresentationDef)
                    return (TorlafenPresentationDef)aNode.Parent.Tag;
                else if (aNode.Tag is TorlafenButton && aNode.Parent.Tag is TorlafenButton)
                    return (TorlafenPresentationDef)aNode.Parent.Parent.Tag;
            }
            return null;
        }

        /// <summary>
        /// Mirrors GetPresentationObjectFromNode but returns the tree node rather than its Tag; the
        /// two must stay in step.
        /// </summary>
        private TreeNode GetPresentationNodeFromNode(TreeNode aNode)
        {
            if (aNode is not null && aNode.Tag is not null)
            {
                if (aNode.Tag is TorlafenPresentationDef)
                    return aNode;
                else if (aNode.Tag is TorlafenButton && aNode.Parent.Tag is TorlafenPresentationDef)
                    return aNode.Parent;
                else if (aNode.Tag is TorlafenButton && aNode.Parent.Tag is TorlafenButton)
                    return aNode.Parent.Parent;
            }
            return null;
        }
        /// <summary>
        /// Recurses upward through class entry, view, presentation, presentation item and button
        /// levels until a selector definition is found. Any other shape of chain yields null.
        /// </summary>
        private TorlafenSelectorDef GetSelectorDefFromNode(TreeNode aNode)
        {
            if (aNode is not null && aNode.Tag is not null)
            {
                if (aNode.Tag is TorlafenSelectorDef)
                    return (TorlafenSelectorDef)aNode.Tag;
                else if (aNode.Tag is TorlafenSelectorClassEntry && aNode.Parent.Tag is TorlafenSelectorDef)
                    return (TorlafenSelectorDef)aNode.Parent.Tag;
                else if (aNode.Tag is TorlafenViewDef && aNode.Parent is not null && aNode.Parent.Tag is TorlafenSelectorClassEntry)
                    return GetSelectorDefFromNode(aNode.Parent);
                else if (aNode.Tag is TorlafenPresentationDef && aNode.Parent is not null && aNode.Parent.Tag is TorlafenViewDef)
                    return GetSelectorDefFromNode(aNode.Parent);
                else if (aNode.Tag is TorlafenPresentationItemDef && aNode.Parent is not null && aNode.Parent.Tag is TorlafenPresentationDef)
                    return GetSelectorDefFromNode(aNode.Parent);
                else if (aNode.Tag is TorlafenButton && aNode.Parent is not null && aNode.Parent.Tag is TorlafenPresentationDef)
                    return GetSelectorDefFromNode(aNode.Parent);
                else
                    return null;
            }
            return null;
        }

        /// <summary>
        /// Acts on the currently selected node rather than on the sender.
        /// </summary>
        public void OnNodeMethodChanged(Object sender, TorlafenDEventArgs e)
        {
            TreeNode selectedNode = SelectedNode;
            if (selectedNode == null)
                return;
            // Tech info is updated before the owning definition is marked changed, so the recorded
            // change includes it.
            if (selectedNode.Tag is IIxviDexInfo)
                ((IIxviDexInfo)selectedNode.Tag).TechInfo.ChangeTechInfo();
            // A view entry belongs to whichever definition its parent holds; each branch marks
            // that owner so the edit is kept.
            if (selectedNode.Tag is TorlafenViewEntry)
            {
                var viewEntry = (TorlafenViewEntry)selectedNode.Tag;
                var nodeObj = selectedNode.Parent;
                if (nodeObj.Tag is TorlafenObjectViewDef)
                {
                    TorlafenObjectViewDef objView = (TorlafenObjectViewDef)nodeObj.Tag;
                    SetChanges(objView);
                }
                else if (nodeObj.Tag is TorlafenWorkSpaceDef)
                {
                    TorlafenWorkSpaceDef ws = (TorlafenWorkSpaceDef)nodeObj.Tag;
                    SetChanges(ws);
                }
                else if (nodeObj.Tag is TorlafenObjectCockpitDef)
                {
                    // For a cockpit, the owning object view sits one level higher, at the
                    // grandparent.
                    TorlafenObjectViewDef objView = (TorlafenObjectViewDef)nodeObj.Parent.Tag;
                    SetChanges(objView);
                }
                else
                {
                    // Any other parent is skipped unless the grandparent is class settings; then
                    // nothing is marked changed.
                    if (nodeObj.Parent.Tag is TorlafenClassSettings)
                    {
                        TorlafenClassSettings classSetings = (TorlafenClassSettings)nodeObj.Parent.Tag;
                        SetChanges(classSetings);
                    }
                }
            }
            else
                if (selectedNode.Tag is TorlafenObjectDef)
                SetChanges((TorlafenObjectDef)selectedNode.Tag);
            else
                SetChanges((TorlafenObjectDef)selectedNode.Parent.Tag);
        }
    }
}
