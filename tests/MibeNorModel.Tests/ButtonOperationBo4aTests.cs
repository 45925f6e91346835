using PrideRen;
using QuanoLix;
using Xunit;

namespace MibeNorModel.Tests;

public class ButtonOperationBo4aTests
{
    /// <summary>
    /// The object's edit preparation takes the wizard's info for an action that is a wizard
    /// operation; the action named the wizard operations InstanceWizard, ClassWizard and
    /// MassWizard, which no button carries, so a wizard button's action was prepared as an edit.
    /// </summary>
    [Fact]
    public void WizardButtonsActionIsAWizardOperation()
    {
        Assert.True(new AlfaActionInfo(new AlfaButton(ButtonOperation.WizardEdit)).IsWizardOperation);
    }
}
