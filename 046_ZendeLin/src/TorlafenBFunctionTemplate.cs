/*
 * Declares a design-time template for a business function as public fields carrying AlfaDMember
 * metadata (caption, key, group, editor and expand settings) and no code. The "Custom Help" fields
 * are grouped by that attribute value, and the members in the "Inherited properties" region follow
 * the same declaration pattern as those above it. Only customHelpIndex, standardHelpVisible,
 * automatedHelpIndex, bValidateAccess and bAdmin set EditInExpand to ExpandEditModes.All. Every
 * other field sets ReadOnly or leaves it unset.
 */
using QuanoLix;
using AlfaCore;
using System;
using System.ComponentModel;

namespace ZendeLin
{
    [AlfaClass("AlfaDesignTemplate")]
    public class AlfaBFunctionTemplate
    {

        [AlfaDMember("(Name)", "Name", EditInExpand = ExpandEditModes.ReadOnly,
            Description = "Enter a technical name for the custom explorer. This definition is mandatory. Spaces and special characters are not allowed.")]
        public string name;

        [AlfaDMember("Caption", "Caption", EditInExpand = ExpandEditModes.ReadOnly, HasConverter = false,
            Description = "Enter a caption to display for the custom explorer in the solution interface.")]
        public string caption;

        /// <summary>
        /// helpIndex and customHelpIndex set HasConverter = true, while the other two "Custom Help"
        /// fields do not. helpIndex stays ReadOnly for expand editing, while the other three
        /// members of the group allow all modes.
        /// </summary>
        [AlfaDMember("Standard Context-Sensitive Help Index", "HelpIndex", Group = "Custom Help", EditInExpand = ExpandEditModes.ReadOnly, HasConverter = true,
            Description = "Enter the name of the HTML file of the context-sensitive online Help for the selected custom explorer.")]
        public string helpIndex;

        [AlfaDMember("Custom Context-Sensitive Help URL", "CustomHelpIndex", Group = "Custom Help", EditInExpand = ExpandEditModes.All, HasConverter = true,
            Description = "Enter the name of the HTML file of the context-sensitive online Custom Help for the selected custom explorer.")]
        public string customHelpIndex;

        [AlfaDMember("Standard Context-Sensitive Help Visible", "StandardHelpVisible", Group = "Custom Help", EditInExpand = ExpandEditModes.All,
            Description = "Select False if the link to the standard online help should not be available and should not be displayed in the Help selector.")]
        public bool standardHelpVisible;

        /// <summary>
        /// automatedHelpIndex is the only field here that sets ShowInExpand = true, while items and
        /// bCachedDef set it to false.
        /// </summary>
        [AlfaDMember("Automated Assistant URL", "AutomatedHelpIndex", Group = "Custom Help", EditInExpand = ExpandEditModes.All, ShowInExpand = true,
            Description = "Enter an external URL to configure the automated online Help for the object. For example http://urlname/main.html.") ]
        public string automatedHelpIndex;

        [AlfaDMember("Group", "Group", Description = "Enter the name of the folder or select the folder that you want to structure the custom folder in.", EditInExpand = ExpandEditModes.ReadOnly, HasConverter = true)]
        public string group;

        [AlfaDMember("Description", "Comment", DesignEditorType = AlfaPropGridEditorTypes.TextEditor, Description = "Enter text providing information about the custom explorer.", EditInExpand = ExpandEditModes.ReadOnly)]
        public string comment;

        [AlfaDMember("XML Definition", "XmlDef", DesignEditorType = AlfaPropGridEditorTypes.TextEditor,
            Description = "The XML definition defines the content of the business function.", EditInExpand = ExpandEditModes.ReadOnly)]
        public string xmlDef;

        /// <summary>
        /// items is the only AlfaStrArray field in this template. It sets IsEditable = false, names
        /// the OrderObjectsDlg editor and has no EditInExpand setting.
        /// </summary>
        [AlfaDMember("Items", "Items", IsEditable = false, DesignEditorType = AlfaPropGridEditorTypes.OrderObjectsDlg,
            Description = "Click the Browse button to open the editor that allows you to sequence the graphic views, applications, explorers, and object views.",
            ShowInExpand = false)]
        public AlfaStrArray items;

        /// <summary>
        /// The DesignTemplate string uses the TypeName,AssemblyName form, naming
        /// IxviDexInfoTemplate in namespace ZendeLin and assembly ZendeLin. Renaming or moving that
        /// type means changing this string and the identical strings on the other templates'
        /// techInfo fields.
        /// </summary>
        [AlfaDMember("Tech Info", "TechInfo", DesignTemplate = "ZendeLin.IxviDexInfoTemplate,ZendeLin", Description = "Displays technical information about the implementation.", EditInExpand = ExpandEditModes.ReadOnly)]
        public int techInfo;

        //---- inherited properties ----
        #region Inherited properties

        [AlfaDMember("Usage Type", "UsageType", Description = "Displays the usage type for a custom explorer. This property can not be edited.", EditInExpand = ExpandEditModes.ReadOnly,
            DesignEditorType = AlfaPropGridEditorTypes.EnumEdit, EditStyle = "DropDown")]
        public FunctionUsageType usageType;

        /// <summary>
        /// icon is stored as an int but sets HasPicture = true and uses the IconSelector editor
        /// with a DropDown edit style. usageType above uses EnumEdit with the same DropDown style.
        /// </summary>
        [AlfaDMember("Icon", "Icon", Description = "Defines the name of the icon (32x32).", EditInExpand = ExpandEditModes.ReadOnly,
            DesignEditorType = AlfaPropGridEditorTypes.IconSelector, EditStyle = "DropDown", IsEditable = true, HasPicture = true)]
        public int icon;

        [AlfaDMember("Function Type", "FunctionType", Description = "Displays the type of functionality. This attribute should not be edited.", EditInExpand = ExpandEditModes.ReadOnly)]
        public BusinessFunctionType funType;

        /// <summary>
        /// bValidateAccess and bAdmin are plain booleans editable in all expand modes, unlike the
        /// ReadOnly accessibility and visibility fields below them.
        /// </summary>
        [AlfaDMember("Validate Access", "ValidateAccess", Description = "", EditInExpand = ExpandEditModes.All)]
        public bool bValidateAccess;

        [AlfaDMember("Restrict to Administrative User Profiles", "RestrictToAdminProfiles", Description = "", EditInExpand = ExpandEditModes.All)]
        public bool bAdmin;

        [AlfaDMember("Accessibility", "Accessibility", Description = "Select one of the predefined types.", EditInExpand = ExpandEditModes.ReadOnly)]
        public AlfaAccessibility accessibility;

        [AlfaDMember("Visibility", "Visibility", Description = "Select one of the predefined types.", EditInExpand = ExpandEditModes.ReadOnly)]
        public Visibility visibility;

        [AlfaDMember("Cached Definition", "CachedDef", ShowInExpand = false)]
        public bool bCachedDef;
        #endregion

    } //class TorlafenBFunctionTemplate
}
