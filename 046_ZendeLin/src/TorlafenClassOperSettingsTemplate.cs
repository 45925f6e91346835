/*
 * Defines the property-grid members for an operation configured on a class. Each attributed field
 * becomes a member, and its attribute gives the caption, the bound member name and the editing
 * options. Name, caption, view, selector, icon and button location are read-only in the expanded
 * view. Visibility uses the array condition editor and read-only uses the single condition editor,
 * both in the Conditions group; the icon and button location sit under User Interface.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ZendeLin
{
    [AlfaClass("AlfaDesignTemplate")]
    public class AlfaClassOperSettingsTemplate
    {

        [AlfaDMember("Operation Name", "OperName", EditInExpand = ExpandEditModes.ReadOnly, HasConverter = true)]
        public string operName;

        [AlfaDMember("Caption", "Caption", EditInExpand = ExpandEditModes.ReadOnly)]
        public string caption;

        [AlfaDMember("Access in User Interface", "AccessRight", ShowInExpand = true,
                              EditInExpand = ExpandEditModes.ReadOnly, Description = "")]
        public ViewAccessRight access;

        [AlfaDMember("Default Editor", "View", IsEditable = true, HasConverter = true, Group = "Views", EditInExpand = ExpandEditModes.ReadOnly)]
        public string aView;

        [AlfaDMember("Selector Definition", "Selector", EditInExpand = ExpandEditModes.ReadOnly, IsEditable = true, HasConverter = true)]
        public string selector;

        [AlfaDMember("Visibility Conditions", "VisibilityConditions", Group = "Conditions", DesignEditorType = AlfaPropGridEditorTypes.ConditionsUseEditor, Description = "")]
        public ExecutionObjectUseArray VisibilityConditions;

        [AlfaDMember("Read-Only Condition", "ReadOnlyCondition", Group = "Conditions", DesignEditorType = AlfaPropGridEditorTypes.ConditionUseEditor, Description = "")]
        public AlfaExecObjectUsage ReadOnlyCondition;

        /// <summary>
        /// The icon is kept as an int and shown as a picture chosen through the icon selector.
        /// </summary>
        [AlfaDMember("Icon", "Picture", Group = "User Interface", EditInExpand = ExpandEditModes.ReadOnly, IsEditable = true, HasPicture = true, DesignEditorType = AlfaPropGridEditorTypes.IconSelector, Description = "Defines the name of the icon.")]
        public int icon;

        [AlfaDMember("Button Location", "Location", Description = "Select one of the predefined values.",
                            EditInExpand = ExpandEditModes.ReadOnly, Group = "User Interface")]
        public ButtonLocation btnLoc;
    }
}
