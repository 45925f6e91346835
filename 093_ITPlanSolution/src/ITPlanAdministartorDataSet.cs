/*
 * Declares OnGetData and OnExecuteAction handlers through AlfaMethod attributes. Neither method
 * body contains statements, so both return without touching their arguments.
 */
using AlfaCore;
using PrideRen;
using MibeNor;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class ITPlanAdministartorDataSet : AlfaExecutable
    {
        public ITPlanAdministartorDataSet()
        {
        }

        [AlfaMethod("PresentationObjectHandler","OnGetData")]
        public void OnGetData(AlfaPresentationDataSet anObject)
        {

        }


        [AlfaMethod("PresentationObjectHandler","OnExecuteAction")]
        public void OnExecuteAction(AlfaPresentationObject anObject,AlfaActionInfo anInfo)
        {

        }


    }
}
