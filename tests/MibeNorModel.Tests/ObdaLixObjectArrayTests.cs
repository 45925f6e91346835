using ObdaLix;
using Xunit;

namespace MibeNorModel.Tests;

/// <summary>
/// Bend points of the first object's connections count for the bounds, and a list whose
/// connection points to an object outside it can still be copied.
/// </summary>
public class ObdaLixObjectArrayTests
{
    [Fact]
    public void GetMinXCountsBendPointsOfFirstObject()
    {
        var first = new ObdaLixObject(100, 100, 20, 20);
        var second = new ObdaLixObject(200, 100, 20, 20);
        first.Connections.Add(second);
        first.Connections[0].BendPoints.Add(new PointD(5, 100));
        var objects = new ObdaLixObjectArray { first, second };

        Assert.Equal(5, objects.GetMinX());
    }

    [Fact]
    public void CopyKeepsConnectionToObjectOutsideList()
    {
        var inside = new ObdaLixObject(100, 100, 20, 20);
        var outside = new ObdaLixObject(200, 100, 20, 20);
        inside.Connections.Add(outside);
        var objects = new ObdaLixObjectArray { inside };

        ObdaLixObjectArray copy = objects.Copy();

        Assert.Single(copy);
        Assert.Equal(outside.ObjGuid, copy[0].Connections[0].ToGuid);
    }
}
