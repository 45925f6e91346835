/*
 * Editor handler for a URL object. OnEnterView does nothing. On confirmed exit, OnExitView rejects
 * a title in the "Edit1" control that is a well-formed URI and contains a dot that is neither its
 * first nor its last character. The error goes into the view's error state rather than being
 * thrown.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using MibeNor;
using System;

namespace ITPlanSolution
{
    [AlfaClass("EditorHandler")]
    public class ALFA_URI_EditorHandler : AlfaExecutable
    {
        #region OnEnterView
        [AlfaMethod("EditorHandler", "OnEnterView")]
        public virtual void OnEnterView(IAlfaView aView)
        {
        }
        #endregion

        #region OnExitView
        [AlfaMethod("EditorHandler", "OnExitView")]
        public void OnExitView(IAlfaView aView, bool bRes)
        {
            if (!bRes)
                return;
            try
            {
                AlfaControl linkTitle = aView.FindControl("Edit1") as AlfaControl;
                // The null-conditional operator means a missing control, or an empty title, is
                // accepted.
                if (!string.IsNullOrEmpty(linkTitle?.Data))
                {
                    // Only the first dot is tested. A URI-shaped "example.com" has its first dot
                    // at index 7 of 11 characters and is rejected, while ".net" (dot at 0) and
                    // "v1." (dot last) pass.
                    var dotIndex = linkTitle.Data.IndexOf('.');
                    if (Uri.IsWellFormedUriString(linkTitle.Data, UriKind.RelativeOrAbsolute)
                        && dotIndex > 0 && dotIndex < (linkTitle.Data.Length - 1))
                        throw new AlfaSolutionException(Tr.Translate("Strings formatted as a URL cannot be entered in the Title field in the URL editor. Please note that the title may not contain the character '.' without a leading or trailing blank."));
                }
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }
        #endregion
    }
}
