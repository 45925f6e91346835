using System.IO;
using System.Xml;
using AlfaCore;
using PrideRen;
using Xunit;

namespace MibeNorModel.Tests;

/// <summary>
/// 058: a content filter whose Item elements follow each other with no whitespace keeps every
/// value, and the read stops at the filter's own end tag.
/// </summary>
public class DTContentFilterTests
{
    [Fact]
    public void AdjacentItemsAreAllRead()
    {
        var filter = new DTContentFilter();
        using var reader = XmlReader.Create(new StringReader(
            "<Root><DTContentFilter operation=\"EqualTo\"><Item>a</Item><Item>b</Item><Item>c</Item></DTContentFilter><Next/></Root>"));
        reader.ReadToDescendant(DTContentFilter.XMLTAG);

        filter.ReadXml(reader);

        Assert.Equal(AlfaDsFilterOperation.EqualTo, filter.Operation);
        Assert.Equal(new[] { "a", "b", "c" }, filter.Items.ToArray());
        Assert.Equal(XmlNodeType.EndElement, reader.NodeType);
        Assert.Equal(DTContentFilter.XMLTAG, reader.Name);
    }
}
