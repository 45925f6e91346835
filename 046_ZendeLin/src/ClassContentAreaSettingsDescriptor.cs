/*
 * Defines the members shown when a class's content area is configured, and a descriptor that ties
 * content area settings to that template through its type-name string while passing the owning
 * class settings on to the base. Name and caption are read-only in the expanded view. The three
 * condition arrays sit in the "Conditions" group and are edited with the conditions-use editor.
 * The descriptor adds no behaviour of its own.
 */
using QuanoLix;
using PrideRen;

namespace ZendeLin
{
    public class ClassContentAreaSettingsTemplate
    {
        [AlfaDMember("Content Area", "Name", ShowInExpand = true, EditInExpand = ExpandEditModes.ReadOnly, Description = "")]
        public string caName;

        [AlfaDMember("Caption", "Caption", ShowInExpand = true, EditInExpand = ExpandEditModes.ReadOnly, Description = "")]
        public string caption;

        [AlfaDMember("Enable End User Created Pages", "EnableUserPagesConds", Group = "Conditions",
            DesignEditorType = AlfaPropGridEditorTypes.ConditionsUseEditor, Description = "")]
        public ExecutionObjectUseArray EnableCustomPagesConds;

        [AlfaDMember("Enable Add Content to Page", "EnableAddContentConds", Group = "Conditions",
            DesignEditorType = AlfaPropGridEditorTypes.ConditionsUseEditor, Description = "")]
        public ExecutionObjectUseArray EnableAddContentConds;

        [AlfaDMember("Show the 'Hide View' Option on Content Items", "HideViewVisibilityConditions", Group = "Conditions",
            DesignEditorType = AlfaPropGridEditorTypes.ConditionsUseEditor, Description = "")]
        public ExecutionObjectUseArray HideViewVisibilityConditions;
    }

    public class ClassContentAreaSettingsDescriptor : AlfaObjDescriptor
    {
        /// <summary>
        /// The template is found by the string
        /// "ZendeLin.ClassContentAreaSettingsTemplate,ZendeLin", so renaming or moving the template
        /// class means changing this string too.
        /// </summary>
        public ClassContentAreaSettingsDescriptor(IAlfaPropertyGrid aGrid, AlfaClassSettings clsSet, ClassContentAreaSettings caSet) 
            : base(aGrid, caSet, "Content Area Configuration", "ZendeLin.ClassContentAreaSettingsTemplate,ZendeLin", false, clsSet)
        {
        }
    }
}
