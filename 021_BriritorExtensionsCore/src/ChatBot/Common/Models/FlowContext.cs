/*
 * Holds the state of a chatbot conversation: the last detected intent and its response, entity
 * captions gathered across turns, the Params being resolved, and the options currently offered to
 * the user. UpdateFromIntentResponse folds each new DetectIntentResponse into this state, either
 * copying captions into Entities or, for the selection intents, picking an entry from a
 * parameter's Options by index and marking it Found. The copy constructor builds a separate
 * snapshot, Set makes this instance share another's objects, and Reset replaces every instance
 * value with an empty start.
 */
using System.Collections.Generic;
using System.Linq;
using QuanoLix;
using AlfaCore;
using Briritor.Extensions.Core.ChatBot.Parameters;
using PrideRen.ChatBot;
using Newtonsoft.Json;

namespace Briritor.Extensions.Core.ChatBot.Common.Models
{
    public class FlowContext
    {
        public Intent Intent { get; set; }

        public IntentType IntentType { get; set; }

        public string IntentResponseText { get; set; }

        public Intent ParentIntent { get; set; }

        public DetectedEntities Entities { get; set; } = new DetectedEntities();

        public List<string> IntentOptions { get; set; } = new List<string>();

        /// <summary>
        /// UpdateFromIntentResponse reads this to decide which caption a ProvideObjectName reply
        /// fills, but never sets it.
        /// </summary>
        public AwaitedIntent AwaitedIntent { get; set; }

        public Params Params { get; set; } = new Params();

        /// <summary>
        /// Excluded from JSON and get-only, so only the constructor taking an AlfaModelSource sets
        /// it; instances built by the other two constructors have it null.
        /// </summary>
        [JsonIgnore] public AlfaModelSource MS { get; }

        public DetectIntentResponse IntentResponse { get; set; } = new DetectIntentResponse();

        public List<EntitySet> EntitySetOptions { get; set; } = new List<EntitySet>();

        public List<DetectIntentResponse> IntentResponseOptions { get; set; } = new List<DetectIntentResponse>();

        /// <summary>
        /// Also left out of JSON; the copy constructor and Set don't carry it over and Reset
        /// doesn't clear it.
        /// </summary>
        [JsonIgnore] public FacetedSearch FacetedSearch { get; set; }

        public List<SelectionOption> SelectionOptions { get; set; } = new List<SelectionOption>();

        /// <summary>
        /// Static, so one value is shared by every FlowContext; Reset, Set and the copy constructor
        /// leave it and MaxOptionsCount alone.
        /// </summary>
        public static bool ReportSearchGroupValid { get; set; } = false;

        public static int MaxOptionsCount { get; set; } = 5;
        public DirectInputEntityState DIEntityState { get; set; }

        public FlowContext(AlfaModelSource ms)
        {
            MS = ms;
        }

        public FlowContext()
        {
        }

        /// <summary>
        /// The lists get new instances, and Entities, Params, IntentResponse and every option entry
        /// go through their own copy constructors, so edits to the copy's collections don't reach
        /// the source.
        /// </summary>
        public FlowContext(FlowContext context)
        {
            Intent = context.Intent;
            IntentType = context.IntentType;
            // Select(x => x) yields the same strings into a new list, so adding or removing
            // options in one context leaves the other's list intact.
            IntentOptions = context.IntentOptions.Select(x => x).ToList();
            IntentResponseText = context.IntentResponseText;
            ParentIntent = context.ParentIntent;
            AwaitedIntent = context.AwaitedIntent;
            Entities = new DetectedEntities(context.Entities);
            Params = new Params(context.Params);
            IntentResponse = new DetectIntentResponse
                (context.IntentResponse);
            EntitySetOptions = context.EntitySetOptions.Select(x => new EntitySet(x)).ToList();
            IntentResponseOptions = context.IntentResponseOptions.Select(x => new DetectIntentResponse(x)).ToList();
            SelectionOptions = context.SelectionOptions.Select(x => new SelectionOption(x)).ToList();
            DIEntityState = context.DIEntityState;
        }
        /// <summary>
        /// Only the Entities fields listed for the response's intent are written, so captions
        /// filled by earlier turns remain; a NavigateToDiagram reply, for example, sets four
        /// captions but leaves ReportCaption as it was. Intents with no case, such as Unknown,
        /// change only Intent, IntentType, IntentResponse and the response text.
        /// </summary>
        public void UpdateFromIntentResponse(DetectIntentResponse intentResponse)
        {
            // Only a DirectInput response clears DIEntityState; any other type leaves it as it
            // was.
            if (intentResponse.IntentType == IntentType.DirectInput)
            {
                DIEntityState = DirectInputEntityState.None;
            }
            // The response is stored as given, not copied; the ProvideFacetValue case depends on
            // this assignment coming first, because it reads through the IntentResponse property
            // rather than the argument.
            IntentResponse = intentResponse;
            Intent = intentResponse.Intent;
            IntentType = intentResponse.IntentType;
            IntentResponseText = intentResponse.ResponseText;

            switch (Intent)
            {
                case Intent.CreateArtifact:
                case Intent.ProvideClassOrStereotypeName:
                    Entities.ClassOrStereotypeCaption = intentResponse.Parameters.ClassOrStereotypeCaption;
                    break;
                case Intent.NavigateToArtifact:
                    Entities.ClassOrStereotypeCaption = intentResponse.Parameters.ClassOrStereotypeCaption;
                    Entities.ObjectCaption = intentResponse.Parameters.ObjectCaption;
                    // The aspect caption comes from NavigationAspect here and from EditAspect for
                    // EditArtifact, so both intents fill the same AspectCaption slot.
                    Entities.AspectCaption = intentResponse.Parameters.NavigationAspect;
                    break;
                case Intent.EditArtifact:
                    Entities.ClassOrStereotypeCaption = intentResponse.Parameters.ClassOrStereotypeCaption;
                    Entities.ObjectCaption = intentResponse.Parameters.ObjectCaption;
                    Entities.AspectCaption = intentResponse.Parameters.EditAspect;
                    break;
                case Intent.Analyze:
                case Intent.NavigateToReport:
                    Entities.ReportCaption = intentResponse.Parameters.ReportCaption;
                    break;
                case Intent.NavigateToBusinessFunction:
                    Entities.BusinessFunctionCaption = intentResponse.Parameters.BusinessFunctionCaption;
                    break;
                case Intent.NavigateToDiagram:
                    Entities.DiagramCaption = intentResponse.Parameters.DiagramCaption;
                    Entities.DiagramDefCaption = intentResponse.Parameters.DiagramDefCaption;
                    Entities.ClassOrStereotypeCaption = intentResponse.Parameters.ClassOrStereotypeCaption;
                    Entities.ObjectCaption = intentResponse.Parameters.ObjectCaption;
                    break;
                case Intent.StartWorkflow:
                    Entities.WorkflowCaption = intentResponse.Parameters.WorkflowTemplateCaption;
                    Entities.ClassOrStereotypeCaption = intentResponse.Parameters.ClassOrStereotypeCaption;
                    Entities.ObjectCaption = intentResponse.Parameters.ObjectCaption;
                    break;
                // The reply always arrives as ObjectCaption, and AwaitedIntent, set before this
                // reply comes in, decides which caption receives it: with DiagramName a reply of
                // Sales becomes DiagramCaption, while None or any unlisted value sends it to
                // ObjectCaption.
                case Intent.ProvideObjectName:
                    switch (AwaitedIntent)
                    {
                        case AwaitedIntent.ReportName:
                            Entities.ReportCaption = intentResponse.Parameters.ObjectCaption;
                            break;
                        case AwaitedIntent.BusinessFunctionName:
                            Entities.BusinessFunctionCaption = intentResponse.Parameters.ObjectCaption;
                            break;
                        case AwaitedIntent.DiagramName:
                            Entities.DiagramCaption = intentResponse.Parameters.ObjectCaption;
                            break;
                        case AwaitedIntent.DiagramDefName:
                            Entities.DiagramDefCaption = intentResponse.Parameters.ObjectCaption;
                            break;
                        case AwaitedIntent.WorkflowName:
                            Entities.WorkflowCaption = intentResponse.Parameters.ObjectCaption;
                            break;
                        default:
                            Entities.ObjectCaption = intentResponse.Parameters.ObjectCaption;
                            break;
                    }

                    break;
                case Intent.ProvideDiagramDef:
                    Entities.DiagramDefCaption = intentResponse.Parameters.DiagramDefCaption;
                    break;
                case Intent.ProvideKeywords:
                    // The response's list is assigned as is, so Entities and the response's
                    // Parameters share one Keywords list afterwards.
                    Entities.Keywords = intentResponse.Parameters.Keywords;
                    break;
                case Intent.ProvideFacetValue:
                    Entities.FacetValue = IntentResponse.Parameters.FacetValue;
                    break;
                // Each selection case takes the entry at SelectedIndex from the matching
                // parameter's Options and marks that parameter Found. The parameter must already
                // exist in Params and the index must be valid for its Options; otherwise an
                // exception is thrown after Intent and the fields above have already been
                // replaced.
                case Intent.ClassOrStereotypeSelected:
                    Params.ClassParam.SelectedClassOrStereotype = Params.ClassParam.Options[intentResponse.Parameters.SelectedIndex];
                    Params.ClassParam.State = ClassParamState.Found;
                    break;
                case Intent.ContextClassOrStereotypeSelected:
                    Params.ContextClassParam.SelectedContextClass = Params.ContextClassParam.Options[intentResponse.Parameters.SelectedIndex];
                    Params.ContextClassParam.State = ClassParamState.Found;
                    break;
                case Intent.ObjectSelected:
                    Params.ObjParam.SelectedObject = Params.ObjParam.Options[intentResponse.Parameters.SelectedIndex];
                    Params.ObjParam.State = ObjectParamState.Found;
                    break;
                case Intent.AspectSelected:
                    Params.AspectParam.SelectedAspect = Params.AspectParam.Options[intentResponse.Parameters.SelectedIndex];
                    Params.AspectParam.State = AspectParamState.Found;
                    break;
                case Intent.ReportSelected:
                    Params.ReportParam.SelectedReport = Params.ReportParam.Options[intentResponse.Parameters.SelectedIndex];
                    Params.ReportParam.State = ReportParamState.Found;
                    break;
                case Intent.BusinessFunctionSelected:
                    Params.BusinessFunctionParam.SelectedBusinessFunction = Params.BusinessFunctionParam.Options[intentResponse.Parameters.SelectedIndex];
                    Params.BusinessFunctionParam.State = BusinessFunctionParamState.Found;
                    break;
                case Intent.DiagramSelected:
                    Params.DiagramParam.SelectedDiagram = Params.DiagramParam.Options[intentResponse.Parameters.SelectedIndex];
                    Params.DiagramParam.State = DiagramParameterState.Found;
                    break;
                case Intent.WorkflowSelected:
                    Params.WorkflowParam.SelectedWorkflow = Params.WorkflowParam.Options[intentResponse.Parameters.SelectedIndex];
                    Params.WorkflowParam.State = WorkflowParamState.Found;
                    break;
                case Intent.FacetValueSelected:
                    // Facet values are picked from the first facet only, so Facets needs at least
                    // one entry.
                    Params.SemanticSearchParam.SelectedFacetValue = Params.SemanticSearchParam.Facets[0].Values[intentResponse.Parameters.SelectedIndex];
                    Params.SemanticSearchParam.State = SemanticSearchParamState.FacetValueFound;
                    break;
            }
        }

        /// <summary>
        /// Gives each instance property a new empty value rather than clearing the old objects, so
        /// anything still holding the previous Entities, Params or lists keeps their contents.
        /// IntentResponseText becomes an empty string, not null as on a new instance.
        /// </summary>
        public void Reset()
        {
            Intent = Intent.Unknown;
            IntentType = IntentType.None;
            IntentResponseText = string.Empty;
            ParentIntent = Intent.Unknown;
            AwaitedIntent = AwaitedIntent.None;

            Entities = new DetectedEntities();
            Params = new Params();

            IntentResponse = new DetectIntentResponse();
            IntentOptions = new List<string>();
            EntitySetOptions = new List<EntitySet>();
            IntentResponseOptions = new List<DetectIntentResponse>();
            SelectionOptions = new List<SelectionOption>();
            DIEntityState = DirectInputEntityState.None;
        }

        /// <summary>
        /// Unlike the copy constructor, takes over the other context's objects by reference:
        /// afterwards both share Entities, Params, IntentResponse and all option lists, so a change
        /// made through one shows in the other.
        /// </summary>
        public void Set(FlowContext context)
        {
            Intent = context.Intent;
            IntentType = context.IntentType;
            IntentResponseText = context.IntentResponseText;
            ParentIntent = context.ParentIntent;
            AwaitedIntent = context.AwaitedIntent;

            Entities = context.Entities;
            Params = context.Params;

            IntentResponse = context.IntentResponse;
            IntentOptions = context.IntentOptions;
            EntitySetOptions = context.EntitySetOptions;
            IntentResponseOptions = context.IntentResponseOptions;
            SelectionOptions = context.SelectionOptions;
            DIEntityState = context.DIEntityState;
        }

        /// <summary>
        /// Appends one SelectionOption per string, in list order, all tagged with the given intent;
        /// existing options are kept and duplicates are not filtered.
        /// </summary>
        public void AddSelectionOptions(List<string> options, Intent intent)
            => options.ForEach(x => SelectionOptions.Add(new SelectionOption(x, intent)));
    }
}
