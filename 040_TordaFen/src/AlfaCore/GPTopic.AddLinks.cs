namespace AlfaCore
{
    public partial class GPTopic
    {
        /// <summary>
        /// Creates a new application link at the end of the topic's links.
        /// </summary>
        public GPAppLink AddAppLink()
        {
            GPAppLink link = new GPAppLink(project);
            links.Add(link);
            return link;
        }

        /// <summary>
        /// A link pasted onto the topic is added at the end of its links, a topic as new sub-topic.
        /// </summary>
        protected override GPDesignerNode CreatePastedChild(GPDesignerNodeType aType)
        {
            switch (aType)
            {
                case GPDesignerNodeType.AppLink:
                    return AddAppLink();
                case GPDesignerNodeType.InternalLink:
                    return AddInternalLink();
                case GPDesignerNodeType.ExternalLink:
                    return AddExternalLink();
                case GPDesignerNodeType.HelpLink:
                    return AddHelpLink();
                case GPDesignerNodeType.IDocLink:
                    return AddIDocLink();
                case GPDesignerNodeType.Topic:
                    return AddTopic();
            }
            return null;
        }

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
