using AlfaCore;
using PrideRen;
using QuanoLix;
using Xunit;

namespace MibeNorModel.Tests;

public class SmallEnumTests
{
    /// <summary>
    /// A guide page's report link opens the report view: the report link types that the callers
    /// named apart are the enum's Report, which the link address has a case for.
    /// </summary>
    [Fact]
    public void ReportLinkGetsItsAddress()
    {
        var link = new GPAppLink(new GPProject { SecMode = UrlSecurityMode.None }) { AppLinkType = GPAppLinkType.Report, Report = "Costs" };

        Assert.EndsWith("0-0-0&View=Costs", AlfaPresentationManager.GetGPLinkAttributeValue(link, null, false));
    }
}
