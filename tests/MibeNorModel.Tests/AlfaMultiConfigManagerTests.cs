/*
 * Loads a document with two ConfigInfo entries and writes it back with
 * XmlSerializableUtils.WriteXml. It then reads that output into a second manager and checks that
 * PRODUCTION comes back as the primary configuration and REPOSITORY as the secondary.
 */
using AlfaCore;
using QuanoLix;
using Xunit;

namespace MibeNorModel.Tests;

/// <summary>
/// 040: the primary and secondary configuration names survive the manager's own write and read.
/// </summary>
public class AlfaMultiConfigManagerTests
{
    [Fact]
    public void WrittenNamesAreReadBack()
    {
        var saved = new AlfaMultiConfigManager(null);
        saved.ReadXml(AlfaMultiConfigManager.XMLTAG,
            "<MultiConfig><ConfigInfo Name=\"PRODUCTION\" Dependencies=\"\" /><ConfigInfo Name=\"REPOSITORY\" Dependencies=\"PRODUCTION\" /></MultiConfig>");

        var loaded = new AlfaMultiConfigManager(null);
        loaded.ReadXml(AlfaMultiConfigManager.XMLTAG, XmlSerializableUtils.WriteXml(saved));

        Assert.Equal("PRODUCTION", loaded.PrimaryConfig);
        Assert.Equal("REPOSITORY", loaded.SecondaryConfig);
    }
}
