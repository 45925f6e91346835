using PrideRen.DataWorkbench;
using PrideRen.PresentationObjects.MultilevelPresentationDataSetClasses;

namespace PrideRen.PresentationDataSet
{
    /// <summary>
    /// Constructs the correct presentation dataset object instance based on the provided parameters.
    /// </summary>
    internal class PresentationDatasetObjectFactory
    {
        internal TorlafenPresentationDataSet Create(TorlafenView view, TorlafenControl control)
        {
            // Multilevel workbench views need the multilevel dataset; every other view gets the
            // plain one.
            if (view.ViewDef is MultilevelDataWorkbenchViewDef)
            {
                return new MultilevelPresentationDataSet(view, control);
            }

            return new TorlafenPresentationDataSet(view, control);
        }
    }
}
