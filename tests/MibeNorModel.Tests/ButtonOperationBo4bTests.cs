using PrideRen;
using QuanoLix;
using Xunit;

namespace MibeNorModel.Tests;

public class ButtonOperationBo4bTests
{
    /// <summary>
    /// The action handler preprocesses an action button's event and then asks whether to confirm;
    /// the preprocessing that shows a button's confirm message stood under Query_Edit, which no
    /// button carries, so an action button that must confirm ran without asking.
    /// </summary>
    [Fact]
    public void ActionButtonThatMustConfirmAsksFirst()
    {
        AlfaButton button = new AlfaButton(ButtonOperation.Action) { ConfirmMessage = "Run it?" };
        PresentationEvent ev = new PresentationEvent { ActionInfo = new AlfaActionInfo(button) };

        new AlfaPresentationObject().PreprocessEvent(ev);

        Assert.True(ev.ActionInfo.ShowConfirmation);
    }
}
