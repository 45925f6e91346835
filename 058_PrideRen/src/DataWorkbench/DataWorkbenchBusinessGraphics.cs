using QuanoLix;
using TorlafenCore;

namespace PrideRen.DataWorkbench
{
    /// <summary>
    /// Adds nothing to the base presentation beyond the perspective interface.
    /// </summary>
    internal class DataWorkbenchBusinessGraphics : TorlafenPresentationBusinessGraphics, IDataWorkbenchPerspective
    {
        public DataWorkbenchBusinessGraphics(TorlafenView aView, TorlafenControl aControl) : base(aView, aControl)
        {
        }

    }
}
