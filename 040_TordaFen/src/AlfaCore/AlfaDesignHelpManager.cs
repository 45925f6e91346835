namespace AlfaCore
{
    /// <summary>
    /// The help of the design tools (Developer Studio, report designers): the designers open a
    /// help page by joining GetHelpPath with the page's link.
    /// </summary>
    public class AlfaDesignHelpManager
    {
        private readonly AlfaModelSource ms;

        /// <summary>Without a model source, the running one (AlfaRunTimeEnv.ModelSource) is asked.</summary>
        public AlfaDesignHelpManager(AlfaModelSource aMS)
        {
            ms = aMS;
        }

        /// <summary>
        /// The help server's folder for the model source's GUI mode and culture, ending with "/";
        /// empty when no help server is set.
        /// </summary>
        public string GetHelpPath()
        {
            AlfaModelSource aMS = ms ?? AlfaRunTimeEnv.ModelSource;
            return aMS == null ? "" : AlfaHelpManager.GetHelpPath(aMS);
        }
    }
}
