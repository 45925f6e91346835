namespace AlfaCore
{
    public partial class GPTopic
    {
        /// <summary>
        /// Creates a new internal link at the end of the topic's links.
        /// </summary>
        public GPInternalLink AddInternalLink()
        {
            GPInternalLink link = new GPInternalLink(project);
            links.Add(link);
            return link;
        }

        /// <summary>
        /// Creates a new external link at the end of the topic's links.
        /// </summary>
        public GPExternalLink AddExternalLink()
        {
            GPExternalLink link = new GPExternalLink(project);
            links.Add(link);
            return link;
        }

        /// <summary>
        /// Creates a new help link at the end of the topic's links.
        /// </summary>
        public GPHelpLink AddHelpLink()
        {
            GPHelpLink link = new GPHelpLink(project);
            links.Add(link);
            return link;
        }

        /// <summary>
        /// Creates a new document (IDOC) link at the end of the topic's links.
        /// </summary>
        public GPIDocLink AddIDocLink()
        {
            GPIDocLink link = new GPIDocLink(project);
            links.Add(link);
            return link;
        }
    }
}
