using AlfaCore;
using PrideRen;
using Xunit;

namespace MibeNorModel.Tests;

public class EnumValuesHValuesTests
{
    /// <summary>
    /// The data table field lists its filter operations (NotEqualTo, DoesNotContain) with their
    /// print names; the print names stood under other names (NotEquals, NotContains), so the list
    /// showed the bare enum names.
    /// </summary>
    [Fact]
    public void DataTableFilterListPrintsTheOfferedOperations()
    {
        Assert.Equal(Tr.Translate("does not equal"), DTFilterItem.OperationPrintName(AlfaDsFilterOperation.NotEqualTo));
        Assert.Equal(Tr.Translate("does not contain"), DTFilterItem.OperationPrintName(AlfaDsFilterOperation.DoesNotContain));
    }
}
