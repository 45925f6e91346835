/*
 * Enumerations of outcome states for looking up classes, business functions, diagrams, aspects and
 * direct input entities, plus the kind of reply that is awaited next. Each one starts with None,
 * so None is the zero value and the default for any unset field of these types.
 */
using ITPlan;
using QuanoLix;
using QuanoLix.Logging;
using QuanoLix.Exceptions;

using AlfaCore;
using Briritor.Extensions.Helpers;

namespace Briritor.Extensions.Core.ChatBot.Common
{
    /// <summary>
    /// Members take implicit values 0, 1, 2 in the order they are declared. Inserting a member
    /// anywhere but the end renumbers every member after it, which matters wherever these values
    /// are stored or cast to integers.
    /// </summary>
    public enum DiagramType
    {
        None,
        Custom,
        Standard
    }

    public enum ClassParamState
    {
        None,
        NotFound,
        NotAllowed,
        Found,
        MultipleFound,
    }

    public enum DirectInputEntityState
    {
        None,
        NotFound
    }

    public enum BusinessFunctionParamState
    {
        None,
        KeywordsNotProvided,
        NotFound,
        NotFoundForKeywords,
        Found,
        MultipleFound
    }

    public enum DiagramParameterState
    {
        None,
        AskDiagramName,
        AskDiagramDefName,
        NotFound,
        ReportNotFound,
        ViewNotFound,
        NotFoundForKeywords,
        NotFoundForMaster,
        NotFoundForDefinition,
        Found,
        MultipleFound
    }

    public enum AspectParamState
    {
        None,
        NotFound,
        Found,
        MultipleFound
    }

    public enum AwaitedIntent
    {
        None,
        Confirmation,
        ClassOrStereotypeKeywords,
        ObjectKeywords,
        BaseObjectKeywords,
        ReportKeywords,
        BusinessFunctionKeywords,
        WorkflowKeywords,
        ClassOrStereotypeName,
        ObjectName,
        ReportName,
        BusinessFunctionName,
        DiagramName,
        DiagramDefName,
        BaseObjectName,
        WorkflowName,
        IntentSelection,
        FacetValue,
        ObjClassComposition,
        ObjClassCompositionCancel
    }
}
