/*
 * Runs one chat request through a chain of states: each RequestState's Handle works on the shared
 * RequestContext and then stores the next state in reqContext.ReqState. The detection states turn
 * the request into an IntentResponse and pass it to UpdateContext, or to ShowEntitySetOptions when
 * several entity sets match. UpdateContext merges the intent into FlowContext, ProcessIntent runs
 * the matching Flow, and ProcessResponse either saves the conversation or re-detects. SavedContext
 * links SaveCurrentContext, which parks the flow context, to RestoreOrigContext, which brings it
 * back when a later detection falls back. Processed sets no next state.
 */
using Briritor.Extensions.Core.ChatBot.Common;
using static Briritor.Extensions.Core.ChatBot.Common.Constants;
using Briritor.Extensions.Core.ChatBot.Common.Models;
using Briritor.Extensions.Core.ChatBot.Configuration;
using Briritor.Extensions.Core.ChatBot.Flows;
using Briritor.Extensions.Core.ChatBot.IntentDetectors;
using Briritor.Extensions.Helpers;
using QuanoLix;
using AlfaCore;
using PrideRen.ChatBot;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Briritor.Extensions.Core.ChatBot
{
    /// <summary>
    /// Handles the user picking one of the options shown earlier, identified by SelectedIndex and
    /// by the id of the response item they answered.
    /// </summary>
    public class DetectSelectionIntent : RequestState
    {
		public override void Handle(RequestContext reqContext)
		{
            // Default result, which is used only if the chosen option is not an entity-set choice;
            // it comes from the System provider and is not saved.
            DetectIntentResponse intentResponse = new DetectIntentResponse();
            intentResponse.NlpProvider = NlpProvider.System;
            intentResponse.DontSave = true;

            // If the answered item is not the last item of the current conversation, the selection
            // belongs to an older conversation, which must be found in the session and restored
            // first.
            if (reqContext.Request.ResponseItemId != reqContext.Conversation[reqContext.Conversation.Count - 1].Id)
            {
                // Response ids carrying options have the form "<responseId>_<conversationId>"
                // (built in SaveConversation), e.g. "r1_c7" yields "c7".
                var convId = GetConvId(reqContext.Request.ResponseItemId);
                if (!reqContext.SessionConversations.TryGetValue(convId, out var oldConv))
                {
                    SetFallback(reqContext);
                    return;
                }
                // Restoring the old conversation also restores the FlowContext, so
                // SelectionOptions below are the ones that were shown with that item.
                SetupNewConversationFromOld(reqContext, oldConv);
            }

            var selectedIndex = reqContext.Request.SelectedIndex;
            var selectionOptions = reqContext.FlowContext.SelectionOptions;
            // A missing option list or an out-of-range index, e.g. index 3 with three options,
            // falls back instead of throwing.
            if (selectionOptions == null || selectedIndex < 0 || selectedIndex >= selectionOptions.Count)
            {
                SetFallback(reqContext);
                return;
            }

            var option = selectionOptions[selectedIndex];
            // Entity-set choices reuse the prepared response stored at the same index in
            // IntentResponseOptions; a shorter list falls back.
            if (option.Intent == Intent.EntitySetSelected)
            {
                var responseOptions = reqContext.FlowContext.IntentResponseOptions;
                if (responseOptions == null || selectedIndex >= responseOptions.Count)
                {
                    SetFallback(reqContext);
                    return;
                }
                // The prepared response replaces the default one, so the NlpProvider and DontSave
                // values set above no longer apply to it.
                intentResponse = responseOptions[selectedIndex];
                intentResponse.IntentType = IntentType.PreProcessed;
            }
            else
            {
                intentResponse.Intent = option.Intent;
                // Other options pass their own intent plus the chosen index, marked as Selected so
                // ProcessIntent keeps the current conversation.
                intentResponse.Parameters = new Common.Models.Parameters { SelectedIndex = reqContext.Request.SelectedIndex };
                intentResponse.IntentType = IntentType.Selected;
            }

            reqContext.IntentResponse = intentResponse;

            reqContext.ReqState = new UpdateContext();
		}

        /// <summary>
        /// Fallback built from the user's message; it is not saved and still goes through
        /// UpdateContext so the normal flow handles it.
        /// </summary>
        private void SetFallback(RequestContext reqContext)
        {
            var fallbackResponse = DetectIntentResponse.CreateFallbackResponse(reqContext.Request.MessageText);
            fallbackResponse.DontSave = true;
            reqContext.IntentResponse = fallbackResponse;
            reqContext.ReqState = new UpdateContext();
        }

        /// <summary>
        /// Returns the second "_"-separated part of the id, or string.Empty when the id has no "_".
        /// </summary>
        private string GetConvId(string id)
        {
            var idComponents = id.Split('_');
            if (idComponents.Length < 2) return string.Empty;
            return idComponents[1];
        }

        /// <summary>
        /// Starts a new conversation registered in the session and copies the old items into it up
        /// to and including the item whose Id occurs in ResponseItemId; that item's FlowContext is
        /// then loaded. Contains is used because ResponseItemId carries the
        /// "_&lt;conversationId&gt;" suffix added in SaveConversation.
        /// </summary>
        private void SetupNewConversationFromOld(RequestContext reqContext, Conversation oldConv)
        {
            reqContext.Conversation = new Conversation();
            reqContext.SessionConversations.Add(reqContext.Conversation.Id, reqContext.Conversation);
            foreach (var item in oldConv)
            {

                reqContext.Conversation.Add(item);
                // Items with an empty Id are copied but never treated as the answered item; the
                // matching item is cast to ChatResponse to read its FlowContext.
                if (!string.IsNullOrEmpty(item.Id) && reqContext.Request.ResponseItemId.Contains(item.Id))
                {
                    reqContext.FlowContext.Set(((ChatResponse)item).FlowContext);
                    break;
                }

            }
        }
    }

    /// <summary>
    /// Sends the request to the NLP client built from the model source configuration.
    /// </summary>
    public class DetectNlpIntent : RequestState
	{
		public override void Handle(RequestContext reqContext)
		{
			AlfaChatBotConfig config = new AlfaChatBotConfig(reqContext.FlowContext.MS);
			DetectIntentResponse intentResponse = IntentDetector.CreateNlpClient(reqContext.FlowContext.MS, config).DetectIntent(reqContext.Request);

            // A fallback while a context is parked means the free text was not a new intent, so
            // the parked context is restored and this result is dropped.
            if (intentResponse.Intent == Intent.Fallback && reqContext.SavedContext != null)
            {
                reqContext.ReqState = new RestoreOrigContext();
                return;
            }
            
            reqContext.IntentResponse = intentResponse;

			reqContext.ReqState = new UpdateContext();
		}
	}

	/// <summary>
	/// Tries the pre-processed detector configured as Dialogflow; a fallback result hands the
	/// request on to DetectNlpIntent.
	/// </summary>
	public class DetectPreProcessedIntent : RequestState
	{
		public override void Handle(RequestContext reqContext)
        {
            AlfaChatBotConfig config = new AlfaChatBotConfig();
            config.Type = NlpProvider.Dialogflow;

			DetectIntentResponse intentResponse =
                IntentDetector.Create(reqContext.FlowContext.MS, config, false).DetectIntent(reqContext.Request);

			if(intentResponse.Intent == Intent.Fallback)
			{
				reqContext.ReqState = new DetectNlpIntent();
				return;
			}

			// More than one matching entity set is ambiguous, so candidates are prepared and the
			// user is asked to choose.
			if(intentResponse.EntitySets.Count > 1)
			{
				reqContext.FlowContext.IntentResponseOptions = new List<DetectIntentResponse>();
				// Ordering by the negated Score sorts highest score first.
				reqContext.FlowContext.EntitySetOptions =
					intentResponse.EntitySets.OrderBy(x => -x.Score).ToList();

				// One candidate response per possible entity set of each reference phrase;
				// DetectSelectionIntent later picks one by index.
				foreach (var processedPhrase in intentResponse.ReferenceProcessedPhrases)
				{
					foreach (var es in processedPhrase.PossibleEntitySets)
					{
						var newIntentResponse = new DetectIntentResponse(intentResponse.QueryText, processedPhrase, es);
						reqContext.FlowContext.IntentResponseOptions.Add(newIntentResponse);
					}
				}

				// Candidates are sorted by descending score, in the same way as the entity sets.
				reqContext.FlowContext.IntentResponseOptions =
					reqContext.FlowContext.IntentResponseOptions.OrderBy(x => -x.Score).ToList();

				// UpdateContext is skipped here; the context is updated only after the user picks
				// an option.
				reqContext.IntentResponse = intentResponse;
				reqContext.ReqState = new ShowEntitySetOptions();
				return;
			}

			reqContext.IntentResponse = intentResponse;

            reqContext.ReqState = new UpdateContext();
        }
    }

	/// <summary>
	/// Builds one SelectionOption per entity set in EntitySetOptions, labelled by joining the known
	/// entities in a fixed order with ", ". For example, a set with classorstereotypecaption "Car"
	/// and keywords "red" gives "Stereotype: Car, Keywords: red", with translated labels. A set
	/// with none of these keys gets empty text.
	/// </summary>
	public class ShowEntitySetOptions : RequestState
	{
		public override void Handle(RequestContext reqContext)
		{
			List<SelectionOption> options = new List<SelectionOption>();
			foreach (var entitySet in reqContext.FlowContext.EntitySetOptions)
			{
				var optionText = string.Empty;
				if (entitySet.Entities.TryGetValue("classorstereotypecaption",
					out var stereotype))
				{
					// The first part never needs a separator because optionText is still empty
					// here.
					optionText += AlfaCore.Tr.TranslateMM("Stereotype") + ": " + stereotype.EntityValue;
				}

				if (entitySet.Entities.TryGetValue("objectcaption", 
					out var objectCaption))
				{
					if (optionText.Length > 0)
						optionText += ", ";
					optionText += AlfaCore.Tr.TranslateMM("Object") +
						": " + objectCaption.EntityValue;
				}

				if (entitySet.Entities.TryGetValue("navigationaspect",
					out var navigationAspect))
				{
					if (optionText.Length > 0)
						optionText += ", ";
					optionText += ExtensionsTr.Translate("Navigation Aspect", true) + ": " +
						navigationAspect.EntityValue;
				}

				if (entitySet.Entities.TryGetValue("editaspect",
					out var editAspect))
				{
					if (optionText.Length > 0)
						optionText += ", ";
					optionText += ExtensionsTr.Translate("Edit Aspect", true) + ": " +
						editAspect.EntityValue;
				}

				if (entitySet.Entities.TryGetValue("keywords", 
					out var keywords))
				{
					if (optionText.Length > 0)
						optionText += ", ";
					optionText += ExtensionsTr.Translate("Keywords", true) + ": " +
						keywords.EntityValue;
				}

				/* START - REPORT RELATED ENTITIES */

                if (entitySet.Entities.TryGetValue("reportcaption",
                    out var reportCaption))
                {
                    if (optionText.Length > 0) optionText += ", ";
                    optionText += AlfaCore.Tr.TranslateMM("Report") + ": " + reportCaption.EntityValue;
                }

                if (entitySet.Entities.TryGetValue("subjectcaption",
                    out var subjectCaption))
                {
                    if (optionText.Length > 0) optionText += ", ";
                    optionText += AlfaCore.Tr.TranslateMM("Subject") + ": " + subjectCaption.EntityValue;
                }


				/* END - REPORT RELATED ENTITIES */

                /* START - BF RELATED ENTITIES */

                if (entitySet.Entities.TryGetValue("businessfunctioncaption",
                    out var businessCaption))
                {
                    if (optionText.Length > 0) optionText += ", ";
                    optionText += AlfaCore.Tr.TranslateMM("Business Function") + ": " + businessCaption.EntityValue;
                }

                /* END - BF RELATED ENTITIES */

                /* START - DIAGRAM RELATED ENTITIES */

                if (entitySet.Entities.TryGetValue("diagramcaption",
                    out var diagramCaption))
                {
                    if (optionText.Length > 0) optionText += ", ";
                    optionText += AlfaCore.Tr.TranslateMM("Diagram") + ": " + diagramCaption.EntityValue;
                }

                /* END - DIAGRAM RELATED ENTITIES */

                /* START - DIAGRAM DEF RELATED ENTITIES */

                if (entitySet.Entities.TryGetValue("diagramdefcaption",
                    out var diagramDefCaption))
                {
                    if (optionText.Length > 0) optionText += ", ";
                    optionText += AlfaCore.Tr.TranslateMM("Diagram Definition") + ": " + diagramDefCaption.EntityValue;
                }

                /* END - DIAGRAM DEF RELATED ENTITIES */

				/* START - WORKFLOW RELATED ENTITIES */

				if (entitySet.Entities.TryGetValue("workflowtemplatecaption",
					out var workflowCaption))
				{
					if (optionText.Length > 0) optionText += ", ";
					optionText += AlfaCore.Tr.TranslateMM("Workflow") + ": " + workflowCaption.EntityValue;
				}

				/* END - WORKFLOW RELATED ENTITIES */

				options.Add(new SelectionOption(optionText, Intent.EntitySetSelected));
			}
			// Stored in FlowContext so that DetectSelectionIntent can resolve the chosen index on
			// the next request.
			reqContext.FlowContext.SelectionOptions = options;
			reqContext.Response.SetupSelectionOptions(options, ExtensionsTr.Tr(BotResponse.WhichDidYouMean));

			// Goes straight to ProcessResponse, because no flow runs while the user is choosing.
			reqContext.ReqState = new ProcessResponse();
		}
    }

    /// <summary>
    /// Variant using PreProcessedIntentDetector without falling back to NLP; entity sets and
    /// candidate responses keep the detector's order instead of being sorted by score.
    /// </summary>
    public class DetectPreProcessedIntentOffline : RequestState
    {
        public override void Handle(RequestContext reqContext)
        {
            var intentResponse = new PreProcessedIntentDetector(reqContext.FlowContext.MS).DetectIntent(reqContext.Request);
            if (intentResponse.EntitySets.Count > 1)
            {
                reqContext.FlowContext.EntitySetOptions = intentResponse.EntitySets;
                reqContext.FlowContext.IntentResponseOptions = new List<DetectIntentResponse>();

                foreach (var processedPhrase in intentResponse.ReferenceProcessedPhrases)
                {
                    foreach (var es in processedPhrase.PossibleEntitySets)
                    {
                        var newIntentResponse = new DetectIntentResponse(intentResponse.QueryText, processedPhrase, es);
                        reqContext.FlowContext.IntentResponseOptions.Add(newIntentResponse);
                    }
                }

                reqContext.IntentResponse = intentResponse;
                reqContext.ReqState = new ShowEntitySetOptions();
                return;
            }

            reqContext.IntentResponse = intentResponse;

            reqContext.ReqState = new UpdateContext();
        }
    }

	/// <summary>
	/// Treats the raw message as the value the current flow is waiting for, chosen by
	/// AwaitedIntent; no intent is detected.
	/// </summary>
	public class DetectDirectIntent : RequestState
	{
		public override void Handle(RequestContext reqContext)
		{
			var intentResponse = new DetectIntentResponse();

            // DirectInput lets ProcessResponse detect when the typed value matched nothing and
            // re-detect the message as a new intent.
            intentResponse.IntentType = IntentType.DirectInput;
            switch (reqContext.FlowContext.AwaitedIntent)
            {
                case AwaitedIntent.ObjectName:
				case AwaitedIntent.ReportName:
				case AwaitedIntent.BusinessFunctionName:
				case AwaitedIntent.DiagramName:
				case AwaitedIntent.DiagramDefName:
				case AwaitedIntent.BaseObjectName:
				case AwaitedIntent.WorkflowName:
					// Every kind of awaited name, such as an object, report or workflow name, is
					// passed on as ProvideObjectName, with the message as ObjectCaption.
					intentResponse.Intent = Intent.ProvideObjectName;
                    intentResponse.QueryText = reqContext.Request.MessageText;
                    intentResponse.Parameters.ObjectCaption = reqContext.Request.MessageText;
                    intentResponse.DontSave = true;
                    break;
                case AwaitedIntent.FacetValue:
                    intentResponse.Intent = Intent.ProvideFacetValue;
                    intentResponse.QueryText = reqContext.Request.MessageText;
                    intentResponse.Parameters.ObjectCaption = reqContext.Request.MessageText;
                    intentResponse.DontSave = true;
                    break;
                case AwaitedIntent.ClassOrStereotypeName:
                    intentResponse.Intent = Intent.ProvideClassOrStereotypeName;
                    intentResponse.QueryText = reqContext.Request.MessageText;
                    intentResponse.Parameters.ClassOrStereotypeCaption = reqContext.Request.MessageText;
                    intentResponse.DontSave = true;
                    break;
				case AwaitedIntent.ClassOrStereotypeKeywords:
				case AwaitedIntent.ObjectKeywords:
				case AwaitedIntent.BaseObjectKeywords:
				case AwaitedIntent.ReportKeywords:
				case AwaitedIntent.BusinessFunctionKeywords:
				case AwaitedIntent.WorkflowKeywords:
					intentResponse.Intent = Intent.ProvideKeywords;
                    intentResponse.QueryText = reqContext.Request.MessageText;
                    // Keyword answers are split into keywords by Utilities.ExtractKeywords rather
                    // than passed on as one caption.
                    intentResponse.Parameters.Keywords = Utilities.ExtractKeywords(reqContext.Request.MessageText);
                    intentResponse.DontSave = true;
                    break;
                // Other awaited states leave Intent unset; only DontSave is marked.
                default:
                    intentResponse.DontSave = true;
                    break;
            }

            reqContext.IntentResponse = intentResponse;

			reqContext.ReqState = new UpdateContext();
		}
    }

	/// <summary>
	/// A root intent starts a new flow: the context is reset and the intent recorded as parent
	/// before merging. Non-root intents are merged into the existing context, so a multi-step flow
	/// continues.
	/// </summary>
	public class UpdateContext : RequestState
	{
		public override void Handle(RequestContext reqContext)
		{
			if (Flow.IsRootIntent(reqContext.IntentResponse.Intent))
			{
				reqContext.FlowContext.Reset();
				reqContext.FlowContext.ParentIntent = reqContext.IntentResponse.Intent;
			}

			reqContext.FlowContext.UpdateFromIntentResponse(reqContext.IntentResponse);

			reqContext.ReqState = new ProcessIntent();
		}
    }

	/// <summary>
	/// Checks root intents against the custom configuration, picks the conversation, and runs the
	/// matching Flow to produce the response.
	/// </summary>
	public class ProcessIntent : RequestState
	{
		public override void Handle(RequestContext reqContext)
		{
			// Cancel is exempt, so it cannot be disabled and does not start a new conversation.
			if(Flow.IsRootIntent(reqContext.FlowContext.Intent) 
                && reqContext.FlowContext.Intent != Intent.Cancel)
			{
				AlfaCustomChatBotManager customCBM = new AlfaCustomChatBotManager(reqContext.FlowContext.MS.Context);
				// Find returns null if the intent has no custom config entry; such an intent is
				// treated as active.
				ConfigIntent intent = customCBM.Intents.Find(x => x.Name.Equals(reqContext.FlowContext.Intent.ToString()));

				if (intent != null && !intent.IsActive)
				{
					// A disabled intent is answered as a fallback by going round UpdateContext
					// again.
					DetectIntentResponse intentResponse
						 = DetectIntentResponse.CreateFallbackResponse(reqContext.Request.MessageText);

					reqContext.IntentResponse = intentResponse;
                    reqContext.ReqState = new UpdateContext();
					return;
				}

                // A root intent that was typed starts a new conversation, while one chosen from
                // options stays in the conversation those options belong to.
                if(reqContext.IntentResponse.IntentType != IntentType.Selected)
                {
                    reqContext.Conversation = new Conversation();
                    reqContext.SessionConversations.Add(reqContext.Conversation.Id, reqContext.Conversation);
                }
			}
			
			// Here too, a fallback with a parked context restores that context instead of running
			// a flow.
			if (reqContext.FlowContext.Intent == Intent.Fallback && reqContext.SavedContext != null)
			{
				reqContext.ReqState = new RestoreOrigContext();
				return;
			}

			// If no flow matches the context, the request goes round again with an unsaved
			// fallback intent.
			var flow = Flow.Create(reqContext.FlowContext);
			if(flow == null)
			{
				var fallbackResponse = DetectIntentResponse.CreateFallbackResponse(reqContext.Request.MessageText);
				fallbackResponse.DontSave = true;
				reqContext.IntentResponse = fallbackResponse;
				reqContext.ReqState = new UpdateContext();
				return;
			}

			reqContext.Response = flow.Execute();
			reqContext.ReqState = new ProcessResponse();
		}
    }

	/// <summary>
	/// Decides whether the response stands or the message must be tried as a new intent.
	/// </summary>
	public class ProcessResponse : RequestState
	{
		public override void Handle(RequestContext reqContext)
		{
			// A direct input whose value was not found is set aside: the context is parked and the
			// message detected again as a normal request.
			if (reqContext.FlowContext.IntentResponse.IntentType == IntentType.DirectInput &&
				reqContext.FlowContext.DIEntityState == DirectInputEntityState.NotFound)
			{
				reqContext.ReqState = new SaveCurrentContext();
				return;
			}

			// Once the conversation closes, nothing is awaited, so the next message is not treated
			// as direct input.
			if (reqContext.Response.CloseConversation)
			{
				reqContext.FlowContext.AwaitedIntent = AwaitedIntent.None;
			}

			reqContext.ReqState = new SaveConversation();
		}
    }

	/// <summary>
	/// Copies FlowContext into a new SavedContext, clears it, and restarts detection;
	/// RestoreOrigContext copies it back if that detection falls back.
	/// </summary>
	public class SaveCurrentContext : RequestState
	{
		public override void Handle(RequestContext reqContext)
		{
			reqContext.SavedContext = new FlowContext();
			reqContext.SavedContext.Set(reqContext.FlowContext);
			reqContext.FlowContext.Reset();
			reqContext.ReqState = new DetectIntent();
		}
    }

	/// <summary>
	/// Puts the parked context back and clears SavedContext so it is restored only once, then saves
	/// without running a flow.
	/// </summary>
	public class RestoreOrigContext : RequestState
	{
		public override void Handle(RequestContext reqContext)
		{
			reqContext.FlowContext.Set(reqContext.SavedContext);
			reqContext.SavedContext = null;
			reqContext.ReqState = new SaveConversation();
		}
    }

	/// <summary>
	/// Records the request and response in the conversation, persists both, and ends the chain.
	/// </summary>
	public class SaveConversation : RequestState
	{
		public override void Handle(RequestContext reqContext)
		{
			// When options are shown, the response id gets "_" plus the conversation id and a
			// snapshot of the context, e.g. "r1" in conversation "c7" becomes "r1_c7".
			// DetectSelectionIntent relies on both to resume the right conversation.
			if (reqContext.FlowContext.SelectionOptions.Count > 0)
			{
				reqContext.Response.Id = reqContext.Response.Id + "_" + reqContext.Conversation.Id;

				reqContext.Response.FlowContext = new FlowContext(reqContext.FlowContext);
			}

            // The session-start message is not stored; only the bot's reply is.
            if (!ChatBotEngine.OriginalRequestMessage.Equals("_start_session_"))
            {
				reqContext.Conversation.Add(reqContext.Request);
			}

			reqContext.Conversation.Add(reqContext.Response);
			reqContext.Conversation.LastUpdate = System.DateTime.UtcNow;

			// Both branches save; a closed conversation is also marked closed and its flow context
			// reset afterwards, so the next request starts fresh.
			if (reqContext.Response.CloseConversation)
			{
				reqContext.Conversation.Close();
				SaveConversationAndProcessedPhrase(reqContext);
				reqContext.FlowContext.Reset();
			}
			else
			{
                SaveConversationAndProcessedPhrase(reqContext);
            }

            reqContext.ReqState = new Processed();
		}

        /// <summary>
        /// The conversation is saved first because that step may assign Conversation.Reference,
        /// which is then passed with the processed phrase.
        /// </summary>
        public void SaveConversationAndProcessedPhrase(RequestContext reqContext)
        {
            ProcessedPhrasesManager processPhrasesManager = new ProcessedPhrasesManager(reqContext.FlowContext.MS);
            SaveConversationToDatabase(reqContext);
			processPhrasesManager.SaveProcessedPhrase(reqContext.Request, reqContext.Response, reqContext.Conversation.Reference, reqContext.IntentResponse.FallbackTriggered, reqContext.FlowContext);
		}

        /// <summary>
        /// Inside one transaction, finds the stored instance by Reference, otherwise an ongoing
        /// conversation with the same TIMESTAMP, otherwise creates an ALFA_CHATBOTCONVERSATION
        /// instance, and writes the conversation into it.
        /// </summary>
        public void SaveConversationToDatabase(RequestContext reqContext)
        {
            bool success = false;
            AlfaModelSource ms = reqContext.FlowContext.MS;

            ms.Context.StartTransaction();
            FileHelper.WriteToLogHelper("start trans", LogSubjects.General, LogHelperType.Info);
            try
            {
                AlfaInstance convInstance = null;

                if (!AlfaReference.IsNullOrEmpty(reqContext.Conversation.Reference))
                {
                    FileHelper.WriteToLogHelper("ref not empty " + reqContext.Conversation.Reference, LogSubjects.General, LogHelperType.Info);
                    convInstance = ms.GetInstanceForUpdate(reqContext.Conversation.Reference);
                }
                else
                {
                    AlfaRefArray ongoingConvs = Conversation.GetOngoingConverations(ms);
                    for (var i = 0; i < ongoingConvs.Count; i++)
                    {
                        // The timestamp match links an unreferenced in-memory conversation to a
                        // record that already exists for it.
                        if (ms.GetInstance(ongoingConvs[i]).GetDateTimeValue("TIMESTAMP").Datum.Equals(reqContext.Conversation.TimeStamp))
                        {
                            convInstance = ms.GetInstanceForUpdate(ongoingConvs[i]);
                            break;
                        }
                    }

                    if (convInstance == null)
                    {
                        AlfaClass convClass = ms.FindClassByName("ALFA_CHATBOTCONVERSATION");
                        convInstance = ms.CreateInstance(convClass);
                        FileHelper.WriteToLogHelper("create ins", LogSubjects.General, LogHelperType.Info);
                    }

                    // The reference is kept so later saves of this conversation update the same
                    // instance directly.
                    reqContext.Conversation.Reference = convInstance.Reference;
                }

                Conversation.SaveToInstance(ms, reqContext.Conversation, convInstance);
                success = true;
                FileHelper.WriteToLogHelper("save ins", LogSubjects.General, LogHelperType.Info);
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed; success stays false, so the transaction is
                // ended unsuccessfully.
                FileHelper.WriteToLogHelper(ex.GetCombinedMessageFromExceptions(), LogSubjects.General, LogHelperType.Error);
            }
            finally
            {
                // Runs on every path, passing whether the save completed; the log line is written
                // either way.
                ms.Context.EndTransaction(success);
                FileHelper.WriteToLogHelper("committed ins", LogSubjects.General, LogHelperType.Info);
            }
        }
    }

	/// <summary>
	/// Last state of the chain; it assigns no further state.
	/// </summary>
	public class Processed : RequestState
	{
		public override void Handle(RequestContext reqContext)
		{
            //end of flow
		}
    }
}
