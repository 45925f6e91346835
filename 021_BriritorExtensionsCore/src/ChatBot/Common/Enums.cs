namespace Briritor.Extensions.Core.ChatBot.Common
{
    public enum NlpProvider
    {
        /// <summary>
        /// Members carry no explicit values, so inserting one in the middle renumbers the rest and
        /// changes any persisted integer.
        /// </summary>
        Dialogflow,
        Azure,
        System
    }

    /// <summary>
    /// Unknown is first and so is the default value of an uninitialised Intent; keep it at position
    /// zero.
    /// </summary>
    public enum Intent
    {
        Unknown,
        Welcome,
        NavigateToArtifact,
        EditArtifact,
        CreateArtifact,
        NavigateToReport,
        NavigateToBusinessFunction,
        NavigateToDiagram,
        StartWorkflow,
        Analyze,
        ProvideClassOrStereotypeName,
        ProvideKeywords,
        ProvideObjectName,
        ProvideDiagramDef,
        ProvideWorkflowName,
        ProvideFacetValue,
        WantToProvideDiagramName,
        /// <summary>
        /// The misspelt member name is part of the contract; renaming it breaks any string mapping
        /// or config that refers to it by name.
        /// </summary>
        WantToProvideDiagrramDefName,
        WantToProvideMasterObj,
        ConfirmYes,
        ConfirmNo,
        Cancel,
        /// <summary>
        /// Fallback is distinct from Unknown, so a handler can tell a detected fallback from a
        /// value that was never set.
        /// </summary>
        Fallback,
        Help,
        /// <summary>
        /// The Selected members pair with the Provide members: one for typed input, the other for a
        /// choice picked from a list.
        /// </summary>
        ObjectSelected,
        ClassOrStereotypeSelected,
        ContextClassOrStereotypeSelected,
        AspectSelected,
        EntitySetSelected,
        ReportSelected,
        BusinessFunctionSelected,
        WorkflowSelected,
        DiagramSelected,
        FacetValueSelected,
        GoBack,
    }

    public enum IntentType
    {
        /// <summary>
        /// None is the default value, so an unset type reads as None rather than as an NLP result.
        /// </summary>
        None,
        Nlp,
        PreProcessed,
        DirectInput,
        Selected,
    }

    public enum SearchType
    {
        /// <summary>
        /// Values are implicit from zero; reordering changes the stored number of every later
        /// member.
        /// </summary>
        Std,
        Fuzzy,
        Keywords,
        FullText
    }

    /// <summary>
    /// State for object-related runtime parameters
    /// </summary>
    public enum ObjectParamState
    {
        /// <summary>
        /// This step has not yet determined any param state
        /// </summary>
        None,

        /// <summary>
        /// Param: The user has provided caption 
        /// Param state: Keywords have not been provided by the user
        /// </summary>
        KeywordsNotProvided,

        /// <summary>
        /// Param: Caption was not mapped to a proper ClassOrStereotype
        /// Param state:  ClassOrStereotype was not found 
        /// </summary>
        ClassNotFound,

        /// <summary>
        /// Param: ClassOrStereotype to analyze the keywords by
        /// Param state:  Object was not found for the provided query
        /// </summary>
        NotFound,

        /// <summary>
        /// Param: ClassOrStereotype to analyze the keywords by
        /// Param state:  Object not found for the provided keywords
        /// </summary>
        NotFoundForKeywords,

        /// <summary>
        /// Param:  ObjectId of the found object that matches the user request
        /// Param state:  Object that matches the user request was found
        /// </summary>
        Found,

        /// <summary>
        /// Returned if more than one object was found for the query  
        /// It is the responsibility of the client code to decide how to present the objects to the user.  
        /// The index in which the objects were returned matches the caption or keyword index, only the odd indexes may contain a value
        /// </summary>
        MultipleFound
    }

    /// <summary>
    /// State for object-related runtime parameters
    /// </summary>
    public enum ReportParamState
    {
        /// <summary>
        /// This step has not yet determined any param state
        /// </summary>
        None,

        /// <summary>
        /// Param: The user has provided caption 
        /// Param state: Keywords have not been provided by the user
        /// </summary>
        KeywordsNotProvided,

        /// <summary>
        /// Param: ReportVar CAPTION or ID for lookup, dependent on the lookup type (by caption or by id)
        /// Param state:  no reports have been found 
        /// </summary>
        NotFound,

        /// <summary>
        /// Param: ClassOrStereotype to analyze the keywords by
        /// Param state:  no reports have been found that match the keywords
        /// </summary>
        NotFoundForKeywords,

        /// <summary>
        /// Param:  ReportDefinitionVarId of the found report that matches the user request
        /// Param state:  reports matching user request found
        /// </summary>
        Found,

        /// <summary>        
        /// It is the responsibility of the client code to decide how to present the reports to the user.  
        /// The index in which the reports were returned matches the caption or keyword index, only the odd indexes may contain a value
        /// </summary>
        MultipleFound
    }


    /// <summary>
    /// Shares member names and order with ObjectParamState and ReportParamState but not
    /// ClassNotFound, so the integer values do not line up across them.
    /// </summary>
    public enum WorkflowParamState
    {
        /// <summary>
        /// This step has not yet determined any param state
        /// </summary>
        None,

        /// <summary>
        /// Param: The user has provided caption 
        /// Param state: Keywords have not been provided by the user
        /// </summary>
        KeywordsNotProvided,

        /// <summary>
        /// Param: normally the caption entered by the user, not used by nlp processed ones
        /// Param state:  Found nothing for the provided caption
        /// </summary>
        NotFound,

        /// <summary>
        /// Param: Keywords to analyze the keywords by
        /// Param state:  Nothing found on any keyword or the sum of keywords
        /// </summary>
        NotFoundForKeywords,
        

        /// <summary>
        /// Param:  Id of the found workflow that matches the user request
        /// Param state:  found workflow(definition) that matches the user request
        /// </summary>
        Found,

        /// <summary>
        /// It is the responsibility of the client code to decide how to present the workflows to the user.  
        /// The index in which the workflows were returned matches the caption or keyword index, only the odd indexes may contain a value
        /// </summary>
        MultipleFound
    }

    /// <summary>
    /// None is the default, so a workflow object with no role set reads as None.
    /// </summary>
    public enum WorkflowObjectType
    {
        None,
        Source,
        Base
    }

    /// <summary>
    /// None comes first so a default value means no view was chosen.
    /// </summary>
    public enum ObjectViewType
    {
        None,

        /// <summary>
        /// ULogic.cce
        /// </summary>
        GraphicView,

        /// <summary>
        /// UCockpit.cce
        /// </summary>
        Cockpit,

        /// <summary>
        /// AdhocReport.Cce
        /// </summary>
        Report,

        /// <summary>
        /// WizardStep has no view file noted, unlike the three members above it.
        /// </summary>
        WizardStep
    }


    /// <summary>
    /// State for semantic search runtime parameters
    /// </summary>
    public enum SemanticSearchParamState
    {
        /// <summary>
        /// This step has not yet determined any param state
        /// </summary>
        None,

        /// <summary>
        /// Param: Caption to be used in the semantic search
        /// Param state: Nothing found for the caption
        /// </summary>
        NotFound,

        /// <summary>
        /// Param:  Url to the object found by semantic search
        /// Param state:  Object found by semantic search
        /// </summary>
        Found,

        /// <summary>
        /// Param: Caption to be used in the semantic search
        /// Param state: Caption was not found but the URL to explorer with prepopulated caption is pointed to
        /// </summary>
        /// <remarks>As no results were found for the provided caption, the expected return value is URL to STD Explorer with prepopulated caption.</remarks>
        MultipleFound,

        /// <summary>
        /// The two facet states come after MultipleFound, so appending more states here keeps the
        /// existing values stable.
        /// </summary>
        FacetValueFound,

        MultipleFacetsFound,
    }


}
