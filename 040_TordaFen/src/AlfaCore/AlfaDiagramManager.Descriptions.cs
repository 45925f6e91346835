using System.Collections.Generic;
using QuanoLix;

namespace AlfaCore
{
    public partial class AlfaDiagramManager
    {
        /// <summary>
        /// The diagram definitions by name (the first of a name wins), for the callers that look a
        /// definition up by the name a report or a diagram instance stores.
        /// </summary>
        public Dictionary<string, AlfaDiagramDescription> GetDescriptionDictionary()
        {
            Dictionary<string, AlfaDiagramDescription> dict = new Dictionary<string, AlfaDiagramDescription>();
            foreach (AlfaDiagramDescription desc in diagramDefs)
            {
                if (desc != null && !dict.ContainsKey(desc.Name))
                    dict.Add(desc.Name, desc);
            }
            return dict;
        }
    }
}
