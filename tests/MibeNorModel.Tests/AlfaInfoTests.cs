using QuanoLix;
using Xunit;

namespace MibeNorModel.Tests;

public class AlfaInfoTests
{
    /// <summary>
    /// The data action rule messages have numbers of their own, so each member resolves to its
    /// own text and none takes the text of another member.
    /// </summary>
    [Fact]
    public void DataActionRuleMessagesKeepTheirOwnTexts()
    {
        Assert.Equal("The selected data action rules have been activated.", AlfaInfo.SOL_ACTIVATE_DAR.GetDescription());
        Assert.Equal("The selected data action rules have been deactivated.", AlfaInfo.SOL_DEACTIVATE_DAR.GetDescription());
        Assert.Equal("The selected data quality rules have been activated.", AlfaInfo.SOL_ACTIVATE_DQR.GetDescription());
        Assert.Equal("The selected data quality rules have been deactivated.", AlfaInfo.SOL_DEACTIVATE_DQR.GetDescription());
        Assert.Equal("The ADIF scheme '{0}' has been started.", AlfaInfo.SchemeStarted.GetDescription());
        Assert.Equal("The ADIF scheme '{0}' has been executed.", AlfaInfo.SchemeFinished.GetDescription());
    }
}
