using System.Collections;
using System.IO;
using System.Text;
using AlfaCore;
using Xunit;

namespace MibeNorModel.Tests;

/// <summary>
/// The translation properties files: a text with an emoji is escaped as one character reference,
/// and a newline escape read back gives a line break.
/// </summary>
public class PropertiesUtilityTests
{
    [Fact]
    public void EscapeStringWritesAnEmojiAsOneCharacterReference()
    {
        Assert.Equal("Smile &#128512;", PropertiesUtility.EscapeString("Smile \U0001F600"));
    }

    [Fact]
    public void LoadPropertiesTurnsANewlineEscapeIntoALineBreak()
    {
        using MemoryStream file = new MemoryStream(Encoding.UTF8.GetBytes("KEY1=First line\\nSecond line\n"));

        Hashtable props = PropertiesUtility.LoadProperties(file);

        Assert.Equal("First line\r\nSecond line", props["KEY1"]);
    }
}
