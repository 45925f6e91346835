using System.Collections.Generic;

namespace AlfaCore
{
    /// <summary>
    /// One conversation with the feedback bot: its feedback items in order. Callers only count and
    /// index the items (FeedbackBotControl); FeedbackConversation (a List of FeedbackItemBase) implements it.
    /// </summary>
    public interface IFeedbackConversation : IReadOnlyList<FeedbackItemBase>
    {
    }
}
