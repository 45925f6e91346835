using System.IO;
using System.Xml;
using QuanoLix;
using Xunit;

namespace MibeNorModel.Tests;

public class QueryInfoObjectArrayTests
{
    /// <summary>
    /// Each object stops at its own end tag and the array at its own, so sibling objects keep
    /// their children and an element after the array is not taken in.
    /// </summary>
    [Fact]
    public void ReadsEachSiblingObjectAndStopsAtItsOwnEnd()
    {
        const string xml =
            "<Root><QueryInfoObjectArray>" +
            "<QueryInfoObject><QueryInfoArray><QueryInfo Name=\"a\" /></QueryInfoArray></QueryInfoObject>" +
            "<QueryInfoObject><QueryInfoArray><QueryInfo Name=\"b\" /></QueryInfoArray></QueryInfoObject>" +
            "</QueryInfoObjectArray>" +
            "<QueryInfoObject><QueryInfoArray><QueryInfo Name=\"c\" /></QueryInfoArray></QueryInfoObject>" +
            "</Root>";
        using XmlReader reader = XmlReader.Create(new StringReader(xml));
        reader.ReadToDescendant("QueryInfoObjectArray");

        QueryInfoObjectArray array = new QueryInfoObjectArray();
        array.ReadXml(reader);

        Assert.Equal(2, array.Count);
        Assert.Equal("a", array[0].QueryInfos[0].Name);
        Assert.Equal("b", array[1].QueryInfos[0].Name);
    }
}
