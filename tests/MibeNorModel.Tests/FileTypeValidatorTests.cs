using System.IO;
using System.Text;
using QuanoLix.Utilities;
using Xunit;

namespace MibeNorModel.Tests;

/// <summary>
/// Valid uploads pass the content check: a JSON file whose top-level value is an array, and a
/// UTF-32 little-endian text file with its byte order mark.
/// </summary>
public class FileTypeValidatorTests
{
    [Fact]
    public void JsonArrayFileIsValid()
    {
        using MemoryStream file = new MemoryStream(Encoding.UTF8.GetBytes("[{\"id\": 1}, {\"id\": 2}]"));

        Assert.True(FileTypeValidator.Validate(file, ".json"));
    }

    [Fact]
    public void Utf32LittleEndianTextFileIsValid()
    {
        UTF32Encoding utf32 = new UTF32Encoding();
        byte[] bom = utf32.GetPreamble();
        byte[] text = utf32.GetBytes("first line\r\nsecond line\r\n");
        using MemoryStream file = new MemoryStream();
        file.Write(bom, 0, bom.Length);
        file.Write(text, 0, text.Length);
        file.Position = 0;

        Assert.True(FileTypeValidator.Validate(file, ".txt"));
    }
}
