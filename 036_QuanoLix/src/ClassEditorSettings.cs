/*
 * Editor view settings that reuse ClassViewSettings and report the EditorSetting element tag.
 */
namespace QuanoLix
{
    public class ClassEditorSettings : ClassViewSettings
    {
        public new const string XMLTAG_EDITOR = "EditorSetting";
        public override string XmlElementTag { get { return XMLTAG_EDITOR; } }

        public ClassEditorSettings()
        {
        }

    }
}
