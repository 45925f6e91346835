using System.Collections.Generic;
using AlfaCore.ReferenceData;
using Xunit;

namespace MibeNorModel.Tests;

public class EvaluationAndReferenceDataTests
{
    /// <summary>
    /// Two empty IDs are equal and share one hash, so a dictionary keyed by IDs finds an empty key
    /// by another empty ID.
    /// </summary>
    [Fact]
    public void EmptyIdFindsAStoredEmptyKey()
    {
        var refsById = new Dictionary<ReferenceDataID, string> { [ReferenceDataID.Empty] = "empty" };

        Assert.True(refsById.ContainsKey(ReferenceDataID.Empty));
    }
}
