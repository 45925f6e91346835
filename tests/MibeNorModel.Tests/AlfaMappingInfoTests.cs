using System.Globalization;
using AlfaCore;
using QuanoLix;
using Xunit;

namespace MibeNorModel.Tests;

/// <summary>
/// 040: a saved mapping's fractional font height, written in invariant format, is read back
/// unchanged under a culture that uses a comma as the decimal mark.
/// </summary>
public class AlfaMappingInfoTests
{
    [Fact]
    public void FractionalFontHeightReadsBackUnderCommaCulture()
    {
        CultureInfo saved = CultureInfo.CurrentCulture;
        try
        {
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            var mapping = new AlfaMappingInfo(string.Empty);

            mapping.ReadXml("<Mapping Name=\"m\" FontHeight=\"10.5\" />");

            Assert.Equal(10.5f, mapping.FontHeight);
        }
        finally
        {
            CultureInfo.CurrentCulture = saved;
        }
    }
}
