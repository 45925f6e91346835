/*
 * Declares the design template for a decision tree branch. Its public fields, each tagged with
 * AlfaDMember, list the members the property grid shows for a branch.
 * DecisionTreeBranchDefDescriptor names this class by its type string when it is built.
 */
using QuanoLix;
using AlfaCore;

namespace ZendeLin
{
    public class DecisionTreeBranchDefTemplate
    {
        [AlfaDMember("(Name)", "Name", IsEditable = false,
            EditInExpand = ExpandEditModes.ReadOnly, Description = "Edit the technical name of the decision tree.")]
        public string name;

        [AlfaDMember("Caption", "Caption", DesignEditorType = AlfaPropGridEditorTypes.TextEditor,
            EditInExpand = ExpandEditModes.ReadOnly, Description = "Enter a caption for the decision tree. The caption will be displayed in the header of the decision tree.")]
        public string caption;

        [AlfaDMember("Default", "Default",
            EditInExpand = ExpandEditModes.All)]
        public bool bDefault;

        /// <summary>
        /// The branch descriptor answers OwnsValue with true for "Values" and builds the names for
        /// this member in GetNameList from the owning tree's class.
        /// </summary>
        [AlfaDMember("Values", "Values", IsEditable = false, DesignEditorType = AlfaPropGridEditorTypes.NameValueEditor,
            EditInExpand = ExpandEditModes.All, Description = "Contains branch value list.")]
        public int Values;
    }
}
