using System;
using System.Collections.Generic;
using PrideRen;
using QuanoLix;
using Xunit;

namespace MibeNorModel.Tests;

public class DiagramPagePresenterLeafNodeTests
{
    private sealed class Presenter : DiagramPagePresenterLeafNode
    {
        public AlfaRealArray Offsets(double aFullLength, double aSideLength, params Tuple<double, double, int>[] aShapes)
        {
            AlfaRealArray offsets = new AlfaRealArray();
            CalculateOffsets(aFullLength, aSideLength, new List<Tuple<double, double, int>>(aShapes), offsets, new Dictionary<int, Tuple<double, double, AlfaDiagramObject>>());
            return offsets;
        }
    }

    /// <summary>
    /// A diagram whose size exceeds the last shape end by more than two page lengths gets a page
    /// step for every page length; only one extra step was added, so the last page spanned
    /// several page lengths and its content was cut off.
    /// </summary>
    [Fact]
    public void EveryPageIsAtMostOnePageLong()
    {
        AlfaRealArray offsets = new Presenter().Offsets(1000, 300, new Tuple<double, double, int>(0, 100, 1));

        Assert.Equal(new double[] { 0, 300, 600, 900, 1000 }, offsets);
    }
}
