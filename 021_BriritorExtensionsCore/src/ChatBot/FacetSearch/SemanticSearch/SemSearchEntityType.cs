/*
 * Lists the kinds of model entities a semantic search result can refer to, including classes,
 * stereotypes, properties, aliases, evaluation and indicator types and enumerations.
 */
namespace Briritor.Extensions.Core.ChatBot.FacetSearch.SemanticSearch
{
    public enum SemSearchEntityType
    {
        Class,
        Stereotype,
        ClassAlias,
        ClassProperty,
        ClassPropertyAlias,
        EvaluationType,
        IndicatorType,
        Enumeration,
        IndicatorTypeRange
    }
}
