/*
 * Base of every chat flow. It holds the conversation context and the reply being built, and
 * chooses which flow handles a turn. Create normally looks at the current intent. When that intent
 * answers a question the bot asked, Create dispatches on the parent intent instead, so the answer
 * returns to the flow that asked it.
 */
using PrideRen.ChatBot;
using Briritor.Extensions.Core.ChatBot.Common;
using Briritor.Extensions.Core.ChatBot.Common.Models;

namespace Briritor.Extensions.Core.ChatBot.Flows;

public abstract class Flow : IFlow
{
    /// <summary>
    /// The initializer runs before any subclass constructor body, so subclasses can hand this
    /// instance to their helpers there.
    /// </summary>
    public ChatResponse Response { get; set; } = new ChatResponse(ChatItemBase.Owner.Bot);
    public abstract ChatResponse Execute();
    public FlowContext Context { get; }

    protected Flow(FlowContext context)
    {
        Context = context;
    }

    public static Flow Create(FlowContext context)
    {
        // For example, ProvideObjectName while AwaitedIntent is ReportName is routed by
        // ParentIntent; the same intent with no matching question reaches default and yields null.
        switch (IsAwaitedIntent(context) ? context.ParentIntent : context.Intent)
        {
            case Intent.Welcome:
                return new Welcome(context);
            case Intent.CreateArtifact:
                return new CreateArtifact(context);
            case Intent.NavigateToArtifact:
                return new NavigateToArtifact(context);
            case Intent.EditArtifact:
                return new EditArtifact(context);
            case Intent.NavigateToReport:
                return new NavigateToReport(context);
            case Intent.NavigateToBusinessFunction:
                return new NavigateToBusinessFunction(context);
            case Intent.NavigateToDiagram:
                return new NavigateToDiagram(context);
            case Intent.StartWorkflow:
                return new StartWorkflow(context);
            case Intent.Analyze:
                return new Analyze(context);
            case Intent.Fallback:
            case Intent.Help:
            case Intent.Cancel:
                return new Default(context);
            default:
                return null;
        }
    }

    private static bool IsAwaitedIntent(FlowContext context)
    {
        // Answer intents count as follow-ups only when they fit the awaited question; facet values
        // and every selection intent always count.
        switch (context.Intent)
        {
            case Intent.ConfirmYes:
            case Intent.ConfirmNo:
                return context.AwaitedIntent == AwaitedIntent.Confirmation;
            case Intent.ProvideClassOrStereotypeName:
                return context.AwaitedIntent == AwaitedIntent.ClassOrStereotypeName;
            case Intent.ProvideObjectName:
                return context.AwaitedIntent == AwaitedIntent.ObjectName
                  || context.AwaitedIntent == AwaitedIntent.ReportName
                  || context.AwaitedIntent == AwaitedIntent.BusinessFunctionName
                  || context.AwaitedIntent == AwaitedIntent.BaseObjectName
                  || context.AwaitedIntent == AwaitedIntent.DiagramName
                  || context.AwaitedIntent == AwaitedIntent.DiagramDefName;
            case Intent.ProvideKeywords:
                return context.AwaitedIntent == AwaitedIntent.ClassOrStereotypeKeywords
                  || context.AwaitedIntent == AwaitedIntent.ObjectKeywords
                  || context.AwaitedIntent == AwaitedIntent.BaseObjectKeywords
                  || context.AwaitedIntent == AwaitedIntent.ReportKeywords;
            case Intent.ProvideFacetValue:
                return true;
            case Intent.ObjectSelected:
            case Intent.ClassOrStereotypeSelected:
            case Intent.ContextClassOrStereotypeSelected:
            case Intent.AspectSelected:
            case Intent.ReportSelected:
            case Intent.BusinessFunctionSelected:
            case Intent.WorkflowSelected:
            case Intent.DiagramSelected:
            case Intent.FacetValueSelected:
                return true;
            case Intent.WantToProvideDiagramName:
            case Intent.WantToProvideDiagrramDefName:
            case Intent.WantToProvideMasterObj:
                // Choosing to supply a name or master object counts only while the bot waits for
                // the user to pick an intent.
                return context.AwaitedIntent == AwaitedIntent.IntentSelection;
            default:
                return false;
        }
    }

    public static bool IsRootIntent(Intent intent)
    {
        // Lists the same twelve intents that Create maps to a flow, the ones that can begin a
        // conversation.
        switch (intent)
        {
            case Intent.Welcome:
            case Intent.CreateArtifact:
            case Intent.NavigateToArtifact:
            case Intent.EditArtifact:
            case Intent.NavigateToReport:
            case Intent.NavigateToBusinessFunction:
            case Intent.NavigateToDiagram:
            case Intent.StartWorkflow:
            case Intent.Analyze:
            case Intent.Cancel:
            case Intent.Fallback:
            case Intent.Help:
                return true;
            default:
                return false;
        }
    }
}
