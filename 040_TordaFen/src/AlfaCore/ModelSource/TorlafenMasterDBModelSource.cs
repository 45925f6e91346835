using QuanoLix;

namespace AlfaCore.ModelSource
{
    /// <summary>
    /// Model source with no members of its own; every behaviour comes from TorlafenModelSource.
    /// </summary>
    public class AlfaMasterDBModelSource : AlfaModelSource
    {
        public AlfaMasterDBModelSource()
        {
        }
    }
}
