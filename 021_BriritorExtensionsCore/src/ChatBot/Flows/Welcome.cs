/*
 * Builds the greeting turn. It reads the configured chatbot intents and offers a selection option
 * for each active intent among seven known kinds, also recording their names in
 * Context.IntentOptions. The greeting text is the intent's response text. For a pre-processed
 * intent, it is instead a response picked at random from the Welcome intent's configuration, if
 * that configuration has any responses.
 */
using System;
using System.Collections.Generic;
using Briritor.Extensions.Core.ChatBot.Common.Models;
using Briritor.Extensions.Core.ChatBot.Common;
using System.Linq;
using Briritor.Extensions.Core.ChatBot.Configuration;
using Briritor.Extensions.Helpers;

namespace Briritor.Extensions.Core.ChatBot.Flows
{
    public class Welcome : Flow
    {
        public Welcome(FlowContext context) : base(context)
        {
        }

        public override ChatResponse Execute()
        {
            var intentsManager = new AlfaCustomChatBotManager(Context.MS.Context);

            List<SelectionOption> selectionOptions = new List<SelectionOption>();
            // Configured intents with other names match no case and are ignored. An inactive
            // intent hits continue, which skips to the next configured intent.
            foreach (var configIntent in intentsManager.Intents)
            {
                switch (configIntent.Name)
                {
                    case "NavigateToReport":
                        if (!configIntent.IsActive)
                            continue;
                        // Each active intent is recorded twice: its enum name goes into
                        // Context.IntentOptions, and a translated SelectionOption is shown to the
                        // user.
                        Context.IntentOptions.Add(Intent.NavigateToReport.ToString());
                        selectionOptions.Add(new SelectionOption(ExtensionsTr.Translate("Navigate to Report", translate: true), Intent.NavigateToReport));
                        break;
                    case "NavigateToArtifact":
                        if (!configIntent.IsActive)
                            continue;
                        Context.IntentOptions.Add(Intent.NavigateToArtifact.ToString());
                        selectionOptions.Add(new SelectionOption(ExtensionsTr.Translate("Navigate to Object", translate: true), Intent.NavigateToArtifact));
                        break;
                    case "NavigateToDiagram":
                        if (!configIntent.IsActive)
                            continue;
                        Context.IntentOptions.Add(Intent.NavigateToDiagram.ToString());
                        selectionOptions.Add(new SelectionOption(ExtensionsTr.Translate("Navigate to Diagram", translate: true), Intent.NavigateToDiagram));
                        break;
                    case "EditArtifact":
                        if (!configIntent.IsActive)
                            continue;
                        Context.IntentOptions.Add(Intent.EditArtifact.ToString());
                        selectionOptions.Add(new SelectionOption(ExtensionsTr.Translate("Edit Artifact", translate: true), Intent.EditArtifact));
                        break;
                    case "CreateArtifact":
                        if (!configIntent.IsActive)
                            continue;
                        Context.IntentOptions.Add(Intent.CreateArtifact.ToString());
                        selectionOptions.Add(new SelectionOption(ExtensionsTr.Translate("Create Artifact", translate: true), Intent.CreateArtifact));
                        break;
                    case "StartWorkflow":
                        if (!configIntent.IsActive)
                            continue;
                        Context.IntentOptions.Add(Intent.StartWorkflow.ToString());
                        selectionOptions.Add(new SelectionOption(ExtensionsTr.Translate("Start Workflow", translate: true), Intent.StartWorkflow));
                        break;
                    case "Analyze":
                        if (!configIntent.IsActive)
                            continue;
                        Context.IntentOptions.Add(Intent.Analyze.ToString());
                        selectionOptions.Add(new SelectionOption(ExtensionsTr.Translate("Analyze", translate: true), Intent.Analyze));
                        break;
                }
                    
            }

            // The option list is stored on the context as well as sent in the response.
            Context.SelectionOptions = selectionOptions;
            string welcomeTxt = Context.IntentResponseText;
            if (Context.IntentType == IntentType.PreProcessed)
            {
                // Single throws if the configuration has no intent named Welcome or has more than
                // one.
                var config = intentsManager.Intents.Single(x => x.Name == Intent.Welcome.ToString());
                if(config.Responses.Count>0)
                {
                    var random = new Random();
                    // Next(n) returns a value from 0 to n-1, so with three responses the index is
                    // 0, 1 or 2. With no responses configured, the text stays IntentResponseText.
                    int randomNumber = random.Next(config.Responses.Count);
                    welcomeTxt = config.Responses[randomNumber].Text;
                }
            }
            Response.SetupSelectionOptions(selectionOptions, welcomeTxt);
            return Response;
        }
    }
}
