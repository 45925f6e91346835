/*
 * Central table of chatbot text and identifiers: reply templates, toggle captions, error and info
 * messages, entity type names, and the element and attribute names of the chatbot configuration
 * XML. The readable text in BotResponse, UI and Messages, plus Aspect, is made by passing English
 * text through ExtensionsTr.Translate in static readonly initializers. Identifiers such as
 * Stereotype and the EntityTypes, XmlAttr and XmlNode values are plain literals that do not vary
 * with language. Each nested static class is a separate type with its own initialization, so its
 * strings are computed when that class is first initialized, not when Constants is, and are then
 * kept for the life of the process.
 */
using System;

namespace Briritor.Extensions.Core.ChatBot.Common
{
    /// <summary>
    /// Every member is internal, so this public class exposes nothing outside its own assembly.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// Not passed through Translate, so this exact spelling is kept in every language, unlike
        /// Aspect.
        /// </summary>
        internal static readonly string Stereotype = "Stereotype";
        /// <summary>
        /// Computed once when Constants is initialized; later calls read the stored translation and
        /// do not call Translate again.
        /// </summary>
        internal static readonly string Aspect = Briritor.Extensions.Helpers.ExtensionsTr.Translate("Aspect");

        /// <summary>
        /// Replies the bot sends back. Templates with {n} placeholders follow .NET composite
        /// formatting: passed to string.Format, the argument at index n replaces every {n}, and
        /// supplying too few arguments throws FormatException.
        /// </summary>
        internal static class BotResponse
        {
            /// <summary>
            /// One slot, e.g. "Customer" gives "The editor for creating a new Customer has been
            /// opened."
            /// </summary>
            internal static readonly string CreateObjectEditorOpened = Briritor.Extensions.Helpers.ExtensionsTr.Translate("The editor for creating a new {0} has been opened.");
            /// <summary>
            /// Argument order follows the wording, e.g. ("Address", "Customer A") gives "The
            /// Address view for Customer A has been opened."
            /// </summary>
            internal static readonly string CreateContextDependentObjectViewOpened = Briritor.Extensions.Helpers.ExtensionsTr.Translate("The {0} view for {1} has been opened.");
            internal static readonly string EditObjectEditorOpened = Briritor.Extensions.Helpers.ExtensionsTr.Translate("The editor for editing the {0} has been opened.");
            /// <summary>
            /// {0} is the part being edited and {1} the owner, e.g. ("Contacts", "Customer A")
            /// gives "The editor for editing the Contacts of Customer A has been opened."
            /// </summary>
            internal static readonly string EditObjectEditorForAspectOpened = Briritor.Extensions.Helpers.ExtensionsTr.Translate("The editor for editing the {0} of {1} has been opened.");
            /// <summary>
            /// Per the wording, {0} is the aspect that was not found and {1} is what the opened
            /// editor edits instead.
            /// </summary>
            internal static readonly string EditObjectEditorOpenedAspectNotFound = Briritor.Extensions.Helpers.ExtensionsTr.Translate("Aspect {0} not found. The editor for editing the {1} has been opened.");
            internal static readonly string ClassOrSterotypeMissing = Briritor.Extensions.Helpers.ExtensionsTr.Translate("The class or stereotype name is missing.");
            /// <summary>
            /// {0} takes the class or stereotype name that could not be resolved.
            /// </summary>
            internal static readonly string ClassOrSterotypeNotFound = Briritor.Extensions.Helpers.ExtensionsTr.Translate("The class or stereotype called {0} is either not enabled for the AlfaBot or cannot be found.");
            /// <summary>
            /// {0} takes the stereotype name that more than one class shares.
            /// </summary>
            internal static readonly string MultipleSterotypesWithSameNameFound = Briritor.Extensions.Helpers.ExtensionsTr.Translate("Multiple classes found with stereotype name {0}. Please correct your configuration and try again.");
            internal static readonly string ClassObjectNotFound = Briritor.Extensions.Helpers.ExtensionsTr.Translate("I could not find a {0} called {1}.");
            internal static readonly string ObjectForKeywordsNotFound = Briritor.Extensions.Helpers.ExtensionsTr.Translate("I could not find an object matching the keywords.");
            internal static readonly string ReportNotFound = Briritor.Extensions.Helpers.ExtensionsTr.Translate("I could not find any reports.");
            internal static readonly string ReportForNameNotFound = Briritor.Extensions.Helpers.ExtensionsTr.Translate("I could not find a report with the name {0}.");
            internal static readonly string ReportForKeywordsNotFound = Briritor.Extensions.Helpers.ExtensionsTr.Translate("I could not find a report matching the keywords.");
            internal static readonly string BusinessFunctionForNameNotFound = Briritor.Extensions.Helpers.ExtensionsTr.Translate("I could not find a business function with the name {0}.");
            internal static readonly string BusinessFunctionForKeywordsNotFound = Briritor.Extensions.Helpers.ExtensionsTr.Translate("I could not find a business function matching the keywords.");
            internal static readonly string DiagramNotFound = Briritor.Extensions.Helpers.ExtensionsTr.Translate("I could not find a diagram called {0}.");
            internal static readonly string DiagramForKeywordsNotFound = Briritor.Extensions.Helpers.ExtensionsTr.Translate("I could not find a diagram matching the keywords.");
            internal static readonly string DiagramForMasterObjNotFound = Briritor.Extensions.Helpers.ExtensionsTr.Translate("I could not find a diagram for the {0}.");
            internal static readonly string DiagramForDefinitionNotFound = Briritor.Extensions.Helpers.ExtensionsTr.Translate("I could not find a diagram for the diagram definition {0}.");
            internal static readonly string CustomDiagramReportNotFound = Briritor.Extensions.Helpers.ExtensionsTr.Translate("I could not find the method to open the diagram {0}.");
            /// <summary>
            /// {0} appears twice and both occurrences take the same first argument, the class name.
            /// </summary>
            internal static readonly string ContextClassNotFound = Briritor.Extensions.Helpers.ExtensionsTr.Translate("Objects of the class {0} need to be created in the context of another object. Your configuration excludes all options for the context dependent creation of {0}. Please raise this issue with your solution designer.");
            internal static readonly string WorkflowForNameNotFound = Briritor.Extensions.Helpers.ExtensionsTr.Translate("I could not find a workflow with the name {0}.");
            internal static readonly string WorkflowForClassNotFound = Briritor.Extensions.Helpers.ExtensionsTr.Translate("I could not find a workflow for {0}.");
            internal static readonly string WorkflowForNameAndClassNotFound = Briritor.Extensions.Helpers.ExtensionsTr.Translate("I could not find a workflow with name {0} for {1}.");
            /// <summary>
            /// {0} is used twice, e.g. "Customer" gives "Customer name is missing. Please provide
            /// the name of the Customer."
            /// </summary>
            internal static readonly string ObjectNameMissing = Briritor.Extensions.Helpers.ExtensionsTr.Translate("{0} name is missing. Please provide the name of the {0}.");
            /// <summary>
            /// Same doubled {0} as ObjectNameMissing, with "object" and "base" placed around it.
            /// </summary>
            internal static readonly string BaseObjectNameMissing = Briritor.Extensions.Helpers.ExtensionsTr.Translate("{0} object name is missing. Please provide the name of the base {0}.");
            internal static readonly string ReportNameMissing = Briritor.Extensions.Helpers.ExtensionsTr.Translate("Report name is missing. Please provide the report name.");
            internal static readonly string KeywordsMissing = Briritor.Extensions.Helpers.ExtensionsTr.Translate("No keywords have been provided. Please provide some keywords to search with.");
            internal static readonly string AskForClassOrStereotypeName = Briritor.Extensions.Helpers.ExtensionsTr.Translate("What is the name of the class or stereotype?");
            /// <summary>
            /// One slot; the question names the kind of object being asked about.
            /// </summary>
            internal static readonly string AskForObjectName = Briritor.Extensions.Helpers.ExtensionsTr.Translate("What is the name of the {0}?");
            internal static readonly string AskForReportName = Briritor.Extensions.Helpers.ExtensionsTr.Translate("What is the name of the report?");
            internal static readonly string AskForBusinessFunction = Briritor.Extensions.Helpers.ExtensionsTr.Translate("What is the name of the business function?");
            internal static readonly string AskForDiagram = Briritor.Extensions.Helpers.ExtensionsTr.Translate("What is the name of the diagram?");
            internal static readonly string AskForDiagramDef = Briritor.Extensions.Helpers.ExtensionsTr.Translate("What is the name of the diagram definition?");
            internal static readonly string AskForWorkflow = Briritor.Extensions.Helpers.ExtensionsTr.Translate("What is the name of the workflow?");
            internal static readonly string AskForKeywords = Briritor.Extensions.Helpers.ExtensionsTr.Translate("Please provide some keywords to search with.");
            /// <summary>
            /// Takes the report name in {0} and ends with a yes/no question to the user.
            /// </summary>
            internal static readonly string AskForReportConfirmation = Briritor.Extensions.Helpers.ExtensionsTr.Translate("I found the report {0}. Is this the correct one?");
            /// <summary>
            /// {0} appears twice; both occurrences take the same argument.
            /// </summary>
            internal static readonly string AskForReportBaseObject = Briritor.Extensions.Helpers.ExtensionsTr.Translate("This report requires a base {0}. Please provide the name of the {0} you would like to use for opening the report.");
            internal static readonly string MultipleClassOrStereotypesFound = Briritor.Extensions.Helpers.ExtensionsTr.Translate("I found multiple classes or stereotypes. Please select the one you are interested in working with:");
            internal static readonly string MultipleClassOrStereotypesFoundMaxCountExceeded =  Briritor.Extensions.Helpers.ExtensionsTr.Translate("I found {0} classes or stereotypes. The first {1} are displayed. Please refine your input if you don't find what you are looking for.");
            /// <summary>
            /// {0} is used once, at the end, naming what is to be created.
            /// </summary>
            internal static readonly string MultipleContextClassFound = Briritor.Extensions.Helpers.ExtensionsTr.Translate("For which of the following contexts do you want to create the {0}?");
            internal static readonly string MultipleReportsFound = Briritor.Extensions.Helpers.ExtensionsTr.Translate("I found multiple reports. Which one would you like to see?");
            internal static readonly string MultipleReportsFoundMaxCountExceeded = Briritor.Extensions.Helpers.ExtensionsTr.Translate("I found {0} reports. The first {1} are displayed. Please refine your input if you don't find what you are looking for.");
            internal static readonly string MultipleDiagramsFound = Briritor.Extensions.Helpers.ExtensionsTr.Translate("I found multiple diagrams. Which one would you like to see?");
            internal static readonly string MultipleDiagramsFoundMaxCountExceeded =  Briritor.Extensions.Helpers.ExtensionsTr.Translate("I found {0} diagrams. The first {1} are displayed. Please refine your input if you don't find what you are looking for.");
            internal static readonly string MultipleBusinessFunctionsFound = Briritor.Extensions.Helpers.ExtensionsTr.Translate("I found multiple business functions. Which one would you like to see?");
            internal static readonly string MultipleBusinessFunctionsFoundMaxCountExceeded = Briritor.Extensions.Helpers.ExtensionsTr.Translate("I found {0} business functions. The first {1} are displayed. Please refine your input if you don't find what you are looking for.");
            internal static readonly string MultipleWorkflowsFound = Briritor.Extensions.Helpers.ExtensionsTr.Translate("I found multiple workflows. Which one would you like to see?");
            internal static readonly string MultipleWorkflowsFoundMaxCountExceeded = Briritor.Extensions.Helpers.ExtensionsTr.Translate("I found {0} workflows. The first {1} are displayed. Please refine your input if you don't find what you are looking for.");
            internal static readonly string MultipleBaseObjectsFound = Briritor.Extensions.Helpers.ExtensionsTr.Translate("I found multiple objects. Which one would you like to use?");
            internal static readonly string MultipleAspectsFound = Briritor.Extensions.Helpers.ExtensionsTr.Translate("I found multiple aspects. Please select the one you are interested in working with:");
            internal static readonly string MultipleAspectsFoundForDifferentStereotypes = Briritor.Extensions.Helpers.ExtensionsTr.Translate("I found {0} for various classes and stereotypes. Please select the one you are interested in working with:");
            /// <summary>
            /// {0} follows "multiple" directly, so the sentence reads correctly only with a plural
            /// noun, e.g. "customers"; MultipleObjectsFoundToEdit below works the same way.
            /// </summary>
            internal static readonly string MultipleObjectsFoundToNavigate = Briritor.Extensions.Helpers.ExtensionsTr.Translate("I found multiple {0}. Which one would you like to navigate to?");
            internal static readonly string MultipleObjectsFoundToEdit = Briritor.Extensions.Helpers.ExtensionsTr.Translate("I found multiple {0}. Which one would you like to edit?");
            internal static readonly string MultipleObjectsFoundMaxCountExceeded = Briritor.Extensions.Helpers.ExtensionsTr.Translate("I found {0} {1}. The first {2} are displayed. Please refine your input if you don't find what you are looking for.");
            internal static readonly string NavigatedToObject = Briritor.Extensions.Helpers.ExtensionsTr.Translate("You have been navigated to {0}.");
            /// <summary>
            /// Same order as EditObjectEditorOpenedAspectNotFound: {0} the missing aspect, {1} the
            /// target actually reached.
            /// </summary>
            internal static readonly string NavigatedToObjectAspectNotFound = Briritor.Extensions.Helpers.ExtensionsTr.Translate("Aspect {0} not found. You have been navigated to {1}.");
            /// <summary>
            /// Same order as EditObjectEditorForAspectOpened: {0} the aspect, {1} the object it
            /// belongs to.
            /// </summary>
            internal static readonly string NavigatedToObjectAspect = Briritor.Extensions.Helpers.ExtensionsTr.Translate("You have been navigated to {0} of {1}.");
            internal static readonly string NavigatedToReport = Briritor.Extensions.Helpers.ExtensionsTr.Translate("You have been navigated to the report {0}.");
            internal static readonly string NavigatedToBusinessFunction = Briritor.Extensions.Helpers.ExtensionsTr.Translate("You have been navigated to the business function {0}.");
            internal static readonly string NavigatedToDiagram = Briritor.Extensions.Helpers.ExtensionsTr.Translate("You have been navigated to the diagram {0}.");
            /// <summary>
            /// {0} takes the workflow name.
            /// </summary>
            internal static readonly string StartedWorkflow = Briritor.Extensions.Helpers.ExtensionsTr.Translate("The workflow {0} has been started.");
            internal static readonly string WhichDidYouMean = Briritor.Extensions.Helpers.ExtensionsTr.Translate("I didn't quite understand that. Which of the options below do you mean?");
            /// <summary>
            /// This template and the three NotSupportedForAlfaBot ones after it each take a single
            /// {0} naming the class.
            /// </summary>
            internal static readonly string ClassNotEnabledForAlfaBot = Briritor.Extensions.Helpers.ExtensionsTr.Translate("{0} is not enabled for AlfaBot interaction.");
            internal static readonly string ClassCreationNotSupportedForAlfaBot = Briritor.Extensions.Helpers.ExtensionsTr.Translate("Creation of {0} is not enabled for AlfaBot.");
            internal static readonly string ClassEditingNotSupportedForAlfaBot = Briritor.Extensions.Helpers.ExtensionsTr.Translate("Editing of {0} is not enabled for AlfaBot.");
            internal static readonly string ClassNavigationNotSupportedForAlfaBot = Briritor.Extensions.Helpers.ExtensionsTr.Translate("Navigation to {0} is not enabled for AlfaBot.");
            /// <summary>
            /// Has no placeholders, and neither do the three Action captions that follow it.
            /// </summary>
            internal static readonly string SelectAction = Briritor.Extensions.Helpers.ExtensionsTr.Translate("Please select which information you would like to provide:");
            internal static readonly string ActionDiagramName = Briritor.Extensions.Helpers.ExtensionsTr.Translate("Diagram name");
            internal static readonly string ActionDiagramDefinition = Briritor.Extensions.Helpers.ExtensionsTr.Translate("Diagram type / Diagram definition");
            internal static readonly string ActionDiagramMasterObject = Briritor.Extensions.Helpers.ExtensionsTr.Translate("Object owning the diagram");
        }

        /// <summary>
        /// Two pairs of captions, one On/Off pair for configuration mode and one Offline/Online
        /// pair; each pair's wording mirrors a ConfigModeTurned or OfflineModeTurned message in
        /// Messages.Info.
        /// </summary>
        internal static class UI
        {
            internal static readonly string TurnConfigModeOff = Briritor.Extensions.Helpers.ExtensionsTr.Translate("Turn Configuration Mode Off");
            internal static readonly string TurnConfigModeOn = Briritor.Extensions.Helpers.ExtensionsTr.Translate("Turn Configuration Mode On");
            internal static readonly string UseAlfaBotOffline = Briritor.Extensions.Helpers.ExtensionsTr.Translate("Use AlfaBot Offline");
            internal static readonly string UseAlfaBotOnline = Briritor.Extensions.Helpers.ExtensionsTr.Translate("Use AlfaBot Online");
        }

        /// <summary>
        /// Error and Info are separate nested static classes, so each is initialized and translated
        /// on its own.
        /// </summary>
        internal static class Messages
        {
            /// <summary>
            /// Failure texts; those with slots insert details such as names or error text into the
            /// sentence.
            /// </summary>
            internal static class Error
            {
                /// <summary>
                /// Ends with a colon and a space, so text appended directly after it stays
                /// separated.
                /// </summary>
                internal static readonly string XmlValidationErrorIntro = Briritor.Extensions.Helpers.ExtensionsTr.Translate("Errors were found in the configuration of the XML object AlfaChatBotConfig. Please correct them and try again. Errors found: ");
                /// <summary>
                /// Three slots, e.g. ("Invalid element", 12, 5) gives "Invalid element Line: 12,
                /// Position: 5".
                /// </summary>
                internal static readonly string XmlValidationErrorDetails = Briritor.Extensions.Helpers.ExtensionsTr.Translate("{0} Line: {1}, Position: {2}");
                /// <summary>
                /// {0} is the server variable name and {1} the XML attribute that refers to it.
                /// </summary>
                internal static readonly string InvalidServerVariable = Briritor.Extensions.Helpers.ExtensionsTr.Translate("Server variable {0} specified for XML attribute {1} in the XML object AlfaChatBotConfig is not defined.");
                internal static readonly string PhraseValidationCheckFailed = Briritor.Extensions.Helpers.ExtensionsTr.Translate("The validation check, {0}, has failed.");
                /// <summary>
                /// {0} goes before "certificate file"; the path itself is not part of the message.
                /// </summary>
                internal static readonly string CertFileInvalid = Briritor.Extensions.Helpers.ExtensionsTr.Translate("The {0} certificate file could not be found at the path specified in the XML object AlfaChatBotConfig.");
                /// <summary>
                /// {0} carries the error details the user is asked to pass on.
                /// </summary>
                internal static readonly string ChatbotError = Briritor.Extensions.Helpers.ExtensionsTr.Translate("An error has occurred. Please provide the following details to your system administrator : {0}");
                internal static readonly string NlpProviderNotReachable = Briritor.Extensions.Helpers.ExtensionsTr.Translate("The NLP engine is currently not reachable. Please try again or contact your system administrator.");
                internal static readonly string SpeechToTextProviderNotReachable = Briritor.Extensions.Helpers.ExtensionsTr.Translate("The 'Speech to Text' provider is currently not reachable. Please try again later or contact your system administrator.");
                internal static readonly string BotNotInSync = Briritor.Extensions.Helpers.ExtensionsTr.Translate("Your AlfaBot configuration is out of sync. Please set up AlfaBot again or contact your system administrator.");
                internal static readonly string BotUpdateError = Briritor.Extensions.Helpers.ExtensionsTr.Translate("An error has occurred while attempting to udpate AlfaBot. Please try again later or contact your system administrator.");
                internal static readonly string BotSyncError = Briritor.Extensions.Helpers.ExtensionsTr.Translate("An error has occurred while attempting to synchronize AlfaBot. Please try again later or contact your system administrator.");
                internal static readonly string BotSetupError = Briritor.Extensions.Helpers.ExtensionsTr.Translate("An error has occurred while attempting to set up AlfaBot. Please try again later or contact your system administrator.");
                 internal static readonly string CreateVoiceEndpointError = Briritor.Extensions.Helpers.ExtensionsTr.Translate("An error has occurred while attempting to create a voice endpoint. Please try again later or contact your system administrator.");
                /// <summary>
                /// Here and in the next two templates {0} follows a colon inside the sentence, e.g.
                /// "timeout" gives "...the semantic search index: timeout. Please try again
                /// later...".
                /// </summary>
                internal static readonly string CreateSemanticSearchIndexError = Briritor.Extensions.Helpers.ExtensionsTr.Translate("An error has occurred while attempting to create the semantic search index: {0}. Please try again later or contact your system administrator.");
                internal static readonly string SemanticSearchError = Briritor.Extensions.Helpers.ExtensionsTr.Translate("An error has occurred while attempting to perform the analysis: {0}. Please try again later or contact your system administrator.");
                internal static readonly string UpdatePopularityInfoError = Briritor.Extensions.Helpers.ExtensionsTr.Translate("An error has occurred while attempting to update the popularity information for reports: {0}. Please try again later or contact your system administrator.");
                /// <summary>
                /// This message and the next two each take the report name in {0};
                /// AnalyzeIntentReport, ALFA_REPORT and BriritorDefaultAnalysisIntentReport are
                /// literal text in the templates, not slots.
                /// </summary>
                internal static readonly string AnalyzeIntentReportNotFound = Briritor.Extensions.Helpers.ExtensionsTr.Translate("The report {0} specified in AnalyzeIntentReport has not been found. Thus, the report is deemed ill-suited and replaced with the standard report BriritorDefaultAnalysisIntentReport.");
                internal static readonly string AnalyzeIntentReportHasNoRows = Briritor.Extensions.Helpers.ExtensionsTr.Translate("The report {0} specified in AnalyzeIntentReport  does not return any records. Thus, the report is deemed ill-suited and replaced with the standard report BriritorDefaultAnalysisIntentReport.");
                internal static readonly string AnalyzeIntentReportReturnsInvalidRecord = Briritor.Extensions.Helpers.ExtensionsTr.Translate("The report {0} specified in AnalyzeIntentReport returns objects other than ALFA_REPORT. Thus, the report is deemed ill-suited and replaced with the standard report BriritorDefaultAnalysisIntentReport.");
                internal static readonly string BotStatusChangeError = Briritor.Extensions.Helpers.ExtensionsTr.Translate("An error has occurred while attempting to change the state of the intent. Please try again later or contact your system administrator.");
                internal static readonly string AdHocReportsCleanupError = Briritor.Extensions.Helpers.ExtensionsTr.Translate("An error has occurred while attempting to clean up the ad-hoc reports. Please try again later or contact your system administrator.");
            }

            /// <summary>
            /// Success notices with no placeholders, so they need no formatting arguments.
            /// </summary>
            internal static class Info
            {
                internal static readonly string ChatBotEntitiesUpdated = Briritor.Extensions.Helpers.ExtensionsTr.Translate("AlfaBot entities have been updated successfully.");
                internal static readonly string ChatBotSetupCompleted = Briritor.Extensions.Helpers.ExtensionsTr.Translate("AlfaBot setup has been completed successfully.");
                internal static readonly string ConfigModeTurnedOff = Briritor.Extensions.Helpers.ExtensionsTr.Translate("AlfaBot configuration mode has been turned off.");
                internal static readonly string ConfigModeTurnedOn = Briritor.Extensions.Helpers.ExtensionsTr.Translate("AlfaBot configuration mode has been turned on.");
                internal static readonly string OfflineModeTurnedOff = Briritor.Extensions.Helpers.ExtensionsTr.Translate("AlfaBot is now online.");
                internal static readonly string OfflineModeTurnedOn = Briritor.Extensions.Helpers.ExtensionsTr.Translate("AlfaBot is now offline.");
            }
        }

        /// <summary>
        /// Entity type names as compile-time consts, all lowercase; being const, each value is
        /// copied into every place that uses it when that code is compiled.
        /// </summary>
        internal static class EntityTypes
        {
            internal const string ClassOrStereotypeCaption = "classorstereotypecaption";
            internal const string ObjectCaption = "objectcaption";
            internal const string ReportCaption = "reportcaption";
            internal const string SubjectCaption = "subjectcaption";
            internal const string Keywords = "keywords";
            internal const string NavigationAspect = "navigationaspect";
            internal const string EditAspect = "editaspect";
            internal const string DiagramCaption = "diagramcaption";
            internal const string DiagramDefCaption = "diagramdefcaption";
            /// <summary>
            /// The member name is shortened but its value spells out "businessfunctioncaption" in
            /// full; anything that matches on the value needs the full form.
            /// </summary>
            internal const string BusinessFuncCaption = "businessfunctioncaption";
            internal const string WorkflowTemplateCaption = "workflowtemplatecaption";
        }

        /// <summary>
        /// Attribute names for the chatbot configuration XML. XML names are case-sensitive, so each
        /// value must match the stored document exactly; public const inside an internal class
        /// still limits access to this assembly.
        /// </summary>
        internal static class XmlAttr
        {
            public const string ConfigMode = "ConfigMode";
            public const string SupportedLanguages = "SupportedLanguages";
            public const string Id = "Id";
            public const string Name = "Name";
            public const string Version = "Version";
            public const string Kind = "Kind";
            public const string Caption = "Caption";
            public const string Synchronized = "Synchronized";
            public const string IsActive = "IsActive";
            public const string Locale = "Locale";
            public const string Url = "Url";
            /// <summary>
            /// The value is "DataSetId" with a capital S, while the member name is DatasetId; XML
            /// lookups use the value.
            /// </summary>
            public const string DatasetId = "DataSetId";
            public const string ModelId = "ModelId";
            public const string Type = "Type";
            public const string UsageType = "UsageType";
            /// <summary>
            /// These three names share the pattern Create&lt;step&gt;RetryAfter, covering dataset,
            /// model and endpoint.
            /// </summary>
            public const string CreateDatasetRetryAfter = "CreateDatasetRetryAfter";
            public const string CreateModelRetryAfter = "CreateModelRetryAfter";
            public const string CreateEndpointRetryAfter = "CreateEndpointRetryAfter";

        }

        /// <summary>
        /// Element names for the same XML, matched case-sensitively like the attribute names.
        /// </summary>
        internal static class XmlNode
        {
            /// <summary>
            /// Root element name; its text equals the name of the AlfaCustomChatBotManager class
            /// used by the editor handlers.
            /// </summary>
            public const string CustomChatBotManagerRoot = "AlfaCustomChatBotManager";
            public const string Settings = "Settings";
            public const string Intents = "Intents";
            public const string Intent = "Intent";
            public const string TrainingPhrases = "TrainingPhrases";
            public const string Phrase = "Phrase";
            public const string Responses = "Responses";
            public const string Response = "Response";
            /// <summary>
            /// Shares its name with the nested Constants.EntityTypes class. Inside Constants, an
            /// unqualified EntityTypes resolves to that class, so this const must be written as
            /// XmlNode.EntityTypes.
            /// </summary>
            public const string EntityTypes = "EntityTypes";
            public const string EntityType = "EntityType";
            public const string VoiceInfo = "VoiceInfo";
            public const string Endpoints = "Endpoints";
            public const string Endpoint = "Endpoint";
            public const string BaseModels = "BaseModels";
            public const string BaseModel = "BaseModel";
            public const string Urls = "Urls";
            /// <summary>
            /// XmlAttr.Url has the same value, so "Url" serves as both an element name and an
            /// attribute name.
            /// </summary>
            public const string Url = "Url";
        }
    }
}
