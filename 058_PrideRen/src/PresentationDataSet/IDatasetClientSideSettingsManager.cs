/*
 * Loads client-side dataset state for a culture number and saves it back.
 */
using AlfaCore.AlfaDataSetImplementation;

namespace PrideRen.PresentationDataSet
{
    public interface IDatasetClientSideSettingsManager
    {
        DatasetClientSideStateInternal GetClientSideState(int iCulture);
        void SaveClientSideState(DatasetClientSideStateInternal clientSideState);
    }
}
