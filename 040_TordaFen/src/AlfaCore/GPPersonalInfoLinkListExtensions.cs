using System.Collections.Generic;

namespace AlfaCore
{
    /// <summary>
    /// Look-ups in the links of the personal info topic.
    /// </summary>
    public static class GPPersonalInfoLinkListExtensions
    {
        /// <summary>
        /// The first link of the given kind, or null when the topic has none.
        /// </summary>
        public static GPPersonalInfoLink GetByType(this List<GPPersonalInfoLink> aLinks, GPPersonalInfoLink.PersLinkTyp aType)
        {
            if (aLinks == null)
                return null;
            foreach (GPPersonalInfoLink link in aLinks)
            {
                if (link.LinkType == aType)
                    return link;
            }
            return null;
        }
    }
}
