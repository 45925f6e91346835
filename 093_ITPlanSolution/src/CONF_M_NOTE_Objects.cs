/*
 * Runs the base object's stored inline query with its last execution time bound as a parameter, or
 * leaves the data set null when no query is stored.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass(AlfaPo.PresentationObjectHandler)]
    public class CONF_M_NOTE_Objects : AlfaExecutable
    {
        [AlfaMethod(AlfaPo.PresentationObjectHandler, AlfaPo.PresentationObjectHandler_OnGetData)]
        public void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                anObject.DataSet = null;
                var inlineQuery = Cntx.GetStrValue(anObject.BaseReference, "InlineQuery");
                if (inlineQuery != "")
                {                  
                    var queryParams = new AlfaNameValueCollection();

                    var lastExecution = Cntx.GetDateTimeValue(anObject.BaseReference, "LastExecution");
                    // An unset date reads as DateTime.MinValue and is replaced by the current
                    // time, so the parameter always carries a real date.
                    if(lastExecution == DateTime.MinValue) //default null assignment
                        lastExecution = DateTime.Now;
                    var lastExecutionStr = AlfaSql.GetDateTimeSql(lastExecution, Cntx.ModelSource.DatabaseDriver);

                    // The same value is registered under both prefix styles, so the query text may
                    // use either one.
                    queryParams.Add(":LAST_EXECUTION", lastExecutionStr);
                    queryParams.Add("@LAST_EXECUTION", lastExecutionStr);

                    var ds = new GeneralQueryExecutor(Cntx.ModelSource).ExecuteQuery(inlineQuery, "", AlfaReference.Empty, AlfaReference.Empty, queryParams);
                    // A result with no columns gets one text column, and column 0 of every row is
                    // filled with that row's reference as a string.
                    if (ds.Columns.Count == 0) //Refresh query. Show all objects and create RefStr column
                    {
                        ds.AddColumn("RefStr", AlfaValueType.Text);
                        for (int i = 0; i < ds.Count; i++)
                        {
                            var row = ds[i];
                            row[0].Set(row.Reference.ToString());
                        }
                    }
                    anObject.DataSet = ds;
                }
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex);
            }
        }
    }
}
