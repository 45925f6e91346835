using System.IO;
using System.Xml.Serialization;
using AlfaCore;
using Xunit;

namespace MibeNorModel.Tests;

public class InplaceColumnFilterTests
{
    /// <summary>
    /// A filter set goes through the XML serializer and back, keeping the filter that follows a
    /// ticked preselection.
    /// </summary>
    [Fact]
    public void FilterSetRoundTripsThroughXml()
    {
        XmlSerializer ser = new XmlSerializer(typeof(InplaceColumnFilterSet));
        InplaceColumnFilterSet set = new InplaceColumnFilterSet();
        set.Add(new InplaceColumnFilter(2));
        set[0].PreSelection.Add("k1", true);
        set.Add(new InplaceColumnFilter(3) { Pattern = "cd" });
        StringWriter sw = new StringWriter();
        ser.Serialize(sw, set);

        InplaceColumnFilterSet read = (InplaceColumnFilterSet)ser.Deserialize(new StringReader(sw.ToString()));

        Assert.Equal(2, read.Count);
        Assert.True(read[0].PreSelection["k1"]);
        Assert.Equal("cd", read[1].Pattern);
        Assert.Equal(3, read[1].ColIndex);
    }
}
