using System.Collections;
using AlfaCore;
using AlfaCore.AlfaDataSetImplementation.DataShaping;
using QuanoLix;
using Xunit;

namespace MibeNorModel.Tests;

/// <summary>
/// A filter on a reference-array column compiles its accessor, which reads the rows' reference
/// images joined by a space.
/// </summary>
public class AlfaDataSetRowAccessorCompilerWrapperTests
{
    [Fact]
    public void FilterOnAReferenceArrayColumnLeavesOutARowWithoutTheText()
    {
        AlfaDataSet ds = new AlfaDataSet();
        ds.AddColumn("OWNERS", AlfaValueType.ReferenceArray);
        ds.AddEmptyRow().Reference = new AlfaReference(12, 1, 0);
        ds.Info = new AlfaDataSetInfo();
        ds.Info.CreateColInfo("Owners", 0, 100, true);
        DataShapingHelper helper = new DataShapingHelper(AlfaDataSetRowAccessorCompilerWrapper.Instance, new DataLoadingOptionsProcessor(), null);
        IList filter = new ArrayList { "c_0", "contains", "smith" };

        AlfaReference[] refs = helper.GetFilteredDataRowReferences(filter, ds, new AlfaModelSource(true));

        Assert.Empty(refs);
    }
}
