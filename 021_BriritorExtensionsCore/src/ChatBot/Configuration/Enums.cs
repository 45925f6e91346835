namespace Briritor.Extensions.Core.ChatBot.Configuration
{
    /// <summary>
    /// Selects which ChatBotManager singleton is loaded; Private is the default value.
    /// </summary>
    public enum ChatBotManagerType
    {
        /// <summary>
        /// private implementation of ChatBotManager singleton
        /// </summary>
        Private,

        /// <summary>
        /// Loads the custom implementation of ChatBotManager singleton
        /// </summary>
        Custom
    }

    /// <summary>
    /// Used as an analysis that is held in the ChatBotDetectedIntent analysis.  Not actually an analysis.
    /// </summary>
    public enum AnalyzeIntentType
    {
        /// <summary>
        /// Both means search and report generation together, not a separate third analysis.
        /// </summary>
        Search,
        GenerateReports,
        Both
    }
}
