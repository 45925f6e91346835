using QuanoLix;

namespace TordaFen.ModelSource
{
    /// <summary>
    /// Model source with no members of its own; every behaviour comes from TorlafenModelSource.
    /// </summary>
    public class TorlafenMasterDBModelSource : TorlafenModelSource
    {
        public TorlafenMasterDBModelSource()
        {
        }
    }
}
