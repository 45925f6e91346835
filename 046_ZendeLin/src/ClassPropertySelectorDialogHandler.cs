/*
 * Handles the view events of a class property selector dialog whose shared state is a
 * ClassPropertySelectorData object kept in the activator's globals under
 * "classpropertyselectordlg". Entering the view copies the dialog caption from that object, and
 * leaving it with a positive result writes the result back. Exceptions are recorded on the view's
 * error state instead of being thrown.
 */
using AlfaCore;
using QuanoLix;
using PrideRen;
using static PrideRen.ClassPropertySelector;

namespace ZendeLin
{
   [AlfaClass("EditorHandler")]
   public class ClassPropertySelectorDialogHandler : AlfaExecutable
   {
      /// <summary>
      /// Cast only, with no check; a wrong type throws here, so callers wrap it in try blocks.
      /// </summary>
      protected ClassPropertySelectorData GetDialogData(IAlfaView aView)
      {
         return (ClassPropertySelectorData)aView.Activator.Globals["classpropertyselectordlg"];
      }

      #region EditorHandler
      [AlfaMethod("EditorHandler", "OnEnterView")]
      public virtual void OnEnterView(IAlfaView aView)
      {
         try
         {
            ClassPropertySelectorData ClsPrpSelDlgData = GetDialogData(aView);
            aView.Caption = ClsPrpSelDlgData.DialogCaption;
         }
         catch (System.Exception aEx)
         {
            aView.ErrorState.Set(aEx, AppError.Error);
         }
      }

      [AlfaMethod("EditorHandler", "OnGetControlData")]
      public void OnGetControlData(IAlfaView aView, IAlfaControl aCtrl)
      {
      }

      [AlfaMethod("EditorHandler", "OnExitView")]
      public void OnExitView(IAlfaView aView, bool bRes)
      {
         // DialogResult is written only when the view closes with true; on cancel it keeps its
         // existing value.
         if (bRes)
         {
            try
            {
               var dlgData = ((ClassPropertySelectorData)aView.Activator.Globals["classpropertyselectordlg"]);
               dlgData.DialogResult = bRes;
            }
            catch (System.Exception aEx)
            {
               aView.ErrorState.Set(aEx, AppError.Error);
            }
         }
      }

      #endregion
   }
}
