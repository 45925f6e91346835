/*
 * Saves a manager holding two extensions as XML and reads that XML into a new manager. It then
 * checks the count and, for each extension in turn, its name and assembly.
 */
using AlfaCore;
using QuanoLix;
using Xunit;

namespace MibeNorModel.Tests;

/// <summary>
/// A saved extension list is read back with every extension it holds.
/// </summary>
public class AlfaExtensionTests
{
    [Fact]
    public void SavedExtensionListIsReadBackWithAllExtensions()
    {
        // Both managers are built with null, since the test uses only their XML round trip.
        AlfaExtensionManager saved = new AlfaExtensionManager(null);
        saved.Extensions.Add(new AlfaExtension { Name = AlfaExtensions.JIRA, Caption = "Jira", Assembly = "Jira.dll" });
        saved.Extensions.Add(new AlfaExtension { Name = AlfaExtensions.AlfaInDev, Caption = "InDev", Assembly = "InDev.dll" });

        AlfaExtensionManager read = new AlfaExtensionManager(null);
        // The manager's XMLTAG names the element that ReadXml reads from the written text.
        XmlSerializableUtils.ReadXml(read, AlfaExtensionManager.XMLTAG, XmlSerializableUtils.WriteXml(saved));

        // The checks go by index, so they also prove that the extensions come back in the order
        // they were added.
        Assert.Equal(2, read.Extensions.Count);
        Assert.Equal(AlfaExtensions.JIRA, read.Extensions[0].Name);
        Assert.Equal("Jira.dll", read.Extensions[0].Assembly);
        Assert.Equal(AlfaExtensions.AlfaInDev, read.Extensions[1].Name);
        Assert.Equal("InDev.dll", read.Extensions[1].Assembly);
    }
}
