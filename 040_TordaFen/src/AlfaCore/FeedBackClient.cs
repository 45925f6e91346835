using QuanoLix;

namespace AlfaCore
{
    /// <summary>
    /// The feedback bot's link to its service settings: reads the XML object
    /// "AlfaFeedbackBotConfig" of the model source and keeps its first active service.
    /// </summary>
    public class FeedBackClient
    {
        private readonly AlfaFeedbackBotConfig config;
        private readonly AlfaFeedbackBotIntegrationInfo feedbackInfo;

        /// <summary>
        /// Loads the configuration; a syntax error of the XML object is thrown by
        /// AlfaFeedbackBotConfig.Init.
        /// </summary>
        public FeedBackClient(AlfaModelSource ms)
        {
            config = new AlfaFeedbackBotConfig(ms);
            if (ms != null)
            {
                config.Init();
            }
            for (int i = 0; i < config.Services.Count; i++)
            {
                if (config.Services[i].IsActive)
                {
                    feedbackInfo = config.Services[i];
                    break;
                }
            }
        }

        /// <summary>
        /// The active service; null when none is configured.
        /// </summary>
        public AlfaFeedbackBotIntegrationInfo FeedbackInfo
        {
            get { return feedbackInfo; }
        }

        /// <summary>
        /// True when the configuration holds an active service.
        /// </summary>
        public bool Defined
        {
            get { return feedbackInfo != null; }
        }

        /// <summary>
        /// True when the active service asks for the feedback to be sent to the REST API too.
        /// </summary>
        public bool SendFeedbackToBriritorRestAPI
        {
            get { return feedbackInfo != null && feedbackInfo.SendFeedbackToBriritorRestAPI; }
        }

        /// <summary>
        /// The general address of the contact page of the active service; "" without one.
        /// </summary>
        public string GeneralEmail
        {
            get
            {
                if (feedbackInfo == null || feedbackInfo.ContactUsPage == null)
                    return "";
                return feedbackInfo.ContactUsPage.GeneralEmail ?? "";
            }
        }
    }
}
