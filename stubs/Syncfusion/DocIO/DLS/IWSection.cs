// Stand-in for Syncfusion DocIO's IWSection (not served by NuGet): only the members this product calls.
namespace Syncfusion.DocIO.DLS
{
    public interface IWSection : IEntity
    {
        WTextBody Body { get; }

        EntityCollection<WParagraph> Paragraphs { get; }

        EntityCollection<WTable> Tables { get; }

        WPageSetup PageSetup { get; }

        SectionBreakCode BreakCode { get; set; }

        WordDocument Document { get; }

        EntityCollection ChildEntities { get; }

        WHeadersFooters HeadersFooters { get; }

        IWParagraph AddParagraph();

        IWTable AddTable();

        WSection Clone();
    }
}
