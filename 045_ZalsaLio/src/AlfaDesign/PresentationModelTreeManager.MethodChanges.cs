/*
 * Finds the definition objects that own a node in a design tree by walking up TreeNode.Parent
 * links and checking each Tag's type, then marks the owning definition as changed when a node's
 * method changes. OnNodeMethodChanged acts on SelectedNode: it first refreshes tech info on the
 * node's tag, then picks the owner that receives SetChanges from the types of the node's and its
 * ancestors' tags. The lookup helpers keep no state and only read the tree.
 */
using System;
using System.Windows.Forms;
using QuanoLix;
using ObdaLix;
using PrideRen;
using BellaTra;

namespace AlfaDesign
{
    public partial class PresentationModelTreeManager : DesignTreeManager
    {
        /// <summary>
        /// Starts from the parent, so the node's own tag is never matched; returns the nearest
        /// AlfaObjectViewDef ancestor, or null once the loop passes the root.
        /// </summary>
        private AlfaObjectViewDef GetParentObjectView(TreeNode aNode)
        {
            AlfaObjectViewDef theView = null;
            TreeNode theNode = aNode.Parent;
            while (theNode != null)
            {
                if (theNode.Tag is AlfaObjectViewDef)
                {
                    theView = theNode.Tag as AlfaObjectViewDef;
                    break;
                }
                theNode = theNode.Parent;
            }
            return theView;
        }
        /// <summary>
        /// Accepts three shapes: a presentation node, a button directly under a presentation, or a
        /// button under a button under a presentation. Any deeper nesting or other tag gives null.
        /// </summary>
        private AlfaPresentationDef GetPresentationObjectFromNode(TreeNode aNode)
        {
            if (aNode is not null && aNode.Tag is not null)
            {
                if (aNode.Tag is AlfaPresentationDef)
                    return (AlfaPresentationDef)aNode.Tag;
                else if (aNode.Tag is AlfaButton && aNode.Parent.Tag is AlfaPresentationDef)
                    return (AlfaPresentationDef)aNode.Parent.Tag;
                else if (aNode.Tag is AlfaButton && aNode.Parent.Tag is AlfaButton)
                    return (AlfaPresentationDef)aNode.Parent.Parent.Tag;
            }
            return null;
        }

        /// <summary>
        /// Mirrors GetPresentationObjectFromNode branch for branch but returns the node instead of
        /// its tag, so both give matching answers for the same input.
        /// </summary>
        private TreeNode GetPresentationNodeFromNode(TreeNode aNode)
        {
            if (aNode is not null && aNode.Tag is not null)
            {
                if (aNode.Tag is AlfaPresentationDef)
                    return aNode;
                else if (aNode.Tag is AlfaButton && aNode.Parent.Tag is AlfaPresentationDef)
                    return aNode.Parent;
                else if (aNode.Tag is AlfaButton && aNode.Parent.Tag is AlfaButton)
                    return aNode.Parent.Parent;
            }
            return null;
        }
        /// <summary>
        /// Recursion climbs the chain button or item, presentation, view, class entry, selector.
        /// For example, a button under a presentation under a view under a class entry makes three
        /// recursive calls, and the class entry step returns its parent's selector. A break
        /// anywhere in the chain ends in null.
        /// </summary>
        private AlfaSelectorDef GetSelectorDefFromNode(TreeNode aNode)
        {
            if (aNode is not null && aNode.Tag is not null)
            {
                if (aNode.Tag is AlfaSelectorDef)
                    return (AlfaSelectorDef)aNode.Tag;
                else if (aNode.Tag is AlfaSelectorClassEntry && aNode.Parent.Tag is AlfaSelectorDef)
                    return (AlfaSelectorDef)aNode.Parent.Tag;
                else if (aNode.Tag is AlfaViewDef && aNode.Parent is not null && aNode.Parent.Tag is AlfaSelectorClassEntry)
                    return GetSelectorDefFromNode(aNode.Parent);
                else if (aNode.Tag is AlfaPresentationDef && aNode.Parent is not null && aNode.Parent.Tag is AlfaViewDef)
                    return GetSelectorDefFromNode(aNode.Parent);
                else if (aNode.Tag is AlfaPresentationItemDef && aNode.Parent is not null && aNode.Parent.Tag is AlfaPresentationDef)
                    return GetSelectorDefFromNode(aNode.Parent);
                else if (aNode.Tag is AlfaButton && aNode.Parent is not null && aNode.Parent.Tag is AlfaPresentationDef)
                    return GetSelectorDefFromNode(aNode.Parent);
                else
                    return null;
            }
            return null;
        }

        public void OnNodeMethodChanged(Object sender, AlfaDEventArgs e)
        {
            TreeNode selectedNode = SelectedNode;
            // Nothing is selected, so there is no owner to mark.
            if (selectedNode == null)
                return;
            // Tech info is updated before any owner is marked, whichever branch follows.
            if (selectedNode.Tag is IIxviDexInfo)
                ((IIxviDexInfo)selectedNode.Tag).TechInfo.ChangeTechInfo();
            // A view entry's owner depends on its parent; any other tag is taken as an object
            // definition itself, or else its parent's tag is cast to one.
            if (selectedNode.Tag is AlfaViewEntry)
            {
                var viewEntry = (AlfaViewEntry)selectedNode.Tag;
                var nodeObj = selectedNode.Parent;
                if (nodeObj.Tag is AlfaObjectViewDef)
                {
                    AlfaObjectViewDef objView = (AlfaObjectViewDef)nodeObj.Tag;
                    SetChanges(objView);
                }
                else if (nodeObj.Tag is AlfaWorkSpaceDef)
                {
                    AlfaWorkSpaceDef ws = (AlfaWorkSpaceDef)nodeObj.Tag;
                    SetChanges(ws);
                }
                else if (nodeObj.Tag is AlfaObjectCockpitDef)
                {
                    // A cockpit sits under an object view, so the owner is the grandparent's tag.
                    AlfaObjectViewDef objView = (AlfaObjectViewDef)nodeObj.Parent.Tag;
                    SetChanges(objView);
                }
                else
                {
                    // If the parent matches none of the known owners, only a class settings
                    // grandparent gets marked; otherwise no SetChanges call is made.
                    if (nodeObj.Parent.Tag is AlfaClassSettings)
                    {
                        AlfaClassSettings classSetings = (AlfaClassSettings)nodeObj.Parent.Tag;
                        SetChanges(classSetings);
                    }
                }
            }
            else
                if (selectedNode.Tag is AlfaObjectDef)
                SetChanges((AlfaObjectDef)selectedNode.Tag);
            else
                SetChanges((AlfaObjectDef)selectedNode.Parent.Tag);
        }
    }
}
