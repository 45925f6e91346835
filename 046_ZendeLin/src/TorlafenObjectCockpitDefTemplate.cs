/*
 * Declares a design-time template for an object cockpit as public fields with AlfaDMember metadata
 * and no logic. Its name sets EditInExpand to All, while className uses IsReadOnly = true instead
 * of any EditInExpand setting. The help fields form a "Custom Help" group, bSaveContext sits alone
 * in "Expert" and VisibilityConditions sits in "Conditions".
 */
using QuanoLix;
using AlfaCore;
using System;
using System.ComponentModel;

namespace ZendeLin
{
    [AlfaClass("AlfaDesignTemplate")]
    public class AlfaObjectCockpitDefTemplate
    {

        [AlfaDMember("(Name)", "Name", EditInExpand = ExpandEditModes.All, Description = "Enter a unique technical name for the object cockpit. this name is only used for configuration purposes.")]
        public string name;

        [AlfaDMember("Class Name", "ClassName", IsReadOnly = true, Description = "Displays the object class name of the object cockpit.")]
        public string className;

        [AlfaDMember("Caption", "Caption", EditInExpand = ExpandEditModes.All, Description = "Enter a caption to display for the view in the object cockpit. If no caption is displayed, the standard view caption will be displayed.")]
        public string caption;

        /// <summary>
        /// bHasToolbar's key is "HasToolBar", which differs in case from the field name. The
        /// attribute carries that key string as written, whatever the field is called.
        /// </summary>
        [AlfaDMember("Show Toolbar", "HasToolBar", EditInExpand = ExpandEditModes.All, Description = "Flag controls if tool bar must be shown.")]
        public bool bHasToolbar;

        [AlfaDMember("Save Context", "SaveContext", Description = "Saves the settings of the controls.", ShowInExpand = true, Group = "Expert")]
        public bool bSaveContext;

        /// <summary>
        /// helpIndex is ReadOnly for expand editing, while customHelpIndex, standardHelpVisible and
        /// automatedHelpIndex allow all modes, the same split as in the business function template.
        /// None of them sets HasConverter here.
        /// </summary>
        [AlfaDMember("Standard Context-Sensitive Help Index", "HelpIndex", Description = "Enter the HTML file for the standard context-sensitive Help.", EditInExpand = ExpandEditModes.ReadOnly, Group = "Custom Help")]
        public string helpIndex;

        [AlfaDMember("Custom Context-Sensitive Help URL", "CustomHelpIndex", Description = "Enter a URL to the custom context-sensitive Help. If no value is specified, the HTML file specified in the Standard Context-Sensitive Help Index attribute will be shown.", EditInExpand = ExpandEditModes.All, Group = "Custom Help")]
        public string customHelpIndex;

        [AlfaDMember("Standard Context-Sensitive Help Visible", "StandardHelpVisible", Description = "Select False if the link to the standard online help should not be available and should not be displayed in the Help selector.", EditInExpand = ExpandEditModes.All, Group = "Custom Help")]
        public bool standardHelpVisible;

        [AlfaDMember("Automated Assistant URL", "AutomatedHelpIndex", Group = "Custom Help", EditInExpand = ExpandEditModes.All, ShowInExpand = true,
            Description = "Enter an external URL to configure the automated online Help for the object. For example http://urlname/main.html.")]
        public string automatedHelpIndex;

        /// <summary>
        /// VisibilityConditions is an ExecutionObjectUseArray edited through ConditionsUseEditor.
        /// It sets no EditInExpand or ShowInExpand value.
        /// </summary>
        [AlfaDMember("Visibility Conditions", "VisibilityConditions", Description = "", Group = "Conditions", DesignEditorType = AlfaPropGridEditorTypes.ConditionsUseEditor)]
        public ExecutionObjectUseArray VisibilityConditions;

    } //class TorlafenObjectCockpitDefTemplate
}
