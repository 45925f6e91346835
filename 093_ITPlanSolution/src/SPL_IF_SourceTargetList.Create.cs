using System.Collections.Generic;
using AlfaCore;
using QuanoLix;

namespace ITPlanSolution
{
    public partial class SPL_IF_SourceTargetList
    {
        /// <summary>
        /// A suggestor of the model source over images added by AddImages (no class of its own to
        /// query), starting with empty lists.
        /// </summary>
        public SPL_IF_SourceTargetList(AlfaModelSource aMS) : base(aMS, (string)null)
        {
            images = new List<AlfaRefImage>();
            imageDict = new Dictionary<AlfaReference, AlfaRefImage>();
        }
    }
}
