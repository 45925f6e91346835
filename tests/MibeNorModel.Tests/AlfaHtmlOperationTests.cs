using System.Collections.Generic;
using AlfaCore;
using MibeNor.Model.Configuration;
using Microsoft.Extensions.Options;
using PrideRen;
using Xunit;

namespace MibeNorModel.Tests;

/// <summary>
/// 058: a link whose only replacement is ReadOnly false, with no other parameters, comes back as
/// the plain link instead of failing.
/// </summary>
public class AlfaHtmlOperationTests
{
    [Fact]
    public void ReadOnlyFalseOnLinkWithoutParametersReturnsLink()
    {
        var urls = new AlfaUrlManager(Options.Create(new BriritorRuntimeOptions { EncryptBriritorUrlParameters = true }));
        string link = urls.EncryptUrlDataString("OpenView");

        string result = AlfaHtmlOperation.ReplaceUrlQueryParameters(urls, link,
            new KeyValuePair<AlfaHtmlOperation.AlfaUrlQueryParameters, object>(AlfaHtmlOperation.AlfaUrlQueryParameters.ReadOnly, false));

        Assert.Equal("OpenView", urls.DecryptUrlDataString(result));
    }
}
