using PrideRen.DataWorkbench;
using PrideRen.PresentationObjects.MultilevelPresentationDataSetClasses;

namespace PrideRen.PresentationDataSet
{
    /// <summary>
    /// Constructs the correct presentation dataset object instance based on the provided parameters.
    /// </summary>
    internal class PresentationDatasetObjectFactory
    {
        internal AlfaPresentationDataSet Create(AlfaView view, AlfaControl control)
        {
            // Multilevel workbench views need the multilevel dataset; every other view gets the
            // plain one.
            if (view.ViewDef is MultilevelDataWorkbenchViewDef)
            {
                return new MultilevelPresentationDataSet(view, control);
            }

            return new AlfaPresentationDataSet(view, control);
        }
    }
}
