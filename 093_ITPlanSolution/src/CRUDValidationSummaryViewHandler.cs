/*
 * Supplies a validation summary view: OnGetSummaryDS passes on the data set stored in the
 * presentation globals under "CRUD_SummaryDS". The other two handlers are virtual and empty here.
 */
using System;
using AlfaCore;
using QuanoLix;
using PrideRen;
using ZendeLin;

namespace ITPlanSolution
{
    [AlfaClass("ViewHandler")]
    public class CRUDValidationSummaryViewHandler : AlfaExecutable
    {

        public CRUDValidationSummaryViewHandler()
        {
        }

        [AlfaMethod("ViewHandler", "OnEnterView")]
        public virtual void OnEnterView(IAlfaView aView)
        {

        }

        [AlfaMethod("ViewHandler", "OnGetPresentationData")]
        public virtual void OnGetSummary(AlfaPresentationHtml anObject)
        {
        }

        [AlfaMethod("ViewHandler", "OnGetPresentationData")]
        public virtual void OnGetSummaryDS(AlfaPresentationDataSet anObject)
        {
            try
            {
                // A null global gives a null data set, and a value of another type throws, which
                // is reported on the error state.
                AlfaDataSet ds = (AlfaDataSet)anObject.Globals["CRUD_SummaryDS"];
                anObject.DataSet = ds;
            }
            catch (Exception exc)
            {
                anObject.ErrorState.Set(exc, AppError.Error);
            }
        }

    }
}
