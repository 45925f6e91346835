/*
 * Steers a semantic search toward one report, selecting the reply from
 * Context.Params.SemanticSearchParam.State. It asks for a report name, lists capped matches with
 * their class, semantic classes and hits, offers facet values when facets were found, or closes
 * the conversation when no report matches. Choice lists are stored on Context.SelectionOptions
 * with Intent.ReportSelected or Intent.FacetValueSelected, so the next turn can map the pick back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuanoLix;
using AlfaCore;
using PrideRen;
using Briritor.Extensions.Core.ChatBot.Common;
using Briritor.Extensions.Core.ChatBot.Common.Models;
using Briritor.Extensions.Helpers;

namespace Briritor.Extensions.Core.ChatBot.Flows.ParameterFlows
{
    public class GetSemanticSearchParam : ParameterFlow
    {
        public GetSemanticSearchParam(FlowContext context, ChatResponse response) : base(context, response)
        {
        }

        public override void ProcessState()
        {
            switch (Context.Params.SemanticSearchParam.State)
            {
                case SemanticSearchParamState.None:
                    this.AskForReport();
                    break;
                case SemanticSearchParamState.MultipleFound:
                    this.MultipleReportsFound();
                    break;
                case SemanticSearchParamState.MultipleFacetsFound:
                    this.FacetsFound();
                    break;
                case SemanticSearchParamState.NotFound:
                    this.NotFound();
                    break;
            }
        }

        protected virtual void AskForReport()
        {
            Response.MessageText = ExtensionsTr.Tr(Constants.BotResponse.AskForReportName);
            Context.AwaitedIntent = AwaitedIntent.ReportName;
        }

        protected virtual void MultipleReportsFound()
        {
            var message = string.Empty;
            // With more matches than the cap, say 30 against 10, the message reports 30 and 10,
            // and only the first ten options are described.
            if (Context.Params.SemanticSearchParam.TotalOptionsCount > FlowContext.MaxOptionsCount)
            {
                message = string.Format(
                    ExtensionsTr.Tr(Constants.BotResponse.MultipleReportsFoundMaxCountExceeded),
                    Context.Params.SemanticSearchParam.TotalOptionsCount,
                    FlowContext.MaxOptionsCount);
            }
            else
            {
                message = ExtensionsTr.Tr(Constants.BotResponse.MultipleReportsFound);
            }

            var options = new List<string>();
            var selectedOptions = Context.Params.SemanticSearchParam.Options.Take(FlowContext.MaxOptionsCount);

            foreach (var option in selectedOptions)
            {
                var optionDescription = string.Empty;
                // Each option becomes a multi-line description: the caption, an "Apply To Class"
                // line only when a class is set, then the semantic classes and the hits joined by
                // spaces. For example, hits a and b give "Hits: a b".
                if (string.IsNullOrEmpty(option.ApplyToClass))
                {
                    optionDescription = option.Caption;
                }
                else
                {
                    optionDescription = option.Caption + Environment.NewLine +
                        "Apply To Class: " + option.ApplyToClass;
                }

                optionDescription = optionDescription + Environment.NewLine +
                    "Semantic Classes:" + option.SemanticClasses +
                    Environment.NewLine +
                    "Hits: " + string.Join(" ", option.Hits);

                options.Add(optionDescription);
            }

            var constructOptions = new List<SelectionOption>();
            options.ForEach(x => constructOptions.Add(new SelectionOption(x, Intent.ReportSelected)));
            Context.SelectionOptions = constructOptions;
            Response.SetupSelectionOptions(constructOptions, message);

            // A pending intent is kept; a report name is awaited only when nothing else is.
            if (Context.AwaitedIntent == AwaitedIntent.None)
            {
                Context.AwaitedIntent = AwaitedIntent.ReportName;
            }
        }

        protected virtual void FacetsFound()
        {
            var constructOptions = new List<SelectionOption>();
            
            // Facets must hold at least one entry here, since only the values of the facet at
            // index 0 are offered.
            Context.Params.SemanticSearchParam.Facets[0].Values.ForEach(x => constructOptions.Add(new SelectionOption(x.Caption, Intent.FacetValueSelected)));
            Context.SelectionOptions = constructOptions;
            
            Response.SetupSelectionOptions(constructOptions, "Select Facet.");
        }

        protected virtual void NotFound()
        {
            Response.MessageText = ExtensionsTr.Tr(Constants.BotResponse.ReportNotFound);
            // A failed report lookup ends the conversation and marks the direct-input entity as
            // not found.
            Response.CloseConversation = true;
            Context.DIEntityState = DirectInputEntityState.NotFound;
        }
    }
}
