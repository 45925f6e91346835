using System.Collections.Generic;
using AlfaCore;
using AlfaLuceneService.SearchEngine;
using QuanoLix;
using Xunit;

namespace MibeNorModel.Tests;

public class CoreValuesAndParserTests
{
    /// <summary>
    /// Setting a reference-image value from a reference-image array takes its first element.
    /// </summary>
    [Fact]
    public void RefImageValueSetFromArrayTakesTheFirstElement()
    {
        AlfaRefImageArray arr = new AlfaRefImageArray();
        arr.Add(new AlfaRefImage(1, 2, 0, "first"));
        AlfaRefImageValue val = new AlfaRefImageValue();

        val.Set(new AlfaRefImageArrayValue(arr));

        Assert.Equal("first", val.ToString());
    }

    /// <summary>
    /// Each search hit carries its own score, and the best hit comes first.
    /// </summary>
    [Fact]
    public void SearchResultRowsCarryTheHitScores()
    {
        List<AlfaSrcData> hits = new List<AlfaSrcData>
        {
            new AlfaSrcData { anID = "1-1-0", score_percent = 40 },
            new AlfaSrcData { anID = "1-2-0", score_percent = 100 },
        };

        AlfaSearchResult res = new AlfaSearchResult(new SearchResult<AlfaSrcData>(hits, 1), "", 0);

        Assert.Equal("1-2-0", res.DataSet.GetString(0, "FILENAME"));
        Assert.Equal(40, res.DataSet.GetInt(1, "SCORE_PERCENT"));
    }

    /// <summary>
    /// A strict stereotype match returns null even after the fallback settings were looked up.
    /// </summary>
    [Fact]
    public void StrictClassSettingsIgnoreACachedFallback()
    {
        AlfaModelSource ms = new AlfaModelSource(true);
        ms.ViewManager.ClassSettingsArray.Add(new AlfaClassSettings { ClassName = "Process", Stereotype = "Core" });

        Assert.NotNull(ms.Solution.GetClassSettings("Process:Core"));
        Assert.Null(ms.Solution.GetClassSettings("Process:Core", true));
    }
}
