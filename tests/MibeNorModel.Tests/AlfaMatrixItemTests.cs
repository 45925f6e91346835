/*
 * Round-trips a matrix item through an XML string and checks that its attribute colour comes back.
 */
using System.Drawing;
using System.IO;
using System.Text;
using System.Xml;
using PrideRen;
using QuanoLix;
using Xunit;

namespace MibeNorModel.Tests;

/// <summary>
/// 058: a matrix item's attribute text colour survives a WriteXml/ReadXml round trip.
/// </summary>
public class AlfaMatrixItemTests
{
    [Fact]
    public void AttributeColourIsKeptAfterReload()
    {
        var scheme = new AlfaGuiScheme("Default");
        var item = new AlfaMatrixItem(scheme) { AttrColor = Color.FromArgb(255, 200, 0, 0) };

        var sb = new StringBuilder();
        using (var wr = XmlWriter.Create(sb))
        {
            item.WriteXml(wr);
        }

        var reloaded = new AlfaMatrixItem(scheme);
        using (var reader = XmlReader.Create(new StringReader(sb.ToString())))
        {
            // Moves past the XML declaration onto the item's element before ReadXml runs.
            reader.MoveToContent();
            reloaded.ReadXml(reader);
        }

        // ToArgb compares only the colour value, because Color equality also compares how the
        // colour was made.
        Assert.Equal(Color.FromArgb(255, 200, 0, 0).ToArgb(), reloaded.AttrColor.ToArgb());
    }
}
