// Stand-in for Syncfusion DocIO's WHeadersFooters (not served by NuGet): the header and footer of a
// section; only the members this product calls.
namespace Syncfusion.DocIO.DLS
{
    public class WHeadersFooters
    {
        internal WHeadersFooters(WSection section)
        {
            Header = new HeaderFooter(section.Document) { Owner = section };
            Footer = new HeaderFooter(section.Document) { Owner = section };
            LinkToPrevious = true;
        }

        public HeaderFooter Header { get; private set; }

        public HeaderFooter Footer { get; private set; }

        public bool LinkToPrevious { get; set; }

        internal WHeadersFooters CloneFor(WSection section)
        {
            var copy = (WHeadersFooters)MemberwiseClone();
            copy.Header = (HeaderFooter)Header.Clone();
            copy.Header.Owner = section;
            copy.Footer = (HeaderFooter)Footer.Clone();
            copy.Footer.Owner = section;
            return copy;
        }
    }
}
