/*
 * Declares the design template for a decision tree node, listing through AlfaDMember attributes
 * the members the property grid shows. DecisionTreeNodeDefDescriptor names this class by its type
 * string.
 */
using System.ComponentModel;
using QuanoLix;
using AlfaCore;

namespace ZendeLin
{
    public class DecisionTreeNodeDefTemplate
    {
        [AlfaDMember("(Name)", "Name", IsEditable = false, 
            EditInExpand = ExpandEditModes.ReadOnly, Description = "Edit the technical name of the decision tree node.")]
        public string name;

        [AlfaDMember("Caption", "Caption", DesignEditorType = AlfaPropGridEditorTypes.TextEditor,
            EditInExpand = ExpandEditModes.ReadOnly, Description = "Enter a caption for the decision tree node. The caption will be displayed in the header of the decision tree.")]
        public string caption;

        [AlfaDMember("Short Caption", "ShortCaption",
            EditInExpand = ExpandEditModes.ReadOnly, Description = "Edit the short caption of the decision tree node to show in wizard step selector.")]
        public string shortCaption;

        /// <summary>
        /// The node descriptor hands the node's own Branches to the collection editor. It rebuilds
        /// a DecisionTreeBranchDefArray from the edited list, casting each item to
        /// DecisionTreeBranchDef.
        /// </summary>
        [AlfaDMember("Branches", "Branches", IsEditable = false,
            EditInExpand = ExpandEditModes.ReadOnly, DesignEditorType = AlfaPropGridEditorTypes.CollectionEditor, Description = "Order the sequence of the branches that have been assigned to the node.")]
        public int branches;

        [AlfaDMember("Show As Combobox", "ShowAsCombobox",
            EditInExpand = ExpandEditModes.All)]
        public bool bShowAsCombobox;
    }
}
