using AlfaCore;
using PrideRen;
using System.Collections.Generic;
using Xunit;

namespace MibeNorModel.Tests;

public class DTRowsComparerTests
{
    /// <summary>
    /// Rows with the same plain string in the first sort field are ordered by the next field.
    /// </summary>
    [Fact]
    public void EqualStringsLeaveTheOrderToTheNextField()
    {
        AlfaDataSetRow first = new AlfaDataSetRow();
        first.Values.Add(new AlfaStrValue("Same"));
        first.Values.Add(new AlfaIntValue(1));
        AlfaDataSetRow second = new AlfaDataSetRow();
        second.Values.Add(new AlfaStrValue("Same"));
        second.Values.Add(new AlfaIntValue(2));
        DTRowsComparer comparer = new DTRowsComparer(new List<DTField>
        {
            new DTField { DSColIndex = 0, SortOrder = SqlSortOrder.Ascending },
            new DTField { DSColIndex = 1, SortOrder = SqlSortOrder.Ascending },
        });

        Assert.True(comparer.Compare(first, second) < 0);
        Assert.True(comparer.Compare(second, first) > 0);
    }
}
