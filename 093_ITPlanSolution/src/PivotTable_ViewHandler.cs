using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    /// <summary>
    /// View-level hook that forwards bookmark creation to the view's first presentation object.
    /// </summary>
    [AlfaClass("ViewHandler")]
    public class PivotTable_ViewHandler : AlfaExecutable
    {
        [AlfaMethod("ViewHandler", "OnCreateBookmark")]
        public void OnCreateBookmark(AlfaView aView, AppBookMark bm)
        {
            // Forward to the presentation object inside so it can handle it properly
            aView.GetFirstPresentationObject()?.OnCreateBookmark(bm);
        }

    }
}
