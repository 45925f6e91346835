using System.Globalization;
using System.Threading;
using QuanoLix;
using Xunit;

namespace ITPlanSolution.Tests
{
    /// <summary>
    /// The selection outline width is written with XmlConvert and must read back the same under a
    /// culture whose decimal separator is a comma.
    /// </summary>
    public class PortfolioReportDefTests
    {
        [Fact]
        public void AFractionalOutlineWidthSurvivesAReloadUnderACommaCulture()
        {
            PortfolioReportDef def = new PortfolioReportDef { SelectionOutlineWidth = 5.5 };
            string xml = XmlSerializableUtils.WriteXml(def);

            CultureInfo saved = Thread.CurrentThread.CurrentCulture;
            try
            {
                Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
                PortfolioReportDef reloaded = new PortfolioReportDef();
                reloaded.ReadXml(xml);

                Assert.Equal(5.5, reloaded.SelectionOutlineWidth);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = saved;
            }
        }
    }
}
