using System.Globalization;
using PrideRen;
using QuanoLix;
using Xunit;

namespace MibeNorModel.Tests;

/// <summary>
/// 058: a fractional font size is written to the CSS with a decimal point under a culture with a
/// decimal comma.
/// </summary>
public class OutlineCssStyleTests
{
    [Fact]
    public void FractionalFontSizeUsesDecimalPointUnderCommaCulture()
    {
        CultureInfo saved = CultureInfo.CurrentCulture;
        try
        {
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            var style = new OutlineCssStyle("pf");

            style.Font = new TextAttributes("Arial", 9.75f);

            Assert.Equal("9.75pt", style["font-size"]);
        }
        finally
        {
            CultureInfo.CurrentCulture = saved;
        }
    }
}
