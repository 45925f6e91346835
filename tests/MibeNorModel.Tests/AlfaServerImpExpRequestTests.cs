using AlfaCore;
using Xunit;

namespace MibeNorModel.Tests;

/// <summary>
/// 040: a request sent without indentation keeps the log that follows its data.
/// </summary>
public class AlfaServerImpExpRequestTests
{
    [Fact]
    public void LogRightAfterDataIsRead()
    {
        var request = new AlfaServerImpExpRequest();
        request.CreateFromString("<ImpExpRequest UserName=\"u\"><XmlData><Rows><Row Id=\"1\" /></Rows></XmlData><Log><![CDATA[3 rows imported]]></Log></ImpExpRequest>");

        Assert.Equal("<Rows><Row Id=\"1\" /></Rows>", request.XmlData);
        Assert.Equal("3 rows imported", request.LogString);
    }
}
