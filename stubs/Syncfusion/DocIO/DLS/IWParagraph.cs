// Stand-in for Syncfusion DocIO's IWParagraph (not served by NuGet): only the members this product calls.
using System.Drawing;
using Syncfusion.DocIO;

namespace Syncfusion.DocIO.DLS
{
    public interface IWParagraph : IEntity
    {
        EntityCollection<ParagraphItem> Items { get; }

        EntityCollection ChildEntities { get; }

        WParagraphFormat ParagraphFormat { get; }

        string StyleName { get; }

        string Text { get; set; }

        bool IsInCell { get; }

        IWTextRange AppendText(string text);

        Break AppendBreak(BreakType breakType);

        IWPicture AppendPicture(Image image);

        IWPicture AppendPicture(byte[] imageBytes);

        WCheckBox AppendCheckBox();

        WCheckBox AppendCheckBox(string name, bool isChecked);

        WDropDownFormField AppendDropDownFormField();

        WDropDownFormField AppendDropDownFormField(string name);

        WTextFormField AppendTextFormField(string defaultText);

        WTextFormField AppendTextFormField(string name, string defaultText);

        WField AppendHyperlink(string link, string text, HyperlinkType type);

        WField AppendField(string fieldName, FieldType fieldType);

        void AppendHTML(string html);

        void ApplyStyle(string styleName);

        /// <summary>Applies a built-in style by its Word name ("Heading 4" for Heading4).</summary>
        void ApplyStyle(BuiltinStyle builtinStyle);

        IStyle GetStyle();
    }
}
