using System.Collections.Generic;
using AlfaCore;
using QuanoLix;
using Xunit;

namespace MibeNorModel.Tests;

public class AlfaExternalSourceConnectorTests
{
    /// <summary>
    /// A mapping with two key columns gives two separate terms, so the "(AND ...)" lookup of the
    /// matching instance can be parsed.
    /// </summary>
    [Fact]
    public void TwoKeyColumnsGiveSeparateTerms()
    {
        AlfaExternalObject mapping = new AlfaExternalObject();
        mapping.Attributes.Add(new AlfaExternalAttribute("LAST") { AlfaProperty = "NAME", IsKey = true });
        mapping.Attributes.Add(new AlfaExternalAttribute("NO") { AlfaProperty = "ID", IsKey = true });
        AlfaDataSet ds = new AlfaDataSet();
        ds.AddColumn("LAST", AlfaValueType.String);
        ds.AddColumn("NO", AlfaValueType.Integer);
        ds.AddRow(new Dictionary<string, object> { { "LAST", "Smith" }, { "NO", 42 } });
        AlfaExtDBConnector connector = new AlfaExtDBConnector { ClassMapping = mapping };

        Assert.Equal("NAME = 'Smith' ID = 42", connector.GetMappingKeyWhereStatement(ds, 0));
    }
}
