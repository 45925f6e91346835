using System.Collections.Generic;
using AlfaCore;
using Xunit;

namespace MibeNorModel.Tests;

public class JsonGenericUtilsTests
{
    /// <summary>
    /// JSON flattened into rows and rebuilt keeps an array of objects and a nested list of values.
    /// </summary>
    [Fact]
    public void FlattenedJsonIsRebuiltWithObjectArraysAndNestedLists()
    {
        AlfaDataSet ds = JsonGenericUtils.ReadGenericDataSet("{\"items\":[{\"x\":1},{\"x\":2}],\"o\":{\"l\":[3,4]}}");

        List<JsonGenericObject> objs = JsonGenericUtils.WriteGenericDataSet(ds);

        Assert.Single(objs);
        JsonGenericObjectArray items = Assert.IsType<JsonGenericObjectArray>(objs[0]["items"]);
        Assert.Equal(new object[] { 1, 2 }, new[] { items[0]["x"], items[1]["x"] });
        JsonGenericObject o = Assert.IsType<JsonGenericObject>(objs[0]["o"]);
        Assert.Equal(new List<object> { 3, 4 }, o["l"]);
    }
}
