/*
 * Declares the design templates for a custom text template and for one of its locale-specific
 * variants. Their AlfaDMember attributes give the grid's caption, member name, editor and help
 * text. The text template adds group, accessibility, visibility and technical info, while the
 * locale variant holds only a locale name, caption and text.
 */
using System.ComponentModel;
using QuanoLix;
using AlfaCore;

namespace ZendeLin
{
    [AlfaClass("AlfaDesignTemplate")]
    public class AlfaTextTemplateTemplate
    {
        [AlfaDMember("(Name)", "Name",
            EditInExpand = ExpandEditModes.All, Description = "Enter a technical name for the custom text template.")]
        public string name;

        /// <summary>
        /// HasConverter is set, as on the decision tree Group member, whose descriptor offers the
        /// existing groups.
        /// </summary>
        [AlfaDMember("Group", "Group", HasConverter = true,
            EditInExpand = ExpandEditModes.ReadOnly, Description = "Select the group that the custom text template belongs to.")]
        public string group;        

        [AlfaDMember("Caption", "Caption", HasConverter = false,
            EditInExpand = ExpandEditModes.ReadOnly, Description = "Enter a caption for the text template. The caption is displayed in the Subject field of the email. Please note that the caption is not displayed in the Subject field for concatenated workflow reminder email notifications.")]
        public string caption;

        [AlfaDMember("Technical Comment", "TechComment", Description = "Specify a comment for the text template.")]
        public string techComment;

        /// <summary>
        /// The field is named xmlDef but binds to member "Text"; variables sit in curly brackets
        /// and, per the description, are moved whole.
        /// </summary>
        [AlfaDMember("Text", "Text", DesignEditorType = AlfaPropGridEditorTypes.TextEditor,
            EditInExpand = ExpandEditModes.ReadOnly, Description = "Edit the text template. Modify any text outside of the curly brackets {} or move an entire variable (curly brackets and its expression) by means of cut and paste.")]
        public string xmlDef;

        /// <summary>
        /// The caption reads Is HTML, but the value is a TextType rather than a bool.
        /// </summary>
        [AlfaDMember("Is HTML", "IsHtml", EditInExpand = ExpandEditModes.ReadOnly, Description = "")]
        public TextType format;

        /// <summary>
        /// Like Local Settings, the int only hosts the nested ZendeLin.IxviDexInfoTemplate
        /// named by the string.
        /// </summary>
        [AlfaDMember("Tech Info", "TechInfo", EditInExpand = ExpandEditModes.ReadOnly, 
            DesignTemplate = "ZendeLin.IxviDexInfoTemplate,ZendeLin", Description = "For Briritor only. This information should not be edited.")]
        public int techInfo;

        [AlfaDMember("Accessibility", "Accessibility", Description = "Select one of the predefined types.")]
        public AlfaAccessibility accessibility;

        [AlfaDMember("Visibility", "Visibility", Description = "Select one of the predefined types.")]
        public Visibility visibility;

        [AlfaDMember("Cached Definition", "CachedDef", ShowInExpand = false)]
        public  bool bCachedDef;

        /// <summary>
        /// Binds to "HelpFile" with ShowInExpand false and an empty Description.
        /// </summary>
        [AlfaDMember("Help File", "HelpFile", ShowInExpand = false, Description = "")]
        public  string helpFile;
    }

    /// <summary>
    /// Variant of a text template for one locale, repeating caption and text so each language has
    /// its own.
    /// </summary>
    [AlfaClass("AlfaDesignTemplate")]
    public class AlfaLocaleTextTemplateTemplate
    {
        /// <summary>
        /// The field is named name but binds to member "DisplayName"; HasConverter is set for
        /// choosing the language.
        /// </summary>
        [AlfaDMember("Locale Name", "DisplayName", HasConverter = true,
            EditInExpand = ExpandEditModes.ReadOnly, Description = "Select the language that this local text template is defined for.")]
        public string name;

        [AlfaDMember("Caption", "Caption", HasConverter = false,
            EditInExpand = ExpandEditModes.ReadOnly, Description = "Enter a caption for the text template. The caption is displayed in the Subject field of the email.")]
        public string caption;

        /// <summary>
        /// As in the main template, xmlDef binds to member "Text" and is edited in the TextEditor.
        /// </summary>
        [AlfaDMember("Text", "Text", 
            EditInExpand = ExpandEditModes.ReadOnly, DesignEditorType = AlfaPropGridEditorTypes.TextEditor, Description = "Edit the text template. Modify any text outside of the curly brackets {} or move an entire variable (curly brackets and its expression) by means of cut and paste.")]
        public string xmlDef;

    }

}
