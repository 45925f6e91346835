using System;
using System.Collections.Generic;

namespace AlfaCore
{
    /// <summary>
    /// Request both takes and returns the FeedbackItemBase base type; CreateFeedbackItem is how
    /// callers obtain an instance of the bot's own derived item type.
    /// </summary>
    public interface IFeedbackBot
    {
        /// <summary>
        ///  Return a new IFeedbackConversation object
        /// </summary>
        IFeedbackConversation GetCoversation();
        /// <summary>
        /// Get all the conversations starting from a certain date
        /// </summary>
        List<IFeedbackConversation> GetHistory(DateTime startDate);
        /// <summary>
        /// Request a feedback task
        /// </summary>
        FeedbackItemBase Request(FeedbackItemBase Request);
        /// <summary>
        /// Return the specific implemented FeedbackItemBase derived classes
        /// </summary>
        FeedbackItemBase CreateFeedbackItem();
        /// <summary>
        /// Check if the bot is active
        /// </summary>
        bool IsActive();
    }
}
