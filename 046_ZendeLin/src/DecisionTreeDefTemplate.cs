/*
 * Declares the design template for a whole decision tree. Its AlfaDMember-tagged fields give each
 * member's caption, member name, editor and help text for the property grid.
 * DecisionTreeDefDescriptor passes this class's type string to its base constructor and keys its
 * overrides on the second attribute argument. A member name such as "ClassName", "Group",
 * "Stereotypes" or "Values" must therefore match the strings tested there.
 */
using System;
using System.ComponentModel;
using QuanoLix;
using AlfaCore;

namespace ZendeLin
{
    public class DecisionTreeDefTemplate
    {
        [AlfaDMember("(Name)", "Name", 
            EditInExpand = ExpandEditModes.All, Description = "Edit the technical name of the decision tree.")]
        public string name;

        /// <summary>
        /// For "ClassName" the descriptor reports a value list and limits input to it: the sorted
        /// class names of the model, led by an empty entry.
        /// </summary>
        [AlfaDMember("Class Name", "ClassName",
            EditInExpand = ExpandEditModes.All, HasConverter = true, Description = "Displays the base object class of the wizard. Any wizard check entries defined for this wizard may be executed as validation rules for objects of this object class in the context of the Execute Object Validation on Access functionality.")]
        public string className;

        /// <summary>
        /// It is not editable in place and uses the string-array editor. The descriptor fills the
        /// editor with the tree's current stereotypes and offers the stereotypes of the class named
        /// in Class Name.
        /// </summary>
        [AlfaDMember("Stereotypes", "Stereotypes", IsEditable = false,
            EditInExpand = ExpandEditModes.ReadOnly, DesignEditorType = AlfaPropGridEditorTypes.AlfaStrArray, Description = "Defines a list of stereotypes that are managable by this tree.")]
        public AlfaStrArray baseClasses;

        [AlfaDMember("Caption", "Caption",
            EditInExpand = ExpandEditModes.All, Description = "Enter a caption for the decision tree. The caption will be displayed in the header of the decision tree.")]
        public string caption;

        [AlfaDMember("Technical Comment", "TechComment", Description = "Specify a comment for the Decision Tree.")]
        public string techComment;

        /// <summary>
        /// The descriptor offers the existing decision-tree groups plus an empty entry. It does not
        /// limit input to that list, so a new group name can be typed.
        /// </summary>
        [AlfaDMember("Group", "Group", HasConverter = true,
            EditInExpand = ExpandEditModes.ReadOnly, Description = "Enter the name of a decision tree group to create a new group and assign the selected decision tree to it. The new wizard group will automatically be added to the explorer. Or select an existing decision tree group in the drop-down list to assign the selected decision tree to it.")]
        public string group;        

        [AlfaDMember("Tech Info", "TechInfo", EditInExpand = ExpandEditModes.ReadOnly, 
            DesignTemplate = "ZendeLin.IxviDexInfoTemplate,ZendeLin", Description = "Contains information about the implementation.")]
        public int techInfo;

        [AlfaDMember("Accessibility", "Accessibility", Description = "Select one of the predefined types.")]
        public AlfaAccessibility accessibility;

        [AlfaDMember("Visibility", "Visibility", Description = "Select one of the predefined types.")]
        public Visibility visibility;

        [AlfaDMember("Cached Definition", "CachedDef", ShowInExpand = false)]
        public bool bCachedDef;

        /// <summary>
        /// The descriptor answers OwnsValue with true for "Values". It builds the name list from
        /// the non-container properties of the class named in Class Name.
        /// </summary>
        [AlfaDMember("Values", "Values", IsEditable = false, DesignEditorType = AlfaPropGridEditorTypes.NameValueEditor,
            EditInExpand = ExpandEditModes.All, Description = "Contains default values list.")]
        public int values;

        [AlfaDMember("Width", "Width", ShowInExpand = true, EditInExpand = ExpandEditModes.ReadOnly)]        
        public int Width;

        [AlfaDMember("Height", "Height", ShowInExpand = true, EditInExpand = ExpandEditModes.ReadOnly)]        
        public int Height;

        /// <summary>
        /// The descriptor compares the tree's Type with DecisionTreeType.StereotypeSelector; in
        /// that case the class's Stereotype property is left out of the Values name list.
        /// </summary>
        [AlfaDMember("Type", "Type", ShowInExpand = true, 
            EditInExpand = ExpandEditModes.All)]
        public int type;
    }
}
