using QuanoLix;
using Xunit;

namespace MibeNorModel.Tests;

/// <summary>
/// 036: a statement saved with WriteXml, which puts the query into CDATA, keeps its query when
/// it is loaded again.
/// </summary>
public class AlfaSqlStatementTests
{
    [Fact]
    public void SavedQueryIsReadBack()
    {
        var saved = new AlfaSqlStatement { Name = "Q1", Text = "select * from A where x < 3" };

        var loaded = new AlfaSqlStatement();
        XmlSerializableUtils.Copy(saved, AlfaSqlStatement.XMLTAG, loaded);

        Assert.Equal("select * from A where x < 3", loaded.Text);
    }
}
