/*
 * Runs a faceted search on the user's query text and returns a response that tells the client to
 * render the result with the FacetedAlfaBotSearch view. When the intent came from a selection, the
 * input string is cleared and no search runs, so the previous faceted search state is returned as
 * it was.
 */
using PrideRen;
using Briritor.Extensions.Core.ChatBot.Common;
using Briritor.Extensions.Core.ChatBot.Common.Models;
using Briritor.Extensions.Core.ChatBot.FacetSearch;
using PrideRen.ChatBot;

namespace Briritor.Extensions.Core.ChatBot.Flows
{
    public class Analyze : Flow
    {
        public Analyze(FlowContext context) : base(context) { }

        public override ChatResponse Execute()
        {

            string inputString = string.Empty;
            if (Context.IntentType != IntentType.Selected)
            {
                inputString = Context.IntentResponse.QueryText;
            }

            Context.FacetedSearch.InputString = inputString;

            if (!string.IsNullOrEmpty(inputString))
            {
                FacetSearchManager sc = new FacetSearchManager(this.Context.MS.Context);
                Context.FacetedSearch = sc.Search(Context.FacetedSearch);
            }

            Response.Command = ChatItemBase.Commands.Format;
            Response.ViewName = "FacetedAlfaBotSearch";

            return Response;
        }
    }
}
