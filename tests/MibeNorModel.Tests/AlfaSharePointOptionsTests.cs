using AlfaCore;
using Xunit;

namespace MibeNorModel.Tests;

public class AlfaSharePointOptionsTests
{
    /// <summary>
    /// The folder after the site name is joined with a separator instead of being glued to the site.
    /// </summary>
    [Fact]
    public void RealPathSeparatesTheFolderFromTheSite()
    {
        AlfaSharePointOptions options = new AlfaSharePointOptions();
        options.Add("$Docs$", "http://sp/sites/docs", "");

        Assert.Equal("DocLib/http://sp/sites/docs/Folder1", options.GetRealPath("DocLib/$Docs$/Folder1"));
    }
}
