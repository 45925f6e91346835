using System.Drawing;
using System.Globalization;
using Newtonsoft.Json.Linq;
using PrideRen;
using Xunit;

namespace MibeNorModel.Tests;

/// <summary>
/// 058: the canvas background opacity is written as an rgba colour with a decimal point under a
/// culture with a decimal comma.
/// </summary>
public class AlfaSvgChartBusinessGraphicsTests
{
    [Fact]
    public void BackgroundOpacityUsesDecimalPointUnderCommaCulture()
    {
        CultureInfo saved = CultureInfo.CurrentCulture;
        try
        {
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            var appearance = new AlfaSvgChartBusinessGraphics.AxesAndPlotAppearanceDescr
            {
                CanvasBackgroundColor = Color.FromArgb(10, 20, 30),
                CanvasBackgroundOpacity = 40
            };
            var options = new JObject();

            appearance.SetJSONDevExpressProperties(options);

            Assert.Equal("rgba(10,20,30,0.4)", (string)options["containerBackgroundColor"]);
        }
        finally
        {
            CultureInfo.CurrentCulture = saved;
        }
    }
}
