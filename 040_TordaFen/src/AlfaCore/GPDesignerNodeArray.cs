using System.Collections.Generic;

namespace AlfaCore
{
    /// <summary>
    /// A list of guide pages designer nodes.
    /// </summary>
    public class GPDesignerNodeArray : List<GPDesignerNode>
    {
    }
}
