/*
 * Acts as a placeholder report whose data handler only sets the caption bar text. Its create
 * handler ties each new instance to the object the view is based on.
 */
using System;

using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class ORG_ProjectReport : AlfaExecutable
    {
        public ORG_ProjectReport()
        {
        }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public virtual void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                // No rows are loaded; the caption text is the only output of this data request.
                anObject.CaptionBarString = "This report must be emplemented togeather with PPM";
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnCreateInstance")]
        public void OnCreateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // The new instance gets an OrgaUnit relation to the base object, and that object's
                // reference string is also stored in the OrgaUnitID field.
                Cntx.AddRelation(anInfo.Reference, "OrgaUnit", anObject.BaseReference);
                Cntx.PutValue(anInfo.Reference, "OrgaUnitID", (anObject.BaseReference).ToString());
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }
    }
}
