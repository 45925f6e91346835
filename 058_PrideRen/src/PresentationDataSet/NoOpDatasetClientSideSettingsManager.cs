/*
 * Manager that persists nothing: reading always returns no state, and saving discards the state it
 * is given.
 */
using QuanoLix;
using AlfaCore.AlfaDataSetImplementation;

namespace PrideRen.PresentationDataSet
{
    internal class NoOpDatasetClientSideSettingsManager : IDatasetClientSideSettingsManager
    {
        public DatasetClientSideStateInternal? GetClientSideState(int iCulture)
        {
            return null;
        }

        public void SaveClientSideState(DatasetClientSideStateInternal clientSideState)
        {
        }
    }
}
