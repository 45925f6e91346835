using QuanoLix;
using AlfaCore;

namespace ZendeLin
{
    /// <summary>
    /// Design template of an XML object (the name the meta-model design manager gives it:
    /// "ZendeLin.AlfaXmlObjectTemplate,ZendeLin"): its name, caption, group, XML content and the
    /// members the other definitions' templates show.
    /// </summary>
    [AlfaClass("AlfaDesignTemplate")]
    public class AlfaXmlObjectTemplate
    {
        [AlfaDMember("(Name)", "Name", EditInExpand = ExpandEditModes.ReadOnly)]
        public string name;

        [AlfaDMember("Caption", "Caption")]
        public string caption;

        [AlfaDMember("Group", "Group", EditInExpand = ExpandEditModes.ReadOnly)]
        public string group;

        [AlfaDMember("XML Definition", "XmlDefText", DesignEditorType = AlfaPropGridEditorTypes.TextEditor)]
        public string xmlDefText;

        [AlfaDMember("Visible in Administrator", "VisibleInAdministrator")]
        public bool bVisibleInAdministrator;

        [AlfaDMember("Tech Info", "TechInfo", EditInExpand = ExpandEditModes.ReadOnly,
            DesignTemplate = "ZendeLin.IxviDexInfoTemplate,ZendeLin", Description = "For Briritor only. This information should not be edited.")]
        public int techInfo;

        [AlfaDMember("Accessibility", "Accessibility", Description = "Select one of the predefined types.")]
        public AlfaAccessibility accessibility;

        [AlfaDMember("Visibility", "Visibility", Description = "Select one of the predefined types.")]
        public Visibility visibility;

        [AlfaDMember("Help File", "HelpFile", ShowInExpand = false, Description = "")]
        public string helpFile;
    }
}
