/*
 * Chooses the client-side settings manager for a presentation dataset: one with no view or a
 * Structure view gets the no-op manager, and all others get the default one.
 */
using QuanoLix;
using PrideRen.PresentationDataSet;

namespace PrideRen.PresentationDataSet
{
    internal class DatasetClientSideSettingsManagerFactory
    {
        public IDatasetClientSideSettingsManager Create(AlfaPresentationDataSet poDs)
        {
            if (poDs.View is null || poDs.View.ViewType == AlfaViewType.Structure)
            {
                return new NoOpDatasetClientSideSettingsManager();
            }

            return new DefaultDatasetClientSideSettingsManager(poDs);
        }
    }
}
