/*
 * Builds the provided-applications graphic for the base object by passing its reference and Name
 * to BusinessChartGenerator.ORG_ProvidedApplicationsDynamic; exceptions are caught and set on the
 * presentation object's ErrorState.
 */
using System;
using AlfaCore;
using QuanoLix;
using PrideRen;


namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class ORG_ProvidedApplicationsDynamic : AlfaExecutable
    {
        public ORG_ProvidedApplicationsDynamic()
        {
        }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public virtual void OnGetData(AlfaPresentationBusinessGraphics anObject)
        {
            try
            {
                BusinessChartGenerator pic = new BusinessChartGenerator(Cntx);
                string processName = Cntx.GetStrValue(anObject.BaseReference, "Name");

                anObject.GraphicObject = pic.ORG_ProvidedApplicationsDynamic(anObject.BaseReference, processName);
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }
    }
}
