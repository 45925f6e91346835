/*
 * Lists the categories used to filter processed phrases under review.
 */
namespace Briritor.Extensions.Core.ChatBot.ProcessedPhrasesReview
{
    public enum AnalysisType
    {
        All,
        Canceled,
        Abandoned,
        NoResponse,
        Fallback
    }
}
