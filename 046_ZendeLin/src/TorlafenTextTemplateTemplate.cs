using System.ComponentModel;
using QuanoLix;
using TorlafenCore;

namespace ZendeLin
{
    [TorlafenClass("TorlafenDesignTemplate")]
    public class TorlafenTextTemplateTemplate
    {
        /// <summary>
        /// The parenthesised caption follows the usual property-grid habit of listing the name row
        /// first.
        /// </summary>
        [TorlafenDMember("(Name)", "Name",
            EditInExpand = ExpandEditModes.VisibleAndEditable, Description = "Enter a technical name for the custom text template.")]
        public string name;

        /// <summary>
        /// HasConverter supplies a list of existing groups to pick from.
        /// </summary>
        [TorlafenDMember("Group", "Group", HasConverter = true,
            EditInExpand = ExpandEditModes.Visible, Description = "Select the group that the custom text template belongs to.")]
        public string group;        

        /// <summary>
        /// The caption becomes the email subject, but concatenated workflow reminder emails do not
        /// show it.
        /// </summary>
        [TorlafenDMember("Caption", "Caption", HasConverter = false,
            EditInExpand = ExpandEditModes.Visible, Description = "Enter a caption for the text template. The caption is displayed in the Subject field of the email. Please note that the caption is not displayed in the Subject field for concatenated workflow reminder email notifications.")]
        public string caption;

        [TorlafenDMember("Technical Comment", "TechComment", Description = "Specify a comment for the text template.")]
        public string techComment;

        /// <summary>
        /// Variables in curly brackets must stay whole; only text outside the brackets should be
        /// edited, or a whole variable moved with its brackets.
        /// </summary>
        [TorlafenDMember("Text", "Text", DesignEditorType = TorlafenPropGridEditorTypes.TextEditor,
            EditInExpand = ExpandEditModes.Visible, Description = "Edit the text template. Modify any text outside of the curly brackets {} or move an entire variable (curly brackets and its expression) by means of cut and paste.")]
        public string xmlDef;

        [TorlafenDMember("Is HTML", "IsHtml", EditInExpand = ExpandEditModes.Visible, Description = "")]
        public TextType format;

        /// <summary>
        /// Like Local Settings, the int only hosts the nested ZendeLin.IxviDexInfoTemplate
        /// named by the string.
        /// </summary>
        [TorlafenDMember("Tech Info", "TechInfo", EditInExpand = ExpandEditModes.Visible, 
            DesignTemplate = "ZendeLin.IxviDexInfoTemplate,ZendeLin", Description = "For Briritor only. This information should not be edited.")]
        public int techInfo;

        [TorlafenDMember("Accessibility", "Accessibility", Description = "Select one of the predefined types.")]
        public TorlafenAccessibility accessibility;

        [TorlafenDMember("Visibility", "Visibility", Description = "Select one of the predefined types.")]
        public Visibility visibility;

        [TorlafenDMember("Cached Definition", "CachedDef", ShowInExpand = false)]
        public  bool bCachedDef;

        [TorlafenDMember("Help File", "HelpFile", ShowInExpand = false, Description = "")]
        public  string helpFile;
    }

    /// <summary>
    /// Design template for the text of one template in one locale.
    /// </summary>
    [TorlafenClass("TorlafenDesignTemplate")]
    public class TorlafenLocaleTextTemplateTemplate
    {
        /// <summary>
        /// HasConverter gives a list of locales; the key is DisplayName even though the field is
        /// name.
        /// </summary>
        [TorlafenDMember("Locale Name", "DisplayName", HasConverter = true,
            EditInExpand = ExpandEditModes.Visible, Description = "Select the language that this local text template is defined for.")]
        public string name;

        [TorlafenDMember("Caption", "Caption", HasConverter = false,
            EditInExpand = ExpandEditModes.Visible, Description = "Enter a caption for the text template. The caption is displayed in the Subject field of the email.")]
        public string caption;

        [TorlafenDMember("Text", "Text", 
            EditInExpand = ExpandEditModes.Visible, DesignEditorType = TorlafenPropGridEditorTypes.TextEditor, Description = "Edit the text template. Modify any text outside of the curly brackets {} or move an entire variable (curly brackets and its expression) by means of cut and paste.")]
        public string xmlDef;

    }

}
