using AlfaCore;
using QuanoLix;
using Xunit;

namespace MibeNorModel.Tests;

/// <summary>
/// 040: entries and templates stored as self-closing elements keep their attributes and do not
/// swallow the elements after them.
/// </summary>
public class AlfaPublicationDefTests
{
    [Fact]
    public void SelfClosingEntriesAndTemplateAreRead()
    {
        var def = new AlfaPublicationDef();
        def.ReadXml(AlfaPublicationDef.XMLTAG,
            "<Publication Name=\"P\"><PublicationEntry Name=\"A\" /><PublicationEntry Name=\"B\" /><Template Guid=\"g1\" Name=\"T\" /></Publication>");

        Assert.Equal(2, def.Nodes.Count);
        Assert.Equal("A", def.Nodes[0].Name);
        Assert.Equal("B", def.Nodes[1].Name);
        Assert.Single(def.Templates);
        Assert.Equal("T", def.Templates[0].Name);
    }
}
