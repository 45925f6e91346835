using QuanoLix;
using TorlafenCore;

namespace ZendeLin
{
    /// <summary>
    /// Design template named by DecisionTreeBranchDefDescriptor through its type string.
    /// </summary>
    public class DecisionTreeBranchDefTemplate
    {
        [TorlafenDMember("(Name)", "Name", IsEditable = false,
            EditInExpand = ExpandEditModes.NonEditableAuto, Description = "Edit the technical name of the decision tree.")]
        public string name;

        [TorlafenDMember("Caption", "Caption", DesignEditorType = TorlafenPropGridEditorTypes.TextEditor,
            EditInExpand = ExpandEditModes.Visible, Description = "Enter a caption for the decision tree. The caption will be displayed in the header of the decision tree.")]
        public string caption;

        [TorlafenDMember("Default", "Default",
            EditInExpand = ExpandEditModes.VisibleAndEditable)]
        public bool bDefault;

        /// <summary>
        /// The int is a slot only; the descriptor's name-value hooks supply the branch values.
        /// </summary>
        [TorlafenDMember("Values", "Values", IsEditable = false, DesignEditorType = TorlafenPropGridEditorTypes.NameValueEditor,
            EditInExpand = ExpandEditModes.VisibleAndEditable, Description = "Contains branch value list.")]
        public int Values;
    }
}
