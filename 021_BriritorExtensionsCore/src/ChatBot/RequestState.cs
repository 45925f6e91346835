/*
 * Base of the request state chain: each Handle call does its step on the RequestContext and sets
 * ReqState to the next state. The shared helper tells states whether the flow is waiting for free
 * text such as a name, keywords or a facet value.
 */
using PrideRen.ChatBot;
using Briritor.Extensions.Core.ChatBot.Common;
using Briritor.Extensions.Core.ChatBot.Common.Models;

namespace Briritor.Extensions.Core.ChatBot
{
    public abstract class RequestState
    {
        public abstract void Handle(RequestContext reqContext);

        /// <summary>
        /// True when AwaitedIntent is any of the fifteen listed name, keyword or facet values. The
        /// non-short-circuit | evaluates every comparison, which gives the same result here because
        /// each one only reads a property.
        /// </summary>
        protected bool AwaitingDirectInputIntent(FlowContext flowContext) => flowContext.AwaitedIntent == AwaitedIntent.ObjectName | flowContext.AwaitedIntent == AwaitedIntent.BaseObjectName | flowContext.AwaitedIntent == AwaitedIntent.ReportName | flowContext.AwaitedIntent == AwaitedIntent.BusinessFunctionName | flowContext.AwaitedIntent == AwaitedIntent.ClassOrStereotypeName | flowContext.AwaitedIntent == AwaitedIntent.DiagramName | flowContext.AwaitedIntent == AwaitedIntent.DiagramDefName | flowContext.AwaitedIntent == AwaitedIntent.WorkflowName | flowContext.AwaitedIntent == AwaitedIntent.FacetValue | flowContext.AwaitedIntent == AwaitedIntent.ClassOrStereotypeKeywords | flowContext.AwaitedIntent == AwaitedIntent.ObjectKeywords | flowContext.AwaitedIntent == AwaitedIntent.BaseObjectKeywords | flowContext.AwaitedIntent == AwaitedIntent.ReportKeywords | flowContext.AwaitedIntent == AwaitedIntent.BusinessFunctionKeywords | flowContext.AwaitedIntent == AwaitedIntent.WorkflowKeywords;
    }
}
