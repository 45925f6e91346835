using System.Collections.Specialized;
using AlfaCore;
using Xunit;

namespace MibeNorModel.Tests;

/// <summary>
/// 040: a copied query tree owns its values, so setting parameters on the copy leaves the
/// original as it was.
/// </summary>
public class AlfaSqlItemTests
{
    [Fact]
    public void SettingParametersOnCopyKeepsOriginal()
    {
        var root = new AlfaSqlItem((AlfaModelSource)null);
        var prop = root.AddChild(SqlNodeType.Property);
        prop.Value.Add("@P");

        var copy = new AlfaSqlItem((AlfaModelSource)null);
        copy.Copy(root);
        copy.SetParameters(new NameValueCollection { { "@P", "'x'" } }, false);

        Assert.Equal("'x'", copy.Children[0].Value.Values[0]);
        Assert.Equal("@P", prop.Value.Values[0]);
    }
}
