using System;
using AlfaCore;
using QuanoLix;

namespace PrideRen.DataWorkbench
{
    /// <summary>
    /// Класс обработки набора данных представления данных
    /// </summary>
    [AlfaClass("PresentationObjectHandler")]
    public class DataWorkbench_DataSetHandler : AlfaExecutable
    {

        /// <summary>
        /// Holds the workbench of the last view served; it is replaced on every call to OnGetData.
        /// </summary>
        private AlfaDataWorkbench? _dataWorkbench;

        /// <summary>
        /// Конструктор по умолчанию
        /// </summary>
        public DataWorkbench_DataSetHandler() : base()
        {

        }

        /// <summary>
        /// Обработчик получения данных ОП представления данных
        /// </summary>
        /// <param name="anObject"></param>
        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public void OnGetData(AlfaPresentationDataSet anObject)
        {
            // Any failure is recorded on the presentation object instead of being thrown to the
            // caller.
            try
            {
                _dataWorkbench = AlfaDataWorkbenchHelpers.GetDataWorkbench(anObject.View);
                // The toolbar is built before the data set is requested; if it throws, the data
                // set is not assigned.
                _dataWorkbench.CreateToolbarMenu(anObject);
                anObject.DataSet = _dataWorkbench.GetDataSet(anObject);
            }
            catch (Exception ex)
            {
                // When the lookup, toolbar or data set step fails, the data set keeps its previous
                // value and the error is reported with the presentation error kind.
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }

        /// <summary>
        /// Выполнение действия ОП представления данных
        /// </summary>
        /// <param name="anObject"></param>
        /// <param name="anInfo"></param>
        [AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
        public void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {

        }

        /// <summary>
        /// Выполнение действия ОП представления данных при редактировании ячейки
        /// </summary>
        /// <param name="anObject"></param>
        /// <param name="anInfo"></param>
        [AlfaMethod("PresentationObjectHandler", "OnBeforeCellEdit")]
        public void OnBeforeCellEdit(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {

        }

        /// <summary>
        ///  Выполнение действия ОП представления данных после редактирования ячейки
        /// </summary>
        /// <param name="anObject">объект</param>
        /// <param name="anInfo">контекст действия</param>
        /// <param name="bRes">Результат (получилось ли редактирование ячейки)</param>
        [AlfaMethod("PresentationObjectHandler", "OnAfterCellEdit")]
        public void OnAfterCellEdit(AlfaPresentationObject anObject, AlfaActionInfo anInfo, bool bRes)
        {
            // Any exception here is stored on the object's error state rather than thrown.
            try
            {

            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }

    }
}
