using TorlafenCore;
using QuanoLix;
using PrideRen;
using PrideRen.ClassPropertySelector;

namespace ZendeLin
{
   [TorlafenClass("EditorHandler")]
   public class ClassPropertySelectorDialogHandler : TorlafenExecutable
   {
      protected ClassPropertySelectorData GetDialogData(ITorlafenView aView)
      {
         // The dialog data must be stored under this key in the activator's globals before the
         // view opens; a missing entry makes the cast yield null and the callers fail on first
         // use.
         return (ClassPropertySelectorData)aView.Activator.Globals["classpropertyselectordlg"];
      }

      #region EditorHandler
      [TorlafenMethod("EditorHandler", "OnEnterView")]
      public virtual void OnEnterView(ITorlafenView aView)
      {
         try
         {
            ClassPropertySelectorData ClsPrpSelDlgData = GetDialogData(aView);
            aView.Caption = ClsPrpSelDlgData.DialogCaption;
         }
         catch (System.Exception aEx)
         {
            // Any failure to read the dialog data is reported as fatal to the view rather than
            // thrown.
            aView.ErrorState.Set(aEx, AppError.Fatal);
         }
      }

      [TorlafenMethod("EditorHandler", "OnGetControlData")]
      public void OnGetControlData(ITorlafenView aView, ITorlafenControl aCtrl)
      {
      }

      [TorlafenMethod("EditorHandler", "OnExitView")]
      public void OnExitView(ITorlafenView aView, bool bRes)
      {
         // DialogResult is set only on confirmation, so a cancelled dialog leaves the stored
         // result as it was.
         if (bRes)
         {
            try
            {
               var dlgData = ((ClassPropertySelectorData)aView.Activator.Globals["classpropertyselectordlg"]);
               dlgData.DialogResult = bRes;
            }
            catch (System.Exception aEx)
            {
               aView.ErrorState.Set(aEx, AppError.Fatal);
            }
         }
      }

      #endregion
   }
}
