using AlfaCore;
using Xunit;

namespace MibeNorModel.Tests;

/// <summary>
/// 040: HTML with eleven data:image attributes comes back unchanged after encode and decode; the
/// key of the second image no longer replaces the start of the eleventh image's key.
/// </summary>
public class AutoTranslatorUtilsTests
{
    [Fact]
    public void ElevenImagesSurviveEncodeAndDecode()
    {
        string html = "<div>";
        for (int i = 0; i < 11; i++)
            html += "<img src=\"data:image/png;base64,IMG" + i + "x\" />";
        html += "</div>";

        var encoded = AutoTranslatorUtils.EncodeAttributeContent(html);

        Assert.Equal(html, AutoTranslatorUtils.DecodeAttributeContent(encoded.Item1, encoded.Item2));
    }
}
