// Stand-in for Syncfusion DocIO's HeaderFooter (not served by NuGet): the text of a header or footer.
namespace Syncfusion.DocIO.DLS
{
    public class HeaderFooter : WTextBody
    {
        public HeaderFooter(WordDocument document) : base(document)
        {
        }

        public override EntityType EntityType => EntityType.HeaderFooter;
    }
}
