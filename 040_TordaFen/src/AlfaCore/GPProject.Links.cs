namespace AlfaCore
{
    public partial class GPProject
    {
        /// <summary>
        /// The document (IDOC) link with the id anId among the links of the project's topics, or
        /// null.
        /// </summary>
        public GPIDocLink GetIDocLinkById(string anId)
        {
            for (int i = 0; i < allTopics.Count; i++)
            {
                GPTopic topic = allTopics[i];
                if (topic == null)
                    continue;
                foreach (GPLink link in topic.Links)
                {
                    GPIDocLink docLink = link as GPIDocLink;
                    if (docLink != null && docLink.Id == anId)
                        return docLink;
                }
            }
            return null;
        }
    }
}
