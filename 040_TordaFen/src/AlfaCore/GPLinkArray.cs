using System.Collections.Generic;

namespace AlfaCore
{
    /// <summary>
    /// The links of a topic.
    /// </summary>
    public class GPLinkArray : List<GPLink>
    {
    }
}
