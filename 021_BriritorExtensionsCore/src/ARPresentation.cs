/*
 * Sends both the action and the navigation of a business-graphics presentation object to the
 * APPG_Report graphic view.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace Briritor.Extensions.Core
{
    [AlfaClass("PresentationObjectHandler")]
    public class ARPresentation : AlfaExecutable
    {
        [AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
        public void OnExecuteAction(AlfaPresentationBusinessGraphics anObject, AlfaActionInfo anInfo)
        {
            anInfo.View = "GraphicView:APPG_Report";
            // Only the action path also requests a save as the next button operation.
            anInfo.NextOperation = ButtonOperation.Save;
        }

        [AlfaMethod("PresentationObjectHandler", "OnBeforeNavigate")]
        public void OnBeforeNavigate(AlfaPresentationBusinessGraphics anObject, AlfaActionInfo anInfo)
        {
            anInfo.View = "GraphicView:APPG_Report";
        }
    }
}
