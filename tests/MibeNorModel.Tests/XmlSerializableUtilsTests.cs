using QuanoLix;
using Xunit;

namespace MibeNorModel.Tests;

/// <summary>
/// 036: a schema is inferred from source XML whose names and text hold non-ASCII characters.
/// </summary>
public class XmlSerializableUtilsTests
{
    [Fact]
    public void SchemaIsInferredFromNonAsciiNames()
    {
        string xsd = XmlSerializableUtils.GenerateXSDFromXml("<Größe><Maß>Grün</Maß></Größe>");

        Assert.Contains("name=\"Größe\"", xsd);
        Assert.Contains("name=\"Maß\"", xsd);
    }
}
