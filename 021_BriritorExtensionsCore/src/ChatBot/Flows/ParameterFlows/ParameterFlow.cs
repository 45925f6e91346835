/*
 * Abstract base for parameter flows, holding the flow context and chat response that subclasses
 * read and fill when ProcessState runs.
 */
using Briritor.Extensions.Core.ChatBot.Common.Models;

namespace Briritor.Extensions.Core.ChatBot.Flows.ParameterFlows
{
    public abstract class ParameterFlow
    {
        public abstract void ProcessState();

        public FlowContext Context { get; set; }
        public ChatResponse Response { get; set; }

        protected ParameterFlow(FlowContext context, ChatResponse response)
        {
            Context = context;
            Response = response;
        }
    }
}
