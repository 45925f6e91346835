/*
 * Fills the list by running the query text stored in the base object's InlineQuery property, with
 * no parameters and empty references. The data set is cleared first, so an empty stored query
 * leaves it null, and any failure is stored in the error state.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using System;

namespace ITPlanSolution
{
    [AlfaClass(AlfaPo.PresentationObjectHandler)]
    public class CONF_M_CON_InconsistentObjects : AlfaExecutable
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

                    var ds = new GeneralQueryExecutor(Cntx.ModelSource).ExecuteQuery(inlineQuery, "", AlfaReference.Empty, AlfaReference.Empty, queryParams);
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
