/*
 * Presentation object handler that serves a small fixed data set. The set has one Boolean column,
 * Col3, with two rows that are both false, and its column info is editable and submits the data
 * set when a value changes. The data set is built lazily on the first OnGetData, and that same
 * instance is returned on later calls.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace Briritor.Extensions.Core
{
    [AlfaClass("PresentationObjectHandler")]
    public class MySample_Handler : AlfaExecutable
    {
        AlfaDataSet _col1Range;
        AlfaDataSet _changedOnSubmitColRange;
        AlfaDataSet _presentationDataSet;
        const int masterValueColumnIndex = 0;
        const int changedOnMasterValueColumnIndex = 1;
        const int submitColumnIndex = 0;
        const int changedOnSubmitColumnIndex = 3;

        private string MakeMasterValColValue(int rowNumber)
        {
        // For row 3 this gives "val_3".
        return "val_" + rowNumber;
        }
        private string MakeSumitChangedColValue(int rowNumber)
        {
        // For row 3 this gives "3_val".
        return rowNumber + "_val";
        }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public void OnGetData(AlfaPresentationDataSet anObject)
        {
            InitPresesntationDataSet();
            ((PageableDataSetBasedPO)anObject).DataSet = _presentationDataSet;
        }

        [AlfaMethod("PresentationObjectHandler", "OnMasterPropertyValueChanged")]
        public void OnMasterPropertyValueChanged(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
        }

        private void InitPresesntationDataSet()
        {
            // The null check means the data set is built once per handler instance and reused
            // after that.
            if (_presentationDataSet == null)
            {
                AlfaDataSet ds = Cntx.CreateDataSet(string.Empty, string.Empty);
                ds.AddColumn("Col3", AlfaValueType.Boolean, false);
                AlfaDataSetRow arow1 = ds.AddEmptyRow();
                AlfaDataSetRow arow2 = ds.AddEmptyRow();
                ds.Info = new AlfaDataSetInfo();
                // Column info index 0 refers to Col3, the only column.
                AlfaDataSetColInfo info = ds.Info.CreateColInfo("Submit on change", 0);
                info.ReadOnly = false;

                arow1[0].Set(false);
                arow2[0].Set(false);
                info.ValueChangeBehaviour = DsInfoBase.ValueChangeAction.SubmitDataSet;
                _presentationDataSet = ds;
            }
        }
    }
}
