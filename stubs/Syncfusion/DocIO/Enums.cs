// Stand-in for Syncfusion DocIO's enums of the Syncfusion.DocIO namespace (not served by NuGet):
// only the values this product uses.
namespace Syncfusion.DocIO
{
    public enum FormatType
    {
        Automatic,
        Doc,
        Dot,
        Docx,
        Dotx,
        Word2007,
        Word2010,
        WordML,
        Txt,
        Html,
        Rtf
    }

    public enum ProtectionType
    {
        NoProtection,
        AllowOnlyComments,
        AllowOnlyFormFields,
        AllowOnlyRevisions
    }

    public enum TextFormFieldType
    {
        RegularText,
        NumberText,
        DateText
    }

    public enum FieldType
    {
        FieldPage,
        FieldHyperlink,
        FieldTOC
    }

    public enum LineSpacingRule
    {
        Multiple,
        AtLeast,
        Exactly
    }
}
