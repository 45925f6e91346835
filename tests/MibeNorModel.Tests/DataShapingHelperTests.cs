using System.Collections;
using AlfaCore;
using AlfaCore.AlfaDataSetImplementation.DataShaping;
using Newtonsoft.Json.Linq;
using QuanoLix;
using Xunit;

namespace MibeNorModel.Tests;

/// <summary>
/// An any-of filter whose choice list is empty is dropped from the filter, so shaping goes on
/// instead of failing while the choices are expanded into comparisons.
/// </summary>
public class DataShapingHelperTests
{
    [Fact]
    public void AnyOfFilterWithNoChoicesDoesNotFailTheShaping()
    {
        AlfaDataSet ds = new AlfaDataSet();
        ds.AddColumn("NAME", AlfaValueType.String);
        ds.AddEmptyRow().Reference = new AlfaReference(12, 1, 0);
        ds.Info = new AlfaDataSetInfo();
        ds.Info.CreateColInfo("Name", 0, 100, true);
        DataShapingHelper helper = new DataShapingHelper(AlfaDataSetRowAccessorCompilerWrapper.Instance, new DataLoadingOptionsProcessor(), null);
        IList filter = new ArrayList { "c_0", "anyof", new JArray() };

        AlfaReference[] refs = helper.GetFilteredDataRowReferences(filter, ds, new AlfaModelSource(true));

        Assert.Single(refs);
    }
}
