using System;
using QuanoLix;

namespace AlfaCore
{
    /// <summary>
    /// Base of the items of a feedback conversation (contact form, FAQ vote, specific feedback).
    /// It holds the context the feedback was given in: the view, the bookmark, the last function
    /// used and the object the user was looking at.
    /// </summary>
    public class FeedbackItemBase
    {
        /// <summary>
        /// The kind of feedback item, as stored in the TYPE property of the feedback records.
        /// </summary>
        public enum AlfaFeedbackType
        {
            SimpleFeedback,
            SpecificFeedback,
            FeedbackContactItem,
            FeedbackSpecificItem,
            FAQVote,
            Contact,
            Specific,
        }

        /// <summary>
        /// The subtype sent by the client in the "feedback_subtype" attribute.
        /// </summary>
        public enum FeedbackSubType
        {
            None,
            ContactForm,
            VoteFAQ,
            VoteFAQ_Skip,
            Specific
        }

        /// <summary>
        /// Name of the last function the user called before giving feedback.
        /// </summary>
        protected string functionName;

        public FeedbackItemBase()
        {
        }

        public FeedbackSubType FeedSubType { get; set; } = FeedbackSubType.None;

        public string FunctionName
        {
            get
            {
                return functionName;
            }
            set
            {
                functionName = value;
            }
        }

        /// <summary>
        /// The object the feedback is about; empty when none.
        /// </summary>
        public AlfaReference BaseObjectReference { get; set; } = AlfaReference.Empty;

        public string ClassName { get; set; }

        public string StereotypeName { get; set; }

        public string CurrentView { get; set; }

        public string CurrentViewCaption { get; set; }

        public string Bookmark { get; set; }

        /// <summary>
        /// The conversation record this item was saved with.
        /// </summary>
        public AlfaReference FeedbackConversationReference { get; set; } = AlfaReference.Empty;

        /// <summary>
        /// The references of the records created when the feedback was saved.
        /// </summary>
        public AlfaRefArray NewReferences { get; set; } = new AlfaRefArray();
    }
}
