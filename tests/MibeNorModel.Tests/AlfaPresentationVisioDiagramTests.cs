using PrideRen;
using Xunit;

namespace MibeNorModel.Tests;

public class AlfaPresentationVisioDiagramTests
{
    // the wrapper page that the rescan writes for a diagram's stored start page name
    private class WrapperPage : AlfaPresentationVisioDiagram
    {
        public string For(string aStartPageName)
        {
            return GetVisioDiagramWrappingHtml(aStartPageName);
        }
    }

    /// <summary>
    /// A start page name with a quote stays one value in the page: escaped in the script's
    /// references file name and in the address of the frame that loads the start page.
    /// </summary>
    [Fact]
    public void StartPageNameWithAQuoteStaysInsideItsQuotes()
    {
        string html = new WrapperPage().For("Bob's diagram");

        Assert.Contains("GetXmlData('Bob\\u0027s diagram_Refs.xml')", html);
        Assert.Contains("src='Bob%27s%20diagram.htm?", html);
    }
}
