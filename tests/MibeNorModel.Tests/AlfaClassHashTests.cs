using AlfaCore;
using Xunit;

namespace MibeNorModel.Tests;

/// <summary>
/// 040: removing a class whose table name differs from its technical name also removes its
/// table-name entry, so the class can be added again.
/// </summary>
public class AlfaClassHashTests
{
    [Fact]
    public void RemovedClassWithOwnTableNameCanBeAddedAgain()
    {
        AlfaClass cls = new AlfaClass("Order", 1) { Guid = "g1", DBTableName = "ORDERS" };
        AlfaCore.ClassModelDefs.AlfaClassHash hash = new AlfaCore.ClassModelDefs.AlfaClassHash();
        hash.Add(cls);

        hash.Remove(cls);

        Assert.Null(hash.FindByTechName("ORDERS"));
        hash.Add(cls);
        Assert.Same(cls, hash.FindByTechName("ORDERS"));
    }
}
