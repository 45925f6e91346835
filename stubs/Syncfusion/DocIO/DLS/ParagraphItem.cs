// Stand-in for Syncfusion DocIO's ParagraphItem (not served by NuGet): the base of the items of a paragraph.
namespace Syncfusion.DocIO.DLS
{
    public abstract class ParagraphItem : Entity
    {
        protected ParagraphItem(WordDocument document) : base(document)
        {
        }

        public WParagraph OwnerParagraph => Owner as WParagraph;
    }
}
