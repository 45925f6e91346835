using System.IO;
using System.Xml;
using AlfaCore;
using QuanoLix;
using Xunit;

namespace MibeNorModel.Tests;

/// <summary>
/// The compress-file flag read from a model info is written back when it is saved.
/// </summary>
public class AlfaAutoMLInfoMendTests
{
    private static AlfaAutoMLInfo Read(string anXml)
    {
        XmlReader reader = XmlReader.Create(new StringReader(anXml));
        reader.MoveToContent();
        AlfaAutoMLInfo info = new AlfaAutoMLInfo();
        info.ReadXml(reader);
        return info;
    }

    [Fact]
    public void CompressFileSurvivesSaveAndLoad()
    {
        AlfaAutoMLInfo info = Read("<ModelInfo CompressFile=\"true\" />");

        StringWriter text = new StringWriter();
        AlfaXmlWriter writer = new AlfaXmlWriter(text);
        info.WriteXml(writer);
        writer.Flush();

        Assert.True(Read(text.ToString()).CompressFile);
    }
}
