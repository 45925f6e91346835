using PrideRen;
using Xunit;

namespace MibeNorModel.Tests;

public class ButtonOperationA_CTests
{
    /// <summary>
    /// The web client's workflow link for performing a step becomes an action whose button
    /// operation the manager's workflow handler reads; the link gave it Call, which no code reads,
    /// so performing the step started no workflow event.
    /// </summary>
    [Fact]
    public void WorkflowPerformLinkStartsAWorkflowEvent()
    {
        PresentationEvent ev = new PresentationEvent();
        ev.Result = PresentationEvent.WF_STEP_PERFORM + AlfaHtmlOperation.NavigationTargetDelimiter + "10-1";

        AlfaHtmlOperation.GetWorkflowEvent(ev);

        Assert.True(new AlfaWorkflowHandler(null).IsWorkflowEvent(ev));
    }
}
