/*
 * Handles a chat turn that asks to open a business function. Depending on the intent, it searches
 * by caption or by keywords, or it accepts a selection the user has already made. When the search
 * ends in Found, it closes the conversation with a confirmation. Otherwise it hands the turn to
 * GetBusinessFunctionParam. The search result lives in Context.Params.BusinessFunctionParam, so
 * later turns can refine it.
 */
using Briritor.Extensions.Core;
using Briritor.Extensions.Core.ChatBot.Common.Models;
using Briritor.Extensions.Core.ChatBot.Common;
using Briritor.Extensions.Core.ChatBot.Parameters;
using Briritor.Extensions.Helpers;
using Briritor.Extensions.Core.ChatBot.Flows.ParameterFlows;

namespace Briritor.Extensions.Core.ChatBot.Flows
{
    public class NavigateToBusinessFunction : Flow
    {
        GetBusinessFunctionParam _getBizFuncParam;
        public NavigateToBusinessFunction(FlowContext context) : base(context)
        {
        }

        public override ChatResponse Execute()
        {
            switch (Context.Intent)
            {
                case Intent.NavigateToBusinessFunction:
                case Intent.ProvideObjectName:
                    // A new request or a new caption builds a fresh parameter, which drops any
                    // earlier search.
                    Context.Params.BusinessFunctionParam = new BusinessFunctionParameter(Context.MS);
                    Context.Params.BusinessFunctionParam.Find(Context.Entities.BusinessFunctionCaption);
                    ProcessBusinessFunctionParamState();
                    break;
                case Intent.BusinessFunctionSelected:
                    Fulfill();
                    break;
                case Intent.ProvideKeywords:
                    // A keyword search reuses the parameter built on an earlier turn, so that
                    // parameter must already exist.
                    Context.Params.BusinessFunctionParam.FindByKeywords(Context.Entities.Keywords);
                    ProcessBusinessFunctionParamState();
                    break;
                default:
                    break;
            }

            return Response;
        }

        void ProcessBusinessFunctionParamState()
        {
            if (Context.Params.BusinessFunctionParam.State == BusinessFunctionParamState.Found)
            {
                Fulfill();
                return;
            }

            // Any state other than Found goes to the parameter flow, which gets this flow's
            // Context and Response.
            _getBizFuncParam = new GetBusinessFunctionParam(Context, Response);
            _getBizFuncParam.ProcessState();
        }

        protected void Fulfill()
        {
            Response.MessageText = string.Format(Constants.BotResponse.NavigatedToBusinessFunction.Tr(), Context.Params.BusinessFunctionParam.SelectedBusinessFunction.Caption);
            Response.CloseConversation = true;
        }
    }
}
