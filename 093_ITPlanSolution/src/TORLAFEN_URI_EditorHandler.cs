using QuanoLix;
using TorlafenCore;
using PrideRen;
using MibeNor;
using System;

namespace ITPlanSolution
{
    [TorlafenClass("EditorHandler")]
    public class TORLAFEN_URI_EditorHandler : TorlafenExecutable
    {
        #region OnEnterView
        [TorlafenMethod("EditorHandler", "OnEnterView")]
        public virtual void OnEnterView(ITorlafenView aView)
        {
        }
        #endregion

        #region OnExitView
        [TorlafenMethod("EditorHandler", "OnExitView")]
        public void OnExitView(ITorlafenView aView, bool bRes)
        {
            // Cancelling skips the check.
            if (!bRes)
                return;
            try
            {
                TorlafenControl linkTitle = aView.FindControl("Edit1") as TorlafenControl;
                if (!string.IsNullOrEmpty(linkTitle?.Data))
                {
                    // A dot must have text on both sides to count, so "a.b" is refused while
                    // ".net" and "end." are allowed.
                    var dotIndex = linkTitle.Data.IndexOf('.');
                    if (Uri.IsWellFormedUriString(linkTitle.Data, UriKind.RelativeOrAbsolute)
                        && dotIndex > 0 && dotIndex < (linkTitle.Data.Length - 1))
                        throw new TorlafenSolutionException(Tr.Translate("Strings formatted as a URL cannot be entered in the Title field in the URL editor. Please note that the title may not contain the character '.' without a leading or trailing blank."));
                }
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Fatal);
            }
        }
        #endregion
    }
}
