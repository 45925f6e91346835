/*
 * Editor view settings that reuse ClassViewSettings and differ only in reporting the
 * CustomEditorSetting element tag.
 */
namespace QuanoLix
{
    public class ClassCustomEditorSettings : ClassViewSettings
    {
        public new const string XMLTAG_CUSTOMEDITOR = "CustomEditorSetting";
        public override string XmlElementTag { get { return XMLTAG_CUSTOMEDITOR; } }

        public ClassCustomEditorSettings()
        {
        }

    }
}
