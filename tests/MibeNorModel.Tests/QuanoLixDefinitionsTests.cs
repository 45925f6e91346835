/*
 * The three tests are independent: one looks up a type in a string list, one writes XML to a
 * memory stream and reads it back, and one reads a single button element.
 */
using System.IO;
using System.Text;
using System.Xml;
using QuanoLix;
using Xunit;

namespace MibeNorModel.Tests;

/// <summary>
/// Anonymization types are checked against the given range, an application keeps its guid
/// through write and read, and a button read from XML applies to the categories it names.
/// </summary>
public class QuanoLixDefinitionsTests
{
    [Fact]
    public void ATypeOutsideTheRangeIsLeftUnchangedAndTheRangeStays()
    {
        AlfaStrArray range = new AlfaStrArray();
        // The range allows only ToBeLeftUnchanged, so asking for ToBeNullified falls outside it.
        range.Add(AnonymizationType.ToBeLeftUnchanged.ToString());

        AnonymizationType type = AnonymizationTypeDef.GetAnonType(range, AnonymizationType.ToBeNullified.ToString());

        Assert.Equal(AnonymizationType.ToBeLeftUnchanged, type);
        // Single checks that the lookup did not add the requested type to the range.
        Assert.Single(range);
    }

    [Fact]
    public void AnApplicationKeepsItsGuidThroughWriteAndRead()
    {
        AlfaAppDef written = new AlfaAppDef("App");
        written.Guid = "1234";
        MemoryStream stream = new MemoryStream();
        AlfaXmlWriter writer = new AlfaXmlWriter(stream, Encoding.UTF8);
        written.WriteXml(writer);
        // The writer is flushed and the stream rewound so that the reader sees the written bytes
        // from the start.
        writer.Flush();
        stream.Position = 0;

        AlfaAppDef read = new AlfaAppDef();
        XmlReader reader = XmlReader.Create(stream);
        // MoveToContent places the reader on the root element before ReadXml takes over.
        reader.MoveToContent();
        read.ReadXml(reader);

        Assert.Equal("1234", read.Guid);
    }

    [Fact]
    public void AButtonReadFromXmlAppliesToItsCategories()
    {
        AlfaButton button = new AlfaButton();
        XmlReader reader = XmlReader.Create(new StringReader("<Button Name=\"B\" ApplyToCategory=\"A,B\"/>"));
        reader.MoveToContent();
        button.ReadXml(reader);

        // The category list "B" is split on commas, and B is one of the names in
        // ApplyToCategory="A,B".
        Assert.True(button.CanApplyToCategories(new AlfaStrArray("B", ',')));
    }
}
