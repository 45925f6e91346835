using System;
using System.Collections.Generic;

namespace AlfaCore
{
    /// <summary>
    /// The topics of a navigator item, a topic or the topics container.
    /// </summary>
    public class GPTopicArray : List<GPTopicBase>
    {
        /// <summary>
        /// Sorts by name, ignoring case, with the current culture.
        /// </summary>
        public void SortByName()
        {
            Sort((x, y) => string.Compare(x.Name, y.Name, StringComparison.CurrentCultureIgnoreCase));
        }
    }
}
