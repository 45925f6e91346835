using QuanoLix;
using TorlafenCore;
using PrideRen;

namespace ZendeLin
{
    /// <summary>
    /// Member template for class operation settings: operation name, caption, access right, default
    /// editor, selector, conditions, icon and button location.
    /// </summary>
    [TorlafenClass("TorlafenDesignTemplate")]
    public class TorlafenClassOperSettingsTemplate
    {

        [TorlafenDMember("Operation Name", "OperName", EditInExpand = ExpandEditModes.Design, HasConverter = true)]
        public string operName;

        [TorlafenDMember("Caption", "Caption", EditInExpand = ExpandEditModes.Design)]
        public string caption;

        [TorlafenDMember("Access in User Interface", "AccessRight", ShowInExpand = true,
                              EditInExpand = ExpandEditModes.Design, Description = "")]
        public ViewAccessRight access;

        [TorlafenDMember("Default Editor", "View", IsEditable = true, HasConverter = true, Group = "Views", EditInExpand = ExpandEditModes.Design)]
        public string aView;

        [TorlafenDMember("Selector Definition", "Selector", EditInExpand = ExpandEditModes.Design, IsEditable = true, HasConverter = true)]
        public string selector;

        [TorlafenDMember("Visibility Conditions", "VisibilityConditions", Group = "Conditions", DesignEditorType = TorlafenPropGridEditorTypes.ConditionArray, Description = "")]
        public ExecutionObjectUseArray VisibilityConditions;

        /// <summary>
        /// Takes a single condition, unlike the visibility conditions, which take an array.
        /// </summary>
        [TorlafenDMember("Read-Only Condition", "ReadOnlyCondition", Group = "Conditions", DesignEditorType = TorlafenPropGridEditorTypes.OneConditionArray, Description = "")]
        public TorlafenExecObjectUsage ReadOnlyCondition;

        /// <summary>
        /// Icon is stored as an int and edited through the picture source editor.
        /// </summary>
        [TorlafenDMember("Icon", "Picture", Group = "User Interface", EditInExpand = ExpandEditModes.Design, IsEditable = true, HasPicture = true, DesignEditorType = TorlafenPropGridEditorTypes.PictureSource, Description = "Defines the name of the icon.")]
        public int icon;

        [TorlafenDMember("Button Location", "Location", Description = "Select one of the predefined values.",
                            EditInExpand = ExpandEditModes.Design, Group = "User Interface")]
        public ButtonLocation btnLoc;
    }
}
