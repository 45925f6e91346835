/*
 * Lists every prioritization scheme by name, ordered by Name, as a library view, and stores any
 * query error in the presentation object's ErrorState. OnCreateInstance is registered with an
 * empty body, so the create event does no work in this handler.
 */
using System;
using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class PrioritizationSchemeLibraryDataSet : AlfaExecutable
    {
        public PrioritizationSchemeLibraryDataSet()
        {
        }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                AlfaSql oSql = new AlfaSql("PrioritizationScheme", "Name", "Name");
                AlfaDataSet oDS = Cntx.ExecuteQuery(oSql);
                anObject.DataSet = oDS;
            }
            catch (Exception exc)
            {
                anObject.ErrorState.Set(exc, AppError.Error);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnCreateInstance")]
        public void OnCreateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)          
        {
        }

    }
}
