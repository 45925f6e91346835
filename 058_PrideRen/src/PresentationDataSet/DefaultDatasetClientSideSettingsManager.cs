/*
 * Stores and restores a dataset's grid state per presentation object as JSON under the setting key
 * "DatasetClientSideState", using AlfaPresentationObject's client-settings read and write. Both
 * directions do nothing when the dataset info turns persistence off; a missing dataset or info
 * counts as on. Saving strips the row selection and focused column, and restoring under a
 * different UI culture drops all filter data.
 */
using System.Collections.Generic;
using QuanoLix;
using AlfaCore.AlfaDataSetImplementation;
using Newtonsoft.Json;
using System.Globalization;

namespace PrideRen.PresentationDataSet
{
    internal class DefaultDatasetClientSideSettingsManager : IDatasetClientSideSettingsManager
    {
        private readonly AlfaPresentationDataSet _dataSetPo;

        internal DefaultDatasetClientSideSettingsManager(AlfaPresentationDataSet dataSetPo)
        {
            _dataSetPo = dataSetPo;
        }

        public DatasetClientSideStateInternal? GetClientSideState(int iCulture)
        {
            if (!ShouldSaveRestoreState)
            {
                return null;
            }
            
            var clientSideStateString = ReadClientSettingsFromDb("DatasetClientSideState");
            if (string.IsNullOrEmpty(clientSideStateString))
            {
                return null;
            }

            var clientSideState = JsonConvert.DeserializeObject<DatasetClientSideStateInternal>(clientSideStateString)!;
            // A state saved without a culture is treated as invariant (LCID 127). Example: a state
            // saved with 1033 and read with 1031 loses its filter panel, filter value, filtered
            // references and each column's filter settings. It is then stamped with 1031, so the
            // next save records the new culture.
            if (iCulture != (clientSideState.UICulture ?? CultureInfo.InvariantCulture.LCID))
            {
                clientSideState.FilterPanel = null;
                clientSideState.FilterValue = null;
                clientSideState.FilteredRefs = null;

                if (clientSideState.Columns != null)
                {
                    foreach (var column in clientSideState.Columns)
                    {
                        column.FilterValue = null;
                        column.FilterType = null;
                        column.FilterValues = null;
                    }
                }

                clientSideState.UICulture = iCulture;
            }

            return clientSideState;
        }

        public void SaveClientSideState(DatasetClientSideStateInternal clientSideState)
        {
            if (!ShouldSaveRestoreState)
            {
                return;
            }

            // These fields are cleared on the caller's own object before serializing; a null state
            // is serialized as JSON null.
            if (clientSideState is not null)
            {
                clientSideState.SelectedRowKeys = null;
                clientSideState.FocusedColRuntimeId = null;
            }
            var stateAsString = JsonConvert.SerializeObject(clientSideState);
            WriteClientSettingsToDb("DatasetClientSideState", stateAsString);
        }

        public void SetFilteredRowRefs(IEnumerable<AlfaReference>? filteredRowsRef)
        {
            if (!ShouldSaveRestoreState)
            {
                return;
            }
        }

        private bool ShouldSaveRestoreState => _dataSetPo.DataSet?.Info?.PersistClientSideState ?? true;

        private void WriteClientSettingsToDb(string settingKey, string settingVal)
        {
            AlfaPresentationObject.WriteClientSettingsToDb(_dataSetPo, settingKey, settingVal);
        }

        private string ReadClientSettingsFromDb(string settingKey)
        {
            return AlfaPresentationObject.ReadClientSettingsFromDb(_dataSetPo, settingKey);
        }
    }
}
