/*
 * Produces the chart for a process by handing its reference and Name to
 * BusinessChartGenerator.ORG_ProcessSupportChart and attaching the returned graphic; any failure
 * is recorded on the object's ErrorState.
 */
using System;
using AlfaCore;
using QuanoLix;
using PrideRen;


namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class ORG_ProcessSupportChart : AlfaExecutable
    {
        public ORG_ProcessSupportChart()
        {
        }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public virtual void OnGetData(AlfaPresentationBusinessGraphics anObject)
        {
            try
            {
                BusinessChartGenerator pic = new BusinessChartGenerator(Cntx);
                string processName = Cntx.GetStrValue(anObject.BaseReference, "Name");
                anObject.GraphicObject = pic.ORG_ProcessSupportChart(anObject.BaseReference, processName);
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }
    }
}
