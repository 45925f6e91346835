// Stand-in for Syncfusion DocIO's Break (not served by NuGet): a line, column or page break.
namespace Syncfusion.DocIO.DLS
{
    public class Break : ParagraphItem
    {
        public Break(IWordDocument document, BreakType breakType) : base((WordDocument)document)
        {
            BreakType = breakType;
        }

        public override EntityType EntityType => EntityType.Break;

        public BreakType BreakType { get; }
    }
}
