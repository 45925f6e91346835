/*
 * Writes user settings with three history limits set to a memory stream through AlfaXmlWriter,
 * then reads the stream into new settings and compares the limits.
 */
using System.IO;
using System.Text;
using System.Xml;
using AlfaCore;
using QuanoLix;
using Xunit;

namespace MibeNorModel.Tests;

/// <summary>
/// Settings written with WriteXml and read back with ReadXml keep their three history limits.
/// </summary>
public class AlfaUserSettingsTests
{
    [Fact]
    public void HistoryLimitsSurviveWriteAndRead()
    {
        AlfaUserSettings written = new AlfaUserSettings(AlfaReference.Empty);
        written.MaxRecentObjects = 7;
        written.MaxRecentReports = 8;
        written.MaxBackDatedVisitReports = 9;
        MemoryStream stream = new MemoryStream();
        AlfaXmlWriter writer = new AlfaXmlWriter(stream, Encoding.UTF8);
        written.WriteXml(writer);
        // Flush pushes buffered output into the stream before it is rewound for reading.
        writer.Flush();
        stream.Position = 0;

        AlfaUserSettings read = new AlfaUserSettings(AlfaReference.Empty);
        XmlReader reader = XmlReader.Create(stream);
        // Steps onto the root element so that ReadXml starts at the settings.
        reader.MoveToContent();
        read.ReadXml(reader);

        Assert.Equal(7, read.MaxRecentObjects);
        Assert.Equal(8, read.MaxRecentReports);
        Assert.Equal(9, read.MaxBackDatedVisitReports);
    }
}
