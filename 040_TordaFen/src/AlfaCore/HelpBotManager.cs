namespace AlfaCore
{
    /// <summary>
    /// Manages AlfaChatBot module.
    /// </summary>
    public class HelpBotManager : IHelpBot
    {
        protected AlfaModelSource ms;

        public HelpBotManager(AlfaModelSource ms) { this.ms = ms; }

        #region [Public Methods]

        /// <summary>
        /// To check if the module is active or not.
        /// </summary>
        /// <returns>
        /// True = (module is active - eg. if related class exists, questions read from DB, then its active), 
        /// False = Not Active (any of the event fails - skip Chat Bot features)
        /// </returns>
        public bool IsActive() 
        { 
            // Always active. No checks are made here.
            return true;
        }

        #endregion [Public Methods]
    }
}
